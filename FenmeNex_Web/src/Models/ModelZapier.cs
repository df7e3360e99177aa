/*
 * Defines the shapes that Zapier requests are bound to and the dictionaries sent back to Zapier.
 * The four request classes hold flat fields for creating projects, tasks, time entries and
 * expenses, with ids and dates carried as strings. ZapierPayload turns a loaded record set into a
 * dictionary with camelCase keys by reading named fields. Each Sample method returns a one-item
 * list with the same keys as the matching From method, built from fixed ids and dates relative to
 * today, so both describe one payload shape.
 */
using System;
using System.Collections.Generic;
using cysafen;

namespace FenmeNex_Web.Models
{
    /// <summary>Request model for Zapier REST hook subscription (webhook URL and event type).</summary>
    public class ZapierSubscribeRequest
    {
        public string hookUrl { get; set; }
        public string EventType { get; set; }
    }

    /// <summary>Request model for Zapier create project (POST).</summary>
    public class ZapierProjectRequest
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ClientId { get; set; }
        public string StartDate { get; set; }   // YYYY-MM-DD
        public string FinishDate { get; set; }  // YYYY-MM-DD
        public string Status { get; set; }
    }

    /// <summary>Request model for Zapier create task (POST).</summary>
    public class ZapierTaskRequest
    {
        public string Name { get; set; }
        public string ProjectId { get; set; }
        public string Description { get; set; }
        public string StartDate { get; set; }   // YYYY-MM-DD
        public string FinishDate { get; set; }  // YYYY-MM-DD
        public string AssignedUserIds { get; set; }
        /// <summary>
        /// Because it is an int, PercentComplete holds 0 rather than null when a request leaves it
        /// out.
        /// </summary>
        public int PercentComplete { get; set; }
        public string Status { get; set; }
    }

    /// <summary>Request model for Zapier create time entry (POST).</summary>
    public class ZapierTimeEntryRequest
    {
        public string ProjectId { get; set; }
        public string ProjectTaskId { get; set; }
        public string UserId { get; set; }
        public string StartTime { get; set; }   // date or datetime
        public string EndTime { get; set; }     // optional
        public int Duration { get; set; }      // hours
        public string Description { get; set; }
    }

    /// <summary>Request model for Zapier create expense (POST).</summary>
    public class ZapierExpenseRequest
    {
        public string ProjectId { get; set; }
        public string UserId { get; set; }
        public string TypeId { get; set; }
        public string StartDate { get; set; }  // date
        /// <summary>
        /// Amount is a double, so a missing value binds as 0 rather than null.
        /// </summary>
        public double Amount { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Helpers to build anonymous payloads for subscribe tests and Zapier GET (samples + static sample methods).</summary>
    public static class ZapierPayload
    {
        /// <summary>
        /// Values pass through as GetValue returns them, and only the key names change. For
        /// example, the ClientID field is sent as clientId.
        /// </summary>
        public static Dictionary<string, object> FromProject(ProjectSet p)
        {
            return new Dictionary<string, object>
            {
                { "id", p.GetGUID() },
                { "name", p.GetValue("Name") },
                { "description", p.GetValue("Description") },
                { "clientId", p.GetValue("ClientID") },
                { "status", p.GetValue("Status") },
                { "startDate", p.GetValue("StartDate") },
                { "finishDate", p.GetValue("FinishDate") },
                { "created", p.GetValue("Created") },
                { "modified", p.GetValue("Modified") }
            };
        }

        /// <summary>
        /// percentComplete is read as an int so it serializes as a number, and assignedUsers
        /// carries the Usernames field.
        /// </summary>
        public static Dictionary<string, object> FromTask(ProjectTaskSet t)
        {
            return new Dictionary<string, object>
            {
                { "id", t.GetGUID() },
                { "name", t.GetValue("Name") },
                { "description", t.GetValue("Description") },
                { "projectId", t.GetValue("ProjectID") },
                { "status", t.GetValue("Status") },
                { "startDate", t.GetValue("StartDate") },
                { "finishDate", t.GetValue("FinishDate") },
                { "percentComplete", t.GetValueAsInt("PercentComplete") },
                { "assignedUsers", t.GetValue("Usernames") },
                { "created", t.GetValue("Created") },
                { "modified", t.GetValue("Modified") }
            };
        }

        /// <summary>
        /// Here a TaskSet holds a time entry. taskId comes from ProjectTaskID, description comes
        /// from the Desc field, and duration is read as an int.
        /// </summary>
        public static Dictionary<string, object> FromTimeEntry(TaskSet ts)
        {
            return new Dictionary<string, object>
            {
                { "id", ts.GetGUID() },
                { "projectId", ts.GetValue("ProjectID") },
                { "taskId", ts.GetValue("ProjectTaskID") },
                { "userId", ts.GetValue("UserID") },
                { "startTime", ts.GetValue("StartTime") },
                { "endTime", ts.GetValue("EndTime") },
                { "duration", ts.GetValueAsInt("Duration") },
                { "description", ts.GetValue("Desc") },
                { "created", ts.GetValue("Created") },
                { "modified", ts.GetValue("Modified") }
            };
        }

        /// <summary>
        /// Expense project and user ids are read from ProjectUID and UserUID but sent as projectId
        /// and userId, the same keys the other payloads use. amount is read as a double.
        /// </summary>
        public static Dictionary<string, object> FromExpense(ExpenseSet e)
        {
            return new Dictionary<string, object>
            {
                { "id", e.GetGUID() },
                { "projectId", e.GetValue("ProjectUID") },
                { "userId", e.GetValue("UserUID") },
                { "typeId", e.GetValue("TypeID") },
                { "amount", e.GetValueAsDouble("Amount") },
                { "startDate", e.GetValue("StartDate") },
                { "description", e.GetValue("Description") },
                { "created", e.GetValue("Created") },
                { "modified", e.GetValue("Modified") }
            };
        }

        /// <summary>
        /// The username key carries the User field, and name carries Fullname.
        /// </summary>
        public static Dictionary<string, object> FromUser(UserSet u)
        {
            return new Dictionary<string, object>
            {
                { "id", u.GetGUID() },
                { "username", u.GetValue("User") },
                { "email", u.GetValue("Email") },
                { "name", u.GetValue("Fullname") },
                { "created", u.GetValue("Created") },
                { "modified", u.GetValue("Modified") }
            };
        }

        /// <summary>
        /// Dates are computed from DateTime.Today on each call and formatted yyyy-MM-dd. As a
        /// result, finishDate is always 30 days after startDate, and the sample changes from day to
        /// day.
        /// </summary>
        public static List<Dictionary<string, object>> SampleProject()
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "id", "00000000-0000-0000-0000-000000000001" },
                    { "name", "Sample Project" },
                    { "description", "A sample project record" },
                    { "clientId", "" },
                    { "status", "Active" },
                    { "startDate", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "finishDate", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd") },
                    { "created", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "modified", DateTime.Today.ToString("yyyy-MM-dd") }
                }
            };
        }

        /// <summary>
        /// The task's projectId equals the id of SampleProject, and its finishDate falls 7 days
        /// after startDate. percentComplete is the int 0, matching the type FromTask produces.
        /// </summary>
        public static List<Dictionary<string, object>> SampleTask()
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "id", "00000000-0000-0000-0000-000000000002" },
                    { "name", "Sample Task" },
                    { "description", "A sample task record" },
                    { "projectId", "00000000-0000-0000-0000-000000000001" },
                    { "status", "Active" },
                    { "startDate", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "finishDate", DateTime.Today.AddDays(7).ToString("yyyy-MM-dd") },
                    { "percentComplete", 0 },
                    { "assignedUsers", "" },
                    { "created", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "modified", DateTime.Today.ToString("yyyy-MM-dd") }
                }
            };
        }

        /// <summary>
        /// The sample runs from 08:00 to 10:00 on the current day with a duration of 120. taskId is
        /// left empty, so the entry is tied only to the sample project.
        /// </summary>
        public static List<Dictionary<string, object>> SampleTimeEntry()
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "id", "00000000-0000-0000-0000-000000000003" },
                    { "projectId", "00000000-0000-0000-0000-000000000001" },
                    { "taskId", "" },
                    { "userId", "00000000-0000-0000-0000-000000000010" },
                    { "startTime", DateTime.Today.ToString("yyyy-MM-dd") + " 08:00" },
                    { "endTime", DateTime.Today.ToString("yyyy-MM-dd") + " 10:00" },
                    { "duration", 120 },
                    { "description", "Sample time entry" },
                    { "created", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "modified", DateTime.Today.ToString("yyyy-MM-dd") }
                }
            };
        }

        /// <summary>
        /// amount is the double 50.00, the same type FromExpense produces. projectId and userId
        /// reuse the ids of SampleProject and SampleUser.
        /// </summary>
        public static List<Dictionary<string, object>> SampleExpense()
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "id", "00000000-0000-0000-0000-000000000004" },
                    { "projectId", "00000000-0000-0000-0000-000000000001" },
                    { "userId", "00000000-0000-0000-0000-000000000010" },
                    { "typeId", "" },
                    { "amount", 50.00 },
                    { "startDate", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "description", "Sample expense" },
                    { "created", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "modified", DateTime.Today.ToString("yyyy-MM-dd") }
                }
            };
        }

        /// <summary>
        /// This user's id is the userId used by the time entry and expense samples, so the samples
        /// reference one another consistently.
        /// </summary>
        public static List<Dictionary<string, object>> SampleUser()
        {
            return new List<Dictionary<string, object>>
            {
                new Dictionary<string, object>
                {
                    { "id", "00000000-0000-0000-0000-000000000010" },
                    { "username", "jsmith" },
                    { "email", "jsmith@example.com" },
                    { "name", "John Smith" },
                    { "created", DateTime.Today.ToString("yyyy-MM-dd") },
                    { "modified", DateTime.Today.ToString("yyyy-MM-dd") }
                }
            };
        }
    }
}
