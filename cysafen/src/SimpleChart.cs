/*
 * Draws a chart model of series and points into a GDI+ surface or a new bitmap, and records a hit
 * map of the drawn data shapes for later mouse lookups. Render is the entry point. It saves the
 * caller's graphics state, moves the origin to the target bounds and builds the fonts. DrawChart
 * then lays out the titles and legend and hands the remaining area to the pie, pyramid, radar or
 * cartesian drawing code. Cartesian and radar charts first run BuildCategories, which merges the X
 * values of all series into one slot list plus a per-series slot-to-point index table, and the
 * drawing code reads points through Live. Every data shape and value label adds a GraphicsPath to
 * the hit list, which HitTest walks after the render, so the private helpers that rely on the
 * graphics, fonts and scale fields only work while Render runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;

namespace cysafen
{
    /// <summary>
    /// Renders chart series into GDI+ graphics or a bitmap and keeps a hit map of the drawn data elements.
    ///
    /// Example:
    ///   using (SimpleChart oChart = new SimpleChart())
    ///   {
    ///       oChart.ChartType = SimpleChartType.Column;
    ///       oChart.Title = "Sales";
    ///       oChart.YAxisTitle = "Amount";
    ///       SimpleChartSeries oSeries = oChart.AddSeries("2024");
    ///       oSeries.Add("Jan", 120); oSeries.Add("Feb", 95);
    ///       using (Bitmap bmp = oChart.RenderBitmap(640, 400)) { bmp.Save(path, ImageFormat.Png); }
    ///   }
    /// </summary>
    public class SimpleChart : IDisposable
    {
        /// <summary>Default series color palette.</summary>
        public static readonly Color[] DefaultPalette = new Color[] {
            Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
            Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
            Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
            Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129),
            Color.FromArgb(241, 185, 168), Color.FromArgb(224, 131, 10), Color.FromArgb(120, 147, 190) };

        // --- chart model ---

        /// <summary>Chart type.</summary>
        public SimpleChartType ChartType = SimpleChartType.Column;
        /// <summary>Data series.</summary>
        public List<SimpleChartSeries> Series = new List<SimpleChartSeries>();
        /// <summary>Chart title.</summary>
        public string Title = "";
        /// <summary>Subtitle drawn under the title.</summary>
        public string SubTitle = "";
        /// <summary>Category (X) axis title.</summary>
        public string XAxisTitle = "";
        /// <summary>Value (Y) axis title.</summary>
        public string YAxisTitle = "";
        /// <summary>Number format for data point values and tool tips. .NET format string, e.g. "F2", "N0", "C".</summary>
        public string ValueFormat = "F2";
        /// <summary>Number format for numeric axis tick labels (.NET format string). Empty means use ValueFormat.</summary>
        public string AxisValueFormat = "";
        /// <summary>Date format for date category labels. Empty picks a format from DateUnit.</summary>
        public string XValueFormat = "";
        /// <summary>
        /// Maximum value of the value (Y) axis. NaN means automatic.
        /// Only clustered column charts honour the maximum; all other charts
        /// keep the automatically computed nice maximum.
        /// </summary>
        public double YAxisMax = double.NaN;
        /// <summary>Primary font. Empty uses Arial.</summary>
        public string FontName = "Arial";
        /// <summary>Background fill color. Transparent (the default) paints nothing, so the image inherits what is behind it.</summary>
        public Color BackColor = Color.Transparent;
        /// <summary>Color of text and axis lines.</summary>
        public Color TextColor = Color.Black;
        /// <summary>Color of the value axis gridlines.</summary>
        public Color GridColor = Color.LightGray;
        /// <summary>Color of the plot area frame.</summary>
        public Color BorderColor = Color.LightGray;
        /// <summary>Angle in degrees the category labels are rotated by on a cartesian chart. Near zero keeps the labels horizontal.</summary>
        public float XLabelAngle = -45f;
        /// <summary>Template for pie, doughnut and pyramid slice labels; the tokens {X} (category), {Y} (value with ValueFormat), {P0} and {P1} (percentage of the total) are replaced. Only used when SimpleChartPoint.Text is null.</summary>
        public string PieLabelFormat = "{X}  ({P0})";
        /// <summary>Fraction of the donut radius that the hole covers, clamped to 0.1 .. 0.9.</summary>
        public float DoughnutHoleFraction = 0.5f;
        /// <summary>Text drawn in the middle of the chart when no series or categories are available.</summary>
        public string NoDataText = "No data";

        /// <summary>Width used by the convenience rendering methods.</summary>
        public int Width = 900;
        /// <summary>Height used by the convenience rendering methods.</summary>
        public int Height = 600;
        /// <summary>Culture used to format numbers and date category labels.</summary>
        public System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.CurrentCulture;

        /// <summary>
        /// Interval between category axis labels. Zero (the default) lets the chart show every
        /// label that fits. 1 shows every label, 2 every second label and so on.
        /// </summary>
        public int XLabelInterval;
        /// <summary>Unit used to fill gaps between date categories and to format date labels.</summary>
        public SimpleChartDateUnit DateUnit;
        /// <summary>Draw a legend.</summary>
        public bool ShowLegend;
        /// <summary>Show value labels on data points. A series can override this with its own ShowValues.</summary>
        public bool ShowValues;
        /// <summary>Draw a 3D effect on column-like and pie charts.</summary>
        public bool Enable3D;
        /// <summary>Font size in points for chart texts. Zero picks a size from the chart size.</summary>
        public float FontSize;
        /// <summary>Legend font size in points. Zero uses the chart font size.</summary>
        public float LegendFontSize;

        /// <summary>Category labels (in display order) from the most recent Render call.</summary>
        public List<string> CategoryLabels = new List<string>();

        // --- render state (valid while a Render / RenderBitmap call runs) ---
        private readonly List<HitItem> _hits = new List<HitItem>();
        /// <summary>
        /// Set only inside Render and reset to null in its finally block, so Measure, DrawText and
        /// every draw helper must run during a render.
        /// </summary>
        private Graphics _g = null;
        /// <summary>
        /// Top-left corner of the last render bounds, kept after the render so HitTest can shift
        /// client coordinates into the translated space in which the hit paths were recorded.
        /// </summary>
        private PointF _origin = PointF.Empty;
        /// <summary>
        /// Width and height of the render bounds; after the translation in Render all drawing runs
        /// from 0,0 to these values.
        /// </summary>
        private float _w;
        private float _h;
        /// <summary>
        /// Base font size in pixels; paddings, marker radii, line widths and 3D depth are all
        /// scaled from it, so the layout grows with the chart size.
        /// </summary>
        private float _fs = 12f;
        /// <summary>
        /// Line height of the regular font in the current graphics, used for label bands, value
        /// label headroom and label spacing.
        /// </summary>
        private float _fh = 12f;
        private Font _font;
        private Font _fontBold;
        private Font _fontTitle;
        private Font _fontSubTitle;
        private Font _fontLegend;
        /// <summary>
        /// Category slots in display order; a key that occurs several times in one series gets that
        /// many consecutive slots.
        /// </summary>
        private List<Cat> _cats = new List<Cat>();
        /// <summary>
        /// For each series, one entry per category slot holding the index of the point in that
        /// series' Points list, or -1 when the series has no point in that slot.
        /// </summary>
        private int[][] _cell = new int[0][];
        /// <summary>
        /// Inner plot rectangle of a cartesian chart; YPos maps values into its vertical extent.
        /// </summary>
        private RectangleF _plot = RectangleF.Empty;
        /// <summary>
        /// Value range that YPos maps onto the plot height; set by DrawCartesian from NiceScale and
        /// optionally YAxisMax.
        /// </summary>
        private double _yMin = 0.0;
        private double _yMax = 1.0;
        /// <summary>
        /// 3D depth in pixels for column bars, zero when the effect is off or the chart is not
        /// column-like; DrawBar reads it to decide whether to draw top and side faces.
        /// </summary>
        private float _depth3;

        /// <summary>
        /// One category slot: Key is a DateTime when every X value is a date, otherwise the
        /// formatted key string; Label is the text shown on the axis.
        /// </summary>
        private sealed class Cat
        {
            public object Key;
            public string Label;
        }

        /// <summary>
        /// One hit-test entry: the path owns native resources and is disposed by ClearHits; S and P
        /// are the series and point indices later handed out by HitTest, E the element kind and Cat
        /// the category text.
        /// </summary>
        private sealed class HitItem
        {
            public GraphicsPath Path;
            public int S;
            public int P;
            public SimpleChartElement E;
            public string Cat;
        }

        /// <summary>
        /// Text and marker colour of one legend row, built by BuildLegendEntries and drawn by
        /// DrawLegend.
        /// </summary>
        private sealed class LegendEntry
        {
            public string Text;
            public Color Color;
        }

        /// <summary>Add a data series and return it so points and markers can be added.</summary>
        public SimpleChartSeries AddSeries(string sName)
        {
            // The series is appended, so its index, which drives its palette colour and the
            // SeriesIndex of hits, equals the series count before the call.
            SimpleChartSeries s = new SimpleChartSeries(sName);
            Series.Add(s);
            return s;
        }

        /// <summary>True for the pie like chart types.</summary>
        public static bool IsPieLike(SimpleChartType nType)
        {
            // These three types read only the first series and ignore categories.
            return nType == SimpleChartType.Pie || nType == SimpleChartType.Doughnut || nType == SimpleChartType.Pyramid;
        }

        private static bool IsStacked(SimpleChartType type)
        {
            // Percent stacked types count as stacked here and are also reported by
            // IsPercentStacked, so callers test both.
            return type == SimpleChartType.StackedColumn || type == SimpleChartType.StackedColumn100 || type == SimpleChartType.StackedArea || type == SimpleChartType.StackedArea100;
        }

        private static bool IsPercentStacked(SimpleChartType type)
        {
            return type == SimpleChartType.StackedColumn100 || type == SimpleChartType.StackedArea100;
        }

        private static bool IsColumnLike(SimpleChartType type)
        {
            return type == SimpleChartType.Column || type == SimpleChartType.StackedColumn || type == SimpleChartType.StackedColumn100;
        }

        private static bool IsAreaLike(SimpleChartType type)
        {
            return type == SimpleChartType.Area || type == SimpleChartType.StackedArea || type == SimpleChartType.StackedArea100;
        }

        /// <summary>
        /// Build series from a table, grouping by a column. For each distinct value of sSeriesColumn one
        /// series is created and points are read from the remaining columns. Pass null for sSeriesColumn to use
        /// a single series; pie like charts always use a single series.
        /// </summary>
        public void AddSeriesFromTable(DataTable Table, string sSeriesColumn, string sXColumn, string sYColumn, string sTagColumn = null, string sColorColumn = null)
        {
            // A null table adds nothing and leaves existing series untouched.
            if (Table == null) { return; }

            // Each optional column is used only when a name is given and the table has that
            // column; a wrong name silently falls back to the default behaviour instead of
            // throwing.
            bool bUseSeries = !string.IsNullOrEmpty(sSeriesColumn) && Table.Columns.Contains(sSeriesColumn);
            bool bUseX = !string.IsNullOrEmpty(sXColumn) && Table.Columns.Contains(sXColumn);
            bool bUseY = !string.IsNullOrEmpty(sYColumn) && Table.Columns.Contains(sYColumn);
            bool bUseTag = !string.IsNullOrEmpty(sTagColumn) && Table.Columns.Contains(sTagColumn);
            bool bUseColor = !string.IsNullOrEmpty(sColorColumn) && Table.Columns.Contains(sColorColumn);

            // Pie-like charts draw one series only, so grouping is turned off and every row goes
            // into the single series.
            bool bSingle = !bUseSeries || IsPieLike(ChartType);
            // Ordinal comparison, so series names that differ only in case become separate series.
            Dictionary<string, SimpleChartSeries> oSeriesMap = new Dictionary<string, SimpleChartSeries>(StringComparer.Ordinal);
            SimpleChartSeries oSingle = null;

            for (int nRow = 0; nRow < Table.Rows.Count; nRow++)
            {
                DataRow oRow = Table.Rows[nRow];

                SimpleChartSeries oSeries;
                if (bSingle)
                {
                    // The single series is created lazily on the first row, so an empty table adds
                    // no series at all.
                    if (oSingle == null) { oSingle = new SimpleChartSeries("Series1"); Series.Add(oSingle); }
                    oSeries = oSingle;
                }
                else
                {
                    object v = oRow[sSeriesColumn];
                    // Null, DBNull and empty series values are grouped together under "[None]".
                    string sSeriesName = (v == null || v == DBNull.Value) ? "" : Convert.ToString(v, Culture);
                    if (string.IsNullOrEmpty(sSeriesName)) { sSeriesName = "[None]"; }
                    if (!oSeriesMap.TryGetValue(sSeriesName, out oSeries))
                    {
                        oSeries = new SimpleChartSeries(sSeriesName);
                        oSeriesMap[sSeriesName] = oSeries;
                        Series.Add(oSeries);
                    }
                }

                SimpleChartPoint oPoint = new SimpleChartPoint();
                object oX = bUseX ? oRow[sXColumn] : null;
                if (oX == DBNull.Value) { oX = null; }
                // Without an X column the 1-based row number becomes the category, so row 0 gets
                // "1"; a null cell in an existing X column gives an empty category.
                oPoint.XValue = bUseX ? (oX == null ? "" : oX) : (nRow + 1).ToString(Culture);
                // Without a Y column every point gets NaN; such points still create category
                // slots, but Live skips them, so nothing is drawn for them.
                oPoint.Y = bUseY ? ToDouble(oRow[sYColumn]) : double.NaN;
                if (bUseTag && oRow[sTagColumn] != DBNull.Value) { oPoint.Tag = oRow[sTagColumn]; }
                // The colour column is read as an integer ARGB value; a failing conversion or a
                // zero leaves the point colour empty, so the series or palette colour applies.
                if (bUseColor && oRow[sColorColumn] != DBNull.Value)
                {
                    int nColor = 0;
                    try { nColor = Convert.ToInt32(oRow[sColorColumn], CultureInfo.InvariantCulture); }
                    catch { nColor = 0; }
                    if (nColor != 0) { oPoint.Color = Color.FromArgb(nColor); }
                }
                oSeries.Points.Add(oPoint);
            }
        }

        private static double ToDouble(object Value)
        {
            if (Value == null || Value == DBNull.Value) { return double.NaN; }
            try
            {
                if (Value is double) { return (double)Value; }
                if (Value is IConvertible)
                {
                    string s = Value as string;
                    if (s != null)
                    {
                        double dValue;
                        // The current culture is tried first, so a string that parses in both
                        // cultures takes the current culture's reading.
                        if (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out dValue)) { return dValue; }
                        if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out dValue)) { return dValue; }
                        return double.NaN;
                    }
                    return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                }
            }
            catch { }
            return double.NaN;
        }

        // --- rendering ---

        /// <summary>Render to a new bitmap (32bit ARGB with a transparent background when BackColor is transparent).</summary>
        public Bitmap RenderBitmap(int nWidth, int nHeight)
        {
            // Sizes below one pixel are raised to one so the Bitmap constructor gets a valid size;
            // Render then draws nothing for bounds under 20 pixels.
            if (nWidth < 1) { nWidth = 1; }
            if (nHeight < 1) { nHeight = 1; }
            // 32-bit ARGB keeps the alpha channel, so a transparent BackColor leaves transparent
            // pixels in the image.
            Bitmap bmp = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
            // 96 dpi matches the point-to-pixel factor 96/72 used in SetupFonts.
            bmp.SetResolution(96f, 96f);
            // On success the caller owns and must dispose the bitmap; if rendering throws, the
            // bitmap is disposed before the exception is rethrown.
            try
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Pixel page units make the bounds rectangle and the pixel-sized fonts map one
                    // to one onto bitmap pixels.
                    g.PageUnit = GraphicsUnit.Pixel;
                    Render(g, new RectangleF(0, 0, nWidth, nHeight));
                }
                return bmp;
            }
            catch { bmp.Dispose(); throw; }
        }

        /// <summary>Render to a new bitmap using the chart Width and Height properties.</summary>
        public Bitmap RenderBitmap() { return RenderBitmap(Width, Height); }

        /// <summary>Render and return PNG bytes.</summary>
        public byte[] RenderPng(int nWidth, int nHeight)
        {
            // The bitmap is disposed as soon as it is encoded; only the byte copy from the stream
            // is returned.
            using (Bitmap bmp = RenderBitmap(nWidth, nHeight))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Render with the chart Width and Height properties and return PNG bytes.</summary>
        public byte[] RenderPng() { return RenderPng(Width, Height); }

        /// <summary>Render and return a "data:image/png;base64,..." URI, suitable for an HTML img src attribute.</summary>
        public string RenderPngDataUri(int nWidth, int nHeight)
        {
            // Each call renders again, so the URI always reflects the current model.
            return "data:image/png;base64," + Convert.ToBase64String(RenderPng(nWidth, nHeight));
        }

        /// <summary>Render with the chart Width and Height properties and return a data URI.</summary>
        public string RenderPngDataUri() { return RenderPngDataUri(Width, Height); }

        /// <summary>
        /// Find the data element under a point. The point is in the coordinates of the graphics passed to Render,
        /// e.g. a MouseMove location. After a render the hit map matches the drawn shapes. Null when the point
        /// is not over a data element.
        /// </summary>
        public SimpleChartHit HitTest(PointF ptClient)
        {
            // Hit paths were recorded after Render translated to the bounds origin, so the client
            // point is shifted by the same origin before testing.
            PointF pt = new PointF(ptClient.X - _origin.X, ptClient.Y - _origin.Y);
            // Walks backwards so items added later, such as value labels and later series drawn on
            // top, win over shapes beneath them.
            for (int n = _hits.Count - 1; n >= 0; n--)
            {
                HitItem oHit = _hits[n];
                if (oHit.Path == null) { continue; }
                bool bVisible = false;
                // An exception from the path test is treated as a miss rather than passed to the
                // caller.
                try { bVisible = oHit.Path.IsVisible(pt); } catch { bVisible = false; }
                if (bVisible)
                {
                    SimpleChartHit oResult = new SimpleChartHit();
                    oResult.Element = oHit.E;
                    oResult.SeriesIndex = oHit.S;
                    oResult.PointIndex = oHit.P;
                    oResult.CategoryText = oHit.Cat ?? "";
                    // Series and Point stay null when the stored indices no longer fit the current
                    // lists; Element, indices and category text are still returned.
                    if (oHit.S >= 0 && oHit.S < Series.Count)
                    {
                        oResult.Series = Series[oHit.S];
                        if (oHit.P >= 0 && oHit.P < oResult.Series.Points.Count) { oResult.Point = oResult.Series.Points[oHit.P]; }
                    }
                    return oResult;
                }
            }
            return null;
        }

        /// <summary>Find the data element under a point given in pixel coordinates.</summary>
        public SimpleChartHit HitTest(int nX, int nY)
        {
            return HitTest(new PointF(nX, nY));
        }

        /// <summary>Tool tip text for a hit, using the point tool tip when set and otherwise category plus value.</summary>
        public string GetToolTip(SimpleChartHit Hit)
        {
            // Returns an empty string when there is no hit or the hit has no resolved point.
            if (Hit == null || Hit.Point == null) { return ""; }
            if (!string.IsNullOrEmpty(Hit.Point.ToolTip)) { return Hit.Point.ToolTip; }
            string s = Hit.CategoryText + ": " + FormatValue(Hit.Point.Y);
            // The series name is added only when several series exist and the chart is not
            // pie-like, because all pie slices belong to series 0; for example "2024" over "Jan:
            // 120.00".
            if (Series.Count > 1 && !IsPieLike(ChartType) && Hit.Series != null && !string.IsNullOrEmpty(Hit.Series.Name))
            {
                s = Hit.Series.Name + "\r\n" + s;
            }
            return s;
        }

        /// <summary>
        /// Paths hold native GDI+ resources, so each is disposed before the list is cleared.
        /// </summary>
        private void ClearHits()
        {
            for (int n = 0; n < _hits.Count; n++)
            {
                if (_hits[n].Path != null) { _hits[n].Path.Dispose(); }
            }
            _hits.Clear();
        }

        /// <summary>Release the hit test paths held from the most recent render.</summary>
        public void Dispose()
        {
            // Only the hit paths outlive a render; fonts are created and disposed inside each
            // Render call.
            ClearHits();
        }

        /// <summary>
        /// Takes ownership of the path; it is disposed by ClearHits at the next render or on
        /// Dispose.
        /// </summary>
        private void AddHit(GraphicsPath Path, int nSeries, int nPoint, SimpleChartElement nElement, string sCat)
        {
            HitItem h = new HitItem();
            h.Path = Path;
            h.S = nSeries;
            h.P = nPoint;
            h.E = nElement;
            h.Cat = sCat;
            _hits.Add(h);
        }

        private void AddRectHit(RectangleF r, int nSeries, int nPoint, SimpleChartElement nElement, string sCat)
        {
            GraphicsPath oPath = new GraphicsPath();
            oPath.AddRectangle(r);
            AddHit(oPath, nSeries, nPoint, nElement, sCat);
        }

        /// <summary>
        /// The circle is given by its centre and radius and always marks a DataPoint element.
        /// </summary>
        private void AddCircleHit(float fX, float fY, float fRadius, int nSeries, int nPoint, string sCat)
        {
            GraphicsPath oPath = new GraphicsPath();
            oPath.AddEllipse(fX - fRadius, fY - fRadius, fRadius * 2f, fRadius * 2f);
            AddHit(oPath, nSeries, nPoint, SimpleChartElement.DataPoint, sCat);
        }

        private void AddPolygonHit(PointF[] Pts, int nSeries, int nPoint, string sCat)
        {
            // Fewer than three points enclose no area, so no path is created.
            if (Pts == null || Pts.Length < 3) { return; }
            GraphicsPath oPath = new GraphicsPath();
            oPath.AddPolygon(Pts);
            AddHit(oPath, nSeries, nPoint, SimpleChartElement.DataPoint, sCat);
        }

        /// <summary>Render the chart into the supplied graphics inside rBounds. This is the main rendering entry point.</summary>
        public void Render(Graphics g, RectangleF rBounds)
        {
            // Hits and labels are reset before the early return, so after a skipped render HitTest
            // finds nothing instead of shapes from the previous image.
            ClearHits();
            CategoryLabels = new List<string>();
            // Bounds under 20 pixels in either direction draw nothing.
            if (g == null || rBounds.Width < 20 || rBounds.Height < 20) { return; }

            // Stored for HitTest, which runs after the translation below has been undone.
            _origin = rBounds.Location;
            // Saving the state lets the finally block restore the caller's transform, clip and
            // quality settings even when drawing throws.
            GraphicsState oState = g.Save();
            try
            {
                g.TranslateTransform(rBounds.X, rBounds.Y);
                // The clip is intersected with any existing clip, so nothing spills outside the
                // bounds.
                g.SetClip(new RectangleF(0, 0, rBounds.Width, rBounds.Height), CombineMode.Intersect);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                _g = g;
                _w = rBounds.Width;
                _h = rBounds.Height;
                // Fonts are set up after _g is assigned because the line height is measured
                // against this graphics.
                SetupFonts();

                // A colour with zero alpha paints nothing, so the image keeps whatever is behind
                // it.
                if (BackColor.A > 0)
                {
                    using (Brush oBrush = new SolidBrush(BackColor))
                    {
                        g.FillRectangle(oBrush, 0, 0, _w, _h);
                    }
                }

                DrawChart();
            }
            finally
            {
                // Fonts are rebuilt on each render from FontSize and the bounds, so they are
                // released here; _g is cleared so no helper can draw after the call.
                DisposeFonts();
                _g = null;
                g.Restore(oState);
            }
        }

        private void SetupFonts()
        {
            // An explicit point size becomes pixels by 96/72, so 12 pt gives 16 px; otherwise the
            // size is the shorter side divided by 32, clamped to 10..60 px, so 900 by 600 gives
            // 18.75 px.
            float fSize = FontSize > 0 ? FontSize * 96f / 72f : Math.Max(10f, Math.Min(60f, Math.Min(_w, _h) / 32f));
            // Zero legend size reuses the chart font size.
            float fLegendSize = LegendFontSize > 0 ? LegendFontSize * 96f / 72f : fSize;
            _fs = fSize;
            string sName = string.IsNullOrEmpty(FontName) ? "Arial" : FontName;
            _font = MakeFont(sName, fSize, FontStyle.Regular);
            _fontBold = MakeFont(sName, fSize, FontStyle.Bold);
            _fontTitle = MakeFont(sName, fSize * 1.5f, FontStyle.Bold);
            _fontSubTitle = MakeFont(sName, fSize * 1.1f, FontStyle.Regular);
            _fontLegend = MakeFont(sName, fLegendSize, FontStyle.Regular);
            // Line height comes from the regular font as measured against the current graphics.
            _fh = _font.GetHeight(_g);
        }

        private static Font MakeFont(string sName, float fPixels, FontStyle Style)
        {
            // Fonts below 4 px are raised to 4 px; if constructing the named font throws, the
            // generic sans serif family is used instead.
            float fSize = Math.Max(4f, fPixels);
            try { return new Font(sName, fSize, Style, GraphicsUnit.Pixel); }
            catch { return new Font(FontFamily.GenericSansSerif, fSize, Style, GraphicsUnit.Pixel); }
        }

        private void DisposeFonts()
        {
            if (_font != null) { _font.Dispose(); }
            if (_fontBold != null) { _fontBold.Dispose(); }
            if (_fontTitle != null) { _fontTitle.Dispose(); }
            if (_fontSubTitle != null) { _fontSubTitle.Dispose(); }
            if (_fontLegend != null) { _fontLegend.Dispose(); }
            // Nulling the fields lets a later call skip fonts that were never created.
            _font = _fontBold = _fontTitle = _fontSubTitle = _fontLegend = null;
        }

        private void DrawChart()
        {
            // Outer margin is 0.6 of the font size, for example 11.25 px with an 18.75 px font.
            float fPad = _fs * 0.6f;
            float fTop = fPad;

            if (!string.IsNullOrEmpty(Title))
            {
                SizeF oSize = Measure(Title, _fontTitle);
                DrawText(Title, _fontTitle, _w / 2f, fTop, StringAlignment.Center, StringAlignment.Near, TextColor);
                // Each drawn title moves the top edge down by its line height plus a fifth of the
                // font size.
                fTop += oSize.Height + _fs * 0.2f;
            }
            if (!string.IsNullOrEmpty(SubTitle))
            {
                SizeF oSize = Measure(SubTitle, _fontSubTitle);
                DrawText(SubTitle, _fontSubTitle, _w / 2f, fTop, StringAlignment.Center, StringAlignment.Near, TextColor);
                fTop += oSize.Height + _fs * 0.2f;
            }
            // The extra gap before the plot is added only when a title or subtitle was actually
            // drawn.
            if (fTop > fPad) { fTop += _fs * 0.3f; }

            RectangleF rArea = new RectangleF(fPad, fTop, _w - fPad * 2f, _h - fTop - fPad);
            // When less than 10 pixels remain, only the titles are drawn and no hits are recorded.
            if (rArea.Width < 10 || rArea.Height < 10) { return; }

            // The legend is drawn first at the right edge of the area; the area then shrinks by
            // the legend width plus one margin so the chart does not overlap it.
            List<LegendEntry> oLegend = ShowLegend ? BuildLegendEntries() : null;
            if (oLegend != null && oLegend.Count > 0)
            {
                float fLegendWidth = DrawLegend(oLegend, rArea);
                rArea.Width -= fLegendWidth + fPad;
                if (rArea.Width < 10) { return; }
            }

            // Every type not listed, including the column, line, area, bubble and candlestick
            // types, goes to the cartesian code.
            switch (ChartType)
            {
                case SimpleChartType.Pie:
                case SimpleChartType.Doughnut:
                    DrawPie(rArea);
                    break;
                case SimpleChartType.Pyramid:
                    DrawPyramid(rArea);
                    break;
                case SimpleChartType.Radar:
                    DrawRadar(rArea);
                    break;
                default:
                    DrawCartesian(rArea);
                    break;
            }
        }

        private SizeF Measure(string sText, Font f)
        {
            // Empty text still reports the font line height, so layout code can add heights
            // without special cases.
            if (string.IsNullOrEmpty(sText)) { return new SizeF(0, f.GetHeight(_g)); }
            // Uses the same typographic, no-wrap format as DrawText, so measured widths match the
            // drawn text.
            using (StringFormat oFormat = new StringFormat(StringFormat.GenericTypographic))
            {
                // Trailing spaces count toward the width, as they do when the text is drawn.
                oFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                SizeF s = _g.MeasureString(sText, f, new PointF(0, 0), oFormat);
                return new SizeF(s.Width, f.GetHeight(_g));
            }
        }

        /// <summary>
        /// The point is an anchor: horizontal Near, Center or Far puts the text to its right,
        /// centred on it or to its left, and the vertical alignment works the same way.
        /// </summary>
        private void DrawText(string sText, Font f, float fX, float fY, StringAlignment HAlign, StringAlignment VAlign, Color TextCol)
        {
            if (string.IsNullOrEmpty(sText)) { return; }
            using (StringFormat oFormat = new StringFormat(StringFormat.GenericTypographic))
            using (Brush oBrush = new SolidBrush(TextCol))
            {
                oFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                oFormat.Alignment = HAlign;
                oFormat.LineAlignment = VAlign;
                _g.DrawString(sText, f, oBrush, new PointF(fX, fY), oFormat);
            }
        }

        /// <summary>
        /// Drops one character at a time until the text plus "..." fits; if even one character with
        /// dots does not fit, the first character alone is returned. For example "September" in a
        /// width that holds "Sept..." gives "Sept...".
        /// </summary>
        private string Ellipsize(string sText, Font f, float fMaxWidth)
        {
            if (string.IsNullOrEmpty(sText)) { return sText; }
            if (Measure(sText, f).Width <= fMaxWidth) { return sText; }
            string s = sText;
            while (s.Length > 1)
            {
                s = s.Substring(0, s.Length - 1);
                if (Measure(s + "...", f).Width <= fMaxWidth) { return s + "..."; }
            }
            return sText.Substring(0, 1);
        }

        private static Color WithAlpha(Color c, int nAlpha)
        {
            // Alpha is clamped to 0..255, so out-of-range requests cannot throw.
            return Color.FromArgb(Math.Max(0, Math.Min(255, nAlpha)), c.R, c.G, c.B);
        }

        private static Color Darken(Color c, float fFactor)
        {
            // Multiplies each channel while keeping alpha, so factor 0.6 turns a channel of 200
            // into 120.
            return Color.FromArgb(c.A, (int)(c.R * fFactor), (int)(c.G * fFactor), (int)(c.B * fFactor));
        }

        private static Color Lighten(Color c, float fAmount)
        {
            // Moves each channel toward 255 by the given fraction, so 100 with 0.25 becomes 100 +
            // 155 * 0.25 = 138 after truncation.
            return Color.FromArgb(c.A, (int)(c.R + (255 - c.R) * fAmount), (int)(c.G + (255 - c.G) * fAmount), (int)(c.B + (255 - c.B) * fAmount));
        }

        private Color SeriesColor(int nSeries)
        {
            // A series' own colour wins when it is not empty.
            if (nSeries >= 0 && nSeries < Series.Count && !Series[nSeries].Color.IsEmpty)
            {
                return Series[nSeries].Color;
            }
            // The palette repeats by index; with its 15 colours series 15 reuses the first colour.
            return DefaultPalette[Math.Abs(nSeries) % DefaultPalette.Length];
        }

        private Color PointColor(int nSeries, SimpleChartPoint Point)
        {
            // A point colour overrides its series colour; the legend still shows the series
            // colour.
            if (Point != null && !Point.Color.IsEmpty) { return Point.Color; }
            return SeriesColor(nSeries);
        }

        private static bool IsNum(double d)
        {
            // NaN and both infinities are treated as missing values throughout the drawing code.
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }

        private string FormatValue(double dValue)
        {
            return FormatNumber(dValue, ValueFormat);
        }

        private string FormatNumber(double dValue, string sFormat)
        {
            // Missing values format as an empty string, so no label text is drawn for them.
            if (!IsNum(dValue)) { return ""; }
            // An empty format means "G"; a format string that makes ToString throw also falls back
            // to "G".
            try { return dValue.ToString(string.IsNullOrEmpty(sFormat) ? "G" : sFormat, Culture); }
            catch { return dValue.ToString("G", Culture); }
        }

        private string PointDataText(SimpleChartPoint Point)
        {
            // A non-null Text wins even when empty, which hides the value label for that point.
            if (Point.Text != null) { return Point.Text; }
            return FormatValue(Point.Y);
        }

        private string XText(SimpleChartPoint Point)
        {
            // A point label takes precedence over its formatted X value.
            if (!string.IsNullOrEmpty(Point.Label)) { return Point.Label; }
            return FormatX(Point.XValue, false);
        }

        private string FormatX(object XValue, bool bDatesOnlyDate)
        {
            // Dates use DateFormatFor, other formattable values use Culture with the default
            // format, anything else uses Convert.ToString, and null or DBNull gives an empty
            // string.
            if (XValue == null || XValue == DBNull.Value) { return ""; }
            if (XValue is DateTime)
            {
                DateTime dt = (DateTime)XValue;
                return dt.ToString(DateFormatFor(dt), Culture);
            }
            if (XValue is IFormattable)
            {
                try { return ((IFormattable)XValue).ToString(null, Culture); } catch { }
            }
            return Convert.ToString(XValue, Culture) ?? "";
        }

        private string DateFormatFor(DateTime Dt)
        {
            // An explicit XValueFormat always wins; otherwise Month gives month and year, Quarter
            // and Year give the year, and other units give a short date, or short date and time
            // when the value has a time of day.
            if (!string.IsNullOrEmpty(XValueFormat)) { return XValueFormat; }
            switch (DateUnit)
            {
                case SimpleChartDateUnit.Month:   return "MMM yyyy";
                case SimpleChartDateUnit.Quarter: return "yyyy";
                case SimpleChartDateUnit.Year:    return "yyyy";
                default: return Dt.TimeOfDay.Ticks == 0 ? "d" : "g";
            }
        }

        // --- category handling: union of category values across all series ---

        private void BuildCategories()
        {
            // Builds the category slots as the union of the X values of all series. For example
            // series A with X values Jan, Feb, Feb and series B with Feb, Mar give slots Jan, Feb,
            // Feb, Mar, cells for A of 0, 1, 2, -1 and cells for B of -1, 0, -1, 1.
            _cats = new List<Cat>();
            int nSeriesCount = Series.Count;
            _cell = new int[nSeriesCount][];

            // Date mode holds only when every point of every series has a DateTime X value; the
            // scan stops at the first other value.
            bool bUseDates = true;
            bool bAny = false;
            for (int nSeries = 0; nSeries < nSeriesCount && bUseDates; nSeries++)
            {
                foreach (SimpleChartPoint oPoint in Series[nSeries].Points)
                {
                    bAny = true;
                    if (!(oPoint.XValue is DateTime)) { bUseDates = false; break; }
                }
            }
            // With no points at all, date mode is off.
            bUseDates &= bAny;

            List<object> oKeys = new List<object>();
            Dictionary<string, int> oKeyIndex = new Dictionary<string, int>(StringComparer.Ordinal);
            Dictionary<string, string> oLabels = new Dictionary<string, string>(StringComparer.Ordinal);
            Dictionary<string, int> oDupMax = new Dictionary<string, int>(StringComparer.Ordinal);

            for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
            {
                Dictionary<string, int> oDup = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (SimpleChartPoint oPoint in Series[nSeries].Points)
                {
                    // Dates are keyed by their exact ticks, other values by their formatted text,
                    // so the integer 1 and the string "1" share a category.
                    string sKey = bUseDates ? ((DateTime)oPoint.XValue).Ticks.ToString(CultureInfo.InvariantCulture) : FormatX(oPoint.XValue, false);
                    if (!oKeyIndex.ContainsKey(sKey))
                    {
                        oKeyIndex[sKey] = oKeys.Count;
                        // Date mode keeps the DateTime so the keys can be sorted and gap-filled;
                        // otherwise the key string itself is stored and order is first appearance.
                        oKeys.Add(bUseDates ? oPoint.XValue : sKey);
                    }
                    // The first non-empty point label seen for a key, from any series, becomes the
                    // category label.
                    if (!string.IsNullOrEmpty(oPoint.Label) && !oLabels.ContainsKey(sKey)) { oLabels[sKey] = oPoint.Label; }
                    int nCount;
                    // oDup counts occurrences of a key within this series, and oDupMax keeps the
                    // largest count over all series, which is the number of slots that key gets.
                    oDup.TryGetValue(sKey, out nCount);
                    oDup[sKey] = ++nCount;
                    int nMax;
                    oDupMax.TryGetValue(sKey, out nMax);
                    if (nCount > nMax) { oDupMax[sKey] = nCount; }
                }
            }

            if (bUseDates)
            {
                List<DateTime> oSorted = new List<DateTime>();
                foreach (object v in oKeys) { oSorted.Add((DateTime)v); }
                // Date keys are sorted ascending before gaps are filled; string keys keep their
                // order of first appearance.
                oSorted.Sort();
                oSorted = FillDateGaps(oSorted);
                oKeys = new List<object>();
                foreach (DateTime dt in oSorted) { oKeys.Add(dt); }
            }

            Dictionary<string, int> oKeyBase = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int nKey = 0; nKey < oKeys.Count; nKey++)
            {
                object oKey = oKeys[nKey];
                string sKey = bUseDates ? ((DateTime)oKey).Ticks.ToString(CultureInfo.InvariantCulture) : (string)oKey;
                // oKeyBase records the first slot of each key, so the n-th occurrence in a series
                // lands at base plus n.
                oKeyBase[sKey] = _cats.Count;

                string sLabel;
                // Without a point label, dates get DateCategoryLabel and strings show the key
                // itself.
                if (!oLabels.TryGetValue(sKey, out sLabel)) { sLabel = bUseDates ? DateCategoryLabel((DateTime)oKey) : (string)oKey; }

                int nDup;
                if (!oDupMax.TryGetValue(sKey, out nDup) || nDup < 1) { nDup = 1; }
                for (int n = 0; n < nDup; n++)
                {
                    Cat oCat = new Cat();
                    oCat.Key = oKey;
                    oCat.Label = sLabel;
                    _cats.Add(oCat);
                }
            }

            // Second pass fills the cell table; every slot starts at -1, meaning no point in that
            // series.
            for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
            {
                int[] oCell = new int[_cats.Count];
                for (int n = 0; n < oCell.Length; n++) { oCell[n] = -1; }
                Dictionary<string, int> oFill = new Dictionary<string, int>(StringComparer.Ordinal);
                List<SimpleChartPoint> oPoints = Series[nSeries].Points;
                for (int nPoint = 0; nPoint < oPoints.Count; nPoint++)
                {
                    string sKey = bUseDates ? ((DateTime)oPoints[nPoint].XValue).Ticks.ToString(CultureInfo.InvariantCulture) : FormatX(oPoints[nPoint].XValue, false);
                    int nBase;
                    // Keys without a base slot are skipped instead of failing.
                    if (!oKeyBase.TryGetValue(sKey, out nBase)) { continue; }
                    int nFill;
                    oFill.TryGetValue(sKey, out nFill);
                    oFill[sKey] = nFill + 1;
                    oCell[nBase + nFill] = nPoint;
                }
                _cell[nSeries] = oCell;
            }

            // Published so callers can read the axis labels in slot order after the render.
            CategoryLabels = new List<string>();
            foreach (Cat oCat in _cats) { CategoryLabels.Add(oCat.Label); }
        }

        private string DateCategoryLabel(DateTime Dt)
        {
            // Quarter labels show the quarter number: month 5 gives (5 - 1) / 3 + 1 = Q2.
            if (string.IsNullOrEmpty(XValueFormat) && DateUnit == SimpleChartDateUnit.Quarter)
            {
                return Dt.Year.ToString(Culture) + " Q" + (((Dt.Month - 1) / 3) + 1).ToString(Culture);
            }
            return Dt.ToString(DateFormatFor(Dt), Culture);
        }

        /// <summary>
        /// Inserts dates at each DateUnit step between neighbouring sorted dates. For example with
        /// Day, the 1st and the 4th gain the 2nd and the 3rd. Steps are counted from the earlier
        /// date, so monthly steps do not drift; a gap takes at most 2000 steps and the whole list
        /// stops growing at 5000 entries.
        /// </summary>
        private List<DateTime> FillDateGaps(List<DateTime> Sorted)
        {
            // No unit or fewer than two dates leaves the list unchanged.
            if (DateUnit == SimpleChartDateUnit.None || Sorted.Count < 2) { return Sorted; }
            List<DateTime> oResult = new List<DateTime>();
            for (int n = 0; n < Sorted.Count; n++)
            {
                oResult.Add(Sorted[n]);
                if (n + 1 >= Sorted.Count) { break; }
                DateTime dtNext = Sorted[n + 1];
                int nStep = 1;
                DateTime dtStep = StepDate(Sorted[n], nStep);
                // A step equal to or past the next date ends the gap, so dates not aligned to the
                // unit add nothing.
                while (dtStep < dtNext && nStep < 2000 && oResult.Count < 5000)
                {
                    oResult.Add(dtStep);
                    nStep++;
                    dtStep = StepDate(Sorted[n], nStep);
                }
            }
            return oResult;
        }

        /// <summary>
        /// Returns the date advanced by the unit; an out-of-range result throws inside the Add call
        /// and is turned into DateTime.MaxValue, as are None and unknown units, which ends the gap
        /// loop in FillDateGaps.
        /// </summary>
        private DateTime StepDate(DateTime Dt, int nSteps)
        {
            try
            {
                switch (DateUnit)
                {
                    case SimpleChartDateUnit.Day:     return Dt.AddDays(nSteps);
                    case SimpleChartDateUnit.Week:    return Dt.AddDays(7 * nSteps);
                    case SimpleChartDateUnit.Month:   return Dt.AddMonths(nSteps);
                    case SimpleChartDateUnit.Quarter: return Dt.AddMonths(3 * nSteps);
                    case SimpleChartDateUnit.Year:    return Dt.AddYears(nSteps);
                }
            }
            catch { }
            return DateTime.MaxValue;
        }

        // --- per series live point lookup by category ---

        private SimpleChartPoint Pt(int nSeries, int nCat)
        {
            // A cell of -1 means the series has no point in that slot.
            int nIdx = _cell[nSeries][nCat];
            if (nIdx < 0) { return null; }
            return Series[nSeries].Points[nIdx];
        }

        /// <summary>
        /// Returns the point only when it can be drawn: candlesticks need any one of Y, High, Low,
        /// Open or Close, and every other type needs a numeric Y.
        /// </summary>
        private SimpleChartPoint Live(int nSeries, int nCat)
        {
            SimpleChartPoint oPoint = Pt(nSeries, nCat);
            if (oPoint == null) { return null; }
            if (ChartType == SimpleChartType.Candlestick)
            {
                if (!IsNum(oPoint.Y) && !IsNum(oPoint.High) && !IsNum(oPoint.Low) && !IsNum(oPoint.Open) && !IsNum(oPoint.Close)) { return null; }
            }
            else
            {
                if (!IsNum(oPoint.Y)) { return null; }
            }
            return oPoint;
        }

        // --- legend ---

        private List<LegendEntry> BuildLegendEntries()
        {
            // Pie-like charts list one entry per first-series point with a numeric Y, coloured by
            // SliceColor so the colours match the slices; other charts list one entry per series
            // that has points.
            List<LegendEntry> oLegend = new List<LegendEntry>();
            if (IsPieLike(ChartType))
            {
                if (Series.Count > 0)
                {
                    List<SimpleChartPoint> oPoints = Series[0].Points;
                    for (int n = 0; n < oPoints.Count; n++)
                    {
                        if (!IsNum(oPoints[n].Y)) { continue; }
                        LegendEntry oEntry = new LegendEntry();
                        oEntry.Text = XText(oPoints[n]);
                        oEntry.Color = SliceColor(n, oPoints[n]);
                        oLegend.Add(oEntry);
                    }
                }
            }
            else
            {
                for (int nSeries = 0; nSeries < Series.Count; nSeries++)
                {
                    if (Series[nSeries].Points.Count == 0) { continue; }
                    LegendEntry oEntry = new LegendEntry();
                    // Unnamed series are shown as "Series" plus their 1-based index.
                    oEntry.Text = string.IsNullOrEmpty(Series[nSeries].Name) ? "Series" + (nSeries + 1).ToString(Culture) : Series[nSeries].Name;
                    oEntry.Color = SeriesColor(nSeries);
                    oLegend.Add(oEntry);
                }
            }
            return oLegend;
        }

        private float DrawLegend(List<LegendEntry> Entries, RectangleF rArea)
        {
            // Marker squares are 0.7 of the legend line height and rows 1.25 of it.
            float fMarker = _fontLegend.GetHeight(_g) * 0.7f;
            float fGap = _fs * 0.4f;
            // Text width is capped at 30% of the area, at least 20 px; longer entries are cut with
            // dots.
            float fMaxTextWidth = Math.Max(20f, rArea.Width * 0.3f);
            float fTextWidth = 0f;
            foreach (LegendEntry e in Entries)
            {
                fTextWidth = Math.Max(fTextWidth, Math.Min(fMaxTextWidth, Measure(e.Text, _fontLegend).Width));
            }
            float fLegendWidth = fMarker + fGap + fTextWidth + fGap;
            float fRowH = _fontLegend.GetHeight(_g) * 1.25f;
            // Only as many rows as fit the area height are drawn, never fewer than one; the rest
            // are dropped.
            int nVisible = Math.Max(1, Math.Min(Entries.Count, (int)(rArea.Height / fRowH)));
            // The block is right-aligned and centred vertically; the returned width lets DrawChart
            // shrink the chart area.
            float fX = rArea.Right - fLegendWidth;
            float fY = rArea.Y + Math.Max(0f, (rArea.Height - nVisible * fRowH) / 2f);
            for (int n = 0; n < nVisible; n++)
            {
                float fRowY = fY + n * fRowH;
                using (Brush oBrush = new SolidBrush(Entries[n].Color))
                {
                    _g.FillRectangle(oBrush, fX, fRowY + (fRowH - fMarker) / 2f, fMarker, fMarker);
                }
                DrawText(Ellipsize(Entries[n].Text, _fontLegend, fTextWidth), _fontLegend, fX + fMarker + fGap, fRowY + fRowH / 2f, StringAlignment.Near, StringAlignment.Center, TextColor);
            }
            return fLegendWidth;
        }

        // --- axis scale ---

        /// <summary>
        /// Compute nice axis bounds and a step covering the data range.
        /// </summary>
        public static void NiceScale(double dMin, double dMax, int nMaxTicks, out double dNiceMin, out double dNiceMax, out double dStep)
        {
            // Non-numeric bounds fall back to 0..1 and reversed bounds are swapped.
            if (!IsNum(dMin) || !IsNum(dMax)) { dMin = 0.0; dMax = 1.0; }
            if (dMax < dMin) { double dTmp = dMin; dMin = dMax; dMax = dTmp; }
            // An empty range is padded by 10% of its magnitude, or by 1 near zero, so 5..5 becomes
            // 4.5..5.5 and 0..0 becomes -1..1.
            if (dMax - dMin < 1e-12)
            {
                double dPad = Math.Abs(dMax) * 0.1;
                if (dPad < 1e-12) { dPad = 1.0; }
                dMin = dMin - dPad;
                dMax = dMax + dPad;
            }
            if (nMaxTicks < 2) { nMaxTicks = 2; }

            // The range is rounded up to a 1, 2, 5 or 10 step, and the tick step is the nearest
            // such value. For 0..87 with 6 ticks: range 100, step 100 / 5 = 20, bounds 0 and 100.
            double dRange = NiceNum(dMax - dMin, false);
            dStep = NiceNum(dRange / (nMaxTicks - 1), true);
            if (dStep <= 0 || !IsNum(dStep)) { dStep = 1.0; }
            // The small epsilons stop floating-point noise from adding a whole extra step at
            // either end.
            dNiceMin = Math.Floor(dMin / dStep + 1e-9) * dStep;
            dNiceMax = Math.Ceiling(dMax / dStep - 1e-9) * dStep;

            // While the bounds need more intervals than allowed, the step grows to the next 2, 5
            // or 10 multiple, at most eight times; a step of 20 becomes 50.
            for (int n = 0; n < 8 && (dNiceMax - dNiceMin) / dStep > nMaxTicks - 1 + 1e-6; n++)
            {
                double dMag = Math.Pow(10, Math.Floor(Math.Log10(dStep) + 1e-9));
                double dMult = dStep / dMag;
                dStep = (dMult < 1.5 ? 2 : (dMult < 3.5 ? 5 : 10)) * dMag;
                dNiceMin = Math.Floor(dMin / dStep + 1e-9) * dStep;
                dNiceMax = Math.Ceiling(dMax / dStep - 1e-9) * dStep;
            }
            // Guarantees the maximum sits at least one step above the minimum.
            if (dNiceMax <= dNiceMin) { dNiceMax = dNiceMin + dStep; }

            // Any non-finite result falls back to 0..1 with step 0.2.
            if (!IsNum(dNiceMin) || !IsNum(dNiceMax) || !IsNum(dStep) || !IsNum(dNiceMax - dNiceMin))
            {
                dNiceMin = 0.0; dNiceMax = 1.0; dStep = 0.2;
            }
        }

        /// <summary>
        /// With bRound the nearest nice value is chosen, otherwise the smallest nice value not
        /// below the input: 87 gives 100, 20 rounded gives 20, 0.34 rounded gives 0.5.
        /// </summary>
        private static double NiceNum(double dRange, bool bRound)
        {
            if (dRange <= 0 || !IsNum(dRange)) { return 1.0; }
            double dExp = Math.Floor(Math.Log10(dRange));
            double dFrac = dRange / Math.Pow(10, dExp);
            double dNice;
            if (bRound)
            {
                dNice = dFrac < 1.5 ? 1 : (dFrac < 3 ? 2 : (dFrac < 7 ? 5 : 10));
            }
            else
            {
                dNice = dFrac <= 1 ? 1 : (dFrac <= 2 ? 2 : (dFrac <= 5 ? 5 : 10));
            }
            return dNice * Math.Pow(10, dExp);
        }

        private string TickText(double dValue, bool bPercent)
        {
            // Values within 1e-12 of zero are snapped to zero so floating-point residue prints as
            // zero.
            if (Math.Abs(dValue) < 1e-12) { dValue = 0.0; }
            // Percent ticks are rounded to whole numbers with a percent sign.
            if (bPercent) { return Math.Round(dValue).ToString("0", Culture) + "%"; }
            return FormatNumber(dValue, string.IsNullOrEmpty(AxisValueFormat) ? ValueFormat : AxisValueFormat);
        }

        /// <summary>
        /// Maps a value onto the plot: with range 0..100, bottom 500 and height 400, the value 25
        /// gives 500 - 0.25 * 400 = 400. Missing values or an empty range give the bottom edge.
        /// </summary>
        private float YPos(double dValue)
        {
            double dRange = _yMax - _yMin;
            if (dRange <= 0 || !IsNum(dValue)) { return _plot.Bottom; }
            double dFrac = (dValue - _yMin) / dRange;
            if (!IsNum(dFrac)) { return _plot.Bottom; }
            // The fraction is clamped to ±50 plot heights so values far outside the axis still
            // give finite coordinates.
            dFrac = Math.Max(-50.0, Math.Min(50.0, dFrac));
            return _plot.Bottom - (float)dFrac * _plot.Height;
        }

        /// <summary>
        /// Headroom above the plot is reserved when value labels are on globally or any series
        /// turns them on explicitly.
        /// </summary>
        private bool AnyValueLabels()
        {
            if (ShowValues) { return true; }
            foreach (SimpleChartSeries oSeries in Series)
            {
                if (oSeries.ShowValues == true) { return true; }
            }
            return false;
        }

        private bool SeriesShowsValues(int nSeries)
        {
            SimpleChartSeries s = Series[nSeries];
            // A series setting, true or false, overrides the chart-wide ShowValues.
            return s.ShowValues.HasValue ? s.ShowValues.Value : ShowValues;
        }

        /// <summary>
        /// Draws a frame with NoDataText centred in it; no hits are recorded.
        /// </summary>
        private void DrawNoData(RectangleF rArea)
        {
            using (Pen oPen = new Pen(BorderColor, 1f))
            {
                _g.DrawRectangle(oPen, rArea.X, rArea.Y, rArea.Width, rArea.Height);
            }
            DrawText(NoDataText, _font, rArea.X + rArea.Width / 2f, rArea.Y + rArea.Height / 2f, StringAlignment.Center, StringAlignment.Center, TextColor);
        }

        // --- cartesian charts: column, line, area, bubble and candlestick ---

        private void DrawCartesian(RectangleF rArea)
        {
            // Categories are rebuilt on every render, so changes to Series show up at the next
            // Render call.
            BuildCategories();
            int nCats = _cats.Count;
            int nSeriesCount = Series.Count;
            // No categories means no point had an X value at all, so only the no-data frame is
            // drawn.
            if (nCats == 0)
            {
                DrawNoData(rArea);
                return;
            }

            bool bStacked = IsStacked(ChartType);
            bool bPercent = IsPercentStacked(ChartType);
            bool bColumnLike = IsColumnLike(ChartType);
            bool bAreaLike = IsAreaLike(ChartType);

            // Bounds start inverted so the first value sets both; if no live value exists they
            // stay inverted and become 0..1 below.
            double dMinV = double.MaxValue, dMaxV = double.MinValue;
            // Percent stacks always span 0..100.
            if (bPercent)
            {
                dMinV = 0; dMaxV = 100;
            }
            else if (bStacked)
            {
                // Stacked charts sum positives and negatives separately per category, so values 3,
                // -2 and 4 give 7 at the top and -2 at the bottom.
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    double dPos = 0, dNeg = 0;
                    for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                    {
                        SimpleChartPoint oPoint = Live(nSeries, nCat);
                        if (oPoint == null) { continue; }
                        if (oPoint.Y >= 0) { dPos += oPoint.Y; } else { dNeg += oPoint.Y; }
                    }
                    dMaxV = Math.Max(dMaxV, dPos);
                    dMinV = Math.Min(dMinV, dNeg);
                }
            }
            else
            {
                for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                {
                    for (int nCat = 0; nCat < nCats; nCat++)
                    {
                        SimpleChartPoint oPoint = Live(nSeries, nCat);
                        if (oPoint == null) { continue; }
                        // Candlesticks include all five values so wicks stay inside the axis.
                        if (ChartType == SimpleChartType.Candlestick)
                        {
                            foreach (double dV in new double[] { oPoint.Y, oPoint.High, oPoint.Low, oPoint.Open, oPoint.Close })
                            {
                                if (!IsNum(dV)) { continue; }
                                dMinV = Math.Min(dMinV, dV);
                                dMaxV = Math.Max(dMaxV, dV);
                            }
                        }
                        else
                        {
                            dMinV = Math.Min(dMinV, oPoint.Y);
                            dMaxV = Math.Max(dMaxV, oPoint.Y);
                        }
                    }
                }
            }
            if (dMinV > dMaxV) { dMinV = 0; dMaxV = 1; }

            // Columns and areas always include the zero baseline. Other types start at zero only
            // when every value is non-negative and the minimum is below half the maximum, so
            // 10..50 becomes 0..50 while 30..50 stays.
            if (bColumnLike || bAreaLike)
            {
                dMinV = Math.Min(dMinV, 0);
                dMaxV = Math.Max(dMaxV, 0);
            }
            else if (dMinV >= 0 && dMinV < dMaxV * 0.5)
            {
                dMinV = 0;
            }

            // YAxisMax applies only to clustered columns and only when above the data minimum.
            bool bUseMax = bColumnLike && !bStacked && !bPercent && IsNum(YAxisMax) && YAxisMax > dMinV;
            if (bUseMax) { dMaxV = YAxisMax; }

            float fTickPad = _fs * 0.4f;
            float fLineH = _fontBold.GetHeight(_g);
            // Room above the plot for value labels is 1.4 lines when any are shown, otherwise a
            // small margin.
            float fValueH = AnyValueLabels() ? _fh * 1.4f : _fs * 0.3f;
            // Column-like charts with the 3D effect get a depth of 0.9 font sizes; it is reserved
            // at the top and right of the plot.
            _depth3 = (Enable3D && bColumnLike) ? _fs * 0.9f : 0f;
            // Tick count follows the area height: 500 px with a 21 px line gives 500 * 0.6 / (21 *
            // 2.6) = 5, clamped to 3..11.
            int nMaxTicks = Math.Max(3, Math.Min(11, (int)(rArea.Height * 0.6f / (_fh * 2.6f))));

            double dStepV;
            NiceScale(dMinV, dMaxV, nMaxTicks, out _yMin, out _yMax, out dStepV);
            // Percent charts keep 0..100 with a step of at least 10.
            if (bPercent) { _yMin = 0; _yMax = 100; dStepV = Math.Max(10, dStepV); }
            // The user maximum replaces the nice maximum and need not be a multiple of the step.
            if (bUseMax) { _yMax = YAxisMax; }

            List<double> oTicks = new List<double>();
            // With a user maximum the count is floored so no tick passes it: 0..130 with step 20
            // gives 6 intervals, ticks 0..120. The count is then kept within 1..50.
            int nTickCount = bUseMax ? (int)Math.Floor((_yMax - _yMin) / dStepV + 1e-9) : (int)Math.Round((_yMax - _yMin) / dStepV);
            nTickCount = Math.Max(1, Math.Min(nTickCount, 50));
            for (int nTick = 0; nTick <= nTickCount; nTick++)
            {
                oTicks.Add(_yMin + nTick * dStepV);
            }

            // The widest tick label sets the left margin of the plot.
            float fLabelW = 0f;
            foreach (double dT in oTicks)
            {
                fLabelW = Math.Max(fLabelW, Measure(TickText(dT, bPercent), _font).Width);
            }
            float fYTitleH = string.IsNullOrEmpty(YAxisTitle) ? 0f : fLineH + fTickPad;
            float fXTitleH = string.IsNullOrEmpty(XAxisTitle) ? 0f : fLineH + fTickPad;

            float fXLabelW = 0f;
            // Category labels are cut with dots to a quarter of the chart width, at least 30 px.
            float fMaxCatW = Math.Max(30f, _w * 0.25f);
            List<string> oCatText = new List<string>();
            for (int n = 0; n < nCats; n++)
            {
                string sText = Ellipsize(_cats[n].Label, _font, fMaxCatW);
                oCatText.Add(sText);
                fXLabelW = Math.Max(fXLabelW, Measure(sText, _font).Width);
            }

            // Angles are clamped to ±90 degrees; anything under 5 degrees is drawn horizontally.
            float fAngle = Math.Max(-90f, Math.Min(90f, XLabelAngle));
            bool bHorizontal = Math.Abs(fAngle) < 5f;
            double dRad = Math.Abs(fAngle) * Math.PI / 180.0;
            // A rotated label needs width * sin + height * cos: an 80 px label with a 20 px line
            // at 45 degrees needs about 70.7 px below the plot.
            float fLabelBand = bHorizontal
                ? _fh
                : (float)(fXLabelW * Math.Sin(dRad) + _fh * Math.Cos(dRad));

            // Left edge leaves room for the Y title, tick labels and tick padding.
            float fPlotX = rArea.X + fYTitleH + fLabelW + fTickPad;
            // Right and top edges leave room for the 3D faces that DrawBar draws above and to the
            // right of each bar.
            float fPlotRight = rArea.Right - _fs * 0.5f - _depth3;
            float fPlotY = rArea.Y + fValueH + _depth3;
            float fPlotBottom = rArea.Bottom - fXTitleH - fLabelBand - fTickPad * 2f;

            // The slot width is estimated before the final plot exists, to see whether the first
            // label would stick out past the left edge.
            float fSlot = Math.Max(1f, (fPlotRight - fPlotX) / nCats);
            float fHalfExtent = bHorizontal ? fXLabelW / 2f : (float)(fXLabelW * Math.Cos(dRad));
            // Moves the plot right when the first category label would extend past the area's left
            // edge.
            if (fPlotX < rArea.X + fHalfExtent - fSlot / 2f) { fPlotX = rArea.X + fHalfExtent - fSlot / 2f; }
            if (bHorizontal)
            {
                // For horizontal labels the right edge is pulled in when half of the widest label
                // is wider than half a slot, so the last label stays inside.
                float fGapBelow = fXLabelW / 2f - fSlot / 2f;
                if (fGapBelow > 0) { fPlotRight = Math.Min(fPlotRight, rArea.Right - fGapBelow); }
            }
            // A plot under 20 px in either direction draws nothing more, leaving the hit list
            // empty.
            if (fPlotRight - fPlotX < 20 || fPlotBottom - fPlotY < 20) { return; }

            _plot = new RectangleF(fPlotX, fPlotY, fPlotRight - fPlotX, fPlotBottom - fPlotY);
            // Slot width per category; every series places its shape at the slot centre, Left +
            // (index + 0.5) * step.
            float fTickStep = _plot.Width / nCats;

            using (Pen oGrid = new Pen(GridColor, 1f))
            {
                foreach (double dT in oTicks)
                {
                    float fY = YPos(dT);
                    _g.DrawLine(oGrid, _plot.Left, fY, _plot.Right, fY);
                    DrawText(TickText(dT, bPercent), _font, _plot.Left - fTickPad, fY, StringAlignment.Far, StringAlignment.Center, TextColor);
                }
                // Vertical separators between slots are drawn only up to 60 categories.
                if (nCats <= 60)
                {
                    for (int n = 1; n < nCats; n++)
                    {
                        float fX = _plot.Left + n * fTickStep;
                        _g.DrawLine(oGrid, fX, _plot.Top, fX, _plot.Bottom);
                    }
                }
            }
            using (Pen oFrame = new Pen(BorderColor, 1f))
            {
                _g.DrawRectangle(oFrame, _plot.X, _plot.Y, _plot.Width, _plot.Height);
            }
            // A darker, thicker zero line is drawn only when the axis crosses zero.
            if (_yMin < 0 && _yMax > 0)
            {
                using (Pen oZero = new Pen(Darken(GridColor, 0.6f), 1.5f))
                {
                    float fY0 = YPos(0);
                    _g.DrawLine(oZero, _plot.Left, fY0, _plot.Right, fY0);
                }
            }

            // An explicit interval is used as is; zero picks the smallest step at which labels do
            // not overlap.
            int nLabelStep = XLabelInterval > 0 ? XLabelInterval : 1;
            if (XLabelInterval <= 0)
            {
                // Horizontal labels need their width plus padding per shown label; rotated labels
                // need line height / sin(angle), with the sine floored at 0.2. A 30 px slot, 20 px
                // line and 45 degrees give 32.5 px, so every second label is drawn.
                float fAngleLabelW = bHorizontal
                    ? fXLabelW + fTickPad
                    : (float)(_fh * 1.15 / Math.Max(0.2, Math.Sin(dRad)));
                nLabelStep = Math.Max(1, (int)Math.Ceiling(fAngleLabelW / fTickStep));
            }
            for (int nCat = 0; nCat < nCats; nCat += nLabelStep)
            {
                float fX = _plot.Left + (nCat + 0.5f) * fTickStep;
                DrawXLabel(oCatText[nCat], fX, _plot.Bottom + fTickPad, fAngle, bHorizontal);
            }

            if (!string.IsNullOrEmpty(XAxisTitle))
            {
                // The X title sits one line above the bottom of the area, centred under the plot.
                DrawText(XAxisTitle, _fontBold, _plot.Left + _plot.Width / 2f, rArea.Bottom - fLineH, StringAlignment.Center, StringAlignment.Near, TextColor);
            }
            if (!string.IsNullOrEmpty(YAxisTitle))
            {
                // The Y title is drawn rotated by -90 degrees around a point near the left edge;
                // saving and restoring the state keeps later drawing unrotated.
                GraphicsState oState = _g.Save();
                _g.TranslateTransform(rArea.X + fLineH / 2f, _plot.Top + _plot.Height / 2f);
                _g.RotateTransform(-90f);
                DrawText(YAxisTitle, _fontBold, 0, 0, StringAlignment.Center, StringAlignment.Center, TextColor);
                _g.Restore(oState);
            }

            // Any other type reaching this point draws clustered columns.
            switch (ChartType)
            {
                case SimpleChartType.Column:
                    DrawColumns(fTickStep, false);
                    break;
                case SimpleChartType.StackedColumn:
                case SimpleChartType.StackedColumn100:
                    DrawColumns(fTickStep, true);
                    break;
                case SimpleChartType.Point:
                case SimpleChartType.Line:
                case SimpleChartType.StepLine:
                    DrawLines(fTickStep);
                    break;
                case SimpleChartType.Area:
                    DrawAreas(fTickStep, false);
                    break;
                case SimpleChartType.StackedArea:
                case SimpleChartType.StackedArea100:
                    DrawAreas(fTickStep, true);
                    break;
                case SimpleChartType.Bubble:
                    DrawBubbles(fTickStep);
                    break;
                case SimpleChartType.Candlestick:
                    DrawCandles(fTickStep);
                    break;
                default:
                    DrawColumns(fTickStep, false);
                    break;
            }
        }

        private void DrawXLabel(string sLabel, float fCenterX, float fY, float fAngle, bool bHorizontal)
        {
            if (string.IsNullOrEmpty(sLabel)) { return; }
            // Horizontal labels hang centred below the anchor.
            if (bHorizontal)
            {
                DrawText(sLabel, _font, fCenterX, fY, StringAlignment.Center, StringAlignment.Near, TextColor);
                return;
            }
            GraphicsState oState = _g.Save();
            _g.TranslateTransform(fCenterX, fY);
            _g.RotateTransform(fAngle);
            // The rotated text ends at the anchor for negative angles and starts there for
            // positive ones, so in both cases it runs away from the axis, downward.
            StringAlignment HAlign = fAngle < 0 ? StringAlignment.Far : StringAlignment.Near;
            DrawText(sLabel, _font, 0, 0, HAlign, StringAlignment.Center, TextColor);
            _g.Restore(oState);
        }

        private void DrawValueLabel(string sText, float fX, float fY, bool bAbove)
        {
            if (string.IsNullOrEmpty(sText)) { return; }
            // Above puts the text's bottom edge 0.15 font sizes over the point; below puts its top
            // edge 0.15 font sizes under it.
            DrawText(sText, _font, fX, bAbove ? fY - _fs * 0.15f : fY + _fs * 0.15f, StringAlignment.Center, bAbove ? StringAlignment.Far : StringAlignment.Near, TextColor);
        }

        /// <summary>
        /// Rebuilds the rectangle that DrawValueLabel fills, centred on x, so clicking a value
        /// label hits its point.
        /// </summary>
        private void RegisterLabelHit(string sText, float fX, float fY, bool bAbove, int nSeries, int nPoint, string sCat)
        {
            SizeF oSize = Measure(sText, _font);
            float fTop = bAbove ? fY - _fs * 0.15f - oSize.Height : fY + _fs * 0.15f;
            AddRectHit(new RectangleF(fX - oSize.Width / 2f, fTop, oSize.Width, oSize.Height), nSeries, nPoint, SimpleChartElement.DataPointLabel, sCat);
        }

        /// <summary>
        /// Selected points get a 4 px black frame whatever their border settings; otherwise a
        /// positive BorderWidth draws a frame in BorderColor, or black when it is empty.
        /// </summary>
        private void ApplyPointBorder(SimpleChartPoint Point, RectangleF r)
        {
            float fWidth = 0f;
            Color oColor = Color.Black;
            if (Point.Selected) { fWidth = 4f; }
            else if (Point.BorderWidth > 0) { fWidth = Point.BorderWidth; oColor = Point.BorderColor.IsEmpty ? Color.Black : Point.BorderColor; }
            if (fWidth <= 0) { return; }
            using (Pen oPen = new Pen(oColor, fWidth))
            {
                oPen.LineJoin = LineJoin.Miter;
                _g.DrawRectangle(oPen, r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Fill a bar with a zigzag gap across its middle, used for clipped values above the
        /// axis maximum. Short or narrow bars are filled plainly.
        /// </summary>
        private void FillBrokenBar(RectangleF r, Color Fill)
        {
            // Bars shorter than six font sizes or narrower than 4 px are too small for the break
            // and are filled plainly.
            if (r.Height < _fs * 6f || r.Width < 4f)
            {
                using (Brush oBrush = new SolidBrush(Fill)) { _g.FillRectangle(oBrush, r); }
                return;
            }
            // The break is a zigzag through the middle of the bar that alternates by ±fHalfStep
            // and slopes upward to the right by fHalfWidth, leaving an empty band 2 * fCut high.
            float fHalfStep = Math.Min(_fs * 0.7f, r.Width / 6f);
            float fHalfWidth = Math.Min(_fs * 3.2f, r.Width * 0.5f);
            float fCut = Math.Max(1.5f, _fs * 0.22f);
            float fMid = (r.Top + r.Bottom) / 2f;
            // The top piece runs from the bar's top corners down to the zigzag, traced right to
            // left; the bottom piece traces the zigzag left to right, then the bottom corners.
            PointF[] oTop = new PointF[8];
            PointF[] oBottom = new PointF[8];
            oTop[0] = new PointF(r.Left, r.Top);
            oTop[1] = new PointF(r.Right, r.Top);
            oBottom[6] = new PointF(r.Right, r.Bottom);
            oBottom[7] = new PointF(r.Left, r.Bottom);
            for (int n = 0; n <= 5; n++)
            {
                float x = r.Left + r.Width * n / 5f;
                float yAbove = fMid + (n % 2 == 0 ? -fHalfStep : fHalfStep) + fHalfWidth / 2f - fHalfWidth * n / 5f;
                oTop[7 - n] = new PointF(x, yAbove - fCut);
                oBottom[n] = new PointF(x, yAbove + fCut);
            }
            using (Brush oBrush = new SolidBrush(Fill))
            {
                _g.FillPolygon(oBrush, oTop);
                _g.FillPolygon(oBrush, oBottom);
            }
        }

        private void DrawBar(RectangleF r, Color Fill, SimpleChartPoint Point, int nSeries, int nPoint, string sCat, bool bBroken = false)
        {
            // Bars are at least 1 px in each direction so zero values still show and can be hit.
            if (r.Height < 1) { r.Height = 1; }
            if (r.Width < 1) { r.Width = 1; }

            // In 3D the top face is drawn lighter and the right face darker, both shifted up and
            // to the right, before the front face; each face gets its own hit.
            if (_depth3 > 0f)
            {
                // Depth is limited to half the bar width so narrow bars do not get oversized
                // faces.
                float fDepth = Math.Min(_depth3, r.Width * 0.5f);
                float fShift = fDepth * 0.7f;
                PointF[] oTop = new PointF[] { new PointF(r.Left, r.Top), new PointF(r.Left + fDepth, r.Top - fShift), new PointF(r.Right + fDepth, r.Top - fShift), new PointF(r.Right, r.Top) };
                PointF[] oSide = new PointF[] { new PointF(r.Right, r.Top), new PointF(r.Right + fDepth, r.Top - fShift), new PointF(r.Right + fDepth, r.Bottom - fShift), new PointF(r.Right, r.Bottom) };
                using (Brush oBrush = new SolidBrush(Lighten(Fill, 0.25f))) { _g.FillPolygon(oBrush, oTop); }
                using (Brush oBrush = new SolidBrush(Darken(Fill, 0.7f))) { _g.FillPolygon(oBrush, oSide); }
                AddPolygonHit(oTop, nSeries, nPoint, sCat);
                AddPolygonHit(oSide, nSeries, nPoint, sCat);
            }

            if (bBroken)
            {
                FillBrokenBar(r, Fill);
            }
            else
            {
                using (Brush oBrush = new SolidBrush(Fill)) { _g.FillRectangle(oBrush, r); }
            }
            ApplyPointBorder(Point, r);

            // The hit rectangle is 2 px taller at each end so very short bars can still be hit.
            RectangleF rHit = r;
            rHit.Inflate(0f, 2f);
            AddRectHit(rHit, nSeries, nPoint, SimpleChartElement.DataPoint, sCat);
        }

        private void DrawColumns(float fSlot, bool bStacked)
        {
            int nCats = _cats.Count;
            int nSeriesCount = Series.Count;
            bool bPercent = IsPercentStacked(ChartType);
            // The baseline is zero clamped into the axis range; with an axis of 20..100 the bars
            // grow from 20.
            float fZeroY = YPos(Math.Max(_yMin, Math.Min(0, _yMax)));

            for (int nCat = 0; nCat < nCats; nCat++)
            {
                float fCatX = _plot.Left + (nCat + 0.5f) * fSlot;
                string sCatLabel = _cats[nCat].Label;

                if (!bStacked)
                {
                    // Clustered bars share 75% of the slot equally among all series, including
                    // series without a point here, so every series keeps a fixed position. A slot
                    // of 80 px and 3 series give 20 px bars.
                    float fGroupW = fSlot * 0.75f;
                    float fBarW = fGroupW / Math.Max(1, nSeriesCount);
                    for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                    {
                        SimpleChartPoint oPoint = Live(nSeries, nCat);
                        if (oPoint == null) { continue; }
                        float fLeft = fCatX - fGroupW / 2f + nSeries * fBarW;
                        float fTop = YPos(oPoint.Y);
                        // A clipped point above the axis maximum is drawn up to the plot top with
                        // a zigzag break.
                        bool bBroken = oPoint.Clipped && oPoint.Y > _yMax;
                        if (bBroken) { fTop = _plot.Top; }
                        // The rectangle spans from the value to the baseline, so negative values
                        // hang below it.
                        RectangleF r = new RectangleF(fLeft, Math.Min(fTop, fZeroY), fBarW, Math.Abs(fZeroY - fTop));
                        DrawBar(r, PointColor(nSeries, oPoint), oPoint, nSeries, _cell[nSeries][nCat], sCatLabel, bBroken);
                        if (SeriesShowsValues(nSeries))
                        {
                            string sText = PointDataText(oPoint);
                            bool bAbove = oPoint.Y >= 0 && !bBroken;
                            // Positive labels sit above the bar top and negative ones below the
                            // bar bottom; a broken bar's label goes just inside its top edge.
                            float fLabelY = bBroken ? fTop : (bAbove ? Math.Min(fTop, fZeroY) : Math.Max(fTop, fZeroY));
                            float fLabelX = fLeft + fBarW / 2f;
                            // With 3D the label is shifted onto the centre of the top face.
                            if (_depth3 > 0f)
                            {
                                float fDepth = Math.Min(_depth3, fBarW * 0.5f);
                                fLabelX += fDepth / 2f;
                                fLabelY -= fDepth * 0.7f;
                            }
                            DrawValueLabel(sText, fLabelX, fLabelY, bAbove);
                            // Hits store the point index from the cell table, so HitTest returns
                            // the point's position in its own series.
                            RegisterLabelHit(sText, fLabelX, fLabelY, bAbove, nSeries, _cell[nSeries][nCat], sCatLabel);
                        }
                    }
                    continue;
                }

                // dTotal is the running top of positive segments and dNeg the running bottom of
                // negative ones.
                double dTotal = 0;
                double dNeg = 0;
                double dStackTotal = 0;
                // Percent stacks use each value's share of the absolute sum: 30, -10 and 60 stack
                // upward as 30%, 10% and 60%. A category whose sum is zero is skipped.
                if (bPercent)
                {
                    for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                    {
                        SimpleChartPoint oPoint = Live(nSeries, nCat);
                        if (oPoint != null) { dStackTotal += Math.Abs(oPoint.Y); }
                    }
                    if (dStackTotal <= 0) { continue; }
                }
                float fBarWidth = fSlot * 0.6f;
                for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint == null) { continue; }
                    double dV = bPercent ? Math.Abs(oPoint.Y) / dStackTotal * 100.0 : oPoint.Y;
                    // Zero segments draw nothing and record no hit.
                    if (dV == 0) { continue; }
                    double dStart;
                    double dEnd;
                    // Positive segments stack upward from the previous positive top, negative ones
                    // downward from the previous negative bottom.
                    if (dV >= 0) { dStart = dTotal; dEnd = dTotal + dV; dTotal = dEnd; }
                    else { dEnd = dNeg; dStart = dNeg + dV; dNeg = dStart; }
                    float fTop = YPos(dEnd);
                    float fBottom = YPos(dStart);
                    RectangleF r = new RectangleF(fCatX - fBarWidth / 2f, fTop, fBarWidth, fBottom - fTop);
                    DrawBar(r, PointColor(nSeries, oPoint), oPoint, nSeries, _cell[nSeries][nCat], sCatLabel, false);
                    // Stacked labels are drawn centred inside a segment and only when it is at
                    // least one line tall.
                    if (SeriesShowsValues(nSeries) && r.Height >= _fh)
                    {
                        string sText = PointDataText(oPoint);
                        DrawText(sText, _font, fCatX, r.Top + r.Height / 2f, StringAlignment.Center, StringAlignment.Center, TextColor);
                        // Passing the centre plus half a line as an above-anchor makes the hit
                        // rectangle sit on the centred text.
                        RegisterLabelHit(sText, fCatX, r.Top + r.Height / 2f + _fh / 2f, true, nSeries, _cell[nSeries][nCat], sCatLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Each series becomes a polyline through the slot centres of its live points; missing
        /// points are skipped, so the line joins across the gap.
        /// </summary>
        private void DrawLines(float fSlot)
        {
            int nCats = _cats.Count;
            bool bStep = ChartType == SimpleChartType.StepLine;
            bool bMarkersOnly = ChartType == SimpleChartType.Point;
            float fWidth = Math.Max(2f, _fs * 0.12f);
            float fRadius = Math.Max(3f, _fs * 0.28f);

            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                Color oColor = SeriesColor(nSeries);
                List<PointF> oPts = new List<PointF>();
                List<int> oCats = new List<int>();
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint == null) { continue; }
                    oPts.Add(new PointF(_plot.Left + (nCat + 0.5f) * fSlot, YPos(oPoint.Y)));
                    oCats.Add(nCat);
                }
                // Point charts draw markers only, and a line needs at least two points.
                if (!bMarkersOnly && oPts.Count >= 2)
                {
                    List<PointF> oPath = new List<PointF>();
                    for (int n = 0; n < oPts.Count; n++)
                    {
                        oPath.Add(oPts[n]);
                        // A step line adds a corner at the next point's x and the current y,
                        // giving a horizontal then vertical path.
                        if (bStep && n + 1 < oPts.Count) { oPath.Add(new PointF(oPts[n + 1].X, oPts[n].Y)); }
                    }
                    using (Pen oPen = new Pen(oColor, fWidth))
                    {
                        oPen.LineJoin = LineJoin.Round;
                        _g.DrawLines(oPen, oPath.ToArray());
                    }
                }
                for (int n = 0; n < oPts.Count; n++)
                {
                    int nCat = oCats[n];
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    Color oFill = PointColor(nSeries, oPoint);
                    DrawMarker(oPts[n], fRadius, oFill, oPoint);
                    // The hit circle is 3 px larger than the marker and at least 6 px in radius,
                    // so small markers stay easy to hit.
                    AddCircleHit(oPts[n].X, oPts[n].Y, Math.Max(fRadius + 3, 6f), nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    if (SeriesShowsValues(nSeries))
                    {
                        string sText = PointDataText(oPoint);
                        DrawValueLabel(sText, oPts[n].X, oPts[n].Y - fRadius, true);
                        RegisterLabelHit(sText, oPts[n].X, oPts[n].Y - fRadius, true, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the marker circle, then outlines it: selected points get a 4 px black edge,
        /// otherwise a positive BorderWidth is used with BorderColor or black.
        /// </summary>
        private void DrawMarker(PointF Center, float fRadius, Color Fill, SimpleChartPoint Point)
        {
            using (Brush oBrush = new SolidBrush(Fill))
            {
                _g.FillEllipse(oBrush, Center.X - fRadius, Center.Y - fRadius, fRadius * 2, fRadius * 2);
            }
            float fEdge = Point.Selected ? 4f : Point.BorderWidth;
            if (fEdge <= 0) { return; }
            using (Pen oPen = new Pen((Point.Selected || Point.BorderColor.IsEmpty) ? Color.Black : Point.BorderColor, fEdge))
            {
                _g.DrawEllipse(oPen, Center.X - fRadius, Center.Y - fRadius, fRadius * 2, fRadius * 2);
            }
        }

        /// <summary>
        /// Computes a bottom (dTopS) and top (dTopT) value per series and category. Stacked charts
        /// count missing points as zero so the stack stays continuous: A = 5 and B = 3 give A from
        /// 0 to 5 and B from 5 to 8. Non-stacked areas start at the baseline.
        /// </summary>
        private void DrawAreas(float fSlot, bool bStacked)
        {
            int nCats = _cats.Count;
            int nSeriesCount = Series.Count;
            bool bPercent = IsPercentStacked(ChartType);
            float fBaseLine = YPos(Math.Max(_yMin, Math.Min(0, _yMax)));

            double[][] dTopS = new double[nSeriesCount][];
            double[][] dTopT = new double[nSeriesCount][];
            bool[][] bExist = new bool[nSeriesCount][];
            for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
            {
                dTopS[nSeries] = new double[nCats];
                dTopT[nSeries] = new double[nCats];
                bExist[nSeries] = new bool[nCats];
            }
            for (int nCat = 0; nCat < nCats; nCat++)
            {
                double dStackTotal = 0;
                if (bPercent)
                {
                    for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                    {
                        SimpleChartPoint oPoint = Live(nSeries, nCat);
                        if (oPoint != null) { dStackTotal += Math.Abs(oPoint.Y); }
                    }
                }
                double dRunning = 0;
                for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    bExist[nSeries][nCat] = oPoint != null;
                    double dV = oPoint == null ? 0 : oPoint.Y;
                    // Percent areas use the absolute share of the category sum, or zero when the
                    // sum is zero.
                    if (bPercent) { dV = dStackTotal > 0 ? Math.Abs(dV) / dStackTotal * 100.0 : 0; }
                    if (bStacked)
                    {
                        dTopS[nSeries][nCat] = dRunning;
                        dRunning += dV;
                        dTopT[nSeries][nCat] = dRunning;
                    }
                    else
                    {
                        dTopS[nSeries][nCat] = 0;
                        dTopT[nSeries][nCat] = dV;
                    }
                }
            }

            float fMarkRadius = Math.Max(3f, _fs * 0.25f);
            for (int nSeries = 0; nSeries < nSeriesCount; nSeries++)
            {
                Color oColor = SeriesColor(nSeries);
                List<PointF> oTop = new List<PointF>();
                List<PointF> oBase = new List<PointF>();
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    // Non-stacked areas skip missing points and join their neighbours; stacked
                    // areas keep every category.
                    if (!bStacked && !bExist[nSeries][nCat]) { continue; }
                    float fX = _plot.Left + (nCat + 0.5f) * fSlot;
                    oTop.Add(new PointF(fX, YPos(dTopT[nSeries][nCat])));
                    oBase.Add(new PointF(fX, bStacked ? YPos(dTopS[nSeries][nCat]) : fBaseLine));
                }
                if (oTop.Count == 0) { continue; }
                if (oTop.Count >= 2)
                {
                    // The polygon runs along the top from left to right, then back along the base
                    // from right to left.
                    List<PointF> oPoly = new List<PointF>(oTop);
                    for (int n = oBase.Count - 1; n >= 0; n--) { oPoly.Add(oBase[n]); }
                    // Stacked areas are nearly opaque; overlapping plain areas are more
                    // translucent so earlier series show through later ones.
                    using (Brush oBrush = new SolidBrush(WithAlpha(oColor, bStacked ? 235 : 190))) { _g.FillPolygon(oBrush, oPoly.ToArray()); }
                    using (Pen oPen = new Pen(Darken(oColor, 0.8f), Math.Max(1.5f, _fs * 0.08f))) { _g.DrawLines(oPen, oTop.ToArray()); }
                }
                // nMarkIdx steps through oTop in the same order it was filled, because both loops
                // apply the same skip rule.
                int nMarkIdx = 0;
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    if (!bStacked && !bExist[nSeries][nCat]) { continue; }
                    PointF p = oTop[nMarkIdx++];
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    // In a stacked area a missing point keeps its place in the outline but gets no
                    // marker, label or hit.
                    if (oPoint == null) { continue; }
                    DrawMarker(p, fMarkRadius, Darken(oColor, 0.85f), oPoint);
                    AddCircleHit(p.X, p.Y, Math.Max(fMarkRadius + 3, 6f), nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    if (SeriesShowsValues(nSeries))
                    {
                        string sText = PointDataText(oPoint);
                        DrawValueLabel(sText, p.X, p.Y - fMarkRadius, true);
                        RegisterLabelHit(sText, p.X, p.Y - fMarkRadius, true, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    }
                }
            }
        }

        /// <summary>
        /// Bubbles sit at the slot centre and the Y value; their size is scaled against the largest
        /// bubble size among live points, with 1 used when all sizes are zero.
        /// </summary>
        private void DrawBubbles(float fSlot)
        {
            int nCats = _cats.Count;
            double dMaxSize = 0;
            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint != null) { dMaxSize = Math.Max(dMaxSize, BubbleSize(oPoint)); }
                }
            }
            if (dMaxSize <= 0) { dMaxSize = 1; }
            // The largest radius is limited to 45% of the slot and 15% of the plot height, at
            // least 4 px.
            float fMaxRadius = Math.Max(4f, Math.Min(fSlot * 0.45f, _plot.Height * 0.15f));
            float fMinRadius = Math.Max(3f, _fs * 0.3f);

            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint == null) { continue; }
                    // The radius grows with the square root of the size ratio so bubble area
                    // tracks size: minimum 5, maximum 25 and a quarter of the largest size give 5
                    // + 0.5 * 20 = 15.
                    float fRadius = fMinRadius + (float)Math.Sqrt(Math.Min(1.0, BubbleSize(oPoint) / dMaxSize)) * (fMaxRadius - fMinRadius);
                    float fX = _plot.Left + (nCat + 0.5f) * fSlot;
                    float fY = YPos(oPoint.Y);
                    Color oColor = PointColor(nSeries, oPoint);
                    using (Brush oBrush = new SolidBrush(WithAlpha(oColor, 180))) { _g.FillEllipse(oBrush, fX - fRadius, fY - fRadius, fRadius * 2, fRadius * 2); }
                    using (Pen oPen = new Pen(Darken(oColor, 0.7f), 1.5f)) { _g.DrawEllipse(oPen, fX - fRadius, fY - fRadius, fRadius * 2, fRadius * 2); }
                    // Selected or bordered points get an extra outline on top of the normal darker
                    // edge.
                    if (oPoint.Selected || oPoint.BorderWidth > 0)
                    {
                        using (Pen oPen = new Pen(oPoint.Selected || oPoint.BorderColor.IsEmpty ? Color.Black : oPoint.BorderColor, oPoint.Selected ? 4 : oPoint.BorderWidth))
                        {
                            _g.DrawEllipse(oPen, fX - fRadius, fY - fRadius, fRadius * 2, fRadius * 2);
                        }
                    }
                    AddCircleHit(fX, fY, fRadius, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    if (SeriesShowsValues(nSeries))
                    {
                        string sText = PointDataText(oPoint);
                        DrawValueLabel(sText, fX, fY - fRadius, true);
                        RegisterLabelHit(sText, fX, fY - fRadius, true, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    }
                }
            }
        }

        private static double BubbleSize(SimpleChartPoint Point)
        {
            // Size is used when numeric, otherwise the absolute Y.
            return IsNum(Point.Size) ? Math.Abs(Point.Size) : Math.Abs(Point.Y);
        }

        private void DrawCandles(float fSlot)
        {
            int nCats = _cats.Count;
            // At least one series is assumed so the candle width never divides by zero.
            int nSeriesCount = Math.Max(1, Series.Count);
            float fGroupW = fSlot * 0.6f;
            float fCandleW = fGroupW / nSeriesCount;
            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint == null) { continue; }
                    // Open and close fall back to Y, and high and low to the larger and smaller of
                    // open and close; with no usable value at all the candle collapses to zero.
                    double dO = IsNum(oPoint.Open) ? oPoint.Open : oPoint.Y;
                    double dC = IsNum(oPoint.Close) ? oPoint.Close : oPoint.Y;
                    double dH = IsNum(oPoint.High) ? oPoint.High : Math.Max(dO, dC);
                    double dL = IsNum(oPoint.Low) ? oPoint.Low : Math.Min(dO, dC);
                    if (!IsNum(dO)) { dO = dC; }
                    if (!IsNum(dC)) { dC = dO; }
                    if (!IsNum(dO)) { dO = dC = dH = dL = 0; }
                    if (!IsNum(dH)) { dH = Math.Max(dO, dC); }
                    if (!IsNum(dL)) { dL = Math.Min(dO, dC); }

                    // Candles of several series share 60% of the slot side by side, each centred
                    // in its own share.
                    float fCentre = _plot.Left + (nCat + 0.5f) * fSlot - fGroupW / 2f + nSeries * fCandleW + fCandleW / 2f;
                    float fHighY = YPos(dH);
                    float fLowY = YPos(dL);
                    float fOpenY = YPos(dO);
                    float fCloseY = YPos(dC);
                    // Rising candles, where close is not below open, get a lighter body; falling
                    // ones are filled with the full colour.
                    bool bUp = dC >= dO;
                    Color oColor = PointColor(nSeries, oPoint);

                    using (Pen oPen = new Pen(Darken(oColor, 0.6f), Math.Max(1.5f, _fs * 0.08f)))
                    {
                        _g.DrawLine(oPen, fCentre, fHighY, fCentre, fLowY);
                    }
                    // The body spans open to close and is at least 2 px tall so a flat candle
                    // stays visible.
                    RectangleF r = new RectangleF(fCentre - fCandleW * 0.4f, Math.Min(fOpenY, fCloseY), fCandleW * 0.8f, Math.Max(2f, Math.Abs(fOpenY - fCloseY)));
                    using (Brush oBrush = new SolidBrush(bUp ? Lighten(oColor, 0.6f) : oColor)) { _g.FillRectangle(oBrush, r); }
                    using (Pen oPen = new Pen(Darken(oColor, 0.6f), 1.5f)) { _g.DrawRectangle(oPen, r.X, r.Y, r.Width, r.Height); }
                    ApplyPointBorder(oPoint, r);
                    // The hit rectangle covers the whole high-to-low range across the candle's
                    // share, not just the body.
                    RectangleF rHit = new RectangleF(fCentre - fCandleW * 0.5f, fHighY, fCandleW, Math.Max(2f, fLowY - fHighY));
                    AddRectHit(rHit, nSeries, _cell[nSeries][nCat], SimpleChartElement.DataPoint, _cats[nCat].Label);
                    if (SeriesShowsValues(nSeries))
                    {
                        string sText = PointDataText(oPoint);
                        DrawValueLabel(sText, fCentre, fHighY, true);
                        RegisterLabelHit(sText, fCentre, fHighY, true, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    }
                }
            }
        }

        // --- pie and doughnut, pyramid and radar ---

        private Color SliceColor(int nPoint, SimpleChartPoint Point)
        {
            // Slice colours follow the point index through the palette and ignore series colours,
            // matching the pie legend.
            if (!Point.Color.IsEmpty) { return Point.Color; }
            return DefaultPalette[nPoint % DefaultPalette.Length];
        }

        private string SliceText(SimpleChartPoint Point, double dTotal)
        {
            if (Point.Text != null) { return Point.Text; }
            string sFormat = PieLabelFormat ?? "{X}";
            // The percentage uses the absolute value, so Y 30 of a total of 200 gives 0.15, shown
            // as 15% or 15.0% in Culture's percent pattern.
            double dPct = dTotal > 0 ? Math.Abs(Point.Y) / dTotal : 0;
            return sFormat
                .Replace("{X}", XText(Point))
                .Replace("{Y}", FormatValue(Point.Y))
                .Replace("{P0}", dPct.ToString("P0", Culture))
                .Replace("{P1}", dPct.ToString("P1", Culture));
        }

        /// <summary>
        /// Angles are in degrees measured clockwise on screen from the positive x axis; the arc is
        /// split into about 2-degree segments, at least two, so a 90-degree slice uses 45 segments.
        /// </summary>
        private static PointF[] SlicePolygon(float fCx, float fCy, float fRx, float fRy, double dStart, double dSweep, float fInnerFraction)
        {
            int nSeg = Math.Max(2, (int)Math.Ceiling(Math.Abs(dSweep) / 2.0));
            List<PointF> oPts = new List<PointF>();
            for (int n = 0; n <= nSeg; n++)
            {
                double dAng = (dStart + dSweep * n / nSeg) * Math.PI / 180.0;
                oPts.Add(new PointF(fCx + fRx * (float)Math.Cos(dAng), fCy + fRy * (float)Math.Sin(dAng)));
            }
            // Doughnuts add the inner arc in reverse to close a ring; ordinary slices close at the
            // centre unless they cover the full circle.
            if (fInnerFraction > 0.01f)
            {
                for (int n = nSeg; n >= 0; n--)
                {
                    double dAng = (dStart + dSweep * n / nSeg) * Math.PI / 180.0;
                    oPts.Add(new PointF(fCx + fRx * fInnerFraction * (float)Math.Cos(dAng), fCy + fRy * fInnerFraction * (float)Math.Sin(dAng)));
                }
            }
            else if (Math.Abs(dSweep) < 359.99)
            {
                oPts.Add(new PointF(fCx, fCy));
            }
            return oPts.ToArray();
        }

        private void DrawPie(RectangleF rArea)
        {
            // Pie charts use only the first series; the total is the sum of absolute numeric Y
            // values.
            CategoryLabels = new List<string>();
            if (Series.Count == 0 || Series[0].Points.Count == 0)
            {
                DrawNoData(rArea);
                return;
            }
            List<SimpleChartPoint> oPoints = Series[0].Points;

            double dTotal = 0.0;
            foreach (SimpleChartPoint oPoint in oPoints)
            {
                if (IsNum(oPoint.Y)) { dTotal += Math.Abs(oPoint.Y); }
            }
            if (dTotal <= 0) { DrawNoData(rArea); return; }

            float fLabelW = 0f;
            List<string> oLabels = new List<string>();
            float fMaxLabelW = Math.Max(30f, _w * 0.25f);
            for (int n = 0; n < oPoints.Count; n++)
            {
                string sText = IsNum(oPoints[n].Y) ? Ellipsize(SliceText(oPoints[n], dTotal), _font, fMaxLabelW) : "";
                oLabels.Add(sText);
                fLabelW = Math.Max(fLabelW, Measure(sText, _font).Width);
                // CategoryLabels gets only points with a numeric Y, the same points that become
                // slices.
                if (IsNum(oPoints[n].Y)) { CategoryLabels.Add(XText(oPoints[n])); }
            }

            float fGap = _fs * 0.5f;
            // The radius leaves room for the widest label on both sides and 1.5 lines above and
            // below; below 10 px it falls back to half the shorter side minus a gap, ignoring
            // labels.
            float fRadius = Math.Min(rArea.Width / 2f - fLabelW - fGap, rArea.Height / 2f - _fh * 1.5f);
            if (fRadius < 10f) { fRadius = Math.Max(10f, Math.Min(rArea.Width, rArea.Height) / 2f - fGap); }

            bool bEffectOn = Enable3D;
            float fRx = fRadius;
            // The 3D effect flattens the vertical radius to 60%, adds a depth of 15% of the radius
            // and raises the centre by half that depth.
            float fRy = bEffectOn ? fRadius * 0.6f : fRadius;
            float fDepth = bEffectOn ? fRadius * 0.15f : 0f;
            float fCx = rArea.X + rArea.Width / 2f;
            float fCy = rArea.Y + rArea.Height / 2f - fDepth / 2f;
            float fHoleFraction = ChartType == SimpleChartType.Doughnut ? Math.Max(0.1f, Math.Min(0.9f, DoughnutHoleFraction)) : 0f;

            List<double> oStart = new List<double>();
            List<double> oSweep = new List<double>();
            // Slices start at -90 degrees, the top, and run clockwise in point order.
            double dCursor = -90.0;
            for (int n = 0; n < oPoints.Count; n++)
            {
                double dSweep = IsNum(oPoints[n].Y) ? Math.Abs(oPoints[n].Y) / dTotal * 360.0 : 0;
                oStart.Add(dCursor);
                oSweep.Add(dSweep);
                dCursor += dSweep;
            }

            if (bEffectOn)
            {
                // The 3D edge is built from darker copies of every slice, each 1 px lower, drawn
                // from the deepest layer upward before the top faces.
                for (int nLayer = (int)Math.Ceiling(fDepth); nLayer >= 1; nLayer--)
                {
                    for (int n = 0; n < oPoints.Count; n++)
                    {
                        if (oSweep[n] <= 0) { continue; }
                        using (Brush oBrush = new SolidBrush(Darken(SliceColor(n, oPoints[n]), 0.6f)))
                        {
                            _g.FillPolygon(oBrush, SlicePolygon(fCx, fCy + nLayer, fRx, fRy, oStart[n], oSweep[n], fHoleFraction));
                        }
                    }
                }
            }

            for (int n = 0; n < oPoints.Count; n++)
            {
                if (oSweep[n] <= 0) { continue; }
                PointF[] oPts = SlicePolygon(fCx, fCy, fRx, fRy, oStart[n], oSweep[n], fHoleFraction);
                using (Brush oBrush = new SolidBrush(SliceColor(n, oPoints[n]))) { _g.FillPolygon(oBrush, oPts); }
                // A single slice covering the whole circle gets no outline.
                if (oSweep[n] < 359.99)
                {
                    float fSeparator = 1.5f;
                    Color oSeparatorCol = Color.White;
                    if (oPoints[n].Selected) { fSeparator = 4f; oSeparatorCol = Color.Black; }
                    else if (oPoints[n].BorderWidth > 0) { fSeparator = oPoints[n].BorderWidth; oSeparatorCol = oPoints[n].BorderColor.IsEmpty ? Color.Black : oPoints[n].BorderColor; }
                    using (Pen oPen = new Pen(oSeparatorCol, fSeparator))
                    {
                        oPen.LineJoin = LineJoin.Round;
                        _g.DrawPolygon(oPen, oPts);
                    }
                }
                // Pie hits use series 0 and the point's index in Points, which still counts
                // skipped non-numeric points.
                AddPolygonHit(oPts, 0, n, XText(oPoints[n]));
            }

            for (int n = 0; n < oPoints.Count; n++)
            {
                // Labels are skipped for slices under 3.6 degrees, that is under 1% of the total.
                if (oSweep[n] <= 0 || string.IsNullOrEmpty(oLabels[n]) || oSweep[n] < 3.6) { continue; }
                double dMid = (oStart[n] + oSweep[n] / 2.0) * Math.PI / 180.0;
                float fCos = (float)Math.Cos(dMid);
                float fSin = (float)Math.Sin(dMid);
                // The label anchor lies 6% outside the rim at the slice's middle angle; alignment
                // pushes the text outward on the left and right, and above or below near the top
                // and bottom.
                float fAncX = fCx + fRx * 1.06f * fCos;
                float fAncY = fCy + fRy * 1.06f * fSin;
                StringAlignment HAlign = fCos > 0.15f ? StringAlignment.Near : (fCos < -0.15f ? StringAlignment.Far : StringAlignment.Center);
                StringAlignment VAlign = Math.Abs(fCos) > 0.5f ? StringAlignment.Center : (fSin > 0 ? StringAlignment.Near : StringAlignment.Far);
                DrawText(oLabels[n], _font, fAncX, fAncY, HAlign, VAlign, TextColor);
                SizeF oSize = Measure(oLabels[n], _font);
                float fHitX = (HAlign == StringAlignment.Far ? fAncX - oSize.Width : (HAlign == StringAlignment.Near ? fAncX : fAncX - oSize.Width / 2f));
                float fHitY = (VAlign == StringAlignment.Far ? fAncY - oSize.Height : (VAlign == StringAlignment.Near ? fAncY : fAncY - oSize.Height / 2f));
                AddRectHit(new RectangleF(fHitX, fHitY, oSize.Width, oSize.Height), 0, n, SimpleChartElement.DataPointLabel, XText(oPoints[n]));
            }
        }

        /// <summary>
        /// Stacks the first series' non-zero values top to bottom as trapezoids whose half width
        /// grows with the cumulative fraction, so the apex is at the top and each slice height is
        /// proportional to its value. Values 1 and 3 cover fractions 0..0.25 and 0.25..1.
        /// </summary>
        private void DrawPyramid(RectangleF rArea)
        {
            CategoryLabels = new List<string>();
            if (Series.Count == 0 || Series[0].Points.Count == 0)
            {
                DrawNoData(rArea);
                return;
            }
            List<SimpleChartPoint> oPoints = Series[0].Points;

            double dTotal = 0.0;
            foreach (SimpleChartPoint oPoint in oPoints)
            {
                if (IsNum(oPoint.Y)) { dTotal += Math.Abs(oPoint.Y); }
            }
            if (dTotal <= 0) { DrawNoData(rArea); return; }

            float fLabelW = 0f;
            float fMaxLabelW = Math.Max(30f, _w * 0.25f);
            List<string> oLabels = new List<string>();
            for (int n = 0; n < oPoints.Count; n++)
            {
                string sText = IsNum(oPoints[n].Y) ? Ellipsize(SliceText(oPoints[n], dTotal), _font, fMaxLabelW) : "";
                oLabels.Add(sText);
                fLabelW = Math.Max(fLabelW, Measure(sText, _font).Width);
                if (IsNum(oPoints[n].Y)) { CategoryLabels.Add(XText(oPoints[n])); }
            }

            float fGap = _fs * 0.5f;
            float fAreaH = rArea.Height - fGap * 2f;
            // The pyramid is no wider than 1.1 times its height and leaves room for the labels on
            // the right; under 20 px nothing is drawn.
            float fPwH = Math.Min(rArea.Width - fLabelW - fGap * 3f, fAreaH * 1.1f);
            if (fPwH < 20 || fAreaH < 20) { return; }
            float fCenterX = rArea.X + fPwH / 2f + fGap;
            float fTop = rArea.Y + fGap;
            float fGapPx = Math.Min(3f, fAreaH * 0.01f);

            double dCumul = 0;
            List<int> oSliceIdx = new List<int>();
            List<float> oLabelY = new List<float>();
            List<float> oSliceCx = new List<float>();
            List<float> oSliceCy = new List<float>();
            for (int n = 0; n < oPoints.Count; n++)
            {
                // Missing and zero values take no slice and add nothing to the cumulative
                // fraction.
                if (!IsNum(oPoints[n].Y) || oPoints[n].Y == 0) { continue; }
                double dF0 = dCumul / dTotal;
                dCumul += Math.Abs(oPoints[n].Y);
                double dF1 = dCumul / dTotal;
                // A gap of up to 3 px separates slices, split between the edges of neighbouring
                // slices.
                float fY0 = fTop + (float)dF0 * fAreaH + (n > 0 ? fGapPx / 2f : 0f);
                float fY1 = fTop + (float)dF1 * fAreaH - fGapPx / 2f;
                float fHalfW0 = fPwH / 2f * (float)dF0;
                float fHalfW1 = fPwH / 2f * (float)dF1;
                PointF[] oTrap = new PointF[4] { new PointF(fCenterX - fHalfW0, fY0), new PointF(fCenterX + fHalfW0, fY0), new PointF(fCenterX + fHalfW1, fY1), new PointF(fCenterX - fHalfW1, fY1) };
                using (Brush oBrush = new SolidBrush(SliceColor(n, oPoints[n]))) { _g.FillPolygon(oBrush, oTrap); }
                if (oPoints[n].Selected || oPoints[n].BorderWidth > 0)
                {
                    using (Pen oPen = new Pen((oPoints[n].Selected || oPoints[n].BorderColor.IsEmpty) ? Color.Black : oPoints[n].BorderColor, oPoints[n].Selected ? 4 : oPoints[n].BorderWidth))
                    {
                        _g.DrawPolygon(oPen, oTrap);
                    }
                }
                AddPolygonHit(oTrap, 0, n, XText(oPoints[n]));
                float fAncY = (fY0 + fY1) / 2f;
                oSliceIdx.Add(n);
                oLabelY.Add(fAncY);
                oSliceCx.Add(fCenterX + (fHalfW0 + fHalfW1) / 2f);
                oSliceCy.Add(fAncY);
            }

            // Labels start at their slice centres; a top-down pass keeps them at least 1.1 lines
            // apart and below the top edge, then a bottom-up pass pulls them back above the bottom
            // edge while keeping that spacing.
            float fStep = _fh * 1.1f;
            float fMinY = rArea.Y + _fh / 2f;
            float fMaxY = rArea.Bottom - _fh / 2f;
            for (int n = 0; n < oLabelY.Count; n++)
            {
                float fMin = (n == 0) ? fMinY : oLabelY[n - 1] + fStep;
                if (oLabelY[n] < fMin) { oLabelY[n] = fMin; }
            }
            for (int n = oLabelY.Count - 1; n >= 0; n--)
            {
                float fMax = (n == oLabelY.Count - 1) ? fMaxY : oLabelY[n + 1] - fStep;
                if (oLabelY[n] > fMax) { oLabelY[n] = fMax; }
            }
            float fLabelX = fCenterX + fPwH / 2f + fGap;
            for (int n = 0; n < oSliceIdx.Count; n++)
            {
                int nIdx = oSliceIdx[n];
                using (Pen oPen = new Pen(Color.Gray, 1f))
                {
                    // A grey leader line joins the midpoint of the slice's right edge to its
                    // label.
                    _g.DrawLine(oPen, oSliceCx[n], oSliceCy[n], fLabelX - fGap / 3f, oLabelY[n]);
                }
                DrawText(oLabels[nIdx], _font, fLabelX, oLabelY[n], StringAlignment.Near, StringAlignment.Center, TextColor);
                SizeF oSize = Measure(oLabels[nIdx], _font);
                AddRectHit(new RectangleF(fLabelX, oLabelY[n] - oSize.Height / 2f, oSize.Width, oSize.Height), 0, nIdx, SimpleChartElement.DataPointLabel, XText(oPoints[nIdx]));
            }
        }

        /// <summary>
        /// Radar charts need at least three categories. The scale runs from zero to the nice
        /// maximum of the largest Y, and negative values are drawn at the centre.
        /// </summary>
        private void DrawRadar(RectangleF rArea)
        {
            BuildCategories();
            int nCats = _cats.Count;
            if (nCats < 3 || Series.Count == 0)
            {
                DrawNoData(rArea);
                return;
            }

            double dMax = 0.0;
            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint != null) { dMax = Math.Max(dMax, oPoint.Y); }
                }
            }
            double dNiceMax, dStep;
            NiceScale(0, dMax <= 0 ? 1 : dMax, 6, out double _, out dNiceMax, out dStep);
            // Ring count is the nice maximum divided by the step, kept within 1..20.
            int nRings = Math.Max(1, Math.Min(20, (int)Math.Round(dNiceMax / dStep)));

            float fLabelW = 0f;
            List<string> oLabels = new List<string>();
            float fMaxLabelW = Math.Max(30f, _w * 0.22f);
            for (int nCat = 0; nCat < nCats; nCat++)
            {
                string sText = Ellipsize(_cats[nCat].Label, _font, fMaxLabelW);
                oLabels.Add(sText);
                fLabelW = Math.Max(fLabelW, Measure(sText, _font).Width);
            }
            float fGap = _fs * 0.5f;
            float fRadius = Math.Min(rArea.Width / 2f - fLabelW - fGap, rArea.Height / 2f - _fh * 1.5f);
            if (fRadius < 10f) { return; }
            float fCx = rArea.X + rArea.Width / 2f;
            float fCy = rArea.Y + rArea.Height / 2f;

            // Maps a category and value to a point on its spoke: spokes start at the top and run
            // clockwise, so four categories sit at -90, 0, 90 and 180 degrees, and the value
            // fraction is clamped to 0..1.
            Func<int, double, PointF> oPointAt = (nCat, dValue) =>
            {
                double dAng = (-90.0 + nCat * 360.0 / nCats) * Math.PI / 180.0;
                float fR = fRadius * (float)Math.Max(0, Math.Min(1, dValue / dNiceMax));
                return new PointF(fCx + fR * (float)Math.Cos(dAng), fCy + fR * (float)Math.Sin(dAng));
            };

            using (Pen oGrid = new Pen(GridColor, 1f))
            {
                for (int nRing = 1; nRing <= nRings; nRing++)
                {
                    PointF[] oRing = new PointF[nCats];
                    for (int nCat = 0; nCat < nCats; nCat++) { oRing[nCat] = oPointAt(nCat, nRing * dStep); }
                    _g.DrawPolygon(oGrid, oRing);
                }
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    PointF oEnd = oPointAt(nCat, dNiceMax);
                    _g.DrawLine(oGrid, fCx, fCy, oEnd.X, oEnd.Y);
                }
            }
            // Ring values are written beside the first spoke.
            for (int nRing = 1; nRing <= nRings; nRing++)
            {
                PointF oAnc = oPointAt(0, nRing * dStep);
                DrawText(TickText(nRing * dStep, false), _font, oAnc.X + 3f, oAnc.Y, StringAlignment.Near, StringAlignment.Center, TextColor);
            }
            for (int nCat = 0; nCat < nCats; nCat++)
            {
                double dAng = (-90.0 + nCat * 360.0 / nCats) * Math.PI / 180.0;
                float fCos = (float)Math.Cos(dAng);
                float fSin = (float)Math.Sin(dAng);
                float fLx = fCx + (fRadius + fGap) * fCos;
                float fLy = fCy + (fRadius + fGap) * fSin;
                StringAlignment HAlign = fCos > 0.2f ? StringAlignment.Near : (fCos < -0.2f ? StringAlignment.Far : StringAlignment.Center);
                StringAlignment VAlign = Math.Abs(fCos) > 0.5f ? StringAlignment.Center : (fSin > 0 ? StringAlignment.Near : StringAlignment.Far);
                DrawText(oLabels[nCat], _font, fLx, fLy, HAlign, VAlign, TextColor);
            }

            float fMarkRadius = Math.Max(3f, _fs * 0.25f);
            for (int nSeries = 0; nSeries < Series.Count; nSeries++)
            {
                Color oColor = SeriesColor(nSeries);
                PointF[] oRing = new PointF[nCats];
                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    // Missing points are placed at the centre so the polygon stays closed over all
                    // categories.
                    oRing[nCat] = oPointAt(nCat, oPoint == null ? 0 : Math.Max(0, oPoint.Y));
                }
                using (Brush oBrush = new SolidBrush(WithAlpha(oColor, 70))) { _g.FillPolygon(oBrush, oRing); }
                using (Pen oPen = new Pen(oColor, Math.Max(2f, _fs * 0.12f))) { oPen.LineJoin = LineJoin.Round; _g.DrawPolygon(oPen, oRing); }

                for (int nCat = 0; nCat < nCats; nCat++)
                {
                    SimpleChartPoint oPoint = Live(nSeries, nCat);
                    if (oPoint == null) { continue; }
                    DrawMarker(oRing[nCat], fMarkRadius, PointColor(nSeries, oPoint), oPoint);
                    AddCircleHit(oRing[nCat].X, oRing[nCat].Y, Math.Max(fMarkRadius + 3, 6f), nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    if (SeriesShowsValues(nSeries))
                    {
                        string sText = PointDataText(oPoint);
                        DrawValueLabel(sText, oRing[nCat].X, oRing[nCat].Y - fMarkRadius, true);
                        RegisterLabelHit(sText, oRing[nCat].X, oRing[nCat].Y - fMarkRadius, true, nSeries, _cell[nSeries][nCat], _cats[nCat].Label);
                    }
                }
            }
        }
    }
}
