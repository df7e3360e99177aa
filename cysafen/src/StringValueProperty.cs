/*
 * Wraps a string value with an optional display label; Text shows the label when it is non-empty,
 * otherwise the value, while setting Text always changes the value.
 */
namespace cysafen
{
	public class StringValueProperty
	{
		public string sValue = "";
		public string sDisplayText = "";

		public StringValueProperty(string s, string displaytext="")
		{
			sValue = s;
			sDisplayText = displaytext;
		}

		public virtual string Text
		{
			get
			{
				if(!string.IsNullOrEmpty(sDisplayText))
				{
					return sDisplayText;
				}
				return sValue;
			}
			set
			{
				sValue = value;
			}
		}
		public override string ToString()
		{
			return Text;
		}
	}
}
