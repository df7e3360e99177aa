/*
 * Wraps the InventoryBomItems table, whose rows link a parent InventoryID to a component InvItemID
 * with a Qty and an Order position. The constructor binds the adapter's select, insert, update and
 * delete commands; each Query method replaces SelectCommand with a filtered, Order-sorted query,
 * fills the set and returns the row count. The edit methods query first and then write through the
 * adapter, so they act only on rows the preceding query loaded. The two Order methods renumber all
 * lines of a parent or swap one line with its neighbour.
 */
using System;
using System.Data.OleDb;

namespace cysafen
{
    public class InventoryBomItemSet : BaseDataSet
    {
        public InventoryBomItemSet(GlobalVars gv) : base(gv)
        {
            sDbTable = "InventoryBomItems";

            // The default select returns every BOM line of every parent, sorted by Name and then
            // Order.
            SelectCommand = new OleDbCommand( "SELECT * FROM InventoryBomItems ORDER BY [InventoryBomItems].[Name], [InventoryBomItems].[Order]", Connection );
            SelectCommand.CommandTimeout = 30;
            DataAdapter.SelectCommand = SelectCommand;

            // OleDb binds ? placeholders by position, not by name, so the Parameters.Add calls
            // below must follow the column order of the SQL text exactly; GUID comes last because
            // it fills the WHERE clause.
            UpdateCommand = new OleDbCommand( "UPDATE InventoryBomItems SET [Modified] = ?, [InvItemID] = ?, [InventoryID] = ?, [Qty] = ?, [Order] = ? WHERE (GUID = ?)", Connection );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "InvItemID", OleDbType.VarWChar, 255, "InvItemID" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "InventoryID", OleDbType.VarWChar, 255, "InventoryID" ) );
            // Qty and Order are both bound as 4-byte integers.
            UpdateCommand.Parameters.Add( new OleDbParameter( "Qty", OleDbType.Integer, 4, "Qty" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "Order", OleDbType.Integer, 4, "Order" ) );
            UpdateCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

            InsertCommand = new OleDbCommand( "INSERT INTO InventoryBomItems ([GUID], [Created], [Modified], [InvItemID], [InventoryID], [Qty], [Order]) VALUES (?, ?, ?, ?, ?, ?, ?)", Connection );
            InsertCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Created", OleDbType.DBTimeStamp, 8, "Created" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Modified", OleDbType.DBTimeStamp, 8, "Modified" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "InvItemID", OleDbType.VarWChar, 255, "InvItemID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "InventoryID", OleDbType.VarWChar, 255, "InventoryID" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Qty", OleDbType.Integer, 4, "Qty" ) );
            InsertCommand.Parameters.Add( new OleDbParameter( "Order", OleDbType.Integer, 4, "Order" ) );

            DeleteCommand = new OleDbCommand( "DELETE FROM InventoryBomItems WHERE ([GUID] = ?)", Connection );
            DeleteCommand.Parameters.Add( new OleDbParameter( "GUID", OleDbType.VarWChar, 255, "GUID" ) );

            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;

        }

        protected override BaseDataSet CreateInstance()
        {
            // Gives the base class a fresh, empty set of this same type bound to the same
            // GlobalVars.
            return new InventoryBomItemSet( GlobalVars );
        }

        public int QueryByInventoryId( string sInventoryId )
        {
            string sSpecificClause = "";

            sSpecificClause += "InventoryID = ?";

            // Replaces SelectCommand, so any later Fill on this instance repeats this filtered
            // query until another Query method swaps it again.
            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE "
                + sSpecificClause + " ORDER BY [Order]", Connection );
            // A null id becomes an empty string, so the parameter always has a value and simply
            // matches no rows.
            SelectCommand.Parameters.AddWithValue( "InventoryID", sInventoryId ?? "" );
            DataAdapter.SelectCommand = SelectCommand;

            Fill();

            int nAffected = 0;
            System.Data.DataTable dataTable = Tables[sDbTable];
            // Returns 0 both when the query matched nothing and when no table was created.
            if( dataTable != null ) nAffected = dataTable.Rows.Count;

            return nAffected;
        }

        public int QueryByInventoryItemId( string sInventoryId, string sInvItemId )
        {
            string sSpecificClause = "";

            sSpecificClause += "InventoryID = ?";
            sSpecificClause += " AND ";
            sSpecificClause += "InvItemID = ?";

            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE "
                + sSpecificClause + " ORDER BY [Order]", Connection );
            // These values are added in the same order as the two placeholders, InventoryID first
            // and then InvItemID.
            SelectCommand.Parameters.AddWithValue( "InventoryID", sInventoryId ?? "" );
            SelectCommand.Parameters.AddWithValue( "InvItemID", sInvItemId ?? "" );
            DataAdapter.SelectCommand = SelectCommand;

            Fill();

            int nAffected = 0;
            System.Data.DataTable dataTable = Tables[sDbTable];
            if( dataTable != null ) nAffected = dataTable.Rows.Count;

            return nAffected;
        }

        public int QueryByInvItemIdOnly( string sInvItemId )
        {
            string sSpecificClause = "";

            sSpecificClause += "InvItemID = ?";

            SelectCommand = new OleDbCommand( "SELECT * FROM " + sDbTable + " WHERE "
                + sSpecificClause + " ORDER BY [Order]", Connection );
            SelectCommand.Parameters.AddWithValue( "InvItemID", sInvItemId ?? "" );
            DataAdapter.SelectCommand = SelectCommand;

            Fill();

            int nAffected = 0;
            System.Data.DataTable dataTable = Tables[sDbTable];
            if( dataTable != null ) nAffected = dataTable.Rows.Count;

            return nAffected;
        }

        public void UpdateQtyInventoryItem( string sInventoryId, string sInvItemId, double dQty )
        {
            // The early return means a missing parent/component pair is left alone, with no row
            // inserted.
            if( QueryByInventoryItemId( sInventoryId, sInvItemId ) == 0 ) return;

            SetValue( "Qty", dQty.ToString() );

            Update();
        }

        public void RemoveInventoryItem( string sInventoryId, string sInvItemId )
        {
            if( QueryByInventoryItemId( sInventoryId, sInvItemId ) == 0 ) return;

            System.Data.DataTable dataTable = Tables[sDbTable];
            if( dataTable == null ) return;
            if( dataTable.Rows.Count == 0 ) return;
            // Only the first matching row is deleted; if the same component appears twice under
            // one parent, the other rows stay.
            System.Data.DataRow drDb = dataTable.Rows[0];

            // bDeleting is raised only around the delete and the Update that saves it.
            bDeleting = true;
            drDb.Delete();
            Update();
            bDeleting = false;
       }

        /// <summary>
        /// Works on whatever table the last query loaded, in its current row order.
        /// </summary>
        public void ReorderItems()
        {
            System.Data.DataTable dataTable = Tables[sDbTable];
            if( dataTable == null ) return;
            if( dataTable.Rows == null ) return;
            if( dataTable.Rows.Count == 0 ) return;
            int nItems = dataTable.Rows.Count;

            for( int nRow = 0; nRow < nItems; nRow++ )
            {
                System.Data.DataRow drDb = dataTable.Rows[nRow];

                // Rows are renumbered 1..n in that order, so stored orders 2, 5, 9 become 1, 2, 3.
                drDb["Order"] = ( nRow + 1 ).ToString();
            }

            Update();
        }

        public void MoveItemUpDown( string sInventoryId, string sMoveItemId, bool bUp )
        {
            // A separate set is used so this instance's own loaded rows and SelectCommand stay as
            // they were.
            InventoryBomItemSet InventoryBomItemSet = new InventoryBomItemSet( this.GlobalVars );

            if( InventoryBomItemSet.QueryByInventoryId( sInventoryId ) == 0 ) return;

            System.Data.DataTable dataTable = InventoryBomItemSet.Tables["InventoryBomItems"];
            if( dataTable == null ) return;
            if( dataTable.Rows == null ) return;
            if( dataTable.Rows.Count == 0 ) return;
            int nItems = dataTable.Rows.Count;

            for( int nRow = 0; nRow < nItems; nRow++ )
            {
                System.Data.DataRow drDb = dataTable.Rows[nRow];
                string sInvItemId = drDb["InvItemID"].ToString();
                int nOrder = Globals.StringToLong( drDb["Order"].ToString() );

                if( String.Compare( sInvItemId, sMoveItemId, true /*bIgnoreCase*/ ) == 0 )
                {
                    // The matched row and its neighbour swap positions: with orders 1, 2, 3,
                    // moving the second row up gives it 1 and the first row gets 2.
                    if( bUp )
                    {
                        // The first row can't move up and the last can't move down; both cases
                        // return before anything is written.
                        if( 0 >= nRow ) return;
                        drDb["Order"] = ( nOrder - 1 ).ToString();
                        System.Data.DataRow drDbPrev = dataTable.Rows[nRow - 1];
                        drDbPrev["Order"] = ( nOrder ).ToString();
                    }
                    else
                    {
                        if( nRow >= ( nItems - 1 ) ) return;
                        drDb["Order"] = ( nOrder + 1 ).ToString();
                        System.Data.DataRow drDbNext = dataTable.Rows[nRow + 1];
                        drDbNext["Order"] = ( nOrder ).ToString();
                    }
                    // Only the first row whose InvItemID matches is moved.
                    break;
                }

            }

            // If no row matched, nothing was changed and this saves no edits.
            InventoryBomItemSet.Update();

        }

    }
}
