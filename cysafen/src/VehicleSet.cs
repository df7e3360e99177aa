/*
 * Configures BaseDataSet for the Vehicles table: its name column, a unique-name rule, an image,
 * display texts and a select query ordered by name. VerifyVehicleId reports whether a non-empty id
 * finds a record through GetVehicleSet.
 */
using System;
using System.Data.OleDb;

namespace cysafen
{
    public class VehicleSet : BaseDataSet
    {
        public VehicleSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "Vehicles";
            sDbNameColumn = "Name";
            bEnsureUniqueName = true; // make sure all new names unique when entered.
            sImageName = Images.RECORD_VEHICLE_ENABLED;
            sDisplayName = "Vehicle";
            sDisplayDesc = "Log mileage and expenses for a vehicle";
            sAllItems = "All categories";

            // The query loads every column of every vehicle sorted by name, waits up to 30
            // seconds, and is bound to the adapter that fills the set.
            SelectCommand = new OleDbCommand("SELECT * FROM Vehicles ORDER BY Name", Connection);
            SelectCommand.CommandTimeout = 30;
            this.DataAdapter.SelectCommand = SelectCommand;
        }

        /// <summary>
        /// Gives the base class a new VehicleSet that shares the same GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new VehicleSet(this.GlobalVars);
        }

        public bool VerifyVehicleId(string sVehicleId)
        {
            if (String.IsNullOrEmpty(sVehicleId))
	        {
                // A null or empty id is rejected without a lookup.
                return false;
	        }
            if (this.GetVehicleSet(sVehicleId, false) != null)
            {
                return true;
            }
            return false;
        }
    }

}
