/*
 * Turns server-side menu command trees into context-menu descriptions for the browser, and handles
 * the Ajax calls those menus and related screens make. These calls execute a command against a
 * record or report, create, delete and check content records, map object types to content types,
 * and run the two-step BcData scan. Each Ajax action first calls
 * CheckReestablishDatabaseConnectionAndSession and reads the session GlobalVars. Each one answers
 * with a JsonResult carrying a success flag and message, and turns any exception into message text
 * plus a stack trace passed through ReplaceDirectoriesWithCodebase. The scan actions share BcData
 * through the session: the begin step stores it, and the end step reloads it, merges client
 * values, processes it and stores it again.
 */
using bcdata;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using radata;
using cysafen;
using FenmeNex_Web.Models;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Recursively converts a menu tree into JSContextMenuItem objects. An item with Visible
        /// false is dropped together with its whole submenu, so the result can be shorter than the
        /// input, and an empty input gives an empty list. Each item carries display fields (text,
        /// enabled, icon) plus a MenuCmd block holding enough identity for AjaxExecuteMenuCmd to
        /// rebuild the command after a click: recordset type, table and GUID, report path, action
        /// names, prompt and window info.
        /// </summary>
        public List<JSContextMenuItem> BuildJSContextMenuItemListFromMenuItems(List<MenuCmdItem> MenuItems)
        {
            List<JSContextMenuItem> jsMenuCmdItemList = new List<JSContextMenuItem>();
            foreach (MenuCmdItem MenuCmd in MenuItems)
            {
                if (MenuCmd.Visible)
                {
                    JSContextMenuItem jsMenuCmdItem = new JSContextMenuItem
                    {
                        text = MenuCmd.Text,
                        enabled = MenuCmd.Enabled
                    };
                    // Value and ValueKey travel as strings for the client to key on. The raw Value
                    // object may also be copied into MenuCmd.value further down, subject to the
                    // size limit there.
                    if (MenuCmd.Value != null) jsMenuCmdItem.value = MenuCmd.Value.ToString();
                    if (MenuCmd.ValueKey != null) jsMenuCmdItem.valuekey = MenuCmd.ValueKey.ToString();
                    if (MenuCmd.Image != null)
                    {
                        // The same base64 data URL is used twice: once wrapped in an img tag as
                        // the menu icon markup, and once kept bare in ImgBase64 next to the image
                        // name.
                        jsMenuCmdItem.icon = @"<img src=""" + Images.GetBase64UrlString(MenuCmd.Image) + @""">";
                        jsMenuCmdItem.ImgBase64 = Images.GetBase64UrlString(MenuCmd.Image);
                        jsMenuCmdItem.imagename = MenuCmd.ImageName;
                    }
                    // A text of exactly "-" turns the entry into a divider, though it still
                    // receives every other field below.
                    if (MenuCmd.Text == "-") jsMenuCmdItem.type = "cm_divider";
                    // Items with children recurse to build their submenu and get no events. Leaf
                    // items get a single click handler whose function body is empty, so the click
                    // behaviour itself is left to client code working from the MenuCmd data.
                    if (MenuCmd.Items != null && MenuCmd.Items.Count > 0)
                    {
                        jsMenuCmdItem.sub = BuildJSContextMenuItemListFromMenuItems(MenuCmd.Items);
                    }
                    else
                    {
                        List<JSContextMenuEvent> jsContextMenuEvents = new List<JSContextMenuEvent>();
                        jsContextMenuEvents.Add(new JSContextMenuEvent { @click = @"function(e) { }" });

                        jsMenuCmdItem.events = jsContextMenuEvents;
                    }

                    // MenuCmd is written to without being created here, so JSContextMenuItem must
                    // supply a non-null instance or this line throws.
                    jsMenuCmdItem.MenuCmd.text = MenuCmd.Text;
                    jsMenuCmdItem.MenuCmd.TargetReportPath = MenuCmd.TargetReportPath;
                    jsMenuCmdItem.MenuCmd.TargetReportObjectId = MenuCmd.TargetReportObjectId;
                    jsMenuCmdItem.MenuCmd.ExtraInfo = MenuCmd.ExtraInfo;

                    // The raw Value is sent only when its JSON text is shorter than 500
                    // characters. For example, a value that serializes to 1,200 characters is left
                    // out, and only the string copy in value/valuekey reaches the client.
                    if (MenuCmd.Value != null)
                    {
                        long nValueSize = 0;
                        string sValueSize = Newtonsoft.Json.JsonConvert.SerializeObject(MenuCmd.Value);
                        if (!string.IsNullOrEmpty(sValueSize)) nValueSize = sValueSize.Length;
                        if (nValueSize < 500) jsMenuCmdItem.MenuCmd.value = MenuCmd.Value;
                    }

                    // Recordsets are reduced to their runtime type name, table name and record
                    // GUID. AjaxExecuteMenuCmd later re-queries the target by tablename and
                    // recordid rather than receiving the whole record.
                    if (MenuCmd.SenderRecordset != null)
                    {
                        jsMenuCmdItem.MenuCmd.SenderRecordset = new JSRecordset
                        {
                            datatype = MenuCmd.SenderRecordset.GetType().ToString(),
                            tablename = MenuCmd.SenderRecordset.sDbTable,
                            recordid = MenuCmd.SenderRecordset.GetGUID(),

                        };
                    }

                    if (MenuCmd.TargetRecordset != null)
                    {
                        jsMenuCmdItem.MenuCmd.TargetRecordset = new JSRecordset
                        {
                            datatype = MenuCmd.TargetRecordset.GetType().ToString(),
                            tablename = MenuCmd.TargetRecordset.sDbTable,
                            recordid = MenuCmd.TargetRecordset.GetGUID(),
                        };
                    }

                    // The action parameters are copied only together with an action; parameters
                    // without an action are not sent.
                    if (MenuCmd.PerformMenuAction != null)
                    {
                        jsMenuCmdItem.MenuCmd.PerformMenuAction = MenuCmd.PerformMenuAction;
                        jsMenuCmdItem.MenuCmd.PerformMenuActionParameters = MenuCmd.PerformMenuActionParameters;
                    }

                    if (MenuCmd.Prompt != null)
                    {
                        jsMenuCmdItem.MenuCmd.Prompt = MenuCmd.Prompt;
                    }

                    // The window info is flattened for the client, and the ContentType value is
                    // converted to its string form.
                    if (MenuCmd.NewWindowInfo != null)
                    {
                        jsMenuCmdItem.MenuCmd.NewWindowInfo = new JSNewWindowInfo
                        {
                            sTitle = MenuCmd.NewWindowInfo.sTitle,
                            sContentType = MenuCmd.NewWindowInfo.ContentType.ToString(),
                            sContentDescription = MenuCmd.NewWindowInfo.sContentDescription
                        };

                        // The window's recordset, when present, is reduced to the same
                        // type/table/GUID triple as the sender and target recordsets.
                        if (MenuCmd.NewWindowInfo.Recordset != null)
                        {
                            jsMenuCmdItem.MenuCmd.NewWindowInfo.Recordset = new JSRecordset
                            {
                                datatype = MenuCmd.NewWindowInfo.Recordset.GetType().ToString(),
                                tablename = MenuCmd.NewWindowInfo.Recordset.sDbTable,
                                recordid = MenuCmd.NewWindowInfo.Recordset.GetGUID(),
                            };
                        }

                        // The filter dictionary from the window's display options is passed along
                        // with the other window settings.
                        jsMenuCmdItem.MenuCmd.NewWindowInfo.DisplayOptionsFilterDictionary = MenuCmd.NewWindowInfo.DisplayOptionsOptions.FilterDictionary;

                    }

                    if (MenuCmd.OpenReportInfo != null)
                    {
                        jsMenuCmdItem.MenuCmd.OpenReportByPathname = MenuCmd.OpenReportInfo.sPathname;
                    }

                    // A create-object type is sent as a string only when one is set on the
                    // command.
                    if (MenuCmd.nCreateNewObjectType != null)
                    {
                        jsMenuCmdItem.MenuCmd.CreateNewObjectType = MenuCmd.nCreateNewObjectType.ToString();
                    }

                    jsMenuCmdItemList.Add(jsMenuCmdItem);
                }
            }

            return jsMenuCmdItemList;
        }

        /// <summary>
        /// Runs a menu command that the client sends back as a JSMenuCmdItem. With a
        /// TargetRecordset, the command loads that record and lets it perform the item. Otherwise,
        /// with a TargetReportPath, a ModelReport performs it. The CSV selection ids become
        /// AppContext.SelectedRecordsets and are used only on the record route. Both success
        /// replies carry the same core fields (message, retrieveMenuCmdItem, sFilterJsonString), so
        /// the client can read either one.
        /// </summary>
        public JsonResult AjaxExecuteMenuCmd(JSMenuCmdItem JSMenuCmd, string SelectedDbTableCsvIds, string SelectedDbRecordCsvIds)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                // A missing command is answered as a failure rather than throwing.
                if (JSMenuCmd == null) return Json(new { success = false, message = "ExecuteMenuCmd null values" }, JsonRequestBehavior.AllowGet);

                if (JSMenuCmd.TargetRecordset != null)
                {
                    BaseDataSet TargetRecordset = QueryRecordset(JSMenuCmd.TargetRecordset.tablename, JSMenuCmd.TargetRecordset.recordid);
                    // If the id is not found, for example for a record that does not exist yet, a
                    // recordset is built from the table name and CreateRecord is called so the
                    // command still has a record to act on. If even the table cannot be resolved,
                    // execution falls through to the final failure reply.
                    if (TargetRecordset == null)
                    {
                        TargetRecordset = new BaseDataSet(stGlobals).CreateRecordSetFromTable(JSMenuCmd.TargetRecordset.tablename);
                        if (TargetRecordset != null) TargetRecordset.CreateRecord();
                    }

                    if (TargetRecordset != null)
                    {
                        MenuCmdItem mci = CreateNewMenuCmdItem(JSMenuCmd);
                        // The original Prompt is kept so that, after PerformMenuItem, the code can
                        // tell whether the command put a different prompt on mci. Only a changed,
                        // non-null prompt is serialized back to the client.
                        Prompt OriginalPrompt = mci.Prompt;
                        string sReportMessage = "";
                        MenuCmdItem retrieveMenuCmdItem = null;
                        cysafen.AppContext appContext = new cysafen.AppContext();
                        appContext.SelectedRecordsets = GetSelectedRecordsets(SelectedDbTableCsvIds, SelectedDbRecordCsvIds);
                        // PerformMenuItem reports through its out parameters (a message and an
                        // optional follow-up command) and through mci itself (prompt and export
                        // data). All of these are read afterwards to build the reply.
                        TargetRecordset.PerformMenuItem(JSMenuCmd.text, mci, appContext, out sReportMessage, out retrieveMenuCmdItem);

                        string sUpdatedPromptJsonString = "";
                        if (mci.Prompt != null && mci.Prompt != OriginalPrompt)
                        {
                            sUpdatedPromptJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(mci.Prompt);
                        }

                        JSMenuCmdItem jsRetrieveMenuCmdItem = null;
                        // A follow-up command is wrapped as a JSMenuCmdItem so the client can
                        // execute it next.
                        if (retrieveMenuCmdItem != null) jsRetrieveMenuCmdItem = new JSMenuCmdItem(retrieveMenuCmdItem);

                        // The export fields are read from mci after execution. sFilterJsonString
                        // is always empty on this route.
                        return Json(new { success = true, message = sReportMessage, sUpdatedPromptJsonString = sUpdatedPromptJsonString, retrieveMenuCmdItem = jsRetrieveMenuCmdItem, exportData = mci.ExportDataBase64String, exportFileName = mci.ExportFilename, exportFileExt = mci.ExportFileExt, sFilterJsonString = "" }, JsonRequestBehavior.AllowGet);
                    }
                }
                else if (!string.IsNullOrEmpty(JSMenuCmd.TargetReportPath))
                {
                    MenuCmdItem mci = CreateNewMenuCmdItem(JSMenuCmd);
                    MenuCmdItem retrieveMenuCmdItem = null;
                    string sMessage = "";
                    string sFilterJsonString = "";
                    ModelReport modelReport = new ModelReport();
                    modelReport.sPathname = JSMenuCmd.TargetReportPath;
                    // On the report route, success depends on the returned flag. Filter JSON and a
                    // follow-up command are returned only on success, and only the message is
                    // returned on failure.
                    bool bSuccess = modelReport.PerformMenuItem(mci, out sFilterJsonString, out retrieveMenuCmdItem, out sMessage);
                    if (bSuccess)
                    {
                        JSMenuCmdItem jsRetrieveMenuCmdItem = null;
                        if (retrieveMenuCmdItem != null) jsRetrieveMenuCmdItem = new JSMenuCmdItem(retrieveMenuCmdItem);

                        return Json(new { success = true, retrieveMenuCmdItem = jsRetrieveMenuCmdItem, sFilterJsonString = sFilterJsonString, message = "" }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(new { success = false, message = sMessage }, JsonRequestBehavior.AllowGet);
                    }
                }
                // Reached when neither target is given, or when the target record could neither be
                // loaded nor created.
                return Json(new { success = false, message = "AjaxExecuteMenuCmd cannot execute menu: " + JSMenuCmd.text }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // The reply joins the error text and the stack trace with an HTML line break, so
                // the client shows them as markup.
                return Json(new { success = false, message = "AjaxExecuteMenuCmd: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Resolves the content-type string to a recordset class and builds an instance with
        /// GlobalVars. A type without such a constructor makes Activator throw, which is caught
        /// below. The method then checks UI access and either asks the client to show a prompt
        /// dialog or creates the record through CreateAndReturnNewDatabaseRecord. An unknown
        /// content type, or one that is not a BaseDataSet, gets the generic failure reply.
        /// </summary>
        public JsonResult AjaxCreateNewContentRecord(string ContentType, string SelectedDataType, string SelectedTableId, string SelectedRecordId, string SelectedColumnId, string FilterJsonString, string SettingsJsonString, string DateString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                Boolean bIsPluginInterface;
                Boolean bCanCreate;
                Boolean bIsTableRoot;
                Boolean bIsAction;
                Type t = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bIsPluginInterface, out bCanCreate, out bIsTableRoot, out bIsAction);
                if (t != null)
                {
                    var obj = Activator.CreateInstance(t, stGlobals);
                    BaseDataSet ContentRecordset = obj as BaseDataSet;
                    if (ContentRecordset != null)
                    {
                        string sUIAccessMessage= "";
                        // A denied access check is answered with success true plus a prompt dialog
                        // holding the access message. The client therefore shows the reason
                        // instead of treating the call as an error.
                        bool bUIAccess = (new BaseDataSet(stGlobals).UIActionAccessToRecordsetProperties(ContentRecordset, out sUIAccessMessage));
                        if(!bUIAccess)
                        {
                            return Json(new { success = true, bShowPromptDialogBox = true, sPromptText = "User Rights", sPromptEditText = sUIAccessMessage, sPromptCharacters = ""}, JsonRequestBehavior.AllowGet);
                        }

                        // For a LicenseSet no record is created here. The client is told to show a
                        // prompt for a license code, and AjaxCreateNewContentRecordWithPromptValue
                        // is the action that handles a prompt value for a LicenseSet.
                        if (ContentRecordset is LicenseSet)
                        {
                            return Json(new { success = true, bShowPromptDialogBox = true, sPromptText = "Add License Code", sPromptEditText = "Enter license code", sPromptCharacters = ""}, JsonRequestBehavior.AllowGet);
                        }

                        // ContentRecordset goes in as an out argument, so the helper can replace
                        // it. The client's DateString is forwarded unchanged.
                        return CreateAndReturnNewDatabaseRecord(ContentType, ContentRecordset.sDbTable, SelectedDataType, SelectedTableId, SelectedRecordId, SelectedColumnId, FilterJsonString, SettingsJsonString, DateString, out ContentRecordset);
                    }
                }

                return Json(new { success = false, message = "Cannot create new content" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxCreateNewContentRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Handles the value typed into a prompt. PromptValue is trimmed first, so a null value
        /// throws and comes back as a failure message. For a LicenseSet, the code is added and then
        /// validated. Every other content type ignores the value and is created as in
        /// AjaxCreateNewContentRecord, except that no UI access check is made and no date string is
        /// passed.
        /// </summary>
        public JsonResult AjaxCreateNewContentRecordWithPromptValue(string ContentType, string SelectedDataType, string SelectedTableId, string SelectedRecordId, string SelectedColumnId, string PromptValue, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                PromptValue = PromptValue.Trim();

                Boolean bIsPluginInterface;
                Boolean bCanCreate;
                Boolean bIsTableRoot;
                Boolean bIsAction;
                Type t = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bIsPluginInterface, out bCanCreate, out bIsTableRoot, out bIsAction);
                if (t != null)
                {
                    var obj = Activator.CreateInstance(t, stGlobals);
                    BaseDataSet ContentRecordset = obj as BaseDataSet;
                    if (ContentRecordset != null)
                    {
                        if (ContentRecordset is LicenseSet)
                        {
                            LicenseSet ls = ContentRecordset as LicenseSet;
                            // AddNewCode runs before IsCodeValid, on a separate LicenseSet
                            // instance, so the add happens whatever the validity result. Both
                            // replies carry the returned GUID along with the list code and table
                            // the client should select.
                            string listCodeGUID = ls.AddNewCode(PromptValue);
                            bool bCodeIsValid = (new LicenseSet(stGlobals)).IsCodeValid(PromptValue);

                            // The success message needs both a valid code and a non-empty GUID
                            // from AddNewCode. Either one missing leads to the error message box.
                            if (bCodeIsValid && !string.IsNullOrEmpty(listCodeGUID))
                            {
                                return Json(new { success = true, message = "", showMessageBox = true, messageTitle = stGlobals.sAppName, messageText = "License added successfully!", selectListCode = SelectedDataType, selectTableName = SelectedTableId, newCodeGUID = listCodeGUID }, JsonRequestBehavior.AllowGet);
                            }
                            else
                            {
                                // An invalid code still returns success true. The failure is
                                // signalled through showErrorInMessageBox and the message box
                                // text.
                                return Json(new { success = true, message = "", showMessageBox = true, showErrorInMessageBox = true, messageTitle = "Invalid Code", messageText = "The license code is invalid. Please try again, or contact support at www.vendor-support.example", selectListCode = SelectedDataType, selectTableName = SelectedTableId, newCodeGUID = listCodeGUID }, JsonRequestBehavior.AllowGet);
                            }
                        }

                        return CreateAndReturnNewDatabaseRecord(ContentType, ContentRecordset.sDbTable, SelectedDataType, SelectedTableId, SelectedRecordId, SelectedColumnId, FilterJsonString, SettingsJsonString, null, out ContentRecordset);
                    }
                }

                return Json(new { success = false, message = "Cannot create new content" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxCreateNewContentRecordWithPromptValue: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Deletes a single record located by table id and record id. A record that cannot be found
        /// yields a failure reply, and nothing is deleted.
        /// </summary>
        public JsonResult AjaxDeleteContentRecord(string ContentType, string TableId, string RecordId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                BaseDataSet ContentRecordset = QueryRecordset(TableId, RecordId);
                if (ContentRecordset != null)
                {
                    ContentRecordset.DeleteRecord();
                    return Json(new { success = true, message = "" }, JsonRequestBehavior.AllowGet);
                }

                return Json(new { success = false, message = "Cannot delete content" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxDeleteContentRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Bulk delete in three passes: check the input, confirm that every record id resolves and
        /// matches the type of the first record, then delete. A failed check returns success true
        /// with resultTitle and resultMessage for a message box, and resultFinalMessage stays
        /// "Operation cancelled". For example, with ids "a,b,c" where c has a different type,
        /// nothing is deleted and both display names are shown. Table ids are only checked for
        /// empty entries; records are looked up by record id alone.
        /// </summary>
        public JsonResult AjaxDeleteMultipleContentRecords(string ContentType, string DbTableIds, string DbRecordIds)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                string sFinalMessage = "Operation cancelled";
                if (string.IsNullOrEmpty(DbTableIds) || string.IsNullOrEmpty(DbRecordIds)) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "No selection! Select items to delete, then try again.", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);

                List<string> dbTableIdsList = Globals.StringToList(DbTableIds, ',');
                List<string> dbRecordIdsList = Globals.StringToList(DbRecordIds, ',');
                if (dbTableIdsList == null || dbTableIdsList.Count == 0 || dbRecordIdsList == null || dbRecordIdsList.Count==0) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "No selection! Select items to delete, then try again.", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);

                foreach (string dti in dbTableIdsList)
                {
                    if (string.IsNullOrEmpty(dti)) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "Bad selection! Try selecting and deleting items again.", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);
                }

                // The first record id sets the reference type for the check below. It is compared
                // with itself in the loop, which always passes.
                string sfTestId = dbRecordIdsList[0];
                BaseDataSet testRecordset = new BaseDataSet(stGlobals).GetRecordSetFromIdOnly(sfTestId, false);
                if (testRecordset == null) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "Bad selection! Try selecting and deleting items again.", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);

                foreach (string dri in dbRecordIdsList)
                {
                    BaseDataSet di = new BaseDataSet(stGlobals).GetRecordSetFromIdOnly(dri, false);
                    if(di == null) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "Bad selection! Try selecting and deleting items again.", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);

                    if (di.GetType() != testRecordset.GetType()) return Json(new { success = true, message = "", resultTitle = "Delete Items", resultMessage = "Cannot delete items of differing types. Was this selection a mistake?\r\n\r\nSelected types:\r\n" + di.sDisplayName + "\r\n" + testRecordset .sDisplayName, resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);
                }

                // The count comes from the list size, so three ids report "Deleted 3 records".
                // Each record is looked up again before DeleteRecord because the checking pass
                // keeps none of the objects it loaded.
                int nDeleted = dbRecordIdsList.Count;
                foreach (string dri in dbRecordIdsList)
                {
                    BaseDataSet di = new BaseDataSet(stGlobals).GetRecordSetFromIdOnly(dri, false);
                    di.DeleteRecord();
                }

                sFinalMessage = "Deleted " + nDeleted.ToString() + " records";

                return Json(new { success = true, message = "", resultFinalMessage = sFinalMessage }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxDeleteMultipleContentRecords: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Asks an existing record whether it can be saved, using display options built from the
        /// content type with two empty arguments. The record's explanation is returned in message,
        /// and a record that cannot be found yields success false.
        /// </summary>
        public JsonResult AjaxCanSaveContentRecord(string ContentType, string TableId, string RecordId)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                BaseDataSet contentRecordset = QueryRecordset(TableId, RecordId);
                if (contentRecordset != null)
                {
                    Boolean bCanSave;
                    string s = "";
                    BaseDisplayOptions displayOptions = CreateDisplayOptionsFromContentType(ContentType, "", "");
                    bCanSave = contentRecordset.CanSaveRecord(displayOptions, out s);
                    return Json(new { success = true, CanSaveContentRecord = bCanSave, message = s, resultMessage = "" }, JsonRequestBehavior.AllowGet);
                }

                return Json(new { success = false, message = "Cannot save content" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxCanSaveContentRecord: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Does not write any content itself; it classifies the content type and tells the client
        /// where saving is done. CodeEditor content is refused, plugin-interface types are pointed
        /// either to the Properties panel or refused, and every other type reaches the reply
        /// pointing to the Options menu. A null ContentType throws on ToLower and is returned as a
        /// failure.
        /// </summary>
        public JsonResult AjaxSaveAppContent(string ContentType, string ContentTitle, string ValueString, string LayoutString, string FilterJsonString, string SettingsJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                Boolean bResult = false;
                if (ContentType == BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString() || ContentType.ToLower() == "rptdata.RptObject".ToLower())
                {
                    if (string.IsNullOrEmpty(ValueString)) ValueString = GetDefaultReportPathname();

                    ModelReport modelReport = new ModelReport();
                    modelReport.sPathname = ValueString;
                    modelReport.FilterJsonString = FilterJsonString;
                    modelReport.SettingsJsonString = SettingsJsonString;

                }
                if (ContentType == "CodeEditor")
                {
                    // Code editor content is only loaded, never saved.
                    return Json(new { success = true, message = "This content cannot be saved: " + ContentType }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    Boolean bIsPluginInterface;
                    Boolean bCanCreate;
                    Boolean bIsTableRoot;
                    Boolean bIsAction;
                    Type t = BaseDataSet.GetRecordInfoFromContentType(ContentType, out bIsPluginInterface, out bCanCreate, out bIsTableRoot, out bIsAction);
                    // Both the plugin flag and a resolved type are needed here. An instance that
                    // is not a BaseDataSet is reported as unsaveable, and one that is a
                    // BaseDataSet is sent to the Properties panel; both replies have success true.
                    if (bIsPluginInterface && t != null)
                    {
                        var obj = Activator.CreateInstance(t, stGlobals);
                        BaseDataSet ContentRecordset = obj as BaseDataSet;
                        if (ContentRecordset == null)
                        {
                            return Json(new { success = true, message = "This content cannot be saved: " + ContentType }, JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(new { success = true, message = "Use Properties panel to save this content: " + ContentType}, JsonRequestBehavior.AllowGet);
                        }
                    }
                }

                if (bResult)
                {
                    return Json(new { success = true, message = "Saved!" }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { success = false, message = "Use the Options menu to save this content" }, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxSaveAppContent: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Maps an object type name to a CONTENTTYPE name by instantiating the type with GlobalVars
        /// and asking BaseDataSet to classify it. The inner try reports any error from creation or
        /// classification as "Unknown object type:" plus its message. An instance that is not a
        /// BaseDataSet, or an unrecognized type, gets the plain "Unknown object type" reply.
        /// </summary>
        public JsonResult AjaxGetContentTypeFromObjectType(string ObjectType)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                try
                {
                    var LoadObject = Globals.CreateObjectFromTypeWithGlobalVars(ObjectType, stGlobals);
                    if (LoadObject != null)
                    {
                        BaseDataSet ContentRecordset = LoadObject as BaseDataSet;
                        if (ContentRecordset != null)
                        {
                            bool bRecognized = false;
                            BaseDataSet.CONTENTTYPE ct = BaseDataSet.GetContentTypeFromRecordset(ContentRecordset, out bRecognized);
                            if (bRecognized) return Json(new { success = true, ContentType = ct.ToString(), message = "" }, JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    string s2 = ex2.Message;
                    return Json(new { success = false, message = "Unknown object type: " + s2 }, JsonRequestBehavior.AllowGet);
                }

                return Json(new { success = false, message = "Unknown object type" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "AjaxGetContentTypeFromObjectType: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }

        }


        /// <summary>
        /// Begins a scan. BcData is loaded from the session into the controller's BcData field and
        /// given GlobalVars for processing. It then processes the text and is saved back to the
        /// session before a JSON copy is sent to the client. ReferenceLoopHandling.Ignore drops any
        /// remaining self-references during serialization.
        /// </summary>
        public JsonResult AjaxProcessBarcodeScanBegin(string BarcodeText)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = stGlobals;
                BcData.ProcessScanBegin(BarcodeText);
                SessionData.SaveBcDataToSession(BcData);

                // The session is read again after saving, so the JSON reflects the stored state.
                // GlobalVars is cleared only on this object, the one that gets serialized.
                BcData BcData1 = SessionData.GetBcDataFromSession();
                BcData1.GlobalVars = null; // otherwise JsonConvert circular loops forever
                string sJsonBcData = Newtonsoft.Json.JsonConvert.SerializeObject(BcData1, new Newtonsoft.Json.JsonSerializerSettings
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                });

                return Json(new { success = true, message = "", BcDataJsonString = sJsonBcData }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "ProcessBarcodeScanBegin: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Ends a scan. The client sends back the BcData JSON, and CopyPromptValuesToBcData merges
        /// its values into the session copy through a ref argument. ProcessScanEnd then runs on
        /// BcData.sProcessText. The result is stored, reloaded and serialized in the same way as
        /// the begin step.
        /// </summary>
        public JsonResult AjaxProcessBarcodeScanEnd(string BcDataJsonString)
        {
            try
            {
                CheckReestablishDatabaseConnectionAndSession();
                GlobalVars stGlobals = SessionData.GetStGlobalVarsFromSession();

                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = stGlobals;
                CopyPromptValuesToBcData(BcDataJsonString, ref BcData);

                BcData.ProcessScanEnd(BcData.sProcessText);
                SessionData.SaveBcDataToSession(BcData);

                BcData BcData2 = SessionData.GetBcDataFromSession();
                BcData2.GlobalVars = null; // otherwise JsonConvert circular loops forever
                string sJsonBcData = Newtonsoft.Json.JsonConvert.SerializeObject(BcData2, new Newtonsoft.Json.JsonSerializerSettings
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                });

                // The session value SubstituteRecordId is set to an empty string only after
                // processing and serialization succeed. An exception earlier in the method skips
                // this reset.
                SessionData.SaveStringValueToSession("SubstituteRecordId", "");

                return Json(new { success = true, message = "", BcDataJsonString = sJsonBcData }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = "ProcessBarcodeScanEnd: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
