using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{

    internal static class GdiHelpers
    {
        // Returns a rounded rect GraphicsPath of bounds with radius
        // corners
        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            // The caller owns the returned path and must dispose it.
            GraphicsPath path = new GraphicsPath();
			
			// don't bother trying to round anything if the radius would be pointless
			// zero or negative
            if (radius <= 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // Corner arcs are laid out in a d-by-d box, so radius 4 gives an 8x8 box per corner; a
            // radius over half the width or height makes the arcs overlap.
            int d = radius * 2;
            Rectangle arc = new Rectangle(bounds.Location, new Size(d, d));

            // Arcs run clockwise from the top-left corner (180, 270, 0, 90 degrees) so the closed
            // figure has no crossing edges.
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - d;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - d;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        // Overload that only rounds the masked corners: bTopLeft, bTopRight,
        // bBottomRight, bBottomLeft. An unmasked corner is
        // drawn square. radius <= 0 rounds nothing and returns the plain
        // rectangle path.
        public static GraphicsPath RoundedRect(Rectangle bounds, int radius,
                                               bool bTopLeft, bool bTopRight,
                                               bool bBottomRight, bool bBottomLeft)
        {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            int d = radius * 2;
            int l = bounds.Left;
            int t = bounds.Top;
            int r = bounds.Right;
            int b = bounds.Bottom;

            // A square corner adds a zero-length line so the path still passes through the exact
            // corner point before the next edge.
            if (bTopLeft) path.AddArc(l, t, d, d, 180, 90);
            else path.AddLine(l, t, l, t);

            // Each edge starts or stops radius short of a rounded corner so it meets that corner's
            // arc.
            path.AddLine(bTopLeft ? l + radius : l, t,
                         bTopRight ? r - radius : r, t);

            if (bTopRight) path.AddArc(r - d, t, d, d, 270, 90);
            else path.AddLine(r, t, r, t);

            path.AddLine(r, bTopRight ? t + radius : t,
                         r, bBottomRight ? b - radius : b);

            if (bBottomRight) path.AddArc(r - d, b - d, d, d, 0, 90);
            else path.AddLine(r, b, r, b);

            path.AddLine(bBottomRight ? r - radius : r, b,
                         bBottomLeft ? l + radius : l, b);

            if (bBottomLeft) path.AddArc(l, b - d, d, d, 90, 90);
            else path.AddLine(l, b, l, b);

            path.AddLine(l, bBottomLeft ? b - radius : b,
                         l, bTopLeft ? t + radius : t);

            path.CloseFigure();
            return path;
        }
    }

    // ----- the shared visual primitive ----------------------------------
    // One renderer for a skin tile; a null skin id draws the "no skin" arm.
    public class SkinTileControl : Panel
    {
        // swatch and bounds sizes derived from many attempts of
        // trial and error
        private const int SWATCH_WIDTH = 60;
        private const int SWATCH_HEIGHT = 42;
        private const int SWATCH_RADIUS = 4;
        private const int TILE_RADIUS = 4;

        private static readonly Color ACTIVE_BORDER =
            ColorTranslator.FromHtml("#6366f1");
        private static readonly Color HOVER_BORDER =
            Color.FromArgb(0xaa, 0xaa, 0xaa);
        private static readonly Color SWATCH_BORDER =
            Color.FromArgb(0xbb, 0xbb, 0xbb);
        private static readonly Color LABEL_COLOR =
            Color.FromArgb(0x33, 0x33, 0x33);

        public string SkinId { get; }
        public string TileLabel { get; }
        public bool IsActive { get; set; }
        public SkinSwatchEntry? PreviewColors { get; set; }

        private bool bHover;

        public SkinTileControl(string sSkinId, string sLabel)
        {
            SkinId = sSkinId;
            TileLabel = sLabel;
            Size = new Size(76, 70);
            Margin = new Padding(5);
            Cursor = Cursors.Hand;
            DoubleBuffered = true;
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            bHover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            bHover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Parent?.BackColor ?? SystemColors.Control);

            // The swatch is centered horizontally: (76 - 60) / 2 = 8 pixels in from each side on
            // the default tile width.
            Rectangle swatch = new Rectangle((Width - SWATCH_WIDTH) / 2, 4,
                                             SWATCH_WIDTH, SWATCH_HEIGHT);
            
            // Shrinking by one pixel keeps the right and bottom outline strokes inside the swatch
            // area.
            Rectangle swatchRect = new Rectangle(swatch.X, swatch.Y,
                                                 swatch.Width - 1, swatch.Height - 1);

            // "No skin" arm: hatched swatch with a ✕, fixed gray;
            // never tinted, since it's a "no selection" affordance
            // rather than a theme preview
            if (SkinId == null)
            {
                using (GraphicsPath swatchPath = GdiHelpers.RoundedRect(swatchRect, SWATCH_RADIUS))
                {
                    using (Brush hatch = new HatchBrush(HatchStyle.WideDownwardDiagonal,
                                      Color.FromArgb(0xd0, 0xd0, 0xd0),
                                      Color.FromArgb(0xf0, 0xf0, 0xf0)))
                        g.FillPath(hatch, swatchPath);
                }

                // The Font is created on every paint and never disposed.
                TextRenderer.DrawText(g, "✕", new Font("Segoe UI", 14, FontStyle.Bold),
                    swatch, Color.FromArgb(0x88, 0x88, 0x88),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            else
            {
                // Honors the caller's PreviewColors, falling back to
                // the table's colors when unset
                SkinSwatchEntry sw = PreviewColors ?? SkinSwatchColors.GetColors(SkinId);

                // Third strips: ribbon band across the top, body panel across
                // the middle, accent tab strip across the bottom. The ribbon band
                // rounds only the top corners, the tab strip only the bottom ones
                int strip = swatchRect.Height / 3;
                // With swatchRect height 41, strip = 13, so ribbon and body are 13 high and the
                // tab strip takes the remaining 15, absorbing the integer division remainder.
                Rectangle ribbon = new Rectangle(swatchRect.Left, swatchRect.Top,
                                                 swatchRect.Width, strip);
                Rectangle body = new Rectangle(swatchRect.Left, swatchRect.Top + strip,
                                               swatchRect.Width, strip);
                Rectangle tabStrip = new Rectangle(swatchRect.Left, swatchRect.Top + (strip * 2),
                                                   swatchRect.Width, swatchRect.Height - (strip * 2));

                using (GraphicsPath ribbonPath = GdiHelpers.RoundedRect(ribbon, SWATCH_RADIUS, true, true, false, false))
                {
                    using (Brush brush = new SolidBrush(sw.RibbonColor))
                        g.FillPath(brush, ribbonPath);
                }

                using (Brush brush = new SolidBrush(sw.BodyColor))
                    g.FillRectangle(brush, body);

                using (GraphicsPath tabPath = GdiHelpers.RoundedRect(tabStrip, SWATCH_RADIUS, false, false, true, true))
                {
                    using (Brush brush = new SolidBrush(sw.AccentColor))
                        g.FillPath(brush, tabPath);
                }
            }

            // thin outline drawn inset against borders 
            using (Pen swatchBorder = new Pen(SWATCH_BORDER))
            using (GraphicsPath swatchPath = GdiHelpers.RoundedRect(swatchRect, SWATCH_RADIUS))
                g.DrawPath(swatchBorder, swatchPath);

            Rectangle labelRect = new Rectangle(0, swatch.Bottom + 4, Width, 16);
            // The label band sits 4 pixels under the swatch; long names are cut with an ellipsis
            // rather than wrapping.
            TextRenderer.DrawText(g, TileLabel, new Font("Segoe UI", 7.5f), 
                labelRect, LABEL_COLOR,
                TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter
            );

            // tile border: accent when active, gray on hover, otherwise
            // blended into the parent's background
            Color borderColor = IsActive ? ACTIVE_BORDER : (bHover ? HOVER_BORDER : Parent?.BackColor ?? BackColor);
            // Width - 3 and Height - 3 keep the 2-pixel pen inside the client area so the border
            // isn't clipped.
            using (Pen border = new Pen(borderColor, 2))
            using (GraphicsPath borderPath = GdiHelpers.RoundedRect(
                new Rectangle(1, 1, Width - 3, Height - 3), TILE_RADIUS)
)
                g.DrawPath(border, borderPath);
        }
    }

    // Borderless popup with one tile per skin plus a "Remove Skin" tile,
    // anchored below a ribbon item
    public class SkinPickerForm : Form
    {
        private const int COLUMNS = 4;
        private const int PANEL_RADIUS = 6;

        // sSkinId when chosen; null = "No skin"
        public event Action<string> SkinChosen;

        public SkinPickerForm(string sCurrentSkinId)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // gray shows around the grid as a 1px border
            BackColor = Color.FromArgb (0xcc, 0xcc, 0xcc);

            TableLayoutPanel grid = new TableLayoutPanel
            {
                ColumnCount = COLUMNS,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(7),
                BackColor = Color.White,
            };

            for (int i = 0; i < COLUMNS; i++)
                grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // The "Remove Skin" tile always comes first and carries a null id; AddTile never marks
            // it active.
            AddTile(grid, null, "Remove Skin", sCurrentSkinId, null);

            foreach (SkinInfo info in Skins.EnumerateSkins())
            {
                // Every skin is loaded at construction just to read its preview colors, so opening
                // cost grows with the number of skins.
                Skin skin = Skins.LoadSkin(info.FilePathname);
                AddTile(grid, info.Name, SkinNames.GetLabel(info.Name), sCurrentSkinId,
                    Skins.GetPreviewColors(skin));
            }

            Controls.Add(grid);
            // The 1-pixel offset plus the +2 in ClientSize leaves the form's gray BackColor
            // showing as a border on every side.
            grid.Location = new Point(1, 1);
            // Forces layout so PreferredSize reflects all tiles before the form is sized.
            grid.PerformLayout();
            ClientSize = new Size(grid.PreferredSize.Width + 2, grid.PreferredSize.Height + 2);

            // The region is built from the final size, so it has to come after ClientSize is set;
            // resizing later would not reshape it.
            Region = new Region(GdiHelpers.RoundedRect(new Rectangle(0, 0, Width, Height), PANEL_RADIUS));
            // Clicking anywhere outside the popup deactivates it and closes it, so it acts like a
            // dropdown.
            Deactivate += (s, e) => Close();
        }

        private void AddTile(TableLayoutPanel Grid, string sSkinId, string sLabel, string sCurrentSkinId, SkinSwatchEntry? PreviewColors)
        {
            SkinTileControl tile = new SkinTileControl(sSkinId, sLabel);
            tile.PreviewColors = PreviewColors;
            // The active check ignores case, matching the table lookup; a null current id marks no
            // tile active.
            tile.IsActive = sSkinId != null &&
                string.Compare(sSkinId, sCurrentSkinId, StringComparison.OrdinalIgnoreCase) == 0;

            tile.Click += (s, e) =>
            {
                // Closing before raising SkinChosen means handlers run with the popup already
                // closed; a handler that opens a new picker won't see this one.
                Close();
                SkinChosen?.Invoke(sSkinId);
            };
            Grid.Controls.Add(tile);
        }

        // Anchors the sheet (show, not ShowDialog) below AnchorItem's Bounds,
        // in screen coordinates.
        public void ShowBelow(Ribbon OwnerRibbon, RibbonItem AnchorItem)
        {
            Rectangle Bounds = AnchorItem.Bounds;
            // Converts the item's ribbon-relative bottom edge to screen coordinates, placing the
            // popup 4 pixels below the item.
            Point topLeft = OwnerRibbon.PointToScreen(new Point(Bounds.Left, Bounds.Bottom + 4));

            Location = topLeft;
            // Modeless Show lets the constructor's Deactivate handler close it when focus leaves.
            Show();
        }
    }
    
} // namespace st
