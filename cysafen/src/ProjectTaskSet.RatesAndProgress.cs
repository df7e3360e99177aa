/*
 * Keeps a project task record's progress and money figures consistent. It derives remaining
 * duration and percent complete from Duration and ActualWork, which are stored in seconds, pulls
 * actual work and built quantity from time-log totals, and resolves billing and salary rates
 * according to the project's BillingType. The time-log sync, pay type, billable and batch entry
 * points recompute costs through UpdateCostValues, and the ones that persist then call Update.
 * SetActualDurationUpdate writes actual work, remaining duration and percent together and records
 * the previous actual hours and percent in instance fields. The percent-threshold checks and the
 * threaded warning email read those same fields and the exceeded flags, so those values must be
 * set before the email path runs. It also emits Gantt milestone JSON and lays out working-hour
 * start/stop pairs forward from the start date or backward from the finish date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using System.ComponentModel;

namespace cysafen
{
    //====================================================
    public partial class ProjectTaskSet : BaseDataSet
    {

        //--------------------------
        public void UpdateCostValuesByIds(System.Collections.ArrayList ProjectTaskIds)
        {
            // Each element is cast to string by the foreach, so an ArrayList entry of another type
            // throws InvalidCastException here, outside the retry try block.
            foreach (string sProjectTaskId in ProjectTaskIds)
            {
                // Up to ten attempts per id; each attempt builds a fresh set and reloads the
                // record, so a failed attempt leaves no partial state behind for the next one.
                for (int nAttempts = 0; nAttempts < 10; nAttempts++)
                {
                    try
                    {
                        ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
                        ProjectTaskSet.QueryById(sProjectTaskId);
                        if (ProjectTaskSet != null && ProjectTaskSet.HasOneRecord())
                        {
                            ProjectTaskSet.UpdateCostValues();
                            ProjectTaskSet.Update();
                        }
                        // The loop is left after the first attempt that does not throw, even when
                        // the id matched no record or more than one.
                        break;
                    }
                    catch (Exception e)
                    {
                        // The exception is discarded; after ten failed attempts this id is skipped
                        // without any report, and the next id is processed.
                        _ = e.Message;
                        System.Threading.Thread.Sleep(0);           // With time attribution an error can occur if db is being updated by another user
                    }
                }
                System.Threading.Thread.Sleep(0);               // With time attribution an error can occur if db is being updated by another user
            }
        }
        //--------------------------
        public void UpdateRemainingDuration()
        {
            string sDuration = GetValue("Duration");
            string sRemainingDuration = GetValue("RemainingDuration");
            string sActualWork = GetValue("ActualWork");

            double dDurationSeconds = Globals.StringToDouble(sDuration);
            double dRemainingDurationSeconds = Globals.StringToDouble(sRemainingDuration);
            double dActualWorkSeconds = Globals.StringToDouble(sActualWork);

            // The stored RemainingDuration read above is not used; the value is always rebuilt as
            // Duration minus ActualWork, e.g. 28800 - 10800 = 18000 seconds.
            dRemainingDurationSeconds = dDurationSeconds - dActualWorkSeconds;
            // Clamped so that overrun work gives 0 remaining instead of a negative value.
            dRemainingDurationSeconds = Math.Max(dRemainingDurationSeconds, 0);

            SetValue("RemainingDuration", dRemainingDurationSeconds.ToString());
        }
        //--------------------------
        public void UpdatePercentComplete()
        {
            bool bCompleted = Globals.StringToBool(GetValue("Completed"));
            bool bSummary = Globals.StringToBool(GetValue("Summary"));
            // Only a completed leaf task is forced to 100 percent with nothing remaining; a
            // completed summary row falls through and gets the computed value.
            if (bCompleted && !bSummary)
            {
                SetValue("PercentComplete", "100");
                SetValue("RemainingDuration", "0");
                return;
            }

            // Negative stored values are treated as 0 before converting seconds to hours.
            double dDurationHours = Math.Max(Globals.StringToLong(GetValue("Duration")), 0) / 3600.0;
            double dActualWorkHours = Math.Max(Globals.StringToLong(GetValue("ActualWork")), 0) / 3600.0;

            // Reset first so that every early return below leaves a defined value.
            SetValue("PercentComplete", "0");
            // With no planned duration, any logged work counts as 100 percent and no work as 0.
            if (dDurationHours == 0)
            {
                if (dActualWorkHours > 0)
                {
                    SetValue("PercentComplete", "100");
                }
                return;
            }

            double dPercent = 0;
            if (dDurationHours != 0)
            {
                dPercent = (dActualWorkHours * 100.0) / dDurationHours;
            }
            // Rounds half up by adding 0.5 and truncating, e.g. 7h of 9h = 77.78 gives 78. The
            // result is not capped, so 12h of 10h gives 120.
            int nPercent = (int)(dPercent + 0.5);
            if (dActualWorkHours == 0)
            {
                nPercent = 0;
            }

            SetValue("PercentComplete", nPercent.ToString());
        }
        //----------
        public int QueryComputePercentComplete(string sProjectId, string sSubprojectId)
        {
            // Without a project id there is nothing to sum, and 0 is returned.
            if (string.IsNullOrEmpty(sProjectId))
            {
                return 0;
            }

            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            // Loads the project's task rows for the subproject; each GUID found is then resolved
            // to its own set below, and the figures are read from that set.
            ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, new DateTime(), new DateTime(), false, true, "", false);
            if (ProjectTaskSet.Tables == null || ProjectTaskSet.Tables.Count == 0 || ProjectTaskSet.Tables[0] == null)
            {
                return 0;
            }
            double dTotalDuration = 0;
            double dTotalActual = 0;
            double dTotalRemaining = 0;

            // Sums are over every task that resolves, so the result is weighted by duration. For
            // example, tasks of 10h with 5h logged and 20h with 0h logged give 5 of 30, which is
            // 16.67 and returns 17.
            foreach (DataRow drow in ProjectTaskSet.Tables["ProjectTasks"].Rows)
            {
                string sGUID = drow["GUID"].ToString();
                ProjectTaskSet SpecificProjectTaskSet = GetProjectTaskSet(sGUID, false);
                if (SpecificProjectTaskSet != null)
                {
                    double tDuration = SpecificProjectTaskSet.GetDuration();
                    double tActualWork = SpecificProjectTaskSet.GetActualWork();
                    double tRemainingDuration = SpecificProjectTaskSet.GetRemainingDuration();

                    dTotalDuration += tDuration;
                    dTotalActual += tActualWork;
                    dTotalRemaining += tRemainingDuration;
                }
            }

            // Same zero-duration rule as UpdatePercentComplete: 100 if any work was logged,
            // otherwise 0.
            if (dTotalDuration <= 0)
            {
                if (dTotalActual > 0)
                {
                    return 100;
                }
                return 0;
            }

            double dPercent = 0;
            if (dTotalDuration != 0)
            {
                dPercent = (dTotalActual * 100.0) / dTotalDuration;
            }
            int nPercent = (int)(dPercent + 0.5);
            if (dTotalActual == 0)
            {
                nPercent = 0;
            }

            return nPercent;
        }
        //----------
        public string QueryGanttMilestonesAsJsonString(string sProjectId, string sSubprojectId)
        {
            // An empty project id returns an empty string rather than an empty JSON array.
            if (string.IsNullOrEmpty(sProjectId))
            {
                return "";
            }

            string sStopJSON = "";
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            // The flag arguments differ from the percent query above; every returned row is still
            // filtered by IsMilestone below.
            ProjectTaskSet.QueryByValues("", sProjectId, sSubprojectId, new DateTime(), new DateTime(), true, false, "", false);
            if (ProjectTaskSet.Tables == null || ProjectTaskSet.Tables.Count == 0 || ProjectTaskSet.Tables[0] == null)
            {
                return "";
            }

            int tId = 1;                                        // 1 is reserved for the "ROOT" id
            foreach (DataRow drow in ProjectTaskSet.Tables["ProjectTasks"].Rows)
            {
                string sGUID = drow["GUID"].ToString();
                ProjectTaskSet SpecificProjectTaskSet = GetProjectTaskSet(sGUID, false);
                if (SpecificProjectTaskSet != null)
                {
                    string sName = SpecificProjectTaskSet.GetName();
                    if (SpecificProjectTaskSet.IsMilestone())
                    {
                        DateTime tStartDate = SpecificProjectTaskSet.GetStartDate();
                        // Milestones with a start date before 1970, such as an unset DateTime, are
                        // left out of the output.
                        if (tStartDate.Year >= 1970)
                        {
                            string sJSON = "";
                            sJSON += "{ ";
                            sJSON += "\"Start\": \"" + tStartDate.ToShortDateString() + "\", ";
                            // Backslashes are escaped before quotes so that the backslash added
                            // for each quote is not doubled. The date uses the current culture's
                            // short date format, and the GUID is inserted unescaped.
                            sJSON += "\"Name\": \"" + (sName ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\", ";
                            sJSON += "\"GUID\": \"" + sGUID + "\", ";
                            sJSON += "\"DbTable\": \"ProjectTasks\", ";
                            sJSON += "\"End\": \"\"";
                            sJSON += " }";

                            tId++;

                            if (!string.IsNullOrEmpty(sStopJSON))
                            {
                                sStopJSON += ", ";
                            }
                            sStopJSON += sJSON;
                        }
                    }
                }
            }

            // Objects are joined with ", " and wrapped in brackets, so a project with no
            // qualifying milestones yields "[  ]".
            sStopJSON = "[ " + sStopJSON + " ]";
            return sStopJSON;
        }
        //----------

        //---------------------------------------------------------------
        public Dictionary<string, string> GetPayTypeDbValueTranslation()
        {
            // Maps display labels to stored PayType codes. The first two keys differ only by a
            // trailing space, which lets both be added; Dictionary.Add throws on an exact
            // duplicate key.
            Dictionary<string, string> Dict = new Dictionary<string, string>();

            Dict.Add("Regular ", "0");
            Dict.Add("Regular", "1");
            Dict.Add("Paid Overtime 1.5x", "4");
            Dict.Add("Paid Overtime 2x", "5");
            Dict.Add("Banked Overtime 1.5x", "2");
            Dict.Add("Banked Overtime 2x", "3");

            return Dict;
        }
        //---------------------------------------------------------------
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetPayTypeChoices()
        {
            Dictionary<string, string> Dict = GetPayTypeDbValueTranslation();

            // Each label becomes a TreeListItem holding the label and its stored code, which
            // SetPayType later reads back through the item's Value.
            System.Collections.ArrayList List = new System.Collections.ArrayList();
            foreach (string key in Dict.Keys)
            {
                string sDbValue = Dict[key];
                List.Add(new TreeListItem(key, sDbValue));
            }

            // Wrapped as a TypeConverter standard values collection, the form a property-grid
            // style drop-down consumes.
            System.ComponentModel.TypeConverter.StandardValuesCollection coll = new System.ComponentModel.TypeConverter.StandardValuesCollection(List);
            return coll;
        }
        //---------------------------------------------------------------
        public string GetPayTypeAsString()
        {
            string sDbColumn = "PayType";
            string sDefaultChoice = "Regular";

            System.ComponentModel.TypeConverter.StandardValuesCollection coll = GetPayTypeChoices();
            // Looks up the stored PayType among the choices and falls back to the "Regular" label.
            return GetItemChoiceAsText(coll, sDbColumn, sDefaultChoice);
        }

        //---------------------------------------------------------------
        public int GetPayType()
        {
            // Returns the raw stored code as an integer, not the label.
            return Globals.StringToLong(GetValue("PayType"));
        }

        //---------------------------------------------------------------
        public void SetPayType(object obj)
        {
            // A null choice leaves PayType untouched.
            if (obj == null)
            {
                return;
            }

            // Starting from the current value means an object that is neither a TreeListItem nor a
            // string rewrites PayType with the value it already has.
            string sDefaultChoice = GetValue("PayType");

            if (obj is TreeListItem)
            {
                TreeListItem item = (TreeListItem)obj;
                sDefaultChoice = item.Value.ToString();
            }
            else if (obj is string)
            {
                // A string is stored as given, so callers must pass the stored code, e.g. "4", not
                // the label.
                sDefaultChoice = (string)obj;
            }

            SetValue("PayType", sDefaultChoice);
        }
        //---------------------------------------------------------------
        public void SetPayTypeUpdate(object obj)
        {
            // The codes are compared before and after the change so that costs are recomputed only
            // when the numeric pay type actually changes.
            int nStartingPayType = GetPayType();
            SetPayType(obj);

            int nNewPayType = GetPayType();
            if (nStartingPayType != nNewPayType)
            {
                UpdateCostValues();
            }
        }

        //--------------------------
        private double GetUserAssignPerc(string sUserID)            // -1 if not found
        {
            // Returns -1 as a "not found" sentinel for a null or empty id, the same as for an id
            // that is absent from AssignPerc.
            if (sUserID == null || sUserID.Length == 0)
            {
                return -1;
            }

            string sAssignPerc = GetValue("AssignPerc");
            // AssignPerc is searched as plain text; the first occurrence of the id anywhere in the
            // string is used.
            int nIndexUserId = sAssignPerc.IndexOf(sUserID);
            if (nIndexUserId >= 0)
            {
                // Skips the id and one separator character. For "u1=50,u2=25" and id "u2": index
                // 6, start 9, no later comma so end 11, giving "25".
                int nStart = nIndexUserId + sUserID.Length + 1;
                // Keeps the start inside the string when the id sits at the very end with no value
                // after it.
                nStart = Math.Min(nStart, (sAssignPerc.Length - 1));
                int nEnd = sAssignPerc.IndexOf(",", nStart);
                if (nEnd < 0)
                {
                    nEnd = sAssignPerc.Length;
                }
                return Globals.StringToDouble(sAssignPerc.Substring(nStart, nEnd - nStart));
            }

            return -1;
        }
        //-------------------
        public void GetBillingRates(ref double dBillingRate, ref double dSalaryRate)
        {
            // Uses only the first task row; with no table or no rows the caller's ref values are
            // left as passed in.
            DataTable TaskTable = Tables["ProjectTasks"];
            if (TaskTable == null)
            {
                return;
            }
            if (TaskTable.Rows.Count == 0)
            {
                return;
            }
            DataRow TaskRow = TaskTable.Rows[0];

            string sCurrencyID = "";
            string sCurrencyCode = "";
            string sCurrencySym = "";

            // The currency outputs of the private overload are discarded here; only the two rates
            // reach the caller.
            GetBillingRates(TaskRow, ref dBillingRate, ref dSalaryRate, ref sCurrencyID, ref sCurrencyCode, ref sCurrencySym);
            return;
        }
        //--------------------------
        private void GetBillingRates(DataRow TaskRow, ref double dBillingRate, ref double dSalaryRate, ref string sCurrencyID, ref string sCurrencyCode, ref string sCurrencySym)
        {
            // The private overload zeroes both rates before choosing a billing type, so an unknown
            // BillingType or an empty ProjectID yields 0 rates and unchanged currency strings.
            FillRecordsets();

            dBillingRate = 0;
            dSalaryRate = 0;

            string sProjId = TaskRow["ProjectID"].ToString();
            if (sProjId == null || sProjId.Length == 0)
            {
                return;
            }

            string sDate = TaskRow["StartDate"].ToString();
            // An invalid or empty task StartDate falls back to 1 Jan 1970 as the date for the rate
            // lookup.
            DateTime StartDate = new DateTime(1970, 1, 1);
            if (Globals.IsValidDate(sDate))
            {
                StartDate = Convert.ToDateTime(sDate);
            }

            // Each BillingType branch sets the rates from a different source and then takes the
            // currency from either the project or the task owner.
            string sBillingType = ProjectSet.GetValue(sProjId, "BillingType");
            if (sBillingType == "0")                    // use project, category
            {
                string sCatId = TaskRow["CategoryID"].ToString();
                if (sCatId != null && sCatId.Length > 0)
                {
                    BillingRateSet BillRateSet = new BillingRateSet(GlobalVars);
                    bool bFromTimeValues;
                    // Date-ranged project rates for the category come first; the category's own
                    // rates are used only when LoadProjectRates reports that none applied.
                    if (!BillRateSet.LoadProjectRates(sProjId, "", sCatId, StartDate, StartDate, false, out dBillingRate, out dSalaryRate, out bFromTimeValues))
                    {
                        CategorySet CategorySet = new CategorySet(GlobalVars);
                        CategorySet.Fill();
                        CategorySet.GetBillingRates(sCatId, ref dBillingRate, ref dSalaryRate);
                    }

                }

                // The currency is taken from the project even when the task has no category and
                // both rates remain 0.
                sCurrencyID   = ProjectSet.GetValue(sProjId, "CurrencyID");
                sCurrencyCode = ProjectSet.GetValue(sProjId, "CurrencyCode");
                sCurrencySym  = ProjectSet.GetValue(sProjId, "CurrencySym");
            }
            else if (sBillingType == "1" || sBillingType == "8")           // Blended Rates/Resource Costs
            {
                // Both rates come from the assignment-weighted blend; the currency comes from the
                // owner, or from the first admin user when the task has no owner.
                GetBlendedBillingRates(sBillingType, ref dBillingRate, ref dSalaryRate);

                string sOwnerID = TaskRow["OwnerID"].ToString();
                if (sOwnerID == null || sOwnerID.Length == 0)
                {
                    // This fallback is the same one GetBlendedBillingRates uses when no users
                    // qualify.
                    sOwnerID = UserSet.GetFirstAdminUserId();
                }

                sCurrencyID   = UserSet.GetValue(sOwnerID, "CurrencyID");
                sCurrencyCode = UserSet.GetValue(sOwnerID, "CurrencyCode");
                sCurrencySym  = UserSet.GetValue(sOwnerID, "CurrencySym");
            }
            else if (sBillingType == "2")               // project
            {
                ProjectSet.GetBillingRates(sProjId, ref dBillingRate, ref dSalaryRate);

                sCurrencyID   = ProjectSet.GetValue(sProjId, "CurrencyID");
                sCurrencyCode = ProjectSet.GetValue(sProjId, "CurrencyCode");
                sCurrencySym  = ProjectSet.GetValue(sProjId, "CurrencySym");
            }
            else if (sBillingType == "3")               // project and category
            {
                double dProjBillingRate = 0;
                string sCatId = TaskRow["CategoryID"].ToString();
                string sOwnerID = TaskRow["OwnerID"].ToString();
                if (sOwnerID == null || sOwnerID.Length == 0)
                {
                    sOwnerID = UserSet.GetFirstAdminUserId();
                }
                if (sCatId != null && sCatId.Length > 0)
                {
                    bool bFromTimeValues = false;
                    BillingRateSet BillRateSet = new BillingRateSet(GlobalVars);
                    // The client rate comes from the category lookup; the salary slot of that
                    // lookup goes into a local variable that the blend call below overwrites.
                    if (!BillRateSet.LoadProjectRates(sProjId, "", sCatId, StartDate, StartDate,  false, out dBillingRate, out dProjBillingRate, out bFromTimeValues))
                    {
                        CategorySet CategorySet = new CategorySet(GlobalVars);
                        CategorySet.Fill();
                        CategorySet.GetBillingRates(sCatId, ref dBillingRate, ref dProjBillingRate);
                    }
                }
                // The blend supplies dSalaryRate, and its client result lands in dProjBillingRate,
                // which is not used further; the category rate stays as the billing rate.
                GetBlendedBillingRates(sBillingType, ref dProjBillingRate, ref dSalaryRate);

                sCurrencyID   = ProjectSet.GetValue(sProjId, "CurrencyID");
                sCurrencyCode = ProjectSet.GetValue(sProjId, "CurrencyCode");
                sCurrencySym  = ProjectSet.GetValue(sProjId, "CurrencySym");
            }
            else if (sBillingType == "4")               // project and resource
            {
                double dBlendedProjClientRate = 0;

                string sOwnerID = TaskRow["OwnerID"].ToString();
                if (sOwnerID == null || sOwnerID.Length == 0)
                {
                    sOwnerID = UserSet.GetFirstAdminUserId();
                }
                // The project provides both rates first; the blend call below then replaces the
                // salary, while the blended client rate is discarded.
                ProjectSet.GetBillingRates(sProjId, ref dBillingRate, ref dSalaryRate);

                sCurrencyID = ProjectSet.GetValue(sProjId, "CurrencyID");
                sCurrencyCode = ProjectSet.GetValue(sProjId, "CurrencyCode");
                sCurrencySym = ProjectSet.GetValue(sProjId, "CurrencySym");

                // Keep this as the last line -- it overwrites dSalaryRate
                GetBlendedBillingRates(sBillingType, ref dBlendedProjClientRate, ref dSalaryRate);


            }
            else if (sBillingType == "5")               // blended rates
            {
                // In the blend, type 5 leaves each user's rate and salary at 0, so both sums stay
                // 0 for this branch.
                GetBlendedBillingRates(sBillingType, ref dBillingRate, ref dSalaryRate);

                string sOwnerID = TaskRow["OwnerID"].ToString();
                if (sOwnerID == null || sOwnerID.Length == 0)
                {
                    sOwnerID = UserSet.GetFirstAdminUserId();
                }

                sCurrencyID   = UserSet.GetValue(sOwnerID, "CurrencyID");
                sCurrencyCode = UserSet.GetValue(sOwnerID, "CurrencyCode");
                sCurrencySym  = UserSet.GetValue(sOwnerID, "CurrencySym");
            }
            else if (sBillingType == "6" || sBillingType == "7")    // resource and role
            {
                // For types 6 and 7, the per-user rates come from the user and role records inside
                // the blend rather than from project rate tables.
                GetBlendedBillingRates(sBillingType, ref dBillingRate, ref dSalaryRate);

                string sOwnerID = TaskRow["OwnerID"].ToString();
                if (sOwnerID == null || sOwnerID.Length == 0)
                {
                    sOwnerID = UserSet.GetFirstAdminUserId();
                }

                sCurrencyID   = UserSet.GetValue(sOwnerID, "CurrencyID");
                sCurrencyCode = UserSet.GetValue(sOwnerID, "CurrencyCode");
                sCurrencySym  = UserSet.GetValue(sOwnerID, "CurrencySym");
            }
            return;
        }
        //-------------------
        private void GetBlendedBillingRates(string sBillingType, ref double dBlendedClient, ref double dBlendedSalary)
        {
            // Reads the task through GetValue, the current record, while the caller's branch reads
            // its ids from the row it was given.
            FillRecordsets();

            // The first admin user stands in for the whole assignment whenever the user list
            // cannot be blended.
            string sManagerUserId = UserSet.GetFirstAdminUserId();          // used if no users are assigned

            List<string> UserIds = new List<string>();
            ArrayList Percents   = new ArrayList();
            ArrayList RatesInPennies = new ArrayList();
            ArrayList SalaryInPennies = new ArrayList();

            dBlendedClient    = 0;
            dBlendedSalary    = 0;
            string sProjectId  = GetValue("ProjectID").ToString();
            string sUserIds    = GetValue("UserIDs");
            string sGroupIds   = GetValue("GroupIDs");
            string sOwnerID    = GetValue("OwnerID");
            // An empty UserIDs falls back to the owner, so the first condition below holds only
            // when owner, users and groups are all empty.
            if (sUserIds.Length == 0)
            {
                sUserIds = sOwnerID;
            }
            string sDate       = GetValue("StartDate");
            DateTime StartDate = new DateTime(1970, 1, 1);
            if (Globals.IsValidDate(sDate))
            {
                StartDate = Convert.ToDateTime(sDate);
            }

            // Group assignments, no assignment at all, or more than ten listed users all collapse
            // to the single fallback user; otherwise the assigned users are fetched below.
            if (sGroupIds.Length == 0 && sUserIds.Length == 0)
            {
                UserIds.Add(sManagerUserId);
            }
            else if (sGroupIds.Length > 0)
            {
                UserIds.Add(sManagerUserId);
            }
            else if (Globals.StringToArray(sUserIds, ',').Count > 10)
            {
                UserIds.Add(sManagerUserId);
            }

            if (UserIds.Count == 0)
            {
                // GetAllAssignedUserIds runs only when none of the fallback cases above added the
                // admin user.
                GetAllAssignedUserIds(out UserIds);
            }

            // Check users have same currency
            string sCurrencyCode = "";
            // Rates in different currencies cannot be summed, so a second distinct non-empty
            // CurrencyCode replaces the whole list with the fallback user.
            int nCount = UserIds.Count;
            for (int i = 0; i < nCount; i++)
            {
                string sUserId = UserIds[i].ToString();
                if (sUserId.Length != 0)
                {
                    string sUserCurrencyCode = UserSet.GetValue(sUserId, "CurrencyCode");
                    if (sUserCurrencyCode.Length > 0)
                    {
                        if (sCurrencyCode.Length == 0)
                        {
                            sCurrencyCode = sUserCurrencyCode;
                        }
                        else if (sUserCurrencyCode != sCurrencyCode)
                        {
                            // Clearing and re-adding while iterating is safe only because the loop
                            // breaks immediately afterwards.
                            UserIds.Clear();
                            UserIds.Add(sManagerUserId);
                            break;
                        }
                    }
                }
            }

            // Blending weights each user's rate by their assignment percent, and the last user
            // takes whatever is left of 100.
            double dTotalAssignPerc = 0;
            nCount = UserIds.Count;
            for (int i = 0; i < nCount; i++)
            {
                string sUserId = UserIds[i].ToString();
                if (sUserId.Length != 0)
                {
                    double dUserAssignPerc = GetUserAssignPerc(sUserId);
                    if (dUserAssignPerc < 0 || dUserAssignPerc > 100)
                    {
                        // Integer division: with three users and no valid percent, each non-last
                        // user gets 33, which is then stored as a double.
                        dUserAssignPerc = 100 / nCount;
                    }
                    // The last user's share is forced to 100 minus the running total, floored at
                    // 0. For example, 33 and 33 leave 34, so the shares always add up to 100
                    // unless the earlier ones already exceed it.
                    if (i == (nCount - 1))
                    {
                        dUserAssignPerc = Math.Max(100 - dTotalAssignPerc, 0);
                    }
                    dTotalAssignPerc += dUserAssignPerc;

                    Percents.Add(dUserAssignPerc);

                    double dUserRate   = 0;
                    double dUserSalary = 0;
                    // Type 5 leaves both per-user values at 0.
                    if (sBillingType == "5")
                    {
                    }
                    else if (sBillingType == "6" || sBillingType == "7")    // resource and role
                    {
                        // User rates are loaded first; when the user has a role, the role lookup
                        // is given dUserRate by ref and writes its salary into a separate
                        // variable.
                        UserSet.GetBillingRates(sUserId, ref dUserRate, ref dUserSalary);
                        string sRoleId = UserSet.GetValue(sUserId, "RoleID");
                        if (sRoleId != null && sRoleId.Length > 0)
                        {
                            double dRoleSalary = 0;

                            // type 6 uses user rate, type 7 uses role rate
                            RoleSet RoleSet = new RoleSet(GlobalVars);
                            RoleSet.Fill();
                            RoleSet.GetBillingRates(sRoleId, ref dUserRate, ref dRoleSalary);
                            // Only type 6 replaces the salary with the role salary; type 7 keeps
                            // the user's own salary.
                            if (sBillingType == "6")
                            {
                                dUserSalary = dRoleSalary;
                            }
                        }
                    }
                    else
                    {
                        bool bFromTimeValues = false;
                        BillingRateSet BillRateSet = new BillingRateSet(GlobalVars);
                        // Project-specific rates for this user at the task start date come first;
                        // the user's default rates are used when none are defined.
                        if (!BillRateSet.LoadProjectRates(sProjectId, sUserId, "", StartDate, StartDate, false, out dUserRate, out dUserSalary, out bFromTimeValues))
                        {
                            UserSet.GetBillingRates(sUserId, ref dUserRate, ref dUserSalary);               // if not defined in ProjectBillingRates, then get user rates
                        }
                    }
                    // Type 8 keeps the client rate found above but always takes the salary from
                    // the user record.
                    if (sBillingType == "8")            // Blended Rates and Resource Salary
                    {
                        double dIgnoredClient = 0;
                        UserSet.GetBillingRates(sUserId, ref dIgnoredClient, ref dUserSalary);
                    }
                    // Example: a 120 rate at 25 percent adds 30 to the blended client rate.
                    double dBlendedUserClient = ((double)dUserRate * (double)dUserAssignPerc) / 100.0;
                    double dBlendedUserSalary = ((double)dUserSalary * (double)dUserAssignPerc) / 100.0;

                    dBlendedClient = dBlendedClient + dBlendedUserClient;
                    dBlendedSalary = dBlendedSalary + dBlendedUserSalary;

                    // These per-user figures are scaled by 1000 and truncated to int.
                    int nDollarUserRate = (int)(dUserRate * 1000.0);
                    int nDollarUserSalary = (int)(dUserSalary * 1000.0);
                    RatesInPennies.Add(nDollarUserRate);
                    SalaryInPennies.Add(nDollarUserSalary);
                }
            }
        }

        //--------------------------
        public bool CheckUpdateActualWorkFromTimeLogs(string sProjectTaskId)
        {
            if (string.IsNullOrEmpty(sProjectTaskId))
            {
                return false;
            }

            // Loads the task into this set, replacing its current contents, so the save below acts
            // on that task.
            QueryById(sProjectTaskId);
            DataTable TaskTable = Tables["ProjectTasks"];
            if (TaskTable == null)
            {
                return false;
            }
            if (TaskTable.Rows.Count == 0)
            {
                return false;
            }
            DataRow TaskRow = TaskTable.Rows[0];

            TaskSet TaskSet = new TaskSet(GlobalVars);
            // Total working seconds from the time logs linked to this project task.
            long lWorkingSeconds = TaskSet.QueryProjectTaskDuration(sProjectTaskId);
            long lActualSeconds = Globals.StringToLong(TaskRow["ActualWork"]);

            double dHoursActual    = lWorkingSeconds / 3600.0;
            double dActualCalc = lActualSeconds / 3600.0;
            // Changes happen only on a mismatch, so calling this repeatedly with unchanged logs
            // does not write anything.
            if (lWorkingSeconds != lActualSeconds)
            {
                // lWorkingSeconds is a long, so this binds to the seconds overload, not the hours
                // overload that takes a double.
                SetActualDurationUpdate(lWorkingSeconds);
                UpdateCostValues();
                Update();

                return true;
            }
            return false;
        }
        //-------------------
        public bool CheckUpdateActualWorkFromTimeLogsWithRetries(string sProjectTaskId, int nRetries)
        {
            // A non-positive nRetries returns false without a single attempt.
            for (int i = 0; i < nRetries; i++)
            {
                try
                {
                    System.Threading.Thread.Sleep(0);
                    // The first attempt that does not throw returns its result, true or false;
                    // only exceptions cause another try.
                    return CheckUpdateActualWorkFromTimeLogs(sProjectTaskId);
                }
                catch (Exception e)
                {
                    // Exceptions are discarded; after the last failed attempt the method reports
                    // false, the same as "no change".
                    _ = e.Message;
                }
            }
            return false;
        }

        //--------------------------
        public bool CheckUpdateQtyBuiltFromTimeLogs(string sProjectTaskId)
        {
            if (string.IsNullOrEmpty(sProjectTaskId))
            {
                return false;
            }

            // Replaces this set's contents with the task; no record-count check is made before
            // reading QtyBuilt.
            QueryById(sProjectTaskId);
            double dQtyBuilt = GetValueAsDouble("QtyBuilt");

            TaskSet TaskSet = new TaskSet(GlobalVars);
            // Sums Tasks.Qty over time logs for this project task; the default dates and empty
            // strings leave the other filters open.
            double dTimeLogQtyBuilt = TaskSet.QueryTotalByDbColumn("Tasks.Qty", new DateTime(), new DateTime(), "", "", "", sProjectTaskId, "", "", "");
            // Exact double comparison; any difference copies the time-log total into QtyBuilt and
            // saves.
            if (dQtyBuilt != dTimeLogQtyBuilt)
            {
                SetValue("QtyBuilt", dTimeLogQtyBuilt.ToString());
                Update();

                return true;
            }
            return false;
        }
        //-------------------
        public bool CheckUpdateQtyBuiltFromTimelogsWithRetries(string sProjectTaskId, int nRetries)
        {
            for (int i = 0; i < nRetries; i++)
            {
                try
                {
                    System.Threading.Thread.Sleep(0);
                    return CheckUpdateQtyBuiltFromTimeLogs(sProjectTaskId);
                }
                catch (Exception e)
                {
                    _ = e.Message;
                }
            }
            return false;
        }

        //--------------------------
        private void SetActualDurationUpdate(double dHours)
        {
            // Hours are converted to whole seconds, rounded, e.g. 2.5h gives 9000 and 1.0001h
            // gives 3600.
            int nSeconds = (int)Math.Round(dHours * 3600.0);
            SetActualDurationUpdate((long)nSeconds);
        }
        //--------------------------
        private void SetActualDurationUpdate(long lNewActualSeconds)
        {
            // Writes directly to the first task row and does not save; callers call Update
            // themselves.
            DataTable TaskTable = Tables["ProjectTasks"];
            if (TaskTable == null)
            {
                return;
            }
            if (TaskTable.Rows.Count == 0)
            {
                return;
            }
            DataRow TaskRow = TaskTable.Rows[0];

            long lDurationSec = Globals.StringToLong(TaskRow["Duration"]);
            long lRemainingSec = 0;
            long lNewPercentComplete = 0;
            DateTime dtNow;
            dtNow = DateTime.Now;
            string sModifiedDate = dtNow.ToShortDateString() + " " + dtNow.ToLongTimeString();

            // Negative input is clamped to 0 before the remaining time and percent are derived.
            lNewActualSeconds = Globals.max(lNewActualSeconds, 0);

            // Remaining time never goes below 0; e.g. 36000 planned with 45000 actual gives 0
            // remaining.
            lRemainingSec = lDurationSec - lNewActualSeconds;
            lRemainingSec = Globals.max(lRemainingSec, 0);

            double dPercent = 0;
            if (lDurationSec != 0)
            {
                // Unlike UpdatePercentComplete, a zero duration gives 0 percent here even when
                // work is logged.
                dPercent = (lNewActualSeconds * 100.0) / lDurationSec;
            }
            // Rounded half up and not capped, so 45000 of 36000 seconds becomes 125.
            lNewPercentComplete = (long)(dPercent + 0.5);

            // The old actual hours and percent are kept before the row is overwritten; the
            // percent-exceeded email compares them with the after values.
            dActualHoursBeforeLastUpdate = Globals.StringToLong(TaskRow["ActualWork"]) / 3600.0;
            nPercentCompleteBeforeLastUpdate = Globals.StringToLong(TaskRow["PercentComplete"]);

            TaskRow["ActualWork"] = lNewActualSeconds.ToString();
            TaskRow["RemainingDuration"] = lRemainingSec.ToString();
            TaskRow["PercentComplete"] = lNewPercentComplete.ToString();


            // The flag is reset on every call and is set only when the new percent is strictly
            // above a positive warning threshold, which may be inherited from the project.
            bExceededWarningPerc = false;
            int nWarningPerc = GetWarningPercent();
            if (nWarningPerc > 0)
            {
                if (lNewPercentComplete > nWarningPerc)
                {
                    bExceededWarningPerc = true;
                }
            }
        }

        //--------------------------
        public void SetBillableUpdate(bool bBillable)
        {
            // The flag is stored as "1" or "0" and costs are recomputed at once; nothing is saved
            // here.
            SetValue("Billable", bBillable ? "1" : "0");
            UpdateCostValues();
        }
        //--------------------------
        private void CheckSendPercentExceededEmailInThread()
        {
            // All three gates must pass: the warning flag is set, actual hours changed, and
            // percent changed since the last recorded values.
            if (!bExceededWarningPerc)
            {
                return;
            }
            if (dActualHoursBeforeLastUpdate == dActualHoursAfterLastUpdate)
            {
                return;
            }
            if (nPercentCompleteBeforeLastUpdate == nPercentCompleteAfterLastUpdate)
            {
                return;
            }

            // The send runs on a new thread that shares this instance's fields and flags with the
            // calling thread.
            System.Threading.Thread t = new System.Threading.Thread(RunInThreadCheckSendPercentExceededEmail);
            t.Start();
        }
        //--------------------------
        public void RunInThreadCheckSendPercentExceededEmail()
        {
            try
            {
                System.Threading.Thread.Sleep(0);
                // After the send, the flag is cleared and the after values become the new before
                // values, so the same change does not trigger a second message.
                CheckSendTaskPercWarnEmail();
                bExceededWarningPerc = false;

                dActualHoursBeforeLastUpdate = dActualHoursAfterLastUpdate;
                nPercentCompleteBeforeLastUpdate = nPercentCompleteAfterLastUpdate;
                System.Threading.Thread.Sleep(0);
            }
            catch (Exception e)
            {
                // Any exception is discarded; in that case the resets above are skipped and the
                // flag stays set.
                _ = e.Message;
            }
        }
        //--------------------------
        public bool CheckSendTaskPercWarnEmail()
        {
            // Repeats the gates of the threaded caller, since this method is public and may be
            // called directly.
            if (!bExceededWarningPerc)
            {
                return false;
            }
            if (dActualHoursBeforeLastUpdate == dActualHoursAfterLastUpdate)
            {
                return false;
            }
            if (nPercentCompleteBeforeLastUpdate == nPercentCompleteAfterLastUpdate)
            {
                return false;
            }

            string sTaskName    = GetName();
            string sProjectName = GetProjectName();
            string sClientName  = GetClientName();
            // The name is looked up for the user id held in sModifiedByUserId; an empty result
            // reads "Unknown" in the message.
            string sUserFull = new UserSet(GlobalVars).QueryName(sModifiedByUserId);
            if (string.IsNullOrEmpty(sUserFull))
            {
                sUserFull = "Unknown";
            }

            int nWarningPerc = GetWarningPercent();
            // A task-level -1, or a zero inherited from the project, means no warning level, so
            // nothing is sent.
            if (nWarningPerc <= 0)
            {
                return false;
            }

            EmailNotifications EmailNotifications = new EmailNotifications(GlobalVars);
            string sNotifyID        = UserSet.UE_TASK_PERC_WARN.ToString();
            string sEmailSubject    = "FenmeNex® Reminder: Task percentage exceeded";
            string sEmailBody       = string.Format("This is an automated email from FenmeNex®.\n\nThe following task has exceeded the warning level.\n\nTask: {0}\nProject: {1}\nClient: {2}\nUser: {3}\nWarning level: {4}\nNew percent complete: {5}\nNew actual work: {6}",
                                                    sTaskName, sProjectName, sClientName, sUserFull, (nWarningPerc).ToString() + "%", nPercentCompleteAfterLastUpdate.ToString() + "%", dActualHoursAfterLastUpdate.ToString("F2") + "h");
            string sNotifyColumn    = UserSet.UE_NAME_TASK_PERC_WARN;
            // Delivery is left to the notification helper, which decides between the manager and
            // the admins.
            EmailNotifications.CheckSendToManagerOrAdmins(UserSet.UE_TASK_PERC_WARN, sModifiedByUserId, sEmailSubject, sEmailBody, sNotifyColumn, sNotifyID);

            // Returns false on every path, including after the send, so the result does not show
            // whether a message went out.
            return false;
        }
        //--------------------------
        public bool ShouldCheckPercWarning()
        {
            string sWarnPerc  = GetValue("TaskPercWarn");
            string sErrorPerc = GetValue("TaskPercError");
            string sProjTaskName = GetValue("Name");
            string sProjectID = GetValue("ProjectID");

            // Task thresholds: a positive value is an explicit limit, 0 defers to the project, and
            // -1 turns the check off.
            int nWarnPerc  = Globals.StringToLong(sWarnPerc);
            int nErrorPerc = Globals.StringToLong(sErrorPerc);

            // Any positive task threshold alone means checking is needed.
            if (nWarnPerc > 0 || nErrorPerc > 0)              // if either one has not been set to default value then YES
            {
                return true;
            }
            // Reached with values of 0 or -1; only both set to -1 disables checking outright.
            if (nWarnPerc == -1 && nErrorPerc == -1)          // if both were overridden to be no checking then NO
            {
                return false;
            }
            if (string.IsNullOrEmpty(sProjectID))
            {
                return false;
            }
            ProjectSet projset = GetProjectSet(sProjectID, false);
            if (projset == null)
            {
                return false;
            }

            // A task warning of 0 defers to the project. The project value is compared as text, so
            // anything other than "0", including "-1" or "", counts as set.
            if (nWarnPerc == 0)
            {
                sWarnPerc = projset.GetValue("TaskPercWarn");           // check project value
                if (sWarnPerc == null)
                {
                    return false;
                }
                // Example: task warning 0, task error -1, project warning "80" returns true here.
                if (sWarnPerc != "0")
                {
                    return true;
                }
            }
            // Checked only if the warning path did not already decide; a task error of -1 skips
            // the project error.
            if (nErrorPerc == 0)
            {
                sErrorPerc = projset.GetValue("TaskPercError");         // check project value
                if (sErrorPerc == null)
                {
                    return false;
                }
                if (sErrorPerc != "0")
                {
                    return true;
                }
            }
            return false;
        }

        //------------------
        public int GetWarningPercent()
        {
            // 0 inherits the project's TaskPercWarn; -1 or a positive value is returned as is, and
            // a missing project leaves 0.
            int nWarnPerc = Globals.StringToLong(GetValue("TaskPercWarn"));
            if (nWarnPerc == 0)
            {
                string sProjectId = GetValue("ProjectID");
                ProjectSet projset = GetProjectSet(sProjectId, false);
                if (projset != null)
                {
                    nWarnPerc = Globals.StringToLong(projset.GetValue("TaskPercWarn"));           // check project value
                }

            }
            return nWarnPerc;
        }
        //------------------
        public int GetErrorPercent()
        {
            // Same inheritance rule as GetWarningPercent, applied to TaskPercError.
            int nErrorPerc =  Globals.StringToLong(GetValue("TaskPercError"));
            if (nErrorPerc == 0)
            {
                string sProjectId = GetValue("ProjectID");
                ProjectSet projset = GetProjectSet(sProjectId, false);
                if (projset != null)
                {
                    nErrorPerc = Globals.StringToLong(projset.GetValue("TaskPercError"));           // check project value
                }
            }
            return nErrorPerc;
        }
        //--------------------------
        public bool CheckWillExceedTaskPercWarning(double dAddHours, out bool bCanProceed, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
        {
            // Defaults are set first so that every early return leaves the out values defined.
            bCanProceed = true;
            Prompt = null;
            double dNewActual = 0; ;
            int iNewPerc = 0;
            int iWarningPerc = 0;
            bCanSetValueAfterPrompt = true;

            // Only added time can push the percent over a threshold, so zero or negative hours
            // never prompt.
            if (dAddHours <= 0)
            {
                return false;
            }

            // Skips the per-check query work when neither the task nor its project defines a
            // threshold.
            if (!ShouldCheckPercWarning())
            {
                return false;
            }

            if (GlobalVars.UserLogin == null)
            {
                return false;
            }
            bool bAdminUser = GlobalVars.UserLogin.bAdmin;

            string sProjectTaskId = GetValue("GUID");
            string sWarnPerc  = GetValue("TaskPercWarn");
            string sErrorPerc = GetValue("TaskPercError");
            string sProjectId = GetValue("ProjectID");

            int nWarnPerc  = Globals.StringToLong(sWarnPerc);
            int nErrorPerc = Globals.StringToLong(sErrorPerc);

            // Check if we can override

            bCanProceed = bAdminUser;
            // The error check runs first; when it prompts, bCanProceed is the admin flag, so only
            // admins may continue past an error.
            if (CheckWillExceedTaskPercWarn(sProjectTaskId, dAddHours, false, nErrorPerc, out dNewActual, out iNewPerc, out iWarningPerc, out bCanSetValueAfterPrompt, out Prompt))
            {
                return true;
            }

            // When the error limit is positive and not above the warning limit, a warning prompt
            // is not produced once the error check has passed.
            if (nWarnPerc >= nErrorPerc && nErrorPerc > 0)              // Error overrides warning
            {
                return false;
            }

            // A warning never blocks the entry; the user is only asked to confirm.
            bCanProceed = true;                                        // Warning may proceed
            if (CheckWillExceedTaskPercWarn(sProjectTaskId, dAddHours, true, nWarnPerc, out dNewActual, out iNewPerc, out iWarningPerc, out bCanSetValueAfterPrompt, out Prompt))
            {
                return true;
            }
            return false;
        }
        //--------------------------
        public bool CheckWillExceedTaskPercWarn(string sProjectTaskId, double dAddHours, bool bCheckWarningPerc, int iCheckPerc, out double dNewActual, out int iNewPerc, out int iWarningPerc, out bool bCanSetValueAfterPrompt, out Prompt Prompt)
        {
            Prompt = null;
            dNewActual = 0;
            iNewPerc = 0;
            iWarningPerc = 0;
            bCanSetValueAfterPrompt = true;

            if (string.IsNullOrEmpty(sProjectTaskId))
            {
                return false;
            }

            // -1 means this check is turned off at task level.
            if (iCheckPerc == -1)
            {
                return false;
            }
            iWarningPerc = iCheckPerc;

            // 0 inherits the limit from the project; bCheckWarningPerc picks the warning or the
            // error value, and a project value of 0 means no check.
            if (iCheckPerc == 0)
            {
                string sProjectID = GetValue("ProjectID");
                ProjectSet ProjectSet = GetProjectSet(sProjectID, false);
                if (ProjectSet == null)
                {
                    return false;
                }
                int iWarnPerc  = ProjectSet.GetValueAsInt("TaskPercWarn");
                int iErrorPerc = ProjectSet.GetValueAsInt("TaskPercError");
                iWarningPerc = bCheckWarningPerc ? iWarnPerc : iErrorPerc;

                if (iWarningPerc == 0)
                {
                    return false;
                }
            }

            // A separate copy of the task is loaded so that the projected values below are never
            // written to this set or saved.
            ProjectTaskSet ProjectTaskSet = new ProjectTaskSet(GlobalVars);
            ProjectTaskSet.QueryById(sProjectTaskId);
            if (ProjectTaskSet.GetNumRecords() != 1)
            {
                return false;
            }

            string sName = ProjectTaskSet.GetValue("Name");
            string sDurationSec = ProjectTaskSet.GetValue("Duration");
            string sActualWorkSec = ProjectTaskSet.GetValue("ActualWork");
            string sRemainingDuration = ProjectTaskSet.GetValue("RemainingDuration");
            string sPercentComplete = ProjectTaskSet.GetValue("PercentComplete");

            double dActualHours = (double)Globals.StringToDouble(sActualWorkSec) / 3600.0;
            dNewActual = dActualHours + dAddHours;

            // The double overload takes hours. Example: 10h planned, 7h logged and 2h added gives
            // 9h, which is 90 percent.
            ProjectTaskSet.SetActualDurationUpdate(dNewActual);                                // sets percent, etc.

            string sNewPerc = ProjectTaskSet.GetValue("PercentComplete");
            iNewPerc = Globals.StringToLong(sNewPerc);
            // Strictly greater: reaching the limit exactly does not prompt, e.g. 80 percent
            // against a limit of 80.
            if (iNewPerc > iWarningPerc)
            {
                if (bCheckWarningPerc)
                {
                    string sMessage = string.Format("Warning: The percentage allocated for this project task will be exceeded:\r\n\r\n    Task: {0}\r\n    Warning limit: {1}%\r\n    New percentage: {2}%\r\n\r\nDo you want to proceed?", this.GetName(), iWarningPerc, iNewPerc);
                    Prompt = Prompt.SimpleYesNoConfirmation("Project Task Percentage Warning", sMessage);
                }
                else
                {
                    string sMessage = string.Format("Error: The percentage allocated for this project task has been exceeded:\r\n\r\n    Task: {0}\r\n    Error limit: {1}%\r\n    New percentage: {2}%\r\n\r\nEntry will be cancelled!", this.GetName(), iWarningPerc, iNewPerc);
                    Prompt = Prompt.SimpleCancelMessage("Project Task Percentage Exceeded", sMessage);
                    // The error prompt only offers cancel, and the caller must not apply the value
                    // after it.
                    bCanSetValueAfterPrompt = false;
                }

                // The exceeded flags are set on this instance, not on the copy, so the email path
                // sees them.
                if (bCheckWarningPerc)
                {
                    bExceededWarningPerc = true;
                }
                else
                {
                    bExceededErrorPerc = true;
                }
                return true;
            }
            return false;
        }

        //--------------------------
        private void BuildStartStopTimesFromTaskStartDate(double dHours, ArrayList StartStops)
        {
            // Forward layout: pairs of start and stop times are appended to StartStops, one pair
            // per working stretch.
            DateTime CalculatedStart = GetCalculatedStartTime();

            DateTime CurStart, CurStop;
            CurStart = CalculatedStart;
            CurStop = CurStart;

            // Over 1000 hours, a single span is used at 8 hours per day, e.g. 1200h gives 150
            // calendar days.
            if (dHours > 1000)
            {
                long lDaysToAdd = (long)(dHours / 8.0);
                DateTime CalculatedEnd = CalculatedStart.AddDays(lDaysToAdd);
                // The start is truncated to the hour after the end was already computed from the
                // untruncated start.
                CalculatedStart = new DateTime(CalculatedStart.Year, CalculatedStart.Month, CalculatedStart.Day, CalculatedStart.Hour, 0, 0);
                StartStops.Add(CalculatedStart);
                StartStops.Add(CalculatedEnd);
                return;
            }

            // Moves the start onto a working hour before filling; without this the first stretch
            // could begin outside working time.
            SkipToNextWorkingHour(ref CalculatedStart, true);
            CurStop = CalculatedStart;
            do
            {
                CurStop = CalculatedStart;
                StartStops.Add(CalculatedStart);
                // Fills whole hours until 17:00. Example: from 9:00 with 5h, the hours 9, 10 and
                // 11 are filled, 12 is skipped as lunch, and 13 and 14 are filled, giving a stop
                // at 15:00.
                while (dHours > 0 && CurStop.Hour < 17)
                {
                    // A last fractional hour ends the stretch partway through, e.g. 0.5h from
                    // 14:00 stops at 14:30.
                    if (dHours > 0 && dHours < 1.0)
                    {
                        CurStop = CurStop.AddHours(dHours);
                        dHours = 0;
                        break;
                    }
                    CurStop = CurStop.AddHours(1);
                    dHours = dHours - 1;

                    // Landing exactly on 12:00 jumps to 13:00, so the lunch hour is covered by the
                    // stretch without using up any hours.
                    if (CurStop.Hour == 12)
                    {
                        CurStop = CurStop.AddHours(1);                    // lunch
                    }
                }
                StartStops.Add(CurStop);

                // Guards against an endless loop if the skip helper keeps moving the dates
                // forward.
                if (CurStop.Year > 2100)
                {
                    break;                      // crazy stuff
                }

                // The next stretch continues from the last stop, moved onto the next working hour.
                CalculatedStart = CurStop;     
                SkipToNextWorkingHour(ref CalculatedStart, true);
                CurStop = CalculatedStart;

            } while (dHours > 0);

            return;
        }
        //--------------------------
        private void BuildStartStopTimesFromTaskFinishDate(double dHours, ArrayList StartStops)
        {
            // Backward layout from the finish date; pairs are added earliest time first within
            // each stretch, but the stretches come in reverse date order.
            DateTime CalculatedFinish = GetFinishDate();

            DateTime CurStart = CalculatedFinish;
            DateTime CurStop = CalculatedFinish;

            // Over 1000 hours, a single span is built backwards at 8 hours per day, with the start
            // truncated to the hour.
            if (dHours > 1000)
            {
                long lDaysToSubtract = (long)(dHours / 8.0);
                CurStart = CalculatedFinish.AddDays(-lDaysToSubtract);
                CurStart = new DateTime(CurStart.Year, CurStart.Month, CurStart.Day, CurStart.Hour, 0, 0);
                StartStops.Add(CurStart);
                StartStops.Add(CalculatedFinish);
                return;
            }

            // Moves the finish back onto a working hour before filling.
            SkipToPrevWorkingHour(ref CalculatedFinish, true);
            CurStop = CalculatedFinish;
            do
            {
                CurStop = CalculatedFinish;
                // Fills backwards until 8:00. Example: from 17:00 with 5h, the hours go back to
                // 13:00, lunch is skipped to 12:00, and the stretch stops at 11:00.
                while (dHours > 0 && CurStop.Hour > 8)
                {
                    if (dHours > 0 && dHours < 1.0)
                    {
                        CurStop = CurStop.AddHours(-dHours);
                        dHours = 0;
                        break;
                    }
                    CurStop = CurStop.AddHours(-1);
                    dHours = dHours - 1;

                    // Landing on 13:00 while going back jumps over the lunch hour to 12:00.
                    if (CurStop.Hour == 13)
                    {
                        CurStop = CurStop.AddHours(-1);                    // lunch
                    }
                }
                // This stretch is added as (earlier time, later time).
                StartStops.Add(CurStop);
                StartStops.Add(CalculatedFinish);

                // Stops if the dates run back before 2020.
                if (CurStop.Year < 2020)
                {
                    break;                      // crazy stuff
                }

                CalculatedFinish = CurStop;
                SkipToPrevWorkingHour(ref CalculatedFinish, true);
                CurStop = CalculatedFinish;

            } while (dHours > 0);

            return;
        }

        //-------------------
        public override bool UIActionCanSetPropertyValue(BaseDisplayOptions DisplayOptions, BaseDataSet RowRecordset, string sDbColumn, object OldValue, object NewValue, out bool bCanSetValueAfterPrompt, out List<Prompt> Prompts)
        {
            Prompts = null;
            bCanSetValueAfterPrompt = true;

            // Replaces this instance's UserSet with the global one, and later rate and email code
            // then reads user data from it.
            UserSet = new BaseDataSet(GlobalVars).GetGlobalUserSet(false);
            // A missing user set counts as having no edit right.
            bool bCanModify = UserSet != null ? UserSet.LoggedInUserHasRight(GlobalVars.UserLogin, UserSet.UR_PT_EDIT) : false;
            if (!bCanModify)
            {
                if (Prompts == null)
                {
                    Prompts = new List<Prompt>();
                }
                // Without the project task edit right, the change is refused with a cancel-only
                // message and no further checks run.
                Prompts.Add(Prompt.SimpleCancelMessage("Modify Project Tasks", "Your user rights do not allow modifications to project tasks."));
                bCanSetValueAfterPrompt = false;
                return false;
            }

            // When the right is present, the decision and any prompts come from the base class.
            return base.UIActionCanSetPropertyValue(DisplayOptions, RowRecordset, sDbColumn, OldValue, NewValue, out bCanSetValueAfterPrompt, out Prompts);
        }
    }

}
