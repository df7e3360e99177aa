using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    //////////////////////////////////////////////////
    // Colour constants the minimise/close strip draws with.
    public static class FrozenRowColors
    {
        public static readonly Color BG = Color.FromArgb(52, 60, 74);
        public static readonly Color TEXT = Color.FromArgb(244, 246, 248);
    }

    //////////////////////////////////////////////////
    // Tiny minimise (−) / restore / close (×) button strip drawn INSIDE a
    // frozen row's own area, anchored to the right end — small subwindow-style
    // chrome users already know ("click the − to minimise").
    public class FrozenRowChromeButtons
    {
        private const int BTN_SIZE = 16;
        private const int BTN_GAP = 2;
        private const int INSET = 4;
        public const int MINIMIZED_HEIGHT_PX = 24;

        //////////////////////////////////////////////////
        // Whether the close (×) button is offered at all.
        public bool CloseEnabled;

        //////////////////////////////////////////////////
        // Whether this row is currently minimised.
        public bool IsMinimized
        {
            get;
            private set;
        }

        public event EventHandler MinimizeClicked;
        public event EventHandler RestoreClicked;
        public event EventHandler CloseClicked;

        public void SetMinimized(bool bMinimized)
        {
            IsMinimized = bMinimized;
        }

        //////////////////////////////////////////////////
        // Bounds of the button strip itself within a row's own bounds
        // (rowBounds is the CONTROL's own coordinate space — no scroll/offset
        // input here; the overload below defaults it to (0,0,width,height) for
        // the common "draw into my whole owner Panel" case). When minimised only
        // Restore is present; otherwise Minimize, plus Close when CloseEnabled.
        public Rectangle Bounds(Rectangle rowBounds, bool bFrozenBottom)
        {
            // Minimised shows only Restore, so the count drops to 1 regardless of CloseEnabled.
            int nButtons = (IsMinimized ? 1 : (CloseEnabled ? 2 : 1));
            // With two buttons the strip is 16 + 2 + 16 = 34 pixels wide; with one it is 16.
            int nWidth = nButtons * BTN_SIZE + (nButtons - 1) * BTN_GAP;
            // Bottom-frozen rows anchor the strip to the row's bottom edge, so a minimised bottom
            // row keeps its buttons in view.
            int nTop = bFrozenBottom ? rowBounds.Bottom - INSET - BTN_SIZE : rowBounds.Top + INSET;
            // Right-aligned with a 4-pixel inset; for a 300-pixel-wide row with two buttons nLeft
            // is 300 - 4 - 34 = 262.
            int nLeft = rowBounds.Right - INSET - nWidth;
            return new Rectangle(nLeft, nTop, nWidth, BTN_SIZE);
        }

        public Rectangle Bounds(Control owner, bool bFrozenBottom)
        {
            return Bounds(new Rectangle(0, 0, owner.Width, owner.Height), bFrozenBottom);
        }

        //////////////////////////////////////////////////
        // The individual hit regions inside Bounds, left-to-right matching the
        // drawn layout: [Minimize] [Close?], or [Restore] alone when minimised.
        private List<Tuple<Rectangle, String, Action>> HitRegions(Rectangle rowBounds, bool bFrozenBottom)
        {
            // Regions are rebuilt on every call so they always follow the current IsMinimized and
            // CloseEnabled and the given bounds; nothing is cached between paint and click.
            List<Tuple<Rectangle, String, Action>> regions = new List<Tuple<Rectangle, String, Action>>();
            int nTop = bFrozenBottom ? rowBounds.Bottom - INSET - BTN_SIZE : rowBounds.Top + INSET;
            int nRight = rowBounds.Right - INSET;

            if (IsMinimized)
            {
                regions.Add(Tuple.Create(
                    new Rectangle(nRight - BTN_SIZE, nTop, BTN_SIZE, BTN_SIZE),
                    "Restore", () => RestoreClicked?.Invoke(this, EventArgs.Empty)));
            }
            else
            {
                // Close takes the right-most slot when present; Minimize then shifts left by one
                // button plus the gap.
                if (CloseEnabled)
                {
                    regions.Add(Tuple.Create(
                        new Rectangle(nRight - BTN_SIZE, nTop, BTN_SIZE, BTN_SIZE),
                        "Remove row", () => CloseClicked?.Invoke(this, EventArgs.Empty)));
                }
                // With Close present Minimize spans from nRight - 34 to nRight - 18, matching the
                // width computed in Bounds.
                int nMinLeft = CloseEnabled ? (nRight - BTN_SIZE - BTN_GAP) : nRight;
                regions.Add(Tuple.Create(
                    new Rectangle(nMinLeft - BTN_SIZE, nTop, BTN_SIZE, BTN_SIZE),
                    "Minimize", () => MinimizeClicked?.Invoke(this, EventArgs.Empty)));
            }

            return regions;
        }

        //////////////////////////////////////////////////
        // True if pt hit any button (Minimize / Restore / Close fired its event);
        // false if pt missed all of them.
        // rowBounds is the CONTROL's own coordinate space, same convention as
        // Bounds/HitRegions above.
        public bool HandleMouseClick(Rectangle rowBounds, Point pt, MouseButtons button, bool bFrozenBottom)
        {
            // Only left clicks act; any other button falls through as a miss so the caller can
            // handle it.
            if (button != MouseButtons.Left) return false;
            foreach (Tuple<Rectangle, String, Action> region in HitRegions(rowBounds, bFrozenBottom))
            {
                if (region.Item1.Contains(pt))
                {
                    // At most one event fires per click because the regions never overlap and the
                    // loop returns on the first match.
                    region.Item3();
                    return true;
                }
            }
            return false;
        }

        public bool HandleMouseClick(Control owner, MouseEventArgs e, bool bFrozenBottom)
        {
            return HandleMouseClick(new Rectangle(0, 0, owner.Width, owner.Height), e.Location, e.Button, bFrozenBottom);
        }

        //////////////////////////////////////////////////
        // ToolTip text for whichever button (if any) pt currently hovers
        // ("Minimize" / "Restore" / "Remove row"); null when none.
        public String HitTestTooltip(Rectangle rowBounds, Point pt, bool bFrozenBottom)
        {
            foreach (Tuple<Rectangle, String, Action> region in HitRegions(rowBounds, bFrozenBottom))
            {
                if (region.Item1.Contains(pt)) return region.Item2;
            }
            return null;
        }

        public String HitTestTooltip(Control owner, Point pt, bool bFrozenBottom)
        {
            return HitTestTooltip(new Rectangle(0, 0, owner.Width, owner.Height), pt, bFrozenBottom);
        }

        //////////////////////////////////////////////////
        // Draws the button strip into g — whole-control coordinates, not scroll-
        // dependent.
        public void Draw(Graphics g, Rectangle rowBounds, bool bFrozenBottom,
            Color textColor, Color backColor, FontFamily fontFamily)
        {
            foreach (Tuple<Rectangle, String, Action> region in HitRegions(rowBounds, bFrozenBottom))
            {
                Rectangle rBtn = region.Item1;
                using (GraphicsPath path = FrozenRowGdi.RoundedRectPath(rBtn, 3))
                using (SolidBrush bg = new SolidBrush(Color.FromArgb(30, 255, 255, 255)))
                {
                    g.FillPath(bg, path);
                }
                // Restore is the only region drawn as shapes; every other label falls through to a
                // text glyph.
                if (region.Item2 == "Restore")
                {
                    // Two overlapping small squares — the conventional
                    // "restore" glyph.
                    using (Pen pen = new Pen(textColor, 1.4f))
                    {
                        g.DrawRectangle(pen, rBtn.Left + BTN_SIZE - 9, rBtn.Top + 3, 6, 6);
                        // Filling with backColor hides the part of the back square beneath the
                        // front one, giving an overlapped look; a translucent or mismatched
                        // backColor spoils this.
                        using (SolidBrush mask = new SolidBrush(backColor))
                        {
                            g.FillRectangle(mask, rBtn.Left + 3, rBtn.Top + BTN_SIZE - 9, 6, 6);
                        }
                        g.DrawRectangle(pen, rBtn.Left + 3, rBtn.Top + BTN_SIZE - 9, 6, 6);
                    }
                }
                else
                {
                    // Any label other than "Minimize" is drawn as the close glyph.
                    String sGlyph = region.Item2 == "Minimize" ? "−" : "×";
                    using (SolidBrush textBrush = new SolidBrush(textColor))
                    using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center })
                    using (Font font = new Font(fontFamily, region.Item2 == "Minimize" ? 11f : 9f,
                        FontStyle.Regular))
                    {
                        g.DrawString(sGlyph, font, textBrush, rBtn, sf);
                    }
                }
            }
        }

        //////////////////////////////////////////////////
        // Convenience overload for a caller whose graphics context is the owning
        // control's own (whole owner coordinate space); uses the owner's
        // BackColor and Font family.
        public void Draw(Graphics g, Control owner, bool bFrozenBottom, Color textColor)
        {
            Draw(g, new Rectangle(0, 0, owner.Width, owner.Height), bFrozenBottom, textColor,
                owner.BackColor, owner.Font.FontFamily);
        }
    }
}
