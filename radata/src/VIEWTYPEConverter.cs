/*
 * Configures the inherited converter with seven view type names, from the bar chart to resource
 * alerts, using the properties image as the default image.
 */
using cysafen;

namespace radata
{
	public class VIEWTYPEConverter : StringsToIntTypeConverter
	{
		public VIEWTYPEConverter()
		{
			StringValues = new string[] {
				"Bar chart",
				"Task grid (task hierarchy)",
				"Task grid (resource hierarchy)",
				"Availability bar chart",
				"Resource requirements bar chart",
				"Resource requirements grid",
				"Resource alerts"
			};
			sDefaultImageName = Images.PROPERTIES_ENABLED;
		}
	}
}
