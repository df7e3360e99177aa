/*
 * Reads ContractModEmpls rows through the BaseDataSet adapter to find a user's labor rate on a
 * project. The constructor sets a SELECT over the whole table ordered by BeginDate. Query swaps in
 * a filtered SELECT and refills. QueryClientBillingRate runs Query on a separate instance, so this
 * instance's command and rows are left as they were, and then reads LaborRate from it.
 */
using System;
using System.Data;
using System.Data.OleDb;


using Renci.SshNet;

namespace cysafen
{
    class ContractModEmplSet : BaseDataSet
    {
        public ContractModEmplSet( GlobalVars gv ) : base( gv )
        {
            this.sDbTable = "ContractModEmpls";
            SelectCommand = new System.Data.OleDb.OleDbCommand( "SELECT * FROM ContractModEmpls ORDER BY BeginDate", this.Connection );
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = this.SelectCommand;
        }

        /// <summary>
        /// Returns a new ContractModEmplSet that shares this instance's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new ContractModEmplSet( this.GlobalVars );
        }

        public bool QueryClientBillingRate(
            ref double dRate,
            string sProjectID,
            string sUserID,
            System.DateTime StartTime,
            System.DateTime EndTime )
        {
            // dRate is zeroed first, so every false return leaves it at 0, including the ones for
            // a null or empty ID.
            dRate = 0;
            if ( ( sProjectID == null ) || ( sProjectID.Length <= 0 ) )
            {
                return false;
            }
            if ( ( sUserID == null ) || ( sUserID.Length <= 0 ) )
            {
                return false;
            }

            ContractModEmplSet ContractModEmplTable = new ContractModEmplSet( this.GlobalVars );
            ContractModEmplTable.Query( sProjectID, sUserID, StartTime, EndTime );

            // Only the row count decides success; the rate itself comes from GetValue on the
            // separate set.
            if ( ContractModEmplTable.GetNumRecords() > 0 )
            {
                dRate = Globals.StringToDouble( ContractModEmplTable.GetValue( "LaborRate" ) );
                return true;
            }

            return false;
        }

        public int Query(
            string sProjectID,
            string sUserID,
            System.DateTime StartTime,
            System.DateTime EndTime )
        {
            string sFromToClause = "";
            sFromToClause += "(";
            // Both bounds are compared against StartTime, so a row matches when its effective
            // range contains StartTime. For example, a range running from day 1 to day 31 matches
            // a StartTime on day 15.
            sFromToClause += "EffBeginDate <= " + Globals.BuildSQLQueryDateString( this.GlobalVars, StartTime, true );
            sFromToClause += " AND ";
            sFromToClause += "EffEndDate >= " + Globals.BuildSQLQueryDateString( this.GlobalVars, StartTime, true );
            sFromToClause += ")";

            string sQuery = "";
            sQuery += "ProjectID = ?";
            sQuery += " AND ";
            sQuery += "UserID = ?";
            sQuery += " AND ";
            sQuery += sFromToClause;

            // OleDb binds ? markers by position, so the two AddWithValue calls must stay in the
            // same order as ProjectID and UserID in the WHERE text.
            SelectCommand = new System.Data.OleDb.OleDbCommand( "SELECT * FROM ContractModEmpls WHERE " + sQuery, Connection );
            SelectCommand.Parameters.AddWithValue( "ProjectID", sProjectID ?? "" );
            SelectCommand.Parameters.AddWithValue( "UserID", sUserID ?? "" );
            DataAdapter.SelectCommand = SelectCommand;

            Fill();

            int nNumRecords = 0;
            // A table missing after Fill yields a count of 0 rather than an exception.
            DataTable Table = Tables["ContractModEmpls"];
            if ( Table != null )
            {
                nNumRecords = Table.Rows.Count;
            }

            return nNumRecords;
        }
    }
}
