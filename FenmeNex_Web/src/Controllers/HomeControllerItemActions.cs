/*
 * Serves the AJAX calls a page makes against records, folders, report items and grids: reading and
 * writing a single property value, setting a grid cell value with optional confirmation prompts,
 * building context menus for rows and column headers, and polling whether a content type's data
 * has changed. Each public action first calls CheckReestablishDatabaseConnectionAndSession, reads
 * GlobalVars from the session, and wraps all work in a try/catch that turns any exception into a
 * JSON reply with Success=false. QueryRecordset and GetSelectedRecordsets turn table names and ids
 * from the client into loaded record sets. Menu builders prepend timesheet and time-period items
 * through the CheckInsert helpers, and BuildJsonStringFromMenuItems serializes the finished list.
 * Replies always carry Success and ErrMsg, plus fields specific to the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

using cysafen;
using bcdata;
using rptdata;
using wipdata;

using Infragistics.Web.Mvc;
using FenmeNex_Web.Models;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Reads one property as a string. It tries a database row first: if QueryRecordset finds
        /// one and the content type is the lock-date-ranges grid, that row is swapped for the
        /// lock-dates set with the same id. If QueryRecordset returns null (empty table or id,
        /// unknown table, or no matching row), TableName is treated as an escaped report path and
        /// ModelReport answers instead.
        /// </summary>
        [HttpGet]
        public JsonResult AjaxGetContentPropertyValue(string ContentType, string TableName, string RecordId, string DbColumn)
        {
            try
            {
                // Runs before anything reads session globals or touches the database, as in every
                // action here.
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlblVars = SessionData.GetStGlobalVarsFromSession();

                // Null unless both arguments are non-empty and a row with RecordId exists, so a
                // null here also sends report paths to the else branch.
                BaseDataSet Recordset = QueryRecordset(TableName, RecordId);

                if (Recordset != null)
                {
                    if (ContentType == BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString())
                    {
                        // The row found above only confirms the id exists; the value is read from
                        // the lock-dates set. If that set is null, the method falls to the generic
                        // failure reply, not to the report branch.
                        Recordset = new BaseDataSet(GlblVars).GetTimesheetLockDatesSet(RecordId);
                    }

                    if (Recordset != null)
                    {
                        // Converted to a string so the JSON reply has one shape whatever the
                        // column type.
                        string PropertyValue = Recordset.GetPropertyObjectValueAsString(DbColumn);
                        return Json(new { Success = true, PropertyValue = PropertyValue, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    string sPropertyValue = "";
                    ModelReport M = new ModelReport();
                    // Uri.UnescapeDataString decodes %xx sequences but leaves '+' alone, so the
                    // next line turns '+' into spaces. For example, "My+Reports%2FSales" becomes
                    // "My Reports/Sales".
                    TableName = Uri.UnescapeDataString(TableName);
                    TableName = TableName.Replace("+", " ");
                    M.sPathname = TableName;

                    // DbColumn is passed both as the property name and as the property id.
                    bool bSuccess = M.GetContentPropertyValue(ContentType, DbColumn, DbColumn, TableName, RecordId, out sPropertyValue);
                    if (bSuccess)
                    {
                        return Json(new { Success = true, PropertyValue = sPropertyValue, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                }

                // Reached when the lock-dates set is null or ModelReport reports failure.
                return Json(new { Success = false, ErrMsg = "AjaxGetContentPropertyValue cannot get property value!" }, JsonRequestBehavior.AllowGet);
            }

            catch (Exception ex)
            {
                // The message and the stack trace (passed through ReplaceDirectoriesWithCodebase)
                // are joined with an HTML line break, so the client is expected to render ErrMsg
                // as HTML.
                return Json(new { Success = false, ErrMsg = "AjaxGetContentPropertyValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Writes one property value. It uses the same lookup order as AjaxGetContentPropertyValue.
        /// A database row is written through PropertyId, marked with history hint "PR" and saved.
        /// Without a row, ContentType decides the handler: report content goes to ModelReport, the
        /// four QuickBooks type strings go to ModelQuickBooks, and anything else goes to
        /// ModelReport with an empty content type and the decoded path in sPathname.
        /// </summary>
        [HttpPost]
        public JsonResult AjaxSetContentPropertyValue(string NewValue, string PropertyName, string PropertyId, string ContentType, string TableName, string RecordId, string FilterJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlblVars = SessionData.GetStGlobalVarsFromSession();

                BaseDataSet Recordset = QueryRecordset(TableName, RecordId);

                if (Recordset != null)
                {
                    if (ContentType == BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString())
                    {
                        Recordset = new BaseDataSet(GlblVars).GetTimesheetLockDatesSet(RecordId);
                    }

                    // regular record
                    if (Recordset != null)
                    {
                        // Database rows are keyed by PropertyId; PropertyName is only used by the
                        // non-database branches.
                        Recordset.SetPropertyObjectValue(PropertyId, NewValue);
                        // Set before Update so the saved change carries this hint.
                        Recordset.sHistoryHint = "PR";
                        Recordset.Update();

                        return Json(new { Success = true, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                { 
                    // The last test compares against the full type name of RptStyle, ignoring
                    // case. A null ContentType reaching this line throws on ToLower and comes back
                    // as the error reply.
                    if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() || ContentType.ToLower() == "rptdata.rptobject" || ContentType.ToLower() == typeof(RptStyle).ToString().ToLower())
                    {
                        // The content type itself is passed through here so ModelReport can tell a
                        // report view, a report object and a style apart.
                        ModelReport M = new ModelReport();
                        TableName = Uri.UnescapeDataString(TableName);
                        TableName = TableName.Replace("+", " ");
                        bool bSuccess = M.SetContentPropertyValue(ContentType, NewValue, PropertyName, PropertyId, TableName, RecordId);
                        if (bSuccess)
                        {
                            return Json(new { Success = true, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                    else if (ContentType == "QUICKBOOKS" || ContentType == "QBCUSTOMERQUERY" || ContentType == "QBEXPORTTIME" || ContentType == "QBEXPORTEXPENSES")
                    {
                        // The model is given this controller. Its result is not checked, so
                        // Success=true is returned whenever it completes without throwing.
                        ModelQuickBooks MQuickBooks = new ModelQuickBooks();
                        MQuickBooks.HomeController = this;
                        MQuickBooks.SetContentPropertyValue(NewValue, PropertyName, PropertyId, ContentType, TableName, RecordId, FilterJsonString);
                    
                        return Json(new { Success = true, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        ModelReport M = new ModelReport();
                        TableName = Uri.UnescapeDataString(TableName);
                        TableName = TableName.Replace("+", " ");
                        M.sPathname = TableName;

                        // An empty content type makes ModelReport rely on sPathname, which is set
                        // just above from the decoded table name.
                        bool bSuccess = M.SetContentPropertyValue("", NewValue, PropertyName, PropertyId, TableName, RecordId);
                        if (bSuccess)
                        {
                            return Json(new { Success = true, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                }

                // Reached when a lock-dates lookup returns null or a ModelReport call returns
                // false.
                return Json(new { Success = false, ErrMsg = "SetContentPropertyValue cannot set property value!" }, JsonRequestBehavior.AllowGet);

            }

            catch (Exception ex)
            {
                return Json(new { Success = false, ErrMsg = "SetContentPropertyValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sets one grid cell. The record class is resolved from ContentType, or from TableName as
        /// a fallback, and instantiated by reflection. The real row is loaded by id alone. A
        /// missing row may be a folder row, which CheckEditFolderRow handles. Otherwise the record
        /// decides whether the value may be set and which prompts to show, and the value is written
        /// only when it is allowed and no prompts remain. Prompts go back as a JSON string, so the
        /// client confirms and retries with IgnorePrompts=true.
        /// </summary>
        [HttpPost]
        public JsonResult AjaxSetContentGridValue(string NewValue, string OldValue, string ContentType,
            string TableName, string DbColumn, string RecordId, bool IgnorePrompts, string FilterJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                var GlblVars = SessionData.GetStGlobalVarsFromSession();

                // get the underlying class type (e.g. ClientSet) to be able to create an instance
                bool bPromptForOldRows = false;
                bool bPromptForHierarchy = false;
                bool bPromptForSubclasses = false;
                bool bPromptForOtherClasses = false;
                // Maps the content type to a record class; the four flags are required outputs of
                // this call.
                Type T = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bPromptForOldRows, out bPromptForHierarchy, out bPromptForSubclasses, out bPromptForOtherClasses);
                if (T==null)
                {
                    T = new BaseDataSet(GlblVars).GetRecordInfoFromTable(TableName);
                }

                // create an instance
                if (T != null)
                {
                    // T needs a public constructor taking GlobalVars; if it has none, Activator
                    // throws and the catch turns that into the error reply.
                    object OT = Activator.CreateInstance(T, new object[] { GlblVars });
                    // A type that does not derive from BaseDataSet yields null here and leads to
                    // the failure reply at the end.
                    var Recordset = OT as BaseDataSet;
                    if (Recordset != null)
                    {
                        // True only for timesheet content on a time-period column. Such a cell
                        // belongs to an embedded record, so the blank instance, not the loaded
                        // row, performs the check below.
                        var bEmbeddedTimesheetCell = ContentType == BaseDataSet.CONTENTTYPE.TIMESHEET.ToString() && (new BaseDataSet(GlblVars)).IsTimePeriodColumn(DbColumn);
                        // Looked up by id only, without a table. Null means no row, which the
                        // folder check below handles.
                        var RecordsetID = new BaseDataSet(GlblVars).GetRecordSetFromIdOnly(RecordId);
                        string sPrompts = "";
                        List<Prompt> Prompts = null;

                        if (RecordsetID == null)
                        {
                            //  probably a disconnected folder
                            bool bFolderValueSet = false;
                            // Returns false for ids without the "FOLD:" prefix, and the normal
                            // path then continues with RecordsetID null.
                            var bFolderRow = CheckEditFolderRow(Recordset, NewValue, OldValue, ContentType, TableName, DbColumn, RecordId, IgnorePrompts, out bFolderValueSet, out Prompts);
                            if (bFolderRow)
                            {
                                if (Prompts != null)
                                {
                                    sPrompts = Newtonsoft.Json.JsonConvert.SerializeObject(Prompts);
                                }

                                // ValueChanged is always true on the folder path. ValueSet is true
                                // only when the rename ran directly because IgnorePrompts was set.
                                return Json(new { Success = true, ErrMsg = "", ValueChanged=true, ValueSet=bFolderValueSet, Prompts = sPrompts, TableName=Recordset.sDbTable }, JsonRequestBehavior.AllowGet);
                            }
                        }

                        bool bValueChanged = true;
                        // Grid edits carry no settings JSON, only the filter.
                        BaseDisplayOptions DisplayOptions = CreateDisplayOptionsFromContentType(ContentType, FilterJsonString, "");

                        // check if new value should be set
                        bool bValueCanBeSet = true;
                        // A loaded row checks its own value; otherwise the blank instance checks,
                        // with RecordsetID (possibly null) passed as the target.
                        if (RecordsetID != null && !bEmbeddedTimesheetCell)
                        {
                            bValueCanBeSet = RecordsetID.UIActionCanSetPropertyValue(DisplayOptions, RecordsetID, DbColumn, OldValue, NewValue, out bValueChanged, out Prompts);
                        }
                        else
                        {
                            bValueCanBeSet = Recordset.UIActionCanSetPropertyValue(DisplayOptions, RecordsetID, DbColumn, OldValue, NewValue, out bValueChanged, out Prompts);
                        }

                        // bypass prompts
                        if (IgnorePrompts)
                        {
                            // A retry with IgnorePrompts overrides both the prompts and a refusal
                            // from the check above.
                            Prompts = null;
                            bValueCanBeSet = true;
                        }

                        // return prompts
                        if (Prompts != null)
                        {
                            sPrompts = Newtonsoft.Json.JsonConvert.SerializeObject(Prompts);
                        }

                        // set value if needed
                        bool bValueSet = false;
                        string sNewColumnValue = "";
                        // When prompts are returned, nothing is written and ValueSet stays false
                        // until the client confirms and retries.
                        if (bValueCanBeSet && Prompts==null)
                        {
                            // The `as` cast gives null when the content type produced display
                            // options that are not grid options.
                            Recordset.UIActionSetGridValue(DisplayOptions as RecordsetGridDisplayOptions, RecordsetID, DbColumn, OldValue, NewValue, out sNewColumnValue);
                            bValueSet = true;
                        }

                        // NewColumnValue lets the client show the value as the record stored it,
                        // which may differ from what was typed.
                        return Json(new { Success = true, ErrMsg = "", ValueChanged=bValueChanged, ValueSet=bValueSet, Prompts = sPrompts, TableName= Recordset.sDbTable, NewColumnValue=sNewColumnValue }, JsonRequestBehavior.AllowGet);
                    }
                }

                // Reached when no record class resolves or the instance is not a BaseDataSet.
                return Json(new { Success = false, ErrMsg = "SetContentGridValue cannot set property value!" }, JsonRequestBehavior.AllowGet);
            }

            catch (Exception ex)
            {
                return Json(new { Success = false, ErrMsg = "SetContentGridValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns true for every non-null recordset whose id starts with "FOLD:", which tells the
        /// caller to stop and reply. Only edits to the name column do anything: with IgnorePrompts
        /// the folder path is renamed at once through QueryUpdateFolder, otherwise a yes/no
        /// confirmation prompt is returned. Edits to other columns of a folder row return true with
        /// no prompt and no change.
        /// </summary>
        private bool CheckEditFolderRow(BaseDataSet Recordset, string NewValue, string OldValue, string ContentType,
            string TableName, string DbColumn, string RecordId, bool IgnorePrompts, out bool bValueSet, out List<Prompt> Prompts)
        {

            Prompts = null;
            bValueSet = false;
            var GlblVars = SessionData.GetStGlobalVarsFromSession();

            if (Recordset == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(RecordId))
            {
                return false;
            }

            if (!RecordId.StartsWith("FOLD:"))
            {
                return false;
            }

            string sOldFolderName = OldValue;
            string sNewFolderName = NewValue;

            // Column names are compared without brackets and ignoring case, and COL_NAME is also
            // accepted with or without brackets.
            string sRecordsetDbColumn = Recordset.GetUnbracketedFullNameColumn();
            string sDbColumn = Globals.StripBrackets(DbColumn);
            var bNameEdit = String.Compare(sRecordsetDbColumn, sDbColumn, true) == 0; // try to ignore brackets
            if (bNameEdit || DbColumn == BaseDataSet.COL_NAME || DbColumn == "[" + BaseDataSet.COL_NAME + "]")
            {
                if (IgnorePrompts)
                {
                    // The full folder path comes from the id, not from OldValue, which may hold
                    // only the last segment shown in the grid.
                    sOldFolderName = RecordId.Replace("FOLD:", "");
                    string sOldValue = OldValue ?? "";
                    // The last occurrence of the old value is replaced, preferring a match at the
                    // end. For example, id "FOLD:Clients/Old", OldValue "Old" and NewValue "New"
                    // give path "Clients/Old", nPos 8 and new path "Clients/New". A null OldValue
                    // becomes "", which matches at the end and appends NewValue. An OldValue that
                    // is not found leaves the name unchanged, and the update still runs.
                    int nPos = sOldFolderName.EndsWith(sOldValue, StringComparison.Ordinal) ? sOldFolderName.Length - sOldValue.Length : sOldFolderName.LastIndexOf(sOldValue, StringComparison.Ordinal);
                    sNewFolderName = nPos < 0 ? sOldFolderName : sOldFolderName.Substring(0, nPos) + NewValue + sOldFolderName.Substring(nPos + sOldValue.Length);
                    new BaseDataSet(GlblVars).QueryUpdateFolder(Recordset.sDbTable, sOldFolderName, sNewFolderName);
                    bValueSet = true;
                }
                else
                {
                    // "[none]" only stands in for empty names inside the confirmation text; no
                    // update uses these values.
                    if (String.IsNullOrEmpty(sOldFolderName))
                    {
                        sOldFolderName = "[none]";
                    }
                    if (String.IsNullOrEmpty(sNewFolderName))
                    {
                        sNewFolderName = "[none]";
                    }

                    string sQtn = "You are about to rename the folder for multiple records.\r\n\r\n" +
                        "    Old name: " + sOldFolderName + "\r\n    New name: " + sNewFolderName + "\r\n\r\n" +
                        "This cannot be undone!" + "\r\n\r\n" +
                    "Are you sure you wish to proceed?";
                    // Prompts was set to null on entry, so the list is always created here and
                    // holds exactly this prompt.
                    Prompt Wp = Prompt.SimpleYesNoConfirmation("Rename Folder", sQtn);
                    if (Prompts == null)
                    {
                        Prompts = new List<Prompt>();
                    }
                    Prompts.Add(Wp);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads one row by table name and id. It returns null for an empty argument, an unknown
        /// table or a missing row, so callers treat all three the same way.
        /// </summary>
        public BaseDataSet QueryRecordset(string TableName, string RecordId)
        {
            if (String.IsNullOrEmpty(TableName))
            {
                return null;
            }

            if (String.IsNullOrEmpty(RecordId))
            {
                return null;
            }

            var GlblVars = SessionData.GetStGlobalVarsFromSession();
            var Recordset = new BaseDataSet(GlblVars).CreateRecordSetFromTable(TableName);

            if (Recordset != null)
            {
                Recordset.QueryById(RecordId);
                // Returning only record sets with a row spares callers from checking HasRecord
                // again.
                if (Recordset.HasRecord())
                {
                    return Recordset;
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs two comma-separated lists by position, taking the i-th table with the i-th id. For
        /// example, "CLIENT,PROJECT" with "12,40" gives two lookups. It returns null for empty
        /// input or unequal counts, such as 2 tables and 3 ids. Entries that resolve neither way
        /// are dropped, so the result can be shorter than the input, or empty, and its positions
        /// need not match the input.
        /// </summary>
        public List<BaseDataSet> GetSelectedRecordsets(string SelectedDbTableCsvIds, string SelectedDbRecordCsvIds)
        {
            var GlblVars = SessionData.GetStGlobalVarsFromSession();

            if (String.IsNullOrEmpty(SelectedDbTableCsvIds))
            {
                return null;
            }

            if (String.IsNullOrEmpty(SelectedDbRecordCsvIds))
            {
                return null;
            }

            var Tables = SelectedDbTableCsvIds.Split(new char[] { ',' });
            var RecordIds = SelectedDbRecordCsvIds.Split(new char[] { ',' });

            if (Tables == null || Tables.Length==0)
            {
                return null;
            }

            if (RecordIds == null || RecordIds.Length == 0)
            {
                return null;
            }

            if (Tables.Length!= RecordIds.Length)
            {
                return null;
            }

            List<BaseDataSet> Recordsets = new List<BaseDataSet>();
            for (int i = 0; i < Tables.Length; i++)
			{
                var Recordset = QueryRecordset(Tables[i], RecordIds[i]);
                if (Recordset ==null)
			    {
                    Recordset = new BaseDataSet(GlblVars).GetRecordSetFromIdOnly(RecordIds[i], true); // try for folders
                }

                if (Recordset != null)
                {
                    Recordsets.Add(Recordset);
                }

            }

            return Recordsets;
        }

        /// <summary>
        /// Builds a row context menu. If TableName resolves to a record set, the row with RecordId
        /// is loaded and may be swapped for the lock-dates set or for the embedded record of a
        /// selected cell; that record then supplies the items. Otherwise ContentType picks the
        /// source: timesheet, report, the listed grids, resource allocation, or a blank instance of
        /// the resolved record class.
        /// </summary>
        [HttpGet]
        public JsonResult AjaxGetObjectContextMenu(string ContentType, string DataType, string TableName, string RecordId,
            string SelectedCellTable, string SelectedCellColumnId, string FilterJsonString, string SettingsJsonString,
            string SelectedDbTableCsvIds, string SelectedDbRecordCsvIds )
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlblVars = SessionData.GetStGlobalVarsFromSession();

                BaseDisplayOptions DisplayOptions = CreateDisplayOptionsFromContentType(ContentType, FilterJsonString, SettingsJsonString);

                // Unlike QueryRecordset, there is no empty check here. A null RecordId throws at
                // the Replace below and comes back as the error reply.
                var Recordset = new BaseDataSet(GlblVars).CreateRecordSetFromTable(TableName);

                if (Recordset != null)
                {
                    RecordId = RecordId.Replace("NO-PROJECT-TASK-ID", ""); // hack to avoid sql error

                    Recordset.QueryById(RecordId);

                    if (Recordset.HasRecord())
                    {
                        // timesheet lock days edit grid
                        if (ContentType == BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString())
                        {
                            // need the timesheet lock row
                            Recordset = new BaseDataSet(GlblVars).GetTimesheetLockDatesSet(RecordId);
                            if (Recordset == null)
                            {
                                return Json(new { Success = false, ErrMsg = "Lock date range record cannot be loaded" }, JsonRequestBehavior.AllowGet);
                            }
                        }

                        // maybe timesheet cell selected
                        if (!String.IsNullOrEmpty(SelectedCellTable) && !String.IsNullOrEmpty(SelectedCellColumnId))
                        {
                            // replace recordset with embedded recordset 
                            new BaseDataSet(GlblVars).QueryEmbeddedColumnRecord(DisplayOptions, Recordset, SelectedCellTable, SelectedCellColumnId, out Recordset);
                        }

                        var AppContext = new cysafen.AppContext();
                        AppContext.SelectedRecordsets = GetSelectedRecordsets(SelectedDbTableCsvIds, SelectedDbRecordCsvIds); // might be null if not selected for context menu

                        // The record is passed as both receiver and argument, and the selection is
                        // passed through AppContext.
                        var Items = Recordset.GetSingleRecordMenuCmdItems(Recordset, AppContext); // possibly new version based on another table (enclosing project for timesheets) to add to the edit context context menu
                        // Each helper inserts at the front, so the final order is time-period
                        // items, separator, timesheet items, separator, then the record's own
                        // items.
                        CheckInsertTimesheetContextMenuItems(DisplayOptions, Items);
                        CheckInsertGoTimePeriodsContextMenuItems(DisplayOptions, Items);

                        string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);

                        return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Row not found: a failure with an empty message, unlike the hint returned
                        // at the end.
                        return Json(new { Success = false, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    // grid context menu on timesheet lines
                    if (ContentType == BaseDataSet.CONTENTTYPE.TIMESHEET.ToString())
                    {
                        // With no record, a timesheet grid shows only its timesheet items; an
                        // empty list serializes to an empty array.
                        var Items = new List<MenuCmdItem>();
                        CheckInsertTimesheetContextMenuItems(DisplayOptions, Items);
                        string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);

                        return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                    if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() || ContentType.ToLower() == "rptdata.rptobject")
                    {
                        var M = new ModelReport();
                        // When ModelReport returns null, control falls to the "First select a row"
                        // failure reply.
                        var Items = M.GetMenuItems(TableName, RecordId);
                        if (Items != null)
                        {
                            string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);
                            return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                    else if (ContentType == BaseDataSet.CONTENTTYPE.PROJECTSGRID.ToString() ||
                        ContentType == BaseDataSet.CONTENTTYPE.PROJTASKGRID.ToString() ||
                        ContentType == BaseDataSet.CONTENTTYPE.USERSGRID.ToString() ||
                        ContentType == BaseDataSet.CONTENTTYPE.APPROVETIMESHEETS.ToString())
                    {
                        var Items = new List<MenuCmdItem>();
                        CheckInsertGoTimePeriodsContextMenuItems(DisplayOptions, Items);
                        string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);

                        return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                    else if (ContentType.StartsWith("RA_") || ContentType == BaseDataSet.CONTENTTYPE.RAVIEW.ToString())
                    {
                        var AppContext = new cysafen.AppContext();
                        // A blank ProjectTaskSet supplies the resource allocation items; no
                        // selection is passed here.
                        var Items = (new ProjectTaskSet(GlblVars)).GetResourceAllocationMenuCmdItems(AppContext);

                        string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);

                        return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // maybe round project time from revenue
                        bool bPromptForOldRows = false;
                        bool bPromptForHierarchy = false;
                        bool bPromptForSubclasses = false;
                        bool bPromptForOtherClasses = false;
                        // Same class resolution as AjaxSetContentGridValue. The blank instance
                        // gives menu items that need no current row, together with any multi-row
                        // selection.
                        Type T = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bPromptForOldRows, out bPromptForHierarchy, out bPromptForSubclasses, out bPromptForOtherClasses);
                        if (T == null)
                        {
                            T = new BaseDataSet(GlblVars).GetRecordInfoFromTable(TableName);
                        }

                        // create an instance
                        if (T != null)
                        {
                            object OT = Activator.CreateInstance(T, new object[] { GlblVars });
                            var FromRecordset = OT as BaseDataSet;
                            if (FromRecordset != null)
                            {
                                var AppContext = new cysafen.AppContext();
                                AppContext.SelectedRecordsets = GetSelectedRecordsets(SelectedDbTableCsvIds, SelectedDbRecordCsvIds);
                                var Items = FromRecordset.GetNonRecordMenuCmdItems(AppContext); // possibly new version based on another table (enclosing project for timesheets) to add to the edit context context menu
                                CheckInsertTimesheetContextMenuItems(DisplayOptions, Items);
                                CheckInsertGoTimePeriodsContextMenuItems(DisplayOptions, Items);

                                string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);

                                return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                            }
                        }
                    }
                }

                // Reached when no branch produced a menu.
                return Json(new { Success = false, ErrMsg = "First select a row or item for options" }, JsonRequestBehavior.AllowGet);
            }

            catch (Exception ex)
            {
                return Json(new { Success = false, ErrMsg = "AjaxGetObjectContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Tells the client whether data of a content type has changed since its last rebuild. If
        /// the rebuild time is from year 1970 or later and under 10 seconds old, it answers false
        /// without querying. For example, a rebuild 4 seconds ago gives false, while one 15 seconds
        /// ago leads to a database check. Earlier times, such as DateTime.MinValue, skip the
        /// throttle and query with that time.
        /// </summary>
        [HttpGet]
        public JsonResult AjaxIsContentTypeUpdated(string ContentType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlblVars = SessionData.GetStGlobalVarsFromSession();

                // get the underlying class type (e.g. ClientSet) to be able to create an instance
                bool bPromptForOldRows = false;
                bool bPromptForHierarchy = false;
                bool bPromptForSubclasses = false;
                bool bPromptForOtherClasses = false;
                // There is no table-name fallback here, so an unknown content type always answers
                // IsUpdated=false.
                Type T = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bPromptForOldRows, out bPromptForHierarchy, out bPromptForSubclasses, out bPromptForOtherClasses);

                // create an instance
                if (T != null)
                {
                    object OT = Activator.CreateInstance(T, new object[] { GlblVars });
                    var Recordset = OT as BaseDataSet;
                    if (Recordset != null)
                    {
                        DateTime Since = SessionData.GetLastContentRebuild(ContentType);
                        if (Since.Year >= 1970)
                        {
                            // some operations take long - date changed etc, so don't ask too often
                            TimeSpan T1 = DateTime.Now - Since;

                            if (T1.TotalSeconds < 10.0)
                            {
                                return Json(new { Success = true, IsUpdated=false, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                            }
                        }

                        var Dataset = new BaseDataSet(GlblVars);
                        // The record class lists which record types it depends on, and any change
                        // to one of them since the rebuild counts as an update.
                        if (Dataset.HasRecordTypeChangesSince(Recordset.GetInterestedTypes(), Since))
                        {
                            return Json(new { Success = true, IsUpdated = true, ErrMsg = ""}, JsonRequestBehavior.AllowGet);
                        }
                    }
                }

                return Json(new { Success = true, IsUpdated = false, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
            }

            catch (Exception ex)
            {
                return Json(new { Success = false, ErrMsg = "AjaxIsContentTypeUpdated: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Builds a grid column header menu. It needs ContentType and TableName. Only two
        /// content-type families yield items: "cysafen.basedataset" (any case), and names starting
        /// with "wip_group_". Every other value ends in the failure reply.
        /// </summary>
        [HttpGet]
        public JsonResult AjaxGetColumnHeaderContextMenu(string ContentType, string TableName,
            string DbColumn, int ColumnIndex, string SelectedDataType, string SelectedTableId, string SelectedRecordId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars GlblVars = SessionData.GetStGlobalVarsFromSession();

                if (String.IsNullOrEmpty(ContentType) || String.IsNullOrEmpty(TableName))
                {
                    return Json(new { Success = false, ErrMsg = "Parameters are empty!" }, JsonRequestBehavior.AllowGet);
                }

                // May be null when the id does not resolve; it is passed on as the row that was
                // selected.
                BaseDataSet RowSelectedRecordset = new BaseDataSet(GlblVars).GetRecordSetFromIdOnly(SelectedRecordId);

                List<MenuCmdItem> Items = null;

                if (ContentType.ToLower() == "cysafen.basedataset")
                {
                    // timesheet cell
                    BaseDataSet Recordset = new BaseDataSet(GlblVars).CreateRecordSetFromTable(TableName);
                    // A known table supplies its own header items. Otherwise the name "TIMESHEET"
                    // (any case) uses a ProjectTaskSet, and any other table gets only the
                    // revert-to-defaults item.
                    if (Recordset != null)
                    {
                        Items = Recordset.GetColumnHeaderMenuCmdItems(null, DbColumn, ColumnIndex, RowSelectedRecordset, null);
                    }
                    else if (TableName != null && TableName.ToUpper()=="TIMESHEET")
                    {
                        ProjectTaskSet TempRecordset = new ProjectTaskSet(GlblVars);
                        Items = TempRecordset.GetColumnHeaderMenuCmdItems(null, DbColumn, ColumnIndex, RowSelectedRecordset, null);
                    }
                    else
                    {
                        Items = new BaseDataSet(GlblVars).GetColumnHeaderRevertToDefaultsMenuCmdItem();
                    }
                }
                else if (ContentType.ToLower().StartsWith("wip_group_"))
                {
                    WipData WD = new WipData(GlblVars);
                    // The whole content type string is parsed into the WIP group before items are
                    // requested.
                    WD.nGroup = WipData.StringToWipGroup(ContentType);
                    Items = WD.GetColumnHeaderMenuCmdItems(null, DbColumn, ColumnIndex);

                }

                if (Items != null)
                {
                    string sJsonContextMenu = BuildJsonStringFromMenuItems(Items);
                    // An empty serialized string is treated as no menu.
                    if (!String.IsNullOrEmpty(sJsonContextMenu))
                    {
                        return Json(new { Success = true, ContextMenu = sJsonContextMenu, ErrMsg = "" }, JsonRequestBehavior.AllowGet);
                    }
                }

                return Json(new { Success = false, ErrMsg = "GetColumnHeaderContextMenu cannot get menu!" }, JsonRequestBehavior.AllowGet);
            }

            catch (Exception ex)
            {
                return Json(new { Success = false, ErrMsg = "GetColumnHeaderContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Prepends timesheet menu items and a separator, but only for TimesheetGridDisplayOptions.
        /// Items must not be null when there is something to insert. Nothing changes if the options
        /// are of another type, the session has no globals, or no items come back.
        /// </summary>
        private void CheckInsertTimesheetContextMenuItems(BaseDisplayOptions DisplayOptions, List<MenuCmdItem> Items)
        {
            if (DisplayOptions == null)
            {
                return;
            }

            if (!(DisplayOptions is TimesheetGridDisplayOptions))
            {
                return;
            }

            var GlblVars = SessionData.GetStGlobalVarsFromSession();
            if (GlblVars == null)
            {
                return;
            }

            TaskSet Ts = new TaskSet(GlblVars);
            List<MenuCmdItem> TsItems = Ts.GetTimesheetMenuCmdItems(DisplayOptions as TimesheetGridDisplayOptions);
            if (TsItems != null && TsItems.Count > 0)
            {
                // dummy menuitem to add separator line
                TsItems.Add(new MenuCmdItem("-", "", null, null, null, null)); 
                // Inserting at index 0 puts these ahead of the existing items while keeping their
                // own order.
                Items.InsertRange(0, TsItems);
            }
        }

        /// <summary>
        /// Prepends time-period navigation items and a separator for any non-null display options;
        /// the base record set decides which options produce items. A list returned as null or
        /// empty leaves Items unchanged.
        /// </summary>
        private void CheckInsertGoTimePeriodsContextMenuItems(BaseDisplayOptions DisplayOptions, List<MenuCmdItem> Items)
        {
            if (DisplayOptions == null)
            {
                return;
            }

            var GlblVars = SessionData.GetStGlobalVarsFromSession();
            if (GlblVars == null)
            {
                return;
            }

            var Recordset = new BaseDataSet(GlblVars);
            List<MenuCmdItem> TsItems = Recordset.GetGoTimePeriodsMenuCmdItems(DisplayOptions);
            if (TsItems != null && TsItems.Count > 0)
            {
                // dummy menuitem to add separator line
                TsItems.Add(new MenuCmdItem("-", "", null, null, null, null));
                // When both helpers run, this block ends up first, because it is inserted after
                // the timesheet block.
                Items.InsertRange(0, TsItems);
            }
        }

        /// <summary>
        /// Converts the menu items to client menu items and serializes them. Callers put the
        /// resulting string into the ContextMenu field, so the client parses the reply and then
        /// parses that field again.
        /// </summary>
        public string BuildJsonStringFromMenuItems(List<MenuCmdItem> MenuItems)
        {
            List<JSContextMenuItem> JSMenuItems = BuildJSContextMenuItemListFromMenuItems(MenuItems);
            return Newtonsoft.Json.JsonConvert.SerializeObject(JSMenuItems);
        }

    }
}
