/*
 * Turns one element of a translator's set_property operations array into a validated WriteOp.
 * ParseWriteOp checks the operation's shape, finds the property in the ProjectTasks write registry
 * and settles the mode. It then hands off to ParseWriteValue, which branches on the property name
 * to fill Value, ValueText and the other typed fields, and sends numeric adjusts to ParseAdjust.
 * LookupTarget, UserIdByName and NameResolves query the database through Exec to resolve ids and
 * names. Validation failures raised here are AiToolError messages that start with the element's
 * position and say how to correct the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using cysafen;

namespace cysafen {

public static partial class AiToolSet
{
    // ----- Shared write machinery -----

    // Parse one element of a set_property operations array from a translator proposal into a typed operation.
    private static WriteOp ParseWriteOp(AiToolContext ctx, int nIndex, Dictionary<string, object> O)
    {
        // Prefix for every error from this element, so the caller can tell which entry failed;
        // index 2 gives "operations[2]: ".
        string sAt = "operations[" + nIndex.ToString() + "]: ";
        if (O == null)
            throw new AiToolError(sAt + "must be an object like {\"op\":\"set_property\",\"scope\":{...},\"property\":\"...\",\"value\":...}.");

        string sOp = Str(O, "op").Trim().ToLowerInvariant();
        // Mode words given as the op get a message pointing to the right shape, instead of the
        // generic unknown-op error.
        if (sOp == "set" || sOp == "add" || sOp == "remove" || sOp == "adjust")
            throw new AiToolError(sAt + "'" + sOp + "' is a mode, not an op. Use op \"set_property\" with mode \"" + sOp + "\", for example {\"op\":\"set_property\",\"mode\":\"" + sOp + "\",\"scope\":{...},\"property\":\"...\",\"value\":...}.");
        // Only set_property passes here. The error also lists the ProviderOperationNames names for
        // the caller's guidance, and the echoed op text is clipped to MaxTermChars.
        if (sOp != "set_property")
            throw new AiToolError(sAt + "unknown op '" + ClipText(Str(O, "op"), MaxTermChars) + "'. Operations: set_property"
                + string.Concat(ProviderOperationNames(ctx).Select(n => ", " + n))
                + ". Call get_schema for ProjectTasks to see what can be changed.");
        // Adjust amounts belong in value. An args field is rejected outright rather than ignored,
        // so a misplaced amount can't silently drop.
        if (IsGiven(O, "args"))
            throw new AiToolError(sAt + "set_property takes no args. Put the amount in value, as a separate field of the operation: \"mode\":\"adjust\",\"value\":{\"add_days\":7} to move a date, or \"value\":{\"add\":n} to adjust a number. Remove args.");
        // Only the scope's type is checked here: it must be an object. Its keys are not validated
        // by this method.
        if (!IsGiven(O, "scope") || !(O["scope"] is Dictionary<string, object>))
            throw new AiToolError(sAt + "set_property needs scope: exactly one of project_id, subproject_id, ids or filters.");
        if (!IsGiven(O, "property"))
            throw new AiToolError(sAt + "set_property needs property. Call get_schema for ProjectTasks for the writable list.");

        object oValue;
        // A null value counts as missing, so a property can't be cleared by sending null.
        if (!O.TryGetValue("value", out oValue) || oValue == null)
            throw new AiToolError(sAt + "set_property needs value.");

        // Properties are looked up only in the ProjectTasks registry, so the property must be one
        // of its writable entries.
        AiWriteProperty Prop = AiWriteRegistry.Find("ProjectTasks", Str(O, "property"));
        if (Prop == null)
            throw new AiToolError(sAt + "unknown property '" + ClipText(Str(O, "property"), MaxTermChars) + "'. Writable: "
                + string.Join(", ", AiWriteRegistry.For("ProjectTasks").Select(p => p.Name))
                + ". Call get_schema for ProjectTasks for modes and value forms.");

        Dictionary<string, object> Scope = (Dictionary<string, object>)O["scope"];
        // A task Name with a project or subproject scope would rename every task in it. Scopes by
        // ids or filters still pass, and the property name is compared case-insensitively.
        if (string.Equals(Prop.Name, "Name", StringComparison.OrdinalIgnoreCase))
        {
            if (IsGiven(Scope, "project_id") || IsGiven(Scope, "subproject_id"))
                throw new AiToolError(sAt + "Name here is a task name: this would give every task in the project the same name. To rename the project or subproject itself use \"entity\":\"Projects\" (or \"Subprojects\"), scope {\"ids\":[its id from find_entities]}, property Name.");
        }

        // With no mode given, it is inferred. A value object holding add_days, add or mul becomes
        // adjust, but only if the property allows it; anything else becomes set. For example
        // {"add_days":7} on a date that allows adjust becomes adjust.
        string sMode = Str(O, "mode").Trim().ToLowerInvariant();
        if (sMode.Length == 0)
        {
            Dictionary<string, object> ValueObj = oValue as Dictionary<string, object>;
            bool bAdjust = ValueObj != null
                && (ValueObj.ContainsKey("add_days") || ValueObj.ContainsKey("add") || ValueObj.ContainsKey("mul"))
                && Prop.Modes.Contains("adjust");
            sMode = bAdjust ? "adjust" : "set";
        }
        // Explicit and inferred modes are both checked against the property's allowed modes. The
        // echoed mode is clipped to 20 characters.
        if (!Prop.Modes.Contains(sMode))
            throw new AiToolError(sAt + Prop.Name + " allows mode " + string.Join(" or ", Prop.Modes) + ", not '" + ClipText(sMode, 20) + "'.");

        // The operation is built before its value is parsed; ParseWriteValue fills the value
        // fields on this same object or throws.
        WriteOp Op = new WriteOp { Index = nIndex, Prop = Prop, Mode = sMode, Scope = Scope };
        ParseWriteValue(ctx, Op, oValue, sAt);
        return Op;
    }

    /// <summary>
    /// Returns the Name of the row of sEntity whose Id equals sId, or null if there is no row. An
    /// AiToolError from GetEntity also yields null, so callers report "not found" for an
    /// unavailable entity as well.
    /// </summary>
    private static string LookupTarget(AiToolContext ctx, string sEntity, string sId, out string sProjectId)
    {
        sProjectId = "";
        AiEntity Entity;
        try
        {
            Entity = GetEntity(ctx, sEntity);
        }
        catch (AiToolError)
        {
            return null;
        }

        List<object> Params = new List<object>();
        // The id goes through BuildWhere as a filter, which collects its parameters into Params
        // for Exec.
        string sWhere = BuildWhere(ctx, Entity, new List<object> {
            new Dictionary<string, object> { { "field", "Id" }, { "op", "=" }, { "value", sId } }
        }, Params);
        AiField ProjectField = Entity.Field("ProjectId");
        // The project column is selected only when the entity has a ProjectId field; otherwise
        // sProjectId stays "". TOP 1 means only the first matching row is read.
        DataTable Table = Exec(ctx, "SELECT TOP 1 " + Entity.Field("Name").Expression + " AS n"
            + (ProjectField != null ? ", " + ProjectField.Expression + " AS p" : "")
            + " FROM " + Entity.From + " " + sWhere, Params);
        if (Table.Rows.Count == 0)
            return null;
        if (ProjectField != null)
            sProjectId = Convert.ToString(Table.Rows[0]["p"]);
        return Convert.ToString(Table.Rows[0]["n"]);
    }

    /// <summary>
    /// Returns the Id of the one Users row whose Name equals sName, or null when the entity is
    /// unavailable or no row or several rows match.
    /// </summary>
    private static string UserIdByName(AiToolContext ctx, string sName)
    {
        AiEntity Entity;
        try
        {
            Entity = GetEntity(ctx, "Users");
        }
        catch (AiToolError)
        {
            return null;
        }

        List<object> Params = new List<object>();
        string sWhere = BuildWhere(ctx, Entity, new List<object> {
            new Dictionary<string, object> { { "field", "Name" }, { "op", "=" }, { "value", sName } }
        }, Params);
        // TOP 2 is enough to tell one match from an ambiguous one; a second row makes the count
        // check fail.
        DataTable Table = Exec(ctx, "SELECT TOP 2 " + Entity.Field("Id").Expression + " FROM " + Entity.From + " " + sWhere, Params);
        if (Table.Rows.Count != 1)
            return null;
        return Convert.ToString(Table.Rows[0][0]);
    }

    /// <summary>
    /// True only when sName matches exactly one user by login, GUID, full name or employee number,
    /// and that user's GUID equals sId ignoring case. A name shared with a second user gives false.
    /// </summary>
    private static bool NameResolves(AiToolContext ctx, string sId, string sName)
    {
        DataTable Table = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) FROM Users WHERE [User] = ? OR GUID = ? OR Fullname = ? OR EmployeeNum = ?",
            new List<object> { sName, sName, sName, sName });
        return Table.Rows.Count == 1 && string.Equals(Convert.ToString(Table.Rows[0][0]), sId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The value must be an object with exactly one key, add or mul; {"add":1,"mul":2} fails the
    /// count check.
    /// </summary>
    private static void ParseAdjust(WriteOp Op, object oValue, string sAt)
    {
        Dictionary<string, object> ValueObj = oValue as Dictionary<string, object>;
        if (ValueObj == null || ValueObj.Count != 1 || (!ValueObj.ContainsKey("add") && !ValueObj.ContainsKey("mul")))
            throw new AiToolError(sAt + Op.Prop.Name + " with adjust needs value {\"add\": n} (an amount to add, negative to subtract) or {\"mul\": n} (a factor).");

        string sKind = ValueObj.ContainsKey("add") ? "add" : "mul";
        object oAmount = ValueObj[sKind];
        decimal dAmount;
        // Booleans and any non-string enumerable (lists, objects) are rejected. Numbers and
        // numeric strings are parsed from invariant text, so "2.5" and 2.5 both give 2.5.
        if (oAmount is bool || (oAmount is IEnumerable && !(oAmount is string))
            || !decimal.TryParse(Convert.ToString(oAmount, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dAmount))
            throw new AiToolError(sAt + sKind + " must be a number.");

        // PercentComplete is shown in percent and PlannedHours in hours. For example add -2.5
        // gives "-2.5 h", and add 10 on PercentComplete gives "+10%".
        string sUnit = Op.Prop.Name == "PercentComplete" ? "%" : " h";
        if (sKind == "add")
        {
            if (dAmount == 0m || Math.Abs(dAmount) > 100000m)
                throw new AiToolError(sAt + "add must not be 0 and must be at most 100000 either way.");
            Op.AdjMode = "add";
            Op.AdjAdd = (double)dAmount;
            Op.ValueText = (dAmount > 0m ? "+" : "") + dAmount.ToString("0.##", CultureInfo.InvariantCulture) + sUnit;
            return;
        }

        // A factor of 1 is refused because it changes nothing. mul 1.5 is shown as "x1.5", with up
        // to four decimals kept in the text.
        if (dAmount <= 0m || dAmount > 1000m || dAmount == 1m)
            throw new AiToolError(sAt + "mul must be above 0, at most 1000, and not 1 (that changes nothing).");
        Op.AdjMode = "mul";
        Op.AdjMul = (double)dAmount;
        Op.ValueText = "x" + dAmount.ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Fills the operation's typed value from the raw JSON-derived value and sets a short ValueText
    /// for display. Any value that doesn't fit the property throws an AiToolError.
    /// </summary>
    private static void ParseWriteValue(AiToolContext ctx, WriteOp Op, object oValue, string sAt)
    {
        // Only these two properties use add/mul adjusts. The date properties handle their add_days
        // adjust in their own case below.
        if (Op.Mode == "adjust" && (Op.Prop.Name == "PercentComplete" || Op.Prop.Name == "PlannedHours"))
        {
            ParseAdjust(Op, oValue, sAt);
            return;
        }

        switch (Op.Prop.Name)
        {
            case "PlannedHours":
            {
                decimal dHours;
                // Parsing uses NumberStyles.Float with the invariant culture, so "1e2" is read as
                // 100 and a comma decimal separator is not accepted.
                if (oValue is bool || (oValue is IEnumerable && !(oValue is string))
                    || !decimal.TryParse(Convert.ToString(oValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dHours))
                    throw new AiToolError(sAt + "PlannedHours needs a number of hours above 0.");
                if (dHours <= 0m || dHours > 100000m)
                    throw new AiToolError(sAt + "PlannedHours must be above 0 and at most 100000 hours.");
                Op.Value = (double)dHours;
                Op.ValueText = dHours.ToString("0.##", CultureInfo.InvariantCulture) + " h";
                return;
            }

            case "Assignment":
                // ResolveAssignees fills Ids, IdNames and UnknownNames on the operation. The
                // display text lists the resolved names in the order of Ids.
                ResolveAssignees(ctx, oValue, Op.Mode, sAt, "task", Op.Ids, Op.IdNames, Op.UnknownNames);
                Op.ValueText = string.Join(", ", Op.Ids.Select(i => Op.IdNames[i]));
                return;

            case "PercentComplete":
            {
                decimal dPercent;
                if (oValue is bool || (oValue is IEnumerable && !(oValue is string))
                    || !decimal.TryParse(Convert.ToString(oValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dPercent))
                    throw new AiToolError(sAt + "PercentComplete needs a whole number from 1 to 100.");
                // Fractions are refused before the range check, so 12.5 reports "not 12.5" rather
                // than a range error.
                if (dPercent != Math.Floor(dPercent))
                    throw new AiToolError(sAt + "PercentComplete must be a whole number from 1 to 100, not " + dPercent.ToString(CultureInfo.InvariantCulture) + ".");
                // 0 gets an extra explanation in its message, since the duration is derived from
                // the percentage.
                if (dPercent < 1m || dPercent > 100m)
                    throw new AiToolError(sAt + "PercentComplete must be from 1 to 100" + (dPercent == 0m ? " (0 is not allowed: the duration is derived from the percentage)" : "") + ".");
                Op.Value = (int)dPercent;
                Op.ValueText = ((int)dPercent).ToString(CultureInfo.InvariantCulture) + "%";
                return;
            }

            case "Description":
            {
                if (!(oValue is string))
                    throw new AiToolError(sAt + "Description needs text.");
                // Control characters are stripped except line breaks and tabs. The stored text is
                // not trimmed; trimming is used only to test for blank text, and the 2000 limit
                // applies after stripping.
                string sText = new string(((string)oValue).Where(c => !char.IsControl(c) || c == '\n' || c == '\r' || c == '\t').ToArray());
                if (sText.Trim().Length == 0)
                    throw new AiToolError(sAt + "Description needs some text. To clear a description, use the grid.");
                if (sText.Length > 2000)
                    throw new AiToolError(sAt + "Description is " + sText.Length.ToString() + " characters; at most 2000. Shorten it.");
                Op.Value = sText;
                // The preview keeps the first 40 characters and turns line breaks into spaces.
                Op.ValueText = sText.Length > 40
                    ? sText.Substring(0, 40).Replace("\r", " ").Replace("\n", " ") + "..."
                    : sText.Replace("\r", " ").Replace("\n", " ");
                return;
            }

            case "Name":
            case "Status":
            {
                if (!(oValue is string))
                    throw new AiToolError(sAt + Op.Prop.Name + " needs text.");
                // Unlike Description, line breaks and tabs are stripped as well, and the result is
                // trimmed before the 1 to 255 length check.
                string sText = new string(((string)oValue).Where(c => !char.IsControl(c)).ToArray()).Trim();
                if (sText.Length == 0)
                    throw new AiToolError(sAt + Op.Prop.Name + " needs some text.");
                if (sText.Length > 255)
                    throw new AiToolError(sAt + Op.Prop.Name + " is " + sText.Length.ToString() + " characters; at most 255. Shorten it.");
                Op.Value = sText;
                Op.ValueText = sText.Length > 40 ? sText.Substring(0, 40) + "..." : sText;
                return;
            }

            case "Predecessors":
            case "Successors":
            {
                List<object> Items;
                // A single string becomes one item. Any other value that is not enumerable, such
                // as a bare number, gives an empty list and fails the at-least-one check.
                if (oValue is string)
                    Items = new List<object> { oValue };
                else if (oValue is IEnumerable)
                    Items = ((IEnumerable)oValue).Cast<object>().ToList();
                else
                    Items = new List<object>();

                if (Items.Count == 0)
                    throw new AiToolError(sAt + Op.Prop.Name + " needs at least one task id, each with an optional suffix like [FS+2].");
                if (Items.Count > 25)
                    throw new AiToolError(sAt + Op.Prop.Name + " takes at most 25 tasks in one operation.");

                foreach (object Item in Items)
                {
                    string sToken = Convert.ToString(Item, CultureInfo.InvariantCulture).Trim();
                    // Whitespace is removed before matching, so "T1 [FS + 2]" is read like
                    // "T1[FS+2]". The groups used are id (1), suffix present (2), link type (3)
                    // and lag in days (4).
                    Match LinkMatch = LinkRx.Match(Regex.Replace(sToken, "\\s+", ""));
                    if (!LinkMatch.Success)
                        throw new AiToolError(sAt + "'" + ClipText(sToken, 50) + "' is not a task id with an optional suffix like [FS+2] (type FS, SS, FF or SF, then a lag in days). Use ids from the plan view or find_entities, not names.");

                    string sId = LinkMatch.Groups[1].Value;
                    // A duplicate id, compared ignoring case, fails the whole operation rather
                    // than being merged.
                    if (Op.Links.Any(l => string.Equals(l.Id, sId, StringComparison.OrdinalIgnoreCase)))
                        throw new AiToolError(sAt + "The same task is listed twice.");

                    WriteOp.LinkTarget Link = new WriteOp.LinkTarget { Id = sId, HasSuffix = LinkMatch.Groups[2].Success };
                    if (LinkMatch.Groups[3].Success)
                        Link.Type = LinkMatch.Groups[3].Value.ToUpperInvariant();
                    if (LinkMatch.Groups[4].Success)
                        Link.Lag = double.Parse(LinkMatch.Groups[4].Value, CultureInfo.InvariantCulture);
                    Op.Links.Add(Link);
                }

                List<string> Ids = Op.Links.Select(l => l.Id).ToList();
                // Every id must be visible to this context before any task details are read; one
                // unknown id rejects the operation.
                HashSet<string> Visible = VisibleProjectTaskIds(ctx, Ids);
                if (Ids.Any(i => !Visible.Contains(i)))
                    throw new AiToolError(sAt + "One of the listed tasks was not found. Use ids from the plan view or find_entities.");

                // The query uses one parameter per id. Each row's values are copied onto the
                // matching link, and its Id takes the database's spelling. A null Modified becomes
                // DateTime.MinValue.
                DataTable Table = Exec(ctx, "SELECT CAST(GUID AS nvarchar(36)) AS g, Name AS n, CAST(ProjectID AS nvarchar(36)) AS p, Modified AS m, CASE WHEN Completed > 0 THEN 1 ELSE 0 END AS c, CASE WHEN Summary > 0 THEN 1 ELSE 0 END AS s FROM ProjectTasks WHERE GUID IN ("
                    + string.Join(",", Ids.Select(x => "?")) + ")", Ids.Cast<object>().ToList());
                foreach (DataRow Row in Table.Rows)
                {
                    string sRowId = Convert.ToString(Row["g"]);
                    WriteOp.LinkTarget Link = Op.Links.First(l => string.Equals(l.Id, sRowId, StringComparison.OrdinalIgnoreCase));
                    Link.Id = sRowId;
                    Link.Name = Convert.ToString(Row["n"]);
                    Link.ProjectId = Convert.ToString(Row["p"]);
                    Link.Modified = Row["m"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(Row["m"]);
                    Link.Completed = Convert.ToInt32(Row["c"]) == 1;
                    Link.Summary = Convert.ToInt32(Row["s"]) == 1;
                }

                // The suffix is shown only in add mode. For example a link with type FS and lag 2
                // displays as "Design [FS+2]", and a negative lag keeps its own minus sign.
                Op.ValueText = string.Join(", ", Op.Links.Select(l => l.Name
                    + (l.HasSuffix && Op.Mode == "add"
                        ? " [" + l.Type + (l.Lag >= 0d ? "+" : "") + l.Lag.ToString("0.##", CultureInfo.InvariantCulture) + "]"
                        : "")));
                return;
            }

            case "Completed":
            case "Billable":
            {
                // A boolean or the strings "true"/"false" in any case are accepted. A bool true
                // becomes "True" here and matches after lowercasing.
                string sText = Convert.ToString(oValue, CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
                if (!(oValue is bool) && sText != "true" && sText != "false")
                    throw new AiToolError(sAt + Op.Prop.Name + " needs true or false.");
                Op.BoolValue = sText == "true";
                // Completed stores a bool, while Billable stores the text "1" or "0".
                if (Op.Prop.Name == "Completed")
                    Op.Value = Op.BoolValue;
                else
                    Op.Value = Op.BoolValue ? "1" : "0";
                Op.ValueText = Op.BoolValue ? "Yes" : "No";
                return;
            }

            case "CategoryId":
            case "SubprojectId":
            {
                bool bCategory = Op.Prop.Name == "CategoryId";
                string sId = Convert.ToString(oValue, CultureInfo.InvariantCulture).Trim();
                // The id must match GuidRx and must not be a list. LookupTarget then checks that
                // it exists, and the owning project is kept in TargetProjectId.
                if ((oValue is IEnumerable && !(oValue is string)) || !GuidRx.IsMatch(sId))
                    throw new AiToolError(sAt + Op.Prop.Name + " needs " + (bCategory ? "a category" : "a subproject") + " id as find_entities gives it.");

                string sProjectId;
                string sName = LookupTarget(ctx, bCategory ? "Categories" : "Subprojects", sId, out sProjectId);
                if (sName == null)
                    throw new AiToolError(sAt + "No " + (bCategory ? "category" : "subproject") + " was found with that id. Use find_entities to get one.");
                Op.Value = sId;
                Op.ValueText = sName;
                Op.TargetName = sName;
                Op.TargetProjectId = sProjectId;
                return;
            }

            case "StartDate":
            case "FinishDate":
            case "DueDate":
            {
                // Set needs an exact yyyy-MM-dd string with a year from 1990 to 2100. A non-string
                // value becomes "" and fails.
                if (Op.Mode == "set")
                {
                    string sDate = oValue is string ? ((string)oValue).Trim() : "";
                    DateTime Date;
                    if (!DateTime.TryParseExact(sDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out Date)
                        || Date.Year < 1990 || Date.Year > 2100)
                        throw new AiToolError(sAt + Op.Prop.Name + " with set needs an ISO date like 2026-04-01 (a year from 1990 to 2100). To move a date by a number of days, give the operation \"mode\":\"adjust\" and \"value\":{\"add_days\":7} as two separate fields of the operation (not nested inside value).");
                    Op.SetDate = Date;
                    Op.ValueText = sDate;
                    return;
                }

                Dictionary<string, object> ValueObj = oValue as Dictionary<string, object>;
                // Adjust needs exactly {"add_days": n}. Any other key, or an extra one, is
                // rejected.
                if (ValueObj == null || ValueObj.Count != 1 || !ValueObj.ContainsKey("add_days"))
                    throw new AiToolError(sAt + Op.Prop.Name + " with adjust needs value {\"add_days\": n}, n a whole number of calendar days (negative = earlier).");

                object oDays = ValueObj["add_days"];
                decimal dDays;
                if (oDays is bool || (oDays is IEnumerable && !(oDays is string))
                    || !decimal.TryParse(Convert.ToString(oDays, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dDays)
                    || dDays != Math.Floor(dDays))
                    throw new AiToolError(sAt + "add_days must be a whole number of days.");
                // The limit is MaxMoveDays; the message assumes it is 3650. For example -14 shows
                // as "-14 days" and 7 as "+7 days".
                if (dDays == 0m || Math.Abs(dDays) > MaxMoveDays)
                    throw new AiToolError(sAt + "add_days must not be 0 and must be at most 3650 days either way.");
                Op.AddDays = (int)dDays;
                Op.ValueText = ((int)dDays > 0 ? "+" : "") + ((int)dDays).ToString() + " days";
                return;
            }
        }

        // Reached for a registry property that none of the cases above handles, and for adjust on
        // a property whose case has no adjust branch.
        throw new AiToolError(sAt + "property " + Op.Prop.Name + " is not supported.");
    }
}

}
