/*
 * Wraps an inventory recordset so that its text reports how many bill-of-materials items the
 * current inventory record has. A new InventoryBomItemSet is queried on every read of Text or
 * ToString. With no recordset it returns a fixed label.
 */
namespace cysafen
{
    public class InventoryBomProperty
    {
        public InventorySet Recordset;

        public InventoryBomProperty( InventorySet recordset )
        {
            this.Recordset = recordset;
        }

        public string Text
        {
            get
            {
                if( this.Recordset != null)
                {
                    string sInventoryGUID = this.Recordset.GetGUID();
                    InventoryBomItemSet bomSet = new InventoryBomItemSet( this.Recordset.GlobalVars);
                    // Every read runs a fresh query by the record's GUID; nothing is cached
                    // between reads.
                    int nCount = bomSet.QueryByInventoryId(sInventoryGUID);

                    if (nCount == 0)
                    {
                        return "No BOM Items";
                    }
                    else
                    if (nCount == 1)
                    {
                        return "1 BOM Item";
                    }
                    else
                    {
                        return nCount.ToString() + " BOM Items";
                    }
                }

                return "BOM Items";
            }
            // Assignments are ignored, because the text is always derived from the query.
            set
            {
            }
        }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
