using System.Drawing;

namespace bc.Properties
{
	/// <summary>
	/// bc's image resources (the designer's Resources class). The images themselves are not in the
	/// repository, so each is a blank, transparent placeholder of the size the form draws it at:
	/// 16 px for the drop-down list entries, 32 px for the buttons on the main form.
	/// </summary>
	internal static class Resources
	{
		static Bitmap Blank(int nPixels)
		{
			var bmp = new Bitmap(nPixels, nPixels);
			using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Transparent);
			return bmp;
		}

		internal static Bitmap UserStatus { get { return Blank(32); } }
		internal static Bitmap camera { get { return Blank(32); } }
		internal static Bitmap user { get { return Blank(16); } }
		internal static Bitmap group { get { return Blank(16); } }
		internal static Bitmap project { get { return Blank(16); } }
		internal static Bitmap subproject { get { return Blank(16); } }
		internal static Bitmap task { get { return Blank(16); } }
		internal static Bitmap category { get { return Blank(16); } }
		internal static Bitmap folder { get { return Blank(16); } }
	}
}
