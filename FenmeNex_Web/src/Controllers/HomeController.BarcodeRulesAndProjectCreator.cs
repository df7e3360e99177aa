using System;
using System.Web.Mvc;
using Newtonsoft.Json;
using cysafen;
using bcdata;
using System.Collections.Generic;
using System.Linq;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {

        /// <summary>
        /// Looks up the project by name or code and, if the session user has a running timer on one
        /// of its tasks that is not on break, stores that task's GUID under "SubstituteRecordId".
        /// Every early return leaves that session value as it was, so an earlier value can still be
        /// there.
        /// </summary>
        void SaveEndTimerRecordIdToSession(string sEndTimerByProjectName)
        {
            cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            BcData = SessionData.GetBcDataFromSession();
            if (sEndTimerByProjectName == null)
            {
                return;
            }
            // Trimming comes before the empty check, so a value of only spaces is treated like no
            // value.
            sEndTimerByProjectName = sEndTimerByProjectName.Trim();
            if (String.IsNullOrEmpty(sEndTimerByProjectName))
            {
                return;
            }
            string sUserId = BcData.sUserId;
            // A running timer can only be looked up for a known user, so without a user id nothing
            // is saved.
            if (String.IsNullOrEmpty(sUserId))
            {
                return;
            }

            // Get the project based on the code or name
            ProjectSet ProjectSet = new cysafen.ProjectSet(GlobalVars);
            ProjectSet.QueryByNameOrCode(sEndTimerByProjectName);
            if (!ProjectSet.HasRecord())
            {
                return;
            }
            string sProjectId = ProjectSet.GetGUID();

            // We want to see if the user has a timer running on a task for this project that is not 
            //  on break. If so, we use the first task we find as the return value
            TaskSet TaskSet = new cysafen.TaskSet(GlobalVars);
            // The empty third argument leaves the task unfiltered, so any running task of the
            // project counts. Only the first row's GUID is used when several match.
            int nCount = TaskSet.QueryRunningTimersByValues(sUserId, sProjectId, "");
            if (nCount == 0)
            {
                return;
            }
            string sTaskId = TaskSet.GetValue("GUID");
            if (String.IsNullOrEmpty(sTaskId))
            {
                return;
            }
            SessionData.SaveStringValueToSession("SubstituteRecordId", sTaskId);
        }

        /// <summary>
        /// Checks the scan rules held in Prompt.sValue. A failed rule is still returned with
        /// Success true, and the caption and rule value are sent back instead of ScanIsOK, so the
        /// client can tell a rule failure from a server error.
        /// </summary>
        public JsonResult AjaxCheckBarcodeRequiredScanRules(string PromptJsonString)
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                // BcData is read back from session on every request, so GlobalVars has to be
                // attached again before it is used.
                BcData.GlobalVars = GlobalVars;


                string sError = "";

                // Get the Prompt object from the Ajax parameters
                cysafen.Prompt Prompt = new cysafen.Prompt();
                Prompt.GlobalVars = GlobalVars;
                // sError is only used when the copy fails, and its text is passed on to the client
                // after the method prefix.
                bool bPromptResult = CopyPromptValuesToPrompt(PromptJsonString, ref Prompt, out sError);
                if (!bPromptResult)
                {
                    return Json(new { Success = false, Error = "AjaxCheckBarcodeRequiredScanRules: " + sError }, JsonRequestBehavior.AllowGet);
                }

                // The Scan rules are now in the Prompt sValue object, so check them
                string sBarcodeRuleValue = "";
                if (!Prompt.CheckRules(Prompt.sValue, Prompt.sTitle, out sBarcodeRuleValue))
                {
                    return Json(new { Success = true, BarcodeFailedCaption = Prompt.sTitle, BarcodeFailedValue = sBarcodeRuleValue }, JsonRequestBehavior.AllowGet);
                }

                // The end-timer lookup only runs after the rules pass, so a scan that fails a rule
                // never sets SubstituteRecordId.
                string sHandlerTag = Prompt.UserObject1 as string;
                if (sHandlerTag == BcData.TAG_ENDTIMERBYPROJ)
                {
                    SaveEndTimerRecordIdToSession(Prompt.sValue);
                }

                return Json(new { Success = true, ScanIsOK = true }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxCheckBarcodeRequiredScanRules: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Unlike the rules check, this stores the end-timer record id before the conditions are
        /// checked, so it is saved whatever the conditions give.
        /// </summary>
        public JsonResult AjaxCheckBarcodeRequiredScanConditions(string PromptJsonString)
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = GlobalVars;
                string sError = "";

                // Get the Prompt object from the Ajax parameters
                cysafen.Prompt Prompt = new cysafen.Prompt();
                Prompt.GlobalVars = GlobalVars;
                bool bPromptResult = CopyPromptValuesToPrompt(PromptJsonString, ref Prompt, out sError);
                if (!bPromptResult)
                {
                    return Json(new { Success = false, Error = "AjaxCheckBarcodeRequiredScanConditions: " + sError }, JsonRequestBehavior.AllowGet);
                }

                string sHandlerTag = Prompt.UserObject1 as string;
                if (sHandlerTag == BcData.TAG_ENDTIMERBYPROJ)
                {
                    SaveEndTimerRecordIdToSession(Prompt.sValue);
                }


                // Any error while checking the conditions falls through to the catch block and is
                // returned with Success false.
                bool bConditionsFailed = CheckRequiredScanConditionsFailed(Prompt);
                if (bConditionsFailed)
                {
                    return Json(new { Success = true, NotScannable = false }, JsonRequestBehavior.AllowGet);
                }


                return Json(new { Success = true, NotScannable = true}, JsonRequestBehavior.AllowGet);


            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxCheckBarcodeRequiredScanConditions: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns true only when the prompt's record set is a TaskSet and one of its conditions
        /// does not match. A prompt with no record set id, an id that finds no record set, or a
        /// record set of any other type counts as not failed.
        /// </summary>
        private bool CheckRequiredScanConditionsFailed(cysafen.Prompt Prompt)
        {
            cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            // See if we have a required scan condition that failed
            if (String.IsNullOrEmpty(Prompt.sRecordsetId))
            {
                return false;
            }
            BaseDataSet BaseDataSet = new BaseDataSet(GlobalVars);
            BaseDataSet = BaseDataSet.GetRecordSetFromIdOnly(Prompt.sRecordsetId, false);
            if (BaseDataSet == null)
            {
                return false;
            }

            // Must be a Task selected
            if (BaseDataSet is TaskSet)
            {
                TaskSet TaskSet = BaseDataSet as TaskSet;
                if (TaskSet != null)
                {
                    string sProjectId = TaskSet.GetProjectId();
                    string sCategoryId = TaskSet.GetCategoryId();
                    string sProjectTaskName = TaskSet.GetProjectTaskName();

                    // We may have conditions based on project, category or name of task
                    if (!String.IsNullOrEmpty(Prompt.sConditionProjectId) && (String.Compare(Prompt.sConditionProjectId, sProjectId, true) != 0))
                    {
                        // Condition failed so don't perform handler
                        return true;
                    }
                    if (!String.IsNullOrEmpty(Prompt.sConditionCategoryId) && (String.Compare(Prompt.sConditionCategoryId, sCategoryId, true) != 0))
                    {
                        // Condition failed so don't perform handler
                        return true;
                    }
                    if (!String.IsNullOrEmpty(Prompt.sConditionTaskNames))
                    {
                        // The task name condition is a '~'-separated list of prefixes, and
                        // matching is case-sensitive. For example, "Weld~ Paint" gives the
                        // prefixes "Weld" and "Paint" after trimming, so a task named "Painting"
                        // matches and "Assembly" fails.
                        string[] sPatterns = Prompt.sConditionTaskNames.Split('~');
                        // Split always returns at least one element, so bAnyTasks is always true
                        // here. A list made only of empty entries, such as "~", therefore matches
                        // nothing and fails the condition.
                        bool bAnyTasks = (sPatterns.Length > 0);
                        bool bMatchedTask = false;
                        for (int i = 0; i < sPatterns.Length; i++)
                        {
                            string sPattern = sPatterns[i];
                            if (!String.IsNullOrEmpty(sPattern))
                            {
                                sPattern = sPattern.Trim();
                                // IndexOf(...) == 0 means the task name starts with the pattern. A
                                // match later in the name does not count.
                                if (sProjectTaskName.IndexOf(sPattern) == 0)
                                {
                                    bMatchedTask = true;
                                }
                            }
                        }
                        if (bAnyTasks && !bMatchedTask)
                        {
                            // Condition failed so don't perform handler
                            return true;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the scan state, refreshes the display values and returns the session copy as JSON
        /// without its GlobalVars.
        /// </summary>
        public JsonResult AjaxBarcodeClear()
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = GlobalVars;


                // Clear the scan variables
                BcData.Clear();

                // Update for display and save in Session
                BcData.UpdateUIScanValues();
                // Saving before reading back means the JSON reflects exactly what is now held in
                // session.
                SessionData.SaveBcDataToSession(BcData);

                // Get a copy for the JS object and remove the GlobalVars
                bcdata.BcData BcDataForJSON = SessionData.GetBcDataFromSession();
                // GlobalVars is removed from the copy that was read back, so it is kept out of the
                // JSON. Ignoring reference loops stops the serializer from throwing on objects
                // that refer back to each other.
                BcDataForJSON.GlobalVars = null;

                // Return the object with reference loops ignored 
                string sBcDataString = JsonConvert.SerializeObject(BcDataForJSON, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });

                return Json(new { Success = true, Error = "", BcDataJsonString = sBcDataString }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "BarcodeClear: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }



        /// <summary>
        /// Sends a CANCEL command through the normal scan processing so that any side effects of
        /// the command take place, then clears the scan state.
        /// </summary>
        public JsonResult AjaxBarcodeCancel()
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                BcData = SessionData.GetBcDataFromSession();
                BcData.GlobalVars = GlobalVars;


                // Build a command Scan
                BcData.ProcessScanBegin("CANCEL");
                // ProcessScanEnd is given the text that ProcessScanBegin left in sProcessText, so
                // the two calls must stay in this order.
                BcData.ProcessScanEnd(BcData.sProcessText);


                // Clearing comes after the cancel has been processed, so the command still sees
                // the state that came before it.
                BcData.Clear();


                // Save back to Session
                SessionData.SaveBcDataToSession(BcData);

                // Get a copy for the JS object and remove the GlobalVars
                bcdata.BcData BcDataForJSON = SessionData.GetBcDataFromSession();
                BcDataForJSON.GlobalVars = null;

                // Return the object with reference loops ignored 
                string sBcDataString = JsonConvert.SerializeObject(BcDataForJSON, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });

                return Json(new { Success = true, Error = "", BcDataJsonString = sBcDataString }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "BarcodeCancel: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// The menu is fixed. Each item's last argument is the command name the client acts on, and
        /// a "-" caption with null commands marks a separator.
        /// </summary>
        public JsonResult AjaxGetBarcodeContextMenu()
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                var MenuItems = new List<cysafen.MenuCmdItem>();
                MenuItems.Add(new cysafen.MenuCmdItem("Larger text", cysafen.Images.UP, null, "LargerText"));
                MenuItems.Add(new cysafen.MenuCmdItem("Smaller text", cysafen.Images.DOWN, null, "SmallerText"));
                MenuItems.Add(new cysafen.MenuCmdItem("-", "", null, null, null));

                MenuItems.Add(new cysafen.MenuCmdItem("Barcode Required Scans", cysafen.Images.RECORD_BARCODEREQ_ENABLED, null, "ShowBarcodeRequiredScansGridView"));
                MenuItems.Add(new cysafen.MenuCmdItem("Barcode Defaults", cysafen.Images.BARCODE, null, "BarcodeDefaults"));
                MenuItems.Add(new cysafen.MenuCmdItem("Barcode Macros", cysafen.Images.RECORD_BARCODEMACRO_ENABLED, null, "ShowBarcodeMacrosGridView"));
                MenuItems.Add(new cysafen.MenuCmdItem("Barcode Rules", cysafen.Images.RECORD_BARCODEMACRO_ENABLED, null, "ShowBarcodeRulesGridView"));
                MenuItems.Add(new cysafen.MenuCmdItem("Tap To Start", cysafen.Images.TAPTOSTART, null, "ShowTapToStartView"));

                MenuItems.Add(new cysafen.MenuCmdItem("-", "", null, null, null));
                MenuItems.Add(new cysafen.MenuCmdItem("Things to Scan on the Shop Floor", cysafen.Images.HELP, null, "ShowThingsToScanWebpage"));
                MenuItems.Add(new cysafen.MenuCmdItem("Barcode basics video and FAQs", cysafen.Images.HELP, null, "ShowBarcodeScanVideoWebpage"));

                string sSR = BuildJsonStringFromMenuItems(MenuItems);

                return Json(new
                {
                    Success = true,
                    ContextMenuJsonString = sSR,
                    Error = ""
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "AjaxGetBarcodeContextMenu: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Stores the scan defaults both in the BarcodeDefaults session object and on BcData, so
        /// both must be updated together.
        /// </summary>
        public JsonResult AjaxSetBarcodeDefaults(
            string sDefaultUserId,
            string sDefaultProjectId,
            string sDefaultTaskId,
            string sDefaultTaskName,
            string sDefaultCategoryId,
            string sDefaultText1,
            string sDefaultText2,
            string sDefaultText3,
            string sDefaultLocation,
            string sDefaultDevice
            )
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

                // "None" in any letter case means no default user and is stored as an empty
                // string. The other arguments are stored as given.
                if (String.Compare(sDefaultUserId, "None", true) == 0)
                {
                    sDefaultUserId = "";
                }

                // Set the barcode defaults in session
                cysafen.BarcodeDefaults BarcodeDefaults = SessionData.GetBarcodeDefaultsFromSession();
                BarcodeDefaults.sUserId = sDefaultUserId;
                BarcodeDefaults.sProjectId = sDefaultProjectId;
                BarcodeDefaults.sTaskId = sDefaultTaskId;
                BarcodeDefaults.sTaskName = sDefaultTaskName;
                BarcodeDefaults.sCategoryId = sDefaultCategoryId;
                BarcodeDefaults.sText1 = sDefaultText1;
                BarcodeDefaults.sText2 = sDefaultText2;
                BarcodeDefaults.sText3 = sDefaultText3;
                BarcodeDefaults.sLocation = sDefaultLocation;
                BarcodeDefaults.sDevice = sDefaultDevice;
                SessionData.SaveBarcodeDefaultsToSession(BarcodeDefaults);


                // Get the BC data for the user
                BcData = SessionData.GetBcDataFromSession();
                BcData.sDefaultUserId = sDefaultUserId;
                BcData.sDefaultProjectId = sDefaultProjectId;
                BcData.sDefaultTaskId = sDefaultTaskId;
                BcData.sDefaultTaskName = sDefaultTaskName;
                BcData.sDefaultCategoryId = sDefaultCategoryId;
                BcData.sDefaultText1 = sDefaultText1;
                BcData.sDefaultText2 = sDefaultText2;
                BcData.sDefaultText3 = sDefaultText3;
                BcData.sDefaultLocation = sDefaultLocation;
                BcData.sDefaultDevice = sDefaultDevice;

                // Only a few label values go back to the client, so the full BcData is never
                // serialized here.
                SessionData.SaveBcDataToSession(BcData);

                // Define a special object filtered down to certain values only for JSON object
                JSBcDataValues JSBcDataValues = new JSBcDataValues();
                JSBcDataValues.sError = BcData.sError;
                JSBcDataValues.StatusLabel_Text = BcData.StatusLabel_Text;
                JSBcDataValues.EmployeeLabel_Text = BcData.EmployeeLabel_Text;
                JSBcDataValues.ProjectLabel_Text = BcData.ProjectLabel_Text;
                JSBcDataValues.TaskLabel_Text = BcData.TaskLabel_Text;


                return Json(new
                {
                    Success = true,
                    Error = "",
                    BcDataJsonString = JSBcDataValues,
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "SetBarcodeDefaults: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Returns the project assistant state from session as JSON, with GlobalVars left out.
        /// </summary>
        public JsonResult AjaxGetProjectCreatorObject()
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                // Get the StGlobalVars object from session
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

                // Get the ProjectCreator object from session
                ProjectCreator ProjectCreator = SessionData.GetProjectCreatorFromSession();


                // Remove the GlobalVars so they are not serialized 
                ProjectCreator.GlobalVars = null;


                // Return the ProjectCreator object with reference loops ignored 
                string sProjectCreatorString = JsonConvert.SerializeObject(ProjectCreator, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });


                return Json(new
                {
                    Success = true,
                    Error = "",
                    ProjectCreatorJsonString = sProjectCreatorString
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "GetProjectCreatorObject: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }


        /// <summary>
        /// Copies the client's values onto the session ProjectCreator and creates the records if it
        /// reports that it can. When it cannot, the reason is sent back in ProjectCreatorError
        /// while Success stays true.
        /// </summary>
        public JsonResult AjaxProjectAssistantFinish(string ProjectCreatorJsonString)
        {
            try
            {
                // Make sure the database connection is valid and session variables are still valid
                CheckReestablishDatabaseConnectionAndSession();

                // Get the StGlobalVars object from session
                cysafen.GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

                // Get the ProjectCreator object from session, then copy the values from the client
                ProjectCreator ProjectCreator = SessionData.GetProjectCreatorFromSession();
                CopyValuesToProjectCreator(ProjectCreatorJsonString, ref ProjectCreator);


                // Query for the created projects, empty if nothing could be created
                string sQueryProjects = "";
                string sProjectCreatorError = "";
                bool bCanCreate = ProjectCreator.CanCreateRecords(out sProjectCreatorError);
                if (bCanCreate)
                {
                    sQueryProjects = ProjectCreator.CreateAllRecords();
                }


                // Remove the GlobalVars so they are not serialized 
                ProjectCreator.GlobalVars = null;
                // Convert the ProjectCreator object to a JSON data string for the client with reference loops ignored 
                ProjectCreatorJsonString = JsonConvert.SerializeObject(ProjectCreator, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });


                // Create an updated Filter string where the projects display query is set to the created projects
                var DisplayOptions = new cysafen.BaseDisplayOptions(GlobalVars);
                // The returned filter sets the projects view to the records that were just
                // created.
                DisplayOptions.SetFilterValue("Projects", sQueryProjects);
                string sFilterJsonString = DisplayOptions.GetFilterJsonString();


                return Json(new
                {
                    Success = true,
                    Error = "",
                    ProjectCreatorError = sProjectCreatorError,
                    ProjectsQuery = sQueryProjects,
                    FilterJsonString = sFilterJsonString,
                    ProjectCreatorJsonString = ProjectCreatorJsonString
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { Success = false, Error = "ProjectAssistantFinish: " + ex.Message + "<br>" + ReplaceDirectoriesWithCodebase(ex.StackTrace) }, JsonRequestBehavior.AllowGet);
            }
        }




    }
}
