using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace ra
{
    /// <summary>
    /// Print preview of a grid: the grid as shown, scaled to fit one landscape page.
    /// </summary>
    public static class PrintingDataGridViewProvider
    {
        public static void PrintPreview(DataGridView Grid)
        {
            Bitmap GridImage = new Bitmap(Math.Max(1, Grid.Width), Math.Max(1, Grid.Height));
            Grid.DrawToBitmap(GridImage, new Rectangle(0, 0, GridImage.Width, GridImage.Height));

            PrintDocument Doc = new PrintDocument();
            Doc.DefaultPageSettings.Landscape = true;
            Doc.DefaultPageSettings.Margins = new Margins(25, 25, 25, 25);
            Doc.PrintPage += (sender, e) =>
            {
                Rectangle r = e.MarginBounds;
                float fScale = Math.Min(1f, Math.Min((float)r.Width / GridImage.Width, (float)r.Height / GridImage.Height));
                e.Graphics.DrawImage(GridImage, r.X, r.Y, GridImage.Width * fScale, GridImage.Height * fScale);
            };

            using (PrintPreviewDialog Dialog = new PrintPreviewDialog { Document = Doc })
                Dialog.ShowDialog();
            GridImage.Dispose();
        }
    }
}
