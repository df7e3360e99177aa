/*
 * Configures the inherited converter with five time period names, and an Auto-select entry
 * standing for unknown values with the value -1.
 */
using cysafen;

namespace radata
{
	public class TIMEPERIODConverter : StringsToIntTypeConverter
	{
		public TIMEPERIODConverter()
		{
			StringValues = new string[] { "Days", "Weeks", "Months", "Quarters", "Years" };
			sDefaultImageName = Images.CALENDAR_ENABLED;
			sUnknownValueName = "Auto-select";
			nUnknownValue = -1;
			bAddUnknowValueToValueList = true;
		}
	}
}
