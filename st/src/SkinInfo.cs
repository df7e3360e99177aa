/*
 * Holds only a skin's name and file path, without stylesheet.
 */
namespace st
{
	public class SkinInfo
	{
		public string Name;
		public string FilePathname;
		public SkinInfo()
		{
		}
	}
}
