/*
 * Holds a skin's name, file path and its parsed CSS stylesheet.
 */
namespace st
{
	public class Skin
	{
		public string Name;
		public string FilePathname;
		public CssStyleSheet StyleSheet;
		public Skin()
		{
		}
	}
}
