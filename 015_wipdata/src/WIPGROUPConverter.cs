using System;

namespace wipdata
{
	public class WIPGROUPConverter : cysafen.StringsToIntTypeConverter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public WIPGROUPConverter() : base()
		{
			// Strings and values
			StringValues = new string[]   { "Work In Progress", "Employee Status",  "Employees On Jobs", "Assy Lines", "Top Jobs", "Upcoming jobs" };

			// Cell-based image display
			sDefaultImageName = cysafen.Images.PROPERTIES_ENABLED;
		}
	}
}
