/*
 * Renders text as Code 39 barcodes in PNG form. Text is upper-cased, checked against the supported
 * characters, wrapped in '*' start and stop characters, and expanded into bar and space elements,
 * each narrow or wide. RenderBarcodeBitmap then draws those elements left to right between white
 * quiet zones, with an optional caption below. EncodeLines does the same for each non-blank line
 * and stacks the images vertically and centered into one PNG.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// One bar or space of a barcode; when drawn, IsWide selects the wide width instead of the
    /// narrow one.
    /// </summary>
    public struct Code39Element
    {
        public readonly bool IsBar;
        public readonly bool IsWide;

        public Code39Element(bool bIsBar, bool bIsWide)
        {
            IsBar = bIsBar;
            IsWide = bIsWide;
        }
    }       

    public static class Code39Generator
    {
        /// <summary>
        /// Characters in the same order as Patterns: the character at index i uses the pattern at
        /// index i, and both hold 44 entries. '*' comes last and serves only as start and stop.
        /// </summary>
        private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

        /// <summary>
        /// Each string holds nine digits read left to right, alternating bar and space and starting
        /// with a bar; '1' marks a wide element and '0' a narrow one.
        /// </summary>
        private static readonly string[] Patterns = new[] {
            "000110100", "100100001", "001100001", "101100000", "000110001",
            "100110000", "001110000", "000100101", "100100100", "001100100",
            "100001001", "001001001", "101001000", "000011001", "100011000",
            "001011000", "000001101", "100001100", "001001100", "000011100",
            "100000011", "001000011", "101000010", "000010011", "100010010",
            "001010010", "000000111", "100000110", "001000110", "000010110",
            "110000001", "011000001", "111000000", "010010001", "110010000",
            "011010000", "010000101", "110000100", "011000100", "010101000",
            "010100010", "010001010", "000101010", "010010100"
        };

        /// <summary>
        /// Built once, when the class is first used.
        /// </summary>
        private static readonly Dictionary<char, string> PatternByChar = BuildPatternLookup();

        private static Dictionary<char, string> BuildPatternLookup()
        {
            Dictionary<char, string> dictPatterns = new Dictionary<char, string>();
            for (int i = 0; i < Alphabet.Length; i++)
            {
                dictPatterns[Alphabet[i]] = Patterns[i];
            }
            return dictPatterns;
        }

        /// <summary>
        /// Encodes one string into a PNG. With the defaults a narrow element is 2 px and a wide one
        /// 6 px, each quiet zone is 20 px, and the image is 108 px tall: 80 px of bars plus a 28 px
        /// text strip. Throws ArgumentException for empty or unsupported text.
        /// </summary>
        public static byte[] Encode(string sText, int nNarrowWidthPx = 2, int nWideToNarrowRatio = 3, int nQuietZoneNarrowModules = 10, int nBarHeightPx = 80, bool bIncludeText = true)
        {
            string sNormalized;
            Code39Element[] Elements = EncodeToElements(sText, out sNormalized);

            // The bitmap is disposed once its PNG bytes have been copied out.
            using (Bitmap Bmp = RenderBarcodeBitmap(Elements, sNormalized, nNarrowWidthPx, nWideToNarrowRatio, nQuietZoneNarrowModules, nBarHeightPx, bIncludeText))
            {
                return BitmapToPngBytes(Bmp);
            }
        }

        public static byte[] EncodeLines(string sText, int nNarrowWidthPx = 2, int nWideToNarrowRatio = 3, int nQuietZoneNarrowModules = 10, int nBarHeightPx = 80, bool bIncludeText = true, int nLineSpacingPx = 16)
        {
            if (sText == null) throw new ArgumentNullException("sText");

            string[] asLines = sText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            List<string> alLines = new List<string>();
            for (int i = 0; i < asLines.Length; i++)
            {
                if (asLines[i].Trim().Length > 0) alLines.Add(asLines[i]);
            }

            if (alLines.Count == 0) throw new ArgumentException("Text to encode as a Code 39 barcode cannot be empty.", "sText");
            // A single line goes through Encode, so no line spacing is added.
            if (alLines.Count == 1) return Encode(alLines[0], nNarrowWidthPx, nWideToNarrowRatio, nQuietZoneNarrowModules, nBarHeightPx, bIncludeText);

            List<Code39Element[]> AllElements = new List<Code39Element[]>();
            List<string> sNormalizedLines = new List<string>();

            for (int i = 0; i < alLines.Count; i++)
            {
                string sNormalized;
                try
                {
                    AllElements.Add(EncodeToElements(alLines[i], out sNormalized));
                }
                catch (ArgumentException e)
                {
                    throw new ArgumentException("Line " + (i + 1).ToString() + ": " + e.Message, "sText");
                }
                sNormalizedLines.Add(sNormalized);
            }

            return RenderStackedPng(AllElements, sNormalizedLines, nNarrowWidthPx, nWideToNarrowRatio, nQuietZoneNarrowModules, nBarHeightPx, bIncludeText, nLineSpacingPx);
        }

        /// <summary>
        /// Lower-case letters are accepted because the text is upper-cased first. Each distinct
        /// invalid character is listed once, in order of first appearance, before any encoding
        /// starts. Example: "AB" becomes "*AB*", four characters of nine elements each plus three
        /// gaps, 39 elements in all.
        /// </summary>
        public static Code39Element[] EncodeToElements(string sText, out string sNormalized)
        {
            if (sText == null) throw new ArgumentNullException("sText");

            sNormalized = sText.ToUpperInvariant();
            if (sNormalized.Length == 0)
            {
                throw new ArgumentException("Text to encode as a Code 39 barcode cannot be empty.", "sText");
            }

            List<char> lstInvalidChars = new List<char>();
            foreach (char c in sNormalized)
            {
                // '*' is in the lookup table but is kept for start and stop, so it is rejected in
                // the input text.
                if (c == '*' || !PatternByChar.ContainsKey(c))
                {
                    if (!lstInvalidChars.Contains(c)) lstInvalidChars.Add(c);
                }
            }

            if (lstInvalidChars.Count > 0)
            {
                StringBuilder Invalid = new StringBuilder();
                foreach (char c in lstInvalidChars)
                {
                    Invalid.Append(c == '*' ? "'*' (reserved start/stop character)" : "'" + c + "'").Append(" ");
                }
                throw new ArgumentException(
                    "Text contains characters that cannot be encoded as Code 39: " + Invalid.ToString().Trim() +
                    ". Code 39 supports only A-Z, 0-9, space, and - . $ / + %",
                    "sText");
            }

            string sPadded = "*" + sNormalized + "*";

            List<Code39Element> Segments = new List<Code39Element>();
            for (int i = 0; i < sPadded.Length; i++)
            {
                string sPattern = PatternByChar[sPadded[i]];

                for (int j = 0; j < 9; j++)
                {
                    // Positions 0, 2, 4, 6 and 8 are bars, so each character begins and ends with
                    // a bar.
                    bool bIsBar = (j % 2 == 0);
                    bool bIsWide = (sPattern[j] == '1');
                    Segments.Add(new Code39Element(bIsBar, bIsWide));
                }

                // A narrow space separates characters; none follows the final stop character, so
                // the quiet zone comes straight after it.
                if (i < sPadded.Length - 1)
                {
                    Segments.Add(new Code39Element(false, false));
                }
            }

            return Segments.ToArray();
        }

        /// <summary>
        /// The width is the sum of the element widths plus a quiet zone on each side. The caption
        /// strip is a quarter of the bar height plus 8 px, and the font size is 60% of that strip.
        /// The caller owns the returned bitmap and must dispose it.
        /// </summary>
        private static Bitmap RenderBarcodeBitmap(Code39Element[] Elements, string sNormalized, int nNarrowWidthPx, int nWideToNarrowRatio, int nQuietZoneNarrowModules, int nBarHeightPx, bool bIncludeText)
        {
            int nWidePx = nNarrowWidthPx * nWideToNarrowRatio;
            int nQuietZonePx = nQuietZoneNarrowModules * nNarrowWidthPx;

            int nBarcodeWidthPx = 0;
            foreach (Code39Element Seg in Elements)
            {
                nBarcodeWidthPx += Seg.IsWide ? nWidePx : nNarrowWidthPx;
            }

            int nTotalWidthPx = nBarcodeWidthPx + nQuietZonePx * 2;
            int nTextStripHeightPx = bIncludeText ? (nBarHeightPx / 4) + 8 : 0;
            int nTotalHeightPx = nBarHeightPx + nTextStripHeightPx;

            Bitmap Bmp = new Bitmap(nTotalWidthPx, nTotalHeightPx, PixelFormat.Format24bppRgb);

            using (Graphics Gfx = Graphics.FromImage(Bmp))
            {
                Gfx.Clear(Color.White);

                using (Brush Black = new SolidBrush(Color.Black))
                {
                    int xPos = nQuietZonePx;
                    foreach (Code39Element Seg in Elements)
                    {
                        int nSegWidthPx = Seg.IsWide ? nWidePx : nNarrowWidthPx;
                        // Spaces are not drawn; they only move xPos across the white background.
                        if (Seg.IsBar)
                        {
                            Gfx.FillRectangle(Black, xPos, 0, nSegWidthPx, nBarHeightPx);
                        }
                        xPos += nSegWidthPx;
                    }

                    if (bIncludeText)
                    {
                        using (Font TextFont = new Font(FontFamily.GenericMonospace, nTextStripHeightPx * 0.6f, GraphicsUnit.Pixel))
                        using (StringFormat Fmt = new StringFormat { Alignment = StringAlignment.Center })
                        {
                            RectangleF TextRect = new RectangleF(0, nBarHeightPx, nTotalWidthPx, nTextStripHeightPx);
                            // The caption shows the start and stop asterisks as well as the text.
                            Gfx.DrawString("*" + sNormalized + "*", TextFont, Black, TextRect, Fmt);
                        }
                    }
                }
            }

            return Bmp;
        }

        private static byte[] BitmapToPngBytes(Bitmap Bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Renders each line, then sizes the combined image to the widest line and the summed
        /// heights, with spacing added only between lines. Example: with widths 200 and 180, the
        /// narrower line is drawn at x = 10. The finally block disposes every line bitmap, even if
        /// rendering a later line or saving the PNG throws.
        /// </summary>
        private static byte[] RenderStackedPng(List<Code39Element[]> AllElements, List<string> Normalized, int nNarrowWidthPx, int nWideToNarrowRatio, int nQuietZoneNarrowModules, int nBarHeightPx, bool bIncludeText, int nLineSpacingPx)
        {
            List<Bitmap> Rendered = new List<Bitmap>();

            try
            {
                int nMaxWidthPx = 0;
                int nTotalHeightPx = 0;

                for (int i = 0; i < AllElements.Count; i++)
                {
                    Bitmap lineBmp = RenderBarcodeBitmap(AllElements[i], Normalized[i], nNarrowWidthPx, nWideToNarrowRatio, nQuietZoneNarrowModules, nBarHeightPx, bIncludeText);
                    Rendered.Add(lineBmp);
                    nMaxWidthPx = Math.Max(nMaxWidthPx, lineBmp.Width);
                    nTotalHeightPx += lineBmp.Height;
                }

                nTotalHeightPx += nLineSpacingPx * (Rendered.Count - 1);

                using (Bitmap Combined = new Bitmap(nMaxWidthPx, nTotalHeightPx, PixelFormat.Format24bppRgb))
                using (Graphics Gfx = Graphics.FromImage(Combined))
                {
                    Gfx.Clear(Color.White);

                    int yPos = 0;
                    foreach (Bitmap lineBmp in Rendered)
                    {
                        int xPos = (nMaxWidthPx - lineBmp.Width) / 2;
                        Gfx.DrawImage(lineBmp, xPos, yPos);
                        yPos += lineBmp.Height + nLineSpacingPx;
                    }

                    return BitmapToPngBytes(Combined);
                }
            }
            finally
            {
                foreach (Bitmap lineBmp in Rendered) lineBmp.Dispose();
            }
        }
    }
}
