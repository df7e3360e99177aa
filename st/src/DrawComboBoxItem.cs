/*
 * Paints TreeListItem values in DataGridView cells and in owner-drawn combo lists as an optional
 * image followed by vertically centred text. The item's own indents are used when asked for. The
 * static handlers are meant to be wired to CellPainting, DrawItem and MeasureItem, and the combo
 * handlers take the item as an extra parameter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public class DrawComboBoxItem
    {
        /// <summary>
        /// Clips to the cell while drawing and then restores ClipBounds. The image sits at
        /// ImageIndentPixels, or 2 pixels when indenting is off, and is centred vertically: a
        /// 16-pixel image in a 22-pixel cell starts 3 pixels down. Without indenting, the text
        /// starts after the image width plus 2, or at 0 with no image.
        /// </summary>
        public static void Draw(TreeListItem ComboBoxItem, Graphics g, Rectangle CellBounds, Rectangle ClipBounds, Font Font, Color ForeColor, bool bUseIndent)
        {
            if (ComboBoxItem == null)
            {
                return;
            }
            g.SetClip(CellBounds);
            int iImageWidth = 0;
            if (ComboBoxItem.Image != null)
            {
                Rectangle r = new Rectangle(CellBounds.Left + (bUseIndent ? ComboBoxItem.ImageIndentPixels : 2), CellBounds.Top + (CellBounds.Height - ComboBoxItem.Image.Height) / 2, ComboBoxItem.Image.Width, ComboBoxItem.Image.Height);
                iImageWidth = ComboBoxItem.Image.Width + 2;
                g.DrawImage(ComboBoxItem.Image, r);
            }
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            Rectangle TextBounds = CellBounds;
            // Offset moves the rectangle but keeps its width, so long text runs to the right and
            // is cut off by the cell clip.
            TextBounds.Offset(bUseIndent ? ComboBoxItem.TextIndentPixels : iImageWidth, 0);
            g.DrawString(ComboBoxItem.Text, Font, new SolidBrush(ForeColor), TextBounds, sf);
            g.SetClip(ClipBounds);
        }

        public static void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e == null || e.Value == null)
            {
                return;
            }
            // Only TreeListItem values are painted here. For other values Handled stays false and
            // default painting runs.
            if (e.Value is TreeListItem)
            {
                e.PaintBackground(e.ClipBounds, true);
                // Draws the borders and backgrounds but not the content foreground, which Draw
                // supplies. Handled then stops the default painting.
                e.Paint(e.ClipBounds, DataGridViewPaintParts.Border | DataGridViewPaintParts.ContentBackground | DataGridViewPaintParts.SelectionBackground);
                Draw((TreeListItem)e.Value, e.Graphics, e.CellBounds, e.ClipBounds, e.CellStyle.Font, e.CellStyle.ForeColor, false);
                e.Handled = true;
            }
        }

        public static void DataGridViewComboBoxControl_DrawItem(object sender, DrawItemEventArgs e, object obj)
        {
            // The background is drawn even for index -1, where there is no item to draw.
            e.DrawBackground();
            if (e.Index < 0)
            {
                return;
            }
            if (obj == null)
            {
                return;
            }
            if (obj is TreeListItem)
            {
                Draw((TreeListItem)obj, e.Graphics, e.Bounds, e.Bounds, e.Font, e.ForeColor, true);
            }
            else if (obj is string)
            {
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString((string)obj, e.Font, new SolidBrush(e.ForeColor), e.Bounds, sf);
            }
        }

        public static void DataGridViewComboBoxControl_MeasureItem(object sender, MeasureItemEventArgs e, object obj)
        {
            if (obj == null)
            {
                return;
            }
            string sText = "";
            if (obj is TreeListItem)
            {
                sText = ((TreeListItem)obj).Text;
            }
            else if (obj is string)
            {
                sText = (string)obj;
            }
            // Measures with a fixed 9-point Arial font whatever font the control uses. Objects
            // that are neither type measure as empty text, and a null object leaves the default
            // size.
            Size s = TextRenderer.MeasureText(e.Graphics, sText, new Font("Arial", 9));
            e.ItemWidth = s.Width;
            e.ItemHeight = s.Height;
        }
    }
}
