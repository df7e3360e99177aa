// Stand-in for the ribbon control library: the theme and its colour table. The ribbon paints with
// these public Color fields; st's skins set them by name (Skins.ApplyToRibbon, Form1.SetupRibbonImages).
using System.Drawing;

namespace System.Windows.Forms.Extras.Classes
{
	public class RibbonTheme
	{
		public RibbonColorTable RendererColorTable { get; set; } = new RibbonColorTable();
	}

	public class RibbonColorTable
	{
		// backgrounds
		public Color RibbonBackground = Color.FromArgb(243, 243, 243);
		public Color TabActiveBackground = Color.White;
		public Color PanelBackground = Color.White;
		public Color OrbBackground = Color.FromArgb(43, 87, 154);
		// borders and separators
		public Color TabBorder = Color.FromArgb(212, 212, 212);
		public Color PanelBorder = Color.FromArgb(212, 212, 212);
		public Color PanelSeparator = Color.FromArgb(225, 225, 225);
		public Color ButtonBorderHover = Color.FromArgb(164, 206, 249);
		// text
		public Color TabText = Color.FromArgb(68, 68, 68);
		public Color PanelText = Color.FromArgb(102, 102, 102);
		public Color ButtonText = Color.FromArgb(38, 38, 38);
		public Color OrbText = Color.White;
		// hover and checked states
		public Color ButtonHoverBackground = Color.FromArgb(205, 230, 247);
		public Color ButtonCheckedBackground = Color.FromArgb(197, 222, 240);
		public Color TabHoverBackground = Color.FromArgb(232, 239, 247);
		// the orb menu (painted in OrbDropDownBack)
		public Color OrbDropDownNorthA = Color.White;
		public Color OrbDropDownNorthB = Color.White;
		public Color OrbDropDownNorthC = Color.White;
		public Color OrbDropDownNorthD = Color.White;
		public Color OrbDropDownSouthC = Color.White;
		public Color OrbDropDownSouthD = Color.White;
		public Color OrbDropDownBack = Color.White;
	}
}
