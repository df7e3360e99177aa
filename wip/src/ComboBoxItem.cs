using System.Drawing;
using cysafen;

namespace wip
{
    /// <summary>
    /// A list item with an image and an indent, as wip fills its combo boxes; a TreeListItem so
    /// st's ImageComboBox draws it.
    /// </summary>
    public class ComboBoxItem : TreeListItem
    {
        public ComboBoxItem(string sText, object Value, Image Img, int nIndent) : base(sText, Value, Img, nIndent)
        {
        }
    }
}
