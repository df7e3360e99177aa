using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// A strip of file tiles: a picture file shows as its thumbnail, any other file as a document
    /// picture, each with its file name under it. The files are FilePreviewPaths when it holds any,
    /// otherwise the comma-separated sPathnames (empty entries skipped, so an index counts the
    /// files only). SelectedIndex marks one tile. A click or double click on a tile selects it and
    /// raises FileClick or FileDoubleClick with the file's path and index.
    /// </summary>
    public class FilePreviewUserControl : UserControl
    {
        public ArrayList FilePreviewPaths = new ArrayList();
        public string sPathnames = "";
        public int SelectedIndex = -1;

        public event EventHandler<FilePreviewMouseEventArgs> FileClick;
        public event EventHandler<FilePreviewMouseEventArgs> FileDoubleClick;

        private const int TILE_SIZE = 96;
        private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };
        private readonly FlowLayoutPanel TilePanel = new FlowLayoutPanel();
        private readonly List<string> Paths = new List<string>();

        public FilePreviewUserControl()
        {
            TilePanel.Dock = DockStyle.Fill;
            TilePanel.AutoScroll = true;
            TilePanel.WrapContents = false;
            TilePanel.FlowDirection = FlowDirection.LeftToRight;
            Controls.Add(TilePanel);
        }

        public void Rebuild()
        {
            TilePanel.SuspendLayout();
            foreach (Control c in TilePanel.Controls) c.Dispose();
            TilePanel.Controls.Clear();
            Paths.Clear();
            if (FilePreviewPaths != null && FilePreviewPaths.Count > 0)
            {
                foreach (object o in FilePreviewPaths) if (!string.IsNullOrEmpty(o as string)) Paths.Add((string)o);
            }
            else
            {
                foreach (string s in (sPathnames ?? "").Split(',')) if (!string.IsNullOrEmpty(s)) Paths.Add(s);
            }
            for (int idx = 0; idx < Paths.Count; idx++)
            {
                TilePanel.Controls.Add(BuildTile(Paths[idx], idx));
            }
            TilePanel.ResumeLayout();
        }

        private Control BuildTile(string sPathname, int idx)
        {
            var tile = new Panel { Size = new Size(TILE_SIZE, TILE_SIZE + 20), Margin = new Padding(4), Tag = idx };
            tile.BackColor = idx == SelectedIndex ? SystemColors.Highlight : SystemColors.Control;
            var pic = new PictureBox { Bounds = new Rectangle(2, 2, TILE_SIZE - 4, TILE_SIZE - 4), SizeMode = PictureBoxSizeMode.Zoom, Image = LoadThumbnail(sPathname) };
            var label = new Label { Bounds = new Rectangle(0, TILE_SIZE, TILE_SIZE, 20), Text = Path.GetFileName(sPathname), TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true };
            label.ForeColor = idx == SelectedIndex ? SystemColors.HighlightText : SystemColors.ControlText;
            foreach (Control c in new Control[] { tile, pic, label })
            {
                c.MouseClick += (sender, e) => OnTileMouse(idx, e, false);
                c.MouseDoubleClick += (sender, e) => OnTileMouse(idx, e, true);
            }
            tile.Controls.Add(pic);
            tile.Controls.Add(label);
            return tile;
        }

        /// <summary>
        /// A copy of the picture, so the file is not held open; a file that is not a picture or
        /// cannot be read gets the document picture.
        /// </summary>
        private static Image LoadThumbnail(string sPathname)
        {
            string sExt = Path.GetExtension(sPathname ?? "").ToLowerInvariant();
            if (Array.IndexOf(PictureExtensions, sExt) >= 0 && File.Exists(sPathname))
            {
                try
                {
                    using (var bmp = new Bitmap(sPathname)) return new Bitmap(bmp);
                }
                catch (Exception)
                {
                }
            }
            return Images.GetImageStatic(Images.DOCUMENT_ENABLED);
        }

        private void OnTileMouse(int idx, MouseEventArgs e, bool bDoubleClick)
        {
            if (idx < 0 || idx >= Paths.Count) return;
            SetSelectedTile(idx);
            var args = new FilePreviewMouseEventArgs(e, Paths[idx], idx);
            if (bDoubleClick) FileDoubleClick?.Invoke(this, args);
            else FileClick?.Invoke(this, args);
        }

        private void SetSelectedTile(int idx)
        {
            SelectedIndex = idx;
            foreach (Control tile in TilePanel.Controls)
            {
                bool bSelected = (int)tile.Tag == idx;
                tile.BackColor = bSelected ? SystemColors.Highlight : SystemColors.Control;
                foreach (Control c in tile.Controls) if (c is Label) c.ForeColor = bSelected ? SystemColors.HighlightText : SystemColors.ControlText;
            }
        }
    }
}
