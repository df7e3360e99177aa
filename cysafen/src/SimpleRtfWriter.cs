/*
 * Builds a small RTF document from paragraphs and a sparse grid of table cells, each with an
 * optional RtfTextStyle. Content is only collected until ToRtfString runs. That method first
 * records every font name and color the styles use, so the font and color tables can be written.
 * It then emits the header, page setup, all paragraphs in the order they were added, and finally
 * one table. The table always follows every paragraph, whatever order the calls were made in. Text
 * goes through RtfEscape, which keeps it 7-bit, and Save and ToBytes encode the result as ASCII.
 * RtfEscape is also used directly by the template engine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace cysafen
{
    public class RtfTextStyle
    {
        public string FontName  { get; set; }
        public float  FontSize  { get; set; }
        public bool   Bold      { get; set; }
        public bool   Italic    { get; set; }
        public bool   Underline { get; set; }
        public Color  ForeColor { get; set; }
        /// <summary>
        /// BuildRunProps maps 1 to centered and 2 to right-aligned; every other value means
        /// left-aligned.
        /// </summary>
        public int    HAlign    { get; set; }
    }

    public class SimpleRtfWriter
    {
        /// <summary>
        /// Twips are 1/1440 inch, so 12240 × 15840 is 8.5 × 11 inches.
        /// </summary>
        public int PageWidthTwips  { get; set; } = 12240;   // US Letter portrait by default
        public int PageHeightTwips { get; set; } = 15840;
        public int MarginTwips     { get; set; } = 1440;    // 1 inch
        public bool Landscape      { get; set; }

        /// <summary>
        /// Used for any column without a SetColumnWidth entry; 1800 twips is 1.25 inches.
        /// </summary>
        private const int DefaultColWidthTwips = 1800;

        private readonly List<(string text, RtfTextStyle style)> _paragraphs =
            new List<(string, RtfTextStyle)>();

        /// <summary>
        /// Cells are keyed by row, then column, so the grid can be sparse.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, (string text, RtfTextStyle style)>> _tableRows =
            new Dictionary<int, Dictionary<int, (string, RtfTextStyle)>>();

        private readonly Dictionary<int, int> _colWidthsTwips = new Dictionary<int, int>();

        /// <summary>
        /// Font 0 is Calibri, which the header declares as the default through \deff0. Other fonts
        /// are appended in first-use order.
        /// </summary>
        private readonly List<string> _fonts = new List<string> { "Calibri" };
        private readonly Dictionary<string, int> _fontIndex =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) { { "Calibri", 0 } };

        private readonly List<Color> _colors = new List<Color>();
        /// <summary>
        /// Keyed by ARGB value, so two Color values with the same components share one table entry.
        /// </summary>
        private readonly Dictionary<int, int> _colorIndex = new Dictionary<int, int>();

        public void AddParagraph(string sText, RtfTextStyle style = null)
        {
            _paragraphs.Add((sText ?? "", style));
        }

        public void SetColumnWidth(int col, int iTwips)
        {
            _colWidthsTwips[col] = iTwips;
        }

        public void SetCell(int row, int col, string sText, RtfTextStyle style = null)
        {
            if (!_tableRows.ContainsKey(row))
            {
                _tableRows[row] = new Dictionary<int, (string, RtfTextStyle)>();
            }
            // Setting a cell again replaces its text and style.
            _tableRows[row][col] = (sText ?? "", style);
        }

        public void Save(string sPath)
        {
            File.WriteAllText(sPath, ToRtfString(), Encoding.ASCII);
        }

        public byte[] ToBytes()
        {
            return Encoding.ASCII.GetBytes(ToRtfString());
        }

        public string ToRtfString()
        {
            InternStyle(null);
            // Fonts and colors must be interned before any run is written, because BuildRunProps
            // only finds indices already present in _fontIndex and _colorIndex.
            foreach ((string text, RtfTextStyle style) Entry in _paragraphs)
            {
                InternStyle(Entry.style);
            }
            foreach (KeyValuePair<int, Dictionary<int, (string text, RtfTextStyle style)>> Row in _tableRows)
            {
                foreach (KeyValuePair<int, (string text, RtfTextStyle style)> Cell in Row.Value)
                {
                    InternStyle(Cell.Value.style);
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\uc1\r\n");
            sb.Append(BuildFontTable());
            sb.Append(BuildColorTable());

            int iPageW = PageWidthTwips, iPageH = PageHeightTwips;
            // Sizes are swapped only when the page is taller than wide, so a size already given as
            // wide is kept.
            if (Landscape && iPageW < iPageH)
            {
                iPageW = PageHeightTwips;
                iPageH = PageWidthTwips;
            }
            sb.Append("\\paperw" + iPageW.ToString() + "\\paperh" + iPageH.ToString());
            sb.Append("\\margl" + MarginTwips.ToString() + "\\margr" + MarginTwips.ToString());
            sb.Append("\\margt" + MarginTwips.ToString() + "\\margb" + MarginTwips.ToString());
            if (Landscape)
            {
                sb.Append("\\landscape");
            }
            sb.Append("\r\n\r\n");

            foreach ((string text, RtfTextStyle style) Entry in _paragraphs)
            {
                // \pard resets the paragraph formatting, so each paragraph's alignment comes only
                // from its own style.
                sb.Append("\\pard ");
                sb.Append(BuildRunProps(Entry.style));
                sb.Append(RtfEscape(Entry.text));
                sb.Append("\\par\r\n");
            }

            if (_tableRows.Count > 0)
            {
                sb.Append(BuildTable());
            }

            sb.Append("}");
            return sb.ToString();
        }

        private string BuildTable()
        {
            // Finds the widest row, so that every row declares the same number of cells.
            int iMaxCol = -1;
            foreach (KeyValuePair<int, Dictionary<int, (string text, RtfTextStyle style)>> Row in _tableRows)
            {
                foreach (int Col in Row.Value.Keys)
                {
                    if (Col > iMaxCol)
                    {
                        iMaxCol = Col;
                    }
                }
            }
            // No cells at all, or only negative column indices, produce no table.
            if (iMaxCol < 0)
            {
                return "";
            }

            // Cumulative right boundaries in twips
            int[] aBounds = new int[iMaxCol + 1];
            int iCum = 0;
            for (int c = 0; c <= iMaxCol; c++)
            {
                // For example, with column 0 set to 3000 and column 1 left at the default, the
                // bounds are 3000 and 4800.
                int iWidth = _colWidthsTwips.TryGetValue(c, out int w) ? w : DefaultColWidthTwips;
                iCum += iWidth;
                aBounds[c] = iCum;
            }

            int iMaxRow = -1;
            foreach (int r in _tableRows.Keys)
            {
                if (r > iMaxRow)
                {
                    iMaxRow = r;
                }
            }

            StringBuilder sb = new StringBuilder();
            // Missing row numbers are skipped, and negative row indices are never written.
            for (int r = 0; r <= iMaxRow; r++)
            {
                if (!_tableRows.ContainsKey(r))
                {
                    continue;
                }
                sb.Append("\\trowd\\trgaph60\r\n");
                for (int c = 0; c <= iMaxCol; c++)
                {
                    sb.Append("\\cellx" + aBounds[c].ToString() + "\r\n");
                }
                for (int c = 0; c <= iMaxCol; c++)
                {
                    sb.Append("\\pard\\intbl ");
                    // An unset cell is still emitted as an empty \cell so the columns stay
                    // aligned.
                    if (_tableRows[r].TryGetValue(c, out (string text, RtfTextStyle style) Cell))
                    {
                        sb.Append(BuildRunProps(Cell.style));
                        sb.Append(RtfEscape(Cell.text));
                    }
                    sb.Append("\\cell\r\n");
                }
                sb.Append("\\row\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// A font's index is its position in _fonts, and this matches the \fN numbers that
        /// BuildFontTable writes.
        /// </summary>
        private void InternStyle(RtfTextStyle style)
        {
            if (style == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(style.FontName) && !_fontIndex.ContainsKey(style.FontName))
            {
                _fontIndex[style.FontName] = _fonts.Count;
                _fonts.Add(style.FontName);
            }
            // Default Color is Empty, and such a color is written as \cf0, the automatic color.
            if (!style.ForeColor.IsEmpty)
            {
                if (!_colorIndex.ContainsKey(style.ForeColor.ToArgb()))
                {
                    // Color table indices are 1-based; 0 means Auto
                    _colorIndex[style.ForeColor.ToArgb()] = _colors.Count + 1;
                    _colors.Add(style.ForeColor);
                }
            }
        }

        private string BuildFontTable()
        {
            StringBuilder sb = new StringBuilder("{\\fonttbl");
            for (int i = 0; i < _fonts.Count; i++)
            {
                sb.Append("{\\f" + i.ToString() + " " + RtfEscape(_fonts[i]) + ";}");
            }
            sb.Append("}\r\n");
            return sb.ToString();
        }

        private string BuildColorTable()
        {
            // The lone ";" is entry 0, the automatic color, so the first real color gets index 1.
            StringBuilder sb = new StringBuilder("{\\colortbl;");
            foreach (Color c in _colors)
            {
                sb.Append("\\red" + c.R.ToString() + "\\green" + c.G.ToString() + "\\blue" + c.B.ToString() + ";");
            }
            sb.Append("}\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// A null style uses the defaults: left-aligned, font 0, 11 pt, automatic color, no bold,
        /// italic or underline.
        /// </summary>
        private string BuildRunProps(RtfTextStyle style)
        {
            if (style == null)
            {
                style = new RtfTextStyle();
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("\\plain");
            sb.Append(style.HAlign == 1 ? "\\qc" : style.HAlign == 2 ? "\\qr" : "\\ql");

            int iFont = 0;
            if (!string.IsNullOrEmpty(style.FontName) && _fontIndex.TryGetValue(style.FontName, out int f))
            {
                iFont = f;
            }
            sb.Append("\\f" + iFont.ToString());

            float fSize = style.FontSize > 0 ? style.FontSize : 11f;
            // \fs is given in half-points. For example, 10.5 gives \fs21, and 11.25 gives 22.5,
            // which rounds to \fs23.
            sb.Append("\\fs" + ((int)Math.Round(fSize * 2.0f, MidpointRounding.AwayFromZero)).ToString());

            if (!style.ForeColor.IsEmpty && _colorIndex.TryGetValue(style.ForeColor.ToArgb(), out int c))
            {
                sb.Append("\\cf" + c.ToString());
            }
            else
            {
                sb.Append("\\cf0");
            }

            // Each property is written explicitly, on or off, so a run never inherits emphasis
            // from earlier text.
            sb.Append(style.Bold ? "\\b" : "\\b0");
            sb.Append(style.Italic ? "\\i" : "\\i0");
            sb.Append(style.Underline ? "\\ul" : "\\ul0");
            // The trailing space ends the last control word and is not part of the visible text.
            sb.Append(" ");
            return sb.ToString();
        }

        /// <summary>
        /// Encode text for RTF. All non-ASCII characters are encoded as
        /// {\uc1\uN?} so the file stays strictly 7-bit ASCII. Line breaks
        /// become \par, tabs become \tab.
        /// </summary>
        public static string RtfEscape(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(sText.Length + 16);
            for (int i = 0; i < sText.Length; i++)
            {
                char ch = sText[i];
                // Backslash and braces are RTF syntax, so they are escaped to appear as literal
                // text.
                if (ch == '\\' || ch == '{' || ch == '}')
                {
                    sb.Append('\\').Append(ch);
                    continue;
                }
                if (ch == '\r')
                {
                    sb.Append("\\par\r\n");
                    continue;
                }
                if (ch == '\n')
                {
                    // The CR of a CRLF pair already emitted \par above
                    if (i == 0 || sText[i - 1] != '\r')
                    {
                        sb.Append("\\par\r\n");
                    }
                    continue;
                }
                if (ch == '\t')
                {
                    sb.Append("\\tab ");
                    continue;
                }
                if (ch >= 0x20 && ch <= 0x7E)
                {
                    sb.Append(ch);
                    continue;
                }

                int iUnit = ch;
                if (iUnit > 32767)
                {
                    iUnit -= 65536;   // RTF \u takes a signed 16-bit value
                }
                sb.Append("{\\uc1\\u").Append(
                    iUnit.ToString(CultureInfo.InvariantCulture)).Append("?}");
            }
            return sb.ToString();
        }
    }
}
