using SessionData = cysafen.SessionData;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Web.Security.AntiXss;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Web.Mvc;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>Returns JSON for whether the action succeeded, and if not, the error message.</summary>
        public JsonResult AjaxShowFilterActiveItems(string ShowActive)
        {
            try
            {
                // This runs before any session read so the SessionData calls below find a live
                // connection and session; every Ajax action here starts the same way.
                CheckReestablishDatabaseConnectionAndSession();
                // The raw ShowActive string is stored without parsing under the
                // FilterTreeShowActive key, so whatever later reads that key decides what counts
                // as true.
                SessionData.SaveStringValueToSession("FilterTreeShowActive", ShowActive);

                return Json(new { Success = true, Error = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // The message and the scrubbed stack trace are joined with an HTML break, so Error
                // is meant to be shown as HTML; ReplaceDirectoriesWithCodebase swaps local source
                // folders for placeholders before the text leaves the server.
                return Json(new { Success = false, Error = "AjaxShowFilterActiveItems: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Fills ModelFilterFavorites for the favourite type named by FilterTypeText and renders it
        /// into the favourites dialog partial view.
        /// </summary>
        public PartialViewResult AjaxLoadFavoritesTree(string FilterTypeText, string FilterTypeValue)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                FenmeNex_Web.Models.ModelFilterFavorites Model = new FenmeNex_Web.Models.ModelFilterFavorites();

                Model.sFavoriteType = FilterTypeText;

                // The type must be set before QueryFilterFavorites is called, because the query
                // takes no arguments and works from the model's own fields.
                Model.QueryFilterFavorites();

                return PartialView("~/Views/Dialogs/DialogFilterFavoritesTree.cshtml", Model);
            }
            catch (Exception ex)
            {
                // On failure this returns a placeholder partial view instead of JSON, so the
                // dialog still receives HTML. The placeholder names the favourite type and the
                // message but includes no stack trace.
                return GetUnavailablePartialView("Favorites: " + FilterTypeText + "\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Moves one record, identified by table and ID, to new start and end dates and saves it in
        /// one request. The separate start-only and finish-only actions below each change a single
        /// date.
        /// </summary>
        public JsonResult AjaxMoveRecord(string ContentType, string DbTable, string RecordId, string StartDate, string EndDate)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                // All four inputs are checked before any query, so a bad request gets a specific
                // message and the record is never loaded. The table is checked first, then the ID,
                // then the start date, then the end date.
                if (string.IsNullOrEmpty(DbTable))
                {
                    return Json(new { Success = false, Error = "No database table specified" }, JsonRequestBehavior.AllowGet);
                }
                if (string.IsNullOrEmpty(RecordId))
                {
                    return Json(new { Success = false, Error = "No database record specified" }, JsonRequestBehavior.AllowGet);
                }

                if (!cysafen.Globals.IsValidDate(StartDate))
                {
                    return Json(new { Success = false, Error = "Failed to parse start date: " + StartDate }, JsonRequestBehavior.AllowGet);
                }
                if (!cysafen.Globals.IsValidDate(EndDate))
                {
                    return Json(new { Success = false, Error = "Failed to parse end date: " + EndDate }, JsonRequestBehavior.AllowGet);
                }

                // QueryRecordset loads the record by table and ID; a null result takes the failure
                // branch below, whose message names both.
                cysafen.BaseDataSet Dataset = QueryRecordset(DbTable, RecordId);

                if (Dataset != null)
                {
                    System.DateTime NewStartDate;
                    System.DateTime NewEndDate;

                    // Both strings have already passed IsValidDate, so these conversions only ever
                    // run on checked input.
                    NewStartDate = cysafen.Globals.StringToDateTime(StartDate);
                    NewEndDate = cysafen.Globals.StringToDateTime(EndDate);

                    // The start is applied first and the end-only change second. That way the end
                    // date sent by the client is the last one written, however the start move
                    // treats the end.
                    Dataset.UIActionMoveToNewStartDate(NewStartDate);
                    Dataset.UIActionMoveEndDateOnly(NewEndDate);

                    // A single Update call after both changes writes them together. If it throws,
                    // the catch returns Success false.
                    Dataset.Update();

                    return Json(new { Success = true, Error = ""}, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // Reached when QueryRecordset returns null; the message names both the table
                    // and the record ID that were asked for.
                    return Json(new { Success = false, Error = "Failed to move record: " + DbTable + ", " + RecordId }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxMoveRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Changes the Gantt time interval for one content type and returns the resulting scale, so
        /// the client can redraw using the server's values.
        /// </summary>
        public JsonResult AjaxSetGanttInterval(string GanttInterval, string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                // Each content type keeps its own GanttScale in session, so changing one chart's
                // interval leaves the others alone. The scale is read, changed and then saved back
                // under the same content type.
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                Scale.SetInterval(GanttInterval);

                SessionData.SaveGanttScaleToSession(Scale, ContentType);

                // Start is sent as a string in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss, with
                // no time zone). The cell scale and pixels per day that SetInterval may have
                // changed are sent alongside it.
                return Json(new { Success = true, Error = "", CellScale = Scale.CellScale, Start = Scale.Start.ToString("s"), PixelsPerDay = Scale.dPixelsPerDay }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxSetGanttInterval: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Moves the visible Gantt start for one content type, and can also set the cell scale and
        /// pixels per day in the same round trip. The selected record is looked up by its ID alone
        /// and passed to SetStart.
        /// </summary>
        public JsonResult AjaxSetGanttStart(string GanttStart, string ContentType, string SelectedDataType, string SelectedTableId, string SelectedRecordId, string GanttCellScale = null, string GanttPixelsPerDay = null)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                cysafen.BaseDataSet dataSet = new cysafen.BaseDataSet(stvars).GetRecordSetFromIdOnly(SelectedRecordId);
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                Scale.SetStart(GanttStart, dataSet);

                // -1 is only a starting value: TryParse overwrites it, and the cell scale is
                // assigned only when parsing succeeds.
                int iCellScale = -1;

                if (!string.IsNullOrEmpty(GanttCellScale))
                {
                    // A non-numeric value such as "week" is skipped, and the scale keeps the cell
                    // scale it had after SetStart. Any integer that parses is cast to CELLSCALE
                    // exactly as given.
                    if (int.TryParse(GanttCellScale, out iCellScale))
                    {
                        Scale.CellScale = (cysafen.GanttScale.CELLSCALE)iCellScale;
                    }
                }
                // Pixels per day is applied after the start and the cell scale, and only when it
                // is sent; leaving it out keeps the stored value.
                if (!string.IsNullOrEmpty(GanttPixelsPerDay))
                {
                    Scale.SetPixelsPerDay(GanttPixelsPerDay);
                }

                // The scale is saved once, after all three changes, so the session holds their
                // combined result.
                SessionData.SaveGanttScaleToSession(Scale, ContentType);

                return Json(new { Success = true, Error = "", CellScale = Scale.CellScale, Start = Scale.Start.ToString("s"), PixelsPerDay = Scale.dPixelsPerDay }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxSetGanttStart: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Moves one record to a new start date, looking it up by ID alone with the extra true
        /// flag. It reports success as soon as the move call returns.
        /// </summary>
        public JsonResult AjaxSetGanttRecordStartDate(string ContentType, string RecordId, string DbTable, string NewStartDate)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                cysafen.BaseDataSet dataSet = new cysafen.BaseDataSet(stvars).GetRecordSetFromIdOnly(RecordId, true);

                if (dataSet != null)
                {
                    // An unparsable date skips the move and falls through to the generic failure
                    // after the try block.
                    if (cysafen.Globals.IsValidDate(NewStartDate))
                    {
                        System.DateTime newStart = cysafen.Globals.StringToDateTime(NewStartDate);

                        // The year test treats dates up to 1970 as empty. For example, a parsed
                        // year of 1970 is refused and falls through, while 1971 is moved.
                        if (newStart.Year > 1970)
                        {
                            dataSet.UIActionMoveToNewStartDate(newStart);

                            return Json(new { Success = true, Error = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                else
                {
                    // A missing record gets its own message naming the ID, unlike a refused date,
                    // which reaches the generic failure below.
                    return Json(new { Success = false, Error = "AjaxSetGanttRecordStartDate Record cannot be found by ID: " + RecordId }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxSetGanttRecordStartDate: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

            // Reached only when the record was found but the date was unparsable or not later than
            // 1970.
            return Json(new { Success = false, Error = "AjaxSetGanttRecordStartDate failed for record ID: " + RecordId }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Works like the start-date action but changes only the end date, through
        /// UIActionMoveEndDateOnly.
        /// </summary>
        public JsonResult AjaxSetGanttRecordFinishDate(string ContentType, string RecordId, string DbTable, string NewFinishDate)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                cysafen.BaseDataSet dataSet = new cysafen.BaseDataSet(stvars).GetRecordSetFromIdOnly(RecordId, true);

                if (dataSet != null)
                {
                    if (cysafen.Globals.IsValidDate(NewFinishDate))
                    {
                        System.DateTime newFinish = cysafen.Globals.StringToDateTime(NewFinishDate);

                        // The same 1970 floor applies as in the start-date action; an earlier or
                        // unparsable date falls through to the failure message below.
                        if (newFinish.Year > 1970)
                        {
                            dataSet.UIActionMoveEndDateOnly(newFinish);

                            return Json(new { Success = true, Error = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                else
                {
                    return Json(new { Success = false, Error = "AjaxSetGanttRecordFinishDate Record cannot be found by ID: " + RecordId }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxSetGanttRecordFinishDate: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

            // Reached only when the record was found but the finish date was refused.
            return Json(new { Success = false, Error = "AjaxSetGanttRecordFinishDate failed for record ID: " + RecordId }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Sets the horizontal zoom of one content type's Gantt chart and returns the new value
        /// together with the scale start.
        /// </summary>
        public JsonResult AjaxSetGanttPixelsPerDay(string GanttPixelsPerDay, string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                Scale.SetPixelsPerDay(GanttPixelsPerDay);

                SessionData.SaveGanttScaleToSession(Scale, ContentType);

                // Here Start is the DateTime itself, which JsonResult serializes in its own date
                // form. The interval and start actions send the "s" string instead, so a client
                // reading both kinds of response meets two date formats.
                return Json(new { Success = true, Error = "", PixelsPerDay = Scale.dPixelsPerDay, Start = Scale.Start }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxSetGanttInterval: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Replaces the stored scale for this content type with a freshly constructed GanttScale
        /// built from the session's global variables. Interval, start and zoom all return to
        /// whatever that constructor sets.
        /// </summary>
        public JsonResult AjaxRevertGanttToDefaults(string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();
                cysafen.GanttScale Scale = SessionData.GetGanttScaleFromSession(ContentType);

                var newScale = new cysafen.GanttScale(stvars);

                SessionData.SaveGanttScaleToSession(newScale, ContentType);

                // As in the pixels-per-day action, Start is the raw DateTime, and the cell scale
                // is not returned.
                return Json(new { Success = true, Error = "", PixelsPerDay = newScale.dPixelsPerDay, Start = newScale.Start}, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxRevertGanttToDefaults: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Reports whether a QuickBooks connect or disconnect happened in the last five seconds. It
        /// uses static fields, which are shared by every request and every user in the process.
        /// </summary>
        public static bool IsRecentQBConnectOrDisconnect()
        {
            // The year test excludes default DateTime values (year 1), so before any connect this
            // part is false. For example, a connect recorded 3 seconds ago gives 3 < 5 and true,
            // while one recorded 7 seconds ago gives false.
            bool bConnect = (LastQuickBooksConnect.Year > 1970) && ((DateTime.Now - LastQuickBooksConnect).TotalSeconds < 5);
            bool bDisconnect = (LastQuickBooksDisconnect.Year > 1970) && ((DateTime.Now - LastQuickBooksDisconnect).TotalSeconds < 5);

            return bConnect || bDisconnect;
        }
        /// <summary>
        /// AjaxConnectToQuickBooksOnline calls this before building the redirect URL, so the
        /// five-second window starts when the connect attempt begins.
        /// </summary>
        public static void SetQBConnectTime()
        {
            LastQuickBooksConnect = DateTime.Now;
        }
        /// <summary>
        /// AjaxDisconnectFromQuickBooksOnline calls this only after Model.Disconnect completes; if
        /// that call throws, the disconnect time stays unchanged.
        /// </summary>
        public static void SetQBDisconnectTime()
        {
            LastQuickBooksDisconnect = DateTime.Now;
        }

        /// <summary>
        /// Asks the QuickBooks model for the redirect URL the browser should follow to connect, and
        /// returns it in the JSON.
        /// </summary>
        public JsonResult AjaxConnectToQuickBooksOnline()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                SetQBConnectTime();

                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                // Every QuickBooks action here gives the model this controller right after
                // constructing it and before calling any of its methods.
                Model.HomeController = this;

                string sRedirectUrl = Model.GetQuickBooksRedirectUrl(out sError);

                // Success is true whenever no exception occurs, even if GetQuickBooksRedirectUrl
                // reported an error in sError. The client therefore has to check Error and
                // RedirectUrl as well.
                return Json(new { Success = true, Error = sError, RedirectUrl = sRedirectUrl }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxConnectToQuickBooksOnline: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        public async System.Threading.Tasks.Task<JsonResult> AjaxDisconnectFromQuickBooksOnline()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                // This is awaited so that the disconnect time is recorded, and the response built,
                // only after the model has finished.
                await Model.Disconnect();

                SetQBDisconnectTime();

                // The redirect target is whatever string the session holds under this key. If the
                // key is absent or holds something other than a string, the as cast yields null
                // and RedirectUrl is sent as null.
                string sRedirectUrl = Session["Request.Url.PathAndQuery"] as string;
                return Json(new { Success = true, Error = sError, RedirectUrl = sRedirectUrl }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxDisconnectFromQuickBooksOnline: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Asks the model whether the stored QuickBooks connection is valid. The client reads
        /// bStillValid; Success only means that no exception was thrown.
        /// </summary>
        public async System.Threading.Tasks.Task<JsonResult> AjaxRefreshQuickBooksConnection()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                bool bStillValid = await Model.EnsureQuickBooksConnectionIsValid();

                return Json(new { Success = true, bStillValid = bStillValid }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxConnectToQuickBooksOnline: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// First step of the customer import: returns the customer count that the client then steps
        /// through with AjaxImportNextQBCustomer.
        /// </summary>
        public JsonResult AjaxQueryQbCustomerCount(string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                int iCount = 0;
                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;
                // The content type is set on the model before QueryCustomerCount runs, so the
                // model already holds it during the call.
                Model.PropertyContentType = ContentType;

                bool bSuccess = Model.QueryCustomerCount(out iCount, out sError);

                if (bSuccess)
                {
                    return Json(new { Success = true, iCount = iCount, Error = sError }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxQueryQbCustomerCount: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Imports one customer per request. The client calls this repeatedly until bDone is true
        /// and then calls AjaxEndQbCustomerImport; this controller keeps no position between calls,
        /// because each request builds a fresh model.
        /// </summary>
        public JsonResult AjaxImportNextQBCustomer(string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                int iRecord = 0;
                int iCount = 0;
                bool bDone = false;
                string sError = "";
                string sStatus = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;
                Model.PropertyContentType = ContentType;

                bool bSuccess = Model.ImportNextCustomer(out iRecord, out iCount, out bDone, out sStatus, out sError);

                if (bSuccess)
                {
                    // iRecord and iCount let the client show progress such as 12 of 40, and
                    // sStatus carries the model's status text for this step.
                    return Json(new { Success = true, iRecord = iRecord, iCount = iCount, bDone = bDone, sStatus = sStatus, Error = sError }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxImportNextQBCustomer: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Final step of the customer import, called after the last AjaxImportNextQBCustomer call
        /// has reported bDone.
        /// </summary>
        public JsonResult AjaxEndQbCustomerImport()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                bool bSuccess = Model.EndCustomerImport(out sError);

                if (bSuccess)
                {
                    return Json(new { Success = true, Error = sError }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxImportNextQBCustomer: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// First step of the record export. The model counts the records to send for ObjectDataType
        /// and FirstQuery, and reports the content type, table, record and custom where clause they
        /// come from.
        /// </summary>
        public JsonResult AjaxQueryQbExportRecordCount(string ObjectDataType, string FirstQuery)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                int iCount = 0;
                string sError = "";
                // CLIENTSGRID is only an initial value; as an out argument, it is always
                // overwritten by QueryExportRecordCount, even when the call returns false.
                cysafen.BaseDataSet.CONTENTTYPE DataContentType = cysafen.BaseDataSet.CONTENTTYPE.CLIENTSGRID;
                string sDbTable = "";
                string sRecordId = "";
                string sCustomWhere = "";
                string sCustomDisplayOptions = "";

                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                bool bSuccess = Model.QueryExportRecordCount(ObjectDataType, FirstQuery, out iCount, out sError, out DataContentType, out sDbTable, out sRecordId, out sCustomWhere);

                if (bSuccess)
                {
                    // The custom where clause is wrapped in display options under the Custom where
                    // filter with a fixed caption. It is then serialized to a JSON string and
                    // returned alongside the raw clause.
                    cysafen.BaseDisplayOptions displayoptions = new cysafen.BaseDisplayOptions(stvars);
                    
                    displayoptions.SetFilterValue("Custom where", sCustomWhere);
                    displayoptions.SetFilterValue("Custom where text", "QuickBooks Export Records");
                    sCustomDisplayOptions = displayoptions.GetFilterJsonString();

                    // DataContentType is sent as its enum name, not its number.
                    return Json(new { Success = true, iCount = iCount, Error = sError, ObjectDataType = ObjectDataType, DataContentType = DataContentType.ToString(), DbTable = sDbTable, RecordId = sRecordId, CustomWhere = sCustomWhere, CustomDisplayOptions = sCustomDisplayOptions }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxQueryQbExportRecordCount: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Exports one record per request, following the same count, next and end cycle as the
        /// customer import: repeat until bDone, then call AjaxEndQbExportRecords.
        /// </summary>
        public JsonResult AjaxExportNextQBRecord()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                int iRecord = 0;
                int iCount = 0;
                bool bDone = false;
                string sError = "";
                string sStatus = "";
                string sDataType = "";

                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                bool bSuccess = Model.ExportNextRecord(out iRecord, out iCount, out bDone, out sDataType, out sStatus, out sError);

                if (bSuccess)
                {
                    // In this response, sStatus holds the model's data type and Error holds its
                    // status text; sError is returned only on failure.
                    return Json(new { Success = true, iRecord = iRecord, iCount = iCount, bDone = bDone, sStatus = sDataType, Error = sStatus }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxExportNextQBRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Final step of the export, called once AjaxExportNextQBRecord has reported bDone.
        /// </summary>
        public JsonResult AjaxEndQbExportRecords()
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                bool bSuccess = Model.EndExportRecords(out sError);

                if (bSuccess)
                {
                    return Json(new { Success = true, Error = sError }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxImportNextQBCustomer: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sends a single invoice to QuickBooks, outside the step-by-step export cycle.
        /// </summary>
        public async System.Threading.Tasks.Task<JsonResult> AjaxExportInvoiceToQb(string InvoiceId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                string sError = "";
                FenmeNex_Web.Models.ModelQuickBooks Model = new FenmeNex_Web.Models.ModelQuickBooks();

                Model.HomeController = this;

                // The access token is awaited first because ExportInvoiceToQb is synchronous and
                // runs immediately afterwards.
                await Model.EnsureHasAccessToken();

                bool bSuccess = Model.ExportInvoiceToQb(InvoiceId, out sError);

                if (bSuccess)
                {
                    return Json(new { Success = true, Error = sError }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = sError }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxExportInvoiceToQb: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Polled by the client to start, restart and follow the auto-schedule of all project
        /// tasks, whose progress is kept in a ProgressResults object in session.
        /// </summary>
        public JsonResult AjaxGetAutoScheduleStatus(string Restart, string sAutoScheduleProjectTasksId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();
                // ExistingResults carries the flags bStarted, bComplete, bCancelPending and
                // bRestartPending, plus the percentage and progress text; the branches below only
                // read and set these.
                cysafen.ProgressResults ExistingResults = SessionData.GetAutoScheduleProgressResultsFromSession();
                bool bRestart = cysafen.Globals.StringToBool(Restart);

                // A restart requested while a run is still going does not start a new run here.
                // Instead it marks cancel and restart as pending and returns at once.
                if (bRestart && ExistingResults.bStarted && !ExistingResults.bComplete)
                {
                    ExistingResults.bCancelPending = true;
                    ExistingResults.bRestartPending = true;
                    ExistingResults.sProgress = "Cancelling and restarting...";
                }
                else if (ExistingResults.bRestartPending && ExistingResults.bStarted && !ExistingResults.bComplete)
                {
                    // While a restart is pending and the old run has not finished, each poll adds
                    // one dot, so the text reads "Cancelling and restarting..." with one more dot
                    // per call.
                    ExistingResults.sProgress += ".";
                }
                else if ((!ExistingResults.bStarted && !ExistingResults.bComplete) || ExistingResults.bRestartPending || bRestart)
                {
                    // Reached when no run has started, or when a restart is pending or requested
                    // and no run is still in progress; a finished run with no restart requested is
                    // only reported. The results object is passed by ref, so
                    // StartAutoScheduleAllProjectTasks works on the same instance or replaces it.
                    var newProjectTaskSet = new cysafen.ProjectTaskSet(stvars);
                    newProjectTaskSet.StartAutoScheduleAllProjectTasks(ref ExistingResults);
                }

                // The bStarted value in the response is taken from bComplete, so it turns true
                // when the run finishes.
                return Json(new { Success = true, bStarted = ExistingResults.bComplete, nPercentage = ExistingResults.nPercentage, sProgress = ExistingResults.sProgress }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxGetAutoScheduleStatus: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Runs a starts-with search on the named table and returns only the query errors, as
        /// comma-separated text.
        /// </summary>
        public JsonResult AjaxQueryStartsWith(string DbTableName, string FindPartialName)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                cysafen.BaseDataSet dataSet = new cysafen.BaseDataSet(stvars); // a base recordset can be used because names are required to be common among all data tables
                // CreateRecordSetFromTable maps the table name to a dataset; an unknown name gives
                // null and the specific error below.
                cysafen.BaseDataSet dataSetToSearch = dataSet.CreateRecordSetFromTable(DbTableName);

                if (dataSetToSearch == null)
                {
                    return Json(new { Success = false, Error = " AjaxQueryStartsWith cannot create recordset by DbTableName: " + DbTableName }, JsonRequestBehavior.AllowGet);
                }

                List<string> lisErrors = new List<string>();
                int nFound = dataSetToSearch.QueryStartsWith(FindPartialName, out lisErrors);
                string[] rgErrors = lisErrors.ToArray();
                string sErrors = cysafen.Globals.ArrayToCsv(rgErrors);

                return Json(new { Success = true, Error = "", QueryErrors = sErrors }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxQueryStartsWith: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Checks one right of the logged-in user, given either as its integer value or as the name
        /// of a public static int field on UserSet. It returns the right's name and access-denied
        /// text for the client to show.
        /// </summary>
        public JsonResult AjaxLoggedInUserHasRight(string UserRight)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();
                int iUserRight = -1;

                // Attempt to find the integer USER_RIGHT value

                if (!Int32.TryParse(UserRight, out iUserRight)) // if not an integer, must be an ID to look up
                {
                    // The name is looked up by reflection among UserSet's public static fields,
                    // and constants are found too, since a const is a static field. For example,
                    // "12" is used directly as 12, while a name is replaced by that field's value.
                    var field = typeof(cysafen.UserSet).GetField(UserRight, BindingFlags.Public | BindingFlags.Static);

                    // A missing field, or one whose type is not int, is reported as an unknown
                    // right and is never checked.
                    if (field != null && field.FieldType == typeof(int))
                    {
                        int value = (int)field.GetValue(null);

                        iUserRight = value;
                    }
                    else
                    {
                        return Json(new { Success = false, Error = "Unknown user right: " + UserRight}, JsonRequestBehavior.AllowGet);
                    }
                }

                // The user record is fetched by the session's login ID on each call rather than
                // taken from session.
                cysafen.UserSet user = new cysafen.BaseDataSet(stvars).GetUserSet(stvars.UserLogin.sUserId, true);

                if ((user != null) && user.HasRecord())
                {
                    bool bHasRight = user.HasRight(iUserRight);
                    string sUserRightName = new cysafen.UserSet(stvars).GetUserRightName(iUserRight);

                    // The title and message are empty strings when the right is held, so the
                    // client only has text to show when HasRight is false.
                    string sAccessDeniedTitle = (bHasRight ? "" : "Access Denied");
                    string sAccessDeniedMessage = (bHasRight ? "" : "Your user rights do not allow access. Check with your administrator. (" + sUserRightName + ")");

                    return Json(new { Success = true, HasRight = bHasRight, UserRightName = sUserRightName, AccessDeniedTitle = sAccessDeniedTitle, AccessDeniedMessage = sAccessDeniedMessage }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = "Cannot find logged-in user" }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxLoggedInUserHasRight: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// Checks a named feature for the logged-in user, who is loaded the same way as in the
        /// rights check. The feature name is passed to HasFeature as given, with true as its second
        /// argument.
        /// </summary>
        public JsonResult AjaxLoggedInUserHasFeature(string UserFeature)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                cysafen.GlobalVars stvars = SessionData.GetStGlobalVarsFromSession();

                cysafen.UserSet user = new cysafen.BaseDataSet(stvars).GetUserSet(stvars.UserLogin.sUserId, true);

                if ((user != null) && user.HasRecord())
                {
                    bool bHasFeature = user.HasFeature(UserFeature, true);

                    return Json(new { Success = true, HasFeature = bHasFeature }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { Success = false, Error = "Cannot find logged-in user" }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxLoggedInUserHasFeature: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
        public void RedirectToUrl(string url)
        {
            Redirect(url);
        }
        /// <summary>
        /// Scrubs stack trace text before it is sent to the browser by replacing four local source
        /// folder prefixes with bracketed placeholders. Null or empty input comes back unchanged.
        /// </summary>
        public static string ReplaceDirectoriesWithCodebase(string sError)
        {
            if (string.IsNullOrEmpty(sError))
            {
                return sError;
            }

            // string.Replace is ordinal and case-sensitive, so only paths spelled exactly like
            // these are changed. For example, a frame ending in
            // C:\Source\cysafen\cysafen\Globals.cs becomes [CysafenCodeBase]\Globals.cs.
            sError = sError.Replace("C:\\Source\\FenmeNex Web\\FenmeNex Web\\Controllers", "[WebCodeBase]");
            sError = sError.Replace("C:\\Source\\cysafen\\cysafen", "[CysafenCodeBase]");
            sError = sError.Replace("C:\\Source\\rpt\\rptdata", "[RptdataCodeBase]");
            sError = sError.Replace("C:\\Source\\bc\\bcdata", "[BcdataCodeBase]");

            return sError;
        }
        /// <summary>
        /// Removes script blocks and then URL-encodes whatever remains.
        /// </summary>
        public static string OutputEncodeValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return sValue;
            }

            // The lazy [\s\S]*? matches across line breaks and stops at the first closing tag. Two
            // script blocks are therefore removed separately, and the text between them is kept.
            string pattern = @"<script\b[^>]*>[\s\S]*?</script>"; // Regular expression to match <script>...</script>            

            Regex regex = new Regex(pattern);

            sValue = regex.Replace(sValue, ""); // Replace matches with an empty string to remove them

            // Encoding runs after the strip so the regex still sees raw angle brackets. For
            // example, "a<script>x()</script> b" becomes "a b" and then "a+b".
            sValue = HttpUtility.UrlEncode(sValue); // Mono has no AntiXssEncoder: form-url-encoding as HtmlFormUrlEncode

            return sValue;
        }
        /// <summary>
        /// Does the same script removal as OutputEncodeValue but without the URL encoding, so all
        /// other characters are kept as they are.
        /// </summary>
        public static string StripJavaScriptTag(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return sValue;
            }

            string pattern = @"<script\b[^>]*>[\s\S]*?</script>"; // Regular expression to match <script>...</script>            

            Regex regex = new Regex(pattern);

            sValue = regex.Replace(sValue, ""); // Replace matches with an empty string to remove them

            return sValue;
        }

        /// <summary>
        /// Shared by every request in the process because it is static; each entry pairs a username
        /// with the time of one failed attempt.
        /// </summary>
        private static List<FailedLoginAttempt> FailedLoginAttempts = new List<FailedLoginAttempt>();

        /// <summary>
        /// Holds one failed login attempt: the username given and the time it was tried.
        /// </summary>
        public class FailedLoginAttempt
        {
            public string sUsername { get; set; }
            public DateTime AttemptDate { get; set; }

            public FailedLoginAttempt(string name, DateTime attemptDate)
            {
                sUsername = name;
                AttemptDate = attemptDate;
            }
        }
    }
}
