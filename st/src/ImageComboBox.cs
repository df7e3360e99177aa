/*
 * An owner-drawn, non-editable combo box whose items are TreeListItem objects. Each item is
 * indented 20 px per IndentLevel, followed by its image when it has one, and then its text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            if (e.Index < 0 || e.Index > Items.Count)
            {
                base.OnDrawItem(e);
                return;

            }
            // Every item must be a TreeListItem, because an item of any other type makes this cast
            // throw.
            TreeListItem ti = (TreeListItem)Items[e.Index];
            int nImageWidth = 0;
            // For example, IndentLevel 2 shifts the image and text 40 px to the right.
            int nIndent = ti.IndentLevel * 20;
            if (ti.Image != null)
            {
                e.Graphics.DrawImage(ti.Image, e.Bounds.Left + nIndent, e.Bounds.Top);
                nImageWidth = ti.Image.Width;
            }
            else
            {
                // An indented item without an image still reserves the width of the FOLDER_OPENED
                // image, so its text lines up with siblings that have icons.
                if (ti.IndentLevel > 0)
                {
                    Bitmap bmpIndent = Images.GetImageStatic(Images.FOLDER_OPENED) as Bitmap;
                    if (bmpIndent != null)
                    {
                        nImageWidth = bmpIndent.Width;
                    }
                }
            }
            e.Graphics.DrawString(ti.Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + nImageWidth + nIndent, e.Bounds.Top + 2);
            base.OnDrawItem(e);
        }
    }
}
