/*
 * Ajax endpoints of the home controller that serve the browser client: they link project tasks,
 * send images as base64 data URLs, build about and update text, list report menus, create new
 * records, start, stop and check the logged-in user's timer, change passwords and read or set an
 * API key trace level. Each public action first calls CheckReestablishDatabaseConnectionAndSession
 * and then reads GlobalVars from the session, so that call must stay ahead of any data access.
 * Record creation is shared: AjaxCreateNewDatabaseRecord and AjaxCheckStartTimerForLoggedInUser
 * both go through CreateAndReturnNewDatabaseRecord, whose out parameter hands back the saved
 * recordset so the timer path can change it further. Errors are caught and returned as
 * success=false with the message, while refusals meant for the user come back as success=true with
 * displaymessage=true, an icon title and a body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Threading;
using cysafen;
using wipdata;
using FenmeNex_Web.Models;


namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        #region JSON_Ajax_Functions
        /// <summary>
        /// Links two project tasks as predecessor and successor. PredecessorSection picks the
        /// direction: when it parses as true, the added task becomes the predecessor of
        /// ProjectTaskId; otherwise ProjectTaskId becomes the predecessor of the added task. Both
        /// tasks are loaded before anything is checked, so a missing id ends with success=false and
        /// no link is written.
        /// </summary>
        public JsonResult AjaxAddProjectTaskLink(string ProjectTaskId, string AddProjectTaskId, string PredecessorSection)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                bool bPredecessorSection = Globals.StringToBool(PredecessorSection);
                BaseDataSet oBaseDataSet = new BaseDataSet(oGlobalVars);
                ProjectTaskSet oProjectTaskSet = oBaseDataSet.GetProjectTaskSet(ProjectTaskId, true);
                ProjectTaskSet oNewProjectTaskSet = oBaseDataSet.GetProjectTaskSet(AddProjectTaskId, true);
                if (oProjectTaskSet == null || oNewProjectTaskSet == null)
                    return Json(new { success = false, result = "Project tasks cannot be loaded" }, JsonRequestBehavior.AllowGet);

                // Example: ProjectTaskId A, AddProjectTaskId B, PredecessorSection "true":
                // B.CanAddSuccessor(A) is checked and then B.LinkToSuccessor(A), so B comes before
                // A; with "false" the roles swap and A comes before B.
                if (bPredecessorSection)
                {
                    string sReason = "";
                    // CanAddSuccessor runs before LinkToSuccessor so a refused link returns its
                    // reason without touching data; the refusal uses success=true with
                    // displaymessage=true so the client shows a message box rather than an error.
                    bool bAcceptable = oNewProjectTaskSet.CanAddSuccessor(ProjectTaskId, out sReason);
                    if (!bAcceptable)
                        return Json(new { success = true, displaymessage = true, icon = "Link Tasks", body = "Oops, the tasks cannot be linked!\r\n\r\n" + sReason, content = "" }, JsonRequestBehavior.AllowGet);

                    oNewProjectTaskSet.LinkToSuccessor(oProjectTaskSet);
                }
                else
                {
                    string sReason = "";
                    // Same check in the other direction: the anchor task is asked whether the
                    // added task may become its successor.
                    bool bAcceptable = oProjectTaskSet.CanAddSuccessor(AddProjectTaskId, out sReason);
                    if (!bAcceptable)
                        return Json(new { success = true, displaymessage = true, icon = "Link Tasks", body = "Oops, the tasks cannot be linked!\r\n\r\n" + sReason, content = "" }, JsonRequestBehavior.AllowGet);

                    oProjectTaskSet.LinkToSuccessor(oNewProjectTaskSet);
                }


                // An empty result with success=true means the link was written.
                return Json(new { success = true, result = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "SetProjectTaskLinkType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns one image as a base64 data URL. A preferred size of 0 is replaced by 32 pixels.
        /// The name is tried as given first; only when that yields an empty string is it tried
        /// again with the "cysafen.images.enabled." prefix, so callers may pass either the short or
        /// the prefixed name.
        /// </summary>
        public JsonResult AjaxGetImageBase64Data(string sImageName, int nPreferredPixels)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                // Zero is the value the model binder leaves when the client omits the size, so it
                // gets a default here.
                if (nPreferredPixels == 0)
                    nPreferredPixels = 32;
                if (string.IsNullOrEmpty(sImageName))
                    return Json(new { success = false, result = "GetImageBase64Data: Image name not supplied" }, JsonRequestBehavior.AllowGet);

                string sImageDataText = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(sImageName, nPreferredPixels));
                if (!string.IsNullOrEmpty(sImageDataText))
                    return Json(new { success = true, base64dataurl = sImageDataText, result = "" }, JsonRequestBehavior.AllowGet);

                // Example: a short name that finds nothing is retried as "cysafen.images.enabled."
                // plus that name; a name that already starts with the prefix is retried unchanged,
                // which gives the same empty result.
                if (!sImageName.StartsWith("cysafen.images.enabled."))
                    sImageName = "cysafen.images.enabled." + sImageName;
                sImageDataText = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(sImageName, nPreferredPixels));
                if (!string.IsNullOrEmpty(sImageDataText))
                    return Json(new { success = true, base64dataurl = sImageDataText, result = "" }, JsonRequestBehavior.AllowGet);


                // Reached only when both lookups return an empty string; no exception is involved.
                return Json(new { success = false, result = "GetImageBase64Data: Image cannot be loaded" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "GetImageBase64Data: Image cannot be loaded" + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Builds a fixed list of image names and pixel sizes that the client can preload. Sizes
        /// are multiples of EIGHTPIXELS: twice it for record, folder and tree rocker icons, four
        /// times it for toolbar and navigation buttons. The list carries names and sizes only, with
        /// no image data, and it does not depend on the session's data.
        /// </summary>
        public JsonResult AjaxGetImageCacheList()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                List<ImageCacheItem> oAllImages = new List<ImageCacheItem>();
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_TIMELOG_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_PROJECT_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_PROJECTTASK_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                // From here the toolbar and navigation images use the larger size, EIGHTPIXELS *
                // 4.
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.HOME, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.BACK_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.FWRD_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.BACK_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.FWRD_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.EDIT, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.REFRESH, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.DELETE, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.ADD, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.OPTTIONSMENU, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.SEARCH, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.FILTER, ImageSize = cysafen.Images.EIGHTPIXELS * 4 });
                // Back to EIGHTPIXELS * 2 for the record, folder and rocker icons.
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.FOLDER_CLOSED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_USER_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_USER_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_USER_WORKGROUP, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_USER_LOGGEDIN, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_USER_TOPGROUP, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_PROJECT_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_SUBPROJECT_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_PROJECTTASK_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_CLIENT_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_CLIENT_DISABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_EXPENSE_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.RECORD_CATEGORY_ENABLED, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.ROCKER_COLLAPSE, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.ROCKER_EXPAND, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                // FILTER is listed a second time at the smaller size, so the list holds it at both
                // EIGHTPIXELS * 4 and EIGHTPIXELS * 2.
                oAllImages.Add(new ImageCacheItem() { ImageName = cysafen.Images.FILTER, ImageSize = cysafen.Images.EIGHTPIXELS * 2 });
                return Json(new { success = true, imagecache = oAllImages, result = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "GetImageCacheList: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns the collapse and expand rocker images as data URLs at EIGHTPIXELS * 2, the same
        /// size given for them in the image cache list. Both are returned in one response, under
        /// collapseimage and expandimage.
        /// </summary>
        public JsonResult AjaxGetCollapseExpandImages()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                string sCollapse = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.ROCKER_COLLAPSE, cysafen.Images.EIGHTPIXELS * 2));
                string sExpand = cysafen.Images.GetBase64UrlString(cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.ROCKER_EXPAND, cysafen.Images.EIGHTPIXELS * 2));

                return Json(new { success = true, result = "", collapseimage = sCollapse, expandimage = sExpand }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "GetCollapseExpandImages: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Converts a client-side JSMenuCmdItem into a server MenuCmdItem. The constructor is given
        /// null dataset, prompt and context arguments, and the fields are then copied across one by
        /// one. TargetRecordset is looked up through QueryRecordset by table name and record id
        /// only when the client sent one; otherwise it stays null.
        /// </summary>
        protected MenuCmdItem CreateNewMenuCmdItem(JSMenuCmdItem JSMenuCmd)
        {
            MenuCmdItem oCreatedMenu = new MenuCmdItem(JSMenuCmd.text, "", (BaseDataSet)null, (BaseDataSet)null, (Prompt)null, (cysafen.AppContext)null);
            oCreatedMenu.Text = JSMenuCmd.text;
            oCreatedMenu.Value = JSMenuCmd.value;
            // Cleared explicitly so the result holds no recordset unless the client supplied a
            // target below.
            oCreatedMenu.TargetRecordset = null;
            if (JSMenuCmd.TargetRecordset != null)
                oCreatedMenu.TargetRecordset = QueryRecordset(JSMenuCmd.TargetRecordset.tablename, JSMenuCmd.TargetRecordset.recordid);
            oCreatedMenu.Prompt = JSMenuCmd.Prompt;
            oCreatedMenu.TargetReportPath = JSMenuCmd.TargetReportPath;
            oCreatedMenu.TargetReportObjectId = JSMenuCmd.TargetReportObjectId;
            oCreatedMenu.ExtraInfo = JSMenuCmd.ExtraInfo;

            return oCreatedMenu;
        }

        public JsonResult AjaxGetFenmeNexAboutMessage()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                cysafen.Version oVersion = new cysafen.Version(oGlobalVars);
                string sMessage = oGlobalVars.sAppName + "®\r\n\r\nVersion: " + cysafen.Version.sVer + "\r\nBuild date: " + cysafen.Version.BuildDateAsText + "\r\n\r\n" +
                    oVersion.Copyright + ", " + oVersion.AllRightsReserved + ", " + oVersion.Trademarked + "\r\n\r\n\r\n" +
                    "MS Project® is copyright Microsoft Corporation\r\nMS Excel® is copyright Microsoft Corporation\r\nMS Word® is copyright Microsoft Corporation\r\n" +
                    "MS SQL® is copyright Microsoft Corporation\r\nMS Access® is copyright Microsoft Corporation\r\nQuickBooks® is copyright Intuit Inc.\r\n\r\n\r\n" +
                    "www.vendor-site.example";

                return Json(new { success = true, title = sMessage, result = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "GetFenmeNexAboutMessage: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns the report menu as a JSON string in the content field. When the session has no
        /// GlobalVars or an empty SQL connection string, it returns success=true with no content
        /// field instead of an error, so the client simply gets no reports.
        /// </summary>
        public JsonResult AjaxGetReportFolders()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                if (oGlobalVars == null || string.IsNullOrEmpty(oGlobalVars.sSQLConnect))
                    return Json(new { success = true, result = "" }, JsonRequestBehavior.AllowGet);

                ModelReport oModelReport = new ModelReport();
                // EnumerateReportFiles yields the menu items and BuildJsonStringFromMenuItems
                // turns them into the string sent to the client.
                List<MenuCmdItem> oReportMenus = oModelReport.EnumerateReportFiles();
                String sEmbeddedReportsHtml = BuildJsonStringFromMenuItems(oReportMenus);
                return Json(new { success = true, content = sEmbeddedReportsHtml, result = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "AjaxGetReportFolders: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Downloads the update file, parses it and composes a status title plus a fixed
        /// explanation about installing on the web server. Parsing must follow the download because
        /// ParseUpdateFileContents works on what was fetched. The response is success=true even
        /// when the file is invalid; validupdatefile tells the client which case applies.
        /// </summary>
        public JsonResult AjaxCheckForUpdates()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                AutoUpdater oAutoUpdater = new AutoUpdater();
                oAutoUpdater.DownloadUpdatesFileFromServer();
                oAutoUpdater.ParseUpdateFileContents();
                string sText = "";
                if (oAutoUpdater.bValidUpdateFile)
                {
                    // When the running program is newer than the newest published update, the
                    // latest version is raised to the program version so the reported Latest is
                    // never below Program. Example: program 5.2 and update file 5.1 give Latest
                    // 5.2 and Program 5.2.
                    if (oAutoUpdater.dExeVersion > oAutoUpdater.dLatestUpdateVersion)
                        oAutoUpdater.dLatestUpdateVersion = oAutoUpdater.dExeVersion;

                    // bHasLatestUpdateVersion, set by the parser, chooses between the two headline
                    // texts.
                    if (!oAutoUpdater.bHasLatestUpdateVersion)
                        sText = "There's an update available!";
                    else
                        sText = "You have the latest version.";
                    sText += "\r\nLatest: " + oAutoUpdater.dLatestUpdateVersion.ToString();
                    sText += "\r\nProgram: " + oAutoUpdater.dExeVersion.ToString();
                }
                else
                {
                    // For an unusable update file the download error text is appended below the
                    // headline so the user can see why.
                    sText = "Unable to get update information from www.vendor-site.example";
                    sText += "\r\n";
                    sText += oAutoUpdater.sDownloadError;
                }

                string sExplanation = "Updates must be installed on your web server, not personal workstations. " +
                    "These updates must be installed manually, and normally require IT support." +
                    "\r\n\r\nDownload the Web installer from:\r\n" +
                    "www.vendor-site.example";

                return Json(new { success = true, result = "", title = sText, body = sExplanation, 
                    validupdatefile = oAutoUpdater.bValidUpdateFile, latestupdateversion = oAutoUpdater.dLatestUpdateVersion,
                    programversion = oAutoUpdater.dExeVersion, updatename = oAutoUpdater.sUpdateName, updateenhancements = oAutoUpdater.sUpdateEnhancements
                    }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "CheckForUpdates: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Thin wrapper around CreateAndReturnNewDatabaseRecord that returns only its JSON and
        /// drops the created recordset. The connection check here runs outside any try block, so an
        /// exception it throws is not turned into a JSON error by this method.
        /// </summary>
        public JsonResult AjaxCreateNewDatabaseRecord(string ContentType, string ObjectTable, string SelectedDataType, string SelectedTableId, string SelectedRecordId,
            string SelectedColumnId, string FilterJsonString, string SettingsJsonString, string DateString)
        {
            CheckReestablishDatabaseConnectionAndSession();
            BaseDataSet oNewRecord = null;
            JsonResult oJsonResult = CreateAndReturnNewDatabaseRecord(ContentType, ObjectTable, SelectedDataType, SelectedTableId, SelectedRecordId,
                                SelectedColumnId, FilterJsonString, SettingsJsonString, DateString, out oNewRecord);

            return oJsonResult;
        }
        /// <summary>
        /// Creates, fills and saves a new record for ObjectTable. The steps run in order: resolve
        /// the selected record and display options, create the recordset, check UI access, create
        /// the row, copy values from the selected record and then from the display options, set
        /// start and end dates, apply type-specific defaults, apply a parsed time period, then
        /// Update. The out Recordset is set to null on access denial so callers can test it before
        /// using it.
        /// </summary>
        public JsonResult CreateAndReturnNewDatabaseRecord(string ContentType, string ObjectTable, string SelectedDataType, string SelectedTableId, string SelectedRecordId,
            string SelectedColumnId, string FilterJsonString, string SettingsJsonString, string DateString, out BaseDataSet Recordset)
        {
            // Assigned before the try so the out parameter is definitely assigned on every return,
            // including the catch path.
            Recordset = null;
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                // The tagged column text is converted to a database column name first because
                // ParseTimePeriodDates below reads the converted value.
                SelectedColumnId = BaseDataSet.ConvertTaggedTextToDbColumn(SelectedColumnId);
                BaseDataSet oSelectedRecord = new BaseDataSet(oGlobalVars).GetRecordSet(SelectedRecordId, SelectedTableId, true);
                BaseDisplayOptions oDisplayOptions = CreateDisplayOptionsFromContentType(ContentType, FilterJsonString, SettingsJsonString);
                oDisplayOptions.BuildFilterFromJsonString(FilterJsonString);
                DateTime dtStart, dtEnd;
                // Succeeds when the selected column names a time period, giving its start and end
                // dates; they are used near the end only if it succeeded.
                bool bParsedTimePeriodDates = new BaseDataSet(oGlobalVars).ParseTimePeriodDates(SelectedColumnId, out dtStart, out dtEnd);
                bool bIsTimesheetGrid = oDisplayOptions is TimesheetGridDisplayOptions;

                Recordset = new BaseDataSet(oGlobalVars).CreateRecordSetFromTable(ObjectTable);
                if (Recordset == null)
                    return Json(new { success = false, result = "CreateNewDatabaseRecord failed for: " + ObjectTable }, JsonRequestBehavior.AllowGet);

                string sReason = "";
                // Access is checked before any row is created, so a denied user leaves nothing
                // behind; the reason comes back as a message with the User Rights icon.
                bool bCanAccess = new BaseDataSet(oGlobalVars).UIActionAccessToRecordsetProperties(Recordset, out sReason);
                if (!bCanAccess)
                {
                    Recordset = null;
                    return Json(new { success = true, displaymessage = true, icon = "User Rights", body = sReason, content = "" }, JsonRequestBehavior.AllowGet);
                }

                // For the lock date ranges grid the recordset is replaced by a
                // TimesheetLockDatesSet whatever ObjectTable named; this happens after the access
                // check, which used the table's own recordset.
                if (ContentType == BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString())
                    Recordset = new TimesheetLockDatesSet(oGlobalVars);

                // The id returned here is replaced after Update by GetGUID, which is what the
                // response carries.
                string sRecordId = Recordset.CreateRecord();
                // Values are copied from the selected record first and from the display options
                // second; both steps are skipped when their source is null.
                if (oSelectedRecord != null)
                    Recordset.CopyValuesFromRecordset(oSelectedRecord);
                if (oDisplayOptions != null)
                    Recordset.CopyValuesFromDisplayOptions(oDisplayOptions);

                // An empty DateString becomes DateTime.MinValue, which fails the year test below,
                // so an omitted date and any parsed year of 1970 or earlier both fall back to the
                // current time.
                DateTime dtDateClicked = string.IsNullOrEmpty(DateString) ? DateTime.MinValue : Globals.StringToDateTime(DateString);
                if (dtDateClicked.Year > 1970)
                {
                    // A clicked day keeps its date and gets 08:00:00 as its time, and start and
                    // end are set to that same value.
                    dtDateClicked = new DateTime(dtDateClicked.Year, dtDateClicked.Month, dtDateClicked.Day, 8, 0, 0);
                    Recordset.SetStartDateNoUpdate(dtDateClicked);
                    Recordset.SetEndDateNoUpdate(dtDateClicked);
                }
                else
                {
                    // Without a clicked date, start and end both take the current time converted
                    // to the user's time zone.
                    DateTime dtNow = Recordset.ConvertDateWithUserTimeZone(DateTime.Now, false);
                    Recordset.SetStartDateNoUpdate(dtNow);
                    Recordset.SetEndDateNoUpdate(dtNow);
                }

                // A new user without a parent is placed under the top-level group returned by
                // QueryTopLevelGroup.
                if (Recordset is UserSet)
                {
                    UserSet oUser = (UserSet)Recordset;
                    if (string.IsNullOrEmpty(oUser.GetParentId()))
                        oUser.SetParentId(new UserSet(oGlobalVars).QueryTopLevelGroup());
                }
                // Tasks made here get EntryType "1"; the timer action later overwrites it with
                // "2".
                if (Recordset is TaskSet)
                    Recordset.SetValue("EntryType", "1");

                // A parsed period replaces the dates set above only on a timesheet grid or when no
                // record was selected; otherwise the clicked date or the current time stays.
                if (bParsedTimePeriodDates)
                {
                    if (bIsTimesheetGrid || oSelectedRecord == null)
                    {
                        Recordset.SetDateRange(dtStart, dtEnd);
                    }
                }

                // The history hint "EN" is set right before Update; the timer path later sets "ST"
                // before its own Update.
                Recordset.sHistoryHint = "EN";
                Recordset.Update();
                // Read after Update so the response carries the id of the saved row.
                sRecordId = Recordset.GetGUID();

                return Json(new { success = true, result = "", contenttype = "cysafen.BaseDataSet", tablename = ObjectTable, recordid = sRecordId }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "CreateNewDatabaseRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Checks that a record id exists in a table. When it is not found the response has
        /// success=false and results=false; when found it echoes the table and id with
        /// isrecord=true so the client can open it as a BaseDataSet.
        /// </summary>
        public JsonResult AjaxIsDatabaseRecord(string ObjectTable, string ObjectRecordId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                BaseDataSet oSelectedRecord = new BaseDataSet(oGlobalVars).GetRecordSet(ObjectRecordId, ObjectTable, false);
                if (oSelectedRecord == null)
                    return Json(new { success = false, results = false, result = "IsDatabaseRecord is not a record" }, JsonRequestBehavior.AllowGet);

                return Json(new { success = true, result = "", isrecord = true, contenttype = "cysafen.BaseDataSet", tablename = ObjectTable, recordid = ObjectRecordId }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "IsDatabaseRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Chooses the full or small application layout from the window width. The app is full size
        /// when the width is at least FullAppMinWidth; ForceSmallApp then overrides to small and
        /// takes precedence over ForceFullApp. The choice is stored in controller fields and saved
        /// to the session. Example: width 1200 with minimum 1024 gives full; the same with
        /// ForceSmallApp gives small. Any exception returns the full layout.
        /// </summary>
        public PartialViewResult AjaxSelectAppSizePartialView(string ApplicationWindowWidth, string ApplicationWindowHeight, string FullAppMinWidth, bool ForceSmallApp, bool ForceFullApp)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                // The string sizes are parsed with Globals.StringToLong and kept in controller
                // fields along with the resulting flag.
                nApplicationWindowWidth = Globals.StringToLong(ApplicationWindowWidth);
                nApplicationWindowHeight = Globals.StringToLong(ApplicationWindowHeight);
                nFullAppMinWidth = Globals.StringToLong(FullAppMinWidth);
                bFullSizeApp = nApplicationWindowWidth >= nFullAppMinWidth;
                if (ForceSmallApp)
                    bFullSizeApp = false;
                else if (ForceFullApp)
                    bFullSizeApp = true;
                SessionData.SaveFullSizeAppToSession(bFullSizeApp);
                if (bFullSizeApp)
                    return PartialView("~/Views/AppSizes/FullApp.cshtml");
                return PartialView("~/Views/AppSizes/SmallApp.cshtml");
            }
            catch (Exception ex)
            {
                string sError = ex.Message + "\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace);
                return PartialView("~/Views/AppSizes/FullApp.cshtml");
            }
        }

        /// <summary>
        /// Starts a timer for the logged-in user. When a timer is already running, StopRunningTimer
        /// true stops it and carries on to create a new one, while false returns a description of
        /// the running timer and its id without creating anything. The new timer is created through
        /// CreateAndReturnNewDatabaseRecord for the Tasks table with no column and no date, so it
        /// starts at the current user time, and is then assigned to the user and saved again.
        /// </summary>
        public JsonResult AjaxCheckStartTimerForLoggedInUser(string ContentType, string SelectedDataType, string SelectedTableId, string SelectedRecordId, 
            string FilterJsonString, string SettingsJsonString, string StopRunningTimer)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                bool bStopRunningTimer = Globals.StringToBool(StopRunningTimer);
                string sRunningTimerId = "";
                TaskSet oRunningTimerChecker = new TaskSet(oGlobalVars);
                // QueryTimingTask reports whether this user has a running timer and fills
                // sRunningTimerId through the ref argument.
                if (oRunningTimerChecker.QueryTimingTask(oGlobalVars.UserLogin.sUserId, ref sRunningTimerId))
                {
                    if (bStopRunningTimer)
                    {
                        string sReason = "";
                        // The stop reason is not used; control falls through to create the new
                        // timer.
                        new TaskSet(oGlobalVars).StopTimerByUser(oGlobalVars.UserLogin.sUserId, false, false, ref sReason);
                    }
                    else
                    {
                        TaskSet oRunningTimer = new BaseDataSet(oGlobalVars).GetTimelogSet(sRunningTimerId, false);
                        string sMsg = "The timer is already running for " + oGlobalVars.UserLogin.sUsername;
                        if (oRunningTimer != null)
                        {
                            sMsg += "\r\n\r\n";
                            sMsg += "Start: " + oRunningTimer.GetStartTimeAsString() + "\r\n";
                            sMsg += "Project: " + oRunningTimer.GetProjectName();
                        }
                        // The running timer's id is returned so the client can open that record;
                        // the start time and project lines are added only if the record loads.
                        return Json(new { success = true, result = "", alreadyrunning = false, body = sMsg, contenttype = "cysafen.BaseDataSet", tablename = "Tasks", recordid = sRunningTimerId }, JsonRequestBehavior.AllowGet);
                    }
                }

                BaseDataSet oNewRecord = null;
                // An empty column and a null DateString are passed, so no time period applies and
                // the start falls back to the current time.
                JsonResult oJsonResult = CreateAndReturnNewDatabaseRecord(ContentType, "Tasks", SelectedDataType, SelectedTableId, SelectedRecordId,
                                    "", FilterJsonString, SettingsJsonString, null, out oNewRecord);
                // When creation fails or access is denied, oNewRecord is null and the generic
                // failure below is returned; the JSON from the creation call is not forwarded.
                if (oNewRecord != null)
                {
                    if (oNewRecord is TaskSet oTask)
                    {
                        // The timer is set to the logged-in user, marked EntryType "2" and given a
                        // stop date of 0001-01-01, which equals DateTime.MinValue's date.
                        oTask.SetUserIdUpdate(oGlobalVars.UserLogin.sUserId);
                        oTask.SetValue("EntryType", "2");
                        oTask.SetStopDate(new DateTime(1, 1, 1));
                        oTask.sHistoryHint = "ST";
                        // This second Update follows the one inside
                        // CreateAndReturnNewDatabaseRecord and is saved with the history hint
                        // "ST".
                        oTask.Update();
                        string sRunningTimer = oTask.GetGUID();
                        string sMsg = "Timer started:\r\n";
                        sMsg += "    " + oTask.GetStartTimeAsString() + "\r\n";
                        sMsg += "    " + oTask.GetProjectName() + "\r\n";
                        // The project task line is added only when the task has a non-empty
                        // project task name.
                        if (!string.IsNullOrEmpty(oTask.GetProjectTaskName()))
                            sMsg += "    " + oTask.GetProjectTaskName() + "\r\n";
                        return Json(new { success = true, result = "", alreadyrunning = true, body = sMsg, contenttype = "cysafen.BaseDataSet", tablename = "Tasks", recordid = sRunningTimer }, JsonRequestBehavior.AllowGet);
                    }
                }

                return Json(new { success = false, result = "Failed to create timer" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "CheckStartTimerForLoggedInUser: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Stops the logged-in user's timers when one is running. StopAllTimersByValues is called
        /// with the user id and two empty values, and the reason text it returns becomes part of
        /// the message. The running timer's id is returned; when none runs, the reply has
        /// alreadyrunning=false and no record id.
        /// </summary>
        public JsonResult AjaxCheckStopTimerForLoggedInUser()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sRunningTimerId = "";
                TaskSet oRunningTimerChecker = new TaskSet(oGlobalVars);
                if (oRunningTimerChecker.QueryTimingTask(oGlobalVars.UserLogin.sUserId, ref sRunningTimerId))
                {
                    string sReason = "";
                    oRunningTimerChecker.StopAllTimersByValues(oGlobalVars.UserLogin.sUserId, "", "", out sReason);
                    string sMsg = "Your timer was stopped.\r\n\r\n    " + sReason;
                    return Json(new { success = true, result = "", alreadyrunning = true, body = sMsg, contenttype = "cysafen.BaseDataSet", tablename = "Tasks", recordid = sRunningTimerId }, JsonRequestBehavior.AllowGet);
                }

                string sMsg2 = "A timer is not running for " + oGlobalVars.UserLogin.sUsername;
                return Json(new { success = true, result = "", alreadyrunning = false, body = sMsg2}, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "CheckStartTimerForLoggedInUser: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Reports whether the logged-in user has a running timer. The start time and project in
        /// the message are read from the same checker instance that ran QueryTimingTask;
        /// alreadyrunning carries the boolean result.
        /// </summary>
        public JsonResult AjaxCheckTimerStatusForLoggedInUser()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sMessage = "";
                string sRunningTimerId = "";
                TaskSet oRunningTimerChecker = new TaskSet(oGlobalVars);
                bool bTimerRunning = oRunningTimerChecker.QueryTimingTask(oGlobalVars.UserLogin.sUserId, ref sRunningTimerId);
                if (bTimerRunning)
                {
                    sMessage = "A timer is running for " + oGlobalVars.UserLogin.sUsername +
                        "\r\n    " + oRunningTimerChecker.GetStartTimeAsString() + 
                        "\r\n    " + oRunningTimerChecker.GetProjectName();
                }
                else
                {
                    sMessage = "A timer is not running for " + oGlobalVars.UserLogin.sUsername;
                }

                return Json(new { success = true, result = "", alreadyrunning = bTimerRunning, body = sMessage }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "CheckStartTimerForLoggedInUser: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Changes a user's password. The checks run in order and each failure returns
        /// success=false with its own text: the user must load, that user set must hold
        /// UR_CHANGE_PASS, the name must not be empty, OldPassword must equal the stored password,
        /// and the new password must pass IsStrongPassword with the username. Only then is it
        /// saved.
        /// </summary>
        public JsonResult AjaxChangeUserPassword(string UserId, string OldPassword, string NewPassword)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                UserSet oUserSet = new BaseDataSet(oGlobalVars).GetUserSet(UserId, false);
                if (oUserSet == null)
                    return Json(new { success = false, result = "User query failed. GetUserSet() Failed for: " + UserId }, JsonRequestBehavior.AllowGet);

                if (!oUserSet.HasRight(UserSet.UR_CHANGE_PASS))
                    return Json(new { success = false, result = "Your User Rights do not allow password changes. Check with your administrator." }, JsonRequestBehavior.AllowGet);

                string sUserName = oUserSet.GetName();
                if (string.IsNullOrEmpty(sUserName))
                    return Json(new { success = false, result = "The username is empty. Please enter a unique username first." }, JsonRequestBehavior.AllowGet);

                string sExistingPassword = oUserSet.GetPassword();
                // Plain string inequality, so the comparison is exact and case-sensitive.
                if (OldPassword != sExistingPassword)
                    return Json(new { success = false, result = "The old password does not match." }, JsonRequestBehavior.AllowGet);

                string sReason = "";
                // The username is passed along because IsStrongPassword judges the new password
                // against it; the reason text is returned as is.
                if (!UserSet.IsStrongPassword(sUserName, NewPassword, out sReason))
                    return Json(new { success = false, result = sReason }, JsonRequestBehavior.AllowGet);

                oUserSet.SetPassword(NewPassword);
                oUserSet.Update();

                // Compared case-insensitively; when the changed user is the logged-in one, the
                // session's login password is updated to stay in step with the database.
                if (string.Compare(UserId, oGlobalVars.UserLogin.sUserId, true) == 0)
                    oGlobalVars.UserLogin.sPassword = NewPassword;

                // Read back from the user set after Update; it and the new password are returned
                // encrypted with Globals.Encrypt under the same passphrase.
                string sDbPasswordText = oUserSet.GetPassword();
                string sJsExistingPassword = Globals.Encrypt(sDbPasswordText, "ENCRYPTION_PASSPHRASE_PLACEHOLDER");
                string sJsNewPassword = Globals.Encrypt(NewPassword, "ENCRYPTION_PASSPHRASE_PLACEHOLDER");
                return Json(new { success = true, result = "", existingpassword = sJsExistingPassword, newpassword = sJsNewPassword }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "ChangeUserPassword: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Reports whether the logged-in user has an active API key, with its prefix and trace
        /// level. Without an active key the prefix is empty and the level is 0. Unlike most actions
        /// here, the error reply carries only the exception message, without a stack trace.
        /// </summary>
        public JsonResult AjaxGetZapierApiKeyStatus()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sUserId = oGlobalVars.UserLogin.sUserId;

                ZapierApiKeySet oKeySet = new ZapierApiKeySet(oGlobalVars);
                bool bHasActiveKey = oKeySet.QueryActiveByUserID(sUserId);

                string sKeyPrefix = bHasActiveKey ? oKeySet.GetApiKeyPrefix() : "";
                int nTraceLevel = bHasActiveKey ? oKeySet.GetTraceLevel() : 0;

                return Json(new
                {
                    success = true,
                    hasactivekey = bHasActiveKey,
                    keyprefix = sKeyPrefix,
                    tracelevel = nTraceLevel,
                    result = ""
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "AjaxGetZapierApiKeyStatus: " + ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Accepts POST only and sets the logged-in user's API key trace level. No range check is
        /// made here; SetTraceLevelForUser decides whether the value is accepted and returns its
        /// reason text on refusal, which is passed to the client.
        /// </summary>
        [HttpPost]
        public JsonResult AjaxSetZapierTraceLevel(int nTraceLevel)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sUserId = oGlobalVars.UserLogin.sUserId;

                ZapierApiKeySet oKeySet = new ZapierApiKeySet(oGlobalVars);
                if (!oKeySet.SetTraceLevelForUser(sUserId, nTraceLevel, out string sReason))
                    return Json(new { success = false, result = sReason }, JsonRequestBehavior.AllowGet);

                return Json(new { success = true, result = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, result = "AjaxSetZapierTraceLevel: " + ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        #endregion
    }
}
