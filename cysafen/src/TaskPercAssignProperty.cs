/*
 * Exposes a ProjectTaskSet's assigned-user percent or hours as text, picking which by the column
 * name given at construction. Reads return an empty string when the recordset is null, isn't a
 * ProjectTaskSet, or the column matches neither name; writes are then ignored.
 */
using System.Data.SqlClient;

namespace cysafen
{
	public class TaskPercAssignProperty : RecordsetValueProperty
	{
		public TaskPercAssignProperty(BaseDataSet RecordSet, string sDbCol) : base(RecordSet,sDbCol)
		{
		}

		public override string Text 
		{
			// Get() 
			get 
			{
				if ( Recordset != null )
				{
					if ( Recordset is ProjectTaskSet )
					{
						// The column name comparison is exact and case-sensitive, so any other
						// spelling falls through.
						if ( sDbColumn == "AssignPercent_Property" )
							return ((ProjectTaskSet)Recordset).GetAssignedUserPercentAsString();
						else if ( sDbColumn == "AssignHours_Property" )
							return ((ProjectTaskSet)Recordset).GetAssignedUserHoursAsString();
					}
				}

				return "";
			} 
 
			// Set() 
			set 
			{
				if ( Recordset != null )
				{
					if ( Recordset is ProjectTaskSet )
					{
						if ( sDbColumn == "AssignPercent_Property" )
							((ProjectTaskSet)Recordset).SetAssignedUserPercent(value, "", -1);
						else if ( sDbColumn == "AssignHours_Property" )
							((ProjectTaskSet)Recordset).SetAssignedUserHours(value, "", -1);
					}
				}
			}
		} // Text()
	} // TaskPercAssignProperty class
} // cysafen namespace
