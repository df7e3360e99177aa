using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Shared GDI+ helpers for the frozen-row overlay strips: rounded-rect geometry, single-line
    /// ellipsis text and a small arrow icon.
    /// </summary>
    public static class FrozenRowGdi
    {
        /// <summary>Rounded-rect path; falls back to a plain rectangle if the radius is too big for the
        /// bounds (e.g. a control too short/narrow to round).</summary>
        public static GraphicsPath RoundedRectPath(Rectangle rect, int radius)
        {
            // A diameter of 0 or less, or one larger than either side, can't form arcs, so a plain
            // rectangle is used. For example, a radius of 6 needs at least a 12×12 rectangle.
            int nDiameter = radius * 2;
            GraphicsPath path = new GraphicsPath();
            if (nDiameter <= 0 || nDiameter > rect.Width || nDiameter > rect.Height)
            {
                path.AddRectangle(rect);
                return path;
            }
            // The four quarter-arcs run clockwise from the top-left (180°), then top-right,
            // bottom-right and bottom-left. GDI+ joins consecutive arcs with straight edges.
            path.AddArc(rect.X, rect.Y, nDiameter, nDiameter, 180, 90);
            path.AddArc(rect.Right - nDiameter, rect.Y, nDiameter, nDiameter, 270, 90);
            path.AddArc(rect.Right - nDiameter, rect.Bottom - nDiameter, nDiameter, nDiameter, 0, 90);
            path.AddArc(rect.X, rect.Bottom - nDiameter, nDiameter, nDiameter, 90, 90);
            path.CloseFigure();
            return path;
        }

        public static void FillRoundedRectangle(this Graphics g, Brush brush, Rectangle rect, int radius)
        {
            int nDiameter = radius * 2;
            // This repeats the path's own fallback test so that a plain rectangle is filled
            // directly, without building a path.
            if (nDiameter <= 0 || nDiameter > rect.Width || nDiameter > rect.Height) { g.FillRectangle(brush, rect); return; }
            using (GraphicsPath path = RoundedRectPath(rect, radius))
                g.FillPath(brush, path);
        }

        /// <summary>Single-line, horizontally centered text, ellipsis-truncated when too wide, drawn in
        /// <paramref name="color"/> at the given alpha.</summary>
        public static void DrawEllipsisText(Graphics g, FontFamily fontFamily, string text, Rectangle rect, Color color, int alpha, bool boldIfFat, float floorPx)
        {
            using (Font font = new Font(fontFamily, floorPx, boldIfFat ? FontStyle.Bold : FontStyle.Regular))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, color)))
            using (StringFormat sf = new StringFormat
            {
                Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            })
                g.DrawString(text, font, brush, rect, sf);
        }

        /// <summary>Diagonal "open" arrow pointing to the top-right corner of <paramref name="rect"/>.</summary>
        public static void DrawArrowIcon(Graphics g, RectangleF rect, Color color)
        {
            using (Pen pen = new Pen(color, 1.6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                // The arrow's shaft runs from the bottom-left corner; the two 5px strokes form the
                // head at the top-right corner.
                g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Top);
                g.DrawLine(pen, rect.Right - 5f, rect.Top, rect.Right, rect.Top);
                g.DrawLine(pen, rect.Right, rect.Top, rect.Right, rect.Top + 5f);
            }
        }
    }

    /// <summary>
    /// Shared tier picker for the frozen-row strips. The caller supplies its own tier table
    /// (width per item, row height, wrapping flag); this class only walks it widest-first.
    /// </summary>
    public static class FrozenRowTierPicker
    {
        /// <summary>
        /// Walks tiers in the order given (widest first), returning the first one whose single row
        /// (non-wrapping tiers) or whose wrapped rows × columns capacity can hold itemCount.
        /// </summary>
        public static string Pick(int availableWidth, int availableHeight, int itemCount, FrozenRowTierSpec[] tiers)
        {
            // The caller's table must not be empty, or indexing tiers[0] here (and the last tier
            // below) would throw.
            if (availableWidth <= 0) return tiers[0].Name; // unmeasured yet: widest tier by convention
            for (int i = 0; i < tiers.Length - 1; i++) // last tier is the unconditional fallback — no capacity check needed
            {
                FrozenRowTierSpec tier = tiers[i];
                // A tier always gets at least one column even when the width is narrower than one
                // item. For example, 250px wide with 100px items gives 2 columns, and a wrapping
                // tier 90px tall with 40px rows holds 2 × 2 = 4 items.
                int cols = Math.Max(1, availableWidth / tier.ItemWidth);
                int capacity = cols;
                if (tier.Wraps)
                {
                    int maxRows = Math.Max(1, availableHeight / tier.RowHeight);
                    capacity = maxRows * cols;
                }
                if (itemCount <= capacity) return tier.Name;
            }
            return tiers[tiers.Length - 1].Name;
        }
    }

    /// <summary>
    /// The resize grip glyph, hit-testing and drag-resize state machine shared by the frozen-row
    /// overlays. Where the resulting height is persisted is the host's job.
    /// </summary>
    public class FrozenRowResizeGrip
    {
        private int _minHeightPx = 100;
        private int _maxHeightPx = 400;
        private const int GRIP_SIZE = 14;
        private const int GRIP_INSET = 2;

        private bool _frozenBottom;
        private bool _hover;
        private bool _resizing;
        private int _dragStartScreenY;
        private int _dragStartHeight;

        /// <summary>Raised with the clamped proposed height on every drag move (and with the start height
        /// on Escape); the host applies it and re-lays out itself.</summary>
        public event EventHandler<int> HeightChanging;
        /// <summary>Mouse-up after a drag: the host persists its current height and re-lays out.</summary>
        public event EventHandler ResizeFinished;
        /// <summary>Escape during an active resize, after the start height has been reported through
        /// <see cref="HeightChanging"/>; nothing should be persisted.</summary>
        public event EventHandler ResizeAborted;

        public bool IsResizing { get { return _resizing; } }
        public bool IsHovered { get { return _hover; } }

        /// <summary>Sets which edge the row is pinned to and the drag clamp range.</summary>
        public void Configure(bool bFrozenBottom, int nMinHeightPx, int nMaxHeightPx)
        {
            _frozenBottom = bFrozenBottom;
            _minHeightPx = nMinHeightPx;
            _maxHeightPx = nMaxHeightPx;
        }

        /// <summary>The grip's square in the right-hand corner: top corner for bottom-pinned rows, bottom
        /// corner otherwise. Accepts either the whole control or a row rectangle.</summary>
        public Rectangle Bounds(Control owner) { return Bounds(new Rectangle(0, 0, owner.Width, owner.Height)); }
        public Rectangle Bounds(Rectangle rowBounds)
        {
            // Bottom-pinned rows grow from their top edge, so the grip sits in the top-right
            // corner; otherwise it sits in the bottom-right corner. The grip is 14px square, inset
            // 2px from the edges.
            int nY = _frozenBottom ? rowBounds.Top + GRIP_INSET : rowBounds.Bottom - GRIP_INSET - GRIP_SIZE;
            return new Rectangle(rowBounds.Right - GRIP_INSET - GRIP_SIZE, nY, GRIP_SIZE, GRIP_SIZE);
        }

        /// <summary>Returns true if the grip owned this mouse-down (host stops processing it).</summary>
        public bool HandleMouseDown(Control owner, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !Bounds(owner).Contains(e.Location)) return false;
            _resizing = true;
            // The start position is kept in screen coordinates because the host moves its own Top
            // while resizing, which would shift client-relative mouse positions during the drag.
            _dragStartScreenY = owner.PointToScreen(e.Location).Y;
            _dragStartHeight = owner.Height;
            // Capturing the mouse keeps move and up events coming to the owner after the pointer
            // leaves the grip.
            owner.Capture = true;
            owner.Cursor = Cursors.SizeNS;
            owner.Focus();
            return true;
        }

        /// <summary>Returns true if the grip was mid-resize and owned the Escape (host stops processing it).</summary>
        public bool HandleEscapeKey(Control owner)
        {
            if (!_resizing) return false;
            _resizing = false;
            owner.Capture = false;
            owner.Cursor = Cursors.Default;
            // The start height is reported before ResizeAborted, so the host has already reverted
            // its size when it re-lays out.
            HeightChanging?.Invoke(this, _dragStartHeight); // host reverts its own control back
            ResizeAborted?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Returns true if the grip was mid-resize and owned the mouse-up (host stops processing it).</summary>
        public bool HandleMouseUp(Control owner, MouseEventArgs e)
        {
            if (!_resizing) return false;
            _resizing = false;
            owner.Capture = false;
            owner.Cursor = Bounds(owner).Contains(e.Location) ? Cursors.SizeNS : Cursors.Default;
            ResizeFinished?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Handles the mouse-move part of resize-grip hit-testing + drag-follow. Returns true if the grip
        /// owned the move event (mid-resize); bOverGrip is then true.
        /// </summary>
        public bool HandleMouseMove(Control owner, MouseEventArgs e, out bool bOverGrip)
        {
            if (_resizing)
            {
                bOverGrip = true;
                int nScreenDelta = owner.PointToScreen(e.Location).Y - _dragStartScreenY;
                // For a 150px start height, dragging a bottom-pinned row 30px up gives 180px. The
                // result is clamped to the configured range.
                int nGrow = _frozenBottom ? -nScreenDelta : nScreenDelta; // bottom-pinned: top edge moving up = growing
                int nNewHeight = Math.Max(_minHeightPx, Math.Min(_maxHeightPx, _dragStartHeight + nGrow));
                HeightChanging?.Invoke(this, nNewHeight);
                return true;
            }
            bOverGrip = Bounds(owner).Contains(e.Location);
            _hover = bOverGrip;
            return false;
        }

        /// <summary>
        /// Returns true only when hover state actually changed, which tells the caller to repaint.
        /// </summary>
        public bool ClearHover() { if (!_hover) return false; _hover = false; return true; }

        /// <summary>
        /// Draws the glyph: a faint rounded backdrop square and three horizontal hairlines in the text
        /// color, brighter while hovered or resizing. Two overloads: the whole control or a row rectangle.
        /// </summary>
        public void Draw(Graphics g, Control owner, Color textColor) { Draw(g, Bounds(owner), textColor, _hover, _resizing); }
        public void Draw(Graphics g, Rectangle rowBounds, Color textColor, bool bHovered, bool bResizing)
        {
            Rectangle gr = Bounds(rowBounds);
            // The backdrop uses a quarter of the line alpha: 22 when idle and 55 when hovered or
            // resizing.
            int nAlpha = (bHovered || bResizing) ? 220 : 90;
            using (var backdrop = FrozenRowGdi.RoundedRectPath(gr, 3))
            using (var fill = new SolidBrush(Color.FromArgb(nAlpha / 4, textColor)))
                g.FillPath(fill, backdrop);
            using (var pen = new Pen(Color.FromArgb(nAlpha, textColor), 1.4f))
            {
                const int rx = 3;
                // Three hairlines spaced 4px apart, starting 3px into the glyph, fit within its
                // 14px height.
                int nYStart = gr.Top + rx;
                for (int i = 0; i < 3; i++)
                {
                    g.DrawLine(pen, gr.Left + rx, nYStart, gr.Right - rx, nYStart);
                    nYStart += 4;
                }
            }
        }
    }

    /// <summary>
    /// A column of connected buttons at the right edge of a frozen-row overlay, stacked and vertically
    /// centered, all sharing one column width.
    /// </summary>
    public class FrozenRowButtonBar
    {
        /// <summary>Minimum column width; the column always grows to fit the widest label.</summary>
        private const int MIN_COLUMN_WIDTH = 80;
        /// <summary>Inner left margin before the icon, the icon's size, the gap before the label and the
        /// label's right margin. The host supplies each button's icon through <see cref="Button.DrawIcon"/>.</summary>
        private const int ICON_LEFT_INSET = 8;
        private const int ICON_SIZE = 11;
        private const int TEXT_GAP = 4;
        private const int TEXT_RIGHT_INSET = 8;

        /// <summary>The column width the last <see cref="Layout"/> pass used.</summary>
        public int ColumnWidth { get; private set; }

        /// <summary>The buttons in display order (index 0 = topmost).</summary>
        public readonly List<Button> Buttons = new List<Button>();

        /// <summary>Lays out the stacked buttons vertically centered at the right edge, <paramref name="pad"/>
        /// from it, with a uniform column width (the widest label's need, at least <see cref="MIN_COLUMN_WIDTH"/>).</summary>
        public void Layout(Font font, int controlWidth, int controlHeight, int pad, int btnHeight, int btnsGap)
        {
            // One shared column width: icon + gap + measured label + right inset of the widest button.
            int nColumnWidth = MIN_COLUMN_WIDTH;
            foreach (Button t in Buttons)
            {
                Size szLabel = TextRenderer.MeasureText(t.Label ?? "", font);
                // For example, an 80px-wide label needs 8 + 11 + 4 + 80 + 8 = 111px, which then
                // widens every button's column.
                int nNeeded = ICON_LEFT_INSET + ICON_SIZE + TEXT_GAP + szLabel.Width + TEXT_RIGHT_INSET;
                if (nNeeded > nColumnWidth) nColumnWidth = nNeeded;
            }
            ColumnWidth = nColumnWidth;

            // The stack is centered vertically. If it is taller than the control, cbtnTop goes
            // negative and the top and bottom buttons are clipped equally.
            int btnsTotal = Buttons.Count * btnHeight + Math.Max(0, Buttons.Count - 1) * btnsGap;
            int cbtnTop = (controlHeight - btnsTotal) / 2;
            int cbtnLeft = controlWidth - pad - ColumnWidth;

            int btnTop = cbtnTop;
            foreach (Button t in Buttons) // index 0 is the topmost.
            {
                t.Rect = new RectangleF(cbtnLeft, btnTop, ColumnWidth, btnHeight);
                btnTop += btnHeight + btnsGap;
            }
        }

        /// <summary>Draws each button as a translucent rounded pill (brighter fill when hovered, accent-tinted
        /// border when it has an accent color), its icon at the left and its label vertically centered.</summary>
        public void Draw(Graphics g, Font font, Color defaultTextColor)
        {
            foreach (Button t in Buttons)
            {
                Rectangle r = Rectangle.Round(t.Rect);
                bool hasAccent = t.AccentColor != null;
                Color textColor = hasAccent ? t.AccentColor.Value : defaultTextColor;

                using (GraphicsPath btnPath = FrozenRowGdi.RoundedRectPath(r, 6))
                {
                    using (var fill = new SolidBrush(Color.FromArgb(t.Hovered ? 40 : 20, 255, 255, 255)))
                        g.FillPath(fill, btnPath);
                    using (var pen = new Pen(hasAccent ? Color.FromArgb(128, textColor) : Color.FromArgb(60, 255, 255, 255)))
                        g.DrawPath(pen, btnPath);
                }

                RectangleF iconRect = new RectangleF(r.Left + ICON_LEFT_INSET, r.Top + (r.Height - ICON_SIZE) / 2f, ICON_SIZE, ICON_SIZE);
                t.DrawIcon?.Invoke(g, iconRect, textColor);

                // The label box starts after the icon and gap and stops TEXT_RIGHT_INSET short of
                // the pill's right edge.
                Rectangle textRect = new Rectangle((int)iconRect.Right + TEXT_GAP, r.Top, r.Right - (int)iconRect.Right - TEXT_RIGHT_INSET, r.Height);
                using (var brush = new SolidBrush(textColor))
                using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
                    g.DrawString(t.Label, font, brush, textRect, sf);
            }
        }

        /// <summary>Returns the button whose rectangle contains the point, or null.</summary>
        public Button HitTest(Point pt)
        {
            foreach (Button t in Buttons)
                if (t.Rect.Contains(pt)) return t;
            return null;
        }

        /// <summary>Recomputes every button's hover state (null = mouse has left the overlay), returning
        /// true if any changed (the caller's cue to repaint).</summary>
        public bool HandleMouseMove(Point? pt)
        {
            bool changed = false;
            foreach (Button t in Buttons)
            {
                bool h = pt != null && t.Rect.Contains(pt.Value);
                if (h != t.Hovered) { t.Hovered = h; changed = true; }
            }
            return changed;
        }

        /// <summary>Invokes the <see cref="Button.OnClick"/> of the button under the point.
        /// Returns true if a button took the click.</summary>
        public bool HandleMouseClick(Point pt)
        {
            Button btn = HitTest(pt);
            if (btn == null) return false;
            btn.OnClick?.Invoke();
            return true;
        }

        public class Button
        {
            public string Label;
            public Color? AccentColor;
            public string TooltipText;
            public Action<Graphics, RectangleF, Color> DrawIcon;
            public Action OnClick;
            internal RectangleF Rect;
            internal bool Hovered;
        }
    }
}
