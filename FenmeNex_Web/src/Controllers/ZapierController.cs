/*
 * Exposes a JSON API for Zapier: an auth check, webhook subscribe and unsubscribe, sample payloads
 * per event type, id lists of projects and users, and create and update actions for projects,
 * tasks, time entries and expenses. Most actions log the call through ZapierDebugSet, check their
 * required inputs and answer success=false with a message when one is missing. They then work
 * through a data set object built from the shared ZapierGlobalVars. Writes follow one order:
 * CreateRecord or QueryById, then SetValue calls, then Update, then a second QueryById so a
 * ZapierPayload mapper reads the reloaded record. Failures, including any exception caught by
 * Error, come back as a normal JSON result with success=false rather than as an HTTP error status.
 */
using FenmeNex_Web.Filters;
using FenmeNex_Web.Models;
using cysafen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Mvc;

namespace FenmeNex_Web.Controllers
{
    /// <summary>
    /// Because the filter attribute is declared on the class, it applies to every action below. The
    /// actions themselves take the current user only from ZapierGlobalVars.UserLogin.
    /// </summary>
    [ZapierApiKeyFilter]
    public class ZapierController : Controller
    {
        /// <summary>
        /// Nothing in this class assigns this property, yet every action reads it, so it has to be
        /// set before an action runs. In TestAuth, for example, a null value makes the first
        /// dereference throw inside the try block, and the caller gets the Error payload.
        /// </summary>
        public GlobalVars ZapierGlobalVars { get; set; }

        // ---------------------------------------------------------------
        // AUTH TEST  GET /Zapier/TestAuth
        // ---------------------------------------------------------------
        [HttpGet]
        public JsonResult TestAuth()
        {
            try
            {
                // The user id comes from the login state held in ZapierGlobalVars, not from any
                // request parameter, and the same value is returned below as AccessToken.
                string sUserId = ZapierGlobalVars.UserLogin.sUserId;

                // Look up username for display

                UserSet userSet = new UserSet(ZapierGlobalVars);
                // Username and Email default to empty so the call still succeeds when no user row
                // matches. In that case the caller sees success=true with blank Username and
                // Email.
                string sUsername = "";
                string sEmail = "";
                // QueryById returns a row count, and only a positive count means the row that
                // GetValue reads from was found.
                if (userSet.QueryById(sUserId) > 0)
                {
                    sUsername = userSet.GetValue("User");
                    sEmail = userSet.GetValue("Email");
                }

                // The log line records both the id and the looked-up username, which is empty when
                // the lookup found nothing.
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.TestAuth",
                    "userId=" + sUserId + " username=" + sUsername,
                    "Info", "");

                // AllowGet is needed because this is a GET action. Without it, MVC's JsonResult
                // refuses to write JSON for a GET request and throws.
                return Json(new
                {
                    success = true,
                    AccessToken = sUserId,
                    Username = sUsername,
                    Email = sEmail,
                    message = ""
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Error("TestAuth", ex);
            }
        }

        // ---------------------------------------------------------------
        // WEBHOOK SUBSCRIBE  POST /Zapier/Subscribe
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult Subscribe(ZapierSubscribeRequest request)
        {
            try
            {
                // The request is rejected when it is missing or when hookUrl or EventType is
                // empty, before anything is stored. EventType is passed on exactly as sent, unlike
                // Sample, which lowercases its id.
                if (request == null || string.IsNullOrEmpty(request.hookUrl) || string.IsNullOrEmpty(request.EventType))
                {
                    ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Subscribe",
                        "rejected: hookUrl and EventType are required", "Warning", "");
                    // This is a POST action, so the default JsonRequestBehavior is enough here and
                    // in the other POST responses below.
                    return Json(new { success = false, message = "hookUrl and EventType are required" });
                }

                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Subscribe",
                    "eventType=" + request.EventType + " hookUrl=" + request.hookUrl,
                    "Info", "");

                // The subscription is stored under the authenticated user's id, not under any id
                // in the request.
                string sUserId = ZapierGlobalVars.UserLogin.sUserId;
                ZapierWebhookSubscriptionSet subSet = new ZapierWebhookSubscriptionSet(ZapierGlobalVars);
                string sSubGuid, sMessage;
                // Subscribe reports success through its bool result. On failure sMessage holds the
                // reason; on success sSubGuid holds the id that Unsubscribe later expects.
                if (!subSet.Subscribe(sUserId, request.EventType, request.hookUrl,
                    out sSubGuid, out sMessage))
                {
                    ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Subscribe",
                        "insert failed: " + sMessage, "Error", "");
                    // The data layer's message is passed straight back to the caller as the
                    // response message.
                    return Json(new { success = false, message = sMessage });
                }

                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Subscribe",
                    "subscribed guid=" + sSubGuid + " eventType=" + request.EventType,
                    "Info", "");

                // The returned id is the subscription GUID; the caller passes it back as the id
                // route value to Unsubscribe.
                return Json(new { success = true, id = sSubGuid, message = "" });
            }
            catch (Exception ex)
            {
                return Error("Subscribe", ex);
            }
        }

        // ---------------------------------------------------------------
        // WEBHOOK UNSUBSCRIBE  DELETE /Zapier/Unsubscribe/{id}
        // ---------------------------------------------------------------
        [HttpDelete]
        public JsonResult Unsubscribe(string id)
        {
            try
            {
                // An empty id returns at once and is not logged, unlike the other rejections in
                // this class.
                if (string.IsNullOrEmpty(id))
                {
                    return Json(new { success = false, message = "Subscription id is required" });
                }

                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Unsubscribe",
                    "guid=" + id, "Info", "");

                ZapierWebhookSubscriptionSet subSet = new ZapierWebhookSubscriptionSet(ZapierGlobalVars);
                string sMessage;
                // DeleteByGuid reports failure through its bool result and sMessage, and that
                // message is echoed to the caller. The success response carries no data.
                if (!subSet.DeleteByGuid(id, out sMessage))
                {
                    ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Unsubscribe",
                        "delete failed: " + sMessage, "Error", "");
                    return Json(new { success = false, message = sMessage });
                }

                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Unsubscribe",
                    "removed guid=" + id, "Info", "");

                return Json(new { success = true, message = "" });
            }
            catch (Exception ex)
            {
                return Error("Unsubscribe", ex);
            }
        }

        // ---------------------------------------------------------------
        // SAMPLE DATA  GET /Zapier/Sample/{id}
        // ---------------------------------------------------------------
        [HttpGet]
        public JsonResult Sample(string id)
        {
            try
            {
                // A null id is logged as "(null)" so the log line is still built before the switch
                // handles it.
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.Sample",
                    "eventType=" + (id ?? "(null)"), "Info", "");

                // Matching ignores case: a null id becomes empty, and the id is lowercased with
                // the invariant culture. For example, "Task.Updated" becomes "task.updated" and
                // returns SampleTask, while an empty id falls through to default.
                switch ((id ?? "").ToLowerInvariant())
                {
                    // Each entity shares one sample for its created and updated events, so both
                    // event names give the same payload shape.
                    case "project.created":
                    case "project.updated":
                        return Json(ZapierPayload.SampleProject(), JsonRequestBehavior.AllowGet);

                    case "task.created":
                    case "task.updated":
                        return Json(ZapierPayload.SampleTask(), JsonRequestBehavior.AllowGet);

                    case "timeentry.created":
                    case "timeentry.updated":
                        return Json(ZapierPayload.SampleTimeEntry(), JsonRequestBehavior.AllowGet);

                    case "expense.created":
                    case "expense.updated":
                        return Json(ZapierPayload.SampleExpense(), JsonRequestBehavior.AllowGet);

                    case "user.created":
                    case "user.updated":
                        return Json(ZapierPayload.SampleUser(), JsonRequestBehavior.AllowGet);

                    // Any other value, including an empty one, gets success=false. The message
                    // echoes the id as sent, before lowercasing, and a null id adds nothing after
                    // the colon.
                    default:
                        return Json(new { success = false, message = "Unknown event type: " + id },
                            JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                return Error("Sample", ex);
            }
        }

        // ---------------------------------------------------------------
        // GET /Zapier/GetProjects
        // ---------------------------------------------------------------
        [HttpGet]
        public JsonResult GetProjects()
        {
            try
            {
                ProjectSet set = new ProjectSet(ZapierGlobalVars);
                // QueryAll fills the set, and rows are then read from the table named by sDbTable.
                set.QueryAll();
                var list = new List<Dictionary<string, object>>();
                DataTable dt = set.Tables[set.sDbTable];
                // When that table is absent, the result is an empty list that is still reported as
                // success=true.
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only the GUID and Name columns are exposed, as id and name pairs. A
                        // DBNull cell turns into an empty string through ToString.
                        list.Add(new Dictionary<string, object>
                        {
                            { "id",   dr["GUID"].ToString() },
                            { "name", dr["Name"].ToString() }
                        });
                    }
                }
                return Json(new { success = true, data = list, message = "" },
                    JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Error("GetProjects", ex);
            }
        }

        // ---------------------------------------------------------------
        // GET /Zapier/GetUsers
        // ---------------------------------------------------------------
        [HttpGet]
        public JsonResult GetUsers()
        {
            try
            {
                UserSet set = new UserSet(ZapierGlobalVars);
                // Same pattern as GetProjects. The table is read through sDbTable, and a missing
                // table gives an empty list with success=true.
                set.QueryAll();
                var list = new List<Dictionary<string, object>>();
                DataTable dt = set.Tables[set.sDbTable];
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The GUID, User and Fullname columns map to id, username and name.
                        list.Add(new Dictionary<string, object>
                        {
                            { "id",       dr["GUID"].ToString() },
                            { "username", dr["User"].ToString() },
                            { "name",     dr["Fullname"].ToString() }
                        });
                    }
                }
                return Json(new { success = true, data = list, message = "" },
                    JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Error("GetUsers", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/CreateProject  CREATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult CreateProject(ZapierProjectRequest request)
        {
            try
            {
                // The null-conditional access lets this log line run before validation, even when
                // request is null.
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.CreateProject",
                    "name=" + (request?.Name ?? "(null)"), "Info", "");

                // Name is the only required field for a project; every other field is optional.
                if (request == null || string.IsNullOrEmpty(request.Name))
                {
                    return Json(new { success = false, message = "Name is required" });
                }

                ProjectSet set = new ProjectSet(ZapierGlobalVars);
                // CreateRecord returns the new record's GUID. A null or empty result counts as
                // failure, and nothing else is written.
                string guid = set.CreateRecord();
                if (string.IsNullOrEmpty(guid))
                {
                    return Json(new { success = false, message = "Failed to create project record" });
                }

                // Name is always written. Description, ClientID and Status are written as empty
                // strings when absent, so a create always sets those columns.
                set.SetValue("Name", request.Name);
                set.SetValue("Description", request.Description ?? "");
                set.SetValue("ClientID", request.ClientId ?? "");
                set.SetValue("Status", request.Status ?? "");
                // The dates are written only when supplied; otherwise the columns keep whatever
                // CreateRecord left in them. The strings are passed on as sent, with no parsing
                // here.
                if (!string.IsNullOrEmpty(request.StartDate))
                {
                    set.SetValue("StartDate", request.StartDate);
                }
                if (!string.IsNullOrEmpty(request.FinishDate))
                {
                    set.SetValue("FinishDate", request.FinishDate);
                }
                // Update comes after all SetValue calls so that the values are stored together
                // before the reload below.
                set.Update();

                // The record is reloaded by its new GUID, and the returned count is not checked.
                // FromProject then builds the response from the set as queried, not from the
                // request.
                set.QueryById(guid);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromProject(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("CreateProject", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/UpdateProject/{id}  UPDATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult UpdateProject(string id, ZapierProjectRequest request)
        {
            try
            {
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.UpdateProject",
                    "id=" + (id ?? "(null)"), "Info", "");

                // The id comes from the route or query, separately from the request body.
                if (string.IsNullOrEmpty(id))
                {
                    return Json(new { success = false, message = "id is required" });
                }

                ProjectSet set = new ProjectSet(ZapierGlobalVars);
                // A zero count means no such project. This path returns an error and never creates
                // a record.
                if (set.QueryById(id) == 0)
                {
                    return Json(new { success = false, message = "Project not found: " + id });
                }

                // Only non-empty fields overwrite stored values, so this endpoint cannot clear a
                // field to empty. A null request skips every change but still runs Update, the
                // reload and a success response.
                if (request != null)
                {
                    if (!string.IsNullOrEmpty(request.Name)) set.SetValue("Name", request.Name);
                    if (!string.IsNullOrEmpty(request.Description)) set.SetValue("Description", request.Description);
                    if (!string.IsNullOrEmpty(request.ClientId)) set.SetValue("ClientID", request.ClientId);
                    if (!string.IsNullOrEmpty(request.Status)) set.SetValue("Status", request.Status);
                    if (!string.IsNullOrEmpty(request.StartDate)) set.SetValue("StartDate", request.StartDate);
                    if (!string.IsNullOrEmpty(request.FinishDate)) set.SetValue("FinishDate", request.FinishDate);
                }

                set.Update();

                // The record is reloaded so the response reflects the stored row, including fields
                // this request left untouched.
                set.QueryById(id);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromProject(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("UpdateProject", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/CreateTask  CREATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult CreateTask(ZapierTaskRequest request)
        {
            try
            {
                // Both fields are logged with null-conditional access, so a missing request is
                // still logged before validation.
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.CreateTask",
                    "name=" + (request?.Name ?? "(null)") +
                    " projectId=" + (request?.ProjectId ?? "(null)"), "Info", "");

                // The two required fields are checked separately so each one gets its own message,
                // with Name checked first.
                if (request == null || string.IsNullOrEmpty(request.Name))
                {
                    return Json(new { success = false, message = "Name is required" });
                }
                if (string.IsNullOrEmpty(request.ProjectId))
                {
                    return Json(new { success = false, message = "ProjectId is required" });
                }

                ProjectTaskSet set = new ProjectTaskSet(ZapierGlobalVars);
                // An empty GUID from CreateRecord stops the create before any field is written.
                string guid = set.CreateRecord();
                if (string.IsNullOrEmpty(guid))
                {
                    return Json(new { success = false, message = "Failed to create task record" });
                }

                // Name and ProjectID are always written. Description and Status become empty
                // strings when absent.
                set.SetValue("Name", request.Name);
                set.SetValue("ProjectID", request.ProjectId);
                set.SetValue("Description", request.Description ?? "");
                set.SetValue("Status", request.Status ?? "");
                // PercentComplete is written on every create, cast to long, whatever value the
                // request carries.
                set.SetValue("PercentComplete", (long)request.PercentComplete);
                // Dates and assigned users are written only when supplied. AssignedUserIds goes
                // into the UserIDs column as a single string.
                if (!string.IsNullOrEmpty(request.StartDate)) set.SetValue("StartDate", request.StartDate);
                if (!string.IsNullOrEmpty(request.FinishDate)) set.SetValue("FinishDate", request.FinishDate);
                if (!string.IsNullOrEmpty(request.AssignedUserIds)) set.SetValue("UserIDs", request.AssignedUserIds);
                set.Update();

                // The record is reloaded by its GUID before FromTask builds the response payload.
                set.QueryById(guid);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromTask(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("CreateTask", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/UpdateTask/{id}  UPDATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult UpdateTask(string id, ZapierTaskRequest request)
        {
            try
            {
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.UpdateTask",
                    "id=" + (id ?? "(null)"), "Info", "");

                if (string.IsNullOrEmpty(id))
                {
                    return Json(new { success = false, message = "id is required" });
                }

                ProjectTaskSet set = new ProjectTaskSet(ZapierGlobalVars);
                // A zero count means the task does not exist, and the request is answered without
                // writing anything.
                if (set.QueryById(id) == 0)
                {
                    return Json(new { success = false, message = "Task not found: " + id });
                }

                // The update is partial: empty strings are treated as not supplied. A null request
                // still leads to Update and a success response.
                if (request != null)
                {
                    if (!string.IsNullOrEmpty(request.Name)) set.SetValue("Name", request.Name);
                    if (!string.IsNullOrEmpty(request.Description)) set.SetValue("Description", request.Description);
                    if (!string.IsNullOrEmpty(request.Status)) set.SetValue("Status", request.Status);
                    if (!string.IsNullOrEmpty(request.StartDate)) set.SetValue("StartDate", request.StartDate);
                    if (!string.IsNullOrEmpty(request.FinishDate)) set.SetValue("FinishDate", request.FinishDate);
                    // AssignedUserIds replaces the whole UserIDs string; it is not merged with the
                    // existing value.
                    if (!string.IsNullOrEmpty(request.AssignedUserIds)) set.SetValue("UserIDs", request.AssignedUserIds);
                    // Only a positive value is applied, so 0 counts as not supplied. This endpoint
                    // therefore cannot set progress back to zero.
                    if (request.PercentComplete > 0) set.SetValue("PercentComplete", (long)request.PercentComplete);
                }

                set.Update();

                set.QueryById(id);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromTask(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("UpdateTask", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/CreateTimeEntry  CREATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult CreateTimeEntry(ZapierTimeEntryRequest request)
        {
            try
            {
                // Only ProjectId is logged, and it is also the only required field for a time
                // entry.
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.CreateTimeEntry",
                    "projectId=" + (request?.ProjectId ?? "(null)"), "Info", "");

                if (request == null || string.IsNullOrEmpty(request.ProjectId))
                {
                    return Json(new { success = false, message = "ProjectId is required" });
                }

                // userId defaults to the authenticated user when not supplied

                string userId = !string.IsNullOrEmpty(request.UserId)
                    ? request.UserId
                    : ZapierGlobalVars.UserLogin.sUserId;

                // Time entries are stored through TaskSet, using the columns ProjectID, UserID,
                // Desc, ProjectTaskID, StartTime, EndTime and Duration.
                TaskSet set = new TaskSet(ZapierGlobalVars);
                string guid = set.CreateRecord();
                if (string.IsNullOrEmpty(guid))
                {
                    return Json(new { success = false, message = "Failed to create time entry record" });
                }

                set.SetValue("ProjectID", request.ProjectId);
                // This is the resolved user: the one from the request when given, otherwise the
                // authenticated user.
                set.SetValue("UserID", userId);
                set.SetValue("Desc", request.Description ?? "");
                // ProjectTaskID is optional and is stored as an empty string when absent.
                set.SetValue("ProjectTaskID", request.ProjectTaskId ?? "");
                // Start and end times are written only when supplied, as the strings sent, with no
                // check that EndTime is later than StartTime.
                if (!string.IsNullOrEmpty(request.StartTime)) set.SetValue("StartTime", request.StartTime);
                if (!string.IsNullOrEmpty(request.EndTime)) set.SetValue("EndTime", request.EndTime);
                // The cast binds before the multiplication, so only the whole-number part is
                // scaled. For example, a Duration of 2 is stored as 7200. A value of zero or less
                // leaves Duration unset.
                if (request.Duration > 0) set.SetValue("Duration", (long)request.Duration * 3600);   // hours, kept in seconds
                set.Update();

                // The record is reloaded by its GUID so FromTimeEntry reads the stored row.
                set.QueryById(guid);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromTimeEntry(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("CreateTimeEntry", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/UpdateTimeEntry/{id}  UPDATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult UpdateTimeEntry(string id, ZapierTimeEntryRequest request)
        {
            try
            {
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.UpdateTimeEntry",
                    "id=" + (id ?? "(null)"), "Info", "");

                if (string.IsNullOrEmpty(id))
                {
                    return Json(new { success = false, message = "id is required" });
                }

                TaskSet set = new TaskSet(ZapierGlobalVars);
                // A zero count means the time entry does not exist, and the request is answered
                // without writing anything.
                if (set.QueryById(id) == 0)
                {
                    return Json(new { success = false, message = "Time entry not found: " + id });
                }

                // Every field is optional on update. Unlike the create path, an empty UserId
                // leaves the stored user unchanged instead of falling back to the authenticated
                // user.
                if (request != null)
                {
                    if (!string.IsNullOrEmpty(request.ProjectId)) set.SetValue("ProjectID", request.ProjectId);
                    if (!string.IsNullOrEmpty(request.ProjectTaskId)) set.SetValue("ProjectTaskID", request.ProjectTaskId);
                    if (!string.IsNullOrEmpty(request.UserId)) set.SetValue("UserID", request.UserId);
                    if (!string.IsNullOrEmpty(request.StartTime)) set.SetValue("StartTime", request.StartTime);
                    if (!string.IsNullOrEmpty(request.EndTime)) set.SetValue("EndTime", request.EndTime);
                    // As in the create path, hours become seconds, so 3 becomes 10800. Zero or
                    // less means no change.
                    if (request.Duration > 0) set.SetValue("Duration", (long)request.Duration * 3600);   // hours, kept in seconds
                    if (!string.IsNullOrEmpty(request.Description)) set.SetValue("Desc", request.Description);
                }

                set.Update();

                // The record is reloaded so the response shows the full stored entry, not just the
                // fields that changed.
                set.QueryById(id);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromTimeEntry(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("UpdateTimeEntry", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/CreateExpense  CREATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult CreateExpense(ZapierExpenseRequest request)
        {
            try
            {
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.CreateExpense",
                    "projectId=" + (request?.ProjectId ?? "(null)"), "Info", "");

                if (request == null || string.IsNullOrEmpty(request.ProjectId))
                {
                    return Json(new { success = false, message = "ProjectId is required" });
                }

                // userId defaults to the authenticated user when not supplied

                string userId = !string.IsNullOrEmpty(request.UserId)
                    ? request.UserId
                    : ZapierGlobalVars.UserLogin.sUserId;

                // Expense records link to the project and user through the ProjectUID and UserUID
                // columns, not the ProjectID and UserID names used by time entries.
                ExpenseSet set = new ExpenseSet(ZapierGlobalVars);
                string guid = set.CreateRecord();
                if (string.IsNullOrEmpty(guid))
                {
                    return Json(new { success = false, message = "Failed to create expense record" });
                }

                set.SetValue("ProjectUID", request.ProjectId);
                set.SetValue("UserUID", userId);
                // Amount is written on every create, even when it is zero.
                set.SetValue("Amount", request.Amount);
                set.SetValue("Description", request.Description ?? "");
                // Description and TypeID default to empty strings. StartDate is the only date
                // column written, and only when supplied.
                set.SetValue("TypeID", request.TypeId ?? "");
                if (!string.IsNullOrEmpty(request.StartDate)) set.SetValue("StartDate", request.StartDate);
                set.Update();

                // The record is reloaded by its GUID before FromExpense builds the response
                // payload.
                set.QueryById(guid);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromExpense(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("CreateExpense", ex);
            }
        }

        // ---------------------------------------------------------------
        // POST /Zapier/UpdateExpense/{id}  UPDATE
        // ---------------------------------------------------------------
        [HttpPost]
        public JsonResult UpdateExpense(string id, ZapierExpenseRequest request)
        {
            try
            {
                ZapierDebugSet.Log(ZapierGlobalVars, "ZapierController.UpdateExpense",
                    "id=" + (id ?? "(null)"), "Info", "");

                if (string.IsNullOrEmpty(id))
                {
                    return Json(new { success = false, message = "id is required" });
                }

                ExpenseSet set = new ExpenseSet(ZapierGlobalVars);
                // A zero count means the expense does not exist, and the request is answered
                // without writing anything.
                if (set.QueryById(id) == 0)
                {
                    return Json(new { success = false, message = "Expense not found: " + id });
                }

                // String fields change only when non-empty, and a null request changes nothing but
                // still returns success.
                if (request != null)
                {
                    if (!string.IsNullOrEmpty(request.ProjectId)) set.SetValue("ProjectUID", request.ProjectId);
                    if (!string.IsNullOrEmpty(request.UserId)) set.SetValue("UserUID", request.UserId);
                    if (!string.IsNullOrEmpty(request.TypeId)) set.SetValue("TypeID", request.TypeId);
                    // Only a positive Amount is applied, so an update cannot set the amount to
                    // zero or below.
                    if (request.Amount > 0) set.SetValue("Amount", request.Amount);
                    if (!string.IsNullOrEmpty(request.StartDate)) set.SetValue("StartDate", request.StartDate);
                    if (!string.IsNullOrEmpty(request.Description)) set.SetValue("Description", request.Description);
                }

                set.Update();

                // The record is reloaded so FromExpense reads the row as stored after Update.
                set.QueryById(id);
                return Json(new
                {
                    success = true,
                    data = ZapierPayload.FromExpense(set),
                    message = ""
                });
            }
            catch (Exception ex)
            {
                return Error("UpdateExpense", ex);
            }
        }

        /// <summary>
        /// Builds the shared failure payload with the message "Method: exception message", for
        /// example "GetUsers: " followed by the exception text. AllowGet lets GET actions return it
        /// as well; without it, MVC would throw while writing the error for a GET request. The
        /// result goes out with the normal status code.
        /// </summary>
        private JsonResult Error(string sMethod, Exception ex)
        {
            return Json(new { success = false, message = sMethod + ": " + ex.Message },
                JsonRequestBehavior.AllowGet);
        }
    }
}
