/*
 * Turns raw file bytes into text and into a preview bitmap. Decode picks an encoding from a byte
 * order mark, a BOM-less UTF-16 check, strict UTF-8 or Windows-1252, and LooksLikeTextString then
 * rejects binary data before anything is shown. GetPreviewImage sends CSV and TSV through ParseCsv
 * to RenderGrid. Other kinds are reindented when minified, split into lines, laid out in page
 * points by BuildMonoPage or MarkdownLayout, and drawn by RenderPage onto a bitmap with the page's
 * proportions. One FontKit per render supplies cached fonts, measured widths and the string format
 * to both layout and drawing, and one XmlState carries XML tokenizer mode across rows. Constants
 * bound every stage: bytes decoded, lines, columns, field lengths and bitmap size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// Native renderer for text and data files: decodes the bytes, checks that they are text and draws a preview image.
    /// </summary>
    public static class SimpleTextFileParser
    {
        /// <summary>
        /// The kind picks the rendering path in GetPreviewImage and BuildMonoPage. Csv becomes a
        /// table and Markdown goes through MarkdownLayout. Json and Xml get token colours and may
        /// be reindented. PlainText rows are word wrapped, while Code and Log rows are cut at the
        /// right margin. None means the extension is not in the table, and no preview is made.
        /// </summary>
        public enum TextFileKind { None, PlainText, Code, Log, Markdown, Json, Xml, Csv }

        /// <summary>
        /// 16 × 1024 × 1024 = 16,777,216 bytes. Only ToPlainText enforces this cap. The preview
        /// path never decodes more than MAX_PREVIEW_BYTES (524,288 bytes), whatever the file size.
        /// </summary>
        public const int MAX_TEXT_FILE_BYTES = 16 * 1024 * 1024;
        public const int MAX_PREVIEW_BYTES = 512 * 1024;
        /// <summary>
        /// Work limits for one preview. MAX_PREVIEW_PIXELS caps each side of the bitmap and also
        /// sets how many leading bytes DetectBomlessUtf16 samples. MAX_PREVIEW_LINES bounds
        /// SplitLines and both reindenters. The CSV limits bound the records kept, the columns kept
        /// per record and the characters kept per field.
        /// </summary>
        const int
            MAX_PREVIEW_PIXELS = 4096,
            MAX_PREVIEW_LINES = 400,
            MAX_LINE_CHARS = 2000,
            MAX_CSV_RECORDS = 200,
            MAX_CSV_COLUMNS = 60,
            MAX_CSV_FIELD_CHARS = 1000,
            MAX_INDENT_LEVELS = 64; //2 spaces each
        /// <summary>
        /// Both thresholds are compared with the em size in device pixels after scaling. At a small
        /// thumbnail a line may be drawn as a bar, while at a larger size the same line gets real
        /// glyphs.
        /// </summary>
        const float
            MIN_PREVIEW_TEXT_PIXELS = 5, //below this a grey bar is drawn instead of glyphs
            MIN_PREVIEW_GREEK_PIXELS = 0.3f; //no strokes are emitted for text smaller than this
        //US Letter portrait, in points
        const double
            PAGE_WIDTH = 612,
            PAGE_HEIGHT = 792,
            PAGE_MARGIN = 36,
            TEXT_WIDTH = 540,
            MONO_POINTS = 9,
            MONO_LINE_FACTOR = 1.22,
            BODY_POINTS = 10,
            MAX_REGION_POINTS = 792,
            MAX_ASPECT = 2.4,
            MIN_ASPECT = 0.55,
            GRID_FONT_POINTS = 11,
            GRID_ROW_POINTS = 15,
            GRID_MIN_COLUMN_POINTS = 36,
            GRID_MAX_COLUMN_POINTS = 220;
        /// <summary>
        /// Cells further down that are wider than their column do not widen it; DrawGridCell clips
        /// them instead.
        /// </summary>
        const int GRID_SIZING_RECORDS = 60; //first rows only, never a scan of the whole preview

        /// <summary>
        /// Keys carry no dot and match case-insensitively, so "LOG" and "log" agree. The "config"
        /// extension is read as XML, and "tsv" shares the Csv kind; GetPreviewImage then forces a
        /// tab delimiter for it.
        /// </summary>
        private static readonly Dictionary<string, TextFileKind> Extensions = new Dictionary<string, TextFileKind>(StringComparer.OrdinalIgnoreCase)
        {
            { "txt", TextFileKind.PlainText }, { "ini", TextFileKind.Code },
            { "cfg", TextFileKind.Code }, { "conf", TextFileKind.Code }, { "yaml", TextFileKind.Code }, { "yml", TextFileKind.Code },
            { "sql", TextFileKind.Code }, { "bat", TextFileKind.Code }, { "cmd", TextFileKind.Code },
            { "log", TextFileKind.Log },
            { "md", TextFileKind.Markdown }, { "markdown", TextFileKind.Markdown },
            { "json", TextFileKind.Json },
            { "xml", TextFileKind.Xml }, { "xsd", TextFileKind.Xml }, { "xsl", TextFileKind.Xml }, { "xslt", TextFileKind.Xml }, { "config", TextFileKind.Xml },
            { "csv", TextFileKind.Csv }, { "tsv", TextFileKind.Csv }
        };

        /// <summary>
        /// Default colour for runs and for the Plain token kind. DrawRun compares against it so
        /// that uncoloured text gets a neutral grey bar when greeked.
        /// </summary>
        private static readonly Color InkColor = Color.FromArgb(48, 50, 54);

        /// <summary>
        /// Maps a file name or path to a kind by its last extension. For example, "report.tar.json"
        /// gives Json and "NOTES.TXT" gives PlainText.
        /// </summary>
        public static TextFileKind KindFromFileName(string sFileName)
        {
            if (String.IsNullOrEmpty(sFileName)) return TextFileKind.None;
            // The later of the two separators marks where the file name starts, so both backslash
            // and forward-slash paths work.
            int nSlash = Math.Max(sFileName.LastIndexOf('\\'), sFileName.LastIndexOf('/'));
            int nDot = sFileName.LastIndexOf('.');
            // A dot that belongs to a folder name gives None, as does a trailing dot as in
            // "file.". For example, in "v1.2\\readme" the dot is at 2 and the backslash at 4. A
            // leading dot as in ".json" still counts, since 0 is past -1.
            if (nDot <= nSlash || nDot == sFileName.Length - 1) return TextFileKind.None;
            TextFileKind kind;
            // Trim lets a name with trailing blanks, such as "data.csv ", still match.
            if (Extensions.TryGetValue(sFileName.Substring(nDot + 1).Trim(), out kind)) return kind;
            return TextFileKind.None;
        }

        /// <summary>True when the bytes look like text: decodable, no NUL characters, and few other control characters.</summary>
        public static bool LooksLikeText(byte[] Bytes)
        {
            // Only the first 8192 bytes are sniffed, so a binary tail after a text head still
            // passes.
            if (Bytes == null || Bytes.Length == 0) return false;
            int nCount = Math.Min(Bytes.Length, 8192);
            // bCut is true when bytes were left out. A UTF-8 character split at the 8192 boundary
            // is then trimmed instead of forcing the Windows-1252 fallback.
            return LooksLikeTextString(Decode(Bytes, nCount, Bytes.Length > nCount));
        }

        /// <summary>The whole file as decoded text.</summary>
        public static string ToPlainText(byte[] Bytes, out string sError)
        {
            // On success sError stays empty. Every failure returns null with a message, including
            // exceptions thrown while decoding.
            sError = "";
            try
            {
                if (Bytes == null || Bytes.Length == 0) { sError = "No text file data was supplied."; return null; }
                if (Bytes.Length > MAX_TEXT_FILE_BYTES) { sError = "The text file is too large to read (" + Bytes.Length.ToString() + " bytes)."; return null; }
                // Nothing is cut here, so bCut is false. An incomplete final UTF-8 sequence
                // therefore makes the strict decoder throw, and Decode falls back to Windows-1252.
                string sText = Decode(Bytes, Bytes.Length, false);
                // Only the first 8192 decoded characters are inspected, so later NUL or control
                // characters do not reject the file.
                if (!LooksLikeTextString(sText)) { sError = "The supplied data is not a text file."; return null; }
                return sText;
            }
            catch (Exception ex)
            {
                sError = "Could not read text file: " + ex.Message;
                return null;
            }
        }

        /// <summary>Renders the file aspect-fitted into the size. CSV and TSV become a table, everything else plain lines.</summary>
        public static Image GetPreviewImage(byte[] Bytes, string sFileName, int nMaxWidth, int nMaxHeight, out string sError)
        {
            // Checks run in order: name, data, size clamp, decode, text check, then render. An
            // unsupported extension fails before the bytes are looked at, so a null buffer with a
            // bad name reports the name.
            sError = "";
            try
            {
                TextFileKind kind = KindFromFileName(sFileName);
                if (kind == TextFileKind.None) { sError = "The file name is not a supported text or data file type."; return null; }
                if (Bytes == null || Bytes.Length == 0) { sError = "No text file data was supplied."; return null; }

                // Requested sizes are clamped to 1..4096 pixels per side; zero or negative sizes
                // become 1.
                nMaxWidth = Math.Max(1, Math.Min(nMaxWidth, MAX_PREVIEW_PIXELS));
                nMaxHeight = Math.Max(1, Math.Min(nMaxHeight, MAX_PREVIEW_PIXELS));
                int nCount = Math.Min(Bytes.Length, MAX_PREVIEW_BYTES);
                string sText = Decode(Bytes, nCount, Bytes.Length > nCount); //a cut at a MAX_PREVIEW_BYTES boundary may bisect a multi byte character at the end of the decoded text
                if (!LooksLikeTextString(sText)) { sError = "The supplied data is not a text file."; return null; }

                if (kind == TextFileKind.Csv)
                {
                    // Only a name ending in ".tsv" fixes the delimiter as tab. Other names get the
                    // delimiter that DetectDelimiter scores best.
                    char chDelimiter = sFileName.EndsWith(".tsv", StringComparison.OrdinalIgnoreCase) ? '\t' : DetectDelimiter(sText);
                    List<string[]> records = ParseCsv(sText, chDelimiter, MAX_CSV_RECORDS, MAX_CSV_COLUMNS);
                    // A table whose every field is blank or whitespace counts as empty and is not
                    // drawn.
                    if (!records.Exists(delegate(string[] fields) { return Array.Exists(fields, delegate(string f) { return f.Trim().Length > 0; }); }))
                    {
                        sError = "The file has no visible text to preview.";
                        return null;
                    }
                    return RenderGrid(records, nMaxWidth, nMaxHeight);
                }

                // Reindenting happens only for minified content (see ShouldReindent). Its output
                // uses '\n' line breaks, which SplitLines then caps at MAX_PREVIEW_LINES again.
                if (kind == TextFileKind.Json && ShouldReindent(sText)) sText = PrettyJson(sText, MAX_PREVIEW_LINES);
                else if (kind == TextFileKind.Xml && ShouldReindent(sText)) sText = PrettyXml(sText, MAX_PREVIEW_LINES);

                List<string> lines = SplitLines(sText, MAX_PREVIEW_LINES);
                // Lines holding only spaces count as empty, so a file of blank lines gets an error
                // instead of a white page.
                if (!lines.Exists(delegate(string line) { return line.Trim().Length > 0; }))
                {
                    sError = "The file has no visible text to preview.";
                    return null;
                }
                // Every non-CSV kind, Markdown included, is drawn by RenderPage.
                return RenderPage(lines, kind, nMaxWidth, nMaxHeight);
            }
            catch (Exception ex)
            {
                // Any exception while rendering, including drawing errors, is reported through
                // sError, and no image is returned.
                sError = "Could not render text file preview: " + ex.Message;
                return null;
            }
        }

        /// <summary>Byte order mark dispatch, then BOM-less UTF-16 detection, then strict UTF-8, then Windows-1252 for anything else.</summary>
        static string Decode(byte[] Bytes, int nCount, bool bCut)
        {
            // Always returns a string: empty for no data, otherwise decoded text, with ASCII as
            // the last resort. nCount may exceed the buffer and is clamped to it.
            if (Bytes == null || nCount <= 0) return "";
            nCount = Math.Min(nCount, Bytes.Length);
            try
            {
                string s;
                // Each mark branch drops the mark bytes and rounds the remaining count down to
                // whole code units. For example, 11 bytes with a UTF-32 mark decode (11 − 4) / 4 ×
                // 4 = 4 bytes, and a trailing partial unit is ignored.
                if (nCount >= 4 && Bytes[0] == 0xFF && Bytes[1] == 0xFE && Bytes[2] == 0x00 && Bytes[3] == 0x00) //must be tested before the UTF-16 LE mark, which is a prefix of it
                    s = new UTF32Encoding(false, false).GetString(Bytes, 4, (nCount - 4) / 4 * 4);
                else if (nCount >= 2 && Bytes[0] == 0xFF && Bytes[1] == 0xFE)
                    s = Encoding.Unicode.GetString(Bytes, 2, (nCount - 2) / 2 * 2);
                else if (nCount >= 2 && Bytes[0] == 0xFE && Bytes[1] == 0xFF)
                    s = Encoding.BigEndianUnicode.GetString(Bytes, 2, (nCount - 2) / 2 * 2);
                else
                {
                    // A UTF-8 mark is skipped and the rest takes the UTF-8 path. Without any mark,
                    // the UTF-16 heuristic runs first.
                    int nStart = nCount >= 3 && Bytes[0] == 0xEF && Bytes[1] == 0xBB && Bytes[2] == 0xBF ? 3 : 0;
                    int nUtf16 = nStart == 0 ? DetectBomlessUtf16(Bytes, nCount) : 0;
                    // BOM-less UTF-16 is read from byte 0, again dropping an odd last byte.
                    if (nUtf16 == 1)
                        s = Encoding.Unicode.GetString(Bytes, 0, nCount / 2 * 2);
                    else if (nUtf16 == 2)
                        s = Encoding.BigEndianUnicode.GetString(Bytes, 0, nCount / 2 * 2);
                    else
                    {
                        int nLen = nCount - nStart;
                        if (bCut) nLen -= IncompleteUtf8Tail(Bytes, nStart, nCount); //a character cut mid sequence by the preview limit must not make a valid UTF-8 file fall back. A malformed byte inside the buffer still gets the strict decoder below
                        // The throwing decoder rejects any invalid sequence. The Windows-1252
                        // fallback decodes all nCount − nStart bytes, including a tail that was
                        // trimmed for the strict attempt.
                        try { s = new UTF8Encoding(false, true).GetString(Bytes, nStart, nLen); }
                        catch (DecoderFallbackException) { s = Encoding.GetEncoding(1252).GetString(Bytes, nStart, nCount - nStart); }
                    }
                }
                // Drops one leading U+FEFF that survived decoding, for example from BOM-less
                // UTF-16 text or a doubled mark, so it never reaches the text check or the layout.
                if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
                return s;
            }
            catch (Exception)
            {
                // Any other decoding failure falls back to ASCII over the same byte range, where
                // bytes above 0x7F come out as '?'.
                return Encoding.ASCII.GetString(Bytes, 0, nCount);
            }
        }

        /// <summary>UTF-16 text without a mark has nearly all zero bytes on one side of each pair and almost none on the other. 1 = UTF-16 LE, 2 = BE, 0 = not.</summary>
        static int DetectBomlessUtf16(byte[] Bytes, int nCount)
        {
            // The sample is at most the first 4096 bytes, rounded down to an even count so every
            // pair is whole. Fewer than 4 bytes is never treated as UTF-16.
            int nLimit = Math.Min(nCount, MAX_PREVIEW_PIXELS) / 2 * 2;
            if (nLimit < 4) return 0;
            int nEven = 0, nOdd = 0;
            for (int i = 0; i < nLimit; i += 2)
            {
                if (Bytes[i] == 0) nEven++;
                if (Bytes[i + 1] == 0) nOdd++;
            }
            int nPairs = nLimit / 2;
            // Little-endian needs a zero odd byte in at least 90% of pairs and a zero even byte in
            // at most 2%. With 100 pairs that means 90 or more zero odd bytes and at most 2 zero
            // even bytes; ASCII-range text such as "a\0b\0" matches.
            if (nOdd * 10 >= nPairs * 9 && nEven * 50 <= nPairs) return 1;
            // The mirror test for big-endian. Text that meets neither test returns 0 and is then
            // tried as UTF-8.
            if (nEven * 10 >= nPairs * 9 && nOdd * 50 <= nPairs) return 2;
            return 0;
        }

        /// <summary>How many trailing bytes of a cut preview belong to an unfinished UTF-8 character. Only a well formed start byte whose continuation bytes are missing is excused, a genuinely malformed byte is left for the strict decoder to fall back on.</summary>
        static int IncompleteUtf8Tail(byte[] Bytes, int iStart, int nEnd)
        {
            // Looks back at most three bytes, the longest run of continuation bytes a UTF-8
            // character can have. A buffer ending E2 82 finds a continuation byte at back 1 and
            // the start byte E2 at back 2; E2 needs 3 bytes and 3 > 2, so 2 bytes are trimmed. For
            // the complete E2 82 AC, 3 > 3 is false and nothing is trimmed.
            for (int back = 1; back <= 3; back++)
            {
                int i = nEnd - back;
                // Stops at the decoding start, so a skipped UTF-8 mark is never counted as part of
                // the tail.
                if (i < iStart) return 0;
                byte b = Bytes[i];
                if ((b & 0xC0) != 0x80) //not a continuation byte; it may start a character cut off after it
                {
                    if (b < 0xC0) return 0; //ASCII, nothing to forgive
                    // Lead byte ranges: 0xC0–0xDF start a 2-byte sequence, 0xE0–0xEF a 3-byte one,
                    // and 0xF0 and up a 4-byte one.
                    int nLen = b >= 0xF0 ? 4 : b >= 0xE0 ? 3 : 2;
                    return nLen > back ? back : 0;
                }
            }
            return 0; //continuation bytes without a start byte, the strict decoder reports the fault
        }

        /// <summary>Rejects any NUL and text where more than one character in fifty is a control character other than tab, line breaks, form feed and escape.</summary>
        static bool LooksLikeTextString(string sText)
        {
            if (String.IsNullOrEmpty(sText)) return false;
            // Only the first 8192 characters are judged, the same as the byte sample size in
            // LooksLikeText.
            int nCount = Math.Min(sText.Length, 8192);
            int nControl = 0;
            for (int i = 0; i < nCount; i++)
            {
                char c = sText[i];
                if (c == '\0') return false;
                // Tab, LF, CR, FF and ESC (0x1B) are not counted; DEL (0x7F) is.
                if ((c < 0x20 && c != '\t' && c != '\n' && c != '\r' && c != '\f' && c != 0x1B) || c == 0x7F) nControl++;
            }
            // One in fifty: a full 8192-character sample tolerates 163 control characters (163 ×
            // 50 = 8150) and fails at 164 (8200).
            return nControl * 50 <= nCount;
        }

        /// <summary>Lines break at CR, LF or CRLF. Tabs become spaces to the next multiple of four, other control characters are dropped.</summary>
        static List<string> SplitLines(string sText, int nMaxLines)
        {
            // Builds one line at a time in sbLine and adds it at each break.
            List<string> lines = new List<string>();
            StringBuilder sbLine = new StringBuilder();
            for (int i = 0; i < sText.Length; i++)
            {
                char c = sText[i];
                if (c == '\r' || c == '\n')
                {
                    // CRLF is one break, and a lone CR also ends a line, so "a\rb\r\nc" gives "a",
                    // "b" and "c".
                    if (c == '\r' && i + 1 < sText.Length && sText[i + 1] == '\n') i++;
                    lines.Add(sbLine.ToString());
                    sbLine.Length = 0;
                    // The limit is checked right after adding, so the result holds at most
                    // nMaxLines lines and the rest of the text is not scanned.
                    if (lines.Count >= nMaxLines) return lines;
                }
                else if (sbLine.Length < MAX_LINE_CHARS)
                {
                    // Once a line holds 2000 characters, the rest up to the next break is dropped.
                    // A tab pads to the next multiple of four, so at length 6 it adds 2 spaces to
                    // reach 8; the Min keeps the padding within the 2000 limit. Characters below
                    // 0x20, DEL and U+FEFF are dropped.
                    if (c == '\t') sbLine.Append(' ', Math.Min(4 - sbLine.Length % 4, MAX_LINE_CHARS - sbLine.Length));
                    else if (c >= 0x20 && c != 0x7F && c != '\uFEFF') sbLine.Append(c);
                }
            }
            // Text that ends with a line break adds no empty last line. Text with no break at all
            // still yields one line.
            if (sbLine.Length > 0) lines.Add(sbLine.ToString());
            return lines;
        }

        /// <summary>True for minified content: at most three lines, and a line longer than 120 characters.</summary>
        static bool ShouldReindent(string sText)
        {
            // Counts lines and the longest line in a single pass, treating "a\r\nb" as two lines
            // as SplitLines does.
            int nLines = 1, nMax = 0, nCur = 0;
            for (int i = 0; i < sText.Length; i++)
            {
                char c = sText[i];
                if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < sText.Length && sText[i + 1] == '\n') i++;
                    nLines++;
                    nCur = 0;
                    // Four or more lines count as already formatted and end the scan early.
                    if (nLines > 3) return false;
                }
                else
                {
                    nCur++;
                    if (nCur > nMax) nMax = nCur;
                }
            }
            return nMax > 120;
        }

        /// <summary>
        /// Each level adds two spaces, capped at 64 levels (128 spaces); a negative depth indents
        /// nothing.
        /// </summary>
        static void AppendIndentedNewLine(StringBuilder sb, int nDepth)
        {
            sb.Append('\n');
            sb.Append(' ', Math.Min(Math.Max(nDepth, 0), MAX_INDENT_LEVELS) * 2);
        }

        /// <summary>Re-emits JSON with one value per line and two spaces per nesting level. Whitespace outside strings is dropped.</summary>
        static string PrettyJson(string sText, int nMaxLines)
        {
            // The initial capacity is twice the input length, but at most a megabyte of
            // characters; the builder can still grow past it.
            StringBuilder sb = new StringBuilder(Math.Min(sText.Length * 2, 1024 * 1024));
            // nLines starts at 1 for the line being written and rises with each newline emitted.
            // The loop stops once it exceeds nMaxLines, so the output may end in the middle of a
            // structure.
            int nDepth = 0, nLines = 1;
            bool bInString = false, bEscape = false;
            for (int i = 0; i < sText.Length && nLines <= nMaxLines; i++)
            {
                char c = sText[i];
                // Inside a string every character is copied verbatim. bEscape stops the character
                // after a backslash from ending the string, so "a\"b" stays one string.
                if (bInString)
                {
                    sb.Append(c);
                    if (bEscape) bEscape = false;
                    else if (c == '\\') bEscape = true;
                    else if (c == '"') bInString = false;
                }
                else if (c == '"') { bInString = true; sb.Append(c); }
                else if (c == '{' || c == '[')
                {
                    sb.Append(c);
                    // The lookahead skips whitespace and, on finding an immediate closer, consumes
                    // it with i = j. "[ ]" is therefore written as "[]" and the depth is never
                    // raised for it.
                    int j = i + 1;
                    while (j < sText.Length && Char.IsWhiteSpace(sText[j])) j++;
                    if (j < sText.Length && (sText[j] == '}' || sText[j] == ']')) { sb.Append(sText[j]); i = j; } //an empty container stays on one line
                    else { nDepth++; AppendIndentedNewLine(sb, nDepth); nLines++; }
                }
                else if (c == '}' || c == ']')
                {
                    // The depth is lowered before the newline so a closer lines up with its
                    // opener, and it never goes below 0 for stray closers. Example:
                    // {"a":[1,2],"b":{}} becomes seven lines: "{", "  \"a\": [", "    1,", "
                    // 2", "  ],", "  \"b\": {}", "}".
                    nDepth = Math.Max(0, nDepth - 1);
                    AppendIndentedNewLine(sb, nDepth);
                    nLines++;
                    sb.Append(c);
                }
                else if (c == ',') { sb.Append(c); AppendIndentedNewLine(sb, nDepth); nLines++; }
                else if (c == ':') sb.Append(": ");
                else if (!Char.IsWhiteSpace(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>End of the markup item (comment, CDATA, instruction, declaration, tag) starting at the given '<', or the end of the input when unclosed.</summary>
        static int XmlItemEnd(string sText, int iStart)
        {
            // Returns the index just past the item. Comments and CDATA are tested before the
            // generic "<!" case, since both start with it.
            if (String.CompareOrdinal(sText, iStart, "<!--", 0, 4) == 0)
            {
                int n = sText.IndexOf("-->", iStart + 4, StringComparison.Ordinal);
                return n < 0 ? sText.Length : n + 3;
            }
            if (String.CompareOrdinal(sText, iStart, "<![CDATA[", 0, 9) == 0)
            {
                int n = sText.IndexOf("]]>", iStart + 9, StringComparison.Ordinal);
                return n < 0 ? sText.Length : n + 3;
            }
            if (String.CompareOrdinal(sText, iStart, "<?", 0, 2) == 0)
            {
                int n = sText.IndexOf("?>", iStart + 2, StringComparison.Ordinal);
                return n < 0 ? sText.Length : n + 2;
            }
            // A declaration such as a DOCTYPE may hold an internal subset in brackets, and a '>'
            // inside the brackets does not end it.
            if (String.CompareOrdinal(sText, iStart, "<!", 0, 2) == 0)
            {
                int nBracket = 0;
                for (int i = iStart + 2; i < sText.Length; i++)
                    if (sText[i] == '[') nBracket++;
                    else if (sText[i] == ']') nBracket--;
                    else if (sText[i] == '>' && nBracket <= 0) return i + 1;
                return sText.Length;
            }
            // In an ordinary tag, a '>' inside a quoted attribute value is skipped, so <a t="x>y">
            // ends after its final '>'.
            char chQuote = '\0';
            for (int i = iStart + 1; i < sText.Length; i++)
            {
                char c = sText[i];
                if (chQuote != '\0') { if (c == chQuote) chQuote = '\0'; }
                else if (c == '"' || c == '\'') chQuote = c;
                else if (c == '>') return i + 1;
            }
            return sText.Length;
        }

        /// <summary>One tag per line, indented by depth. An element holding only text stays on one line with its closing tag.</summary>
        static string PrettyXml(string sText, int nMaxLines)
        {
            // Walks the text item by item, each item being a run of character data or one markup
            // item from XmlItemEnd. nLines counts the lines emitted, and the loop stops at
            // nMaxLines.
            StringBuilder sb = new StringBuilder(Math.Min(sText.Length * 2, 1024 * 1024));
            int nDepth = 0, nLines = 0;
            int i = 0;
            while (i < sText.Length && nLines < nMaxLines)
            {
                if (sText[i] != '<')
                {
                    int nNext = sText.IndexOf('<', i);
                    if (nNext < 0) nNext = sText.Length;
                    // Character data is trimmed, and whitespace-only runs between tags are
                    // dropped, so any existing indentation is replaced.
                    string sText2 = sText.Substring(i, nNext - i).Trim();
                    if (sText2.Length > 0) AppendXmlLine(sb, nDepth, sText2, ref nLines);
                    i = nNext;
                    continue;
                }
                int iEnd = XmlItemEnd(sText, i);
                string sItem = sText.Substring(i, iEnd - i);
                bool bSpecial = sItem.StartsWith("<!", StringComparison.Ordinal) || sItem.StartsWith("<?", StringComparison.Ordinal);
                if (sItem.StartsWith("</", StringComparison.Ordinal))
                {
                    // A closing tag first lowers the depth so it lines up with its opening tag,
                    // and the clamp keeps stray closers at 0. Tag names are never matched against
                    // each other.
                    nDepth = Math.Max(0, nDepth - 1);
                    AppendXmlLine(sb, nDepth, sItem, ref nLines);
                }
                else if (bSpecial || sItem.EndsWith("/>", StringComparison.Ordinal))
                    AppendXmlLine(sb, nDepth, sItem, ref nLines);
                else
                {
                    // For an opening tag, the next '<' is examined. If it begins a closing tag,
                    // the open tag, the trimmed text and the closer are joined on one line and the
                    // depth is unchanged. IndexOf returns -1 when there is no '<', which the nNext
                    // >= iEnd test rejects. Example: <r><a>1</a><b/></r> gives "<r>", "
                    // <a>1</a>", "  <b/>" and "</r>".
                    int nNext = sText.IndexOf('<', iEnd);
                    if (nNext >= iEnd && nNext + 1 < sText.Length && sText[nNext + 1] == '/')
                    {
                        int iClose = XmlItemEnd(sText, nNext);
                        AppendXmlLine(sb, nDepth, sItem + sText.Substring(iEnd, nNext - iEnd).Trim() + sText.Substring(nNext, iClose - nNext), ref nLines);
                        i = iClose;
                        continue;
                    }
                    // Otherwise the tag gets its own line, and its content is indented one level
                    // deeper.
                    AppendXmlLine(sb, nDepth, sItem, ref nLines);
                    nDepth++;
                }
                i = iEnd;
            }
            return sb.ToString();
        }

        static void AppendXmlLine(StringBuilder sb, int nDepth, string sLine, ref int nLines)
        {
            // The newline goes before each line except the first, so the output has no leading or
            // trailing blank line.
            if (sb.Length > 0) sb.Append('\n');
            sb.Append(' ', Math.Min(nDepth, MAX_INDENT_LEVELS) * 2);
            sb.Append(sLine);
            nLines++;
        }

        /// <summary>
        /// The kinds select colours; Comment also makes the run italic in AddColoredRuns.
        /// </summary>
        enum TokenKind { Plain, Key, String, Number, Literal, Punct, Tag, AttrName, AttrValue, Comment, Special }

        /// <summary>
        /// Plain, and any kind not listed, uses InkColor.
        /// </summary>
        static Color TokenColor(TokenKind Kind)
        {
            switch (Kind)
            {
            case TokenKind.Key: case TokenKind.Tag: return Color.FromArgb(31, 78, 158); //dark blue
            case TokenKind.String: case TokenKind.AttrValue: return Color.FromArgb(11, 122, 59); //green
            case TokenKind.Number: return Color.FromArgb(194, 91, 0); //orange
            case TokenKind.Literal: case TokenKind.AttrName: return Color.FromArgb(138, 43, 176); //purple
            case TokenKind.Punct: return Color.FromArgb(107, 112, 120); //quiet grey
            case TokenKind.Comment: return Color.FromArgb(122, 128, 136); //italic grey
            case TokenKind.Special: return Color.FromArgb(138, 109, 0); //muted gold
            default: return InkColor;
            }
        }

        /// <summary>
        /// Start and Length index into the row string the tokenizer was given, and AddColoredRuns
        /// cuts the text from that same string.
        /// </summary>
        struct Run { public int Start, Length; public TokenKind Kind; }

        static void AddRun(List<Run> Runs, int nStart, int nLength, TokenKind Kind)
        {
            // Zero-length runs, such as the empty text before a '<' at the start of a line, are
            // ignored.
            if (nLength <= 0) return;
            if (Runs.Count > 0)
            {
                Run last = Runs[Runs.Count - 1];
                // Run is a struct, so the last entry is copied, extended and written back. For
                // example, Plain runs at 5 (length 1) and at 6 (length 2) merge into one run at 5
                // of length 3.
                if (last.Kind == Kind && last.Start + last.Length == nStart) { last.Length += nLength; Runs[Runs.Count - 1] = last; return; }
            }
            Runs.Add(new Run { Start = nStart, Length = nLength, Kind = Kind });
        }

        /// <summary>
        /// Colours one line on its own, with no state carried between lines, and does not validate
        /// the JSON.
        /// </summary>
        static List<Run> TokenizeJson(string sLine)
        {
            List<Run> runs = new List<Run>();
            int i = 0, nLen = sLine.Length;
            while (i < nLen)
            {
                char c = sLine[i];
                if (c == '"')
                {
                    int j = i + 1;
                    while (j < nLen && sLine[j] != '"') j += sLine[j] == '\\' ? 2 : 1;
                    j = Math.Min(j + 1, nLen);
                    int k = j;
                    while (k < nLen && sLine[k] == ' ') k++;
                    // A string is a key when the next non-space character is ':', as PrettyJson
                    // writes it. In "\"id\": 5", "\"id\"" is a Key and 5 a Number.
                    AddRun(runs, i, j - i, k < nLen && sLine[k] == ':' ? TokenKind.Key : TokenKind.String);
                    i = j;
                }
                else if (c == '{' || c == '}' || c == '[' || c == ']' || c == ',' || c == ':')
                {
                    AddRun(runs, i, 1, TokenKind.Punct);
                    i++;
                }
                else if (c == '-' || (c >= '0' && c <= '9'))
                {
                    int j = i + 1;
                    while (j < nLen && (Char.IsDigit(sLine[j]) || sLine[j] == '.' || sLine[j] == 'e' || sLine[j] == 'E' || sLine[j] == '+' || sLine[j] == '-')) j++;
                    AddRun(runs, i, j - i, TokenKind.Number);
                    i = j;
                }
                else if (Char.IsLetter(c))
                {
                    int j = i + 1;
                    while (j < nLen && Char.IsLetter(sLine[j])) j++;
                    string sWord = sLine.Substring(i, j - i);
                    // Only the exact lower-case words true, false and null are literals; other
                    // letter runs are plain.
                    AddRun(runs, i, j - i, sWord == "true" || sWord == "false" || sWord == "null" ? TokenKind.Literal : TokenKind.Plain);
                    i = j;
                }
                else { AddRun(runs, i, 1, TokenKind.Plain); i++; }
            }
            return runs;
        }

        /// <summary>
        /// Tokenizer state that lasts beyond a line. BuildMonoPage keeps one instance for all rows,
        /// so a comment, CDATA block, instruction, declaration or tag spanning lines keeps its
        /// colouring. Brackets counts '[' minus ']' inside a declaration. Quote holds the quote
        /// character of an attribute value still open at a line end, or '\0' when none is open.
        /// </summary>
        sealed class XmlState { public const int TEXT = 0, COMMENT = 1, CDATA = 2, INSTRUCTION = 3, DOCTYPE = 4, TAG = 5; public int Mode, Brackets; public char Quote; }

        /// <summary>
        /// Consumes the line in steps: each pass handles the current mode until the line is used
        /// up, updating State for the next line.
        /// </summary>
        static List<Run> TokenizeXml(string sLine, XmlState State)
        {
            List<Run> runs = new List<Run>();
            int i = 0, nLen = sLine.Length;
            while (i < nLen)
            {
                if (State.Mode == XmlState.COMMENT || State.Mode == XmlState.CDATA || State.Mode == XmlState.INSTRUCTION)
                {
                    // A comment ends at "-->", CDATA at "]]>" and an instruction at "?>". If the
                    // end is not on this line, the rest of the line takes the mode's colour and
                    // the mode carries over.
                    string sEnd = State.Mode == XmlState.COMMENT ? "-->" : State.Mode == XmlState.CDATA ? "]]>" : "?>";
                    TokenKind kind = State.Mode == XmlState.COMMENT ? TokenKind.Comment : TokenKind.Special;
                    int nEnd = sLine.IndexOf(sEnd, i, StringComparison.Ordinal);
                    if (nEnd < 0) { AddRun(runs, i, nLen - i, kind); i = nLen; }
                    else { AddRun(runs, i, nEnd + sEnd.Length - i, kind); i = nEnd + sEnd.Length; State.Mode = XmlState.TEXT; }
                }
                else if (State.Mode == XmlState.DOCTYPE)
                {
                    // A declaration ends at the first '>' outside brackets. The bracket count is
                    // kept in State so an internal subset may span lines.
                    int j = i;
                    bool done = false;
                    while (j < nLen && !done)
                    {
                        if (sLine[j] == '[') State.Brackets++;
                        else if (sLine[j] == ']') State.Brackets--;
                        else if (sLine[j] == '>' && State.Brackets <= 0) done = true;
                        j++;
                    }
                    AddRun(runs, i, j - i, TokenKind.Special);
                    i = j;
                    if (done) State.Mode = XmlState.TEXT;
                }
                else if (State.Mode == XmlState.TAG) i = TokenizeXmlTag(sLine, i, State, runs);
                else
                {
                    // In text mode everything up to the next '<' is plain. The opener then decides
                    // the next mode, with "<!--" and "<![CDATA[" tested before the generic "<!".
                    int nLt = sLine.IndexOf('<', i);
                    if (nLt < 0) { AddRun(runs, i, nLen - i, TokenKind.Plain); i = nLen; continue; }
                    AddRun(runs, i, nLt - i, TokenKind.Plain);
                    i = nLt;
                    if (String.CompareOrdinal(sLine, i, "<!--", 0, 4) == 0) { State.Mode = XmlState.COMMENT; AddRun(runs, i, 4, TokenKind.Comment); i += 4; }
                    else if (String.CompareOrdinal(sLine, i, "<![CDATA[", 0, 9) == 0) { State.Mode = XmlState.CDATA; AddRun(runs, i, 9, TokenKind.Special); i += 9; }
                    else if (String.CompareOrdinal(sLine, i, "<?", 0, 2) == 0) { State.Mode = XmlState.INSTRUCTION; AddRun(runs, i, 2, TokenKind.Special); i += 2; }
                    else if (String.CompareOrdinal(sLine, i, "<!", 0, 2) == 0) { State.Mode = XmlState.DOCTYPE; State.Brackets = 0; AddRun(runs, i, 2, TokenKind.Special); i += 2; }
                    else
                    {
                        // For an opening or closing tag, "<" or "</" is punctuation and the name
                        // runs to whitespace, '>' or '/'. Tag mode then colours the attributes,
                        // and any pending quote is cleared.
                        int nLead = i + 1 < nLen && sLine[i + 1] == '/' ? 2 : 1;
                        AddRun(runs, i, nLead, TokenKind.Punct);
                        i += nLead;
                        int j = i;
                        while (j < nLen && !Char.IsWhiteSpace(sLine[j]) && sLine[j] != '>' && sLine[j] != '/') j++;
                        AddRun(runs, i, j - i, TokenKind.Tag);
                        i = j;
                        State.Mode = XmlState.TAG;
                        State.Quote = '\0';
                    }
                }
            }
            return runs;
        }

        /// <summary>
        /// Handles one token inside a tag and returns the index after it. TokenizeXml calls it
        /// repeatedly while State.Mode is TAG.
        /// </summary>
        static int TokenizeXmlTag(string sLine, int i, XmlState State, List<Run> Runs)
        {
            int nLen = sLine.Length;
            // A quoted value left open on an earlier line continues up to the matching quote, or
            // across the whole line if there is none.
            if (State.Quote != '\0')
            {
                int nEnd = sLine.IndexOf(State.Quote, i);
                if (nEnd < 0) { AddRun(Runs, i, nLen - i, TokenKind.AttrValue); return nLen; }
                AddRun(Runs, i, nEnd + 1 - i, TokenKind.AttrValue);
                State.Quote = '\0';
                return nEnd + 1;
            }
            char c = sLine[i];
            if (Char.IsWhiteSpace(c))
            {
                int j = i + 1;
                while (j < nLen && Char.IsWhiteSpace(sLine[j])) j++;
                AddRun(Runs, i, j - i, TokenKind.Plain);
                return j;
            }
            // '>' ends the tag and returns to text mode.
            if (c == '>') { AddRun(Runs, i, 1, TokenKind.Punct); State.Mode = XmlState.TEXT; return i + 1; }
            // "/>" is one punctuation run and ends the tag; a lone '/' is punctuation and the tag
            // continues.
            if (c == '/') { AddRun(Runs, i, i + 1 < nLen && sLine[i + 1] == '>' ? 2 : 1, TokenKind.Punct); if (i + 1 < nLen && sLine[i + 1] == '>') State.Mode = XmlState.TEXT; return i + (i + 1 < nLen && sLine[i + 1] == '>' ? 2 : 1); }
            if (c == '=') { AddRun(Runs, i, 1, TokenKind.Punct); return i + 1; }
            if (c == '"' || c == '\'')
            {
                int nEnd = sLine.IndexOf(c, i + 1);
                // When a value's closing quote is not on this line, the quote is recorded so the
                // next line continues the value.
                if (nEnd < 0) { State.Quote = c; AddRun(Runs, i, nLen - i, TokenKind.AttrValue); return nLen; }
                AddRun(Runs, i, nEnd + 1 - i, TokenKind.AttrValue);
                return nEnd + 1;
            }
            // Anything else up to whitespace, '=', '>', '/' or a quote is an attribute name. In <a
            // href="x">, "href" is an AttrName and "\"x\"" an AttrValue.
            int j2 = i + 1;
            while (j2 < nLen && !Char.IsWhiteSpace(sLine[j2]) && sLine[j2] != '=' && sLine[j2] != '>' && sLine[j2] != '/' && sLine[j2] != '"' && sLine[j2] != '\'') j2++;
            AddRun(Runs, i, j2 - i, TokenKind.AttrName);
            return j2;
        }

        /// <summary>RFC 4180 style parsing; line breaks inside quoted fields become spaces. Records after the limit are left unparsed.</summary>
        static List<string[]> ParseCsv(string sText, char chDelimiter, int nMaxRecords, int nMaxColumns)
        {
            // Builds fields one character at a time. bFieldStarted tells whether a quote may still
            // open a quoted field.
            List<string[]> records = new List<string[]>();
            List<string> fields = new List<string>();
            StringBuilder sbField = new StringBuilder();
            bool bQuoted = false, bFieldStarted = false;
            // The loop runs once past the end with a synthetic '\n', which closes the final field
            // and record even without a trailing newline. It stops once nMaxRecords records are
            // kept.
            for (int i = 0; i <= sText.Length && records.Count < nMaxRecords; i++)
            {
                bool bEnd = i == sText.Length;
                char c = bEnd ? '\n' : sText[i];
                if (bQuoted)
                {
                    // Text that ends inside an open quote ends the quoted field, and the synthetic
                    // newline then closes the record.
                    if (bEnd) bQuoted = false;
                    else
                    {
                        if (c == '"')
                        {
                            // Two quotes in a row are one literal quote. A single quote ends the
                            // quoted part, but any characters after it, up to the delimiter, still
                            // join the same field. Example: a,"b ""x""",c gives a, b "x" and c.
                            if (i + 1 < sText.Length && sText[i + 1] == '"') { AppendField(sbField, '"'); i++; }
                            else bQuoted = false;
                        }
                        else
                        {
                            // A line break inside quotes becomes one space, with CRLF taken as one
                            // break.
                            if (c == '\r' && i + 1 < sText.Length && sText[i + 1] == '\n') i++;
                            AppendField(sbField, c == '\r' || c == '\n' ? ' ' : c);
                        }
                        continue;
                    }
                }
                // A quote opens a quoted field only as the field's first character; in the middle
                // of a field it is kept as text.
                if (c == '"' && !bFieldStarted) { bQuoted = true; bFieldStarted = true; continue; }
                if (c == chDelimiter || c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < sText.Length && sText[i + 1] == '\n') i++;
                    // Fields past nMaxColumns are parsed but not kept.
                    if (fields.Count < nMaxColumns) fields.Add(sbField.ToString());
                    sbField.Length = 0;
                    bFieldStarted = false;
                    if (c != chDelimiter)
                    {
                        // A record made of one empty field, that is a blank line, is skipped and
                        // does not count towards nMaxRecords.
                        if (fields.Count > 1 || fields[0].Length > 0) records.Add(fields.ToArray());
                        fields.Clear();
                    }
                    continue;
                }
                bFieldStarted = true;
                AppendField(sbField, c < 0x20 && c != '\t' ? ' ' : c); //control characters other than tab are shown as a space
            }
            return records;
        }

        static void AppendField(StringBuilder sbField, char c)
        {
            // Characters beyond 1000 per field are dropped, while parsing continues to the end of
            // the field.
            if (sbField.Length < MAX_CSV_FIELD_CHARS) sbField.Append(c);
        }

        /// <summary>The delimiter that most often yields a consistent number of at least two columns over the first lines.</summary>
        static char DetectDelimiter(string sText)
        {
            // Candidates are tried in this order, and a later one must score strictly higher to
            // win. Ties therefore go to the earlier one, and ',' is the result when no candidate
            // yields any record of two or more fields.
            char[] candidates = new char[] { ',', ';', '\t', '|' };
            char chBest = ',';
            int nBestScore = 0;
            foreach (char chCandidate in candidates)
            {
                // Only the first 20 records are sampled, with up to 1000 fields counted per
                // record.
                List<string[]> sample = ParseCsv(sText, chCandidate, 20, MAX_CSV_FIELD_CHARS);
                Dictionary<int, int> counts = new Dictionary<int, int>();
                int nTypical = 0;
                foreach (string[] fields in sample)
                {
                    // The score is how many sampled records share the most common field count,
                    // ignoring single-field records. For example, ten lines "a;b;c" give ';' a
                    // score of 10 and ',' a score of 0.
                    if (fields.Length < 2) continue;
                    int nCount;
                    counts.TryGetValue(fields.Length, out nCount);
                    counts[fields.Length] = ++nCount;
                    if (nCount > nTypical) nTypical = nCount;
                }
                if (nTypical > nBestScore) { nBestScore = nTypical; chBest = chCandidate; }
            }
            return chBest;
        }

        static bool IsNumber(string sValue)
        {
            double d;
            // Accepts lengths 1..39 in the invariant culture, allowing a sign, a decimal point,
            // group separators and an exponent. "-1,234.5" and "1e5" count as numbers; "12%" and
            // "" do not.
            return sValue.Length > 0 && sValue.Length < 40 && Double.TryParse(sValue.Trim(), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>Lays the source lines out on one page and aspect fits the page into the size.</summary>
        static Image RenderPage(List<string> Lines, TextFileKind Kind, int nMaxWidth, int nMaxHeight)
        {
            // The FontKit lives for one render and is disposed once the bitmap is drawn.
            using (FontKit kit = new FontKit())
            {
                // Both builders return lines positioned in page points, which the drawing below
                // scales.
                List<PageLine> onPage = Kind == TextFileKind.Markdown ? new MarkdownLayout(kit).Build(Lines) : BuildMonoPage(kit, Lines, Kind);

                // The page is scaled uniformly to fit. A 300×300 request gives min(300/612,
                // 300/792) ≈ 0.379, so the image is 232×300 pixels.
                double dScale = Math.Min(nMaxWidth / PAGE_WIDTH, nMaxHeight / PAGE_HEIGHT);
                int nWidth = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int)Math.Round(PAGE_WIDTH * dScale)));
                int nHeight = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int)Math.Round(PAGE_HEIGHT * dScale)));

                // The returned bitmap passes to the caller. It is disposed here only if drawing
                // throws, and the exception then reaches GetPreviewImage.
                Bitmap bitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
                try
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        g.SmoothingMode = SmoothingMode.None;
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        // Text is clipped at the right margin, 576 points from the left edge, so
                        // cut rows do not spill into it.
                        foreach (PageLine line in onPage) DrawPageLine(g, kit, line, (float)dScale, (float)((PAGE_WIDTH - PAGE_MARGIN) * dScale));
                        using (Pen pen = new Pen(Color.FromArgb(190, 193, 198), 1))
                            g.DrawRectangle(pen, 0, 0, nWidth - 1, nHeight - 1);
                    }
                    return bitmap;
                }
                catch
                {
                    bitmap.Dispose();
                    throw;
                }
            }
        }

        static void DrawPageLine(Graphics g, FontKit Kit, PageLine Line, float fScale, float fClipRight)
        {
            // Drawing order is code background, rule, quote bar, then text, so text sits on top of
            // its background.
            if (Line.HasBack)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(244, 245, 247)))
                    g.FillRectangle(brush, (float)(Line.BackLeft * fScale), (float)(Line.Y * fScale), (float)(Line.BackWidth * fScale), (float)(Line.Height * fScale));
            }
            // A rule line draws only a horizontal line across the text width at its vertical
            // middle.
            if (Line.Rule)
            {
                using (Pen pen = new Pen(Color.FromArgb(190, 193, 198), 1))
                    g.DrawLine(pen, (float)(36 * fScale), (float)((Line.Y + Line.Height / 2) * fScale), (float)((PAGE_WIDTH - PAGE_MARGIN) * fScale), (float)((Line.Y + Line.Height / 2) * fScale));
                return;
            }
            if (Line.QuoteBar)
            {
                // The quote bar is 2 points wide and 8 points left of the text, and it is at least
                // 1 pixel wide at any scale.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, 203, 208)))
                    g.FillRectangle(brush, (float)((Line.X - 8) * fScale), (float)(Line.Y * fScale), Math.Max(1, (float)(2 * fScale)), (float)(Line.Height * fScale));
            }
            float fTextSize = (float)(Line.Size * fScale);
            // At an em below 0.3 pixels nothing is drawn, not even a bar.
            if (fTextSize < MIN_PREVIEW_GREEK_PIXELS) return;
            float fTop = (float)((Line.Y + (Line.Height - Line.Size * 1.15) / 2) * fScale);

            // Save and Restore keep this line's clip from reaching the next line.
            GraphicsState state = g.Save();
            try
            {
                g.SetClip(new RectangleF(0, 0, fClipRight, (float)g.VisibleClipBounds.Height), CombineMode.Intersect);
                // The list marker is drawn on its own at MarkerX and does not advance the text
                // position.
                if (Line.Marker != null)
                    DrawRun(g, Kit, Line.Marker, InkColor, false, false, Line.Mono, fTextSize, (float)(Line.MarkerX * fScale), fTop);
                // Runs are placed one after another, each advancing by the width DrawRun returns.
                float fX = (float)(Line.X * fScale);
                foreach (PageRun run in Line.Runs)
                    fX += DrawRun(g, Kit, run.Text, run.Color, run.Bold, run.Italic, Line.Mono, fTextSize, fX, fTop);
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>Draws one run after its leading spaces and returns its width. Below the text threshold a light bar stands in for the glyphs.</summary>
        static float DrawRun(Graphics g, FontKit Kit, string sText, Color Ink, bool bBold, bool bItalic, bool bMono, float fEm, float fX, float fTop)
        {
            if (String.IsNullOrEmpty(sText)) return 0;
            // Widths are measured at the 100-pixel reference em and scaled linearly, so a run 600
            // units wide at the reference is 60 pixels at a 10-pixel em.
            float fWidth = Kit.Width(sText, bMono, bBold, bItalic) * fEm / FontKit.REFERENCE_EM;
            int i = 0;
            while (i < sText.Length && sText[i] == ' ') i++;
            // A run made only of spaces draws nothing but still takes its width.
            if (i == sText.Length) return fWidth;
            // Leading spaces are not drawn. Their measured width becomes an x offset, so
            // indentation keeps the width the layout measured.
            float fLeft = Kit.Width(sText.Substring(0, i), bMono, bBold, bItalic) * fEm / FontKit.REFERENCE_EM;
            if (fEm < MIN_PREVIEW_TEXT_PIXELS)
            {
                // For greeked bars, uncoloured text gets a fixed light grey. Coloured text is
                // mixed one part ink to two parts white, so (31, 78, 158) becomes (180, 196, 222).
                Color greek = Ink == InkColor ? Color.FromArgb(175, 178, 184) : Color.FromArgb((Ink.R + 510) / 3, (Ink.G + 510) / 3, (Ink.B + 510) / 3);
                using (SolidBrush brush = new SolidBrush(greek))
                    g.FillRectangle(brush, fX + fLeft, fTop + fEm * MIN_PREVIEW_GREEK_PIXELS, Math.Max(1, fWidth - fLeft), Math.Max(1, fEm * 0.5f));
            }
            else using (SolidBrush brush = new SolidBrush(Ink))
                g.DrawString(sText.Substring(i), Kit.Real(bMono, bBold, bItalic, fEm), brush, fX + fLeft, fTop, Kit.Format);
            return fWidth;
        }

        static List<PageLine> BuildMonoPage(FontKit Kit, List<string> Lines, TextFileKind Kind)
        {
            List<PageLine> onPage = new List<PageLine>();
            // The column count comes from the mono advance at 9 points. If the advance were 55
            // units at the reference em, a column would be 4.95 points and the page would hold
            // floor(540 / 4.95) = 109 columns. There are never fewer than 10.
            double dColumnWidth = Kit.MonoAdvance * MONO_POINTS / FontKit.REFERENCE_EM;
            int nColumns = Math.Max(10, (int)Math.Floor(TEXT_WIDTH / dColumnWidth));
            double dLine = MONO_POINTS * MONO_LINE_FACTOR;
            double y = PAGE_MARGIN;
            // One XmlState serves all rows, so XML constructs that span lines keep their
            // colouring.
            XmlState xmlState = new XmlState();
            foreach (string sLine in Lines)
            {
                //only plain text is wrapped; other kinds are cut at the right edge
                List<string> rows = Kind == TextFileKind.PlainText ? WrapMono(sLine, nColumns) : new List<string> { sLine };
                foreach (string sRow in rows)
                {
                    // Layout stops at the first row that would end past the bottom margin, and
                    // later lines are never laid out.
                    if (y + dLine > PAGE_HEIGHT - PAGE_MARGIN) return onPage;
                    PageLine line = new PageLine { X = PAGE_MARGIN, Y = y, Height = dLine, Size = MONO_POINTS, Mono = true };
                    // JSON and XML rows are tokenized whole before cutting, so the XML state
                    // reflects the full row even when only part of it is visible.
                    if (Kind == TextFileKind.Json) AddColoredRuns(line, sRow, TokenizeJson(sRow), nColumns);
                    else if (Kind == TextFileKind.Xml) AddColoredRuns(line, sRow, TokenizeXml(sRow, xmlState), nColumns);
                    else if (sRow.Length > 0) line.Runs.Add(new PageRun { Text = sRow.Length > nColumns ? sRow.Substring(0, nColumns) : sRow });
                    onPage.Add(line);
                    y += dLine;
                }
            }
            return onPage;
        }

        static void AddColoredRuns(PageLine Line, string sRow, List<Run> Runs, int nColumns)
        {
            foreach (Run run in Runs)
            {
                // Runs arrive in ascending Start order, so the first one starting at or past the
                // last column ends the row; a run straddling that column is shortened.
                if (run.Start >= nColumns) return;
                int nLength = Math.Min(run.Length, nColumns - run.Start);
                Line.Runs.Add(new PageRun { Text = sRow.Substring(run.Start, nLength), Color = TokenColor(run.Kind), Italic = run.Kind == TokenKind.Comment });
            }
        }

        /// <summary>Hard wraps at the column count, breaking at the last space when there is one.</summary>
        static List<string> WrapMono(string sLine, int nColumns)
        {
            List<string> rows = new List<string>();
            int i = 0;
            // Rows are cut while more than nColumns characters remain. LastIndexOf searches
            // backwards from position i + nColumns over nColumns + 1 characters, covering
            // positions i to i + nColumns.
            while (sLine.Length - i > nColumns)
            {
                int nBreak = sLine.LastIndexOf(' ', i + nColumns, nColumns + 1);
                // A space at i itself would give an empty row, so only a later one is used, and
                // the space is consumed. With 10 columns, "hello big world" breaks at the space at
                // 9 into "hello big" and "world". With no space, the row is cut at exactly
                // nColumns.
                if (nBreak > i) { rows.Add(sLine.Substring(i, nBreak - i).TrimEnd()); i = nBreak + 1; }
                else { rows.Add(sLine.Substring(i, nColumns)); i += nColumns; }
            }
            // An empty line still returns one empty row.
            rows.Add(sLine.Substring(i));
            return rows;
        }

        /// <summary>Draws the records as a table. Column widths come from the first records; a mostly non-numeric first row is drawn as a bold header on a tinted band, numbers are right aligned.</summary>
        static Image RenderGrid(List<string[]> Records, int nMaxWidth, int nMaxHeight)
        {
            using (FontKit kit = new FontKit())
            {
                // nCols is the widest record; shorter records leave their trailing cells empty.
                int nRows = Records.Count;
                int nCols = 0;
                foreach (string[] fields in Records) nCols = Math.Max(nCols, fields.Length);
                int nNonEmptyHeader = 0, nNumHeader = 0;
                // The header check looks at the first record and ignores blank cells.
                // "id,name,price" has 0 of 3 cells numeric and becomes a header. "1,apple,2.5" has
                // 2 of 3 and does not, since 4 is not less than 3.
                if (Records.Count > 0) { foreach (string sField in Records[0]) { if (sField.Trim().Length == 0) continue; nNonEmptyHeader++; if (IsNumber(sField)) nNumHeader++; } }
                bool bMixed = nNonEmptyHeader > 0 && nNumHeader * 2 < nNonEmptyHeader; //header when fewer than half of its cells are numbers

                //column boundaries, each column clamped between the minimum and maximum width
                double[] edges = new double[nCols + 1];
                for (int c = 0; c < nCols; c++)
                {
                    double dWidth = 0;
                    for (int r = 0; r < Math.Min(nRows, GRID_SIZING_RECORDS); r++)
                        if (c < Records[r].Length) dWidth = Math.Max(dWidth, kit.Points(Records[r][c], false, bMixed && r == 0, false, GRID_FONT_POINTS));
                    // Each column is its widest measured cell plus 8 points, bold for the header,
                    // clamped to 36..220 points. A 20-point cell gives 36, a 150-point cell 158
                    // and a 300-point cell 220.
                    edges[c + 1] = edges[c] + Math.Max(GRID_MIN_COLUMN_POINTS, Math.Min(GRID_MAX_COLUMN_POINTS, dWidth + 8));
                }
                // Both region sides are clamped: the width to 40..792 points and the height, 15
                // points per row, to 20..792.
                double dRegionWidth = Math.Max(Math.Min(edges[nCols], MAX_REGION_POINTS), 40);
                double dRegionHeight = Math.Max(Math.Min(nRows * GRID_ROW_POINTS, MAX_REGION_POINTS), 20);
                // The smaller side is grown until width/height lies in 0.55..2.4, leaving blank
                // space instead of a strip-shaped image. Three 36-point columns and 200 rows give
                // 108 × 792, and 108 < 0.55 × 792, so the width becomes 435.6. Ten 220-point
                // columns and 2 rows give 792 × 30, so the height becomes 330.
                if (dRegionWidth > MAX_ASPECT * dRegionHeight) dRegionHeight = dRegionWidth / MAX_ASPECT;
                else if (dRegionWidth < MIN_ASPECT * dRegionHeight) dRegionWidth = dRegionHeight * MIN_ASPECT;
                // Columns or rows beyond the clamped region fall outside the bitmap, and the loops
                // below skip anything that starts past its edges.
                double dScale = Math.Min(nMaxWidth / dRegionWidth, nMaxHeight / dRegionHeight);
                int nPixelWidth = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int)Math.Round(dRegionWidth * dScale)));
                int nPixelHeight = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int)Math.Round(dRegionHeight * dScale)));

                Bitmap bitmap = new Bitmap(nPixelWidth, nPixelHeight, PixelFormat.Format32bppArgb);
                try
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.White);
                        g.SmoothingMode = SmoothingMode.None;
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        float fRowHeight = (float)(GRID_ROW_POINTS * dScale);
                        float fEm = (float)(GRID_FONT_POINTS * dScale);
                        // The header band covers the first row across the whole width.
                        if (bMixed) using (SolidBrush brush = new SolidBrush(Color.FromArgb(221, 229, 241)))
                            g.FillRectangle(brush, 0, 0, nPixelWidth, fRowHeight); //header band
                        using (Pen pen = new Pen(Color.FromArgb(218, 220, 224), 1))
                        {
                            // Draws vertical lines at every column edge and horizontal lines at
                            // every row boundary that lies inside the image.
                            for (int c = 0; c <= nCols; c++) { float fX = (float)(edges[c] * dScale); if (fX <= nPixelWidth) g.DrawLine(pen, fX, 0, fX, nPixelHeight); }
                            for (int r = 0; r <= nRows; r++) { float fY = r * fRowHeight; if (fY <= nPixelHeight) g.DrawLine(pen, 0, fY, nPixelWidth, fY); }
                        }
                        // Rows are drawn while their top is inside the image, and cells while
                        // their left edge is; empty cells are skipped.
                        for (int r = 0; r < nRows && r * fRowHeight < nPixelHeight; r++)
                        {
                            for (int c = 0; c < Records[r].Length && edges[c] * dScale < nPixelWidth; c++)
                            {
                                string sCell = Records[r][c];
                                if (sCell.Length == 0) continue;
                                // Numbers are right aligned, except in a header row, which is bold
                                // and left aligned.
                                DrawGridCell(g, kit, sCell, bMixed && r == 0, IsNumber(sCell) && !(bMixed && r == 0), new RectangleF((float)(edges[c] * dScale), r * fRowHeight, (float)((edges[c + 1] - edges[c]) * dScale), fRowHeight), fEm);
                            }
                        }
                        using (Pen pen = new Pen(Color.FromArgb(190, 193, 198), 1))
                            g.DrawRectangle(pen, 0, 0, nPixelWidth - 1, nPixelHeight - 1);
                    }
                    return bitmap;
                }
                catch
                {
                    bitmap.Dispose();
                    throw;
                }
            }
        }

        static void DrawGridCell(Graphics g, FontKit Kit, string sCell, bool bBold, bool bRight, RectangleF Cell, float fEm)
        {
            // Nothing is drawn for cells with an em below 0.3 pixels or with no width.
            if (fEm < MIN_PREVIEW_GREEK_PIXELS || Cell.Width <= 0) return;
            // Text is padded a quarter em from the cell edge: the left edge, or the right edge for
            // right-aligned numbers.
            float fPad = fEm * 0.25f;
            float fCellWidth = Kit.Width(sCell, false, bBold, false) * fEm / FontKit.REFERENCE_EM;
            float fX = bRight ? Cell.Right - fPad - fCellWidth : Cell.X + fPad;
            // Vertical centring works as in DrawPageLine, with a box 1.15 em tall inside the row.
            float fY = Cell.Y + (Cell.Height - fEm * 1.15f) / 2;
            GraphicsState state = g.Save();
            try
            {
                // The clip is the cell interior inset by one pixel, so long text is cut at its
                // column and does not cover the grid lines; Save and Restore undo the clip after
                // the cell.
                g.SetClip(new RectangleF(Cell.X + 1, Cell.Y + 1, Math.Max(0, Cell.Width - 1), Math.Max(0, Cell.Height - 1)), CombineMode.Intersect);
                if (fEm < MIN_PREVIEW_TEXT_PIXELS)
                {
                    Color greek = Color.FromArgb(175, 178, 184);
                    using (SolidBrush brush = new SolidBrush(greek))
                        g.FillRectangle(brush, fX, fY + fEm * MIN_PREVIEW_GREEK_PIXELS, Math.Max(1, fCellWidth), Math.Max(1, fEm * 0.5f));
                }
                else using (SolidBrush brush = new SolidBrush(InkColor))
                    g.DrawString(sCell, Kit.Real(false, bBold, false, fEm), brush, fX, fY, Kit.Format);
            }
            finally
            {
                g.Restore(state);
            }
        }

        //-- text layout and metrics -------------------------------------------------

        /// <summary>Built in points and scaled at draw time.</summary>
        sealed class PageRun { public string Text; public Color Color = InkColor; public bool Bold, Italic; }
        /// <summary>
        /// One laid-out line in page points, with the origin at the top left. Y is its top, Height
        /// the line pitch, Size the font size and X where the text starts. Marker and MarkerX hold
        /// a list marker for the first row of an item. HasBack, BackLeft and BackWidth paint a code
        /// background, QuoteBar adds the quote bar, and Rule makes the line a horizontal rule only.
        /// </summary>
        sealed class PageLine
        {
            public double X, Y, Height, Size;
            public bool Mono, HasBack;
            public double BackLeft, BackWidth;
            public string Marker;
            public double MarkerX;
            public bool QuoteBar, Rule;
            public readonly List<PageRun> Runs = new List<PageRun>();
        }

        /// <summary>Fonts, cached per style and size, a measuring surface and the string format used for drawing.</summary>
        sealed class FontKit : IDisposable
        {
            /// <summary>
            /// Text is measured once at a 100-pixel font and scaled linearly to any em. Fonts are
            /// created in pixel units, so em sizes and pixels agree.
            /// </summary>
            public const float REFERENCE_EM = 100;
            readonly FontFamily _mono;
            readonly bool _ownsMono;
            readonly Bitmap _measureBitmap;
            readonly Graphics _measure;
            /// <summary>
            /// _reference holds one 100-pixel font per style key, _real one drawing font per style
            /// and size, and _widths measured widths by style and text.
            /// </summary>
            readonly Dictionary<int, Font> _reference = new Dictionary<int, Font>();
            readonly Dictionary<long, Font> _real = new Dictionary<long, Font>();
            readonly Dictionary<string, float> _widths = new Dictionary<string, float>();
            public readonly StringFormat Format;
            public readonly float MonoAdvance;

            public FontKit()
            {
                // The FontFamily constructor throws ArgumentException when the family is not
                // installed, and the generic monospace family then serves. _ownsMono records that
                // only the family created here is disposed.
                try { _mono = new FontFamily("Consolas"); _ownsMono = true; }
                catch (ArgumentException) { _mono = FontFamily.GenericMonospace; }
                // A typographic format without wrapping or clipping. Trailing spaces are included
                // in measured widths, so a run ending in spaces advances the next run by them.
                Format = new StringFormat(StringFormat.GenericTypographic);
                Format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                _measureBitmap = new Bitmap(1, 1);
                _measure = Graphics.FromImage(_measureBitmap);
                _measure.TextRenderingHint = TextRenderingHint.AntiAlias;
                // The average advance of 20 'M' characters at the reference em. A zero or negative
                // result falls back to 60 units.
                MonoAdvance = _measure.MeasureString(new string('M', 20), Reference(true, false, false), PointF.Empty, Format).Width / 20f;
                if (MonoAdvance <= 0) MonoAdvance = REFERENCE_EM * 0.6f;
            }

            public void Dispose()
            {
                // Disposes every cached font, the format, the measuring surface and, if owned, the
                // mono family; the kit cannot be used afterwards.
                foreach (Font font in _reference.Values) font.Dispose();
                foreach (Font font in _real.Values) font.Dispose();
                _reference.Clear();
                _real.Clear();
                Format.Dispose();
                _measure.Dispose();
                _measureBitmap.Dispose();
                if (_ownsMono) _mono.Dispose();
            }

            static FontStyle StyleOf(bool bBold, bool bItalic)
            {
                return (bBold ? FontStyle.Bold : FontStyle.Regular) | (bItalic ? FontStyle.Italic : FontStyle.Regular);
            }

            Font Create(bool bMono, bool bBold, bool bItalic, float fEm)
            {
                FontFamily family = bMono ? _mono : FontFamily.GenericSansSerif;
                FontStyle style = StyleOf(bBold, bItalic);
                // A style the family lacks falls back to regular, for example an italic request
                // for a family without italic.
                if (!family.IsStyleAvailable(style)) style = FontStyle.Regular;
                return new Font(family, fEm, style, GraphicsUnit.Pixel);
            }

            Font Reference(bool bMono, bool bBold, bool bItalic)
            {
                // Three bits: 1 for mono, 2 for bold, 4 for italic.
                int nKey = (bMono ? 1 : 0) | (bBold ? 2 : 0) | (bItalic ? 4 : 0);
                Font font;
                if (!_reference.TryGetValue(nKey, out font)) { font = Create(bMono, bBold, bItalic, REFERENCE_EM); _reference[nKey] = font; }
                return font;
            }

            public Font Real(bool bMono, bool bBold, bool bItalic, float fEm)
            {
                // The same style bits, plus the em rounded to tenths of a pixel and shifted past
                // them. fEm 12.34 with bold gives (123 << 3) | 2 = 986, and sizes that round to
                // the same tenth share one font.
                long nKey = (bMono ? 1 : 0) | (bBold ? 2 : 0) | (bItalic ? 4 : 0) | ((long)Math.Round(fEm * 10) << 3);
                Font font;
                if (!_real.TryGetValue(nKey, out font)) { font = Create(bMono, bBold, bItalic, fEm); _real[nKey] = font; }
                return font;
            }

            /// <summary>Width at the reference em, cached per style and string.</summary>
            public float Width(string sText, bool bMono, bool bBold, bool bItalic)
            {
                // Mono width is the length times the advance, with no measuring, so every
                // character counts as wide as the 'M' average.
                if (bMono) return sText.Length * MonoAdvance;
                // The prefix separates styles: "b-" for bold, "-i" for italic and "--" for
                // regular, followed by the text.
                string sKey = (bBold ? "b" : "-") + (bItalic ? "i" : "-") + sText;
                float width;
                if (!_widths.TryGetValue(sKey, out width))
                {
                    width = _measure.MeasureString(sText, Reference(false, bBold, bItalic), PointF.Empty, Format).Width;
                    // The cache stops growing at 20000 entries, after which new strings are
                    // measured on every call.
                    if (_widths.Count < 20000) _widths[sKey] = width;
                }
                return width;
            }

            public double Points(string sText, bool bMono, bool bBold, bool bItalic, double fPoints)
            {
                // Converts to points at the given size, so 600 reference units at 11 points is 66
                // points.
                return Width(sText, bMono, bBold, bItalic) * fPoints / REFERENCE_EM;
            }
        }

        /// <summary>Simple Markdown layout: headings, rules, quotes, list items, code blocks and wrapped paragraphs, stopping when the page is full.</summary>
        sealed class MarkdownLayout
        {
            /// <summary>
            /// Heading sizes relative to the 10-point body: level 1 is 20 points and level 6 is 10.
            /// </summary>
            static readonly double[] HeadingScale = new double[] { 2.0, 1.6, 1.3, 1.15, 1.05, 1.0 };
            readonly FontKit _kit;
            readonly int _codeColumns;
            /// <summary>
            /// _page collects the output, and _paragraph holds the trimmed lines of the open
            /// paragraph until a block boundary flushes them. _y is the next free position in
            /// points, and _full stops the build once anything fails to fit.
            /// </summary>
            readonly List<PageLine> _page = new List<PageLine>();
            readonly List<string> _paragraph = new List<string>();
            double _y = PAGE_MARGIN;
            bool _full;

            public MarkdownLayout(FontKit Kit)
            {
                _kit = Kit;
                double dDigits = MONO_POINTS / FontKit.REFERENCE_EM;
                // Code columns fill the text width less 8 points, matching text drawn 4 points in
                // from its background. Each column is MonoAdvance × 9 / 100 points.
                _codeColumns = Math.Max(10, (int)Math.Floor((TEXT_WIDTH - 8) / (Kit.MonoAdvance * dDigits)));
            }

            public List<PageLine> Build(List<string> Lines)
            {
                // bInCode tracks an open fence, and sFence holds its first three characters.
                // bCanBeCode allows an indented code line only at the start, after a blank line or
                // after a fence.
                bool bInCode = false, bCanBeCode = true;
                string sFence = "";
                foreach (string raw in Lines)
                {
                    if (_full) break;
                    // Trailing whitespace is dropped for classification, but code lines keep the
                    // raw text.
                    string sLine = raw.TrimEnd();
                    string sTrimmed = sLine.TrimStart();
                    int nIndent = sLine.Length - sTrimmed.Length;
                    if (bInCode)
                    {
                        // A fence closes only with the same three characters it opened with, so
                        // ~~~ does not close a ``` block. Leading spaces before the closing fence
                        // are allowed.
                        if (sTrimmed.StartsWith(sFence, StringComparison.Ordinal)) bInCode = false;
                        else AddCode(raw);
                        continue;
                    }
                    // Anything after the three fence characters, such as a language name, is
                    // ignored.
                    if (sTrimmed.StartsWith("```", StringComparison.Ordinal) || sTrimmed.StartsWith("~~~", StringComparison.Ordinal))
                    {
                        FlushParagraph();
                        bInCode = true;
                        sFence = sTrimmed.Substring(0, 3);
                        bCanBeCode = true;
                        continue;
                    }
                    if (sTrimmed.Length == 0) { FlushParagraph(); bCanBeCode = true; continue; }
                    // Four characters are removed from the raw line before it is shown as code.
                    if (nIndent >= 4 & bCanBeCode && _paragraph.Count == 0) { AddCode(raw.Substring(4)); continue; } //an indented line is code only after a blank line or a fence
                    bCanBeCode = false;

                    // Block checks run in order: heading, rule, quote, list, then paragraph. Rule
                    // comes before list, so "- - -" and "***" draw a line instead of a list item.
                    int nLevel = HeadingLevel(sTrimmed);
                    if (nLevel > 0) { FlushParagraph(); AddHeading(sTrimmed, nLevel); continue; }
                    if (IsRule(sTrimmed)) { FlushParagraph(); AddRule(); continue; }
                    // sTrimmed is not empty here, because blank lines were handled above.
                    if (sTrimmed[0] == '>') { FlushParagraph(); AddQuote(sTrimmed); continue; }
                    string sMarker, sItem;
                    if (ListMarker(sTrimmed, out sMarker, out sItem)) { FlushParagraph(); AddListItem(sMarker, sItem, nIndent); continue; }
                    // Anything else continues the current paragraph.
                    _paragraph.Add(sTrimmed);
                }
                // A paragraph still open at the end of the input is laid out too.
                FlushParagraph();
                return _page;
            }

            /// <summary>An ATX heading, one to six '#' followed by a space or the end of the line.</summary>
            static int HeadingLevel(string sTrimmed)
            {
                int n = 0;
                while (n < sTrimmed.Length && sTrimmed[n] == '#') n++;
                // "### A" gives 3; "#Title" and "#######" give 0.
                return n >= 1 && n <= 6 && (n == sTrimmed.Length || sTrimmed[n] == ' ') ? n : 0;
            }

            /// <summary>A thematic break: three or more same sign (dash, asterisk, underscore) and nothing else.</summary>
            static bool IsRule(string sTrimmed)
            {
                char ch = sTrimmed[0];
                if (ch != '-' && ch != '*' && ch != '_') return false;
                int n = 0;
                foreach (char c in sTrimmed)
                {
                    if (c == ch) n++;
                    else if (c != ' ') return false;
                }
                // "- - -" and "___" count as rules; "--" and "-- x" do not.
                return n >= 3;
            }

            /// <summary>"- x" (dash, asterisk or plus), "3. x" or "3) x"; a space must follow the marker.</summary>
            static bool ListMarker(string sTrimmed, out string sMarker, out string sItem)
            {
                sMarker = sItem = null;
                // Bullet markers are all shown as "•" (U+2022).
                if (sTrimmed.Length >= 2 && (sTrimmed[0] == '-' || sTrimmed[0] == '*' || sTrimmed[0] == '+') && sTrimmed[1] == ' ')
                {
                    sMarker = "\u2022";
                    sItem = sTrimmed.Substring(2).Trim();
                    return true;
                }
                int nDigits = 0;
                while (nDigits < sTrimmed.Length && nDigits < 9 && Char.IsDigit(sTrimmed[nDigits])) nDigits++;
                // Up to nine digits, then '.' or ')' and a space. "12. x" gives marker "12." and
                // item "x", and "3) x" gives "3)".
                if (nDigits > 0 && nDigits + 1 < sTrimmed.Length && (sTrimmed[nDigits] == '.' || sTrimmed[nDigits] == ')') && sTrimmed[nDigits + 1] == ' ')
                {
                    sMarker = sTrimmed.Substring(0, nDigits + 1);
                    sItem = sTrimmed.Substring(nDigits + 2).Trim();
                    return true;
                }
                return false;
            }

            /// <summary>Strips double emphasis signs and backticks, and reduces links and images to their text.
            /// A lone underscore (snake_case) is not emphasis.</summary>
            static string CleanInline(string sText)
            {
                StringBuilder sb = new StringBuilder(sText.Length);
                for (int i = 0; i < sText.Length; i++)
                {
                    char c = sText[i];
                    // Paired "**" and "__" are removed wherever they occur, while a single '*' or
                    // '_' is kept.
                    if ((c == '*' && i + 1 < sText.Length && sText[i + 1] == '*') || (c == '_' && i + 1 < sText.Length && sText[i + 1] == '_')) { i++; continue; }
                    if (c == '`') continue;
                    bool bImage = c == '!' && i + 1 < sText.Length && sText[i + 1] == '[';
                    if ((c == '[' || bImage))
                    {
                        int nStart = bImage ? i + 1 : i;
                        int nClose = sText.IndexOf(']', nStart + 1);
                        // A link "[text](url)" or an image "![alt](src)" is replaced by its
                        // bracketed text, and a bracket without a following "(...)" is copied as
                        // is. Example: "See **[docs](x)** `a_b`" becomes "See docs a_b".
                        if (nClose > nStart && nClose + 1 < sText.Length && sText[nClose + 1] == '(')
                        {
                            int nParen = sText.IndexOf(')', nClose + 2);
                            if (nParen > nClose)
                            {
                                sb.Append(sText, nStart + 1, nClose - nStart - 1);
                                i = nParen;
                                continue;
                            }
                        }
                    }
                    sb.Append(c);
                }
                return sb.ToString();
            }

            double Width(string sText, bool bBold, double dSize) { return _kit.Points(sText, false, bBold, false, dSize); }

            /// <summary>Words to width lines. A word wider than a line is broken into pieces that fit.</summary>
            List<string> Wrap(string sText, double dMaxWidth, bool bBold, double dSize)
            {
                List<string> lines = new List<string>();
                // A space counts as at least a quarter of the font size wide, even if it measures
                // narrower.
                double dSpace = Math.Max(Width(" ", bBold, dSize), dSize * 0.25);
                StringBuilder sbLine = new StringBuilder();
                double dLine = 0;
                foreach (string sWord in sText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string w = sWord;
                    double dWidth = Width(w, bBold, dSize);
                    // Greedy fill: a word that would push the line past the width starts a new
                    // line.
                    if (sbLine.Length > 0 && dLine + dSpace + dWidth > dMaxWidth)
                    {
                        lines.Add(sbLine.ToString());
                        sbLine.Length = 0;
                        dLine = 0;
                    }
                    // A word wider than a whole line is cut into pieces. Each piece keeps as many
                    // leading characters as fit, at least one, and always leaves at least one for
                    // the rest. The last piece then starts a fresh line.
                    while (dWidth > dMaxWidth && w.Length > 1)
                    {
                        int nKeep = 1;
                        while (nKeep < w.Length - 1 && Width(w.Substring(0, nKeep + 1), bBold, dSize) <= dMaxWidth) nKeep++;
                        if (sbLine.Length > 0) { lines.Add(sbLine.ToString()); sbLine.Length = 0; }
                        lines.Add(w.Substring(0, nKeep));
                        w = w.Substring(nKeep);
                        dWidth = Width(w, bBold, dSize);
                        dLine = 0;
                    }
                    if (sbLine.Length > 0) { sbLine.Append(' '); dLine += dSpace; }
                    sbLine.Append(w);
                    dLine += dWidth;
                }
                if (sbLine.Length > 0) lines.Add(sbLine.ToString());
                return lines;
            }

            /// <summary>Lays pre wrapped rows down; returns false and raises the page full flag as soon as one no longer fits.</summary>
            bool AddRows(List<string> Rows, double dX, double dSize, bool bBold, string sMarker, double dMarkerX, bool bQuoteBar)
            {
                // Line pitch is 1.3 times the size: 13 points for body text and 26 for a level 1
                // heading.
                double dLine = dSize * 1.3;
                bool bFirst = true;
                foreach (string row in Rows)
                {
                    // Rows already added stay on the page, and the flag makes Build stop before
                    // its next source line.
                    if (_y + dLine > PAGE_HEIGHT - PAGE_MARGIN) { _full = true; return false; }
                    PageLine line = new PageLine { X = dX, Y = _y, Height = dLine, Size = dSize, QuoteBar = bQuoteBar };
                    line.Runs.Add(new PageRun { Text = row, Bold = bBold });
                    // Only the first row of a wrapped item carries the marker; continuation rows
                    // are just indented.
                    if (bFirst && sMarker != null) { line.Marker = sMarker; line.MarkerX = dMarkerX; }
                    _page.Add(line);
                    _y += dLine;
                    bFirst = false;
                }
                return true;
            }

            void FlushParagraph()
            {
                if (_paragraph.Count == 0) return;
                // The lines of a paragraph are joined with single spaces, so source line breaks
                // inside a paragraph do not show.
                string sText = CleanInline(String.Join(" ", _paragraph));
                _paragraph.Clear();
                AddRows(Wrap(sText, TEXT_WIDTH, false, BODY_POINTS), PAGE_MARGIN, BODY_POINTS, false, null, 0, false);
                _y += 4; //gap after every paragraph
            }

            void AddHeading(string sTrimmed, int nLevel)
            {
                // Leading and closing hashes are removed, so "## Title ##" becomes "Title".
                string sText = CleanInline(sTrimmed.Substring(nLevel).Trim().TrimEnd('#').Trim());
                double dSize = BODY_POINTS * HeadingScale[nLevel - 1];
                if (_page.Count > 0) _y += dSize * 0.5; //space above a heading that follows other content
                AddRows(Wrap(sText, TEXT_WIDTH, true, dSize), PAGE_MARGIN, dSize, true, null, 0, false);
                _y += 3;
            }

            void AddRule()
            {
                // A rule takes 8 points, and if they do not fit the page is marked full.
                if (_y + 8 > PAGE_HEIGHT - PAGE_MARGIN) { _full = true; return; }
                _page.Add(new PageLine { X = PAGE_MARGIN, Y = _y, Height = 8, Size = BODY_POINTS, Rule = true });
                _y += 8;
            }

            void AddQuote(string sTrimmed)
            {
                // All leading '>' and spaces are stripped, so a nested quote "> > x" shows at one
                // level. An empty quote line adds nothing.
                string sText = sTrimmed.TrimStart('>', ' ');
                if (sText.Length == 0) return;
                AddRows(Wrap(CleanInline(sText), TEXT_WIDTH - 14, false, BODY_POINTS), PAGE_MARGIN + 14, BODY_POINTS, false, null, 0, true); //the bar is drawn 8 points left of the quoted text
            }

            void AddListItem(string sMarker, string sItem, int nIndent)
            {
                // Every two characters of indent nest one level, up to three levels of 14 points
                // each. An indent of 4 puts the marker at 64 and the text at 78, wrapped to 612 −
                // 36 − 78 = 498 points.
                int nDepth = Math.Min(nIndent / 2, 3);
                double dMarkerX = PAGE_MARGIN + nDepth * 14; //the list marker
                double dItemX = dMarkerX + 14; //the text after it
                AddRows(Wrap(CleanInline(sItem), PAGE_WIDTH - PAGE_MARGIN - dItemX, false, BODY_POINTS), dItemX, BODY_POINTS, false, sMarker, dMarkerX, false);
            }

            void AddCode(string sCode)
            {
                // Code lines are not wrapped. Each source line takes one row, cut at _codeColumns
                // characters.
                double dLine = MONO_POINTS * MONO_LINE_FACTOR;
                if (_y + dLine > PAGE_HEIGHT - PAGE_MARGIN) { _full = true; return; }
                PageLine line = new PageLine { X = PAGE_MARGIN + 4, Y = _y, Height = dLine, Size = MONO_POINTS, Mono = true, HasBack = true, BackLeft = PAGE_MARGIN, BackWidth = TEXT_WIDTH }; //background across the full text width
                // An empty code line gets no run, but its row keeps the background.
                if (sCode.Length > 0) line.Runs.Add(new PageRun { Text = sCode.Length > _codeColumns ? sCode.Substring(0, _codeColumns) : sCode });
                _page.Add(line);
                _y += dLine;
            }
        }
    }
}
