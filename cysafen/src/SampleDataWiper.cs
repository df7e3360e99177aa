using System;
using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// Removes the sample dataset: counts what is there, releases or deletes
    /// the real rows that reference it, deletes the sample rows themselves and
    /// refreshes the cached record sets. It never asks the user anything; the
    /// caller decides whether to detach or delete.
    /// </summary>
    public class SampleDataWiper
    {
        /// <summary>
        /// bMsAccess on this object selects the SQL date dialect and the form of the list-matching
        /// clause.
        /// </summary>
        GlobalVars GlobalVars;

        /// <summary>Every table that carries the SampleData marker, in no
        /// meaningful order.</summary>
        private static readonly string[] TABLES = new string[] {
            "Invoices", "Expenses", "Tasks", "InventoryBomItems",
            "ProjectTasks", "Subsystems", "Projects", "Inventory",
            "Categories", "ExpenseTypes", "TimeOff", "TimeOffReasons",
            "Clients", "DockLayouts", "SampleData" };

        /// <summary>(table, column, mode) for every column of a real row that
        /// may point at a sample record. Mode "A": the referencing row is
        /// always deleted. Mode "D": the row is deleted in DELETE mode and the
        /// column is NULLed in DETACH mode. Mode "C": the column is always
        /// NULLed.</summary>
        private static readonly string[][] REFS = new string[][] {
            new string[] {"Tasks", "ProjectID", "D"},
            new string[] {"Tasks", "SubsystemID", "D"},
            new string[] {"Tasks", "ProjectTaskID", "D"},
            new string[] {"Tasks", "ClientID", "C"},
            new string[] {"Tasks", "CategoryID", "C"},
            new string[] {"Tasks", "InvoiceID", "C"},
            new string[] {"Expenses", "ProjectUID", "D"},
            new string[] {"Expenses", "SubsystemID", "D"},
            new string[] {"Expenses", "ProjectTaskID", "D"},
            new string[] {"Expenses", "ClientUID", "C"},
            new string[] {"Expenses", "CategoryID", "C"},
            new string[] {"Expenses", "TypeID", "C"},
            new string[] {"Expenses", "InventoryID", "C"},
            new string[] {"Expenses", "InvoiceID", "C"},
            new string[] {"ProjectTasks", "ProjectID", "D"},
            new string[] {"ProjectTasks", "SubsystemID", "D"},
            new string[] {"ProjectTasks", "ClientID", "C"},
            new string[] {"ProjectTasks", "CategoryID", "C"},
            new string[] {"Subsystems", "ProjectUID", "A"},
            new string[] {"Subsystems", "ParentUID", "A"},
            new string[] {"Projects", "ClientID", "C"},
            new string[] {"Categories", "ProjectID", "C"},
            new string[] {"Categories", "SubsystemID", "C"},
            new string[] {"Inventory", "ReorderProjectID", "C"},
            new string[] {"Invoices", "ClientUID", "C"},
            new string[] {"Invoices", "ProjectUID", "C"},
            new string[] {"Invoices", "SubsystemUID", "C"},
            new string[] {"Invoices", "TaskUID", "C"},
            new string[] {"Invoices", "MilestoneUID", "C"},
            new string[] {"ExpenseTemplates", "ClientUID", "C"},
            new string[] {"ExpenseTemplates", "ProjectUID", "D"},
            new string[] {"ExpenseTemplates", "SubsystemID", "D"},
            new string[] {"ExpenseTemplates", "ProjectTaskID", "D"},
            new string[] {"ExpenseTemplates", "InventoryID", "C"},
            new string[] {"ExpenseTemplates", "CategoryID", "C"},
            new string[] {"ExpenseTemplates", "TypeID", "C"},
            new string[] {"Milestones", "ProjectID", "D"},
            new string[] {"Milestones", "SubsystemID", "D"},
            new string[] {"Milestones", "ClientID", "C"},
            new string[] {"Materials", "ProjectID", "D"},
            new string[] {"Materials", "ProjectTaskID", "D"},
            new string[] {"BillingRates", "ProjectID", "A"},
            new string[] {"BillingRates", "CategoryID", "A"},
            new string[] {"ProjectControl", "ProjectID", "A"},
            new string[] {"ProjectControl", "CategoryID", "A"},
            new string[] {"BarcodeReq", "ProjectID", "A"},
            new string[] {"BarcodeReq", "CategoryID", "A"},
            new string[] {"ResAllocation", "ProjectID", "A"},
            new string[] {"InventoryLocations", "InventoryID", "A"},
            new string[] {"InventoryBomItems", "InventoryID", "A"},
            new string[] {"InventoryBomItems", "InvItemID", "A"},
            new string[] {"TimeOff", "ReasonID", "C"},
            new string[] {"TimeOffPolicies", "ReasonID", "A"}
        };

        public SampleDataWiper(GlobalVars gv)
        {
            GlobalVars = gv;
        }

        /// <summary>
        /// The grace-window test, as an SQL fragment: true for a row whose
        /// [Modified] lies more than 60 minutes after its [Created] stamp,
        /// i.e. a row someone edited after it was inserted.
        /// </summary>
        private string SqlModifiedAfterGrace()
        {
            // 'n' is the Access interval code for minutes. The SQL Server branch spells it
            // "minute". Both branches must test the same 60-minute window.
            if (GlobalVars.bMsAccess)
            {
                // Strictly greater than. With Created 10:00, Modified 11:00 is not an edit and
                // 11:01 is.
                return "[Modified] > DateAdd('n', " + 60.ToString() + ", [Created])";
            }
            return "[Modified] > DATEADD(minute, " + 60.ToString() + ", [Created])";
        }

        /// <summary>Matches rows whose [Predecessors] or [Successors] list
        /// names a sample record.</summary>
        private string SqlLinksToSample()
        {
            // The same clause feeds Inspect's count and Wipe's repair query, so both select the
            // same ProjectTasks rows.
            return "(" + SampleData.SqlContains("[Predecessors]", GlobalVars.bMsAccess)
                + " OR " + SampleData.SqlContains("[Successors]", GlobalVars.bMsAccess) + ")";
        }

        /// <summary>Count rows matching a plain WHERE, via the standard
        /// server-side aggregate contract (see BaseDataSet.ExecuteSqlWithResult)</summary>
        private int CountWhere(string sTable, string sWhere)
        {
            BaseDataSet dbDataSet = new BaseDataSet(GlobalVars);
            string sResult = dbDataSet.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM [" + sTable + "] WHERE " + sWhere);
            int nCount;
            // A null, non-numeric or negative result counts as a failed query and is thrown, not
            // read as zero. Inspect does not catch it, so it reaches Inspect's or CheckExpiry's
            // caller.
            if (!Int32.TryParse((sResult ?? "").Trim(), out nCount) || nCount < 0)
            {
                throw new InvalidOperationException("Count query failed for " + sTable + ": " + sResult);
            }
            return nCount;
        }

        private void Run(string sSql)
        {
            BaseDataSet dbDataSet = new BaseDataSet(GlobalVars);
            // Any non-empty string returned counts as failure. Wipe's catch turns the exception
            // into sError.
            string sError = dbDataSet.ExecuteSql(sSql);
            if (!String.IsNullOrEmpty(sError))
            {
                throw new InvalidOperationException(sError);
            }
        }

        /// <summary>What an inspection of this database looks like right
        /// now - nothing is modified</summary>
        public SampleDataInspection Inspect()
        {
            SampleDataInspection inspection = new SampleDataInspection();
            // the SampleData table itself only holds the marker, so it is
            // not counted
            foreach (string sTable in TABLES)
            {
                // This skips the same table as the count loop in Wipe, so nSampleRows matches
                // Wipe's nRemoved for the same data.
                if (sTable == "SampleData")
                    continue;
                string sSampleFilter = SampleData.SqlIsSample("[GUID]");
                inspection.nSampleRows += CountWhere(sTable, sSampleFilter);
                // This is a subset of the rows counted just above, so nEditedRows never exceeds
                // nSampleRows.
                inspection.nEditedRows += CountWhere(sTable, sSampleFilter + " AND " + SqlModifiedAfterGrace());
            }
            // group references by table so a table with several columns
            // pointing at sample records (Tasks.ProjectID,
            // Tasks.SubsystemID, ...) is counted once per row, not once
            // per column
            Dictionary<string, List<string>> byTable = new Dictionary<string, List<string>>();
            foreach (string[] row in REFS)
            {
                if (!byTable.ContainsKey(row[0]))
                    byTable[row[0]] = new List<string>();
                // Tables come from REFS, not TABLES, so real tables such as Milestones or
                // BillingRates are included.
                byTable[row[0]].Add(row[1]);
            }
            foreach (KeyValuePair<string, List<string>> grouped in byTable)
            {
                List<string> columnClauses = new List<string>();
                foreach (string sColumn in grouped.Value)
                {
                    columnClauses.Add(SampleData.SqlIsSample("[" + sColumn + "]"));
                }
                // project tasks also link to sample tasks through their
                // predecessor/successor lists
                if (grouped.Key == "ProjectTasks")
                    columnClauses.Add(SqlLinksToSample());
                // Only real rows are counted. A real task whose ProjectID and SubsystemID are both
                // sample values adds 1, not 2.
                inspection.nReferencingRows += CountWhere(grouped.Key,
                    SampleData.SqlIsNotSample("[GUID]") + " AND (" + string.Join(" OR ", columnClauses) + ")");
            }
            return inspection;
        }

        /// <summary>
        /// Perform the DETACH or DELETE sweep. nRemoved receives the number
        /// of sample rows found; sets sError and returns false on any failure
        /// </summary>
        public bool Wipe(string sMode, out int nRemoved, out string sError)
        {
            nRemoved = 0;
            sError = "";
            try
            {
                // Only the exact, case-sensitive "DELETE" deletes "D" rows. Any other value,
                // including null, behaves as DETACH.
                bool bDelete = (sMode == "DELETE");
                foreach (string sTable in TABLES)
                {
                    if (sTable == "SampleData")
                        continue;
                    // Counted before anything is deleted, so this is the number of sample rows
                    // found, not a confirmed delete count.
                    nRemoved += CountWhere(sTable, SampleData.SqlIsSample("[GUID]"));
                }

                // release the billed flag on real tasks and expenses that
                // belong to a sample project, one UPDATE each
                Run("UPDATE [Tasks] SET [Billed] = 0 WHERE " + SampleData.SqlIsNotSample("[GUID]") + " AND " + SampleData.SqlIsSample("[ProjectID]"));
                // These must run before the REFS loop. In DETACH mode that loop NULLs
                // ProjectID/ProjectUID, and these WHERE clauses would then match nothing.
                Run("UPDATE [Expenses] SET [Billed] = 0 WHERE " + SampleData.SqlIsNotSample("[GUID]") + " AND " + SampleData.SqlIsSample("[ProjectUID]"));

                // One UPDATE/DELETE per (table, column) that may point at the
                // sample set, limited to real rows. "A" rows are always
                // deleted, "D" rows are deleted in DELETE mode; everything
                // else gets the column NULLed
                foreach (string[] target in REFS)
                {
                    // The GUID test keeps sample rows out of this step. They are removed whole in
                    // the final loop.
                    string sTargetWhere = SampleData.SqlIsSample("[" + target[1] + "]") + " AND " + SampleData.SqlIsNotSample("[GUID]");
                    // "C" columns are NULLed in both modes, so a real task that points at a sample
                    // client survives even in DELETE mode.
                    if (target[2] == "A" || (bDelete && target[2] == "D"))
                    {
                        Run("DELETE FROM [" + target[0] + "] WHERE " + sTargetWhere);
                    }
                    else
                    {
                        Run("UPDATE [" + target[0] + "] SET [" + target[1] + "] = NULL WHERE " + sTargetWhere);
                    }
                }

                // predecessor/successor GUID lists on real ProjectTasks that
                // named a sample task would keep dangling even after the
                // sample task itself goes - fix those up through the object
                // model
                ProjectTaskSet projTaskSet = new ProjectTaskSet(GlobalVars);
                // The query selects only real tasks whose lists name a sample task. A count of 0
                // skips the object-model pass.
                if (projTaskSet.QueryWhere(SampleData.SqlIsNotSample("[GUID]") + " AND " + SqlLinksToSample(), "") > 0)
                {
                    foreach (string sId in projTaskSet.GetRecordIds())
                    {
                        // Each id is loaded into its own set so one task's Update() does not carry
                        // another task's edits.
                        ProjectTaskSet editSet = new ProjectTaskSet(GlobalVars);
                        // A task that no longer loads as exactly one row is skipped without error.
                        if (editSet.QueryById(sId) != 1)
                            continue;
                        foreach (string sPredecessorId in editSet.GetPredecessorIds())
                        {
                            if (SampleData.IsSampleId(sPredecessorId))
                            {
                                editSet.RemovePredecessor(sPredecessorId);
                            }
                        }
                        foreach (string sSuccessorId in editSet.GetSuccessorIds())
                        {
                            if (SampleData.IsSampleId(sSuccessorId))
                            {
                                editSet.RemoveSuccessor(sSuccessorId);
                            }
                        }
                        // Update() runs once per task after both lists are trimmed.
                        editSet.Update();
                    }
                }

                // OrgObjects rows keyed to any sample record
                Run("DELETE FROM [OrgObjects] WHERE " + SampleData.SqlIsSample("[ObjectID]"));

                // Runs only after every real reference has been deleted or NULLed. "SampleData" is
                // included here, unlike in the counts, so its marker rows go too.
                foreach (string sTable in TABLES)
                {
                    Run("DELETE FROM [" + sTable + "] WHERE " + SampleData.SqlIsSample("[GUID]"));
                }
                // reload the global lists and mark every affected record
                // type as changed so cached copies are refreshed
                BaseDataSet dbDataSet = new BaseDataSet(GlobalVars);
                // true forces a reload of each global list so pickers stop offering deleted sample
                // records.
                dbDataSet.GetGlobalClientSet(true);
                dbDataSet.GetGlobalProjectSet(true);
                dbDataSet.GetGlobalSubprojectSet(true);
                dbDataSet.GetGlobalCategorySet(true);
                dbDataSet.GetGlobalInventorySet(true);
                dbDataSet.GetGlobalExpenseTypeSet(true);
                dbDataSet.GetGlobalTimeOffReasonSet(true);
                // This also covers record types that live only in REFS, such as MilestoneSet and
                // BillingRateSet, because their rows were changed or deleted above.
                dbDataSet.SetRecordTypeChanges(typeof(InvoiceSet));
                dbDataSet.SetRecordTypeChanges(typeof(ExpenseSet));
                dbDataSet.SetRecordTypeChanges(typeof(TaskSet));
                dbDataSet.SetRecordTypeChanges(typeof(InventoryBomItemSet));
                dbDataSet.SetRecordTypeChanges(typeof(ProjectTaskSet));
                dbDataSet.SetRecordTypeChanges(typeof(SubprojectSet));
                dbDataSet.SetRecordTypeChanges(typeof(ProjectSet));
                dbDataSet.SetRecordTypeChanges(typeof(InventorySet));
                dbDataSet.SetRecordTypeChanges(typeof(CategorySet));
                dbDataSet.SetRecordTypeChanges(typeof(ExpenseTypeSet));
                dbDataSet.SetRecordTypeChanges(typeof(TimeOffSet));
                dbDataSet.SetRecordTypeChanges(typeof(TimeOffReasonSet));
                dbDataSet.SetRecordTypeChanges(typeof(TimeOffPolicySet));
                dbDataSet.SetRecordTypeChanges(typeof(ClientSet));
                dbDataSet.SetRecordTypeChanges(typeof(DockLayoutsSet));
                dbDataSet.SetRecordTypeChanges(typeof(ExpenseTemplateSet));
                dbDataSet.SetRecordTypeChanges(typeof(MilestoneSet));
                dbDataSet.SetRecordTypeChanges(typeof(MaterialSet));
                dbDataSet.SetRecordTypeChanges(typeof(BillingRateSet));
                dbDataSet.SetRecordTypeChanges(typeof(ProjectControlSet));
                dbDataSet.SetRecordTypeChanges(typeof(BarcodeReqSet));
                dbDataSet.SetRecordTypeChanges(typeof(ResAllocationSet));
                dbDataSet.SetRecordTypeChanges(typeof(InventoryLocationSet));
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is kept. The caller gets false plus sError, never an exception.
                sError = ex.Message;
                return false;
            }
        }

        // ------------------------------------------------------------------
        // Expiry check. Returns what the caller should do next; it never
        // opens a form or asks the user anything itself. A KEEP choice is
        // never overridden here.
        // ------------------------------------------------------------------

        public SampleDataExpiryOutcome CheckExpiry(out SampleDataState State, out SampleDataInspection Insp)
        {
            Insp = null;
            // Insp stays null on every return before Inspect runs, so callers must check it before
            // use.
            State = SampleDataSet.ReadState(GlobalVars);
            if (!State.bExists)
                return SampleDataExpiryOutcome.None;
            // KEEP is tested before expiry, so an expired trial that the user chose to keep is
            // never inspected or wiped.
            if (State.bKeep)
                return SampleDataExpiryOutcome.Kept;
            if (!State.IsExpired())
                return SampleDataExpiryOutcome.Active;
            // expired trial: touched sample data needs a decision, anything
            // untouched is detached with no dialog at all
            Insp = Inspect();
            // Touched means edited samples or real rows pointing at them. Those are never removed
            // without the caller's decision.
            if (Insp.Touched())
                return SampleDataExpiryOutcome.NeedsDecision;
            string sError;
            int nRemoved;
            // DETACH is enough here because Touched() was false, so no real row references a
            // sample record.
            if (Wipe("DETACH", out nRemoved, out sError))
            {
                return SampleDataExpiryOutcome.AutoRemoved;
            }
            // A failed automatic removal falls back to asking. The error text is discarded, and
            // Insp still holds the inspection.
            return SampleDataExpiryOutcome.NeedsDecision;
        }
    }
}
