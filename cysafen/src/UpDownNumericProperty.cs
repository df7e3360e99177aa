/*
 * Adds nothing to StringValueProperty except a distinct type.
 */
namespace cysafen
{
	public class UpDownNumericProperty : StringValueProperty
	{
		public UpDownNumericProperty(string sValue, string displaytext="") : base(sValue, displaytext)
		{ }
	}
}
