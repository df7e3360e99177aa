/*
 * Describes grid content types and finds filter presets worth suggesting for them. Two static
 * tables keyed by content type string drive it: one gives a label and description, the other a
 * short list of named filter presets. TryGetContentTypeInfo reads the first table and reports
 * whether the second has entries for that type. FindWorkingFilterPresets creates the given
 * recordset type once per preset, applies the preset's filters, builds the grid and keeps only
 * presets whose table has rows. CountNonGroupRows is a separate helper that skips rows flagged in
 * the group column.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace cysafen
{
    public static class GridDiscovery
    {
        // grid content type -> (human readable label, short description)
        private class ContentTypeInfo
        {
            public string Label;
            public string Description;

            public ContentTypeInfo(string sLabel, string sDescription)
            {
                Label = sLabel;
                Description = sDescription;
            }
        }

        /// <summary>
        /// Keys use the dictionary's default case-sensitive ordinal comparison, so "projtaskgrid"
        /// finds nothing; a content type must appear here for TryGetContentTypeInfo to succeed.
        /// </summary>
        private static readonly Dictionary<string, ContentTypeInfo> _contentTypeMap = new Dictionary<string, ContentTypeInfo>() {
            { "PROJTASKGRID",         new ContentTypeInfo("Project Tasks",        "The individual work items within your projects.") },
            { "TIMELOGGRID",          new ContentTypeInfo("Time Logs",            "Employee hours logged against projects and tasks.") },
            { "EXPENSEGRID",          new ContentTypeInfo("Expenses",             "Expenses incurred on the jobs you performed.") },
            { "EXPENSETEMPLATEGRID",  new ContentTypeInfo("Expense Templates",    "Expense templates for tracking material usage.") },
            { "PROJECTSGRID",         new ContentTypeInfo("Projects",             "Work orders, jobs, and projects you log time and expenses to.") },
            { "CLIENTSGRID",          new ContentTypeInfo("Clients",              "Your customers for whom you perform work.") },
            { "USERSGRID",            new ContentTypeInfo("Users",                "Employees and workgroups who log time and expenses.") },
            { "CATEGORIESGRID",       new ContentTypeInfo("Categories",           "The kinds of work you perform on jobs.") },
            { "INVENTORYGRID",        new ContentTypeInfo("Inventory",            "Materials and bills of materials used on jobs.") },
            { "TIMEOFFGRID",          new ContentTypeInfo("Time Off",             "Vacation, PTO, and other time off.") },
            { "INVOICEGRID",          new ContentTypeInfo("Invoices",             "Bills sent to clients for time and expenses.") },
            { "TIMEOFFREASONGRID",    new ContentTypeInfo("Time Off Reasons",     "Reasons employees can choose when requesting time off.") },
            { "TIMEOFFPOLICYGRID",    new ContentTypeInfo("Time Off Policies",    "Accrual and eligibility rules for time off.") },
            { "BILLINGRATESGRID",     new ContentTypeInfo("Billing Rates",        "Rates used to bill clients for time and materials.") },
            { "LICENSESGRID",         new ContentTypeInfo("User Licenses",        "Licenses to use FenmeNex.") },
            { "EMAILACCOUNTSGRID",    new ContentTypeInfo("Email Accounts",       "Outgoing email accounts used to send notifications and reports.") },
            { "BARCODEREQGRID",       new ContentTypeInfo("Barcode Requests",     "Requests for printed barcode labels.") },
            { "BARCODEMACROSGRID",    new ContentTypeInfo("Barcode Macros",       "Saved sequences of actions triggered by scanning a barcode.") },
            { "BARCODERULESGRID",     new ContentTypeInfo("Barcode Rules",        "Rules that control how scanned barcodes are handled.") },
            { "CUSTOMREPORTSGRID",    new ContentTypeInfo("Custom Reports",       "Reports you have designed or customized.") },
            { "SCHEDULEDREPORTSGRID", new ContentTypeInfo("Scheduled Reports",    "Reports that run automatically on a schedule.") },
            { "SCHEDULEDIMPORTSGRID", new ContentTypeInfo("Scheduled Imports",    "Data imports that run automatically on a schedule.") },
            { "SCHEDULEDEXPORTSGRID", new ContentTypeInfo("Scheduled Exports",    "Data exports that run automatically on a schedule.") },
            { "SCHEDULEDSCRIPTSGRID", new ContentTypeInfo("Scheduled Scripts",    "Scripts that run automatically on a schedule.") },
            { "FTPCONNECTIONSGRID",   new ContentTypeInfo("FTP Connections",      "Saved FTP/SFTP server connections used for file transfers.") },
            { "APICONNECTIONSGRID",   new ContentTypeInfo("API Connections",      "Saved web API connections that scripts and barcode rules call, with the rules that decide go or no-go.") },
            { "TOOLCONTROLGRID",      new ContentTypeInfo("Tool Control",         "Check tools in and out.") },
            { "OVERTIMEGRID",         new ContentTypeInfo("Overtime",             "Overtime hours calculated from logged time.") },
            { "HOLIDAYSGRID",         new ContentTypeInfo("Holidays",             "Federal and company holidays.") },
            { "SCRIPTGRID",           new ContentTypeInfo("Scripts",              "Custom scripts to perform additional actions when scanned or clicked.") },
            { "AIGRID",               new ContentTypeInfo("AI Providers",         "Configured AI providers used for AI-assisted features.") },
            { "AIMODELS",             new ContentTypeInfo("AI Models",            "Configured AI models used for AI chat and project generation.") },
            { "EXPENSEACCNTGRID",     new ContentTypeInfo("Expense Accounts",     "Accounts used to categorize expenses for accounting.") },
            { "EXPENSETYPEGRID",      new ContentTypeInfo("Expense Types",        "Types of expenses that can be logged.") },
            { "EXPENSETRIPGRID",      new ContentTypeInfo("Expense Trips",        "Trips used to group related expenses together.") },
            { "PAYPERIODSGRID",       new ContentTypeInfo("Pay Periods",          "Defined pay periods used for timesheets and payroll.") },
            { "LOCKDATERANGESGRID",   new ContentTypeInfo("Lock Date Ranges",     "Date ranges locked to prevent further time log changes.") },
            { "ROUNDINGGRID",         new ContentTypeInfo("Rounding Rules",       "Rules for rounding logged time.") },
            { "MILESTONEGRID",        new ContentTypeInfo("Milestones",           "Key milestones and dates on projects.") },
            { "PORTFOLIOGRID",        new ContentTypeInfo("Portfolios",           "Groups of related projects.") },
            { "EMPLSCHEDULESGRID",    new ContentTypeInfo("Employee Schedules",   "Expected work schedules for employees.") },
            { "ASSYLINEGRID",         new ContentTypeInfo("Assembly Lines",       "Assembly lines used in Work In Progress tracking.") },
            { "ROLEGRID",             new ContentTypeInfo("Roles",                "User roles that control permissions.") },
            { "PROJECTCONTROLGRID",   new ContentTypeInfo("Project Controls",     "Control settings applied to projects.") },
        };

        /// <summary>
        /// A null, empty or unknown content type returns false with empty strings and false. For a
        /// known type, bHasPresetsConfigured only says the preset table has entries for it, not
        /// that any of them returns rows; e.g. "TIMELOGGRID" gives true and "EXPENSEGRID" gives
        /// false.
        /// </summary>
        public static bool TryGetContentTypeInfo(string sContentType, out string sLabel, out string sDescription, out bool bHasPresetsConfigured)
        {
            ContentTypeInfo info;
            // The empty check has to come first because Dictionary.TryGetValue throws on a null
            // key.
            if(string.IsNullOrEmpty(sContentType) || !_contentTypeMap.TryGetValue(sContentType, out info))
            {
                sLabel = "";
                sDescription = "";
                bHasPresetsConfigured = false;
                return false;
            }
            sLabel = info.Label;
            sDescription = info.Description;
            bHasPresetsConfigured = (GetPresetsForContentType(sContentType).Count>0);
            return true;
        }

        // Common filter "scenarios" to try against a content type. Each preset is
        // run by FindWorkingFilterPresets before it is suggested.
        private static readonly Dictionary<string, List<GridDiscoveryFilterPreset>> _presetMap =
            new Dictionary<string, List<GridDiscoveryFilterPreset>>() {
            { "PROJTASKGRID", new List<GridDiscoveryFilterPreset>() {
                new GridDiscoveryFilterPreset("Uncompleted tasks", new Dictionary<string, string>() { { "Completion", "Uncompleted" } } ),
                new GridDiscoveryFilterPreset("This year", new Dictionary<string, string>() { { "Date range", "This year" } } ),
            } },
            { "TIMELOGGRID", new List<GridDiscoveryFilterPreset>() {
                new GridDiscoveryFilterPreset("This month", new Dictionary<string, string>() { { "Date range", "This month" } } ),
                new GridDiscoveryFilterPreset("This year", new Dictionary<string, string>() { { "Date range", "This year" } } ),
            } },
            { "PROJECTSGRID", new List<GridDiscoveryFilterPreset>() {
                new GridDiscoveryFilterPreset("Active projects", new Dictionary<string, string>() { { "Active", "Active" } } ),
                new GridDiscoveryFilterPreset("Uncompleted", new Dictionary<string, string>() { { "Completion", "Uncompleted" } } ),
            } },
            { "CLIENTSGRID", new List<GridDiscoveryFilterPreset>() {
                new GridDiscoveryFilterPreset("Active clients", new Dictionary<string, string>() { { "Active", "Active" } } ),
            } },
        };

        // Counts rows that are not marked as "group" rows.
        public static int CountNonGroupRows(DataTable dt)
        {
            // A null table counts as zero rows.
            if(dt==null)
            {
                return 0;
            }
            // Without the group column every row counts, so the result equals dt.Rows.Count.
            if(!dt.Columns.Contains(BaseDataSet.COL_GROUP))
            {
                return dt.Rows.Count;
            }

            int n = 0;
            foreach(DataRow row in dt.Rows)
            {
                // Example: four rows with group values true, "yes", DBNull and "0" give 2, since
                // only the last two are not group rows.
                if(!IsTruthyGroupValue(row[BaseDataSet.COL_GROUP]))
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Null and DBNull are false and a bool is used as is; anything else is compared as text,
        /// ignoring case, against "True", "1", "on" and "yes", so "YES" or an integer 1 is true
        /// while "2" or "y" is false.
        /// </summary>
        private static bool IsTruthyGroupValue(object oGroup)
        {
            if(oGroup==null || oGroup==DBNull.Value)
            {
                return false;
            }
            if(oGroup is bool)
            {
                return (bool)oGroup;
            }
            string s = oGroup.ToString();
            return string.Equals(s,"True",StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(s,"1",StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(s,"on",StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(s,"yes",StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the list stored in the preset table, so changes to it would alter the presets
        /// for all later calls; an unknown or empty type gets a new empty list.
        /// </summary>
        private static List<GridDiscoveryFilterPreset> GetPresetsForContentType(string sContentType)
        {
            List<GridDiscoveryFilterPreset> presets;
            if(!string.IsNullOrEmpty(sContentType) && _presetMap.TryGetValue(sContentType, out presets))
            {
                return presets;
            }
            return new List<GridDiscoveryFilterPreset>();
        }

        // Runs each known preset for the given content type and returns only the ones that
        // actually produced data, so callers can confidently suggest them.
        // A new recordset of RecordsetType is created for each preset.
        public static List<GridDiscoverySuggestion> FindWorkingFilterPresets(Type RecordsetType, GlobalVars GlobalVars, string sContentType, int nMaxResults=3)
        {
            List<GridDiscoverySuggestion> suggestions = new List<GridDiscoverySuggestion>();
            // Without a type to create or GlobalVars to pass in, an empty list is returned before
            // any query.
            if(RecordsetType==null || GlobalVars==null)
            {
                return suggestions;
            }

            foreach(GridDiscoveryFilterPreset preset in GetPresetsForContentType(sContentType))
            {
                // Checked before each preset, so at most nMaxResults suggestions come back; with
                // nMaxResults of 0 or less the loop stops at once and the list is empty.
                if(suggestions.Count>=nMaxResults)
                {
                    break;
                }
                try
                {
                    // RecordsetType needs a public constructor taking only GlobalVars; a created
                    // object that isn't a BaseDataSet gives null and is skipped, while a missing
                    // constructor throws and is caught below.
                    BaseDataSet testSet = Activator.CreateInstance(RecordsetType, new object[] { GlobalVars }) as BaseDataSet;
                    if(testSet==null)
                    {
                        continue;
                    }
                    // New options for each preset, so the filters of one preset don't carry over
                    // into the next.
                    RecordsetGridDisplayOptions options = new RecordsetGridDisplayOptions(GlobalVars);
                    foreach(KeyValuePair<string,string> kv in preset.FilterValues)
                    {
                        options.SetFilterValue(kv.Key, kv.Value);
                    }
                    string sErrorMsg;
                    // Success is only a non-null table with at least one row, group rows included;
                    // the error message is not looked at.
                    DataTable dt = testSet.BuildGridDataTable(options, out sErrorMsg);
                    if(dt!=null && dt.Rows.Count>0)
                    {
                        // The suggestion keeps the preset label and the applied filters as
                        // serialized by GetFilterJsonString.
                        suggestions.Add(new GridDiscoverySuggestion(preset.Label, options.GetFilterJsonString()));
                    }
                }
                catch
                {
                    // A preset that fails to build/query isn't worth suggesting.
                    continue;
                }
            }
            // Suggestions keep the order in which presets are listed in the preset table.
            return suggestions;
        }
    }
}
