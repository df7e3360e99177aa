/*
 * Serves the browser's AJAX requests for HTML partial views and JSON replies. It covers content
 * panes, filter trees, property grids, reports, barcode and QuickBooks screens, and AI chat.
 * AjaxGetPartialViewByContentType is the main entry: it routes a content-type string to one of the
 * Get…PartialView builders. Almost every action first calls
 * CheckReestablishDatabaseConnectionAndSession, then reads GlobalVars and other state from
 * SessionData, fills a model, runs the model's build step and renders a named view. The controller
 * fields BcData and bFullSizeApp are reloaded from the session on each call that uses them.
 * Failures become an "unavailable" partial view, or JSON with success=false, carrying the
 * exception message and a stack trace passed through ReplaceDirectoriesWithCodebase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;
using FenmeNex_Web.Models;
using cysafen;
using wipdata;
using radata;
using bcdata;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        public void CreateIISVirtualDirectory(string sVirtualDirectory)
        {
            if (string.IsNullOrEmpty(sVirtualDirectory))
                return;
        }

        /// <summary>
        /// Picks the display-options subclass for a content type. The order is an exact TIMESHEET
        /// match, then the "WIP_" prefix, then the "RA_" prefix, then a recordset lookup that can
        /// give calendar options, and finally grid options. The filter JSON is applied first and
        /// the settings JSON second. For example, "RA_X" gives ResourceAllocationDisplayOptions,
        /// and an unknown string gives RecordsetGridDisplayOptions. ContentType must not be null,
        /// because StartsWith is called on it.
        /// </summary>
        public static BaseDisplayOptions CreateDisplayOptionsFromContentType(string ContentType, string FilterJsonString, string SettingsJsonString = "")
        {
            // The session's GlobalVars goes into every options constructor below, so all options
            // objects share the current user's globals.
            GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
            BaseDisplayOptions oDisplayOptions = null;

            // The exact TIMESHEET comparison runs before the prefix tests, so a timesheet type
            // never falls into the WIP or RA branches.
            if (ContentType == BaseDataSet.CONTENTTYPE.TIMESHEET.ToString())
                oDisplayOptions = new TimesheetGridDisplayOptions(oGlobalVars);
            else if (ContentType.StartsWith("WIP_"))
                oDisplayOptions = new WipGridDisplayOptions(oGlobalVars);
            else if (ContentType.StartsWith("RA_"))
                oDisplayOptions = new ResourceAllocationDisplayOptions(oGlobalVars);

            if (oDisplayOptions == null)
            {
                // If this is not a WIP or Resource Allocation Property Type, presume it's a Recordset property
                // Get the DisplayType by comparing the recordset data type and the ISGRID, ISCHART, ISCALENDAR, and ISREPORT attributes
                bool bDataIsGrid = false;
                bool bDataIsGraph = false;
                bool bDataIsCalendar = false;
                bool bDataIsReport = false;
                // The four flags come back as out parameters. This method acts only on the
                // calendar flag, and only when a recordset type was found.
                Type oRecordsetType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bDataIsGrid, out bDataIsGraph, out bDataIsCalendar, out bDataIsReport);
                if (oRecordsetType != null)
                {
                    // Only the calendar flag switches away from the default. A type flagged as
                    // grid, graph or report still ends up with grid options at the fallback below.
                    if (bDataIsCalendar)
                        oDisplayOptions = new RecordsetCalendarDisplayOptions(oGlobalVars);
                }
            }

            if (oDisplayOptions == null)
            {
                // if nothing else, create a grid display
                oDisplayOptions = new RecordsetGridDisplayOptions(oGlobalVars);
            }

            // Add any filters
            if (!string.IsNullOrEmpty(FilterJsonString))
                oDisplayOptions.BuildFilterFromJsonString(FilterJsonString);

            // Add any other properties remembered from last display build? 
            if (!string.IsNullOrEmpty(SettingsJsonString))
                oDisplayOptions.BuildPropertiesFromJsonString(SettingsJsonString);

            // The result is never null, because the grid fallback above always fills any gap left
            // by the earlier branches.
            return oDisplayOptions;
        }

        /// <summary>
        /// Builds the filter tree for one content type and renders FilterTreePartialView. If any
        /// step throws, it shows the unavailable view labelled with the content type.
        /// </summary>
        public PartialViewResult AjaxGetFilterTreePartialView(string ContentType)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                ModelFilterTree oModelFilterTree = new ModelFilterTree();
                oModelFilterTree.ContentType = ContentType;
                // Query runs after ContentType is assigned, since ContentType is the only input
                // the model receives here.
                oModelFilterTree.Query();

                return PartialView("FilterTreePartialView", oModelFilterTree);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView(ContentType);
            }
        }

        /// <summary>
        /// Copies the selection and JSON inputs from the request into a ModelPropertyGrid, builds
        /// its tree grid and renders PropertyGridPartialView. When a record id arrives without its
        /// table, the table is looked up from the id before the model is filled.
        /// </summary>
        public PartialViewResult AjaxGetPropertyGridPartialView(string PropertyType, string ContentType, string SelectedDataType, string SelectedTable, string SelectedRecordId, string SelectedCellTable, string SelectedCellColumnId, string PropertyValuesJsonString, string FilterJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                ModelPropertyGrid oModelPropertyGrid = new ModelPropertyGrid();

                bool bHasSelectedTable = !string.IsNullOrEmpty(SelectedTable);
                bool bHasSelectedRecordId = !string.IsNullOrEmpty(SelectedRecordId);
                // This branch runs only when an id is present and the table is missing. If the
                // lookup returns null, SelectedTable stays empty and SelectedDataType keeps the
                // caller's value.
                if (bHasSelectedRecordId && !bHasSelectedTable)
                {
                    // Try to resolve the id to a table name
                    BaseDataSet oBaseDataSet = (new BaseDataSet(oGlobalVars)).GetRecordSetFromIdOnly(SelectedRecordId, true);
                    if (oBaseDataSet != null)
                    {
                        SelectedTable = oBaseDataSet.sDbTable;
                        // Type.ToString gives the full type name, so the data type becomes
                        // "cysafen.BaseDataSet" whenever the table was resolved this way.
                        SelectedDataType = typeof(cysafen.BaseDataSet).ToString();
                    }
                }

                oModelPropertyGrid.PropertyType = PropertyType;
                oModelPropertyGrid.ContentType = ContentType;
                oModelPropertyGrid.SelectedDataType = SelectedDataType;
                oModelPropertyGrid.SelectedTable = SelectedTable;
                oModelPropertyGrid.SelectedRecordId = SelectedRecordId;
                oModelPropertyGrid.SelectedCellTable = SelectedCellTable;
                oModelPropertyGrid.SelectedCellColumnId = SelectedCellColumnId;
                oModelPropertyGrid.PropertyValuesJsonString = PropertyValuesJsonString;
                oModelPropertyGrid.FilterJsonString = FilterJsonString;
                // BuildTreeGridModel runs only after all nine inputs are assigned, because it
                // reads them from the model.
                oModelPropertyGrid.BuildTreeGridModel();

                return PartialView("PropertyGridPartialView", oModelPropertyGrid);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                // Errors here are labelled with PropertyType, not ContentType.
                return GetUnavailablePartialView(PropertyType);
            }
        }


        /// <summary>
        /// Routes a content type to its builder. Null is rejected, then the type is saved for later
        /// rebuilds, then fixed types are tested by exact match. After that come "WIP_" and "RA_"
        /// prefixes, and finally a recordset lookup that prefers grid, then calendar, then graph.
        /// ValueString means different things per branch: a report path, an AI model set id, or
        /// "table~ids" for SPECIFICRECORDSGRID.
        /// </summary>
        public PartialViewResult AjaxGetPartialViewByContentType(string ContentType, string ValueString, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                // The null test must come before SaveLastContentRebuild and the StartsWith calls.
                // An empty string is not caught here and falls through to the recordset lookup.
                if (ContentType == null)
                    return GetUnavailablePartialView(ContentType);

                // Save for rebuilds
                SessionData.SaveLastContentRebuild(ContentType);

                // The content type has already been saved by this point, so even a type that later
                // resolves to the unavailable view is remembered as the last rebuild.
                if (ContentType == BaseDataSet.CONTENTTYPE.HOMEALLVIEWS.ToString())
                    return GetHomeAllViewsPartialView();
                if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString())
                    return GetReportPartialView(ValueString, FilterJsonString, SettingsJsonString);
                if (ContentType == BaseDataSet.CONTENTTYPE.BARCODESCAN.ToString())
                    return GetScanBarcodesPartialView(ValueString, FilterJsonString, SettingsJsonString);
                // The AI chat branch passes a null chat session id, and ValueString carries the
                // model set id.
                if (ContentType == BaseDataSet.CONTENTTYPE.AICHAT.ToString())
                    return GetScanAiChatPartialView(null, ValueString, FilterJsonString, SettingsJsonString);
                if (ContentType == BaseDataSet.CONTENTTYPE.QUICKBOOKS.ToString())
                    return GetScanQuickBooksPartialView(ValueString, FilterJsonString, SettingsJsonString);

                if (ContentType == BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString())
                    return GetRecordsetGridPartialViewBySpecifcRecords(ValueString, LayoutString, FilterJsonString, SettingsJsonString);
                // Prefix tests come after all exact matches, so a fixed content type is never
                // mistaken for a WIP or RA type.
                if (ContentType.StartsWith("WIP_"))
                    return GetWipPartialView(ContentType, ValueString, LayoutString, FilterJsonString, SettingsJsonString);
                if (ContentType.StartsWith("RA_"))
                    return GetResourceAllocationPartialView(ContentType, ValueString, LayoutString, FilterJsonString, SettingsJsonString);

                // Get the recordset type by finding the ContentType string in the table definitions ContentTypeAttribute
                bool bDataIsGrid;
                bool bDataIsGraph;
                bool bDataIsCalendar;
                bool bDataIsReport;
                Type oRecordsetType = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bDataIsGrid, out bDataIsGraph, out bDataIsCalendar, out bDataIsReport);
                if (oRecordsetType != null)
                {
                    // When a recordset type carries several flags, the first true test wins. For
                    // example, grid=true and calendar=true renders the grid view.
                    if (bDataIsGrid)
                        return GetRecordsetGridPartialViewByType(ContentType, oRecordsetType, LayoutString, FilterJsonString, SettingsJsonString);
                    if (bDataIsCalendar)
                        return GetRecordsetCalendarPartialViewByType(ContentType, oRecordsetType, FilterJsonString, SettingsJsonString);
                    if (bDataIsGraph)
                        return GetRecordsetChartPartialViewByType(ContentType, oRecordsetType, FilterJsonString, SettingsJsonString);

                }

                // Cannot find the data
                return GetUnavailablePartialView(ContentType);
            }
            catch (Exception ex)
            {
                // Any exception during routing or building is reported as the content type being
                // unavailable.
                string sEx = ex.Message;
                return GetUnavailablePartialView(ContentType);
            }
        }

        /// <summary>
        /// Builds a grid for a recordset class given as a Type. The class is instantiated with the
        /// session's GlobalVars, checked to be a BaseDataSet, wrapped in ModelRecordsetGrid
        /// together with the layout, filter and settings, and rendered as RecordsetGridPartialView.
        /// </summary>
        public PartialViewResult GetRecordsetGridPartialViewByType(string ContentType, Type RecordsetType, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();


                if (RecordsetType == null)
                    return GetUnavailablePartialView("Unknown");
                // Activator.CreateInstance looks for a public constructor that takes one
                // GlobalVars argument. If there is none, it throws, and the catch below turns that
                // into the unavailable view.
                object oObject = Activator.CreateInstance(RecordsetType, new object[] { oGlobalVars });
                BaseDataSet oBaseDataSet = oObject as BaseDataSet;
                // The "as" cast gives null for any class not derived from BaseDataSet, which is
                // reported by its type name instead of throwing.
                if (oBaseDataSet == null)
                    return GetUnavailablePartialView(RecordsetType.ToString());

                ModelRecordsetGrid oModelRecordsetGrid = new ModelRecordsetGrid();
                oModelRecordsetGrid.Recordset = oBaseDataSet;
                oModelRecordsetGrid.ContentType = ContentType;
                oModelRecordsetGrid.LayoutString = LayoutString;
                oModelRecordsetGrid.FilterJsonString = FilterJsonString;
                oModelRecordsetGrid.SettingsJsonString = SettingsJsonString;
                // BuildGridModelFromRecordset reads every property set above, so it must stay
                // after these assignments.
                oModelRecordsetGrid.BuildGridModelFromRecordset();

                return PartialView("RecordsetGridPartialView", oModelRecordsetGrid);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView(RecordsetType.ToString());
            }
        }

        /// <summary>
        /// Same instantiation steps as the grid builder, but the data goes into
        /// ModelRecordsetCalendar. BuildFromRecordset reports success as a bool and returns error
        /// text through an out parameter.
        /// </summary>
        public PartialViewResult GetRecordsetCalendarPartialViewByType(string ContentType, Type RecordsetType, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                if (RecordsetType == null)
                    return GetUnavailablePartialView("Unknown");
                object oObject = Activator.CreateInstance(RecordsetType, new object[] { oGlobalVars });
                BaseDataSet oBaseDataSet = oObject as BaseDataSet;
                if (oBaseDataSet == null)
                    return GetUnavailablePartialView(RecordsetType.ToString());

                ModelRecordsetCalendar oModelCalendar = new ModelRecordsetCalendar();
                oModelCalendar.Recordset = oBaseDataSet;
                oModelCalendar.ContentType = ContentType;
                oModelCalendar.FilterJsonString = FilterJsonString;
                oModelCalendar.SettingsJsonString = SettingsJsonString;
                string sErrors = "";
                bool bSucceeded = oModelCalendar.BuildFromRecordset(out sErrors);
                // Only a successful build renders the calendar. On failure, the error text from
                // BuildFromRecordset itself becomes the unavailable message.
                if (bSucceeded)
                    return PartialView("RecordsetCalendarPartialView", oModelCalendar);

                return GetUnavailablePartialView(sErrors);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView(RecordsetType.ToString());
            }
        }

        /// <summary>
        /// Same instantiation steps as the grid builder, but the data goes into
        /// ModelRecordsetChart. Build has no success result, so the chart view is rendered whenever
        /// Build returns without throwing.
        /// </summary>
        public PartialViewResult GetRecordsetChartPartialViewByType(string ContentType, Type RecordsetType, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                if (RecordsetType == null)
                    return GetUnavailablePartialView("Unknown");
                object oObject = Activator.CreateInstance(RecordsetType, new object[] { oGlobalVars });
                BaseDataSet oBaseDataSet = oObject as BaseDataSet;
                if (oBaseDataSet == null)
                    return GetUnavailablePartialView(RecordsetType.ToString());

                ModelRecordsetChart oModelChart = new ModelRecordsetChart();
                oModelChart.Recordset = oBaseDataSet;
                oModelChart.ContentType = ContentType;
                oModelChart.FilterJsonString = FilterJsonString;
                oModelChart.SettingsJsonString = SettingsJsonString;
                oModelChart.Build();
                return PartialView("RecordsetChartPartialView", oModelChart);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView(RecordsetType.ToString());
            }
        }

        /// <summary>
        /// Shows a grid of chosen records. TableWithRecordIds holds a table name and a
        /// comma-separated id list joined by '~'; for example, "Tasks~12,15" gives table "Tasks"
        /// and ids text "12,15". A blank recordset for that table is queried by those ids and shown
        /// through RecordsetGridPartialView.
        /// </summary>
        public PartialViewResult GetRecordsetGridPartialViewBySpecifcRecords(string TableWithRecordIds, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                if (string.IsNullOrEmpty(TableWithRecordIds))
                    return GetUnavailablePartialView("No records specified");

                // What's the table and the matches?
                string[] Parts = TableWithRecordIds.Split('~');
                // Text without '~' splits into one part, so reading Parts[1] throws
                // IndexOutOfRangeException. The catch then returns "Unknown: " followed by the
                // exception message.
                string sTable = Parts[0];
                string sIds = Parts[1];

                // Split the ids
                ArrayList oIds = cysafen.Globals.StringToArray(sIds, ',');
                // A null or empty id list is reported as no records for the named table before any
                // recordset is created.
                if (oIds == null || oIds.Count == 0)
                    return GetUnavailablePartialView("No records for: " + sTable);

                // Create a 'blank' recordset to be filled with the found ids (if any)
                BaseDataSet oBaseDataSet = (new BaseDataSet(oGlobalVars)).CreateRecordSetFromTable(sTable);
                if (oIds == null || oIds.Count == 0)
                    return GetUnavailablePartialView("No records for: " + sTable);

                // Query all fields
                int nNumRecords = oBaseDataSet.QueryByIds(oIds);

                // The count returned by QueryByIds is handed to the model as text in sNumRecords.
                ModelRecordsetGrid oModelRecordsetGrid = new ModelRecordsetGrid();
                oModelRecordsetGrid.Recordset = oBaseDataSet;
                // The content type is fixed to SPECIFICRECORDSGRID, the same value the dispatcher
                // routes to this method.
                oModelRecordsetGrid.ContentType = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString();
                oModelRecordsetGrid.sNumRecords = nNumRecords.ToString();
                oModelRecordsetGrid.LayoutString = LayoutString;
                oModelRecordsetGrid.FilterJsonString = FilterJsonString;
                oModelRecordsetGrid.SettingsJsonString = SettingsJsonString;
                oModelRecordsetGrid.BuildGridModelFromRecordset();

                return PartialView("RecordsetGridPartialView", oModelRecordsetGrid);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                // Unlike the type-based builders, the failure text here includes the exception
                // message.
                return GetUnavailablePartialView("Unknown: " + sEx);
            }
        }

        /// <summary>
        /// Renders a report through ModelReport. When no path is given, the default report path is
        /// used. If that is also empty, the report is shown as not specified. Exceptions show the
        /// message and the directory-replaced stack trace.
        /// </summary>
        public PartialViewResult GetReportPartialView(string sPathname, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // No reports yet?
                if (string.IsNullOrEmpty(sPathname))
                    sPathname = GetDefaultReportPathname();

                // This second test catches the case where the default report file does not exist,
                // because GetDefaultReportPathname then returns an empty string.
                if (string.IsNullOrEmpty(sPathname))
                    return GetUnavailablePartialView("Report pathname is not specified");

                ModelReport oModelReport = new ModelReport();
                oModelReport.sPathname = sPathname;
                oModelReport.FilterJsonString = FilterJsonString;
                oModelReport.SettingsJsonString = SettingsJsonString;
                string sErrorMsg = "";
                oModelReport.Build(out sErrorMsg);

                return PartialView("ReportPartialView", oModelReport);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Report Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Renders the barcode scanning screen. The controller's BcData field is refreshed from the
        /// session and stamped with the current GlobalVars. The model then gets both BcData and
        /// this controller before Build runs.
        /// </summary>
        public PartialViewResult GetScanBarcodesPartialView(string ValueString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                // BcData comes from the session, so its GlobalVars is reassigned on every call to
                // match the current session's globals before any model reads it.
                BcData.GlobalVars = oGlobalVars;

                ModelBarcodeScan oModelBarcodeScan = new ModelBarcodeScan();
                oModelBarcodeScan.HomeController = this;
                oModelBarcodeScan.BcData = BcData;
                oModelBarcodeScan.Build();

                return PartialView("BarcodesPartialView", oModelBarcodeScan);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Renders the QuickBooks screen. BcData is reloaded from the session into the controller
        /// field, and the model receives only the controller reference before Build.
        /// </summary>
        public PartialViewResult GetScanQuickBooksPartialView(string ValueString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();

                ModelQuickBooks oModelQuickBooks = new ModelQuickBooks();
                oModelQuickBooks.HomeController = this;
                oModelQuickBooks.Build();
                return PartialView("QuickBooksPartialView", oModelQuickBooks);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the child nodes of one tree item as JSON. The item key is parsed, and the record
        /// is loaded by id alone. Its sub-items are filtered by the session's FilterTreeShowActive
        /// value converted to a long. They are then turned into menu items and serialised to a JSON
        /// string.
        /// </summary>
        public JsonResult AjaxGetTreeListSubitems(string ItemText, string ItemValue, string ItemType)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                string sErrors = "";

                // ParseValueKey takes ItemValue and ItemType by ref, so both may be rewritten
                // before ItemValue is used as the record id.
                TreeListItem.ParseValueKey(ref ItemValue, ref ItemType);

                // Read the recordset based on it's id only
                BaseDataSet oBaseDataSet = (new BaseDataSet(oGlobalVars)).GetRecordSetFromIdOnly(ItemValue, false);
                if (oBaseDataSet != null)
                {
                    // Get the sub-items
                    List<TreeListItem> oTreeListItems = oBaseDataSet.BuildTreeListSubitems(true, false, Globals.StringToLong(SessionData.GetStringValueFromSession("FilterTreeShowActive")));
                    // A null or empty sub-item list falls through to a plain success reply with no
                    // JsonResult field.
                    if (oTreeListItems != null && oTreeListItems.Count > 0)
                    {
                        // Convert to a JSON structure for display in tree control
                        List<MenuCmdItem> oMenuItems = MenuCmdItem.FromTreeListItems(oTreeListItems, true, "", null);

                        // Build a JSON string
                        string sMenuItemsJson = BuildJsonStringFromMenuItems(oMenuItems);

                        // JsonResult holds an already-serialised string, so the client receives
                        // JSON text nested inside the JSON reply.
                        return Json(new { success = true, JsonResult = sMenuItemsJson, error = "" }, JsonRequestBehavior.AllowGet);
                    }
                }

                if (!string.IsNullOrEmpty(sErrors))
                    return Json(new { success = false, Msg = "AjaxGetContentTreeSubitems: " + sErrors }, JsonRequestBehavior.AllowGet);

                return Json(new { success = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                // The message and stack trace are joined with an HTML line break, matching the
                // other JSON error replies in this class.
                return Json(new { success = false, Msg = "AjaxGetContentTreeSubitems: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns the HTML of an item chooser form for barcode scanning. The session's BcData,
        /// stamped with current GlobalVars, and this controller are handed to ModelBarcodeScan. Any
        /// error text reported by BuildItemChooserHtml gives success=false.
        /// </summary>
        public JsonResult AjaxTapToStartItemChooserHtml(string ItemObjectType, string ItemPropertyType, string ItemDbTable, string ItemText, string ItemValue, string ItemValueId, string OnClickFunction)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = oGlobalVars;
                string sErrors = "";

                ModelBarcodeScan oModelBarcodeScan = new ModelBarcodeScan();
                oModelBarcodeScan.BcData = BcData;
                oModelBarcodeScan.HomeController = this;

                // Get the HTML to display the item chooser form
                string sHtml = oModelBarcodeScan.BuildItemChooserHtml(ItemObjectType, ItemPropertyType, ItemDbTable, ItemText, ItemValue, ItemValueId, OnClickFunction, out sErrors);
                // Errors are detected only through the out text. A non-empty string fails the
                // request even when HTML was also produced.
                if (!string.IsNullOrEmpty(sErrors))
                    return Json(new { success = false, Msg = "AjaxTapToStartItemChooserHtml: " + sErrors }, JsonRequestBehavior.AllowGet);

                return Json(new { success = true, Html = sHtml }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxTapToStartItemChooserHtml: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Renders a WIP grid. GetContentTypeFromPropertySettings may replace the incoming content
        /// type based on the settings JSON, and it outputs the WIP group. The replaced content
        /// type, not the original, is what the model stores.
        /// </summary>
        public PartialViewResult GetWipPartialView(string ContentType, string ValueString, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                // Starts at group zero, and the call below overwrites it through its out
                // parameter.
                WipData.WIP_GROUP nGroup = 0;

                ModelWipGrid oModelWipGrid = new ModelWipGrid();
                ContentType = oModelWipGrid.GetContentTypeFromPropertySettings(ContentType, SettingsJsonString, out nGroup);
                oModelWipGrid.WipGroup = nGroup;
                oModelWipGrid.ContentType = ContentType;
                oModelWipGrid.FilterJsonString = FilterJsonString;
                oModelWipGrid.SettingsJsonString = SettingsJsonString;
                oModelWipGrid.ValueString = ValueString;
                oModelWipGrid.LayoutString = LayoutString;
                oModelWipGrid.BuildGridModel();

                return PartialView("WipGridPartialView", oModelWipGrid);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Renders resource allocation data as either a chart or a grid. A first
        /// ModelResourceAllocationChart only resolves the content type and view type from the
        /// settings JSON. RaData.IsChart on that view type then chooses a freshly built chart model
        /// or a ModelResourceAllocationGrid.
        /// </summary>
        public PartialViewResult GetResourceAllocationPartialView(string ContentType, string ValueString, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();
                RaData.VIEWTYPE nViewType = 0;

                ModelResourceAllocationChart oModelRaChart = new ModelResourceAllocationChart();
                // The returned content type replaces the parameter, so both branches below receive
                // the resolved value.
                ContentType = oModelRaChart.GetContentTypeFromPropertySettings(ContentType, SettingsJsonString, out nViewType);

                // Building a display of the graph or the grid?
                bool bDisplayChart = RaData.IsChart(nViewType);
                if (bDisplayChart)
                {
                    ModelResourceAllocationChart oModelRaChart1 = new ModelResourceAllocationChart();
                    oModelRaChart1.ViewType = nViewType;
                    oModelRaChart1.ContentType = ContentType;
                    oModelRaChart1.FilterJsonString = FilterJsonString;
                    oModelRaChart1.SettingsJsonString = SettingsJsonString;
                    oModelRaChart1.ValueString = ValueString;
                    oModelRaChart1.Build();
                    // Resource allocation charts reuse RecordsetChartPartialView, the same view
                    // used by recordset charts.
                    return PartialView("RecordsetChartPartialView", oModelRaChart1);
                }
                else
                { 
                    ModelResourceAllocationGrid oModelResourceAllocation = new ModelResourceAllocationGrid();
                    oModelResourceAllocation.ViewType = nViewType;
                    oModelResourceAllocation.ContentType = ContentType;
                    oModelResourceAllocation.FilterJsonString = FilterJsonString;
                    oModelResourceAllocation.SettingsJsonString = SettingsJsonString;
                    oModelResourceAllocation.ValueString = ValueString;
                    oModelResourceAllocation.BuildGridModel();

                    return PartialView("ResourceAllocationGridPartialView", oModelResourceAllocation);
                }
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Builds the fallback view that every other builder uses on failure. The model carries the
        /// caller's message and the current call stack. If building that model throws, the view is
        /// rendered with no model at all.
        /// </summary>
        public PartialViewResult GetUnavailablePartialView(string sDataThatIsUnavailable)
        {
            try
            {
                ModelUnavailable oController = new ModelUnavailable();
                oController.Unavailable = sDataThatIsUnavailable;
                // Environment.StackTrace is the call stack at this point, not an exception's
                // trace, so it shows how the code reached the fallback.
                oController.StackTrace = ReplaceDirectoriesWithCodebase(Environment.StackTrace);
                return PartialView("UnavailablePartialView", oController);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return PartialView("UnavailablePartialView");
            }
        }

        /// <summary>
        /// Builds the home icon page. In full-size mode it uses a ten-column grid and one of two
        /// views, depending on whether the user is limited to barcode scanning. In compact mode it
        /// uses a five-column grid and the SmallApp view.
        /// </summary>
        public PartialViewResult GetHomeAllViewsPartialView()
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // Are they restricted to barcode scanning only?
                ModelHomeIcons oModelHomeIcons = new ModelHomeIcons();
                bool bIsBarcodeScanOnly = false;
                // The user record is fetched by the logged-in user's id. A null result leaves the
                // barcode-only flag false.
                UserSet oUserSet = (new BaseDataSet(oGlobalVars)).GetUserSet(oGlobalVars.UserLogin.sUserId, true);
                if (oUserSet != null && oUserSet.IsBarcodeScanOnly())
                    bIsBarcodeScanOnly = true;

                // Get full size desktop flag
                bFullSizeApp = SessionData.GetFullSizeAppFromSession();
                // bFullSizeApp is a controller field refreshed from the session on each call. The
                // barcode-only restriction is consulted only inside this branch.
                if (bFullSizeApp)
                {
                    oModelHomeIcons.BuildTenColumnIconGrid();   // set to 'full size' web app

                    // Restricted to barcode scanning only?
                    if (bIsBarcodeScanOnly)
                        return PartialView("HomeIconsBarcodeScanOnly", oModelHomeIcons);

                    return PartialView("HomeIconsPartialView", oModelHomeIcons);
                }

                // Else build and display compact sized web app
                oModelHomeIcons.BuildFiveColumnIconGrid();
                // The compact layout uses a full view path because its view lives outside the
                // controller's default view folder.
                return PartialView("~/Views/SmallApp/HomeIconsPartialView.cshtml", oModelHomeIcons);
            }
            catch (Exception ex)
            {
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns the AI chat as a full page view rather than a partial. The model set id is
        /// stored in the session for this chat session before the model is built. Errors come back
        /// as plain text content.
        /// </summary>
        public ActionResult GetAiChatWindowFullPageView(string AiChatSessionId, string AiModelSetId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                SessionData.SaveAiChatModelSetIdToSession(AiChatSessionId, AiModelSetId);

                ModelAiChat oModelAiChat = new ModelAiChat();
                oModelAiChat.sAiChatSessionId = AiChatSessionId;
                oModelAiChat.sAiModelSetId = AiModelSetId;
                oModelAiChat.Build();

                return View("AiChatWindow", oModelAiChat);
            }
            catch (Exception ex)
            {
                return Content("Error: " + ex.Message);
            }
        }
       
        // To show the AI Assistant scanning window
        public PartialViewResult GetScanAiChatPartialView(string AiChatSessionId, string ValueString, string FilterJsonString, string SettingsJsonString)
        {
            // Renders the AI chat window as a partial view inside the main page. It saves the
            // model set id in the session under the chat session id, which is null when called
            // from the dispatcher, then builds ModelAiChat.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                // valueString has the model set id to use
                string sAiModelSetId = ValueString;
                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // Save for model selections
                SessionData.SaveAiChatModelSetIdToSession(AiChatSessionId, sAiModelSetId);

                // Set what AI Model Set to use
                ModelAiChat oModelAiChat = new ModelAiChat();
                oModelAiChat.sAiChatSessionId = AiChatSessionId;
                oModelAiChat.sAiModelSetId = sAiModelSetId;
                oModelAiChat.Build();

                return PartialView("~/Views/Shared/AiChatWindowPartialView.cshtml", oModelAiChat);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return GetUnavailablePartialView("Error: " + ex.Message + "\r\n\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace));
            }
        }

        // Ajax to get the AI Chat Context Menu
        public JsonResult AjaxAiGetChatContextMenu(string AiChatSessionId, string AiModelSetId)
        {
            // Returns the AI chat context menu as a JSON string. LoadAiChatSessionVars fills
            // AiModelSet for the given session and model set ids. The menu items come from that
            // model set.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                ModelAiChat oModelAiChat = new ModelAiChat();
                oModelAiChat.sAiChatSessionId = AiChatSessionId;
                oModelAiChat.sAiModelSetId = AiModelSetId;
                oModelAiChat.LoadAiChatSessionVars();

                if (oModelAiChat.AiModelSet != null)
                {
                    List<MenuCmdItem> oMenuItems = oModelAiChat.AiModelSet.GetAiChatMenuCmdItems(oModelAiChat.AiModelSet, null);

                    // Convert to Json string to display
                    string sMenuItemsJson = BuildJsonStringFromMenuItems(oMenuItems);
                    return Json(new { success = true, JsonResult = sMenuItemsJson, error = "" }, JsonRequestBehavior.AllowGet);
                }

                // Without a model set, the reply still reports success, but carries only a message
                // and no JsonResult field.
                return Json(new { success = true, Msg = "AjaxAiGetChatContextMenu failed to get menu" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxAiGetChatContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // Use the AI Chat context menu to set the AI Chat reply display type
        public JsonResult AjaxAiSetChatDisplayType(string AiChatSessionId, string AiModelSetId, string AiChatReplyDisplayType)
        {
            // Stores the chosen reply display type through ModelAiChat for the given chat session
            // and model set. The reply carries no data beyond success.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                ModelAiChat oModelAiChat = new ModelAiChat();
                oModelAiChat.sAiChatSessionId = AiChatSessionId;
                oModelAiChat.sAiModelSetId = AiModelSetId;
                oModelAiChat.SetAiChatReplyDisplayType(AiChatReplyDisplayType);

                return Json(new { success = true, Msg = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxAiSetChatDisplayType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // Get all the chat messages
        public JsonResult AjaxAiGetChatMessageList(string AiChatSessionId, string AiModelSetId)
        {
            // Returns the chat messages as a list of objects. This list is serialised straight
            // into the JsonResult array, unlike the menu replies, which send a pre-built string.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                ModelAiChat oModelAiChat = new ModelAiChat();
                oModelAiChat.sAiChatSessionId = AiChatSessionId;
                oModelAiChat.sAiModelSetId = AiModelSetId;
                List<object> oObjectList = oModelAiChat.GetAiChatMessageList(true);

                return Json(new { success = true, Msg = "", JsonResult = oObjectList }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxAiGetChatMessageList: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        // Called to get the model id and name based on the selected (or logged in) user
        public JsonResult AjaxAiGetSelectedModelId(string AiChatSessionId, string SelectedRecordId)
        {
            // Finds the AI model set to use and returns its GUID and name. The user's AI access
            // right is checked first. Then the model set named by SelectedRecordId is tried, and
            // if it is not found, the logged-in user's own model set is used.
            try
            {
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // Check user rights to use the AI Features
                UserSet oCurrentLoggedInUserSet = new UserSet(oGlobalVars).GetUserSet(oGlobalVars.UserLogin.sUserId, false);
                // A missing user record is treated the same as lacking the UR_AI_ACCESS right, so
                // the request is refused either way.
                if (oCurrentLoggedInUserSet == null || !oCurrentLoggedInUserSet.HasRight(UserSet.UR_AI_ACCESS))
                {
                    return Json(new { success = false, Caption = "Access To AI", Msg = "Your User Rights do not allow access to AI. Check with your administrator." }, JsonRequestBehavior.AllowGet);
                }

                AiModelSet oSelectedModelSet = (new BaseDataSet(oGlobalVars)).GetAiModelSet(SelectedRecordId, true);

                // Get the default (Assistant) AI Chat set for the logged in user
                if (oSelectedModelSet == null)
                    oSelectedModelSet = (new UserSet(oGlobalVars)).GetLoggedInUserAiModelSet(true);

                if (oSelectedModelSet == null)
                {
                    string sHelpMsg = "Aw, geez. I could not find an AI Model to use for this function.\r\n\r\nWhat's an AI Model?\r\nAn AI model acts as a \"digital brain\" to analyze and update projects, among other things.\r\n\r\n";
                    // Administrators are pointed to the AI provider tools, while other users are
                    // told to ask their administrator.
                    sHelpMsg += oGlobalVars.UserLogin.bAdmin ? "See Tools, AI Providers to start." : "Check with your administrator.";

                    return Json(new { success = false, Id = "", Caption = "AI Model", Msg = sHelpMsg }, JsonRequestBehavior.AllowGet);
                }

                // ...get the id
                string sId = oSelectedModelSet.GetGUID();

                // ...and the name
                string sName = oSelectedModelSet.GetName();
                return Json(new { success = true, Id = sId, Name = sName, Msg = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxAiGetSelectedModelId: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Builds the default report path from the application base directory, the Reports and
        /// "Time logs" folders, and the file "List, by employee.rpx". It returns an empty string
        /// when that file does not exist, and GetReportPartialView treats that as no report.
        /// </summary>
        private string GetDefaultReportPathname()
        {
            string sPathname = "";
            sPathname = System.AppDomain.CurrentDomain.BaseDirectory;
            sPathname = Path.Combine(sPathname, "Reports");
            sPathname = Path.Combine(sPathname, "Time logs"); 
            sPathname = Path.Combine(sPathname, "List, by employee.rpx");
            if (!System.IO.File.Exists(sPathname))
                return "";

            return sPathname;
        }

        /// <summary>
        /// Saves a report through ModelReport.SaveReport, optionally as a copy with a new title. On
        /// success it returns the saved path and the caption produced by SaveReport; otherwise it
        /// returns SaveReport's error text.
        /// </summary>
        public JsonResult AjaxSaveReport(string Pathname, string NewTitle, string SaveAs)
        {
            try
            {
                // Recover if needed
                CheckReestablishDatabaseConnectionAndSession();

                GlobalVars oGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // No reports yet?
                if (string.IsNullOrEmpty(Pathname))
                    return Json(new { success = false, Msg = "First select a report to save." }, JsonRequestBehavior.AllowGet);

                // SaveAs arrives as text from the request and is converted to a bool with
                // StringToBool before being passed to SaveReport.
                bool bSaveAs = cysafen.Globals.StringToBool(SaveAs);
                string sErrors = "";
                string sCaption = "";
                string sPathnameSaved = "";

                ModelReport oModelReport = new ModelReport();
                bool bResult = oModelReport.SaveReport(Pathname, bSaveAs, NewTitle, out sPathnameSaved, out sCaption, out sErrors);
                if (bResult)
                    return Json(new { success = true, Msg = "", Pathname = sPathnameSaved, Caption = "Save Report", Saved = sCaption }, JsonRequestBehavior.AllowGet);

                return Json(new { success = false, Msg = sErrors }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                string sEx = ex.Message;
                return Json(new { success = false, Msg = "AjaxSaveReport: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

    }
}
