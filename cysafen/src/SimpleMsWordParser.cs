/*
 * Reads a .docx byte array as a ZIP package and turns its main document part into a small block
 * model of paragraphs, tables and page breaks. That model is then either flattened to searchable
 * text or painted as the first page onto a bitmap. Both public entry points run the same pipeline:
 * CheckInput, then DocxPackage.Open, then WordDocumentReader.Read, then either
 * WordDocument.ToPlainText or RenderPreview. The reader resolves styles, numbering and section
 * settings while it walks the XML, so each paragraph in the model already carries its final
 * indents, spacing, list label and character format. The painter only does layout: it measures
 * words with cached reference fonts, wraps lines greedily, and stops drawing at the bottom margin
 * or at a page break. Failures come back as null with an error message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace cysafen
{
    /// <summary>
    /// Pure C#/.NET reader for Word documents (.docx, WordprocessingML) and renderer for a small,
    /// white-page preview of their first page.
    ///
    /// A .docx is a ZIP package (ISO/IEC 29500 = ECMA-376) of XML part files plus the raw bytes of
    /// any embedded images. ToPlainText walks word/document.xml and returns the visible text, so the
    /// document can be searched.
    ///
    /// GetPreviewImage is not a full layout engine. It renders line wrapping, paragraph alignment,
    /// indents, spacing before/after, line spacing (exact/at-least/multiple), page breaks, tabs,
    /// bold/italic, font size, bulleted and numbered lists, tables (columns, spans, borders, cell
    /// shading), inline pictures, page size, margins and the first page's header.
    ///
    /// Legacy binary .doc and password-protected packages are not supported.
    /// </summary>
    public static class SimpleMsWordParser
    {
        /// <summary>Largest .docx accepted, compressed or not, byte-for-byte.</summary>
        public const int MAX_DOCX_BYTES = 64 * 1024 * 1024;

        // An uncompressed size above this in any single XML part is treated as a zip bomb.
        private const int MAX_XML_PART_BYTES = 64 * 1024 * 1024;
        /// <summary>
        /// Cap on one image part's uncompressed size when it is read for drawing; a larger picture
        /// makes ReadPartBytes return null, so the placeholder outline is drawn instead.
        /// </summary>
        private const int MAX_IMAGE_PART_BYTES = 32 * 1024 * 1024;
        /// <summary>
        /// Upper bound on each side of the output bitmap, applied to the caller's requested size
        /// before the page is fitted into it.
        /// </summary>
        private const int MAX_PREVIEW_PIXELS = 4096;
        /// <summary>
        /// Character budget for the preview read: once this many characters of text and list labels
        /// are collected, every walk stops, so a long document is not read in full just to paint
        /// its first page.
        /// </summary>
        private const int MAX_PREVIEW_CHARS = 20000;
        /// <summary>
        /// Depth limit shared by the recursive walks (blocks, inlines, tables, basedOn chains, text
        /// flattening and painting); content nested deeper than this is dropped without an error.
        /// </summary>
        private const int MAX_NESTING = 32;
        // Below these pixel heights characters cannot be drawn legibly, so the run is drawn as a
        // line instead (greeking); below the second one nothing is drawn.
        private const float MIN_PREVIEW_TEXT_PIXELS = 5.0f;
        private const float MIN_PREVIEW_GREEK_PIXELS = 0.3f;
        // EMUs per twip: 914400 EMU/inch / 1440 twips/inch.
        private const double EMUS_PER_TWIP = 635.0;

        /// <summary>
        /// Cheap signature test that never opens the archive. The data must start with the ZIP
        /// local file header signature and contain the ASCII bytes "word/" within 64 KiB of either
        /// end. A true result only means the bytes look like a Word package.
        /// </summary>
        public static bool LooksLikeDocx(byte[] Bytes)
        {
            // 30 bytes is the fixed size of a ZIP local file header, so anything shorter cannot
            // hold even one entry.
            if (Bytes == null || Bytes.Length < 30) return false;
            if (Bytes[0] != (byte)'P' || Bytes[1] != (byte)'K' || Bytes[2] != 3 || Bytes[3] != 4) return false;
            // Part names appear in the local headers near the start and in the central directory
            // at the end of the package; search both ends.
            var nScan = Math.Min(Bytes.Length, 65536);
            // For data of 64 KiB or less both scans cover the whole array; for larger data they
            // cover the last and the first 65,536 bytes.
            return IndexOfAscii(Bytes, "word/", Bytes.Length - nScan, Bytes.Length) >= 0
                || IndexOfAscii(Bytes, "word/", 0, nScan) >= 0;
        }

        /// <summary>
        /// The document's text, in reading order: paragraphs separated by \n, table cells by tab
        /// and table rows by \n, list labels included.
        /// </summary>
        public static string ToPlainText(byte[] DocxBytes, out string sError)
        {
            // Input checks run before any unzipping, and their message is handed straight back
            // through sError.
            if (!CheckInput(DocxBytes, out sError)) return null;
            try
            {
                // The package wraps the caller's bytes in a MemoryStream and ZipArchive; disposing
                // it after the text is built is enough, because the model keeps only strings.
                using (var vPackage = DocxPackage.Open(DocxBytes, out sError))
                {
                    if (vPackage == null) return null;
                    // No character budget (int.MaxValue) and no header: the whole body is read,
                    // and header text stays out of the searchable text.
                    var vDocument = WordDocumentReader.Read(vPackage, int.MaxValue, false, out sError);
                    return vDocument == null ? null : vDocument.ToPlainText();
                }
            }
            catch (Exception vException)   // a malformed document must never take the caller down
            {
                // Any exception from parsing becomes a null result with the exception message
                // appended, so callers only need to check for null.
                sError = "Could not read Word document: " + vException.Message;
                return null;
            }
        }

        /// <summary>
        /// Renders the first page to an image no larger than nMaxWidth x nMaxHeight. The page is
        /// always white. Returns null with sError populated on failure, including documents with
        /// no visible content.
        /// </summary>
        public static Image GetPreviewImage(byte[] DocxBytes, int nMaxWidth, int nMaxHeight, out string sError)
        {
            if (!CheckInput(DocxBytes, out sError)) return null;
            // Requested sizes are clamped to 1..4096 pixels per side before the page's aspect
            // ratio is fitted into them.
            nMaxWidth = Math.Max(1, Math.Min(nMaxWidth, MAX_PREVIEW_PIXELS));
            nMaxHeight = Math.Max(1, Math.Min(nMaxHeight, MAX_PREVIEW_PIXELS));
            try
            {
                using (var vPackage = DocxPackage.Open(DocxBytes, out sError))
                {
                    if (vPackage == null) return null;
                    // The preview read stops after MAX_PREVIEW_CHARS characters and, unlike the
                    // text read, also collects the first section's header.
                    var vDocument = WordDocumentReader.Read(vPackage, MAX_PREVIEW_CHARS, true, out sError);
                    if (vDocument == null) return null;
                    // HasVisibleContent is set only for non-whitespace text, labels or a resolved
                    // inline picture. A blank document, or one holding only hidden text or
                    // floating pictures, is therefore reported as an error instead of yielding an
                    // empty white page.
                    if (!vDocument.HasVisibleContent)
                    {
                        sError = "The Word document has no visible text or pictures to preview.";
                        return null;
                    }
                    // Rendering stays inside the using block because the painter reads image parts
                    // from the package lazily, while it draws.
                    return RenderPreview(vPackage, vDocument, nMaxWidth, nMaxHeight);
                }
            }
            catch (Exception vException)
            {
                sError = "Could not render Word document preview: " + vException.Message;
                return null;
            }
        }

        /// <summary>
        /// Validation shared by both entry points: empty input, then a non-Word signature, then a
        /// size above MAX_DOCX_BYTES. sError is always assigned, and is empty on success.
        /// </summary>
        private static bool CheckInput(byte[] DocxBytes, out string sError)
        {
            sError = "";
            if (DocxBytes == null || DocxBytes.Length == 0)
            {
                sError = "No Word document data was supplied.";
                return false;
            }
            // The signature test runs before the size test, so an oversized blob that is not a
            // Word package gets the format message rather than the size message.
            if (!LooksLikeDocx(DocxBytes))
            {
                sError = "The supplied data is not a Word .docx document (legacy .doc and password-protected files are not supported).";
                return false;
            }
            if (DocxBytes.Length > MAX_DOCX_BYTES)
            {
                sError = "The Word document is too large to read (" + DocxBytes.Length + " bytes).";
                return false;
            }
            return true;
        }

        // ------------------------------------------------------------------
        // Small XML helpers. Elements and attributes are matched on their local name only, so
        // the helpers work regardless of the namespace prefix a producer used.
        // ------------------------------------------------------------------
        private static int IndexOfAscii(byte[] Data, string sPattern, int iStart, int iEnd)
        {
            // Naive search: each pattern character is compared with the byte at the same offset.
            // iStart is clamped to 0 and the last start tried is iEnd - n, so a match must lie
            // wholly inside [iStart, iEnd).
            int n = sPattern.Length;
            for (int i = Math.Max(0, iStart); i <= iEnd - n; i++)
            {
                int j = 0;
                while (j < n && Data[i + j] == sPattern[j]) j++;
                if (j == n) return i;
            }
            return -1;
        }

        /// <summary>
        /// Matching children in document order; a null parent gives an empty sequence, which lets
        /// calls like Kid(Kid(x, "a"), "b") chain through absent elements without null checks.
        /// </summary>
        private static IEnumerable<XElement> Kids(XElement Parent, string sLocalName)
        {
            return Parent == null ? Enumerable.Empty<XElement>()
                                  : Parent.Elements().Where(e => e.Name.LocalName == sLocalName);
        }

        /// <summary>
        /// First matching child, or null when there is none or the parent is null.
        /// </summary>
        private static XElement Kid(XElement Parent, string sLocalName)
        {
            return Kids(Parent, sLocalName).FirstOrDefault();
        }

        // The first attribute with the given local name, whatever its namespace.
        private static string Attr(XElement Element, string sLocalName)
        {
            // A null element yields null, so lookups on absent children fall through to the
            // caller's default.
            if (Element == null) return null;
            var vAttribute = Element.Attributes().FirstOrDefault(a => a.Name.LocalName == sLocalName);
            return vAttribute == null ? null : vAttribute.Value;
        }

        private static int? AttrInt(XElement Element, string sLocalName)
        {
            // Invariant-culture integer parse: an absent attribute, or one such as "12.5" or
            // "auto", gives null rather than throwing.
            var sValue = Attr(Element, sLocalName);
            int nValue;
            return sValue != null && int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue)
                ? nValue : (int?)null;
        }

        // A twips value, or one carrying a unit suffix (pt, in, cm, mm, pc, pi); unparseable
        // attributes fall back to the caller's default rather than throwing.
        private static int? AttrTwips(XElement Element, string sLocalName)
        {
            var sValue = Attr(Element, sLocalName);
            if (string.IsNullOrEmpty(sValue)) return null;
            sValue = sValue.Trim();
            // Without a recognised suffix the number is taken as twips already. Example: "12pt"
            // becomes 12 * 20 = 240, "1in" 1440 and "2.54cm" about 1440. Suffixes match
            // case-insensitively, and only the first one found is removed.
            double dScale = 1;
            var vScales = new[] { "pt", "in", "cm", "mm", "pc", "pi" };
            var vFactors = new double[] { 20, 1440, 566.929, 56.6929, 240, 240 };
            for (int i = 0; i < vScales.Length; i++)
            {
                if (sValue.EndsWith(vScales[i], StringComparison.OrdinalIgnoreCase))
                {
                    dScale = vFactors[i];
                    sValue = sValue.Substring(0, sValue.Length - vScales[i].Length);
                    break;
                }
            }
            double dValue;
            if (!double.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out dValue)) return null;
            dValue *= dScale;
            // Values beyond ten million twips are refused so that the rounding cast below stays
            // within int range; the caller then uses its own default.
            if (dValue > 10000000 || dValue < -10000000) return null;
            return (int)Math.Round(dValue);
        }

        // ST_OnOff with omitted-means-true semantics: <w:b/> is bold, <w:b w:val="0"/> is not.
        private static bool? OnOff(XElement Element)
        {
            if (Element == null) return null;
            var sValue = Attr(Element, "val");
            // A present element with no val attribute means on.
            if (sValue == null) return true;
            // Only "0", "false" and "off" mean off; any other string, including "1", "true", "on"
            // or an unknown word, counts as on.
            return sValue != "0" && !sValue.Equals("false", StringComparison.OrdinalIgnoreCase)
                                && !sValue.Equals("off", StringComparison.OrdinalIgnoreCase);
        }

        // w:tblBorders draws lines when any of its edges is drawn at all; nil/none draws none.
        // Null when the element is absent, so the caller can fall back to the table style.
        private static bool? TableBordersDrawLines(XElement BordersElement)
        {
            if (BordersElement == null) return null;
            // Every child is treated as an edge, whatever its name; an edge without a val
            // attribute counts neither way.
            foreach (var vEdge in BordersElement.Elements())
            {
                var sVal = Attr(vEdge, "val");
                if (sVal != null && sVal != "nil" && sVal != "none") return true;
            }
            // All edges nil or none, or no edges at all, gives an explicit false, which overrides
            // a bordered table style.
            return false;
        }

        // ------------------------------------------------------------------
        // Rendering.
        //
        // The page body is laid out to its margins (content = page width minus left/right
        // margins), scaled uniformly so the whole page fits the output, and drawn top-down on a
        // white background. The output is sized to the page's aspect ratio.
        // ------------------------------------------------------------------

        private static Image RenderPreview(DocxPackage Package, WordDocument Document, int nMaxWidth, int nMaxHeight)
        {
            // Page size is clamped to 720..31680 twips (half an inch to 22 inches), so an absent
            // or absurd pgSz cannot produce a degenerate or enormous layout.
            var nPageWidth = Math.Max(720, Math.Min(Document.PageWidth, 31680));
            var nPageHeight = Math.Max(720, Math.Min(Document.PageHeight, 31680));
            // Left and right margins are each limited to a third of the page width, so at least a
            // third of the width remains for text.
            var nMarginLeft = Math.Max(0, Math.Min(Document.MarginLeft, nPageWidth / 3));
            var nMarginRight = Math.Max(0, Math.Min(Document.MarginRight, nPageWidth / 3));
            // Top and bottom margins need no lower clamp here because the reader already stores
            // them with Math.Abs.
            var nMarginTop = Math.Min(Document.MarginTop, nPageHeight / 3);
            var nMarginBottom = Math.Min(Document.MarginBottom, nPageHeight / 3);
            var nHeaderDistance = Math.Max(0, Math.Min(Document.HeaderDistance, nPageHeight / 3));

            // One uniform scale fits the whole page into the box. Example: a 12240 x 15840 twip
            // letter page in a 400 x 400 box gives min(0.0327, 0.0253) = 0.0253, so the bitmap is
            // 309 x 400 pixels.
            double dScale = Math.Min((double)nMaxWidth / nPageWidth, (double)nMaxHeight / nPageHeight);
            int nWidth = Math.Max(1, (int)Math.Round(nPageWidth * dScale));
            int nHeight = Math.Max(1, (int)Math.Round(nPageHeight * dScale));

            // On success the bitmap belongs to the caller; the finally block disposes it only when
            // painting threw before the return.
            var vBitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
            bool bSucceeded = false;
            try
            {
                using (Graphics vGraphics = Graphics.FromImage(vBitmap))
                {
                    // Clearing to white gives the white page whatever background the document
                    // declares.
                    vGraphics.Clear(Color.White);
                    vGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                    vGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    vGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    vGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;

                    int nContentLeft = nMarginLeft;
                    // The content box is kept at least 360 twips (a quarter inch) wide, even when
                    // the margins leave less.
                    int nContentRight = Math.Max(nMarginLeft + 360, nPageWidth - nMarginRight);

                    // One painter serves both header and body, so the font and word-width caches
                    // are shared. Its page bottom is the bottom margin for both passes.
                    using (var vPainter = new PreviewPainter(vGraphics, Package, dScale, Document.DefaultTab, nPageHeight - nMarginBottom))
                    {
                        // The header is painted from the header distance downward in the same
                        // left/right box as the body; the returned y is where it ends.
                        double dHeaderBottom = vPainter.PaintBlocks(Document.Header,
                            nContentLeft, nContentRight, nHeaderDistance, 0, true);
                        // A header that filled the page must not stop the body from painting, so
                        // the shared flag is cleared between the two passes.
                        vPainter.ResetPageFull();
                        // The body starts at the top margin, or lower when a header runs past it.
                        // Example: a top margin of 1440 and a header ending at 1700 put the body
                        // at 1700.
                        double dBodyTop = Math.Max(nMarginTop, Document.Header.Count > 0 ? dHeaderBottom : 0);
                        vPainter.PaintBlocks(Document.Body, nContentLeft, nContentRight, dBodyTop, 0, true);
                    }

                    // The light grey frame is drawn last, so it sits over any content that reached
                    // the bitmap's edge.
                    using (var vPen = new Pen(Color.LightGray))
                    {
                        vGraphics.DrawRectangle(vPen, 0, 0, nWidth - 1, nHeight - 1);
                    }
                }
                bSucceeded = true;
                return vBitmap;
            }
            finally
            {
                if (!bSucceeded) vBitmap.Dispose();
            }
        }

        /// <summary>
        /// One entry of a .rels part: its Type URI and the resolved part name of its target.
        /// TargetPath is null for external or empty targets.
        /// </summary>
        private sealed class Relationship
        {
            public string Type;
            public string TargetPath;
        }

        // ------------------------------------------------------------------
        // DOCX package: a read-only view over the ZIP. Part names are case-insensitive and use
        // forward slashes ("word/document.xml", "word/media/image1.jpg"); a leading slash is
        // tolerated because some producers write absolute part names.
        // ------------------------------------------------------------------
        private sealed class DocxPackage : IDisposable
        {
            private readonly MemoryStream _stream;
            private readonly ZipArchive _zip;
            /// <summary>
            /// Part name to ZIP entry, built once when the package opens; lookups are
            /// case-insensitive and use normalised names.
            /// </summary>
            private readonly Dictionary<string, ZipArchiveEntry> _entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Parsed .rels parts per source part. Empty results are cached too, so each .rels part
            /// is read at most once.
            /// </summary>
            private readonly Dictionary<string, Dictionary<string, Relationship>> _relationships = new Dictionary<string, Dictionary<string, Relationship>>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Set by Open to the resolved main document part; the styles, numbering, settings and
            /// header lookups are all made relative to it.
            /// </summary>
            public string MainPartPath { get; private set; }

            private DocxPackage(byte[] Bytes)
            {
                // The stream is read-only over the caller's array. leaveOpen is true so ZipArchive
                // does not close the stream, and Dispose closes both explicitly.
                _stream = new MemoryStream(Bytes, false);
                // If the ZIP directory cannot be parsed, the stream is closed here before the
                // exception reaches Open.
                try { _zip = new ZipArchive(_stream, ZipArchiveMode.Read, true); }
                catch { _stream.Dispose(); throw; }
                foreach (var vEntry in _zip.Entries)
                {
                    // Backslashes and leading slashes are normalised so that entry names and
                    // resolved relationship targets compare equal.
                    var sName = vEntry.FullName.Replace('\\', '/').TrimStart('/');
                    if (!_entries.ContainsKey(sName)) _entries[sName] = vEntry; // first wins, as zip allows duplicates
                }
            }

            public void Dispose()
            {
                _zip.Dispose();
                _stream.Dispose();
            }

            /// <summary>
            /// Creates the package, then finds the main part through the package-level
            /// officeDocument relationship, falling back to word/document.xml. If that part is
            /// absent, the package is disposed and null returned with sError set, so a caller never
            /// holds a half-opened package.
            /// </summary>
            public static DocxPackage Open(byte[] Bytes, out string sError)
            {
                sError = "";
                DocxPackage vPackage;
                try { vPackage = new DocxPackage(Bytes); }
                catch (Exception vException)
                {
                    sError = "The Word document is not a readable ZIP package: " + vException.Message;
                    return null;
                }
                // Suffix matching covers both the transitional and the strict relationship type.
                var sMainPath = vPackage.FindRelatedPart("", "/officeDocument") ?? "word/document.xml";
                if (!vPackage._entries.ContainsKey(sMainPath))
                {
                    vPackage.Dispose();
                    sError = "The Word document has no main document part.";
                    return null;
                }
                vPackage.MainPartPath = sMainPath;
                return vPackage;
            }

            // Reads one part into memory. Returns null for missing parts and for parts whose
            // uncompressed size is implausible - neither may stop the rest of the package from
            // being used, so this never throws.
            public byte[] ReadPartBytes(string sPartPath, int nMaxBytes)
            {
                ZipArchiveEntry vEntry;
                if (string.IsNullOrEmpty(sPartPath) || !_entries.TryGetValue(sPartPath, out vEntry)) return null;
                // The size declared in the ZIP directory is checked first, so an oversize part is
                // refused without inflating any of it.
                if (vEntry.Length > nMaxBytes) return null;
                try
                {
                    using (var vInput = vEntry.Open())
                    using (var vOutput = new MemoryStream())
                    {
                        // The part is copied in 80 KiB chunks, and the running total is checked
                        // before each write because the declared length can understate the real
                        // data.
                        var vBuffer = new byte[81920];
                        int n;
                        while ((n = vInput.Read(vBuffer, 0, vBuffer.Length)) > 0)
                        {
                            if (vOutput.Length + n > nMaxBytes) return null; // declared size was a lie
                            vOutput.Write(vBuffer, 0, n);
                        }
                        return vOutput.ToArray();
                    }
                }
                catch (InvalidDataException) { return null; }   // bad local header
                catch (IOException) { return null; }            // truncated compressed stream
                catch (NotSupportedException) { return null; }  // encrypted entry
            }

            // Part XML with DTD processing refused outright.
            public XDocument ReadXmlPart(string sPartPath)
            {
                // Each XML part is capped at 64 MiB uncompressed; an absent or oversize part reads
                // as null.
                byte[] vBytes = ReadPartBytes(sPartPath, MAX_XML_PART_BYTES);
                if (vBytes == null) return null;
                // With DTDs prohibited and no resolver, a document type declaration raises
                // XmlException and the part reads as null. Comments and processing instructions
                // are dropped during parsing.
                var vSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true
                };
                try
                {
                    using (var vInput = new MemoryStream(vBytes))
                    using (var vReader = XmlReader.Create(vInput, vSettings))
                    {
                        // Whitespace-only text nodes are kept, so a run whose text is a single
                        // space still contributes that space.
                        return XDocument.Load(vReader, LoadOptions.PreserveWhitespace);
                    }
                }
                catch (XmlException) { return null; }
            }

            // The .rels part beside the source: word/<part>.xml -> word/_rels/<part>.xml.rels.
            public Dictionary<string, Relationship> GetRelationships(string sPartPath)
            {
                Dictionary<string, Relationship> vRelationships;
                // Results are cached per source part name, compared case-insensitively.
                if (_relationships.TryGetValue(sPartPath, out vRelationships)) return vRelationships;
                // Relationship ids compare ordinally, and the first Relationship element with a
                // given Id wins.
                vRelationships = new Dictionary<string, Relationship>(StringComparer.Ordinal);
                // An absent or unreadable .rels part gives an empty map, which is cached like any
                // other.
                var vXml = ReadXmlPart(RelationshipsPartPath(sPartPath));
                if (vXml != null && vXml.Root != null)
                {
                    foreach (var vElement in Kids(vXml.Root, "Relationship"))
                    {
                        var sId = Attr(vElement, "Id");
                        if (string.IsNullOrEmpty(sId) || vRelationships.ContainsKey(sId)) continue;
                        var bExternal = string.Equals(Attr(vElement, "TargetMode"), "External", StringComparison.OrdinalIgnoreCase);
                        vRelationships[sId] = new Relationship
                        {
                            Type = Attr(vElement, "Type") ?? "",
                            // External targets (hyperlinks, remote media) are never part paths.
                            TargetPath = bExternal ? null : ResolveTarget(sPartPath, Attr(vElement, "Target"))
                        };
                    }
                }
                _relationships[sPartPath] = vRelationships;
                return vRelationships;
            }

            // The target of the first internal relationship of a source part whose Type ends with
            // sTypeSuffix. Suffix matching covers both relationship namespaces, and an empty source
            // resolves package-level relationships.
            public string FindRelatedPart(string sPartPath, string sTypeSuffix)
            {
                foreach (var vRelationship in GetRelationships(sPartPath).Values)
                {
                    // External and unresolvable targets are skipped, so the result is always a
                    // part path or null.
                    if (vRelationship.TargetPath != null && vRelationship.Type.EndsWith(sTypeSuffix, StringComparison.OrdinalIgnoreCase))
                        return vRelationship.TargetPath;
                }
                return null;
            }

            private static string RelationshipsPartPath(string sPartPath)
            {
                // An empty source names the package itself, whose relationships live in
                // _rels/.rels. Example: "word/document.xml" maps to
                // "word/_rels/document.xml.rels", and a root part "a.xml" maps to
                // "_rels/a.xml.rels".
                if (string.IsNullOrEmpty(sPartPath)) return "_rels/.rels";
                int nSlash = sPartPath.LastIndexOf('/');
                string sDirectory = nSlash >= 0 ? sPartPath.Substring(0, nSlash + 1) : "";
                string sFile = nSlash >= 0 ? sPartPath.Substring(nSlash + 1) : sPartPath;
                return sDirectory + "_rels/" + sFile + ".rels";
            }

            // Resolves a part-relative (or absolute) target against the partname of its source
            // part: "./a.jpg" and "../media/a.jpg", a leading "/" is absolute.
            private static string ResolveTarget(string sSourcePartPath, string sTarget)
            {
                if (string.IsNullOrEmpty(sTarget)) return null;
                // Percent-escapes are decoded first; if decoding fails, the raw string is kept.
                try { sTarget = Uri.UnescapeDataString(sTarget); } catch (UriFormatException) { }
                sTarget = sTarget.Replace('\\', '/');
                string sAbsolute;
                if (sTarget.StartsWith("/", StringComparison.Ordinal)) sAbsolute = sTarget;
                else
                {
                    // A relative target is appended to the source part's directory; a null or
                    // slash-less source means the package root.
                    int nSlash = (sSourcePartPath ?? "").LastIndexOf('/');
                    sAbsolute = (nSlash >= 0 ? sSourcePartPath.Substring(0, nSlash + 1) : "") + sTarget;
                }
                // The path is then normalised: empty and "." segments drop out, and ".." removes
                // one segment but cannot climb above the root. Example: from "word/document.xml",
                // "media/image1.png" gives "word/media/image1.png" and "../customXml/item1.xml"
                // gives "customXml/item1.xml".
                var vSegments = new List<string>();
                foreach (var vSegment in sAbsolute.Split('/'))
                {
                    if (vSegment.Length == 0 || vSegment == ".") continue;
                    if (vSegment == "..") { if (vSegments.Count > 0) vSegments.RemoveAt(vSegments.Count - 1); }
                    else vSegments.Add(vSegment);
                }
                // The result has no leading slash, matching the keys in _entries.
                return string.Join("/", vSegments);
            }
        }

        // ------------------------------------------------------------------
        // Property records: one set for runs, one for paragraphs, merged in layer order. Every
        // property is optional - a null means "inherit", which is what lets a paragraph style
        // declare only the little it cares about instead of restating the document defaults.
        // ------------------------------------------------------------------
        private sealed class RunProps
        {
            /// <summary>
            /// Font size in half-points, as in w:sz; 22 means 11 pt.
            /// </summary>
            public int? HalfPoints;
            public bool? Bold;
            public bool? Italic;
            public bool? Hidden;
            public bool? Caps;
            /// <summary>
            /// From rFonts ascii, falling back to hAnsi; it is only used to pick a serif or
            /// sans-serif face.
            /// </summary>
            public string FontName;

            public static RunProps Parse(XElement RunPropertiesElement)
            {
                // An absent element gives null, which MergeFrom ignores, so callers can pass
                // Kid(...) results straight in.
                if (RunPropertiesElement == null) return null;
                var vProps = new RunProps
                {
                    HalfPoints = AttrInt(Kid(RunPropertiesElement, "sz"), "val"),
                    Bold = OnOff(Kid(RunPropertiesElement, "b")),
                    Italic = OnOff(Kid(RunPropertiesElement, "i")),
                    Hidden = OnOff(Kid(RunPropertiesElement, "vanish")),
                    Caps = OnOff(Kid(RunPropertiesElement, "caps")),
                };
                var vFonts = Kid(RunPropertiesElement, "rFonts");
                vProps.FontName = Attr(vFonts, "ascii") ?? Attr(vFonts, "hAnsi");
                return vProps;
            }

            /// <summary>
            /// Copies every non-null property of Other over this record and leaves the rest alone.
            /// Merging layers base-first therefore makes the last stated value win.
            /// </summary>
            public void MergeFrom(RunProps Other)
            {
                if (Other == null) return;
                if (Other.HalfPoints != null) HalfPoints = Other.HalfPoints;
                if (Other.Bold != null) Bold = Other.Bold;
                if (Other.Italic != null) Italic = Other.Italic;
                if (Other.Hidden != null) Hidden = Other.Hidden;
                if (Other.Caps != null) Caps = Other.Caps;
                if (Other.FontName != null) FontName = Other.FontName;
            }

            /// <summary>
            /// A shallow copy is enough, because every field is a nullable value or an immutable
            /// string.
            /// </summary>
            public RunProps Clone() { return (RunProps)MemberwiseClone(); }
        }

        private sealed class ParaProps
        {
            public char? Alignment;                 // 'l', 'c', 'r' - other values are rendered as left
            public int? LeftIndent, RightIndent;    // twips
            public int? FirstLineIndent;            // twips, hanging values arrive already negated
            public int? SpaceBefore, SpaceAfter;    // twips
            public int? Line;                       // twips, or 240ths for lineRule="auto"
            public string LineRule;                 // auto | exact | atLeast
            public bool? PageBreakBefore, ContextualSpacing;
            public int? NumId, NumLevel;

            public static ParaProps Parse(XElement ParagraphPropertiesElement)
            {
                if (ParagraphPropertiesElement == null) return null;
                var vProps = new ParaProps();
                var sJustify = Attr(Kid(ParagraphPropertiesElement, "jc"), "val");
                // left/start/both/distribute all start at the left edge in this renderer.
                if (sJustify == "center") vProps.Alignment = 'c';
                else if (sJustify == "right" || sJustify == "end") vProps.Alignment = 'r';
                else if (sJustify != null) vProps.Alignment = 'l';
                var vIndent = Kid(ParagraphPropertiesElement, "ind");
                // Both the left/right and the start/end attribute names are accepted; left and
                // right win when both forms are present.
                vProps.LeftIndent = AttrTwips(vIndent, "left") ?? AttrTwips(vIndent, "start");
                vProps.RightIndent = AttrTwips(vIndent, "right") ?? AttrTwips(vIndent, "end");
                var nHanging = AttrTwips(vIndent, "hanging");
                // A hanging indent becomes a negative first-line indent (hanging="360" gives -360)
                // and takes precedence over firstLine when both are given.
                vProps.FirstLineIndent = nHanging != null ? -nHanging : AttrTwips(vIndent, "firstLine");
                var vSpacing = Kid(ParagraphPropertiesElement, "spacing");
                vProps.SpaceBefore = AttrTwips(vSpacing, "before");
                vProps.SpaceAfter = AttrTwips(vSpacing, "after");
                // Line is read as a raw integer rather than through AttrTwips, because under
                // lineRule auto it counts 240ths of a line rather than twips.
                vProps.Line = AttrInt(vSpacing, "line");
                vProps.LineRule = Attr(vSpacing, "lineRule");
                vProps.PageBreakBefore = OnOff(Kid(ParagraphPropertiesElement, "pageBreakBefore"));
                vProps.ContextualSpacing = OnOff(Kid(ParagraphPropertiesElement, "contextualSpacing"));
                var vNumber = Kid(ParagraphPropertiesElement, "numPr");
                // numId and ilvl stay null unless stated, so a style can supply a list and direct
                // formatting can override either part.
                vProps.NumId = AttrInt(Kid(vNumber, "numId"), "val");
                vProps.NumLevel = AttrInt(Kid(vNumber, "ilvl"), "val");
                return vProps;
            }

            public void MergeFrom(ParaProps Other)
            {
                // Same overlay rule as RunProps.MergeFrom: only stated properties replace the
                // current ones.
                if (Other == null) return;
                if (Other.Alignment != null) Alignment = Other.Alignment;
                if (Other.LeftIndent != null) LeftIndent = Other.LeftIndent;
                if (Other.RightIndent != null) RightIndent = Other.RightIndent;
                if (Other.FirstLineIndent != null) FirstLineIndent = Other.FirstLineIndent;
                if (Other.SpaceBefore != null) SpaceBefore = Other.SpaceBefore;
                if (Other.SpaceAfter != null) SpaceAfter = Other.SpaceAfter;
                if (Other.Line != null) Line = Other.Line;
                if (Other.LineRule != null) LineRule = Other.LineRule;
                if (Other.PageBreakBefore != null) PageBreakBefore = Other.PageBreakBefore;
                if (Other.ContextualSpacing != null) ContextualSpacing = Other.ContextualSpacing;
                if (Other.NumId != null) NumId = Other.NumId;
                if (Other.NumLevel != null) NumLevel = Other.NumLevel;
            }
        }

        // ------------------------------------------------------------------
        // Styles: id -> run/paragraph properties plus the basedOn link, so a paragraph can inherit
        // properties through several levels of styles. DocDefaults seed the chain.
        // ------------------------------------------------------------------
        private sealed class StyleDefinition
        {
            /// <summary>
            /// Id of the parent style, or null; Chain follows these links to build the inheritance
            /// order.
            /// </summary>
            public string BasedOn;
            public RunProps Run;
            public ParaProps Para;
            public bool? TableBorders; // from w:tblPr/w:tblBorders
        }

        private sealed class StyleSheet
        {
            /// <summary>
            /// Document defaults from w:docDefaults. ReadParagraph layers them first, under every
            /// style.
            /// </summary>
            public readonly RunProps DefaultRun = new RunProps();
            public readonly ParaProps DefaultPara = new ParaProps();
            private readonly Dictionary<string, StyleDefinition> _styles = new Dictionary<string, StyleDefinition>(StringComparer.Ordinal);

            /// <summary>
            /// Id of the first paragraph style marked default; paragraphs without pStyle use it.
            /// </summary>
            public string DefaultParagraphStyle;
            /// <summary>
            /// Id of the first table style marked default; tables without tblStyle use it.
            /// </summary>
            public string DefaultTableStyle;

            public static StyleSheet Load(XDocument Styles)
            {
                var vSheet = new StyleSheet();
                // Without a styles part the sheet stays empty, so every lookup resolves to nothing
                // and properties fall back to the hard-coded defaults.
                if (Styles == null || Styles.Root == null) return vSheet;

                var vDocDefaults = Kid(Styles.Root, "docDefaults");
                vSheet.DefaultRun.MergeFrom(RunProps.Parse(Kid(Kid(vDocDefaults, "rPrDefault"), "rPr")));
                vSheet.DefaultPara.MergeFrom(ParaProps.Parse(Kid(Kid(vDocDefaults, "pPrDefault"), "pPr")));

                foreach (var vElement in Kids(Styles.Root, "style"))
                {
                    var sId = Attr(vElement, "styleId");
                    // The first definition of an id wins; styles without an id and later
                    // duplicates are skipped.
                    if (string.IsNullOrEmpty(sId) || vSheet._styles.ContainsKey(sId)) continue;
                    // A style without a type counts as a paragraph style, which matters only when
                    // choosing the defaults.
                    var sType = Attr(vElement, "type") ?? "paragraph";
                    var vDefinition = new StyleDefinition
                    {
                        BasedOn = Attr(Kid(vElement, "basedOn"), "val"),
                        Run = RunProps.Parse(Kid(vElement, "rPr")),
                        Para = ParaProps.Parse(Kid(vElement, "pPr")),
                        TableBorders = TableBordersDrawLines(Kid(Kid(vElement, "tblPr"), "tblBorders"))
                    };
                    vSheet._styles[sId] = vDefinition;
                    var sDefault = Attr(vElement, "default");
                    bool bIsDefault = sDefault == "1" || string.Equals(sDefault, "true", StringComparison.OrdinalIgnoreCase)
                                   || string.Equals(sDefault, "on", StringComparison.OrdinalIgnoreCase);
                    if (bIsDefault)
                    {
                        // Only the first default style of each type is kept.
                        if (sType == "paragraph" && vSheet.DefaultParagraphStyle == null) vSheet.DefaultParagraphStyle = sId;
                        else if (sType == "table" && vSheet.DefaultTableStyle == null) vSheet.DefaultTableStyle = sId;
                    }
                }
                return vSheet;
            }

            // basedOn chains resolved base-first, with cycles and runaway chains broken.
            private List<StyleDefinition> Chain(string sStyleId)
            {
                var vChain = new List<StyleDefinition>();
                var vSeen = new HashSet<string>(StringComparer.Ordinal);
                // The walk stops at an unknown id, a repeated id (a cycle) or MAX_NESTING entries.
                // Reversing puts the base first, so later merges override it. Example: Heading1
                // based on Normal gives [Normal, Heading1].
                while (sStyleId != null && vChain.Count < MAX_NESTING && vSeen.Add(sStyleId))
                {
                    StyleDefinition vDefinition;
                    if (!_styles.TryGetValue(sStyleId, out vDefinition)) break;
                    vChain.Add(vDefinition);
                    sStyleId = vDefinition.BasedOn;
                }
                vChain.Reverse();
                return vChain;
            }

            // Table borders along the basedOn chain; the most derived style that states them wins.
            public bool ResolveTableBorders(string sStyleId)
            {
                // Without any style in the chain stating tblBorders, the answer is no borders.
                bool bBorders = false;
                foreach (var vDefinition in Chain(sStyleId))
                    if (vDefinition.TableBorders != null) bBorders = vDefinition.TableBorders.Value;
                return bBorders;
            }

            public RunProps ResolveRun(string sStyleId)
            {
                // Merged run properties of a style and its ancestors; a null or unknown id yields
                // an all-null record.
                var vProps = new RunProps();
                foreach (var vDefinition in Chain(sStyleId)) vProps.MergeFrom(vDefinition.Run);
                return vProps;
            }

            public ParaProps ResolvePara(string sStyleId)
            {
                // Merged paragraph properties of a style and its ancestors; a null or unknown id
                // yields an all-null record.
                var vProps = new ParaProps();
                foreach (var vDefinition in Chain(sStyleId)) vProps.MergeFrom(vDefinition.Para);
                return vProps;
            }
        }

        // ------------------------------------------------------------------
        // Numbering: abstractNum (layout) -> num (instance) -> per-level format and counters.
        // Bullet labels drawn in a symbol font (or stored as private-use code points such as
        // U+F0B7) have no glyph in the preview fonts, so they are normalised to '•'.
        // ------------------------------------------------------------------
        private sealed class NumberingLevel
        {
            /// <summary>
            /// Numbering format name, such as decimal, bullet, lowerRoman or none, and the label
            /// template, in which %1..%9 stand for the counters of levels 0..8.
            /// </summary>
            public string Format = "decimal";
            public string Text = "%1.";
            public int Start = 1;
            /// <summary>
            /// True when the level's run font looks like a symbol font, which forces the plain
            /// bullet.
            /// </summary>
            public bool SymbolFont;
            /// <summary>
            /// Level indents, merged into a list paragraph over its style but under its direct
            /// properties.
            /// </summary>
            public ParaProps Para;
        }

        private sealed class Numbering
        {
            /// <summary>
            /// numId to abstractNumId; several num instances may share one abstract definition.
            /// </summary>
            private readonly Dictionary<int, int> _numToAbstract = new Dictionary<int, int>();
            /// <summary>
            /// Nine levels per abstract definition, indexed by ilvl 0..8; levels the XML leaves out
            /// stay null.
            /// </summary>
            private readonly Dictionary<int, NumberingLevel[]> _abstractLevels = new Dictionary<int, NumberingLevel[]>();
            /// <summary>
            /// Running counters per numId, one slot per level. int.MinValue marks a level not used
            /// since its last restart.
            /// </summary>
            private readonly Dictionary<int, int[]> _counters = new Dictionary<int, int[]>();

            public static Numbering Load(XDocument NumberingDocument)
            {
                var vNumbering = new Numbering();
                if (NumberingDocument == null || NumberingDocument.Root == null) return vNumbering;
                foreach (var vAbstract in Kids(NumberingDocument.Root, "abstractNum"))
                {
                    var nId = AttrInt(vAbstract, "abstractNumId");
                    // The first abstractNum with a given id wins; one without a parseable id is
                    // skipped.
                    if (nId == null || vNumbering._abstractLevels.ContainsKey(nId.Value)) continue;
                    var vLevels = new NumberingLevel[9];
                    foreach (var vLevel in Kids(vAbstract, "lvl"))
                    {
                        var nLevel = AttrInt(vLevel, "ilvl");
                        // Levels outside 0..8 are ignored, since the array has exactly nine slots.
                        if (nLevel == null || nLevel.Value < 0 || nLevel.Value > 8) continue;
                        // The level's rPr names the symbol font the author chose, so a Symbol/Wingdings
                        // level is drawn as a plain bullet rather than its raw code point.
                        var sRunFont = Attr(Kid(Kid(vLevel, "rPr"), "rFonts"), "ascii") ?? "";
                        vLevels[nLevel.Value] = new NumberingLevel
                        {
                            Format = Attr(Kid(vLevel, "numFmt"), "val") ?? "decimal",
                            Text = Attr(Kid(vLevel, "lvlText"), "val") ?? "",
                            Start = AttrInt(Kid(vLevel, "start"), "val") ?? 1,
                            SymbolFont = sRunFont.IndexOf("Symbol", StringComparison.OrdinalIgnoreCase) >= 0
                                      || sRunFont.IndexOf("Wingdings", StringComparison.OrdinalIgnoreCase) >= 0
                                      || sRunFont.IndexOf("Webdings", StringComparison.OrdinalIgnoreCase) >= 0,
                            Para = ParaProps.Parse(Kid(vLevel, "pPr"))
                        };
                    }
                    vNumbering._abstractLevels[nId.Value] = vLevels;
                }
                foreach (var vInstance in Kids(NumberingDocument.Root, "num"))
                {
                    var nNumId = AttrInt(vInstance, "numId");
                    var nAbstractId = AttrInt(Kid(vInstance, "abstractNumId"), "val");
                    // The first num with a given numId wins; instances without both ids are
                    // skipped.
                    if (nNumId != null && nAbstractId != null && !vNumbering._numToAbstract.ContainsKey(nNumId.Value))
                        vNumbering._numToAbstract[nNumId.Value] = nAbstractId.Value;
                }
                return vNumbering;
            }

            public NumberingLevel GetLevel(int nNumId, int nLevel)
            {
                int nAbstractId;
                NumberingLevel[] vLevels;
                // Null for a level outside 0..8, an unknown numId, an unknown abstract id, or a
                // level the definition leaves out.
                if (nLevel < 0 || nLevel > 8) return null;
                if (!_numToAbstract.TryGetValue(nNumId, out nAbstractId)) return null;
                return _abstractLevels.TryGetValue(nAbstractId, out vLevels) ? vLevels[nLevel] : null;
            }

            // The label for the next item at nLevel: counters advance per level, and every
            // deeper level restarts, which is the list semantics Word documents rely on.
            public string NextLabel(int nNumId, int nLevel)
            {
                var vLevel = GetLevel(nNumId, nLevel);
                // A paragraph whose level has no definition gets no label and advances no counter.
                if (vLevel == null) return "";
                int[] vCounters;
                if (!_counters.TryGetValue(nNumId, out vCounters))
                {
                    vCounters = new int[9];
                    for (int i = 0; i < 9; i++) vCounters[i] = int.MinValue;
                    _counters[nNumId] = vCounters;
                }
                // A level's first use starts at its start value, and each later use adds one.
                // Every deeper level is then reset, so after 1., a., b. the next top item 2.
                // restarts its sublist at a.
                vCounters[nLevel] = vCounters[nLevel] == int.MinValue ? vLevel.Start : vCounters[nLevel] + 1;
                for (int i = nLevel + 1; i < 9; i++) vCounters[i] = int.MinValue;

                // The counters have already advanced, so "none" and bullet levels still keep the
                // numbering of the other levels in step.
                if (vLevel.Format == "none") return "";
                if (vLevel.Format == "bullet") return BulletText(vLevel);
                // Each %n token is replaced by the counter of level n-1, formatted in that level's
                // own format. Example: "%1.%2." with counters 3 and 2 in decimal gives "3.2."; a
                // level not used yet shows its start value.
                var sLabel = vLevel.Text;
                for (int n = 0; n <= nLevel; n++)
                {
                    var sToken = "%" + (n + 1);
                    if (sLabel.IndexOf(sToken, StringComparison.Ordinal) < 0) continue;
                    var vLevelN = GetLevel(nNumId, n);
                    int nValue = vCounters[n] != int.MinValue ? vCounters[n] : (vLevelN != null ? vLevelN.Start : 1);
                    sLabel = sLabel.Replace(sToken, FormatNumber(nValue, vLevelN != null ? vLevelN.Format : "decimal"));
                }
                return sLabel;
            }

            private static string BulletText(NumberingLevel Level)
            {
                var sText = Level.Text ?? "";
                // An empty template, a symbol font, or a first character in the private-use range
                // U+F000..U+F0FF all give •; any other bullet text is used as given.
                if (sText.Length == 0 || Level.SymbolFont || (sText[0] >= 0xF000 && sText[0] <= 0xF0FF))
                    return "•";
                return sText;
            }

            private static string FormatNumber(int nValue, string sFormat)
            {
                // Unknown format names fall back to decimal digits.
                switch (sFormat)
                {
                    case "lowerLetter": return ToLetters(nValue).ToLowerInvariant();
                    case "upperLetter": return ToLetters(nValue);
                    case "lowerRoman": return ToRoman(nValue).ToLowerInvariant();
                    case "upperRoman": return ToRoman(nValue);
                    // "01", "02" for single-digit values.
                    case "decimalZero": return nValue >= 0 && nValue < 10 ? "0" + nValue : nValue.ToString(CultureInfo.InvariantCulture);
                    default: return nValue.ToString(CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// Letters repeat instead of carrying: 1 is A, 26 is Z, 27 is AA and 28 is BB. At most
            /// ten letters are used, and values below 1 are printed as digits.
            /// </summary>
            private static string ToLetters(int nValue)
            {
                if (nValue < 1) return nValue.ToString(CultureInfo.InvariantCulture);
                var nRepeat = ((nValue - 1) / 26) + 1;
                return new string((char)('A' + (nValue - 1) % 26), Math.Min(nRepeat, 10));
            }

            private static string ToRoman(int nValue)
            {
                // Greedy subtraction over the value table, so 1994 gives M, CM, XC, IV = MCMXCIV.
                // Values outside 1..3999 are printed as digits.
                if (nValue < 1 || nValue > 3999) return nValue.ToString(CultureInfo.InvariantCulture);
                var vSymbols = new[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
                var vValues = new[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
                var vBuilder = new StringBuilder();
                for (int i = 0; i < vSymbols.Length; i++)
                {
                    while (nValue >= vValues[i]) { vBuilder.Append(vSymbols[i]); nValue -= vValues[i]; }
                }
                return vBuilder.ToString();
            }
        }

        // ------------------------------------------------------------------
        // Document model: blocks are paragraphs, tables (which contain blocks) and explicit page
        // breaks. Keeping tables nested is what lets the renderer draw borders and columns
        // instead of a flattened list.
        // ------------------------------------------------------------------
        private sealed class ParagraphFormat
        {
            /// <summary>
            /// Resolved, non-null paragraph format for the painter. NewParagraph fills it from the
            /// merged ParaProps, with zeros and left alignment for anything unstated.
            /// </summary>
            public char Alignment = 'l';
            public int LeftIndent, RightIndent, FirstLineIndent;
            public int SpaceBefore, SpaceAfter;
            public int Line;
            public string LineRule;
        }

        /// <summary>
        /// Resolved character format: size in half-points (clamped to 2..3276 by ToCharFormat),
        /// bold, italic, and the serif or sans-serif choice.
        /// </summary>
        private struct CharFormat
        {
            public int HalfPoints;
            public bool Bold;
            public bool Italic;
            public bool Serif;
        }

        /// <summary>
        /// Either a text run (Text and Format) or an inline picture (ImagePartPath with a size in
        /// twips); a non-null ImagePartPath marks a picture.
        /// </summary>
        private sealed class Inline
        {
            public string Text;
            public CharFormat Format;
            public string ImagePartPath;
            public double ImageWidth, ImageHeight; // twips
        }

        private sealed class WordParagraph
        {
            public readonly List<Inline> Content = new List<Inline>();
            public ParagraphFormat Format = new ParagraphFormat();
            /// <summary>
            /// The computed label, such as "3." or "•". It is drawn before the content and followed
            /// by a tab, and it is included in the plain text.
            /// </summary>
            public string ListLabel;
            public CharFormat LabelFormat;
            /// <summary>
            /// Effective style id, compared between neighbouring paragraphs for contextual spacing.
            /// </summary>
            public string StyleId;
            public bool ContextualSpacing;
            /// <summary>
            /// Half-point size of the paragraph mark. It gives the line height of an empty
            /// paragraph; NewParagraph replaces the 10 pt starting value.
            /// </summary>
            public int EmptyLineHalfPoints = 20;
        }

        private sealed class WordCell
        {
            public readonly List<WordBlock> Blocks = new List<WordBlock>();
            /// <summary>
            /// Number of grid columns the cell covers, clamped to 1..64 by the reader.
            /// </summary>
            public int GridSpan = 1;
            public bool Invisible;             // occupies its grid span only
            /// <summary>
            /// Cell fill colour; null for none, non-hex values such as auto, and white.
            /// </summary>
            public Color? Shading;
        }

        private sealed class WordRow
        {
            public readonly List<WordCell> Cells = new List<WordCell>();
        }

        private sealed class WordTable
        {
            /// <summary>
            /// Column widths from w:tblGrid in twips, with 0 for columns without a usable width.
            /// </summary>
            public readonly List<int> GridColumns = new List<int>();
            public readonly List<WordRow> Rows = new List<WordRow>();
            /// <summary>
            /// Left indent in twips from tblInd, taken only for dxa or untyped values.
            /// </summary>
            public int Indent;
            public int CellMarginLeft = 108, CellMarginRight = 108; // twips; 0.075 inch default
            /// <summary>
            /// Absolute width from a tblW of type dxa, or 0 when the width is not given that way.
            /// </summary>
            public int WidthTwips;
            public double WidthFraction; // 0..1 of the text width
            public bool Borders;         // from w:tblBorders or the table style
        }

        private sealed class WordBlock
        {
            /// <summary>
            /// The reader sets exactly one of Paragraph, Table or PageBreak on each block.
            /// </summary>
            public WordParagraph Paragraph;
            public WordTable Table;
            public bool PageBreak;
        }

        private sealed class WordDocument
        {
            public int PageWidth = 12240, PageHeight = 15840;   // twips, portrait letter default
            public int MarginLeft = 1440, MarginRight = 1440, MarginTop = 1440, MarginBottom = 1440;
            /// <summary>
            /// Distance from the page top to the header in twips; 720 is half an inch.
            /// </summary>
            public int HeaderDistance = 720;
            /// <summary>
            /// Default tab interval in twips; settings defaultTabStop replaces it when positive.
            /// </summary>
            public int DefaultTab = 720;
            /// <summary>
            /// Set by CountText for non-whitespace text and by ReadDrawing for resolved pictures.
            /// </summary>
            public bool HasVisibleContent;
            public readonly List<WordBlock> Body = new List<WordBlock>();
            public readonly List<WordBlock> Header = new List<WordBlock>();

            // Plain text for search indexing: paragraphs separated by \n, cells by \t, rows by \n,
            // list labels as rendered followed by a tab.
            public string ToPlainText()
            {
                var vBuilder = new StringBuilder();
                AppendBlocksText(vBuilder, Body, 0);
                // Trailing newlines are trimmed so the last paragraph or row leaves no empty line.
                return vBuilder.ToString().TrimEnd('\n');
            }

            private static void AppendBlocksText(StringBuilder sb, List<WordBlock> Blocks, int nDepth)
            {
                // Blocks nested deeper than MAX_NESTING contribute no text.
                if (nDepth > MAX_NESTING) return;
                foreach (var vBlock in Blocks)
                {
                    if (vBlock.Paragraph != null)
                    {
                        if (!string.IsNullOrEmpty(vBlock.Paragraph.ListLabel)) sb.Append(vBlock.Paragraph.ListLabel).Append('\t');
                        foreach (var vInline in vBlock.Paragraph.Content)
                        {
                            // Pictures contribute no text, only their paragraph's newline.
                            if (vInline.ImagePartPath == null) sb.Append(vInline.Text);
                        }
                        sb.Append('\n');
                    }
                    else if (vBlock.Table != null)
                    {
                        foreach (var vRow in vBlock.Table.Rows)
                        {
                            bool bFirst = true;
                            foreach (var vCell in vRow.Cells)
                            {
                                // gridBefore placeholder cells contribute neither text nor a
                                // separating tab.
                                if (vCell.Invisible) continue;
                                if (!bFirst) sb.Append('\t');
                                bFirst = false;
                                var sCell = new StringBuilder();
                                AppendBlocksText(sCell, vCell.Blocks, nDepth + 1);
                                // Each cell is flattened to one field: its own newlines and tabs
                                // become spaces, so the row and cell separators stay unambiguous.
                                // Example: a cell with paragraphs "a" and "b" becomes "a b".
                                sb.Append(sCell.ToString().TrimEnd('\n').Replace('\n', ' ').Replace('\t', ' '));
                            }
                            sb.Append('\n');
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // XML to document model. Section properties give page size and margins (they can sit in
        // any paragraph's pPr as well as at the end of the body). Header parts hang off the
        // relationship from the section - titlePg selects the "first" header, otherwise "default".
        // ------------------------------------------------------------------
        private sealed class WordDocumentReader
        {
            private readonly DocxPackage _package;
            private readonly WordDocument _document = new WordDocument();
            /// <summary>
            /// Character budget for this read; int.MaxValue for plain text, MAX_PREVIEW_CHARS for
            /// previews.
            /// </summary>
            private readonly int _nMaxChars;
            /// <summary>
            /// Characters collected so far in the current part; CountText sets _bStop once this
            /// reaches the budget, and every walk loop then returns early.
            /// </summary>
            private int _nChars;
            private bool _bStop;
            private string _sCurrentPart;   // part being walked; relationship ids are per-part (word/media/x.png in a header)
            private StyleSheet _styles = new StyleSheet();
            private Numbering _numbering = new Numbering();
            /// <summary>
            /// Maps each sectPr to the w:type of the sectPr after it, that is, to how the next
            /// section starts; Read fills it before the body walk.
            /// </summary>
            private readonly Dictionary<XElement, string> _nextSectionType = new Dictionary<XElement, string>();
            private string _sTableStyle;  // enclosing w:tbl's style, so paragraphs inherit from it

            private WordDocumentReader(DocxPackage Package, int nMaxChars)
            {
                _package = Package;
                _nMaxChars = nMaxChars;
            }

            /// <summary>
            /// Builds the model in a fixed order: main part, styles, numbering, settings, section
            /// set-up, body walk, then header. Styles and numbering must be loaded before the walk
            /// because paragraphs resolve them on the fly. An absent related part reads as null and
            /// gives an empty sheet or numbering.
            /// </summary>
            public static WordDocument Read(DocxPackage Package, int nMaxChars, bool bIncludeHeader, out string sError)
            {
                sError = "";
                var vReader = new WordDocumentReader(Package, nMaxChars);
                var vDocument = Package.ReadXmlPart(Package.MainPartPath);
                // A main part that cannot be parsed, or has no w:body, is reported as unreadable.
                var vBody = vDocument == null || vDocument.Root == null ? null : Kid(vDocument.Root, "body");
                if (vBody == null)
                {
                    sError = "The Word document's main part could not be read.";
                    return null;
                }
                vReader._styles = StyleSheet.Load(Package.ReadXmlPart(Package.FindRelatedPart(Package.MainPartPath, "/styles")));
                vReader._numbering = Numbering.Load(Package.ReadXmlPart(Package.FindRelatedPart(Package.MainPartPath, "/numbering")));

                var vSettings = Package.ReadXmlPart(Package.FindRelatedPart(Package.MainPartPath, "/settings"));
                // defaultTabStop may carry a unit suffix like any other twips value; zero or
                // negative values keep 720.
                var nDefaultTab = vSettings != null && vSettings.Root != null ? AttrTwips(Kid(vSettings.Root, "defaultTabStop"), "val") : null;
                if (nDefaultTab != null && nDefaultTab.Value > 0) vReader._document.DefaultTab = nDefaultTab.Value;

                // Every w:sectPr closes a section; the first one gives the first page's set-up.
                var vSections = vBody.Descendants().Where(e => e.Name.LocalName == "sectPr"
                    && (e.Parent == null || e.Parent.Name.LocalName != "sectPrChange")).ToList();
                // Only the first sectPr in document order sets the page; if there is none, the
                // letter defaults stay. A sectPr inside sectPrChange holds a tracked earlier
                // version and is left out of the list.
                var vFinalSection = vSections.FirstOrDefault();
                vReader.ApplySectionProperties(vFinalSection);

                // Example: with sections A, B and C, A maps to B's type and B maps to C's; the
                // last sectPr maps to nothing.
                for (int i = 0; i + 1 < vSections.Count; i++)
                    vReader._nextSectionType[vSections[i]] = Attr(Kid(vSections[i + 1], "type"), "val");

                // Relationship ids in the body resolve against the main part's .rels.
                vReader._sCurrentPart = Package.MainPartPath;
                vReader.ReadBlocks(vBody, 0, vReader._document.Body);
                // The header belongs to that same first section and is read only after the whole
                // body.
                if (bIncludeHeader && vFinalSection != null) vReader.ReadHeader(vFinalSection);

                return vReader._document;
            }

            private void ApplySectionProperties(XElement Section)
            {
                // Each value keeps its current value when absent or unparseable. Top and bottom
                // margins are made non-negative with Math.Abs; left and right margins are clamped
                // later, in RenderPreview.
                if (Section == null) return;
                var vPageSize = Kid(Section, "pgSz");
                var vMargin = Kid(Section, "pgMar");
                _document.PageWidth = AttrTwips(vPageSize, "w") ?? _document.PageWidth;
                _document.PageHeight = AttrTwips(vPageSize, "h") ?? _document.PageHeight;
                _document.MarginTop = Math.Abs(AttrTwips(vMargin, "top") ?? _document.MarginTop);
                _document.MarginBottom = Math.Abs(AttrTwips(vMargin, "bottom") ?? _document.MarginBottom);
                _document.MarginLeft = AttrTwips(vMargin, "left") ?? AttrTwips(vMargin, "start") ?? _document.MarginLeft;
                _document.MarginRight = AttrTwips(vMargin, "right") ?? AttrTwips(vMargin, "end") ?? _document.MarginRight;
                _document.HeaderDistance = AttrTwips(vMargin, "header") ?? _document.HeaderDistance;
            }

            private void ReadHeader(XElement Section)
            {
                // With titlePg on, the first-page header is wanted, otherwise the default one; a
                // headerReference without a type counts as default.
                var bTitlePage = OnOff(Kid(Section, "titlePg")) == true;
                var sWantedType = bTitlePage ? "first" : "default";
                var vReference = Kids(Section, "headerReference")
                                    .FirstOrDefault(r => (Attr(r, "type") ?? "default") == sWantedType);
                var sRelationshipId = Attr(vReference, "id");
                Relationship vRelationship;
                // Header relationship ids belong to the main part's .rels. An unknown id, an
                // external target or an unreadable header part leaves the header empty.
                if (sRelationshipId == null
                    || !_package.GetRelationships(_package.MainPartPath).TryGetValue(sRelationshipId, out vRelationship)
                    || vRelationship.TargetPath == null) return;
                var vHeaderDocument = _package.ReadXmlPart(vRelationship.TargetPath);
                if (vHeaderDocument == null || vHeaderDocument.Root == null) return;
                // Switching the current part makes pictures in the header resolve against the
                // header's own .rels.
                _sCurrentPart = vRelationship.TargetPath;
                // The header gets a fresh character budget; the body has already been read, so
                // resetting the counters cannot affect it.
                _nChars = 0;
                _bStop = false;
                ReadBlocks(vHeaderDocument.Root, 0, _document.Header);
            }

            // Block walk in document order - paragraphs and tables, descending into structured
            // document tags and revisions so their content is not lost.
            private void ReadBlocks(XElement Container, int nDepth, List<WordBlock> Output)
            {
                // Containers nested deeper than MAX_NESTING are skipped.
                if (nDepth > MAX_NESTING) return;
                foreach (var vChild in Container.Elements())
                {
                    if (_bStop) return;
                    // Only the listed elements are walked. Anything else, such as sectPr,
                    // bookmarks, or deleted and moved-from content (del, moveFrom), is skipped
                    // with its content.
                    switch (vChild.Name.LocalName)
                    {
                        case "p":
                            ReadParagraph(vChild, Output);
                            break;
                        case "tbl":
                            ReadTable(vChild, nDepth + 1, Output);
                            break;
                        case "sdt":
                            // An sdt without sdtContent walks a new empty element and so adds
                            // nothing.
                            ReadBlocks(Kid(vChild, "sdtContent") ?? new XElement("empty"), nDepth + 1, Output);
                            break;
                        case "ins": case "customXml": case "smartTag": case "moveTo":
                            ReadBlocks(vChild, nDepth + 1, Output);
                            break;
                    }
                }
            }

            private void ReadParagraph(XElement Paragraph, List<WordBlock> Output)
            {
                var vParagraphProperties = Kid(Paragraph, "pPr");
                // Without a pStyle the default paragraph style is used; if there is none, sStyleId
                // is null and the style layers resolve to nothing.
                var sStyleId = Attr(Kid(vParagraphProperties, "pStyle"), "val") ?? _styles.DefaultParagraphStyle;
                var vStyleFormat = _styles.ResolvePara(sStyleId);
                var vDirect = ParaProps.Parse(vParagraphProperties);
                // Inside a table, the table style's paragraph and run properties join the cascade
                // too; outside one, both are null and MergeFrom ignores them.
                var vTableFormat = _sTableStyle != null ? _styles.ResolvePara(_sTableStyle) : null;
                var vTableRun = _sTableStyle != null ? _styles.ResolveRun(_sTableStyle) : null;
                // A paragraph counts as styled only when it names a style other than the default
                // one.
                bool bParagraphStyled = sStyleId != null && sStyleId != _styles.DefaultParagraphStyle;
                // Effective paragraph properties: document defaults, then the enclosing table style
                // and the paragraph's style - a paragraph with its own style lets that style win,
                // otherwise the table style wins over the default paragraph style - then the
                // numbering level, then the paragraph's own properties.
                var vEffective = new ParaProps();
                vEffective.MergeFrom(_styles.DefaultPara);
                if (bParagraphStyled) vEffective.MergeFrom(vTableFormat);
                vEffective.MergeFrom(vStyleFormat);
                if (!bParagraphStyled) vEffective.MergeFrom(vTableFormat);

                // Direct numPr wins over the style chain for both numId and level. A numId of 0 or
                // less means no list. The level's indents are merged before the direct properties,
                // so direct indents still win over them.
                int nNumId = vDirect != null && vDirect.NumId != null ? vDirect.NumId.Value : (vStyleFormat.NumId ?? 0);
                int nLevel = vDirect != null && vDirect.NumLevel != null ? vDirect.NumLevel.Value : (vStyleFormat.NumLevel ?? 0);
                var vLevel = nNumId > 0 ? _numbering.GetLevel(nNumId, nLevel) : null;
                if (vLevel != null) vEffective.MergeFrom(vLevel.Para);

                vEffective.MergeFrom(vDirect);

                // Run defaults use the same layering as the paragraph properties. Document
                // defaults come first, then the table style and the paragraph style in the order
                // bParagraphStyled chooses. Each run later adds its character style and direct
                // formatting on top.
                var vRunDefaults = _styles.DefaultRun.Clone();
                if (bParagraphStyled) vRunDefaults.MergeFrom(vTableRun);
                vRunDefaults.MergeFrom(_styles.ResolveRun(sStyleId));
                if (!bParagraphStyled) vRunDefaults.MergeFrom(vTableRun);
                // pageBreakBefore inserts a break only when something precedes the paragraph in
                // this container, so a document that opens with such a paragraph does not start
                // with a blank page.
                if (vEffective.PageBreakBefore == true && Output.Count > 0)
                    Output.Add(new WordBlock { PageBreak = true });

                var vWordParagraph = NewParagraph(vEffective, vRunDefaults, vParagraphProperties);
                vWordParagraph.StyleId = sStyleId;
                vWordParagraph.ContextualSpacing = vEffective.ContextualSpacing == true;
                // Word collapses the gap between two paragraphs of the same style when either has
                // contextualSpacing on - a cascading property (direct formatting beats the style),
                // so the merged flag is used rather than the paragraph's own pPr alone.
                var vPreviousBlock = Output.Count > 0 ? Output[Output.Count - 1].Paragraph : null;
                if (vPreviousBlock != null && vPreviousBlock.StyleId == sStyleId)
                {
                    // Example: two consecutive paragraphs of the same style, with after=200 and
                    // before=100 and contextualSpacing on both, end up with no gap between them.
                    if (vPreviousBlock.ContextualSpacing) vPreviousBlock.Format.SpaceAfter = 0;
                    if (vWordParagraph.ContextualSpacing) vWordParagraph.Format.SpaceBefore = 0;
                }

                if (vLevel != null)
                {
                    // The label is taken before the runs are read, so counters advance in document
                    // order; it counts toward the character budget like any text.
                    var sLabel = _numbering.NextLabel(nNumId, nLevel);
                    if (sLabel.Length > 0)
                    {
                        vWordParagraph.ListLabel = sLabel;
                        // The label uses the paragraph's run defaults, not the formatting of the
                        // first run.
                        vWordParagraph.LabelFormat = ToCharFormat(vRunDefaults);
                        CountText(sLabel);
                    }
                }

                // ReadInlines may replace vWordParagraph through ref when a run holds a page
                // break; the paragraph added here is the last piece of the split.
                ReadInlines(Paragraph, vRunDefaults, vEffective, vParagraphProperties, ref vWordParagraph, Output, 0);
                Output.Add(new WordBlock { Paragraph = vWordParagraph });

                // The section properties of a paragraph close that section; a new section whose
                // type is continuous or nextColumn keeps flowing on the same page.
                var vSectionProperties = Kid(vParagraphProperties, "sectPr");
                if (vSectionProperties != null)
                {
                    string sType;
                    _nextSectionType.TryGetValue(vSectionProperties, out sType);
                    // A sectPr with no entry (no following sectPr) leaves sType null, which also
                    // ends the page.
                    if (sType != "continuous" && sType != "nextColumn")
                        Output.Add(new WordBlock { PageBreak = true });
                }
            }

            /// <summary>
            /// Turns merged properties into a concrete ParagraphFormat. Unstated values become 0,
            /// left alignment or no line rule, and negative space before or after is raised to 0.
            /// It also starts the continuation paragraph after a page break inside a run, which
            /// gets the same format but no list label.
            /// </summary>
            private WordParagraph NewParagraph(ParaProps Effective, RunProps ParagraphRun, XElement ParagraphProperties)
            {
                var vWordParagraph = new WordParagraph();
                var vFormat = vWordParagraph.Format;
                vFormat.Alignment = Effective.Alignment ?? 'l';
                vFormat.LeftIndent = Effective.LeftIndent ?? 0;
                vFormat.RightIndent = Effective.RightIndent ?? 0;
                vFormat.FirstLineIndent = Effective.FirstLineIndent ?? 0;
                vFormat.SpaceBefore = Math.Max(0, Effective.SpaceBefore ?? 0);
                vFormat.SpaceAfter = Math.Max(0, Effective.SpaceAfter ?? 0);
                vFormat.Line = Effective.Line ?? 0;
                vFormat.LineRule = Effective.LineRule;
                // The paragraph mark's own rPr only sizes empty lines; the runs do not see it.
                var vMarkerRun = ParagraphRun.Clone();
                vMarkerRun.MergeFrom(RunProps.Parse(Kid(ParagraphProperties, "rPr")));
                vWordParagraph.EmptyLineHalfPoints = ToCharFormat(vMarkerRun).HalfPoints;
                return vWordParagraph;
            }

            // Run content walk: runs, descending into hyperlinks, simple fields, revisions and
            // content controls. A page break inside a run ends the current paragraph and starts a
            // new one with the same formatting.
            private void ReadInlines(XElement Container, RunProps ParagraphRun, ParaProps Effective,
                XElement ParagraphProperties, ref WordParagraph Current, List<WordBlock> Output, int nDepth)
            {
                // Nesting deeper than MAX_NESTING is skipped. Unlisted containers, including
                // deletions (del, moveFrom), are skipped with their content.
                if (nDepth > MAX_NESTING) return;
                foreach (var vChild in Container.Elements())
                {
                    if (_bStop) return;
                    switch (vChild.Name.LocalName)
                    {
                        case "r":
                            ReadRun(vChild, ParagraphRun, Effective, ParagraphProperties, ref Current, Output);
                            break;
                        case "hyperlink": case "fldSimple": case "customXml": case "ins":
                        case "bdo": case "dir": case "moveTo": case "smartTag":
                            ReadInlines(vChild, ParagraphRun, Effective, ParagraphProperties, ref Current, Output, nDepth + 1);
                            break;
                        case "sdt":
                        {
                            var vContent = Kid(vChild, "sdtContent");
                            if (vContent != null)
                                ReadInlines(vContent, ParagraphRun, Effective, ParagraphProperties, ref Current, Output, nDepth + 1);
                            break;
                        }
                    }
                }
            }

            private void ReadRun(XElement Run, RunProps ParagraphRun, ParaProps Effective,
                XElement ParagraphProperties, ref WordParagraph Current, List<WordBlock> Output)
            {
                var vRunProperties = Kid(Run, "rPr");
                var vProps = ParagraphRun.Clone();
                // Character-style properties go over the paragraph's run defaults, and direct rPr
                // goes over both.
                vProps.MergeFrom(_styles.ResolveRun(Attr(Kid(vRunProperties, "rStyle"), "val")));
                vProps.MergeFrom(RunProps.Parse(vRunProperties));
                // Hidden runs are dropped whole, pictures included.
                if (vProps.Hidden == true) return;
                var vFormat = ToCharFormat(vProps);
                var bCaps = vProps.Caps == true;

                foreach (XElement vChild in Run.Elements())
                {
                    if (_bStop) return;
                    switch (vChild.Name.LocalName)
                    {
                        case "t":
                            // caps uppercases the stored text itself, so it also appears
                            // uppercased in the plain text.
                            AppendText(Current, bCaps ? vChild.Value.ToUpperInvariant() : vChild.Value, vFormat);
                            break;
                        case "tab":
                        case "ptab":
                            // An absolute-position tab (ptab) is treated like an ordinary tab.
                            AppendText(Current, "\t", vFormat);
                            break;
                        case "cr":
                            AppendText(Current, "\n", vFormat);
                            break;
                        case "br":
                            // Only type="page" splits the paragraph. A break with no type, or with
                            // any other type, becomes a line break.
                            if (Attr(vChild, "type") == "page")
                            {
                                Output.Add(new WordBlock { Paragraph = Current });
                                Output.Add(new WordBlock { PageBreak = true });
                                // The new paragraph is not added yet; later runs fill it, and
                                // ReadParagraph adds it at the end.
                                Current = NewParagraph(Effective, ParagraphRun, ParagraphProperties);
                            }
                            else AppendText(Current, "\n", vFormat);
                            break;
                        case "noBreakHyphen":
                            AppendText(Current, "-", vFormat);
                            break;
                        case "sym":
                            // Every sym element is shown as a bullet, whatever character it names.
                            AppendText(Current, "•", vFormat);
                            break;
                        case "drawing":
                            ReadDrawing(vChild, Current);
                            break;
                    }
                }
            }

            private void ReadDrawing(XElement Drawing, WordParagraph Current)
            {
                var vInline = Kid(Drawing, "inline");
                if (vInline == null) return;  // floating picture: no anchor mechanism in this layout model
                var vExtent = Kid(vInline, "extent");
                long cx, cy;
                // The extent is in EMUs; a missing, unparseable or non-positive size drops the
                // picture.
                if (!long.TryParse(Attr(vExtent, "cx"), NumberStyles.Integer, CultureInfo.InvariantCulture, out cx)
                    || !long.TryParse(Attr(vExtent, "cy"), NumberStyles.Integer, CultureInfo.InvariantCulture, out cy)
                    || cx <= 0 || cy <= 0) return;
                // The first blip anywhere under the inline supplies the image relationship id,
                // which is resolved against the part currently being read.
                var sEmbedId = Attr(vInline.Descendants().FirstOrDefault(e => e.Name.LocalName == "blip"), "embed");
                Relationship vRelationship;
                if (sEmbedId == null || !_package.GetRelationships(_sCurrentPart).TryGetValue(sEmbedId, out vRelationship)
                    || vRelationship.TargetPath == null) return;
                Current.Content.Add(new Inline
                {
                    ImagePartPath = vRelationship.TargetPath,
                    ImageWidth = Math.Min(cx / EMUS_PER_TWIP, 31680), // EMU -> twip; stay on the page
                    ImageHeight = Math.Min(cy / EMUS_PER_TWIP, 31680)
                });
                _document.HasVisibleContent = true;
            }

            private void ReadTable(XElement TableElement, int nDepth, List<WordBlock> Output)
            {
                if (nDepth > MAX_NESTING) return;
                var vTable = new WordTable();
                var vTableProperties = Kid(TableElement, "tblPr");
                // Borders come from the table's own tblBorders when present, otherwise from the
                // chain of its style or of the default table style.
                var sStyleId = Attr(Kid(vTableProperties, "tblStyle"), "val") ?? _styles.DefaultTableStyle;
                var bTableBorders = TableBordersDrawLines(Kid(vTableProperties, "tblBorders"));
                vTable.Borders = bTableBorders ?? _styles.ResolveTableBorders(sStyleId);

                var vIndent = Kid(vTableProperties, "tblInd");
                var sIndentType = Attr(vIndent, "type");
                // Only twip (dxa) or untyped indents are used; any other type leaves the indent at
                // 0.
                if (sIndentType == null || sIndentType == "dxa") vTable.Indent = AttrTwips(vIndent, "w") ?? 0;

                var vWidth = Kid(vTableProperties, "tblW");
                var sWidthType = Attr(vWidth, "type");
                var sWidth = Attr(vWidth, "w") ?? "";
                // A dxa width is absolute twips; negative values become 0, which means no absolute
                // width.
                if (sWidthType == "dxa") vTable.WidthTwips = Math.Max(0, AttrTwips(vWidth, "w") ?? 0);
                else if (sWidthType == "pct")
                {
                    double dParsed;
                    // OOXML fiftieths of a percent, or a literal percentage string in newer writers.
                    if (sWidth.EndsWith("%", StringComparison.Ordinal) && double.TryParse(sWidth.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out dParsed))
                        vTable.WidthFraction = dParsed / 100;
                    else if (double.TryParse(sWidth, NumberStyles.Float, CultureInfo.InvariantCulture, out dParsed))
                        vTable.WidthFraction = dParsed / 5000;
                    // Example: 5000 fiftieths are 100%, so "2500" gives 0.5, and so does "50%".
                    // The result is then clamped to 0..1.
                    vTable.WidthFraction = Math.Max(0, Math.Min(vTable.WidthFraction, 1));
                }

                var vCellMargin = Kid(vTableProperties, "tblCellMar");
                // Cell margins accept left/right or start/end and otherwise keep the 108-twip
                // defaults.
                vTable.CellMarginLeft = AttrTwips(Kid(vCellMargin, "left") ?? Kid(vCellMargin, "start"), "w") ?? vTable.CellMarginLeft;
                vTable.CellMarginRight = AttrTwips(Kid(vCellMargin, "right") ?? Kid(vCellMargin, "end"), "w") ?? vTable.CellMarginRight;

                var vGrid = Kid(TableElement, "tblGrid");
                // Grid columns with negative or unparseable widths become 0 and are sized later by
                // ComputeColumns.
                foreach (var vColumn in Kids(vGrid, "gridCol")) vTable.GridColumns.Add(Math.Max(0, AttrTwips(vColumn, "w") ?? 0));

                // The table style is swapped for the duration of the rows and then restored, so a
                // nested table's style applies only inside it and the outer style returns for the
                // following cells.
                var sSavedTableStyle = _sTableStyle;
                _sTableStyle = sStyleId;

                foreach (var vRow in Kids(TableElement, "tr"))
                {
                    if (_bStop) break;
                    var vWordRow = new WordRow();
                    var vRowProperties = Kid(vRow, "trPr");
                    // gridBefore columns exist in the geometry but carry no cells, so a hidden-cell
                    // placeholder keeps the columns of the following cells in place.
                    int nGridBefore = AttrInt(Kid(vRowProperties, "gridBefore"), "val") ?? 0;
                    if (nGridBefore > 0) vWordRow.Cells.Add(new WordCell { GridSpan = Math.Min(nGridBefore, 64), Invisible = true });
                    foreach (var vCell in Kids(vRow, "tc"))
                    {
                        var vCellProperties = Kid(vCell, "tcPr");
                        // gridSpan is clamped to 1..64; an absent or unparseable value means one
                        // column.
                        var vWordCell = new WordCell { GridSpan = Math.Max(1, Math.Min(AttrInt(Kid(vCellProperties, "gridSpan"), "val") ?? 1, 64)) };
                        vWordCell.Shading = ParseFill(Attr(Kid(vCellProperties, "shd"), "fill"));
                        // Cell content is read through ReadBlocks at one level deeper, so nested
                        // tables count toward MAX_NESTING.
                        ReadBlocks(vCell, nDepth + 1, vWordCell.Blocks);
                        vWordRow.Cells.Add(vWordCell);
                    }
                    vTable.Rows.Add(vWordRow);
                }
                _sTableStyle = sSavedTableStyle;
                Output.Add(new WordBlock { Table = vTable });
            }

            private static Color? ParseFill(string sFill)
            {
                int nRgb;
                // Only six-digit hex values parse, so "auto" and other forms give no shading.
                // White is dropped because the page is already white. Example: "D9E2F3" gives
                // RGB(217, 226, 243).
                if (sFill == null || sFill.Length != 6 || !int.TryParse(sFill, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nRgb)) return null;
                return nRgb == 0xFFFFFF ? (Color?)null : Color.FromArgb((nRgb >> 16) & 0xff, (nRgb >> 8) & 0xff, nRgb & 0xff);
            }

            // The preview only distinguishes serif from sans-serif faces, classified by the
            // declared font name, plus size, bold and italic.
            private CharFormat ToCharFormat(RunProps Props)
            {
                // Size defaults to 20 half-points (10 pt) and is clamped to 2..3276. A name
                // containing "Sans" is sans-serif even if it also contains "Serif"; otherwise the
                // listed words mark serif faces, and every other name, or none, is drawn
                // sans-serif.
                var sFamily = Props.FontName ?? "";
                bool bSansSerif = sFamily.IndexOf("Sans", StringComparison.OrdinalIgnoreCase) >= 0;
                return new CharFormat
                {
                    HalfPoints = Math.Max(2, Math.Min(Props.HalfPoints ?? 20, 3276)),
                    Bold = Props.Bold == true,
                    Italic = Props.Italic == true,
                    Serif = !bSansSerif && (sFamily.IndexOf("Times", StringComparison.OrdinalIgnoreCase) >= 0
                        || sFamily.IndexOf("Cambria", StringComparison.OrdinalIgnoreCase) >= 0
                        || sFamily.IndexOf("Georgia", StringComparison.OrdinalIgnoreCase) >= 0
                        || sFamily.IndexOf("Garamond", StringComparison.OrdinalIgnoreCase) >= 0
                        || sFamily.IndexOf("Book", StringComparison.OrdinalIgnoreCase) >= 0
                        || sFamily.IndexOf("Serif", StringComparison.OrdinalIgnoreCase) >= 0)
                };
            }

            private void AppendText(WordParagraph Paragraph, string sText, CharFormat Format)
            {
                // Null or empty text adds nothing, so there are no empty inlines and the budget is
                // not touched.
                if (string.IsNullOrEmpty(sText)) return;
                Paragraph.Content.Add(new Inline { Text = sText, Format = Format });
                CountText(sText);
            }

            private void CountText(string sText)
            {
                // Only non-whitespace text makes the document count as having visible content.
                for (int i = 0; i < sText.Length; i++)
                {
                    if (!char.IsWhiteSpace(sText[i])) { _document.HasVisibleContent = true; break; }
                }
                // Every character counts toward the budget, whitespace included; reaching it stops
                // all walks after the current element.
                _nChars += sText.Length;
                if (_nChars >= _nMaxChars) _bStop = true;
            }
        }

        // ------------------------------------------------------------------
        // The renderer. Positions are in twips and converted through the scale factor. Word
        // widths are measured once per style with a large reference font and scaled to the
        // text size; text is drawn with cached fonts whose size is rounded to half pixels.
        // ------------------------------------------------------------------
        private sealed class PreviewPainter : IDisposable
        {
            // Size of the reference fonts that words are measured with, in pixels.
            private const float REFERENCE_PIXELS = 100f;

            private sealed class ReferenceFont
            {
                public Font Font;
                public double PaddingEm;          // GDI+ padding added to every measured string, in ems
                /// <summary>
                /// The family's cell ascent as a fraction of its em height, used to place glyphs on
                /// the baseline.
                /// </summary>
                public double AscentEm;
            }

            private readonly Graphics _g;
            private readonly DocxPackage _package;
            private readonly double _dScale;
            private readonly int _nDefaultTab;
            /// <summary>
            /// Page bottom in twips (page height minus bottom margin). A line that would cross it
            /// ends drawing.
            /// </summary>
            private readonly int _nPageBottom;
            /// <summary>
            /// Shared by nested PaintBlocks, PaintParagraph and PaintTable calls; once it is set in
            /// draw mode, each of their loops stops.
            /// </summary>
            private bool _bPageFull;

            private readonly FontFamily _sansFamily = new FontFamily(GenericFontFamilies.SansSerif);
            private readonly FontFamily _serifFamily = new FontFamily(GenericFontFamilies.Serif);
            /// <summary>
            /// NoWrap and NoClip make each word measure and draw as one unclipped line.
            /// </summary>
            private readonly StringFormat _format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            private readonly SolidBrush _textBrush = new SolidBrush(Color.FromArgb(40, 40, 40));
            private readonly Pen _cellBorderPen = new Pen(Color.FromArgb(190, 190, 190));
            private readonly Pen _placeholderPen = new Pen(Color.FromArgb(200, 200, 200));
            private readonly Color _greekColor = Color.FromArgb(165, 165, 165);

            private readonly Dictionary<string, ReferenceFont> _referenceFonts = new Dictionary<string, ReferenceFont>(StringComparer.Ordinal);
            /// <summary>
            /// Word widths in ems, keyed by style flags, serif marker and the word, so a word is
            /// measured once per style per render.
            /// </summary>
            private readonly Dictionary<string, double> _wordWidthsEm = new Dictionary<string, double>(StringComparer.Ordinal);
            /// <summary>
            /// Draw fonts keyed by style, serif marker and size rounded to half a pixel.
            /// </summary>
            private readonly Dictionary<string, Font> _drawFonts = new Dictionary<string, Font>(StringComparer.Ordinal);

            public PreviewPainter(Graphics g, DocxPackage Package, double dScale, int nDefaultTab, int nPageBottom)
            {
                _g = g;
                _package = Package;
                _dScale = dScale;
                // The tab interval is kept at least 72 twips (0.05 inch).
                _nDefaultTab = Math.Max(72, nDefaultTab);
                _nPageBottom = nPageBottom;
            }

            public void Dispose()
            {
                foreach (var vReference in _referenceFonts.Values) vReference.Font.Dispose();
                foreach (var vFont in _drawFonts.Values) vFont.Dispose();
                _sansFamily.Dispose();
                _serifFamily.Dispose();
                _format.Dispose();
                _textBrush.Dispose();
                _cellBorderPen.Dispose();
                _placeholderPen.Dispose();
            }

            public void ResetPageFull() { _bPageFull = false; }

            // Lays blocks out top-down and returns the y below them. In draw mode painting stops
            // once the page is full or at a page break; in measuring mode a page break ends the
            // measured content.
            public double PaintBlocks(List<WordBlock> Blocks, double dLeft, double dRight, double yTop, int nDepth, bool bDraw)
            {
                double y = yTop;
                // Deeper nesting paints nothing and leaves y unchanged.
                if (nDepth > MAX_NESTING) return y;
                foreach (var vBlock in Blocks)
                {
                    // Measuring mode ignores the page-full flag, so PaintTable can size a row even
                    // after the page has filled.
                    if (bDraw && _bPageFull) break;
                    // A page break always ends this block list; in draw mode it also marks the
                    // page full, so enclosing lists stop too.
                    if (vBlock.PageBreak) { if (bDraw) _bPageFull = true; break; }
                    else if (vBlock.Paragraph != null) y = PaintParagraph(vBlock.Paragraph, dLeft, dRight, y, bDraw);
                    else if (vBlock.Table != null) y = PaintTable(vBlock.Table, dLeft, dRight, y, nDepth, bDraw);
                }
                return y;
            }

            private double PaintTable(WordTable Table, double dLeft, double dRight, double yTop, int nDepth, bool bDraw)
            {
                double[] vColumns = ComputeColumns(Table, dRight - dLeft);
                // The table indent shifts every cell from the content box's left edge.
                double dLeftEdge = dLeft + Table.Indent;
                double y = yTop;

                foreach (var vRow in Table.Rows)
                {
                    if (bDraw && _bPageFull) break;
                    int nCells = vRow.Cells.Count;
                    var vCellLeft = new double[nCells];
                    var vCellRight = new double[nCells];
                    int nColumn = 0;
                    // Cell edges come from cumulative grid columns, each cell starting after the
                    // spans of the cells before it. Example: with columns 2000, 3000 and 4000, a
                    // first cell spanning two puts the second cell at 5000..9000 from the table's
                    // left edge.
                    for (int k = 0; k < nCells; k++)
                    {
                        int nSpan = vRow.Cells[k].GridSpan;
                        vCellLeft[k] = dLeftEdge + SumColumns(vColumns, 0, nColumn);
                        vCellRight[k] = vCellLeft[k] + SumColumns(vColumns, nColumn, nSpan);
                        nColumn += nSpan;
                    }

                    // Measure every cell first, then paint fills, content and borders over the
                    // known row height.
                    double dHeight = y;
                    for (int k = 0; k < nCells; k++)
                    {
                        if (vRow.Cells[k].Invisible) continue;
                        // Each visible cell is laid out in measuring mode, and the row's bottom is
                        // the lowest result.
                        dHeight = Math.Max(dHeight, PaintBlocks(vRow.Cells[k].Blocks, CellTextLeft(Table, vCellLeft[k]), CellTextRight(Table, vCellLeft[k], vCellRight[k]), y, nDepth + 1, false));
                    }
                    // 240 twips is 12 pt.
                    if (dHeight <= y) dHeight = y + 240; // an all-empty row still occupies a single line
                    if (bDraw)
                    {
                        // Fills and borders stop at the page bottom, while y still advances by the
                        // row's full measured height.
                        double dRowBottom = Math.Min(dHeight, _nPageBottom);
                        for (int k = 0; k < nCells; k++)
                        {
                            var vShading = vRow.Cells[k].Shading;
                            if (vShading == null || vRow.Cells[k].Invisible || dRowBottom <= y) continue;
                            // Fills are lightened halfway to white before being drawn under the
                            // content.
                            using (var vBrush = new SolidBrush(Lighten(vShading.Value)))
                                _g.FillRectangle(vBrush, (float)(vCellLeft[k] * _dScale), (float)(y * _dScale), (float)((vCellRight[k] - vCellLeft[k]) * _dScale), (float)((dRowBottom - y) * _dScale));
                        }
                        for (int k = 0; k < nCells; k++)
                        {
                            if (vRow.Cells[k].Invisible) continue;
                            // Each cell starts with a clear flag, so a cell that runs off the page
                            // does not stop its neighbours from painting their first lines.
                            _bPageFull = false;
                            PaintBlocks(vRow.Cells[k].Blocks, CellTextLeft(Table, vCellLeft[k]), CellTextRight(Table, vCellLeft[k], vCellRight[k]), y, nDepth + 1, true);
                        }
                        // After the row, the page counts as full only if the row's measured height
                        // passes the bottom, which ends the table and the enclosing blocks.
                        _bPageFull = dHeight > _nPageBottom;
                        if (Table.Borders && dRowBottom > y)
                        {
                            for (int k = 0; k < nCells; k++)
                            {
                                if (vRow.Cells[k].Invisible) continue;
                                // Cells narrower than one twip get no border.
                                if (vCellRight[k] - vCellLeft[k] < 1d) continue;
                                _g.DrawRectangle(_cellBorderPen, (float)(vCellLeft[k] * _dScale), (float)(y * _dScale), (float)((vCellRight[k] - vCellLeft[k]) * _dScale), (float)((dRowBottom - y) * _dScale));
                            }
                        }
                    }
                    y = dHeight;
                }
                return y;
            }

            // Cell content box: the table's left/right cell margins; the right edge stays at least
            // one twip past the left so measuring layouts always advance.
            private static double CellTextLeft(WordTable Table, double dCellLeft) { return dCellLeft + Table.CellMarginLeft; }
            private static double CellTextRight(WordTable Table, double dCellLeft, double dCellRight) { return Math.Max(dCellLeft + Table.CellMarginLeft + 1, dCellRight - Table.CellMarginRight); }

            private static double SumColumns(double[] Columns, int iFirst, int nCount)
            {
                double dSum = 0;
                // Columns past the end of the array reuse the last column's width, or 1440 twips
                // when there are none, so a row with more spans than columns still gets positions.
                for (int k = iFirst; k < iFirst + nCount; k++) dSum += k < Columns.Length ? Columns[k] : (Columns.Length > 0 ? Columns[Columns.Length - 1] : 1440);
                return dSum;
            }

            private static double[] ComputeColumns(WordTable Table, double dTextWidth)
            {
                // The column count is the larger of the widest row (its summed spans) and the grid
                // size; a table with neither gets no columns.
                int nColumns = 0;
                foreach (var vRow in Table.Rows)
                {
                    int nWidth = 0;
                    foreach (var vCell in vRow.Cells) nWidth += vCell.GridSpan;
                    nColumns = Math.Max(nColumns, nWidth);
                }
                nColumns = Math.Max(nColumns, Table.GridColumns.Count);
                if (nColumns == 0) return new double[0];

                // Room for the table is the text width minus the indent, and never less than 360
                // twips.
                double dMaxWidth = Math.Max(360, dTextWidth - Table.Indent);
                var vColumns = new double[nColumns];
                double dGridTotal = 0;
                // Grid columns without a positive width take the average of the positive ones, or
                // an even share of the room when none is positive.
                double dAverageWidth = Table.GridColumns.Where(w => w > 0).DefaultIfEmpty(0).Average();
                for (int i = 0; i < nColumns; i++)
                {
                    double dColumn = i < Table.GridColumns.Count ? Table.GridColumns[i] : 0;
                    if (dColumn <= 0) dColumn = dAverageWidth > 0 ? dAverageWidth : dMaxWidth / nColumns;
                    vColumns[i] = dColumn;
                    dGridTotal += dColumn;
                }
                // The table's width is tblW in twips if given, else a fraction of the text width,
                // else the grid total, and never more than the available room. Columns are then
                // scaled proportionally. Example: a grid of 2000 + 3000, tblW 10000 and 9360 twips
                // of room give a factor of 1.872, so 3744 and 5616.
                double dTable = dGridTotal;
                if (Table.WidthTwips > 0) dTable = Table.WidthTwips;
                else if (Table.WidthFraction > 0) dTable = dTextWidth * Table.WidthFraction;
                dTable = Math.Min(dTable, dMaxWidth);
                // A difference of one twip or less is left unscaled.
                if (dGridTotal > 0 && Math.Abs(dGridTotal - dTable) > 1)
                {
                    double dScale = dTable / dGridTotal;
                    for (int i = 0; i < nColumns; i++) vColumns[i] *= dScale;
                }
                return vColumns;
            }

            /// <summary>
            /// Halfway to white: each channel becomes the average with 255, so (0, 0, 255) becomes
            /// (127, 127, 255).
            /// </summary>
            private static Color Lighten(Color Shade) { return Color.FromArgb((Shade.R + 255) / 2, (Shade.G + 255) / 2, (Shade.B + 255) / 2); }

            // ---- paragraphs ----
            //
            // Lines are built greedily: pieces accumulate until one would not fit, then the line is
            // drawn. A word that is too wide for the line is split character by character, so
            // long rules or unbreakable URLs never overflow.

            private double PaintParagraph(WordParagraph Paragraph, double dLeft, double dRight, double yTop, bool bDraw)
            {
                ParagraphFormat vFormat = Paragraph.Format;
                // Space before is added even at the top of a cell or a page; the return value
                // includes space after.
                double y = yTop + vFormat.SpaceBefore;
                var vPieces = SplitIntoPieces(Paragraph);
                if (vPieces.Count == 0)
                {
                    // Example: a 10 pt mark (20 half-points, 200 twips) with single spacing takes
                    // 240 twips.
                    double dEmpty = LineHeight(Paragraph.EmptyLineHalfPoints * 10.0, vFormat);
                    if (bDraw && y + dEmpty > _nPageBottom) _bPageFull = true;
                    return y + dEmpty + vFormat.SpaceAfter;
                }

                double dContentLeft = dLeft + vFormat.LeftIndent;
                int iIndex = 0;
                bool bFirstLine = true;

                while (iIndex < vPieces.Count && (!bDraw || !_bPageFull))
                {
                    double dLineLeft = dContentLeft + (bFirstLine ? vFormat.FirstLineIndent : 0);
                    double dLineRight = dRight - vFormat.RightIndent;
                    // When the indents leave less than 360 twips, the line falls back to the whole
                    // box so the text still has room.
                    if (dLineRight - dLineLeft < 360) { dLineLeft = dLeft; dLineRight = Math.Max(dLeft + 360, dRight); }
                    double dLineWidth = dLineRight - dLineLeft;

                    // Collect one line: consume pieces until the next word does not fit.
                    var vLine = new List<Piece>();
                    double dX = 0, dLastVisibleX = 0;
                    double dLineFontSize = 0, dLineImageHeight = 0;
                    while (iIndex < vPieces.Count)
                    {
                        Piece vPiece = vPieces[iIndex];
                        if (vPiece.Kind == PieceKind.LineBreak)
                        {
                            // An explicit break ends the line, and its size still counts toward
                            // the line height, so a line holding only a break keeps a height.
                            dLineFontSize = Math.Max(dLineFontSize, vPiece.Format.HalfPoints * 10.0);
                            iIndex++;
                            break;
                        }
                        // Spaces only move the pen on the first line or after something is already
                        // on the line, so leading spaces on wrapped lines are dropped. Trailing
                        // spaces widen dX but not dLastVisibleX, which alignment uses.
                        if (vPiece.Kind == PieceKind.Space) { if (vLine.Count > 0 || bFirstLine) dX += vPiece.Width; iIndex++; continue; }
                        if (vPiece.Kind == PieceKind.Tab)
                        {
                            // On a first line with a hanging indent, the tab after the label goes to
                            // the indent rather than to the next default tab stop.
                            double dAbsolute = dLineLeft + dX, dNext;
                            // Otherwise the tab goes to the next multiple of the tab interval from
                            // the box's left edge. Example: box left 1440, interval 720 and pen at
                            // 2000 give (floor(560 / 720) + 1) * 720 + 1440 = 2160.
                            if (bFirstLine && vFormat.FirstLineIndent < 0 && dAbsolute < dContentLeft - 1) dNext = dContentLeft;
                            else dNext = (Math.Floor((dAbsolute - dLeft) / _nDefaultTab) + 1) * _nDefaultTab + dLeft;
                            // A tab past the line end wraps if the line has content; on an empty
                            // line it is clamped to the line width instead.
                            if (dNext - dLineLeft > dLineWidth && vLine.Count > 0) break;
                            dX = Math.Min(dNext - dLineLeft, dLineWidth);
                            iIndex++;
                            continue;
                        }
                        // A piece that does not fit ends the line unless the line is empty, so
                        // each line takes at least one piece and layout always moves forward.
                        if (dX + vPiece.Width > dLineWidth && vLine.Count > 0) break;
                        Piece vTail;
                        // A too-wide word of two or more characters is split: the head that fits
                        // stays here and the tail becomes the next piece. A one-character word is
                        // placed even if it overflows.
                        if (vPiece.Kind == PieceKind.Word && dX + vPiece.Width > dLineWidth && vPiece.Text.Length > 1 && SplitWordToFit(ref vPiece, dLineWidth - dX, out vTail))
                        {
                            vPieces[iIndex] = vPiece;
                            vPieces.Insert(iIndex + 1, vTail);
                        }
                        vPiece.X = dX;
                        vLine.Add(vPiece);
                        dX += vPiece.Width;
                        dLastVisibleX = dX;
                        // Pictures set the line's picture height, and text sets its font size in
                        // twips.
                        if (vPiece.Kind == PieceKind.Image) dLineImageHeight = Math.Max(dLineImageHeight, vPiece.Height);
                        else dLineFontSize = Math.Max(dLineFontSize, vPiece.Format.HalfPoints * 10.0);
                        iIndex++;
                    }

                    // A line with only spaces or tabs takes its size from the paragraph mark.
                    if (dLineFontSize == 0 && dLineImageHeight == 0) dLineFontSize = Paragraph.EmptyLineHalfPoints * 10.0;
                    double dLineHeight = LineHeight(Math.Max(dLineFontSize, 1), vFormat);
                    // A line with a picture is at least the picture's height plus a quarter of the
                    // text size. Example: a 2880-twip picture beside 11 pt text gives 2880 + 55 =
                    // 2935 twips.
                    if (dLineImageHeight > 0) dLineHeight = Math.Max(dLineHeight, dLineImageHeight + dLineFontSize * 0.25);

                    // A line that would cross the page bottom is not drawn and marks the page
                    // full; in measuring mode every line counts.
                    if (bDraw && y + dLineHeight > _nPageBottom) { _bPageFull = true; break; }
                    if (bDraw)
                    {
                        double dOffset = 0;
                        if (vFormat.Alignment == 'c') dOffset = Math.Max(0, (dLineWidth - dLastVisibleX) / 2);
                        else if (vFormat.Alignment == 'r') dOffset = Math.Max(0, dLineWidth - dLastVisibleX);
                        // The baseline sits one font size, or one picture height if larger, below
                        // the line top; pictures are drawn standing on the baseline.
                        double dBaseline = y + Math.Max(dLineFontSize, dLineImageHeight);
                        foreach (Piece vPiece in vLine)
                        {
                            double dDrawX = dLineLeft + dOffset + vPiece.X;
                            if (vPiece.Kind == PieceKind.Image) DrawInlineImage(vPiece.ImagePartPath, dDrawX, dBaseline - vPiece.Height, vPiece.Width, vPiece.Height);
                            else DrawWord(vPiece, dDrawX, dBaseline);
                        }
                    }

                    y += dLineHeight;
                    bFirstLine = false;
                }

                return y + vFormat.SpaceAfter;
            }

            // Finds how much of a word fits in dWidth, leaving the longest fitting, nonempty prefix
            // in Word and the rest in a new piece for the next line.
            private bool SplitWordToFit(ref Piece Word, double dWidth, out Piece Tail)
            {
                Tail = new Piece();
                double dSize = Word.Format.HalfPoints * 10.0;
                // Binary search over prefix lengths 1..n-1 for the longest prefix whose width
                // fits. nFit starts at 1, so at least one character always stays in the head even
                // if it alone is too wide.
                int lo = 1, hi = Word.Text.Length - 1, nFit = 1;
                while (lo <= hi)
                {
                    int mid = (lo + hi) / 2;
                    if (MeasureWordEm(Word.Text.Substring(0, mid), Word.Format) * dSize <= dWidth) { nFit = mid; lo = mid + 1; }
                    else hi = mid - 1;
                }
                if (nFit >= Word.Text.Length) return false;
                string sHead = Word.Text.Substring(0, nFit), sTail = Word.Text.Substring(nFit);
                // The tail keeps the word's format and kind; both halves are re-measured so each
                // piece carries its own width.
                Tail = Word;
                Tail.Text = sTail;
                Tail.Width = MeasureWordEm(sTail, Word.Format) * dSize;
                Word.Text = sHead;
                Word.Width = MeasureWordEm(sHead, Word.Format) * dSize;
                return true;
            }

            // Single spacing is 1.2 times the font size; "exact" and "atLeast" use the given value
            // in twips, otherwise spacing.line is a multiple in 240ths of a line.
            private static double LineHeight(double dFontTwips, ParagraphFormat Format)
            {
                double dSingle = dFontTwips * 1.2;
                // A line value of 0 or less means single spacing, whatever the rule.
                if (Format.Line <= 0) return dSingle;
                if (Format.LineRule == "exact") return Format.Line;
                if (Format.LineRule == "atLeast") return Math.Max(dSingle, Format.Line);
                return dSingle * Format.Line / 240.0;
            }

            // ---- output in reading order ----
            private List<Piece> SplitIntoPieces(WordParagraph Paragraph)
            {
                var vPieces = new List<Piece>();
                // The label comes first, followed by a tab in the label's format, which the tab
                // rule in PaintParagraph moves to the hanging indent.
                if (!string.IsNullOrEmpty(Paragraph.ListLabel))
                {
                    AddTextPieces(vPieces, Paragraph.ListLabel, Paragraph.LabelFormat);
                    vPieces.Add(new Piece { Kind = PieceKind.Tab, Format = Paragraph.LabelFormat });
                }
                foreach (Inline vInline in Paragraph.Content)
                {
                    if (vInline.ImagePartPath != null)
                        vPieces.Add(new Piece { Kind = PieceKind.Image, ImagePartPath = vInline.ImagePartPath, Width = vInline.ImageWidth, Height = vInline.ImageHeight });
                    else AddTextPieces(vPieces, vInline.Text, vInline.Format);
                }
                return vPieces;
            }

            // Splits text into words, spaces (a quarter em wide), tabs and line breaks.
            private void AddTextPieces(List<Piece> Pieces, string sText, CharFormat Format)
            {
                // Font size in twips: one half-point is 10 twips. Example: 11 pt is 220 twips, so
                // each space is 55 twips and a word is its em width times 220.
                double dSize = Format.HalfPoints * 10.0;
                int i = 0;
                while (i < sText.Length)
                {
                    char c = sText[i];
                    if (c == '\n') { Pieces.Add(new Piece { Kind = PieceKind.LineBreak, Format = Format }); i++; }
                    else if (c == '\t') { Pieces.Add(new Piece { Kind = PieceKind.Tab, Format = Format }); i++; }
                    else if (char.IsWhiteSpace(c)) { Pieces.Add(new Piece { Kind = PieceKind.Space, Format = Format, Width = 0.25 * dSize }); i++; }
                    else
                    {
                        int iStart = i;
                        while (i < sText.Length && !char.IsWhiteSpace(sText[i])) i++;
                        string sWord = sText.Substring(iStart, i - iStart);
                        Pieces.Add(new Piece { Kind = PieceKind.Word, Text = sWord, Format = Format, Width = MeasureWordEm(sWord, Format) * dSize });
                    }
                }
            }

            /// <summary>
            /// Layout unit: a Word or Image with Width (and Height for images) in twips, a Space
            /// with fixed width, or a Tab or LineBreak resolved during line building. X is its
            /// offset within the line. Being a struct, a changed piece must be written back to the
            /// list, as PaintParagraph does after a split.
            /// </summary>
            private struct Piece
            {
                public PieceKind Kind;
                public string Text;
                public CharFormat Format;
                public string ImagePartPath;
                public double Width, Height;
                public double X;
            }

            private enum PieceKind { Word, Space, Tab, LineBreak, Image }

            private static System.Drawing.FontStyle GetStyle(CharFormat Format)
            {
                // Bold and italic are combined as flags; underline and other effects are not
                // represented.
                System.Drawing.FontStyle vStyle = System.Drawing.FontStyle.Regular;
                if (Format.Bold) vStyle |= System.Drawing.FontStyle.Bold;
                if (Format.Italic) vStyle |= System.Drawing.FontStyle.Italic;
                return vStyle;
            }

            private FontFamily GetFamily(CharFormat Format)
            {
                return Format.Serif ? _serifFamily : _sansFamily;
            }

            // Word width in ems, measured with the reference font and cached per style.
            private double MeasureWordEm(string sWord, CharFormat Format)
            {
                // The style flags, the serif marker and the word together form the cache key, so
                // identical words in different styles are measured separately.
                string sKey = ((int)GetStyle(Format)).ToString(CultureInfo.InvariantCulture) + (Format.Serif ? "s|" : "|") + sWord;
                double dEm;
                if (_wordWidthsEm.TryGetValue(sKey, out dEm)) return dEm;
                ReferenceFont vReference = GetReferenceFont(Format);
                // The width measured at 100 pixels, divided by 100, gives ems. The per-string GDI+
                // padding is subtracted so widths of neighbouring words add up.
                double dWidthEm = _g.MeasureString(sWord, vReference.Font, PointF.Empty, _format).Width / REFERENCE_PIXELS;
                dEm = Math.Max(0, dWidthEm - vReference.PaddingEm);
                _wordWidthsEm[sKey] = dEm;
                return dEm;
            }

            // One reference font per (style, serif) pair; its padding is derived from the
            // difference between measuring "ii" twice and "iiii" once.
            private ReferenceFont GetReferenceFont(CharFormat Format)
            {
                System.Drawing.FontStyle Style = GetStyle(Format);
                string sKey = ((int)Style).ToString(CultureInfo.InvariantCulture) + (Format.Serif ? "s" : "");
                ReferenceFont vFont;
                if (_referenceFonts.TryGetValue(sKey, out vFont)) return vFont;

                FontFamily vFamily = GetFamily(Format);
                // A style the family lacks falls back to regular, both here and for draw fonts, so
                // measuring and drawing use the same face.
                System.Drawing.FontStyle Available = vFamily.IsStyleAvailable(Style) ? Style : System.Drawing.FontStyle.Regular;
                vFont = new ReferenceFont();
                vFont.Font = new Font(vFamily, REFERENCE_PIXELS, Available, GraphicsUnit.Pixel);
                double dTwoEms = _g.MeasureString("ii", vFont.Font, PointF.Empty, _format).Width;
                double dFourEms = _g.MeasureString("iiii", vFont.Font, PointF.Empty, _format).Width;
                // If a measurement of k characters returns k * w + p, then 2 * (2w + p) - (4w + p)
                // = p, so the difference isolates the padding.
                vFont.PaddingEm = Math.Max(0, 2 * dTwoEms - dFourEms) / REFERENCE_PIXELS;
                vFont.AscentEm = (double)vFamily.GetCellAscent(Available) / vFamily.GetEmHeight(Available);
                _referenceFonts[sKey] = vFont;
                return vFont;
            }

            // Draw fonts are cached per style and size; the size is rounded to half pixels.
            private Font GetDrawFont(float fPixels, CharFormat Format)
            {
                // Rounding to half pixels keeps the font cache small; 5.56 pixels becomes 5.5, and
                // nothing goes below 1 pixel.
                fPixels = Math.Max(1, (float)(Math.Round(fPixels * 2) / 2));
                System.Drawing.FontStyle wantStyle = GetStyle(Format);
                string sFontKey = ((int)wantStyle).ToString(CultureInfo.InvariantCulture) + (Format.Serif ? "s|" : "|") + fPixels.ToString(CultureInfo.InvariantCulture);
                Font vFont;
                if (_drawFonts.TryGetValue(sFontKey, out vFont)) return vFont;
                FontFamily vFamily = GetFamily(Format);

                vFont = new Font(vFamily, fPixels, vFamily.IsStyleAvailable(wantStyle) ? wantStyle : System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
                _drawFonts[sFontKey] = vFont;
                return vFont;
            }

            // Text large enough to read is drawn as glyphs; smaller text is drawn as a grey line
            // of the word's width (greeking); text below that is not drawn.
            private void DrawWord(Piece Word, double xTwips, double dBaselineTwips)
            {
                // Text size in pixels: half-points * 10 gives twips, then the page scale applies.
                double dSize = Word.Format.HalfPoints * 10 * _dScale;
                float x = (float)(xTwips * _dScale), dBaseline = (float)(dBaselineTwips * _dScale);

                // Example at the 0.0253 scale of a letter page drawn 400 pixels tall: 11 pt text
                // is 220 * 0.0253 = 5.6 pixels and is drawn as glyphs, while 9 pt text is 4.5
                // pixels and is greeked.
                if (dSize >= MIN_PREVIEW_TEXT_PIXELS)
                {
                    ReferenceFont vReference = GetReferenceFont(Word.Format);
                    Font vFont = GetDrawFont((float)dSize, Word.Format);
                    // DrawString places the text box's top-left corner at the given point, so x is
                    // shifted left by half the padding and y is raised by the ascent to put the
                    // glyphs on the baseline.
                    _g.DrawString(Word.Text, vFont, _textBrush, x - (float)(vReference.PaddingEm / 2 * dSize), dBaseline - (float)(vReference.AscentEm * dSize), _format);
                }
                else if (dSize >= MIN_PREVIEW_GREEK_PIXELS)
                {
                    float fWidth = (float)(Word.Width * _dScale);
                    // Greek lines narrower than half a pixel are skipped.
                    if (fWidth < 0.5f) return;
                    // The line sits 0.3 of the text size above the baseline and is 0.4 of the size
                    // thick, with at least one pixel.
                    float fY = dBaseline - (float)(dSize * 0.3);
                    using (var vGreekPen = new Pen(_greekColor, (float)Math.Max(1, dSize * 0.4)))
                    {
                        _g.DrawLine(vGreekPen, x, fY, x + fWidth, fY);
                    }
                }
            }

            private void DrawInlineImage(string sPartPath, double xTwips, double yTwips, double dWidthTwips, double dHeightTwips)
            {
                var rect = new RectangleF((float)(xTwips * _dScale), (float)(yTwips * _dScale), (float)(dWidthTwips * _dScale), (float)(dHeightTwips * _dScale));
                // Pictures smaller than half a pixel on either side are skipped.
                if (rect.Width < 0.5f || rect.Height < 0.5f) return;

                // Image bytes are read from the package each time a picture is drawn.
                byte[] vBytes = _package.ReadPartBytes(sPartPath, MAX_IMAGE_PART_BYTES);
                if (vBytes != null)
                {
                    try
                    {
                        using (var vInput = new MemoryStream(vBytes))
                        using (Image vImage = Image.FromStream(vInput))
                        {
                            _g.DrawImage(vImage, rect);
                            return;
                        }
                    }
                    catch (Exception) { }   // unreadable image: draw the placeholder instead
                }
                // An absent, oversize or undecodable picture gets a grey outline of the same size
                // instead.
                _g.DrawRectangle(_placeholderPen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
    }
}
