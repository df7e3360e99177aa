/*
 * Gives typed access to recordsets kept in the shared GlobalVars object. The first group fetches a
 * single record by Id: each getter looks in GlobalVars.RecordSetDictionary, returns a cached set
 * of the right type (reloading it on request), and otherwise queries a new set and caches it only
 * when QueryById returns 1. The second group handles whole-table global sets: GetGlobalRecordSet
 * maps a table name to a typed getter, and each getter builds, loads and stores a read-only set in
 * its own GlobalVars field. A forced reload replaces that stored set. ClearAllGlobalsRecordsets
 * sets those fields to null so the next getter call queries again.
 */
using System;
using System.Data;
using System.Linq;

namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        //*********************************
        #region Query recordsets by Id
        //*********************************

		// This region includes specialized query methods.  These specialized methods allow for additional
		// functionality and have the array returned as a proper recordset.  The returned recordset is also
		// added to the RecordSetDictionary, and can then be retrieved from the dictionary by other
		// parts of the program.

        //*********************************
        public ToolControlSet GetToolControlSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // Fetches one ToolControlSet by Id through the cache shared with every other getter in
            // this region. A null or empty Id returns null at once, without touching the
            // dictionary or the database.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // The dictionary is keyed by Id alone, not by type, so the type test is needed. If
            // another getter has already stored a different set type under the same Id, this
            // branch is skipped and a fresh ToolControlSet is queried instead.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ToolControlSet)
            {
                // Reload is called on the cached instance itself rather than swapping in a new
                // one. Any caller that already holds this object therefore shares the reloaded
                // instance.
                if (bForceReload)
                {
                    ((ToolControlSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                // On a cache hit, bForceReload false returns the stored object without any query.
                return (ToolControlSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                // Cache miss, or the entry under this Id has another type. A new set is built
                // against the same GlobalVars so it shares the program-wide state.
                ToolControlSet gts;
                gts = new ToolControlSet(GlobalVars);
                // Only a result of exactly 1 counts as found. For any other return value nothing
                // is cached, and null is returned. An entry of another type already stored under
                // sId is then left in place.
                if (gts.QueryById(sId) == 1)
                {
                    // Indexer assignment adds the key, or overwrites it when a set of another type
                    // was stored under it. For example, if GetMeetingSet("42") cached a MeetingSet
                    // and GetToolControlSet("42") then finds a match, the ToolControlSet replaces
                    // it. A later GetMeetingSet("42") then misses the cache and queries again.
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public OvertimeSet GetOvertimeSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // Same lookup, reload and cache flow as the tool control getter, typed for
            // OvertimeSet. An empty Id yields null.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // A hit needs both the key and an OvertimeSet stored under it. The cast on the
            // following lines relies on this test passing.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is OvertimeSet)
            {
                if (bForceReload)
                {
                    ((OvertimeSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (OvertimeSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                OvertimeSet gts;
                gts = new OvertimeSet(GlobalVars);
                // A new OvertimeSet is cached only when QueryById returns 1. Otherwise the caller
                // gets null and the dictionary is left untouched.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public MilestoneSet GetMilestoneSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // MilestoneSet lookup by Id. Null or empty input returns null before any dictionary
            // access.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is MilestoneSet)
            {
                // A forced reload refreshes the one shared MilestoneSet object in place, so no
                // second instance for this Id is created.
                if (bForceReload)
                {
                    ((MilestoneSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (MilestoneSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                MilestoneSet gts;
                gts = new MilestoneSet(GlobalVars);
                // A MilestoneSet is stored under sId only after QueryById returns 1, so a failed
                // lookup never leaves an empty set in the cache.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public PayPeriodSet GetPayPeriodSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // PayPeriodSet lookup by Id. It uses the same shared dictionary as every other getter
            // here, so Ids used for different set types compete for one key.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is PayPeriodSet)
            {
                if (bForceReload)
                {
                    ((PayPeriodSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                // Returns the same object on every call for this Id until another type overwrites
                // the key.
                return (PayPeriodSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                PayPeriodSet gts;
                gts = new PayPeriodSet(GlobalVars);
                // A result other than 1 returns null. The next call with the same Id queries
                // again, because nothing was cached.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public RoundingSet GetRoundingSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // RoundingSet lookup by Id, following the cached-or-query pattern above. Null or empty
            // Id returns null.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is RoundingSet)
            {
                // With bForceReload true, the cached RoundingSet is reloaded before it is
                // returned. Without it, the stored data is returned as it was last loaded.
                if (bForceReload)
                {
                    ((RoundingSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (RoundingSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                RoundingSet gts;
                gts = new RoundingSet(GlobalVars);
                // The new set is published to RecordSetDictionary only after a query result of 1,
                // so other code never finds an unloaded RoundingSet there.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public TimesheetSet GetTimesheetSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // TimesheetSet lookup by Id. An empty Id returns null immediately.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // If the key holds something other than a TimesheetSet, the code falls through to a
            // fresh query rather than failing on the cast.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is TimesheetSet)
            {
                if (bForceReload)
                {
                    ((TimesheetSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (TimesheetSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                TimesheetSet gts;
                gts = new TimesheetSet(GlobalVars);
                // Caches and returns the new TimesheetSet only when QueryById returns 1. Otherwise
                // it returns null.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public TimesheetLockDatesSet GetTimesheetLockDatesSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // TimesheetLockDatesSet lookup by Id, with the same cache, reload and query steps as
            // the getters above.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is TimesheetLockDatesSet)
            {
                // Reload acts on the instance stored in the dictionary, so callers holding it
                // share the reloaded object.
                if (bForceReload)
                {
                    ((TimesheetLockDatesSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (TimesheetLockDatesSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                TimesheetLockDatesSet gts;
                gts = new TimesheetLockDatesSet(GlobalVars);
                // A result of exactly 1 stores the set under sId. Any other result returns null
                // and caches nothing.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public MeetingSet GetMeetingSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // MeetingSet lookup by Id. A null or empty Id gives null without a query.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is MeetingSet)
            {
                // The forced-reload path keeps object identity: the same MeetingSet reference is
                // reloaded and then returned.
                if (bForceReload)
                {
                    ((MeetingSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (MeetingSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                MeetingSet gts;
                gts = new MeetingSet(GlobalVars);
                // Only a single-record result (1) is accepted and cached. Other results return
                // null.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public ColumnSet GetColumnSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // ColumnSet lookup by a single Id, kept in RecordSetDictionary. This is separate from
            // the global ColumnSet that GetGlobalColumnSet loads into GlobalVars.GlobalColumnSet.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // Both conditions must hold for a cache hit. A key holding another set type causes a
            // fresh ColumnSet query.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ColumnSet)
            {
                if (bForceReload)
                {
                    ((ColumnSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (ColumnSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                ColumnSet gts;
                gts = new ColumnSet(GlobalVars);
                // Unlike the global column getter, this path does not call
                // FillViewColumnToGuidDictionary. It only queries by Id and caches on a result of
                // 1.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public ExpenseTemplateSet GetExpenseTemplateSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // ExpenseTemplateSet lookup by Id, following the shared cached-or-query pattern.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ExpenseTemplateSet)
            {
                // The cached ExpenseTemplateSet is reloaded in place when bForceReload is true.
                if (bForceReload)
                {
                    ((ExpenseTemplateSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (ExpenseTemplateSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                ExpenseTemplateSet gts;
                gts = new ExpenseTemplateSet(GlobalVars);
                // Stored under sId only when QueryById returns 1. Otherwise the caller receives
                // null.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }


        //*********************************
        public ScheduledReportSet GetReportScheduleSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // Returns a ScheduledReportSet despite the method name. Null or empty Id returns null.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // The type test here is against ScheduledReportSet, so an entry of any other type
            // under this Id is treated as a miss.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ScheduledReportSet)
            {
                if (bForceReload)
                {
                    ((ScheduledReportSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (ScheduledReportSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                ScheduledReportSet gts;
                gts = new ScheduledReportSet(GlobalVars);
                // A new ScheduledReportSet is cached and returned only on a query result of 1.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public EmailAccountsSet GetEmailAccountsSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // EmailAccountsSet lookup by a single Id. The whole-table global variant is reached
            // through GetGlobalRecordSet with "emailaccounts".
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is EmailAccountsSet)
            {
                // A forced reload refreshes the cached instance rather than building a new one.
                if (bForceReload)
                {
                    ((EmailAccountsSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (EmailAccountsSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                EmailAccountsSet gts;
                gts = new EmailAccountsSet(GlobalVars);
                // Caches on a result of 1. Any other result returns null and leaves the dictionary
                // as it was.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public EmailOutboxSet GetEmailOutboxSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // EmailOutboxSet lookup by Id. An empty Id returns null before any work.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is EmailOutboxSet)
            {
                // With a forced reload, the shared EmailOutboxSet object is reloaded, so every
                // holder of that reference shares the reloaded object.
                if (bForceReload)
                {
                    ((EmailOutboxSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (EmailOutboxSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                EmailOutboxSet gts;
                gts = new EmailOutboxSet(GlobalVars);
                // A new EmailOutboxSet is kept only when QueryById returns 1.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public EmailSentSet GetEmailSentSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // EmailSentSet lookup by Id, using the same shared dictionary and the same
            // type-checked hit test.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is EmailSentSet)
            {
                // Reload runs only on a cache hit. A freshly queried set is never reloaded in the
                // same call.
                if (bForceReload)
                {
                    ((EmailSentSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (EmailSentSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                EmailSentSet gts;
                gts = new EmailSentSet(GlobalVars);
                // Stores and returns the set when QueryById returns 1. Otherwise it returns null.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public ProjectControlSet GetProjectControlSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // ProjectControlSet lookup by Id. Null or empty input returns null.
            if (string.IsNullOrEmpty(sId)) { return null; }

            // Both conditions must hold before the cast is done. A mismatched type under the key
            // falls through to the query branch.
            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ProjectControlSet)
            {
                if (bForceReload)
                {
                    ((ProjectControlSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (ProjectControlSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                ProjectControlSet gts;
                gts = new ProjectControlSet(GlobalVars);
                // Caches the new ProjectControlSet only after a result of 1, so the dictionary
                // holds only sets that were found.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public AttachmentSet GetAttachmentSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // AttachmentSet lookup by Id through the shared cache.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is AttachmentSet)
            {
                // bForceReload refreshes the cached AttachmentSet in place before it is returned.
                if (bForceReload)
                {
                    ((AttachmentSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (AttachmentSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                AttachmentSet gts;
                gts = new AttachmentSet(GlobalVars);
                // A result other than 1 returns null and caches nothing, so the next call for this
                // Id queries again.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }



        //*********************************
        public InventoryLocationSet GetInventoryLocationSet(string sId, bool bForceReload = false)
        //*********************************
        {
            // InventoryLocationSet lookup by Id. An empty Id returns null without a query.
            if (string.IsNullOrEmpty(sId)) { return null; }

            if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is InventoryLocationSet)
            {
                // The cached InventoryLocationSet is reloaded only when asked. Otherwise its
                // current data is returned unchanged.
                if (bForceReload)
                {
                    ((InventoryLocationSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                }

                return (InventoryLocationSet)this.GlobalVars.RecordSetDictionary[sId];
            }
            else
            {
                InventoryLocationSet gts;
                gts = new InventoryLocationSet(GlobalVars);
                // Stored under sId only when QueryById returns exactly 1.
                if (gts.QueryById(sId) == 1)
                {
                    this.GlobalVars.RecordSetDictionary[sId] = gts;
                    return gts;
                }
                else { return null; }
            }
        }

        //*********************************
        public ScheduledImportSet GetScheduledImportSet(string sId, bool bForceReload = false)
		    //*********************************
		    {
		        // ScheduledImportSet lookup by Id, with the same check, reload and query steps as
		        // the getters above.
		        if (string.IsNullOrEmpty(sId)) { return null; }

		        if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ScheduledImportSet)
		        {
		            // A forced reload acts on the shared cached instance, so its identity is kept
		            // for existing holders.
		            if (bForceReload)
		            {
		                ((ScheduledImportSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
		            }

		            return (ScheduledImportSet)this.GlobalVars.RecordSetDictionary[sId];
		        }
		        else
		        {
		            ScheduledImportSet gts;
		            gts = new ScheduledImportSet(GlobalVars);
		            // Caches the new set only after a result of 1. Any other result returns null.
		            if (gts.QueryById(sId) == 1)
		            {
		                this.GlobalVars.RecordSetDictionary[sId] = gts;
		                return gts;
		            }
		            else { return null; }
		        }
		    }

		    //*********************************
		    public ScheduledExportSet GetScheduledExportSet(string sId, bool bForceReload = false)
		    //*********************************
		    {
		        // ScheduledExportSet lookup by Id. Null or empty Id returns null.
		        if (string.IsNullOrEmpty(sId)) { return null; }

		        if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ScheduledExportSet)
		        {
		            // Reload refreshes the existing ScheduledExportSet rather than replacing the
		            // dictionary entry.
		            if (bForceReload)
		            {
		                ((ScheduledExportSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
		            }

		            return (ScheduledExportSet)this.GlobalVars.RecordSetDictionary[sId];
		        }
		        else
		        {
		            ScheduledExportSet gts;
		            gts = new ScheduledExportSet(GlobalVars);
		            // A ScheduledExportSet enters the cache only when QueryById returns 1.
		            if (gts.QueryById(sId) == 1)
		            {
		                this.GlobalVars.RecordSetDictionary[sId] = gts;
		                return gts;
		            }
		            else { return null; }
		        }
		    }

		    //*********************************
		    public ScheduledScriptSet GetScheduledScriptSet(string sId, bool bForceReload = false)
		    //*********************************
		    {
		        // ScheduledScriptSet lookup by Id through the shared RecordSetDictionary.
		        if (string.IsNullOrEmpty(sId)) { return null; }

		        // A key holding another type counts as a miss. A successful query in the branch
		        // below then overwrites that entry.
		        if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ScheduledScriptSet)
		        {
		            if (bForceReload)
		            {
		                ((ScheduledScriptSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
		            }

		            return (ScheduledScriptSet)this.GlobalVars.RecordSetDictionary[sId];
		        }
		        else
		        {
		            ScheduledScriptSet gts;
		            gts = new ScheduledScriptSet(GlobalVars);
		            // A result of 1 caches and returns the set. Anything else returns null.
		            if (gts.QueryById(sId) == 1)
		            {
		                this.GlobalVars.RecordSetDictionary[sId] = gts;
		                return gts;
		            }
		            else { return null; }
		        }
		    }

		    //*********************************
		    public FtpConnectionsSet GetFtpConnectionSet(string sId, bool bForceReload = false)
		    //*********************************
		    {
		        // Returns a FtpConnectionsSet. A null or empty Id returns null immediately.
		        if (string.IsNullOrEmpty(sId)) { return null; }

		        if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is FtpConnectionsSet)
		        {
		            // The cached FtpConnectionsSet is reloaded in place when bForceReload is true.
		            if (bForceReload)
		            {
		                ((FtpConnectionsSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
		            }

		            return (FtpConnectionsSet)this.GlobalVars.RecordSetDictionary[sId];
		        }
		        else
		        {
		            FtpConnectionsSet gts;
		            gts = new FtpConnectionsSet(GlobalVars);
		            // Cached only on a query result of 1, so a missing Id is queried again on
		            // every call.
		            if (gts.QueryById(sId) == 1)
		            {
		                this.GlobalVars.RecordSetDictionary[sId] = gts;
		                return gts;
		            }
		            else { return null; }
		        }
		    }

		    //*********************************
		    public ApiConnectionsSet GetApiConnectionSet(string sId, bool bForceReload = false)
		    //*********************************
		    {
		        // Returns an ApiConnectionsSet by Id, using the shared cache.
		        if (string.IsNullOrEmpty(sId)) { return null; }

		        if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is ApiConnectionsSet)
		        {
		            // The forced-reload path keeps the same object, so holders of the earlier
		            // reference share the reloaded set.
		            if (bForceReload)
		            {
		                ((ApiConnectionsSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
		            }

		            return (ApiConnectionsSet)this.GlobalVars.RecordSetDictionary[sId];
		        }
		        else
		        {
		            ApiConnectionsSet gts;
		            gts = new ApiConnectionsSet(GlobalVars);
		            // Stores the new ApiConnectionsSet only when QueryById returns 1.
		            if (gts.QueryById(sId) == 1)
		            {
		                this.GlobalVars.RecordSetDictionary[sId] = gts;
		                return gts;
		            }
		            else { return null; }
		        }
		    }

            //*********************************
            public DockLayoutsSet GetDockLayoutsSet(string sId, bool bForceReload = false)
            //*********************************
            {
                // DockLayoutsSet lookup by Id. An empty Id returns null before the dictionary is
                // read.
                if (string.IsNullOrEmpty(sId)) { return null; }

                if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is DockLayoutsSet)
                {
                    // Reload runs on the cached DockLayoutsSet only when a hit occurs and
                    // bForceReload is true.
                    if (bForceReload)
                    {
                        ((DockLayoutsSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                    }

                    return (DockLayoutsSet)this.GlobalVars.RecordSetDictionary[sId];
                }
                else
                {
                    DockLayoutsSet gts;
                    gts = new DockLayoutsSet(GlobalVars);
                    // A result of exactly 1 caches and returns the set. Other results give null.
                    if (gts.QueryById(sId) == 1)
                    {
                        this.GlobalVars.RecordSetDictionary[sId] = gts;
                        return gts;
                    }
                    else { return null; }
                }
            }

            //*********************************
            public FileLibrarySet GetFileLibrarySet(string sId, bool bForceReload = false)
            //*********************************
            {
                // FileLibrarySet lookup by Id, with the same cache, type-check and query steps as
                // the getters above.
                if (string.IsNullOrEmpty(sId)) { return null; }

                if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is FileLibrarySet)
                {
                    // The shared FileLibrarySet instance is reloaded in place on request.
                    if (bForceReload)
                    {
                        ((FileLibrarySet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                    }

                    return (FileLibrarySet)this.GlobalVars.RecordSetDictionary[sId];
                }
                else
                {
                    FileLibrarySet gts;
                    gts = new FileLibrarySet(GlobalVars);
                    // Caches only after QueryById returns 1, so failed lookups leave no entry.
                    if (gts.QueryById(sId) == 1)
                    {
                        this.GlobalVars.RecordSetDictionary[sId] = gts;
                        return gts;
                    }
                    else { return null; }
                }
            }

            //*********************************
            public AiProviderSet GetAiProviderSet(string sId, bool bForceReload = false)
            //*********************************
            {
                // AiProviderSet lookup by a single Id. The whole-table set comes from
                // GetGlobalRecordSet with "aiproviders".
                if (string.IsNullOrEmpty(sId)) { return null; }

                if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is AiProviderSet)
                {
                    // A forced reload refreshes the cached AiProviderSet object rather than
                    // building a new one.
                    if (bForceReload)
                    {
                        ((AiProviderSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                    }

                    return (AiProviderSet)this.GlobalVars.RecordSetDictionary[sId];
                }
                else
                {
                    AiProviderSet gts;
                    gts = new AiProviderSet(GlobalVars);
                    // The new set is stored under sId only when QueryById returns 1.
                    if (gts.QueryById(sId) == 1)
                    {
                        this.GlobalVars.RecordSetDictionary[sId] = gts;
                        return gts;
                    }
                    else { return null; }
                }
            }

            //*********************************
            public AiModelSet GetAiModelSet(string sId, bool bForceReload = false)
            //*********************************
            {
                // AiModelSet lookup by Id. A null or empty Id returns null.
                if (string.IsNullOrEmpty(sId)) { return null; }

                if (this.GlobalVars.RecordSetDictionary.ContainsKey(sId) && this.GlobalVars.RecordSetDictionary[sId] is AiModelSet)
                {
                    // Reload is applied to the cached AiModelSet, so callers holding it share the
                    // reloaded instance.
                    if (bForceReload)
                    {
                        ((AiModelSet)this.GlobalVars.RecordSetDictionary[sId]).Reload();
                    }

                    return (AiModelSet)this.GlobalVars.RecordSetDictionary[sId];
                }
                else
                {
                    AiModelSet gts;
                    gts = new AiModelSet(GlobalVars);
                    // Caches and returns the set on a result of 1. Any other result returns null
                    // and leaves the cache unchanged.
                    if (gts.QueryById(sId) == 1)
                    {
                        this.GlobalVars.RecordSetDictionary[sId] = gts;
                        return gts;
                    }
                    else { return null; }
                }
            }

            #endregion


        //*********************************
        #region Query global recordsets
        //*********************************

		// This region includes machinery to retrieve global datasets.  Global datasets are cached, regenerated when missing or when a reload is forced,
		// and reside in the GlobalVars instance.  This is compared to local datasets, which exist within a single page instance, and must be manually reloaded.

        //*********************************
        public BaseDataSet GetGlobalRecordSet(string sDbTable, bool bForceReload = false)
        //*********************************
        {
            // Maps a table name to its whole-table global getter and passes bForceReload through.
            // A null or empty name returns null.
            if (string.IsNullOrEmpty(sDbTable)) { return null; }

            // The name is passed through Globals.StripBrackets and then lowercased before
            // matching. So "Projects" and "PROJECTS" both reach the "projects" case.
            sDbTable = Globals.StripBrackets(sDbTable);
            sDbTable = sDbTable.ToLower();
            // Each case returns the typed global set as a BaseDataSet. Any name not listed falls
            // to the default case and returns null.
            switch (sDbTable)
            {
                case "projects":
                    return GetGlobalProjectSet(bForceReload);

                case "subsystems":
                    return GetGlobalSubprojectSet(bForceReload);

                case "clients":
                    return GetGlobalClientSet(bForceReload);

                // Note that unit sets are not supported because of alterable criteria

                case "categories":
                    return GetGlobalCategorySet(bForceReload);

                case "inventory":
                    return GetGlobalInventorySet(bForceReload);

                case "users":
                    return GetGlobalUserSet(bForceReload);

                case "vehicles":
                    return GetGlobalVehicleSet(bForceReload);

                // "banks" and "accounts" both resolve to the same global ExpenseAccountSet, so
                // either name returns one shared instance.
                case "banks":
                    return GetGlobalExpenseAccountSet(bForceReload);

                case "accounts":
                    return GetGlobalExpenseAccountSet(bForceReload);

                case "timeoffreasons":
                    return GetGlobalTimeOffReasonSet(bForceReload);

                case "timeoffpolicies":
                    return GetGlobalTimeOffPolicySet(bForceReload);

                case "expensetypes":
                    return GetGlobalExpenseTypeSet(bForceReload);

                case "expensetrips":
                    return GetGlobalExpenseTripSet(bForceReload);

                case "roles":
                    return GetGlobalRoleSet(bForceReload);

                case "licenses":
                    return (BaseDataSet)GetGlobalLicenseSet(bForceReload);

                case "emailaccounts":
                    return GetGlobalEmailAccountsSet(bForceReload);

                case "scripts":
                    return GetGlobalScriptSet(bForceReload);

                case "reports":
                    return GetGlobalReportSet(bForceReload);

                case "barcodereq":
                    return GetGlobalBarcodeReqSet(bForceReload);

                case "barcoderules":
                    return GetGlobalBarcodeRuleSet(bForceReload);

                case "tools":
                    return GetGlobalToolControlSet(bForceReload);

                case "overtime":
                    return GetGlobalOvertimeSet(bForceReload);

                case "payperiods":
                    return GetGlobalPayPeriodSet(bForceReload);

                case "rounding":
                    return GetGlobalRoundingSet(bForceReload);

                case "meetings":
                    return GetGlobalMeetingSet(bForceReload);

                case "reportschedules":
                    return GetGlobalReportScheduleSet(bForceReload);

                case "milestones":
                    return GetGlobalMilestoneSet(bForceReload);

                case "assemblylines":
                    return GetGlobalAssemblyLineSet(bForceReload);

                case "aiproviders":
                    return GetGlobalAiProviderSet(bForceReload);

                // Unlisted names return null rather than throwing, so callers must check for null.
                default:
                    {
                        return null;
                    }
            }
        }

        //*********************************
        public void ClearAllGlobalsRecordsets()
		    //*********************************
		    {
		        // Each assignment drops the stored global reference. The next call to the matching
		        // getter sees null and runs a fresh query. Objects that callers already hold are
		        // not changed by this.
		        GlobalVars.GlobalUserSet = null;
		        // GlobalThisUser is cleared together with the user set, so the cached current-user
		        // value does not survive into the next load.
		        GlobalVars.GlobalThisUser = null;
		        GlobalVars.GlobalClientSet = null;
		        GlobalVars.GlobalProjectSet = null;
		        GlobalVars.GlobalSubprojectSet = null;
		        GlobalVars.GlobalCategorySet = null;
		        GlobalVars.GlobalInventorySet = null;
		        GlobalVars.GlobalColumnSet = null;
		        GlobalVars.GlobalTimeOffReasonSet = null;
		        GlobalVars.GlobalTimeOffPolicySet = null;
		        GlobalVars.GlobalPortfolioSet = null;
		        GlobalVars.GlobalVehicleSet = null;
		        GlobalVars.GlobalExpenseAccountSet = null;
		        GlobalVars.GlobalExpenseTypeSet = null;
		        GlobalVars.GlobalExpenseTripSet = null;
		        GlobalVars.GlobalAssemblyLineSet = null;
		        GlobalVars.GlobalRoleSet = null;
		        GlobalVars.GlobalLicenseSet = null;
		        GlobalVars.GlobalScriptSet = null;
		        GlobalVars.GlobalReportSet = null;
		        GlobalVars.GlobalBarcodeReqSet = null;
		        GlobalVars.GlobalToolControlSet = null;
		        GlobalVars.GlobalEmailAccountsSet = null;
		        GlobalVars.GlobalOvertimeSet = null;
		        GlobalVars.GlobalPayPeriodSet = null;
		        GlobalVars.GlobalRoundingSet = null;
		        GlobalVars.GlobalMeetingSet = null;
		        GlobalVars.GlobalReportScheduleSet = null;
		        GlobalVars.GlobalMilestoneSet = null;
		    }

		    //*********************************
		    public ClientSet GetGlobalClientSet(bool bForceReload = false)
		    //*********************************
		    {
		        // The single | evaluates both operands. Both are plain reads, so the effect is the
		        // same as ||: a new query runs when nothing is cached or a reload is forced.
		        if (GlobalVars.GlobalClientSet == null | bForceReload)
		        {
		            // A forced reload builds a new ClientSet instead of refreshing the old one.
		            // Callers that kept the previous reference still hold the earlier data.
		            ClientSet gts = new ClientSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            // Rows are requested sorted by the bracketed "Company name" column, and every
		            // row of the table is loaded.
		            gts.sDbOrderBy = "[Company name]";
		            gts.QueryAll();
		            // The GlobalVars field is assigned only after QueryAll returns. If the query
		            // throws, the earlier cached set, or null, stays in place.
		            GlobalVars.GlobalClientSet = gts;
		        }
		        // Every caller gets the same shared instance until the next forced reload or
		        // clear.
		        return GlobalVars.GlobalClientSet;
		    }

		    //*********************************
		    public ProjectSet GetGlobalProjectSet(bool bForceReload = false)
		    //*********************************
		    {
		        // ProjectSet global getter, built the same way: it queries when the field is null
		        // or a reload is forced, and otherwise returns the stored set.
		        if (GlobalVars.GlobalProjectSet == null | bForceReload)
		        {
		            ProjectSet gts = new ProjectSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            // Projects are loaded in order of the Name column.
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            // Published to GlobalVars only after the full load completes.
		            GlobalVars.GlobalProjectSet = gts;
		        }
		        return GlobalVars.GlobalProjectSet;
		    }

		    //*********************************
		    public UserSet GetGlobalUserSet(bool bForceReload = false)
		    //*********************************
		    {
		        // UserSet global getter. ClearAllGlobalsRecordsets nulls its field, which makes
		        // the next call run a new query.
		        if (GlobalVars.GlobalUserSet == null | bForceReload)
		        {
		            UserSet gts = new UserSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            // Users are sorted by the bracketed User column.
		            gts.sDbOrderBy = "[User]";
		            gts.QueryAll();
		            GlobalVars.GlobalUserSet = gts;
		        }
		        return GlobalVars.GlobalUserSet;
		    }



		    //*********************************
		    public SubprojectSet GetGlobalSubprojectSet(bool bForceReload = false)
		    //*********************************
		    {
		        // SubprojectSet global getter, reached from GetGlobalRecordSet through the
		        // "subsystems" table name.
		        if (GlobalVars.GlobalSubprojectSet == null | bForceReload)
		        {
		            SubprojectSet gts = new SubprojectSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            // Sorts by Name first, then by Order among rows with the same name. For
		            // example, two "Phase" rows with Order 2 and 1 come out as Order 1, then Order
		            // 2.
		            gts.sDbOrderBy = "[Name], [Order]";
		            gts.QueryAll();
		            GlobalVars.GlobalSubprojectSet = gts;
		        }
		        return GlobalVars.GlobalSubprojectSet;
		    }


		    //*********************************
		    public CategorySet GetGlobalCategorySet(bool bForceReload = false)
		    //*********************************
		    {
		        // CategorySet global getter. It loads every category on the first call or a forced
		        // reload.
		        if (GlobalVars.GlobalCategorySet == null | bForceReload)
		        {
		            CategorySet gts = new CategorySet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalCategorySet = gts;
		        }
		        return GlobalVars.GlobalCategorySet;
		    }


		    //*********************************
		    public InventorySet GetGlobalInventorySet(bool bForceReload = false)
		    //*********************************
		    {
		        // InventorySet global getter, built with the same check, load and publish steps.
		        if (GlobalVars.GlobalInventorySet == null | bForceReload)
		        {
		            InventorySet gts = new InventorySet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalInventorySet = gts;
		        }
		        return GlobalVars.GlobalInventorySet;
		    }


		    //*********************************
		    public PortfolioSet GetGlobalPortfolioSet(bool bForceReload = false)
		    //*********************************
		    {
		        // PortfolioSet global getter. It is not reachable through GetGlobalRecordSet, so
		        // callers use this method directly.
		        if (GlobalVars.GlobalPortfolioSet == null | bForceReload)
		        {
		            PortfolioSet gts = new PortfolioSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalPortfolioSet = gts;
		        }
		        return GlobalVars.GlobalPortfolioSet;
		    }


		    //*********************************
		    public ColumnSet GetGlobalColumnSet(bool bForceReload = false)
		    //*********************************
		    {
		        // ColumnSet global getter, with one extra step after loading.
		        if (GlobalVars.GlobalColumnSet == null | bForceReload)
		        {
		            ColumnSet gts = new ColumnSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();

		            // FillViewColumnToGuidDictionary runs after QueryAll and before the set is
		            // stored in GlobalVars. No caller of this getter ever receives a global
		            // ColumnSet that skipped this step.
		            gts.FillViewColumnToGuidDictionary();

		            GlobalVars.GlobalColumnSet = gts;
		        }
		        return GlobalVars.GlobalColumnSet;
		    }


		    //*********************************
		    public TimeOffReasonSet GetGlobalTimeOffReasonSet(bool bForceReload = false)
		    //*********************************
		    {
		        // TimeOffReasonSet global getter, mapped from "timeoffreasons".
		        if (GlobalVars.GlobalTimeOffReasonSet == null | bForceReload)
		        {
		            TimeOffReasonSet gts = new TimeOffReasonSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalTimeOffReasonSet = gts;
		        }
		        return GlobalVars.GlobalTimeOffReasonSet;
		    }

		    //*********************************
		    public TimeOffPolicySet GetGlobalTimeOffPolicySet(bool bForceReload = false)
		    //*********************************
		    {
		        // TimeOffPolicySet global getter. It is the only getter here that sets no
		        // sDbOrderBy, so rows come back in whatever order the set uses by default.
		        if (GlobalVars.GlobalTimeOffPolicySet == null | bForceReload)
		        {
		            TimeOffPolicySet gts = new TimeOffPolicySet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.QueryAll();
		            GlobalVars.GlobalTimeOffPolicySet = gts;
		        }
		        return GlobalVars.GlobalTimeOffPolicySet;
		    }

		    //*********************************
		    public VehicleSet GetGlobalVehicleSet(bool bForceReload = false)
		    //*********************************
		    {
		        // VehicleSet global getter. It loads all vehicles sorted by Name.
		        if (GlobalVars.GlobalVehicleSet == null | bForceReload)
		        {
		            VehicleSet gts = new VehicleSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalVehicleSet = gts;
		        }
		        return GlobalVars.GlobalVehicleSet;
		    }

		    //*********************************
		    public ExpenseAccountSet GetGlobalExpenseAccountSet(bool bForceReload = false)
		    //*********************************
		    {
		        // ExpenseAccountSet global getter, shared by the "banks" and "accounts" names in
		        // GetGlobalRecordSet.
		        if (GlobalVars.GlobalExpenseAccountSet == null | bForceReload)
		        {
		            ExpenseAccountSet gts = new ExpenseAccountSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalExpenseAccountSet = gts;
		        }
		        return GlobalVars.GlobalExpenseAccountSet;
		    }

		    //*********************************
		    public ExpenseTypeSet GetGlobalExpenseTypeSet(bool bForceReload = false)
		    //*********************************
		    {
		        // ExpenseTypeSet global getter. It loads all rows sorted by Name and caches them
		        // in GlobalVars until a forced reload or a clear.
		        if (GlobalVars.GlobalExpenseTypeSet == null | bForceReload)
		        {
		            ExpenseTypeSet gts = new ExpenseTypeSet(GlobalVars);

		            // Copy stuff into it.
		            gts.bReadOnly = true;
		            gts.sDbOrderBy = "[Name]";
		            gts.QueryAll();
		            GlobalVars.GlobalExpenseTypeSet = gts;
		        }
		        return GlobalVars.GlobalExpenseTypeSet;
		    }

		    #endregion

	}
}
