/*
 * Wraps an inventory recordset so that its text lists the current record's stock locations with
 * their quantities. A new InventoryLocationSet is queried on every read of Text or ToString. With
 * no recordset it returns a fixed label.
 */
using System;
using System.Data;

namespace cysafen
{
    public class InventoryLocationsProperty
    {
        public InventorySet Recordset;

        public InventoryLocationsProperty( InventorySet recordset )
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

                    InventoryLocationSet locationsSet = new InventoryLocationSet( this.Recordset.GlobalVars);
                    // A zero count gives a fixed message; any other count builds the list from the
                    // loaded rows.
                    if (locationsSet.QueryByInventoryId(sInventoryGUID) == 0)
                    {
                        return "No Locations";
                    }
                    else
                    {
                        string sLocations = "";

                        DataTable table = locationsSet.Tables[locationsSet.sDbTable];
                        if (table != null)
                        {
                            for (int i = 0; i < table.Rows.Count; i++)
                            {
                                DataRow row = table.Rows[i];
                                string sGUID = row["GUID"].ToString();
                                string sLocation = row["Location"].ToString();
                                string sLocationQty = row["Qty"].ToString();

                                // Rows with a blank location are skipped. If every row is blank,
                                // or the table is missing, an empty string is returned rather than
                                // "No Locations".
                                if (!string.IsNullOrEmpty(sLocation.Trim()))
                                {
                                    if( !string.IsNullOrEmpty(sLocations) ) // this is not the first location
                                    {
                                        sLocations += ", ";
                                    }
                                    sLocations += sLocation.Trim();
                                    // Each entry is the trimmed location followed by its quantity
                                    // in parentheses, so two rows give "Shelf A(3), Bin 2(5)".
                                    sLocations += "(" + sLocationQty.Trim() + ")";

                                }
                            }
                        }

                        return sLocations;
                    }
                }

                return "Locations";
            }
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
