using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace cysafen
{
    /// <summary>
    /// Finds the outline of each opaque shape in an image (ImageProcessor.CreateImageWithGlow
    /// strokes them). A pixel is opaque when its alpha is at least 128; shapes join through all
    /// eight neighbours, and each outline is traced clockwise around the shape (Moore
    /// neighbourhood tracing). With bSimplify, points in the middle of straight runs are dropped.
    /// </summary>
    public class BorderFinder
    {
        private static readonly int[] DX = { 1, 1, 0, -1, -1, -1, 0, 1 };
        private static readonly int[] DY = { 0, 1, 1, 1, 0, -1, -1, -1 };

        public List<Point[]> Find(Bitmap Image, bool bSimplify)
        {
            int w = Image.Width, h = Image.Height;
            bool[] Opaque = new bool[w * h];
            BitmapData Data = Image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] Row = new byte[w * 4];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(IntPtr.Add(Data.Scan0, y * Data.Stride), Row, 0, Row.Length);
                    for (int x = 0; x < w; x++)
                        Opaque[y * w + x] = Row[x * 4 + 3] >= 128;
                }
            }
            finally
            {
                Image.UnlockBits(Data);
            }

            List<Point[]> Outlines = new List<Point[]>();
            bool[] Done = new bool[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (!Opaque[y * w + x] || Done[y * w + x])
                        continue;
                    // The first pixel of a shape in raster order has background to its west.
                    List<Point> Outline = Trace(Opaque, w, h, x, y);
                    Outlines.Add((bSimplify ? Simplify(Outline) : Outline).ToArray());
                    Fill(Opaque, Done, w, h, x, y);
                }
            }
            return Outlines;
        }

        private static bool IsOpaque(bool[] Opaque, int w, int h, int x, int y)
        {
            return x >= 0 && y >= 0 && x < w && y < h && Opaque[y * w + x];
        }

        private static List<Point> Trace(bool[] Opaque, int w, int h, int x0, int y0)
        {
            List<Point> Outline = new List<Point> { new Point(x0, y0) };
            int cx = x0, cy = y0, nBack = 4; // backtrack: the west neighbour
            Point Second = Point.Empty;
            int nLimit = 4 * w * h + 8;
            while (nLimit-- > 0)
            {
                int d = -1;
                for (int i = 1; i <= 8; i++)
                {
                    int k = (nBack + i) % 8;
                    if (IsOpaque(Opaque, w, h, cx + DX[k], cy + DY[k])) { d = k; break; }
                }
                if (d < 0)
                    break; // a single pixel
                int nx = cx + DX[d], ny = cy + DY[d];
                // The neighbour looked at just before the found one becomes the next backtrack.
                int bx = cx + DX[(d + 7) % 8] - nx, by = cy + DY[(d + 7) % 8] - ny;
                if (cx == x0 && cy == y0)
                {
                    if (Outline.Count > 1 && Second == new Point(nx, ny))
                        break; // the first edge again: the outline is closed
                    if (Outline.Count == 1)
                        Second = new Point(nx, ny);
                }
                for (int k = 0; k < 8; k++)
                    if (DX[k] == bx && DY[k] == by) { nBack = k; break; }
                cx = nx; cy = ny;
                if (!(cx == x0 && cy == y0))
                    Outline.Add(new Point(cx, cy));
            }
            return Outline;
        }

        private static List<Point> Simplify(List<Point> Outline)
        {
            if (Outline.Count < 3)
                return Outline;
            List<Point> Kept = new List<Point>();
            int n = Outline.Count;
            for (int i = 0; i < n; i++)
            {
                Point a = Outline[(i + n - 1) % n], p = Outline[i], b = Outline[(i + 1) % n];
                if ((p.X - a.X) * (b.Y - p.Y) - (p.Y - a.Y) * (b.X - p.X) != 0)
                    Kept.Add(p);
            }
            return Kept.Count >= 3 ? Kept : Outline;
        }

        private static void Fill(bool[] Opaque, bool[] Done, int w, int h, int x0, int y0)
        {
            Stack<Point> Todo = new Stack<Point>();
            Todo.Push(new Point(x0, y0));
            Done[y0 * w + x0] = true;
            while (Todo.Count > 0)
            {
                Point p = Todo.Pop();
                for (int k = 0; k < 8; k++)
                {
                    int x = p.X + DX[k], y = p.Y + DY[k];
                    if (IsOpaque(Opaque, w, h, x, y) && !Done[y * w + x])
                    {
                        Done[y * w + x] = true;
                        Todo.Push(new Point(x, y));
                    }
                }
            }
        }
    }
}
