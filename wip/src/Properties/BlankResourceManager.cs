using System.Drawing;
using System.Globalization;
using System.Resources;

namespace wip.Properties {
    /// <summary>
    /// wip came without its .resx: every image of Resources is a blank 16x16 placeholder.
    /// </summary>
    internal sealed class BlankResourceManager : ResourceManager {
        public override object GetObject(string name, CultureInfo culture) {
            return new Bitmap(16, 16);
        }
    }
}
