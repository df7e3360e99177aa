/*
 * Holds one home tile's text, image, tooltip, click function and id, plus its homepage, menu and
 * icon-type settings; the constructor defaults to both placements and MISC, and sets bVisible
 * true.
 */
namespace cysafen
{
	public class HomeIcon
	{
		public string sText;
		public string sImage;
		public string sToolTip;
		public string sClickFunction;
		public string sUniqueId;

		public bool bHomepage;
		public bool bMenus;
		public HomeIconLists.ICONTYPE nIconType;
		public bool bVisible = true;

		public HomeIcon(string text, string image, string tooltip, string clickfunction, string id,
			bool bAddToHomepage = true, bool bAddToMenus = true, HomeIconLists.ICONTYPE nType = HomeIconLists.ICONTYPE.MISC)
		{
			sText = text;
			sImage = image;
			sToolTip = tooltip;
			sClickFunction = clickfunction;
			bHomepage = bAddToHomepage;
			bMenus = bAddToMenus;
			nIconType = nType;
			bVisible = true;
			sUniqueId = id;
		}
	}
}
