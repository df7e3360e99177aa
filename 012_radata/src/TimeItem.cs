/*
 * Two converters supply fixed display lists, one for view types and one for time periods, each
 * with a default image. The time-period converter also adds an "Auto-select" entry held as -1.
 */
namespace radata {
	public class VIEWTYPEConverter : cysafen.StringsToIntTypeConverter {
		public VIEWTYPEConverter() {
			StringValues = new string[]
				{
					"Bar chart",
					"Task grid (task hierarchy)",
					"Task grid (resource hierarchy)",
					"Availability bar chart",
					"Resource requirements bar chart",
					"Resource requirements grid",
					"Resource alerts"
				};
			sDefaultImageName = cysafen.Images.PROPERTIES_ENABLED;
		} // VIEWTYPEConverter() constructor
	} // public class VIEWTYPEConverter

	public class TIMEPERIODConverter : cysafen.StringsToIntTypeConverter {
		public TIMEPERIODConverter() {
			StringValues = new string[]
				{
					"Days",
					"Weeks",
					"Months",
					"Quarters",
					"Years"
				};
			sDefaultImageName = cysafen.Images.CALENDAR_ENABLED;

			// -1 lies outside the array's 0 to 4 positions, so "Auto-select" cannot collide with a
			// period entry.
			sUnknownValueName = "Auto-select";
			nUnknownValue = -1;
			bAddUnknowValueToValueList = true;
		} // TIMEPERIODConverter() constructor
	} // public class TIMEPERIODConverter
} // namespace radata
