/*
 * Holds one skin's identifier and the three preview colours for its ribbon, body and accent, all
 * filled by the constructor.
 */
using System.Drawing;

namespace st
{
	public struct SkinSwatchEntry
	{
		public string Id;
		public Color RibbonColor;
		public Color BodyColor;
		public Color AccentColor;
		public SkinSwatchEntry(string sId, Color ribbonColor, Color bodyColor, Color accentColor)
		{
			Id = sId;
			RibbonColor = ribbonColor;
			BodyColor = bodyColor;
			AccentColor = accentColor;
		}
	}
}
