using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// A ListView column drawn as push buttons, one a row, labelled with the sub-item's text; an
    /// empty text draws no button. The click goes to ListViewColumn.Click via the extender.
    /// </summary>
    public class ListViewButtonColumn : ListViewColumn
    {
        public ListViewButtonColumn(int columnIndex)
            : base(columnIndex)
        {
            FixedWidth = true;
        }

        /// <summary>True: the button keeps the width of its text; false: it fills the cell.</summary>
        public bool FixedWidth { get; set; }

        public override void Draw(DrawListViewSubItemEventArgs e)
        {
            if (e.Item.Selected)
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            else
                e.DrawBackground();

            string sText = e.SubItem != null ? e.SubItem.Text : "";
            if (string.IsNullOrEmpty(sText))
                return;

            Font font = Font ?? e.SubItem.Font;
            Rectangle r = e.Bounds;
            if (FixedWidth)
            {
                Size sz = TextRenderer.MeasureText(sText, font);
                r.Width = System.Math.Min(r.Width, sz.Width + 8);
            }
            r.Inflate(-1, -1);
            if (r.Width > 0 && r.Height > 0)
                ButtonRenderer.DrawButton(e.Graphics, r, sText, font, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
        }
    }
}
