/*
 * Maps the WorkOrders table to a data set whose default query loads every row sorted by Name. The
 * constructor turns on bEnsureUniqueName with Name as the name column,
 * GetReservedKeywordCheckFields lists Name for the reserved-keyword check, and CreateInstance
 * returns a fresh copy sharing the same GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace cysafen
{
    public class WorkOrderSet : BaseDataSet
    {
        public WorkOrderSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "WorkOrders";
            sDbNameColumn = "Name";
            bEnsureUniqueName = true;

            SelectCommand = new OleDbCommand("SELECT * FROM WorkOrders ORDER BY Name", Connection);

            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new WorkOrderSet(GlobalVars);
        }

        protected override List<String> GetReservedKeywordCheckFields()
        {
            return new List<String> { "Name" };
        }

    }
}
