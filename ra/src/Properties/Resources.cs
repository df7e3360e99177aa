using System.Drawing;

namespace ra.Properties
{
    /// <summary>
    /// ra's images. It came without its .resx: each is a blank 16x16 placeholder.
    /// </summary>
    internal static class Resources
    {
        static Bitmap Blank() { return new Bitmap(16, 16); }

        internal static Bitmap AssyListBtn { get { return Blank(); } }
        internal static Bitmap FoldListBtn { get { return Blank(); } }
        internal static Bitmap PortListBtn { get { return Blank(); } }
        internal static Bitmap ProjListBtn { get { return Blank(); } }
        internal static Bitmap calendar { get { return Blank(); } }
        internal static Bitmap chart { get { return Blank(); } }
        internal static Bitmap grid { get { return Blank(); } }
        internal static Bitmap print { get { return Blank(); } }
        internal static Bitmap refresh { get { return Blank(); } }
        internal static Bitmap save { get { return Blank(); } }
        internal static Bitmap warning { get { return Blank(); } }
    }
}
