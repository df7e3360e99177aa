/*
 * Builds webhook JSON bodies by hand as strings, one public From method per record kind, each
 * reading named columns from a BaseDataSet and sending every value through a private formatter
 * picked by the key's JSON type: Js for text, FmtDto for timestamps, FmtDate for days, FmtBool for
 * flags, FmtDec for amounts, FmtHours for durations and FmtInt for whole numbers. When a value is
 * missing or does not parse, the formatters return null, false, 0 or 0.0000 instead of throwing,
 * so one bad column never stops the whole object from being built. Joined is called only from
 * FromProject. Each Sample method returns fixed JSON text with the same keys in the same order as
 * its matching From method, and only the caller's event value changes; SampleDeleted carries just
 * event and id. The class is static and holds no state, so its methods can be called in any order.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static class WebhookPayload
    {
        /// <summary>
        /// Formats a stored timestamp as a quoted local date-time with its UTC offset, or returns
        /// the bare JSON literal null when the text is empty or does not parse.
        /// </summary>
        private static string FmtDto(string sValue)
        {
            DateTime dtValue;
            // DateTime.TryParse reads the text with the current culture, so stored values must
            // follow the host's date conventions. Text that fails to parse yields null and never
            // an exception, which keeps the surrounding object well formed.
            if (string.IsNullOrEmpty(sValue) || !DateTime.TryParse(sValue, out dtValue))
                return "null";
            // SpecifyKind marks the parsed value as local without moving its clock time, so zzz
            // writes the host time zone's offset for that instant. For example, 09:00 read on a
            // host whose zone is at -05:00 on that day comes out as T09:00:00-05:00, and the same
            // clock time in a daylight-saving period carries that period's offset instead.
            string sKind = DateTime.SpecifyKind(dtValue, DateTimeKind.Local).ToString("yyyy-MM-ddTHH:mm:sszzz");
            // The quotes are added directly, without Js, so this path gives a JSON string while
            // the failure path above gives the unquoted null literal.
            return "\"" + sKind + "\"";
        }

        /// <summary>
        /// Formats a stored date as a quoted yyyy-MM-dd day and drops any time of day, or returns
        /// bare null for empty or unparsable text.
        /// </summary>
        private static string FmtDate(string sValue)
        {
            DateTime dtValue;
            // This uses the same current-culture parse as FmtDto, so the two helpers accept and
            // reject exactly the same inputs.
            if (string.IsNullOrEmpty(sValue) || !DateTime.TryParse(sValue, out dtValue))
                return "null";
            // No time zone shift is applied, so a stored 23:30 stays on its own calendar day, and
            // the day written here always equals the date part of FmtDto's output for the same
            // column.
            return "\"" + dtValue.ToString("yyyy-MM-dd") + "\"";
        }

        /// <summary>
        /// Maps stored flag text onto a bare JSON true or false; none of its paths produces null.
        /// </summary>
        private static string FmtBool(string sValue)
        {
            // A null or empty flag counts as false, so the field stays a boolean in the payload
            // even when the column holds no value.
            if (string.IsNullOrEmpty(sValue)) return "false";
            // Only "1" and "true" in any letter case give true. Anything else, such as "0", "-1",
            // "yes" or " true" with a leading space, gives false, because the comparison is exact
            // apart from case.
            return (sValue == "1" || string.Equals(sValue, "true", StringComparison.OrdinalIgnoreCase)) ? "true" : "false";
        }

        private static string FmtDec(string sValue)
        {
            decimal dValue;
            // The current culture's default number style is tried first, since stored amounts
            // arrive as text in the host's number format. The invariant parse below is only
            // reached when that attempt fails.
            if (string.IsNullOrEmpty(sValue) || !decimal.TryParse(sValue, NumberStyles.Number, CultureInfo.CurrentCulture, out dValue))
            {
                // This second attempt uses the invariant culture with NumberStyles.Any. If both
                // attempts fail, or the input is null or empty, the field becomes 0, never null. A
                // receiver therefore cannot tell a missing amount from a zero one.
                if (string.IsNullOrEmpty(sValue) || !decimal.TryParse(sValue, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue))
                    dValue = 0m;
            }
            // The fixed pattern writes four decimal places with a dot separator and no thousands
            // grouping, and rounds longer fractions: 12.34567 becomes 12.3457 and 125 becomes
            // 125.0000. The result has no quotes, so it reaches the payload as a JSON number.
            return dValue.ToString("0.0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a duration stored as seconds into hours with four decimals and writes it as a
        /// bare JSON number.
        /// </summary>
        private static string FmtHours(string sSeconds)
        {
            double dSeconds;
            // The parse uses the invariant culture with NumberStyles.Any, so it accepts thousands
            // separators and a leading sign. Empty or unparsable text counts as zero seconds and
            // produces 0.0000.
            if (string.IsNullOrEmpty(sSeconds) || !double.TryParse(sSeconds, NumberStyles.Any, CultureInfo.InvariantCulture, out dSeconds))
                dSeconds = 0;
            // Worked values: 3600 seconds gives 1.0000, 5400 gives 1.5000, and 100 gives 0.0278
            // once 0.02777 is rounded to four places.
            return (dSeconds / 3600.0).ToString("0.0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a whole number as a bare JSON number and falls back to 0 instead of null.
        /// </summary>
        private static string FmtInt(string sValue)
        {
            int iValue;
            // int.TryParse here uses the current culture and integer style. Fractions such as
            // "12.5" and values beyond the Int32 range both fail and fall through to 0, while
            // surrounding whitespace and a leading sign are accepted.
            if (!string.IsNullOrEmpty(sValue) && int.TryParse(sValue, out iValue))
                return iValue.ToString();
            // Returning the text "0" keeps the field numeric in the JSON, so a receiver cannot
            // tell a missing whole number from a real zero.
            return "0";
        }

        /// <summary>
        /// Turns a value into a JSON string literal. Null becomes the bare literal null, while an
        /// empty string becomes "". Receivers see these two cases differently.
        /// </summary>
        // A column joined from another table (client, type, manager): null where the set was
        // read from its own table only, as ProjectSet reads a project.
        private static string Joined(BaseDataSet s, string sColumn)
        {
            // HasColumn is checked first, so a set that lacks the joined column never has that
            // column requested through GetValue. The resulting null then reaches Js and is written
            // as the bare literal null.
            return s.HasColumn(sColumn) ? s.GetValue(sColumn) : null;
        }

        /// <summary>
        /// Builds a quoted JSON string by escaping in two passes: named escapes for backslash,
        /// quote, carriage return, newline and tab first, then a regex for every other control
        /// character.
        /// </summary>
        private static string Js(string s)
        {
            if (s == null) return "null";
            // Backslashes must be doubled first. If quotes or newlines were escaped before this
            // step, the backslashes those escapes add would be doubled in turn, leaving the quote
            // unescaped so that it ends the string early.
            string sEsc = s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            sEsc = Regex.Replace(sEsc, "[\\x00-\\x1f]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
            // Only the outer quotes are added here. Every inner quote was escaped above, so the
            // result is always one complete JSON string token.
            return "\"" + sEsc + "\"";
        }

        /// <summary>
        /// Builds the JSON object for a time log row. The caller's event name comes first, then a
        /// fixed key order, with each value read from a named column and passed through the
        /// formatter for that key's type. Some keys differ from their columns, such as GUID
        /// becoming TimeLogID and Desc becoming Notes, so a column rename means editing the
        /// GetValue argument and not the key.
        /// </summary>
        public static string FromTimeLog(BaseDataSet s, string sEventType)
        {
            // Keys and separators are written as literal text. When entries are added, removed or
            // reordered, each key's leading comma must stay paired with its value, or the output
            // stops being valid JSON.
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"TimeLogID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"StartTime\":");
            // Timestamps go through FmtDto, so an unparsable value shows up as null instead of
            // breaking the object.
            sb.Append(FmtDto(s.GetValue("StartTime")));
            sb.Append(",\"EndTime\":");
            sb.Append(FmtDto(s.GetValue("EndTime")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"Date\":");
            // Date reuses the StartTime column and has no column of its own. It is therefore
            // always the calendar day of StartTime, and it is null exactly when StartTime is.
            sb.Append(FmtDate(s.GetValue("StartTime")));
            sb.Append(",\"TimeLogDurationHours\":");
            // Duration is read as seconds. FmtHours turns 3600 into 1.0000, which is the value
            // SampleTimeLog shows for this key.
            sb.Append(FmtHours(s.GetValue("Duration")));
            sb.Append(",\"Billable\":");
            // Flags use FmtBool, so the payload reports true only when the column holds "1" or
            // "true".
            sb.Append(FmtBool(s.GetValue("Billable")));
            sb.Append(",\"Billed\":");
            sb.Append(FmtBool(s.GetValue("Billed")));
            sb.Append(",\"Approved\":");
            sb.Append(FmtBool(s.GetValue("Approved")));
            sb.Append(",\"TimeLogCostClient\":");
            // Money and rate columns use FmtDec and are written as bare numbers with four
            // decimals, so a blank cost appears as 0.0000 and not as null.
            sb.Append(FmtDec(s.GetValue("CostClient")));
            sb.Append(",\"TimeLogCostSalary\":");
            sb.Append(FmtDec(s.GetValue("CostSalary")));
            sb.Append(",\"TimeLogClientRate\":");
            sb.Append(FmtDec(s.GetValue("ClientRate")));
            sb.Append(",\"TimeLogSalaryRate\":");
            sb.Append(FmtDec(s.GetValue("SalaryRate")));
            sb.Append(",\"TimeLogQty\":");
            sb.Append(FmtDec(s.GetValue("Qty")));
            sb.Append(",\"UserName\":");
            sb.Append(Js(s.GetValue("UserName")));
            sb.Append(",\"TimeLogUserFullName\":");
            sb.Append(Js(s.GetValue("TimeLogUserFullName")));
            sb.Append(",\"Notes\":");
            // The Notes key is filled from the Desc column.
            sb.Append(Js(s.GetValue("Desc")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"ClientName\":");
            sb.Append(Js(s.GetValue("ClientName")));
            sb.Append(",\"TaskName\":");
            sb.Append(Js(s.GetValue("TaskName")));
            sb.Append(",\"SubsystemName\":");
            sb.Append(Js(s.GetValue("SubsystemName")));
            sb.Append(",\"CategoryName\":");
            sb.Append(Js(s.GetValue("CategoryName")));
            sb.Append(",\"SubsystemID\":");
            sb.Append(Js(s.GetValue("SubsystemID")));
            sb.Append(",\"ProjectID\":");
            sb.Append(Js(s.GetValue("ProjectID")));
            sb.Append(",\"UserID\":");
            sb.Append(Js(s.GetValue("UserID")));
            sb.Append(",\"ClientID\":");
            sb.Append(Js(s.GetValue("ClientID")));
            sb.Append(",\"ProjectTaskID\":");
            sb.Append(Js(s.GetValue("ProjectTaskID")));
            sb.Append(",\"CategoryID\":");
            sb.Append(Js(s.GetValue("CategoryID")));
            sb.Append(",\"Location\":");
            sb.Append(Js(s.GetValue("Location")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            // The closing brace needs no comma before it, because every key above writes its own
            // leading comma and the first key follows the opening brace directly.
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the project payload. This is the only From method that reads columns through
        /// Joined: the five client, type, manager and assembly line names are null when the set
        /// lacks those joined columns, and hold the joined text otherwise.
        /// </summary>
        public static string FromProject(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"ProjectID\":");
            // The GUID column becomes ProjectID, and Name becomes ProjectName.
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("Name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"StartDate\":");
            // Each schedule date goes through FmtDate, so only the day is kept and blank dates are
            // null. LaunchDate is published under ProjectLaunchDate.
            sb.Append(FmtDate(s.GetValue("StartDate")));
            sb.Append(",\"FinishDate\":");
            sb.Append(FmtDate(s.GetValue("FinishDate")));
            sb.Append(",\"ProjectLaunchDate\":");
            sb.Append(FmtDate(s.GetValue("LaunchDate")));
            sb.Append(",\"DeliveryDate\":");
            sb.Append(FmtDate(s.GetValue("DeliveryDate")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Status\":");
            sb.Append(Js(s.GetValue("Status")));
            sb.Append(",\"Priority\":");
            sb.Append(Js(s.GetValue("Priority")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"ProjectProjectCode\":");
            sb.Append(Js(s.GetValue("ProjectCode")));
            sb.Append(",\"BillingType\":");
            sb.Append(Js(s.GetValue("BillingType")));
            sb.Append(",\"ProjectClientRate\":");
            // BillingRate is published as ProjectClientRate. As in the other payloads that carry
            // rates, the client and salary rate keys are prefixed with the record kind.
            sb.Append(FmtDec(s.GetValue("BillingRate")));
            sb.Append(",\"ProjectSalaryRate\":");
            sb.Append(FmtDec(s.GetValue("SalaryRate")));
            sb.Append(",\"ProjectQty\":");
            sb.Append(FmtDec(s.GetValue("Qty")));
            sb.Append(",\"ProjectQtyBuilt\":");
            sb.Append(FmtDec(s.GetValue("QtyBuilt")));
            sb.Append(",\"ProjectQuotedCost\":");
            sb.Append(FmtDec(s.GetValue("QuotedCost")));
            sb.Append(",\"ProjectQuotedDuration\":");
            // QuotedDuration is formatted as an integer, so a fractional stored value such as 12.5
            // becomes 0 and is not rounded.
            sb.Append(FmtInt(s.GetValue("QuotedDuration")));
            sb.Append(",\"PO\":");
            sb.Append(Js(s.GetValue("PO")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            sb.Append(",\"ProjectFolder\":");
            sb.Append(Js(s.GetValue("Folder")));
            sb.Append(",\"ClientID\":");
            sb.Append(Js(s.GetValue("ClientID")));
            sb.Append(",\"ClientName\":");
            // The joined-only columns start here. ClientID above is read with GetValue directly
            // and does not depend on the joined columns being present.
            sb.Append(Js(Joined(s, "ClientName")));
            sb.Append(",\"ProjectProjectTypeName\":");
            sb.Append(Js(Joined(s, "ProjectProjectTypeName")));
            sb.Append(",\"ManagerUserName\":");
            sb.Append(Js(Joined(s, "ManagerUserName")));
            sb.Append(",\"ManagerFullName\":");
            sb.Append(Js(Joined(s, "ManagerFullName")));
            sb.Append(",\"ProjectAssemblyLineName\":");
            sb.Append(Js(Joined(s, "ProjectAssemblyLineName")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the task payload: dates, three hour figures, cost totals split into actual and
        /// remaining parts, and the names and IDs of the related project, client, subsystem and
        /// category. Related names are read with GetValue directly, without the Joined check that
        /// FromProject uses.
        /// </summary>
        public static string FromProjectTask(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"TaskID\":");
            // GUID becomes TaskID, and Name becomes TaskName.
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"TaskName\":");
            sb.Append(Js(s.GetValue("Name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"StartDate\":");
            sb.Append(FmtDate(s.GetValue("StartDate")));
            sb.Append(",\"FinishDate\":");
            sb.Append(FmtDate(s.GetValue("FinishDate")));
            sb.Append(",\"TaskDueDate\":");
            sb.Append(FmtDate(s.GetValue("DueDate")));
            sb.Append(",\"CompletedDate\":");
            sb.Append(FmtDate(s.GetValue("CompletedDate")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Status\":");
            sb.Append(Js(s.GetValue("Status")));
            sb.Append(",\"Priority\":");
            sb.Append(Js(s.GetValue("Priority")));
            sb.Append(",\"PercentComplete\":");
            // PercentComplete is an integer. A stored 25 is written as 25, while a fractional
            // value falls back to 0.
            sb.Append(FmtInt(s.GetValue("PercentComplete")));
            sb.Append(",\"Completed\":");
            sb.Append(FmtBool(s.GetValue("Completed")));
            sb.Append(",\"Billable\":");
            sb.Append(FmtBool(s.GetValue("Billable")));
            sb.Append(",\"TaskDurationHours\":");
            // All three hour fields are stored in seconds and converted by FmtHours, so a Duration
            // of 288000 seconds becomes 80.0000 hours.
            sb.Append(FmtHours(s.GetValue("Duration")));
            sb.Append(",\"ActualHours\":");
            // ActualWork feeds ActualHours and RemainingDuration feeds RemainingHours. Each is
            // read from its own column, and neither is computed from the other here.
            sb.Append(FmtHours(s.GetValue("ActualWork")));
            sb.Append(",\"RemainingHours\":");
            sb.Append(FmtHours(s.GetValue("RemainingDuration")));
            sb.Append(",\"TaskCostClient\":");
            sb.Append(FmtDec(s.GetValue("CostClient")));
            sb.Append(",\"TaskCostSalary\":");
            sb.Append(FmtDec(s.GetValue("CostSalary")));
            sb.Append(",\"TaskCostClientActual\":");
            sb.Append(FmtDec(s.GetValue("CostClientActual")));
            sb.Append(",\"TaskCostClientRemain\":");
            sb.Append(FmtDec(s.GetValue("CostClientRemain")));
            sb.Append(",\"TaskCostSalaryActual\":");
            sb.Append(FmtDec(s.GetValue("CostSalaryActual")));
            sb.Append(",\"TaskCostSalaryRemain\":");
            sb.Append(FmtDec(s.GetValue("CostSalaryRemain")));
            sb.Append(",\"TaskClientRate\":");
            sb.Append(FmtDec(s.GetValue("ClientRate")));
            sb.Append(",\"TaskSalaryRate\":");
            sb.Append(FmtDec(s.GetValue("SalaryRate")));
            sb.Append(",\"TaskQuotedCost\":");
            sb.Append(FmtDec(s.GetValue("QuotedCost")));
            sb.Append(",\"TaskQty\":");
            sb.Append(FmtDec(s.GetValue("Qty")));
            sb.Append(",\"TaskQtyBuilt\":");
            sb.Append(FmtDec(s.GetValue("QtyBuilt")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            sb.Append(",\"ProjectID\":");
            sb.Append(Js(s.GetValue("ProjectID")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"ClientID\":");
            sb.Append(Js(s.GetValue("ClientID")));
            sb.Append(",\"ClientName\":");
            sb.Append(Js(s.GetValue("ClientName")));
            sb.Append(",\"SubsystemID\":");
            sb.Append(Js(s.GetValue("SubsystemID")));
            sb.Append(",\"SubsystemName\":");
            sb.Append(Js(s.GetValue("SubsystemName")));
            sb.Append(",\"CategoryID\":");
            sb.Append(Js(s.GetValue("CategoryID")));
            sb.Append(",\"CategoryName\":");
            sb.Append(Js(s.GetValue("CategoryName")));
            sb.Append(",\"TaskProjectTypeName\":");
            sb.Append(Js(s.GetValue("TaskProjectTypeName")));
            sb.Append(",\"TaskAssemblyLineName\":");
            sb.Append(Js(s.GetValue("TaskAssemblyLineName")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the subproject payload, keyed by SubsystemID. Its links to the project and to the
        /// parent come from the ProjectUID and ParentUID columns.
        /// </summary>
        public static string FromSubproject(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"SubsystemID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"Name\":");
            sb.Append(Js(s.GetValue("Name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"StartDate\":");
            sb.Append(FmtDate(s.GetValue("StartDate")));
            sb.Append(",\"FinishDate\":");
            sb.Append(FmtDate(s.GetValue("FinishDate")));
            sb.Append(",\"SubprojectLaunchDate\":");
            sb.Append(FmtDate(s.GetValue("LaunchDate")));
            sb.Append(",\"ExtendedName\":");
            sb.Append(Js(s.GetValue("ExtendedName")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Status\":");
            sb.Append(Js(s.GetValue("Status")));
            sb.Append(",\"Priority\":");
            sb.Append(Js(s.GetValue("Priority")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"Level\":");
            // Level and Order are integers, so unparsable or fractional text becomes 0.
            sb.Append(FmtInt(s.GetValue("Level")));
            sb.Append(",\"Order\":");
            sb.Append(FmtInt(s.GetValue("Order")));
            sb.Append(",\"SubprojectProjectCode\":");
            sb.Append(Js(s.GetValue("ProjectCode")));
            sb.Append(",\"SubprojectQuotedDuration\":");
            sb.Append(FmtInt(s.GetValue("QuotedDuration")));
            sb.Append(",\"SubprojectQuotedCost\":");
            sb.Append(FmtDec(s.GetValue("QuotedCost")));
            sb.Append(",\"SubprojectClientRate\":");
            sb.Append(FmtDec(s.GetValue("BillingRate")));
            sb.Append(",\"SubprojectSalaryRate\":");
            sb.Append(FmtDec(s.GetValue("SalaryRate")));
            sb.Append(",\"SubprojectQty\":");
            sb.Append(FmtDec(s.GetValue("Qty")));
            sb.Append(",\"SubprojectQtyBuilt\":");
            sb.Append(FmtDec(s.GetValue("QtyBuilt")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            sb.Append(",\"ProjectID\":");
            // ProjectID is read from ProjectUID here, whereas FromTimeLog and FromProjectTask read
            // a column named ProjectID.
            sb.Append(Js(s.GetValue("ProjectUID")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"ParentID\":");
            sb.Append(Js(s.GetValue("ParentUID")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the user payload from the user's own columns plus the role and parent names.
        /// </summary>
        public static string FromUser(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"UserID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"UserName\":");
            // The login name comes from the User column, and FullName comes from Fullname with a
            // lower-case n. The GetValue arguments must keep these exact spellings.
            sb.Append(Js(s.GetValue("User")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"HireDate\":");
            sb.Append(FmtDate(s.GetValue("HireDate")));
            sb.Append(",\"FullName\":");
            sb.Append(Js(s.GetValue("Fullname")));
            sb.Append(",\"Email\":");
            sb.Append(Js(s.GetValue("Email")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"Admin\":");
            sb.Append(FmtBool(s.GetValue("Admin")));
            sb.Append(",\"Contractor\":");
            sb.Append(FmtBool(s.GetValue("Contractor")));
            sb.Append(",\"Exempt\":");
            sb.Append(FmtBool(s.GetValue("Exempt")));
            sb.Append(",\"Workgroup\":");
            sb.Append(Js(s.GetValue("Workgroup")));
            sb.Append(",\"Department\":");
            sb.Append(Js(s.GetValue("Department")));
            sb.Append(",\"EmployeeNum\":");
            sb.Append(Js(s.GetValue("EmployeeNum")));
            sb.Append(",\"ResourceType\":");
            sb.Append(Js(s.GetValue("ResourceType")));
            sb.Append(",\"UserClientRate\":");
            sb.Append(FmtDec(s.GetValue("BillingRate")));
            sb.Append(",\"UserSalaryRate\":");
            // HourlyRate becomes UserSalaryRate, just as it becomes CategorySalaryRate in
            // FromCategory, while BillingRate becomes UserClientRate.
            sb.Append(FmtDec(s.GetValue("HourlyRate")));
            sb.Append(",\"UserMileageRate\":");
            sb.Append(FmtDec(s.GetValue("MileageRate")));
            sb.Append(",\"Skills\":");
            sb.Append(Js(s.GetValue("Skills")));
            sb.Append(",\"UserRole\":");
            sb.Append(Js(s.GetValue("UserRole")));
            sb.Append(",\"ManagerID\":");
            sb.Append(Js(s.GetValue("ManagerID")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            sb.Append(",\"UserRoleName\":");
            sb.Append(Js(s.GetValue("UserRoleName")));
            sb.Append(",\"ParentName\":");
            sb.Append(Js(s.GetValue("ParentName")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the client payload. Many column names here contain spaces and the JSON keys drop
        /// them: "Company name" becomes CompanyName and "This company" becomes ThisCompany.
        /// </summary>
        public static string FromClient(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"ClientID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"CompanyName\":");
            sb.Append(Js(s.GetValue("Company name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"ThisCompany\":");
            sb.Append(FmtBool(s.GetValue("This company")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Status\":");
            sb.Append(Js(s.GetValue("Status")));
            sb.Append(",\"Priority\":");
            sb.Append(Js(s.GetValue("Priority")));
            sb.Append(",\"ClientTerms\":");
            sb.Append(Js(s.GetValue("Terms")));
            sb.Append(",\"Web\":");
            sb.Append(Js(s.GetValue("Web")));
            sb.Append(",\"ClientInvoiceNote\":");
            sb.Append(Js(s.GetValue("Invoice Note")));
            sb.Append(",\"ClientTaxRate\":");
            // The tax rate goes through FmtDec unchanged, so 7.25 in the column is sent as 7.2500,
            // with no scaling between fraction and percentage.
            sb.Append(FmtDec(s.GetValue("Tax rate")));
            sb.Append(",\"TaxID\":");
            sb.Append(Js(s.GetValue("Tax ID")));
            sb.Append(",\"MainContact\":");
            sb.Append(Js(s.GetValue("Main contact")));
            sb.Append(",\"MainContactPhone\":");
            sb.Append(Js(s.GetValue("Main contact phone")));
            sb.Append(",\"MainContactMobile\":");
            sb.Append(Js(s.GetValue("Main contact mobile")));
            sb.Append(",\"MainContactFax\":");
            sb.Append(Js(s.GetValue("Main contact fax")));
            sb.Append(",\"MainContactEmail\":");
            sb.Append(Js(s.GetValue("Main contact email")));
            // The main and billing blocks each write the same six address keys, from line one to
            // country. The billing block is written in full even when all of its values are empty.
            sb.Append(",\"MainAddress1\":");
            sb.Append(Js(s.GetValue("Main Address1")));
            sb.Append(",\"MainAddress2\":");
            sb.Append(Js(s.GetValue("Main Address2")));
            sb.Append(",\"MainCity\":");
            sb.Append(Js(s.GetValue("Main City")));
            sb.Append(",\"MainState\":");
            sb.Append(Js(s.GetValue("Main State")));
            sb.Append(",\"MainZip\":");
            sb.Append(Js(s.GetValue("Main Zip")));
            sb.Append(",\"MainCountry\":");
            sb.Append(Js(s.GetValue("Main Country")));
            sb.Append(",\"BillingContact\":");
            sb.Append(Js(s.GetValue("Billing contact")));
            sb.Append(",\"BillingContactPhone\":");
            sb.Append(Js(s.GetValue("Billing contact phone")));
            sb.Append(",\"BillingContactMobile\":");
            sb.Append(Js(s.GetValue("Billing contact mobile")));
            sb.Append(",\"BillingContactFax\":");
            sb.Append(Js(s.GetValue("Billing contact fax")));
            sb.Append(",\"BillingContactEmail\":");
            sb.Append(Js(s.GetValue("Billing contact email")));
            sb.Append(",\"BillingAddress1\":");
            sb.Append(Js(s.GetValue("Billing Address1")));
            sb.Append(",\"BillingAddress2\":");
            sb.Append(Js(s.GetValue("Billing Address2")));
            sb.Append(",\"BillingCity\":");
            sb.Append(Js(s.GetValue("Billing City")));
            sb.Append(",\"BillingState\":");
            sb.Append(Js(s.GetValue("Billing State")));
            sb.Append(",\"BillingZip\":");
            sb.Append(Js(s.GetValue("Billing Zip")));
            sb.Append(",\"BillingCountry\":");
            sb.Append(Js(s.GetValue("Billing Country")));
            sb.Append(",\"CurrencyID\":");
            sb.Append(Js(s.GetValue("CurrencyID")));
            sb.Append(",\"ClientFolder\":");
            sb.Append(Js(s.GetValue("Folder")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the expense payload: flags, amounts and mileage figures first, then the names of
        /// related records, then their IDs.
        /// </summary>
        public static string FromExpense(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"ExpenseID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"ExpenseDate\":");
            // ExpenseDate comes from the StartDate column and keeps only the day.
            sb.Append(FmtDate(s.GetValue("StartDate")));
            sb.Append(",\"Billable\":");
            sb.Append(FmtBool(s.GetValue("Billable")));
            sb.Append(",\"Billed\":");
            sb.Append(FmtBool(s.GetValue("Billed")));
            sb.Append(",\"Reimbursable\":");
            sb.Append(FmtBool(s.GetValue("Reimbursable")));
            sb.Append(",\"Reimbursed\":");
            sb.Append(FmtBool(s.GetValue("Reimbursed")));
            sb.Append(",\"CompanyPaid\":");
            sb.Append(FmtBool(s.GetValue("CompanyPaid")));
            sb.Append(",\"Approved\":");
            sb.Append(FmtBool(s.GetValue("Approved")));
            sb.Append(",\"ExpenseAmount\":");
            // Amount, price, quantity, tax and mileage figures all use FmtDec and are sent as
            // stored. None of them is recalculated from the others.
            sb.Append(FmtDec(s.GetValue("Amount")));
            sb.Append(",\"Price\":");
            sb.Append(FmtDec(s.GetValue("Price")));
            sb.Append(",\"ExpenseQty\":");
            sb.Append(FmtDec(s.GetValue("Qty")));
            sb.Append(",\"Tax\":");
            sb.Append(FmtDec(s.GetValue("Tax")));
            sb.Append(",\"ExpenseMileageRate\":");
            sb.Append(FmtDec(s.GetValue("MileageRate")));
            sb.Append(",\"Distance\":");
            sb.Append(FmtDec(s.GetValue("Distance")));
            sb.Append(",\"OdometerBegin\":");
            sb.Append(FmtDec(s.GetValue("OdometerBegin")));
            sb.Append(",\"OdometerEnd\":");
            sb.Append(FmtDec(s.GetValue("OdometerEnd")));
            sb.Append(",\"PO\":");
            sb.Append(Js(s.GetValue("PO")));
            sb.Append(",\"Payee\":");
            sb.Append(Js(s.GetValue("Payee")));
            sb.Append(",\"CheckNum\":");
            sb.Append(Js(s.GetValue("CheckNum")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Location\":");
            sb.Append(Js(s.GetValue("Location")));
            sb.Append(",\"UserText1\":");
            sb.Append(Js(s.GetValue("UserText1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("UserText2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("UserText3")));
            sb.Append(",\"UserName\":");
            sb.Append(Js(s.GetValue("UserName")));
            sb.Append(",\"ExpenseUserFullName\":");
            sb.Append(Js(s.GetValue("ExpenseUserFullName")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"ClientName\":");
            sb.Append(Js(s.GetValue("ClientName")));
            sb.Append(",\"SubsystemName\":");
            sb.Append(Js(s.GetValue("SubsystemName")));
            sb.Append(",\"CategoryName\":");
            sb.Append(Js(s.GetValue("CategoryName")));
            sb.Append(",\"ExpenseProjectTypeName\":");
            sb.Append(Js(s.GetValue("ExpenseProjectTypeName")));
            sb.Append(",\"InventoryName\":");
            sb.Append(Js(s.GetValue("InventoryName")));
            sb.Append(",\"InventoryCode\":");
            sb.Append(Js(s.GetValue("InventoryCode")));
            sb.Append(",\"ProjectID\":");
            // Project, client and user IDs are read from columns ending in UID, while the
            // subsystem and category IDs come from columns ending in ID.
            sb.Append(Js(s.GetValue("ProjectUID")));
            sb.Append(",\"ClientID\":");
            sb.Append(Js(s.GetValue("ClientUID")));
            sb.Append(",\"UserID\":");
            sb.Append(Js(s.GetValue("UserUID")));
            sb.Append(",\"SubsystemID\":");
            sb.Append(Js(s.GetValue("SubsystemID")));
            sb.Append(",\"CategoryID\":");
            sb.Append(Js(s.GetValue("CategoryID")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the inventory payload. Quantities and costs are decimals, lead time is an
        /// integer, and weight and size are sent as text.
        /// </summary>
        public static string FromInventory(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"InventoryID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"Name\":");
            sb.Append(Js(s.GetValue("Name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"Status\":");
            sb.Append(Js(s.GetValue("Status")));
            sb.Append(",\"QtyInStock\":");
            sb.Append(FmtDec(s.GetValue("QtyInStock")));
            sb.Append(",\"QtyWhenToReorder\":");
            sb.Append(FmtDec(s.GetValue("QtyWhenToReorder")));
            sb.Append(",\"QtyToReorder\":");
            sb.Append(FmtDec(s.GetValue("QtyToReorder")));
            sb.Append(",\"CostUnit\":");
            sb.Append(FmtDec(s.GetValue("CostUnit")));
            sb.Append(",\"CostClient\":");
            sb.Append(FmtDec(s.GetValue("CostClient")));
            sb.Append(",\"Labor\":");
            sb.Append(FmtDec(s.GetValue("Labor")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Description")));
            sb.Append(",\"Code\":");
            sb.Append(Js(s.GetValue("Code")));
            sb.Append(",\"UnitsType\":");
            sb.Append(Js(s.GetValue("UnitsType")));
            sb.Append(",\"BuyOrBuild\":");
            sb.Append(Js(s.GetValue("BuyOrBuild")));
            sb.Append(",\"LeadTimeDays\":");
            // LeadTimeDays goes through FmtInt, so fractional text such as 2.5 becomes 0.
            sb.Append(FmtInt(s.GetValue("LeadTimeDays")));
            sb.Append(",\"Weight\":");
            // Weight and Size pass through Js as strings and are not parsed, so values carrying
            // units, like those in SampleInventory, reach the receiver intact.
            sb.Append(Js(s.GetValue("Weight")));
            sb.Append(",\"Size\":");
            sb.Append(Js(s.GetValue("Size")));
            sb.Append(",\"Condition\":");
            sb.Append(Js(s.GetValue("Condition")));
            sb.Append(",\"SKU\":");
            sb.Append(Js(s.GetValue("SKU")));
            sb.Append(",\"VendorSKU\":");
            sb.Append(Js(s.GetValue("VendorSKU")));
            sb.Append(",\"MfgSKU\":");
            sb.Append(Js(s.GetValue("MfgSKU")));
            sb.Append(",\"ModelNum\":");
            sb.Append(Js(s.GetValue("ModelNum")));
            sb.Append(",\"SerialNum\":");
            sb.Append(Js(s.GetValue("SerialNum")));
            sb.Append(",\"Vendor\":");
            sb.Append(Js(s.GetValue("Vendor")));
            sb.Append(",\"Manufacturer\":");
            sb.Append(Js(s.GetValue("Manufacturer")));
            sb.Append(",\"Location\":");
            sb.Append(Js(s.GetValue("Location")));
            sb.Append(",\"Weblink\":");
            sb.Append(Js(s.GetValue("Weblink")));
            sb.Append(",\"Notes\":");
            sb.Append(Js(s.GetValue("Notes")));
            sb.Append(",\"UserText1\":");
            // Here the UserText keys are filled from the Text1 to Text3 columns, while the other
            // payloads read columns named UserText1 to UserText3.
            sb.Append(Js(s.GetValue("Text1")));
            sb.Append(",\"UserText2\":");
            sb.Append(Js(s.GetValue("Text2")));
            sb.Append(",\"UserText3\":");
            sb.Append(Js(s.GetValue("Text3")));
            sb.Append(",\"InventoryFolder\":");
            sb.Append(Js(s.GetValue("Folder")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the category payload. The Rate and HourlyRate columns become the client and
        /// salary rate keys, and Desc becomes Description.
        /// </summary>
        public static string FromCategory(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"CategoryID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"Name\":");
            sb.Append(Js(s.GetValue("Name")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"Active\":");
            sb.Append(FmtBool(s.GetValue("Active")));
            sb.Append(",\"CategoryClientRate\":");
            sb.Append(FmtDec(s.GetValue("Rate")));
            sb.Append(",\"CategorySalaryRate\":");
            sb.Append(FmtDec(s.GetValue("HourlyRate")));
            sb.Append(",\"Description\":");
            sb.Append(Js(s.GetValue("Desc")));
            sb.Append(",\"ProjectID\":");
            sb.Append(Js(s.GetValue("ProjectID")));
            sb.Append(",\"SubsystemID\":");
            sb.Append(Js(s.GetValue("SubsystemID")));
            sb.Append(",\"UserID\":");
            sb.Append(Js(s.GetValue("UserID")));
            sb.Append(",\"CategoryFolder\":");
            sb.Append(Js(s.GetValue("Folder")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the invoice payload: dates as days, PaidInFull as a flag, money fields as
        /// four-decimal numbers, then the names and IDs of related records.
        /// </summary>
        public static string FromInvoice(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"InvoiceID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"InvoiceNum\":");
            sb.Append(Js(s.GetValue("InvoiceNum")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"DateSent\":");
            // Every invoice date is day-only through FmtDate. A blank DatePaid is sent as null, as
            // SampleInvoice shows.
            sb.Append(FmtDate(s.GetValue("DateSent")));
            sb.Append(",\"InvoiceDueDate\":");
            sb.Append(FmtDate(s.GetValue("DueDate")));
            sb.Append(",\"DatePaid\":");
            sb.Append(FmtDate(s.GetValue("DatePaid")));
            sb.Append(",\"StartRange\":");
            sb.Append(FmtDate(s.GetValue("StartRange")));
            sb.Append(",\"EndRange\":");
            sb.Append(FmtDate(s.GetValue("EndRange")));
            sb.Append(",\"MilestoneDate\":");
            sb.Append(FmtDate(s.GetValue("MilestoneDate")));
            sb.Append(",\"PaidInFull\":");
            sb.Append(FmtBool(s.GetValue("PaidInFull")));
            sb.Append(",\"SubTotal\":");
            sb.Append(FmtDec(s.GetValue("SubTotal")));
            sb.Append(",\"InvoiceTaxRate\":");
            sb.Append(FmtDec(s.GetValue("TaxRate")));
            sb.Append(",\"TaxAmount\":");
            sb.Append(FmtDec(s.GetValue("TaxAmount")));
            sb.Append(",\"InvoiceAmount\":");
            sb.Append(FmtDec(s.GetValue("Amount")));
            sb.Append(",\"AmountPaid\":");
            sb.Append(FmtDec(s.GetValue("AmountPaid")));
            sb.Append(",\"BalanceDue\":");
            // BalanceDue is read from its own column and is not derived here from the amount and
            // the amount paid.
            sb.Append(FmtDec(s.GetValue("BalanceDue")));
            sb.Append(",\"InvoiceTerms\":");
            sb.Append(Js(s.GetValue("Terms")));
            sb.Append(",\"PO\":");
            sb.Append(Js(s.GetValue("PO")));
            sb.Append(",\"InvoiceInvoiceNote\":");
            sb.Append(Js(s.GetValue("InvoiceNote")));
            sb.Append(",\"Notes\":");
            sb.Append(Js(s.GetValue("Notes")));
            sb.Append(",\"Representative\":");
            sb.Append(Js(s.GetValue("Representative")));
            sb.Append(",\"ClientName\":");
            sb.Append(Js(s.GetValue("ClientName")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"SubprojectName\":");
            sb.Append(Js(s.GetValue("SubprojectName")));
            sb.Append(",\"TaskName\":");
            sb.Append(Js(s.GetValue("TaskName")));
            sb.Append(",\"UserName\":");
            sb.Append(Js(s.GetValue("UserName")));
            sb.Append(",\"MilestoneName\":");
            sb.Append(Js(s.GetValue("MilestoneName")));
            sb.Append(",\"ClientID\":");
            // Related IDs come from columns ending in UID. SubsystemUID is published as
            // SubprojectID, and TaskUID as TaskID.
            sb.Append(Js(s.GetValue("ClientUID")));
            sb.Append(",\"ProjectID\":");
            sb.Append(Js(s.GetValue("ProjectUID")));
            sb.Append(",\"SubprojectID\":");
            sb.Append(Js(s.GetValue("SubsystemUID")));
            sb.Append(",\"TaskID\":");
            sb.Append(Js(s.GetValue("TaskUID")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the billing-rate payload with its start and end days, both rates, and the names
        /// and IDs of the related user, project, category and role.
        /// </summary>
        public static string FromBillingRate(BaseDataSet s, string sEventType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"event\":");
            sb.Append(Js(sEventType));
            sb.Append(",\"BillingRateID\":");
            sb.Append(Js(s.GetValue("GUID")));
            sb.Append(",\"RateType\":");
            // RateType goes through Js, so it is sent as a JSON string even when the column holds
            // digits, as the "1" in SampleBillingRate shows.
            sb.Append(Js(s.GetValue("RateType")));
            sb.Append(",\"Created\":");
            sb.Append(FmtDto(s.GetValue("Created")));
            sb.Append(",\"Modified\":");
            sb.Append(FmtDto(s.GetValue("Modified")));
            sb.Append(",\"StartDate\":");
            sb.Append(FmtDate(s.GetValue("StartDate")));
            sb.Append(",\"EndDate\":");
            sb.Append(FmtDate(s.GetValue("EndDate")));
            sb.Append(",\"BillingRateClientRate\":");
            sb.Append(FmtDec(s.GetValue("ClientRate")));
            sb.Append(",\"BillingRateSalaryRate\":");
            sb.Append(FmtDec(s.GetValue("SalaryRate")));
            sb.Append(",\"UserName\":");
            sb.Append(Js(s.GetValue("UserName")));
            sb.Append(",\"ProjectName\":");
            sb.Append(Js(s.GetValue("ProjectName")));
            sb.Append(",\"CategoryName\":");
            sb.Append(Js(s.GetValue("CategoryName")));
            sb.Append(",\"BillingRateRoleName\":");
            sb.Append(Js(s.GetValue("BillingRateRoleName")));
            sb.Append(",\"UserID\":");
            sb.Append(Js(s.GetValue("UserID")));
            sb.Append(",\"ProjectID\":");
            sb.Append(Js(s.GetValue("ProjectID")));
            sb.Append(",\"CategoryID\":");
            sb.Append(Js(s.GetValue("CategoryID")));
            sb.Append(",\"RoleID\":");
            sb.Append(Js(s.GetValue("RoleID")));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a fixed time-log payload with the same keys in the same order as FromTimeLog. No
        /// data set is read, and only the event value comes from the caller, escaped by Js.
        /// </summary>
        public static string SampleTimeLog(string sEventType)
        {
            // The literal's values take the formatters' shapes: four decimals for amounts and
            // hours, bare true and false for flags, and offsets on timestamps. A receiver
            // therefore sees the same JSON types it gets from FromTimeLog.
            return "{\"event\":" + Js(sEventType) + ",\"TimeLogID\":\"a1000001-0000-0000-0000-000000000000\",\"StartTime\":\"2026-01-15T09:00:00-05:00\",\"EndTime\":\"2026-01-15T10:00:00-05:00\",\"Created\":\"2026-01-15T09:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"Date\":\"2026-01-15\",\"TimeLogDurationHours\":1.0000,\"Billable\":true,\"Billed\":false,\"Approved\":true,\"TimeLogCostClient\":125.0000,\"TimeLogCostSalary\":75.0000,\"TimeLogClientRate\":125.0000,\"TimeLogSalaryRate\":75.0000,\"TimeLogQty\":1.0000,\"UserName\":\"jsmith\",\"TimeLogUserFullName\":\"John Smith\",\"Notes\":\"Design review\",\"ProjectName\":\"Sample Project\",\"ClientName\":\"Acme Corp\",\"TaskName\":\"Phase 1\",\"SubsystemName\":\"\",\"CategoryName\":\"Engineering\",\"SubsystemID\":\"\",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"UserID\":\"c1000003-0000-0000-0000-000000000000\",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"ProjectTaskID\":\"e1000005-0000-0000-0000-000000000000\",\"CategoryID\":\"f1000006-0000-0000-0000-000000000000\",\"Location\":\"\",\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromProject key for key. Its joined name fields hold text or empty strings,
        /// never the null that Joined can produce.
        /// </summary>
        public static string SampleProject(string sEventType)
        {
            // The launch and delivery dates are null, which is the shape FmtDate gives blank
            // dates, and ProjectQuotedDuration is a bare integer, as FmtInt writes it.
            return "{\"event\":" + Js(sEventType) + ",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"ProjectName\":\"Sample Project\",\"Created\":\"2026-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"StartDate\":\"2026-01-01\",\"FinishDate\":\"2026-06-30\",\"ProjectLaunchDate\":null,\"DeliveryDate\":null,\"Description\":\"A sample project\",\"Status\":\"Open\",\"Priority\":\"Normal\",\"Active\":true,\"ProjectProjectCode\":\"PROJ-001\",\"BillingType\":\"1\",\"ProjectClientRate\":125.0000,\"ProjectSalaryRate\":75.0000,\"ProjectQty\":0.0000,\"ProjectQtyBuilt\":0.0000,\"ProjectQuotedCost\":10000.0000,\"ProjectQuotedDuration\":80,\"PO\":\"\",\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"ProjectFolder\":\"\",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"ClientName\":\"Acme Corp\",\"ProjectProjectTypeName\":\"\",\"ManagerUserName\":\"jsmith\",\"ManagerFullName\":\"John Smith\",\"ProjectAssemblyLineName\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromProjectTask key for key with constant values and reads no data.
        /// </summary>
        public static string SampleProjectTask(string sEventType)
        {
            // The hour fields in this literal agree with each other: 20 actual plus 60 remaining
            // equals the 80 of TaskDurationHours. PercentComplete appears as the bare integer 25.
            return "{\"event\":" + Js(sEventType) + ",\"TaskID\":\"e1000005-0000-0000-0000-000000000000\",\"TaskName\":\"Phase 1\",\"Created\":\"2026-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"StartDate\":\"2026-01-01\",\"FinishDate\":\"2026-03-31\",\"TaskDueDate\":null,\"CompletedDate\":null,\"Description\":\"First phase\",\"Status\":\"Open\",\"Priority\":\"Normal\",\"PercentComplete\":25,\"Completed\":false,\"Billable\":true,\"TaskDurationHours\":80.0000,\"ActualHours\":20.0000,\"RemainingHours\":60.0000,\"TaskCostClient\":2500.0000,\"TaskCostSalary\":1500.0000,\"TaskCostClientActual\":625.0000,\"TaskCostClientRemain\":1875.0000,\"TaskCostSalaryActual\":375.0000,\"TaskCostSalaryRemain\":1125.0000,\"TaskClientRate\":125.0000,\"TaskSalaryRate\":75.0000,\"TaskQuotedCost\":2500.0000,\"TaskQty\":0.0000,\"TaskQtyBuilt\":0.0000,\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"ProjectName\":\"Sample Project\",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"ClientName\":\"Acme Corp\",\"SubsystemID\":\"\",\"SubsystemName\":\"\",\"CategoryID\":\"f1000006-0000-0000-0000-000000000000\",\"CategoryName\":\"Engineering\",\"TaskProjectTypeName\":\"\",\"TaskAssemblyLineName\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromSubproject key for key. ParentID is an empty string here, not null.
        /// </summary>
        public static string SampleSubproject(string sEventType)
        {
            // Level and Order are bare integers, the form FmtInt writes.
            return "{\"event\":" + Js(sEventType) + ",\"SubsystemID\":\"g1000007-0000-0000-0000-000000000000\",\"Name\":\"Sprint 1\",\"Created\":\"2026-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"StartDate\":\"2026-01-01\",\"FinishDate\":\"2026-01-31\",\"SubprojectLaunchDate\":null,\"ExtendedName\":\"Sample Project > Sprint 1\",\"Description\":\"\",\"Status\":\"Open\",\"Priority\":\"Normal\",\"Active\":true,\"Level\":1,\"Order\":1,\"SubprojectProjectCode\":\"\",\"SubprojectQuotedDuration\":0,\"SubprojectQuotedCost\":0.0000,\"SubprojectClientRate\":0.0000,\"SubprojectSalaryRate\":0.0000,\"SubprojectQty\":0.0000,\"SubprojectQtyBuilt\":0.0000,\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"ProjectName\":\"Sample Project\",\"ParentID\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromUser key for key with constant values.
        /// </summary>
        public static string SampleUser(string sEventType)
        {
            // The mileage rate 0.6700 shows FmtDec padding a fractional value out to four
            // decimals.
            return "{\"event\":" + Js(sEventType) + ",\"UserID\":\"c1000003-0000-0000-0000-000000000000\",\"UserName\":\"jsmith\",\"Created\":\"2025-06-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"HireDate\":\"2025-06-01\",\"FullName\":\"John Smith\",\"Email\":\"jsmith@example.com\",\"Active\":true,\"Admin\":false,\"Contractor\":false,\"Exempt\":true,\"Workgroup\":\"Engineering\",\"Department\":\"R\\u0026D\",\"EmployeeNum\":\"EMP-042\",\"ResourceType\":\"1\",\"UserClientRate\":125.0000,\"UserSalaryRate\":75.0000,\"UserMileageRate\":0.6700,\"Skills\":\"C#, SQL\",\"UserRole\":\"1\",\"ManagerID\":\"\",\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"UserRoleName\":\"Developer\",\"ParentName\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromClient key for key, and every billing contact and address field is an empty
        /// string.
        /// </summary>
        public static string SampleClient(string sEventType)
        {
            return "{\"event\":" + Js(sEventType) + ",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"CompanyName\":\"Acme Corp\",\"Created\":\"2025-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"Active\":true,\"ThisCompany\":false,\"Description\":\"Sample client\",\"Status\":\"Active\",\"Priority\":\"Normal\",\"ClientTerms\":\"30\",\"Web\":\"https://acme.example.com\",\"ClientInvoiceNote\":\"\",\"ClientTaxRate\":0.0000,\"TaxID\":\"\",\"MainContact\":\"Jane Doe\",\"MainContactPhone\":\"555-1234\",\"MainContactMobile\":\"\",\"MainContactFax\":\"\",\"MainContactEmail\":\"jane@acme.example.com\",\"MainAddress1\":\"123 Main St\",\"MainAddress2\":\"\",\"MainCity\":\"Springfield\",\"MainState\":\"IL\",\"MainZip\":\"62701\",\"MainCountry\":\"US\",\"BillingContact\":\"\",\"BillingContactPhone\":\"\",\"BillingContactMobile\":\"\",\"BillingContactFax\":\"\",\"BillingContactEmail\":\"\",\"BillingAddress1\":\"\",\"BillingAddress2\":\"\",\"BillingCity\":\"\",\"BillingState\":\"\",\"BillingZip\":\"\",\"BillingCountry\":\"\",\"CurrencyID\":\"USD\",\"ClientFolder\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromExpense key for key with constant values.
        /// </summary>
        public static string SampleExpense(string sEventType)
        {
            // Amount and price both read 48.5000, which shows FmtDec padding a one-decimal value.
            return "{\"event\":" + Js(sEventType) + ",\"ExpenseID\":\"h1000008-0000-0000-0000-000000000000\",\"Created\":\"2026-01-15T09:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"ExpenseDate\":\"2026-01-15\",\"Billable\":true,\"Billed\":false,\"Reimbursable\":false,\"Reimbursed\":false,\"CompanyPaid\":false,\"Approved\":true,\"ExpenseAmount\":48.5000,\"Price\":48.5000,\"ExpenseQty\":1.0000,\"Tax\":0.0000,\"ExpenseMileageRate\":0.0000,\"Distance\":0.0000,\"OdometerBegin\":0.0000,\"OdometerEnd\":0.0000,\"PO\":\"\",\"Payee\":\"Office Depot\",\"CheckNum\":\"\",\"Description\":\"Office supplies\",\"Location\":\"\",\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"UserName\":\"jsmith\",\"ExpenseUserFullName\":\"John Smith\",\"ProjectName\":\"Sample Project\",\"ClientName\":\"Acme Corp\",\"SubsystemName\":\"\",\"CategoryName\":\"\",\"ExpenseProjectTypeName\":\"\",\"InventoryName\":\"\",\"InventoryCode\":\"\",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"UserID\":\"c1000003-0000-0000-0000-000000000000\",\"SubsystemID\":\"\",\"CategoryID\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromInventory key for key with constant values.
        /// </summary>
        public static string SampleInventory(string sEventType)
        {
            // LeadTimeDays is the bare integer 7, while Weight and Size are strings that include
            // units.
            return "{\"event\":" + Js(sEventType) + ",\"InventoryID\":\"i1000009-0000-0000-0000-000000000000\",\"Name\":\"Widget A\",\"Created\":\"2026-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"Active\":true,\"Status\":\"In Stock\",\"QtyInStock\":50.0000,\"QtyWhenToReorder\":10.0000,\"QtyToReorder\":25.0000,\"CostUnit\":9.9900,\"CostClient\":14.9900,\"Labor\":0.0000,\"Description\":\"Standard widget\",\"Code\":\"WGT-A\",\"UnitsType\":\"1\",\"BuyOrBuild\":\"1\",\"LeadTimeDays\":7,\"Weight\":\"0.5 lbs\",\"Size\":\"2x2x1 in\",\"Condition\":\"New\",\"SKU\":\"WGT-A-001\",\"VendorSKU\":\"V-WA-001\",\"MfgSKU\":\"\",\"ModelNum\":\"\",\"SerialNum\":\"\",\"Vendor\":\"Parts Inc\",\"Manufacturer\":\"\",\"Location\":\"Shelf B3\",\"Weblink\":\"\",\"Notes\":\"\",\"UserText1\":\"\",\"UserText2\":\"\",\"UserText3\":\"\",\"InventoryFolder\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromCategory key for key. The project, subsystem and user IDs are empty strings.
        /// </summary>
        public static string SampleCategory(string sEventType)
        {
            return "{\"event\":" + Js(sEventType) + ",\"CategoryID\":\"f1000006-0000-0000-0000-000000000000\",\"Name\":\"Engineering\",\"Created\":\"2025-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-15T09:00:00-05:00\",\"Active\":true,\"CategoryClientRate\":125.0000,\"CategorySalaryRate\":75.0000,\"Description\":\"Engineering work\",\"ProjectID\":\"\",\"SubsystemID\":\"\",\"UserID\":\"\",\"CategoryFolder\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromInvoice key for key with constant values.
        /// </summary>
        public static string SampleInvoice(string sEventType)
        {
            // DatePaid and MilestoneDate are null, and the amounts agree: 2500.0000 invoiced,
            // 0.0000 paid and 2500.0000 due.
            return "{\"event\":" + Js(sEventType) + ",\"InvoiceID\":\"j1000010-0000-0000-0000-000000000000\",\"InvoiceNum\":\"INV-2026-001\",\"Created\":\"2026-01-31T09:00:00-05:00\",\"Modified\":\"2026-01-31T09:00:00-05:00\",\"DateSent\":\"2026-01-31\",\"InvoiceDueDate\":\"2026-03-01\",\"DatePaid\":null,\"StartRange\":\"2026-01-01\",\"EndRange\":\"2026-01-31\",\"MilestoneDate\":null,\"PaidInFull\":false,\"SubTotal\":2500.0000,\"InvoiceTaxRate\":0.0000,\"TaxAmount\":0.0000,\"InvoiceAmount\":2500.0000,\"AmountPaid\":0.0000,\"BalanceDue\":2500.0000,\"InvoiceTerms\":\"30\",\"PO\":\"\",\"InvoiceInvoiceNote\":\"\",\"Notes\":\"January services\",\"Representative\":\"jsmith\",\"ClientName\":\"Acme Corp\",\"ProjectName\":\"Sample Project\",\"SubprojectName\":\"\",\"TaskName\":\"\",\"UserName\":\"\",\"MilestoneName\":\"\",\"ClientID\":\"d1000004-0000-0000-0000-000000000000\",\"ProjectID\":\"b1000002-0000-0000-0000-000000000000\",\"SubprojectID\":\"\",\"TaskID\":\"\"}";
        }

        /// <summary>
        /// Mirrors FromBillingRate key for key. EndDate is null, the shape FmtDate gives a blank
        /// end date.
        /// </summary>
        public static string SampleBillingRate(string sEventType)
        {
            return "{\"event\":" + Js(sEventType) + ",\"BillingRateID\":\"k1000011-0000-0000-0000-000000000000\",\"RateType\":\"1\",\"Created\":\"2026-01-01T08:00:00-05:00\",\"Modified\":\"2026-01-01T08:00:00-05:00\",\"StartDate\":\"2026-01-01\",\"EndDate\":null,\"BillingRateClientRate\":125.0000,\"BillingRateSalaryRate\":75.0000,\"UserName\":\"jsmith\",\"ProjectName\":\"\",\"CategoryName\":\"Engineering\",\"BillingRateRoleName\":\"Developer\",\"UserID\":\"c1000003-0000-0000-0000-000000000000\",\"ProjectID\":\"\",\"CategoryID\":\"f1000006-0000-0000-0000-000000000000\",\"RoleID\":\"\"}";
        }

        /// <summary>
        /// Unlike every other Sample method, this returns only two keys, the caller's event and a
        /// fixed id, and no From method in this class produces the same shape.
        /// </summary>
        public static string SampleDeleted(string sEventType)
        {
            // The key is the lower-case id and not a kind-specific name such as TimeLogID, so
            // receivers must read it differently from the other payloads.
            return "{\"event\":" + Js(sEventType) + ",\"id\":\"a1000001-0000-0000-0000-000000000000\"}";
        }
    }
}
