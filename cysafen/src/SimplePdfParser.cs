/*
 * Renders the first page of a PDF, given as a byte array, into a small preview bitmap.
 * GetPreviewImage checks the signature and size and builds a PdfDocument, which scans the raw
 * bytes for "N G obj" headers and trailers, parses each object with PdfLexer, unpacks object
 * streams and finds the first page with its inherited attributes. PdfPageRenderer then decodes
 * that page's content through the document's filter chain and interprets text, XObject form and
 * image operators onto a GDI+ bitmap, using PdfFontInfo for fonts, PdfColorSpace for colours and
 * PdfImageDecoder for pictures. Two budgets run through one render: the document's decode budget,
 * charged by every stream decode, font table and image allocation, and the renderer's draw budget,
 * whose exhaustion also ends the operator loop. Any exception thrown while rendering is caught and
 * turned into a null image with an error message.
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
using System.Runtime.InteropServices;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// A small, dependency-free PDF reader that renders the first page of an uploaded PDF as a
    /// preview image.
    ///
    /// It reads indirect objects, object streams and cross-reference stream trailers, decodes
    /// Flate/ASCIIHex/ASCII85 streams (with PNG predictors), follows XObject forms and shows text
    /// with a substitute typeface where the font's encoding is known; glyphs with no reliable text
    /// meaning show as short greyed word-underlines sized by the font's advance widths. JPEG,
    /// CCITT Group 4 and raw sample images (with soft masks) are drawn. Encrypted files get no
    /// preview.
    ///
    /// Every stream decode, allocation and drawn area is charged against a budget, so a crafted
    /// file cannot request gigabytes of memory or burn unbounded CPU. Failures never affect the
    /// upload -- the caller simply stores no preview.
    /// </summary>
    public static class SimplePdfParser
    {
        // Shared limits.
        public const int MAX_PDF_BYTES = 64 * 1024 * 1024;
        /// <summary>
        /// The counter behind this cap is a renderer field, so nested forms add to the same total
        /// as the page itself, and exhausting the draw budget also forces the counter to this
        /// value.
        /// </summary>
        const int MAX_CONTENT_OPERATORS  = 250000;  // one page's content stream, including forms
        const int MAX_FORM_DEPTH         = 6;       // nested XObject forms
        const int MAX_GSTATE_DEPTH       = 256;     // q/Q nesting
        /// <summary>
        /// Each array or dictionary level adds one to the lexer's depth; going past this throws
        /// InvalidDataException, which the callers catch.
        /// </summary>
        const int MAX_OBJECT_NESTING     = 64;      // lexer recursion on hostile arrays
        /// <summary>
        /// Checked against the Width and Height entries before any pixel memory is allocated: 36
        /// million pixels, so a 6000 x 6000 image is the largest square accepted.
        /// </summary>
        const long MAX_IMAGE_PIXELS      = 6000L * 6000L;
        /// <summary>
        /// Per-stream ceiling for Flate and ASCII85 output; the limit actually passed is the lesser
        /// of this and whatever remains of the document's decode budget.
        /// </summary>
        const int MAX_DECODED_STREAM_BYTES = 192 * 1024 * 1024;
        /// <summary>
        /// Starting value of PdfDocument._lDecodeBudget, which every raw stream length, decoded
        /// output, font table entry and image allocation is charged against.
        /// </summary>
        const long MAX_TOTAL_DECODE_BYTES = 512L * 1024 * 1024;
        /// <summary>
        /// The requested preview box is clamped to this many pixels on each side before rendering
        /// starts.
        /// </summary>
        const int MAX_PREVIEW_PIXELS     = 4096;      // output size ceiling
        /// <summary>
        /// The draw budget is this many times the bitmap area, with MIN_DRAW_BUDGET_PIXELS as its
        /// floor: an 800 x 600 preview may draw 64 x 480000 = 30.72 million pixels, while a 100 x
        /// 100 one gets the 4 million floor.
        /// </summary>
        const double DRAW_BUDGET_PAGE_AREAS = 64;
        const double MIN_DRAW_BUDGET_PIXELS = 4000000;
        /// <summary>
        /// Text whose glyph height falls below 5 pixels is drawn as grey word bars rather than
        /// letters.
        /// </summary>
        const double MIN_DRAWN_TEXT_PIXELS  = 5;
        /// <summary>
        /// Below half a pixel a text run is not drawn at all, neither as letters nor as bars.
        /// </summary>
        const double MIN_GREEKED_TEXT_PIXELS = 0.5;

        public static bool LooksLikePdf(byte[] Bytes)
        {
            // The spec allows up to 1024 bytes of leading junk before %PDF-.
            if (Bytes == null || Bytes.Length < 5)
            {
                return false;
            }
            // The signature may start at offset 0 to 1023, and the Length - 5 bound keeps Bytes[i
            // + 4] inside the array; a 5-byte array is checked at offset 0 only.
            int iLast = Math.Min(Bytes.Length - 5, 1023);
            for (int i = 0; i <= iLast; i++)
            {
                // Bytes are compared with char literals, so the match is an exact, case-sensitive
                // ASCII "%PDF-".
                if (Bytes[i] == '%' && Bytes[i + 1] == 'P' && Bytes[i + 2] == 'D' && Bytes[i + 3] == 'F' && Bytes[i + 4] == '-')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Renders page 1 within the given bounds, fit inside that box. The caller owns the image and must dispose it.</summary>
        public static Image GetPreviewImage(byte[] PdfBytes, int nMaxWidth, int nMaxHeight, out string sError)
        {
            // Cleared up front so that every return path, the successful one included, leaves a
            // defined message.
            sError = "";

            if (PdfBytes == null || PdfBytes.Length == 0)
            {
                sError = "No PDF data was supplied.";
                return null;
            }
            if (!LooksLikePdf(PdfBytes))
            {
                sError = "The supplied data is not a PDF (missing '%PDF-' signature).";
                return null;
            }
            if (PdfBytes.Length > MAX_PDF_BYTES)
            {
                sError = "The PDF is too large to preview (" + PdfBytes.Length + " bytes).";
                return null;
            }

            // Zero or negative requests become 1 and oversized ones become MAX_PREVIEW_PIXELS, so
            // the renderer's scale factor is always finite and positive.
            nMaxWidth = Math.Max(1, Math.Min(nMaxWidth, MAX_PREVIEW_PIXELS));
            nMaxHeight = Math.Max(1, Math.Min(nMaxHeight, MAX_PREVIEW_PIXELS));

            try
            {
                // The constructor scans the whole file and loads object streams, so malformed
                // structure can surface here, and the catch below handles it like any other
                // failure.
                PdfDocument Doc = new PdfDocument(PdfBytes);

                // Checked before the page lookup because the constructor skips object streams for
                // encrypted files, whose stream data this reader has no way to decrypt.
                if (Doc.IsEncrypted)
                {
                    sError = "The PDF is encrypted.";
                    return null;
                }

                PdfDict Page = Doc.GetFirstPage();
                if (Page == null)
                {
                    sError = "No pages were found in the PDF.";
                    return null;
                }

                // RenderPreview fills sError itself, including the case where the page contains
                // nothing it can draw.
                return PdfPageRenderer.RenderPreview(Doc, Page, nMaxWidth, nMaxHeight, out sError);
            }
            catch (Exception ex)
            {
                // Defence in depth: hostile number literals, malformed CMaps/images and surprising
                // geometry must end as "no preview", never escape into the upload form.
                sError = "Could not render PDF preview: " + ex.Message;
                // The Exception catch also covers errors from GDI+, such as an image stream it
                // cannot decode.
                return null;
            }
        }

        /// <summary>
        /// Saturating double-to-int conversion: NaN gives 0, values beyond the int range clamp to
        /// its ends, and everything else truncates toward zero, so 3e10 gives int.MaxValue and -1.7
        /// gives -1.
        /// </summary>
        static int ToInt(double d)
        {
            if (double.IsNaN(d))
            {
                return 0;
            }
            if (d >= int.MaxValue)
            {
                return int.MaxValue;
            }
            if (d <= int.MinValue)
            {
                return int.MinValue;
            }
            return (int)d;
        }

        static bool IsHex(byte b) { return (b >= '0' && b <= '9') || (b >= 'a' && b <= 'f') || (b >= 'A' && b <= 'F'); }

        /// <summary>
        /// Assumes the caller has already checked IsHex; any other byte falls through to the
        /// uppercase branch and produces a meaningless value.
        /// </summary>
        static int HexValue(byte b)
        {
            if (b >= '0' && b <= '9')
            {
                return b - '0';
            }
            if (b >= 'a' && b <= 'f')
            {
                return b - 'a' + 10;
            }
            return b - 'A' + 10;
        }

        // Boyer is needless here: patterns are tiny and files are a few MB.
        static int IndexOf(byte[] Data, string sPattern, int iStart, int iEnd)
        {
            // Searches Data[iStart, iEnd) and returns the first full match or -1; the whole
            // pattern must fit before iEnd, and bytes are compared with the pattern's chars, so
            // only ASCII patterns work.
            int nLength = sPattern.Length;
            byte B0 = (byte)sPattern[0];
            for (int i = Math.Max(0, iStart); i <= iEnd - nLength; i++)
            {
                if (Data[i] != B0)
                {
                    continue;
                }
                int j = 1;
                for (; j < nLength && Data[i + j] == sPattern[j]; j++)
                {
                }
                if (j == nLength)
                {
                    return i;
                }
            }
            return -1;
        }

        static bool MatchesAt(byte[] Data, int i, string sPattern)
        {
            // Out-of-range positions, including a pattern that would run past the end, return
            // false instead of throwing, so callers can probe at any index.
            if (i < 0 || i + sPattern.Length > Data.Length)
            {
                return false;
            }
            for (int j = 0; j < sPattern.Length; j++)
            {
                if (Data[i + j] != sPattern[j])
                {
                    return false;
                }
            }
            return true;
        }

        // Scanner,lexer,and document model

        private sealed class PdfName
        {
            /// <summary>
            /// The name without its leading slash, with #xx escapes already turned into single
            /// characters.
            /// </summary>
            public readonly string Value;
            public PdfName(string sValue) { Value = sValue; }
            public override string ToString() { return "/" + Value; }
        }

        private sealed class PdfString
        {
            /// <summary>
            /// Raw string bytes after literal or hex escapes are resolved; no text encoding has
            /// been applied yet.
            /// </summary>
            public readonly byte[] Bytes;
            public PdfString(byte[] Bytes) { this.Bytes = Bytes; }
        }

        private sealed class PdfRef
        {
            /// <summary>
            /// Gen is parsed and kept, but PdfDocument.Resolve looks objects up by Num alone.
            /// </summary>
            public readonly int Num;
            public readonly int Gen;
            public PdfRef(int nNum, int nGen) { Num = nNum; Gen = nGen; }
        }

        private sealed class PdfOperator
        {
            /// <summary>
            /// Holds any bare keyword the lexer does not turn into a number, boolean or null, such
            /// as content operators or "endobj".
            /// </summary>
            public readonly string Name;
            public PdfOperator(string sName) { Name = sName; }
            public override string ToString() { return Name; }
        }

        private sealed class PdfDict : Dictionary<string, object>
        {
            /// <summary>
            /// Keys are compared ordinally, so name lookups are exact and case-sensitive. Equality
            /// on the dictionary itself is by reference, which is what the page-tree visited sets
            /// and the renderer's font cache rely on.
            /// </summary>
            public PdfDict() : base(StringComparer.Ordinal) { }
        }

        private sealed class PdfStream
        {
            /// <summary>
            /// Offset and Length locate the still-encoded data inside Source; the bytes are only
            /// copied out when DecodeStream runs.
            /// </summary>
            public readonly PdfDict Dict;
            public readonly byte[] Source; // the whole document -- never copied per stream
            public readonly int Offset;
            public readonly int Length;
            public PdfStream(PdfDict Dict, byte[] Source, int nOffset, int nLength)
            {
                this.Dict = Dict;
                this.Source = Source;
                this.Offset = nOffset;
                this.Length = nLength;
            }
        }

        // lexer

        private sealed class PdfLexer
        {
            /// <summary>
            /// The three sentinels are unique objects compared by reference, so no parsed value can
            /// be mistaken for them; only EndOfData is public, and callers use IsSentinel to screen
            /// out the other two.
            /// </summary>
            public static readonly object EndOfData = new object();
            static readonly object ArrayEnd = new object();
            static readonly object DictEnd = new object();

            readonly byte[] _data;
            readonly int _end;
            /// <summary>
            /// Public so callers can resume a byte scan after an object (ScanObjects), test for a
            /// following keyword, or skip inline image data.
            /// </summary>
            public int Pos;

            public PdfLexer(byte[] Data, int nStart, int nEnd)
            {
                _data = Data;
                // Clamped to the buffer so that an end beyond the data can never index past the
                // array.
                _end = Math.Min(nEnd, Data.Length);
                Pos = nStart;
            }

            /// <summary>
            /// The PDF whitespace set: NUL, tab, line feed, form feed, carriage return and space.
            /// </summary>
            public static bool IsWhite(byte b) { return b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32; }

            public static bool IsDelimiter(byte b)
            {
                return b == '(' || b == ')' || b == '<' || b == '>' || b == '[' || b == ']' || b == '{' || b == '}' || b == '/' || b == '%';
            }

            public static bool IsSentinel(object o) { return o == EndOfData || o == ArrayEnd || o == DictEnd; }

            public void SkipWhiteAndComments()
            {
                // A comment runs to the end of its line; the line-end byte itself is then consumed
                // by the whitespace branch on the next pass.
                while (Pos < _end)
                {
                    byte b = _data[Pos];
                    if (IsWhite(b))
                    {
                        Pos++;
                    }
                    else if (b == '%')
                    {
                        while (Pos < _end && _data[Pos] != '\n' && _data[Pos] != '\r')
                        {
                            Pos++;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            /// <returns>
            /// A PdfDict / PdfName / PdfString / PdfRef / double / bool / null,
            /// a PdfOperator for content-stream keywords (when AllowRefs is false), or EndOfData.
            /// </returns>
            public object ReadObject(bool bAllowRefs) { return ReadObject(bAllowRefs, 0); }

            /// <summary>
            /// nDepth rises by one per nested array or dictionary, so a hostile "[[[[..." throws
            /// instead of exhausting the call stack.
            /// </summary>
            object ReadObject(bool bAllowRefs, int nDepth)
            {
                if (nDepth > MAX_OBJECT_NESTING)
                {
                    throw new InvalidDataException("PDF objects are nested too deeply.");
                }
                // Stray closing parentheses and braces are skipped.
                while (true)
                {
                    // Skipping stray ')', '{' and '}' is also what keeps the lexer moving: they
                    // are delimiters, so the token loop below would read an empty token at them
                    // without advancing Pos and return the same empty operator forever.
                    SkipWhiteAndComments();
                    if (Pos >= _end)
                    {
                        return EndOfData;
                    }
                    byte Stray = _data[Pos];
                    if (Stray != ')' && Stray != '{' && Stray != '}')
                    {
                        break;
                    }
                    Pos++;
                }

                byte B = _data[Pos];
                switch (B)
                {
                    case (byte)'/':
                        return ReadName();
                    case (byte)'(':
                        return ReadLiteralString();
                    case (byte)'[':
                        {
                            Pos++;
                            List<object> Items = new List<object>();
                            while (true)
                            {
                                object o = ReadObject(bAllowRefs, nDepth + 1);
                                // An array ends at ']' or at end of data; a stray '>>' read inside
                                // it returns DictEnd and is dropped instead of closing the array.
                                if (o == ArrayEnd || o == EndOfData)
                                {
                                    break;
                                }
                                if (o != DictEnd)
                                {
                                    Items.Add(o);
                                }
                            }
                            return Items;
                        }
                    case (byte)']':
                        Pos++;
                        return ArrayEnd;
                    case (byte)'<':
                        // "<<" opens a dictionary and a single '<' opens a hex string; both
                        // consume their opening bytes in their own readers.
                        if (Pos + 1 < _end && _data[Pos + 1] == '<')
                        {
                            Pos += 2;
                            return ReadDictionaryBody(bAllowRefs, nDepth);
                        }
                        return ReadHexString();
                    // A lone '>' and ">>" both yield DictEnd, so a dictionary closed with a single
                    // '>' still terminates.
                    case (byte)'>':
                        Pos++;
                        if (Pos < _end && _data[Pos] == '>')
                        {
                            Pos++;
                        }
                        return DictEnd;
                    default:
                        break;
                }

                // Number, keyword, or regular token.
                int iStart = Pos;
                // The token runs to the next whitespace or delimiter, so "12/Name" yields the
                // token "12" and leaves Pos at the slash.
                while (Pos < _end && !IsWhite(_data[Pos]) && !IsDelimiter(_data[Pos]))
                {
                    Pos++;
                }
                string sToken = Encoding.ASCII.GetString(_data, iStart, Pos - iStart);

                double dNumber;
                if (TryParseNumber(sToken, out dNumber))
                {
                    // References are only tried after an unsigned integer and only when bAllowRefs
                    // is set; content streams and object-stream headers pass false, so there "12 0
                    // R" stays two numbers followed by an R operator.
                    if (bAllowRefs && IsUnsignedInteger(sToken))
                    {
                        object RefValue = TryReadReferenceTail(sToken);
                        if (RefValue != null)
                        {
                            return RefValue;
                        }
                    }
                    // Every PDF number, integer or real, comes back as a double; callers convert
                    // with ToInt when they need an int.
                    return dNumber;
                }
                // Keywords are matched exactly; "True" or "NULL" falls through to the operator
                // case below.
                if (sToken == "true")
                {
                    return true;
                }
                if (sToken == "false")
                {
                    return false;
                }
                if (sToken == "null")
                {
                    return null;
                }
                // Any other keyword is returned as an operator carrying its spelling.
                return new PdfOperator(sToken);
            }

            // After "12" a reference reads as "12 0 R"; back off cleanly when it is not.
            object TryReadReferenceTail(string sNum)
            {
                // Pos is saved so that any failed match restores it: after "12", the input "0 R"
                // yields PdfRef(12, 0), while "0 obj" rewinds and 12 comes back as a plain number.
                int iMark = Pos;
                SkipWhiteAndComments();
                int iGenStart = Pos;
                while (Pos < _end && _data[Pos] >= '0' && _data[Pos] <= '9')
                {
                    Pos++;
                }
                int nGenDigits = Pos - iGenStart;
                // A generation followed by anything other than whitespace or a delimiter, as in
                // "12 0x", is not a reference.
                bool bGenBroken = Pos < _end && !IsWhite(_data[Pos]) && !IsDelimiter(_data[Pos]);
                if (nGenDigits > 0 && nGenDigits <= 10 && !bGenBroken)
                {
                    string sGen = Encoding.ASCII.GetString(_data, iGenStart, nGenDigits);
                    SkipWhiteAndComments();
                    int nNum, nGen;
                    // R must be followed by whitespace, a delimiter or end of data, so "12 0 RG"
                    // is not taken as a reference. int.TryParse rejects values past int.MaxValue,
                    // and such a token stays a number.
                    if (Pos < _end && _data[Pos] == 'R' && (Pos + 1 >= _end || IsWhite(_data[Pos + 1]) || IsDelimiter(_data[Pos + 1])) && int.TryParse(sNum, NumberStyles.None, CultureInfo.InvariantCulture, out nNum) && int.TryParse(sGen, NumberStyles.None, CultureInfo.InvariantCulture, out nGen))
                    {
                        Pos++;
                        return new PdfRef(nNum, nGen);
                    }
                }
                Pos = iMark;
                return null;
            }

            static bool TryParseNumber(string sToken, out double dNumber)
            {
                // Only tokens starting with a sign, a dot or a digit are tried. The style flags
                // allow neither exponents nor group separators, so "-.5" gives -0.5, while "1e5"
                // or "--5" fails and is returned as an operator.
                dNumber = 0;
                if (sToken.Length == 0)
                {
                    return false;
                }
                char C0 = sToken[0];
                if (C0 != '+' && C0 != '-' && C0 != '.' && (C0 < '0' || C0 > '9'))
                {
                    return false;
                }
                // Malformed tokens must read as 0, never throw a FormatException into the cleanup path.
                return double.TryParse(sToken, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dNumber);
            }

            static bool IsUnsignedInteger(string sToken)
            {
                // Used to decide whether a reference tail is worth trying: "12" qualifies, while
                // "12.0", "+12" and "" do not.
                for (int i = 0; i < sToken.Length; i++)
                {
                    if (sToken[i] < '0' || sToken[i] > '9')
                    {
                        return false;
                    }
                }
                return sToken.Length > 0;
            }

            PdfDict ReadDictionaryBody(bool bAllowRefs, int nDepth)
            {
                // Keys must be names; anything else in key position is skipped and the next object
                // is tried as a key. A missing close at end of data returns the entries read so
                // far, and a repeated key keeps its last value.
                PdfDict Dict = new PdfDict();
                while (true)
                {
                    object vKey = ReadObject(bAllowRefs, nDepth + 1);
                    if (vKey == DictEnd || vKey == EndOfData)
                    {
                        break;
                    }
                    PdfName Key = vKey as PdfName;
                    if (Key == null)
                    {
                        continue; // tolerate junk between entries
                    }
                    object vValue = ReadObject(bAllowRefs, nDepth + 1);
                    if (vValue == DictEnd || vValue == EndOfData)
                    {
                        break;
                    }
                    // A value of ']' is dropped, and the key is left out of the dictionary.
                    if (vValue != ArrayEnd)
                    {
                        Dict[Key.Value] = vValue;
                    }
                }
                return Dict;
            }

            PdfName ReadName()
            {
                Pos++; // '/'
                StringBuilder sb = new StringBuilder();
                while (Pos < _end)
                {
                    byte B = _data[Pos];
                    if (IsWhite(B) || IsDelimiter(B))
                    {
                        break;
                    }
                    // A '#' needs two hex digits to become one character, so "/A#20B" reads as "A
                    // B"; a '#' without them is kept literally.
                    if (B == '#' && Pos + 2 < _end && IsHex(_data[Pos + 1]) && IsHex(_data[Pos + 2]))
                    {
                        sb.Append((char)(HexValue(_data[Pos + 1]) * 16 + HexValue(_data[Pos + 2])));
                        Pos += 3;
                    }
                    else
                    {
                        // Bytes become chars 0 to 255 one for one, so a name with high bytes keeps
                        // one character per byte.
                        sb.Append((char)B);
                        Pos++;
                    }
                }
                return new PdfName(sb.ToString());
            }

            PdfString ReadLiteralString()
            {
                Pos++; // '('
                List<byte> Out = new List<byte>();
                // Unescaped parentheses nest: "(a(b)c)" yields the bytes "a(b)c", and only the
                // matching close ends the string. An unterminated string consumes everything to
                // the end of the data.
                int nDepth = 1;
                while (Pos < _end)
                {
                    byte B = _data[Pos++];
                    if (B == '(')
                    {
                        nDepth++;
                        Out.Add(B);
                    }
                    else if (B == ')')
                    {
                        nDepth--;
                        if (nDepth == 0)
                        {
                            break;
                        }
                        Out.Add(B);
                    }
                    else if (B == '\\')
                    {
                        if (Pos >= _end)
                        {
                            // A backslash as the very last byte ends the string and contributes
                            // nothing.
                            break;
                        }
                        byte E = _data[Pos++];
                        switch (E)
                        {
                            case (byte)'n':
                                Out.Add(10);
                                break;
                            case (byte)'r':
                                Out.Add(13);
                                break;
                            case (byte)'t':
                                Out.Add(9);
                                break;
                            case (byte)'b':
                                Out.Add(8);
                                break;
                            case (byte)'f':
                                Out.Add(12);
                                break;
                            case (byte)'(':
                            case (byte)')':
                            case (byte)'\\':
                                Out.Add(E);
                                break;
                            case (byte)'\r':
                                if (Pos < _end && _data[Pos] == '\n')
                                {
                                    Pos++;
                                }
                                break; // line continuation
                            case (byte)'\n':
                                break; // line continuation
                            default:
                                if (E >= '0' && E <= '7')
                                {
                                    // An octal escape has at most three digits.
                                    int nOct = E - '0';
                                    // "\101" gives byte 65 and "\0053" gives byte 5 followed by
                                    // the character '3'; the & 0xFF keeps an over-range escape
                                    // such as "\777" (511) to a single byte, 255.
                                    for (int k = 0; k < 2 && Pos < _end && _data[Pos] >= '0' && _data[Pos] <= '7'; k++)
                                    {
                                        nOct = nOct * 8 + (_data[Pos++] - '0');
                                    }
                                    Out.Add((byte)(nOct & 0xFF));
                                }
                                else
                                {
                                    // An unknown escape drops the backslash and keeps the
                                    // character, so "\q" reads as "q".
                                    Out.Add(E);
                                }
                                break;
                        }
                    }
                    else
                    {
                        Out.Add(B);
                    }
                }
                return new PdfString(Out.ToArray());
            }

            PdfString ReadHexString()
            {
                // Whitespace and any other non-hex bytes are ignored, so "<4A 4>" yields 0x4A,
                // 0x40.
                Pos++; // '<'
                List<byte> Out = new List<byte>();
                int nHigh = -1;
                while (Pos < _end)
                {
                    byte B = _data[Pos++];
                    if (B == '>')
                    {
                        break;
                    }
                    if (!IsHex(B))
                    {
                        continue;
                    }
                    int nValue = HexValue(B);
                    if (nHigh < 0)
                    {
                        nHigh = nValue;
                    }
                    else
                    {
                        Out.Add((byte)(nHigh * 16 + nValue));
                        nHigh = -1;
                    }
                }
                if (nHigh >= 0)
                {
                    Out.Add((byte)(nHigh * 16)); // odd last digit is the high nibble
                }
                return new PdfString(Out.ToArray());
            }

            /// <summary>Skips binary image data of an inline image (BI ... ID <data> EI).</summary>
            public void SkipInlineImageData()
            {
                // Pos sits on the single separator byte after ID, so the search begins one byte
                // further. EI must have whitespace before it and whitespace or end of data after
                // it; if no candidate passes, the rest of the content is skipped.
                for (int i = Pos + 1; i + 1 < _end; i++)
                {
                    if (_data[i] == 'E' && _data[i + 1] == 'I' && IsWhite(_data[i - 1]))
                    {
                        bool bAfterOk = (i + 2 >= _end || IsWhite(_data[i + 2]));
                        // Guard against an EI that is really inside uncompressed data.
                        if (bAfterOk && LooksLikeContentAt(i + 2))
                        {
                            Pos = i + 2;
                            return;
                        }
                    }
                }
                Pos = _end;
            }

            bool LooksLikeContentAt(int iStart)
            {
                // Looks at up to 16 bytes after the candidate EI; a candidate at the very end of
                // the data has none to check and is accepted.
                int nLimit = Math.Min(_end, iStart + 16);
                for (int i = iStart; i < nLimit; i++)
                {
                    byte B = _data[i];
                    if (B > 126 || (B < 32 && !IsWhite(B)))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Document objects, streams and filters

        private sealed class PdfDocument
        {
            /// <summary>
            /// Page attributes that a leaf page takes from its nearest ancestor when it lacks them
            /// itself.
            /// </summary>
            static readonly string[] _inheritablePageKeys = new string[] { "Resources", "MediaBox", "CropBox", "Rotate" };

            readonly byte[] _data;
            /// <summary>
            /// Object number to parsed value (PdfDict, PdfStream, List, double, PdfName, PdfString,
            /// bool or null). Generations are ignored, and a later definition of the same number
            /// overwrites an earlier one, so updates appended later in the file take effect.
            /// </summary>
            readonly Dictionary<int, object> _objects = new Dictionary<int, object>();
            /// <summary>
            /// Header offset of the latest top-level definition of each number; LoadObjectStreams
            /// compares these with each object stream's position.
            /// </summary>
            readonly Dictionary<int, int> _topLevelOffsets = new Dictionary<int, int>();
            // Trailer dictionaries, including those of cross-reference streams.
            readonly List<PdfDict> _trailers = new List<PdfDict>();
            /// <summary>
            /// Object streams are collected during the scan and only unpacked after the encryption
            /// check.
            /// </summary>
            readonly List<PdfStream> _objectStreams = new List<PdfStream>();
            /// <summary>
            /// True when any trailer dictionary, including a cross-reference stream dictionary, has
            /// a non-null Encrypt entry.
            /// </summary>
            public bool IsEncrypted { get; private set; }

            // The endstream-keyword fallback must not rescan from each start: the last hit is reused.
            int _iEndstreamSearchFrom = int.MaxValue;
            /// <summary>
            /// Cache for FindStreamEnd's keyword search: where the last search began and where it
            /// found "endstream", or -1 when nothing was found.
            /// </summary>
            int _iEndstreamFound = -1;
            // Absolute cap on bytes produced by stream filters, regardless of the page budget.
            long _lDecodeBudget = MAX_TOTAL_DECODE_BYTES;

            public PdfDocument(byte[] Data)
            {
                // ScanObjects must run first: it fills _trailers for the encryption test and
                // _objectStreams and _topLevelOffsets for LoadObjectStreams.
                _data = Data;
                ScanObjects();
                foreach (PdfDict Trailer in _trailers)
                {
                    object vEncrypt;
                    if (Trailer.TryGetValue("Encrypt", out vEncrypt) && vEncrypt != null)
                    {
                        IsEncrypted = true;
                    }
                }
                if (!IsEncrypted)
                {
                    LoadObjectStreams();
                }
            }

            public bool TrySpendDecodeBudget(long lBytes)
            {
                // Negative requests are refused, and a refused request leaves the budget
                // untouched, so a later, smaller request can still succeed.
                if (lBytes < 0 || lBytes > _lDecodeBudget)
                {
                    return false;
                }
                _lDecodeBudget -= lBytes;
                return true;
            }

            public object Resolve(object o)
            {
                // Follows at most 32 reference hops. An unknown object number becomes null, and a
                // chain still pointing at a reference after 32 hops, such as an object that refers
                // to itself, also resolves to null.
                for (int i = 0; i < 32 && o is PdfRef; i++)
                {
                    object Target;
                    o = _objects.TryGetValue(((PdfRef)o).Num, out Target) ? Target : null;
                }
                return o is PdfRef ? null : o;
            }

            public object Get(PdfDict Dict, string sKey)
            {
                // Every typed getter below goes through here, so a null dictionary, a missing key
                // and an unresolvable reference all read as absent.
                if (Dict == null)
                {
                    return null;
                }
                object Value;
                return Dict.TryGetValue(sKey, out Value) ? Resolve(Value) : null;
            }

            public PdfDict GetDict(PdfDict Dict, string sKey) { return Get(Dict, sKey) as PdfDict; }
            public PdfStream GetStream(PdfDict Dict, string sKey) { return Get(Dict, sKey) as PdfStream; }
            public List<object> GetArray(PdfDict Dict, string sKey) { return Get(Dict, sKey) as List<object>; }

            public string GetName(PdfDict Dict, string sKey) { PdfName Name = Get(Dict, sKey) as PdfName; return Name != null ? Name.Value : null; }

            /// <summary>
            /// A value that is present but not a number, such as a name, falls back to the default
            /// exactly as a missing one does.
            /// </summary>
            public double GetNumber(PdfDict Dict, string sKey, double dDefault) { object o = Get(Dict, sKey); return o is double ? (double)o : dDefault; }

            /// <summary>
            /// Numbers go through ToInt, so an absurd 1e20 saturates to int.MaxValue instead of
            /// wrapping.
            /// </summary>
            public int GetInt(PdfDict Dict, string sKey, int nDefault) { object o = Get(Dict, sKey); return o is double ? ToInt((double)o) : nDefault; }

            /// <summary>
            /// Missing or non-boolean values read as false.
            /// </summary>
            public bool GetBool(PdfDict Dict, string sKey) { object o = Get(Dict, sKey); return o is bool && (bool)o; }

            public double GetArrayNumber(List<object> Array, int nIndex, double dDefault)
            {
                // An index outside the array, or a null array, gives the default rather than
                // throwing.
                if (Array == null || nIndex < 0 || nIndex >= Array.Count)
                {
                    return dDefault;
                }
                object o = Resolve(Array[nIndex]);
                return o is double ? (double)o : dDefault;
            }

            /// <returns>Normalised [x0,y0,x1,y1] from any valid 4-number array, else null.</returns>
            public double[] GetRect(PdfDict Dict, string sKey)
            {
                // Every one of the first four elements must resolve to a number; extra elements
                // are ignored.
                List<object> Array = GetArray(Dict, sKey);
                if (Array == null || Array.Count < 4)
                {
                    return null;
                }
                double[] V = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    object o = Resolve(Array[i]);
                    if (!(o is double))
                    {
                        return null;
                    }
                    V[i] = (double)o;
                }
                // Corners are normalised, so [612 792 0 0] becomes [0 0 612 792].
                double[] Rect = new double[] { Math.Min(V[0], V[2]), Math.Min(V[1], V[3]), Math.Max(V[0], V[2]), Math.Max(V[1], V[3]) };
                // A box less than one unit wide or tall is treated as absent, so the caller falls
                // back to another box instead of dividing by almost zero.
                if (Rect[2] - Rect[0] < 1 || Rect[3] - Rect[1] < 1)
                {
                    return null;
                }
                return Rect;
            }

            public PdfDict GetFirstPage()
            {
                PdfDict Root = null;
                // Trailers are tried from the last one found backwards, so a trailer appended by a
                // later update supplies the Root first.
                for (int i = _trailers.Count - 1; i >= 0 && Root == null; i--)
                {
                    Root = GetDict(_trailers[i], "Root");
                }

                PdfDict Page = null;
                if (Root != null)
                {
                    // The visited set is shared across the whole walk, so a page tree with cycles
                    // or shared subtrees is visited only once per node.
                    Page = FindFirstLeaf(GetDict(Root, "Pages"), 0, new HashSet<PdfDict>());
                }
                if (Page == null)
                {
                    // Linear search for the page with the lowest object number.
                    Page = FindLowestNumberedPage();
                }
                // Both routes return a copy of the page with its inherited attributes filled in,
                // never the shared page object itself.
                return Page == null ? null : WithInheritedAttributes(Page);
            }

            PdfDict FindFirstLeaf(PdfDict Node, int nDepth, HashSet<PdfDict> Visited)
            {
                // Stops on a missing node, excessive depth or a node already seen; Visited.Add
                // fails for a revisit because dictionaries compare by reference.
                if (Node == null || nDepth > MAX_OBJECT_NESTING || !Visited.Add(Node))
                {
                    return null;
                }
                string sType = GetName(Node, "Type");
                List<object> Kids = GetArray(Node, "Kids");
                // A node counts as a page when it is typed Page, or when it has no Kids and is not
                // typed Pages, which tolerates leaves with a missing Type; a Pages node without
                // Kids ends that branch.
                if (sType == "Page" || (Kids == null && sType != "Pages"))
                {
                    return Node;
                }
                if (Kids == null)
                {
                    return null;
                }
                // Kids are searched depth-first in array order, so the first page in reading order
                // wins.
                foreach (object Kid in Kids)
                {
                    PdfDict Found = FindFirstLeaf(Resolve(Kid) as PdfDict, nDepth + 1, Visited);
                    if (Found != null)
                    {
                        return Found;
                    }
                }
                return null;
            }

            PdfDict FindLowestNumberedPage()
            {
                PdfDict Best = null;
                int nBestNumber = int.MaxValue;
                // Scans every loaded object, top-level or from an object stream; because the
                // lowest number is tracked explicitly, the dictionary's enumeration order does not
                // matter.
                foreach (KeyValuePair<int, object> Entry in _objects)
                {
                    PdfDict Dict = Entry.Value as PdfDict;
                    if (Dict != null && Entry.Key < nBestNumber && GetName(Dict, "Type") == "Page")
                    {
                        Best = Dict;
                        nBestNumber = Entry.Key;
                    }
                }
                return Best;
            }

            /// <summary>
            /// Makes inherited page attributes (Resources/MediaBox/...) visible to a leaf page
            /// through a copy of its dictionary: mutating a shared page object would corrupt
            /// the object graph.
            /// </summary>
            PdfDict WithInheritedAttributes(PdfDict Leaf)
            {
                // A shallow copy: the entries are the same objects, so only the copy's own key set
                // may be changed.
                PdfDict Copy = new PdfDict();
                foreach (KeyValuePair<string, object> Entry in Leaf)
                {
                    Copy[Entry.Key] = Entry.Value;
                }
                // Seeding the visited set with the leaf stops a Parent chain that loops back to
                // the page itself.
                HashSet<PdfDict> Visited = new HashSet<PdfDict> { Leaf };
                PdfDict Parent = GetDict(Leaf, "Parent");
                for (int nDepth = 0; Parent != null && nDepth < MAX_OBJECT_NESTING && Visited.Add(Parent); Parent = GetDict(Parent, "Parent"), nDepth++)
                {
                    foreach (string sKey in _inheritablePageKeys)
                    {
                        object Missing;
                        // The nearest ancestor wins, since a key filled from one ancestor is no
                        // longer missing when higher ones are examined. A key present but
                        // resolving to null counts as missing, and copied values stay unresolved,
                        // so references are kept as they were.
                        if (Get(Copy, sKey) == null && Parent.TryGetValue(sKey, out Missing) && Missing != null)
                        {
                            Copy[sKey] = Missing;
                        }
                    }
                }
                return Copy;
            }

            public byte[] GetPageContent(PdfDict Page)
            {
                // Contents may be a single stream or an array of streams; anything else, including
                // a missing entry, yields empty content.
                List<PdfStream> Streams = new List<PdfStream>();
                object vContents = Get(Page, "Contents");
                if (vContents is PdfStream)
                {
                    Streams.Add((PdfStream)vContents);
                }
                else if (vContents is List<object>)
                {
                    foreach (object Item in (List<object>)vContents)
                    {
                        PdfStream Stream = Resolve(Item) as PdfStream;
                        if (Stream != null)
                        {
                            Streams.Add(Stream);
                        }
                    }
                }

                using (MemoryStream Out = new MemoryStream())
                {
                    foreach (PdfStream Stream in Streams)
                    {
                        string sCodec;
                        byte[] Bytes = DecodeStream(Stream, out sCodec);
                        // Streams that fail to decode or end in an image codec are left out, and
                        // the remaining ones are still joined.
                        if (Bytes == null || sCodec != null)
                        {
                            continue;
                        }
                        Out.Write(Bytes, 0, Bytes.Length);
                        // Two streams holding "BT" and "ET" become "BT\nET\n", so a token split
                        // across the stream boundary is separated by the newline.
                        Out.WriteByte(10); // keep multiple content streams token-separated
                    }
                    return Out.ToArray();
                }
            }

            // --- Body scan & cross reference tables -----------------------------------------

            void ScanObjects()
            {
                // Objects are found by scanning the bytes forward for "obj" keywords instead of
                // reading cross-reference offsets, so damaged or missing xref tables do not
                // matter; a header is then read backwards from each match.
                int i = 0;
                int nBack = _data.Length;
                while (i < nBack)
                {
                    byte Ch = _data[i];
                    if (Ch == 'o' && IsKeywordAt(i, "obj"))
                    {
                        int nNum, iHeaderStart;
                        int iNext;
                        // When either step fails, the scan moves on one byte at a time, so a false
                        // "obj" costs nothing beyond that position.
                        if (TryReadObjectHeaderBackward(i, out nNum, out iHeaderStart) &&
                            TryParseIndirectObject(nNum, iHeaderStart, i + 3, out iNext))
                        {
                            // Parse errors inside one object never invalidate the rest of the file.
                            i = Math.Max(iNext, i + 3);
                            continue;
                        }
                    }
                    else if (Ch == 't' && IsKeywordAt(i, "trailer"))
                    {
                        // The trailer dictionary is read with references allowed so that Root and
                        // Encrypt are kept as PdfRef values for Resolve.
                        PdfLexer Lexer = new PdfLexer(_data, i + 7, nBack);
                        object vTrailer = null;
                        try
                        {
                            vTrailer = Lexer.ReadObject(true);
                        }
                        catch (InvalidDataException)
                        {
                            // hostile nesting -- ignore
                        }
                        if (vTrailer is PdfDict)
                        {
                            _trailers.Add((PdfDict)vTrailer);
                            // Jumping past the dictionary keeps its contents from being rescanned;
                            // Math.Max guarantees forward progress even if the lexer read nothing.
                            i = Math.Max(Lexer.Pos, i + 7);
                            continue;
                        }
                    }
                    i++;
                }
            }

            bool IsKeywordAt(int i, string sKeyword)
            {
                // The keyword must be bounded by whitespace, delimiters or the file edges, so the
                // "obj" inside "endobj" is rejected by its preceding 'd'.
                if (!MatchesAt(_data, i, sKeyword))
                {
                    return false;
                }
                if (i > 0 && !PdfLexer.IsWhite(_data[i - 1]) && !PdfLexer.IsDelimiter(_data[i - 1]))
                {
                    return false;
                }
                int iAfter = i + sKeyword.Length;
                if (iAfter < _data.Length && !PdfLexer.IsWhite(_data[iAfter]) && !PdfLexer.IsDelimiter(_data[iAfter]))
                {
                    return false;
                }
                return true;
            }

            /// <summary>Reads "N G " backwards from the "obj" keyword.</summary>
            bool TryReadObjectHeaderBackward(int iObj, out int nNum, out int iHeader)
            {
                // For "\n12 0 obj" the walk passes the space, the generation "0", the space and
                // "12", then stops at the newline: nNum is 12 and iHeader points at the '1'. The
                // generation is checked for shape (1 to 5 digits) but not returned.
                nNum = 0;
                iHeader = iObj;
                int i = iObj - 1;
                int nStop = i;
                for (; i >= 0 && PdfLexer.IsWhite(_data[i]); i--)
                {
                }
                // i equal to nStop means no whitespace was consumed, as in "0obj".
                if (i == nStop)
                {
                    return false; // need whitespace before "obj"
                }
                int nGenEnd = i;
                for (; i >= 0 && _data[i] >= '0' && _data[i] <= '9'; i--)
                {
                }
                // The generation must have between one and five digits.
                if (i == nGenEnd || nGenEnd - i > 5)
                {
                    return false;
                }
                nStop = i;
                for (; i >= 0 && PdfLexer.IsWhite(_data[i]); i--)
                {
                }
                if (i == nStop)
                {
                    return false;
                }
                int nNumEnd = i;
                for (; i >= 0 && _data[i] >= '0' && _data[i] <= '9'; i--)
                {
                }
                // The object number may have up to ten digits and must start at the beginning of
                // the file or right after whitespace or a delimiter, so "x12 0 obj" is rejected.
                if (i == nNumEnd || nNumEnd - i > 10 || (i >= 0 && !PdfLexer.IsWhite(_data[i]) && !PdfLexer.IsDelimiter(_data[i])))
                {
                    return false;
                }
                iHeader = i + 1;
                // int.TryParse rejects ten-digit numbers above int.MaxValue, and such a header is
                // skipped.
                return int.TryParse(Encoding.ASCII.GetString(_data, i + 1, nNumEnd - i), NumberStyles.None, CultureInfo.InvariantCulture, out nNum);
            }

            bool TryParseIndirectObject(int nNum, int iHeader, int iStart, out int iNext)
            {
                iNext = iStart;
                PdfLexer Lexer = new PdfLexer(_data, iStart, _data.Length);
                object o;
                try
                {
                    o = Lexer.ReadObject(true);
                }
                catch (InvalidDataException)
                {
                    return false;
                }
                // A sentinel right after "obj", such as "]" or end of data, means the object
                // cannot be used and the scanner moves on.
                if (PdfLexer.IsSentinel(o))
                {
                    return false;
                }
                if (o is PdfOperator)
                {
                    // Any keyword in value position is stored as a null object.
                    o = null; // "12 0 obj endobj"
                }

                PdfDict Dict = o as PdfDict;
                if (Dict != null)
                {
                    Lexer.SkipWhiteAndComments();
                    // Only a dictionary may be followed by "stream"; any other value is stored
                    // directly.
                    if (IsKeywordAt(Lexer.Pos, "stream"))
                    {
                        int iData = Lexer.Pos + 6;
                        // The end of line after "stream" may be CR, LF or CRLF; each is skipped if
                        // present and the data begins after it.
                        if (iData < _data.Length && _data[iData] == '\r')
                        {
                            iData++;
                        }
                        if (iData < _data.Length && _data[iData] == '\n')
                        {
                            iData++;
                        }
                        int nLength, iAfterEndstream;
                        if (!FindStreamEnd(Dict, iData, out nLength, out iAfterEndstream))
                        {
                            return false;
                        }
                        PdfStream Stream = new PdfStream(Dict, _data, iData, nLength);
                        // The stream records only an offset and length into _data; its bytes are
                        // not copied here.
                        _objects[nNum] = Stream;
                        _topLevelOffsets[nNum] = iHeader;
                        string sType = GetName(Dict, "Type");
                        // Cross-reference stream dictionaries double as trailers because they
                        // carry Root and Encrypt just as a classic trailer does.
                        if (sType == "XRef")
                        {
                            _trailers.Add(Dict);
                        }
                        else if (sType == "ObjStm")
                        {
                            _objectStreams.Add(Stream);
                        }
                        // Scanning resumes after "endstream", so "obj" bytes inside binary stream
                        // data are never mistaken for headers.
                        iNext = iAfterEndstream;
                        return true;
                    }
                }
                _objects[nNum] = o;
                _topLevelOffsets[nNum] = iHeader;
                // Resumes right after the value; the following "endobj" is then passed over by the
                // scanner as a non-match.
                iNext = Lexer.Pos;
                return true;
            }

            /// <summary>Honours /Length when it points at real "endstream"; otherwise searches.</summary>
            bool FindStreamEnd(PdfDict Dict, int iData, out int nLength, out int iAfterEndstream)
            {
                // Returns false only when no "endstream" exists anywhere after iData, and the
                // object is then dropped.
                nLength = 0;
                iAfterEndstream = iData;
                object vLength;
                if (Dict.TryGetValue("Length", out vLength) && vLength is double)
                {
                    double dLen = (double)vLength;
                    // A direct Length is trusted only when it fits inside the file and "endstream"
                    // follows after optional whitespace; a reference value is not a double and
                    // goes straight to the search.
                    if (dLen >= 0 && dLen <= _data.Length - iData)
                    {
                        int nLen = (int)dLen;
                        int iAt = iData + nLen;
                        while (iAt < _data.Length && PdfLexer.IsWhite(_data[iAt]))
                        {
                            iAt++;
                        }
                        if (MatchesAt(_data, iAt, "endstream"))
                        {
                            nLength = nLen;
                            iAfterEndstream = iAt + 9;
                            return true;
                        }
                    }
                }

                // Indirect /Length or a lying dictionary: keyword search, reusing the last hit when it still applies.
                int iEnd;
                // A previous search that began at or before iData and found its hit at or after
                // iData, or found none at all, gives the same answer now. Example: a search from
                // 100 that hit at 5000 serves a stream starting at 300 without rescanning. The
                // initial int.MaxValue forces the first search.
                if (iData >= _iEndstreamSearchFrom && (_iEndstreamFound < 0 || iData <= _iEndstreamFound))
                {
                    iEnd = _iEndstreamFound;
                }
                else
                {
                    iEnd = IndexOf(_data, "endstream", iData, _data.Length);
                    _iEndstreamSearchFrom = iData;
                    _iEndstreamFound = iEnd;
                }
                if (iEnd < 0)
                {
                    return false;
                }
                int nTrailEnd = iEnd;
                // The line end before "endstream" is not stream data: a trailing LF and then a CR
                // are removed, so CRLF, LF and CR all work.
                if (nTrailEnd > iData && _data[nTrailEnd - 1] == '\n')
                {
                    nTrailEnd--;
                }
                if (nTrailEnd > iData && _data[nTrailEnd - 1] == '\r')
                {
                    nTrailEnd--;
                }
                nLength = nTrailEnd - iData;
                // Nine is the length of "endstream".
                iAfterEndstream = iEnd + 9;
                return true;
            }

            void LoadObjectStreams()
            {
                foreach (PdfStream Stream in _objectStreams)
                {
                    string sCodec;
                    byte[] Bytes = DecodeStream(Stream, out sCodec);
                    if (Bytes == null || sCodec != null)
                    {
                        continue;
                    }
                    // N is capped at one million header pairs, and First must point inside the
                    // decoded data, or the stream is skipped.
                    int nCount = Math.Min(GetInt(Stream.Dict, "N", 0), 1000000);
                    int nFirst = GetInt(Stream.Dict, "First", 0);
                    if (nCount <= 0 || nFirst <= 0 || nFirst > Bytes.Length)
                    {
                        continue;
                    }

                    // Header = N pairs of "objnum offset".
                    PdfLexer Header = new PdfLexer(Bytes, 0, nFirst);
                    // The header lexer is bounded by First, so it cannot read into the objects
                    // themselves.
                    List<KeyValuePair<int, int>> HeaderPairs = new List<KeyValuePair<int, int>>();
                    for (int i = 0; i < nCount; i++)
                    {
                        // References are not allowed here, so a pair like "12 0" stays two numbers
                        // instead of being tried as a reference tail.
                        object vNum = Header.ReadObject(false);
                        object vOffset = Header.ReadObject(false);
                        // A malformed pair ends the header; the pairs already read are still used.
                        if (!(vNum is double) || !(vOffset is double))
                        {
                            break;
                        }
                        HeaderPairs.Add(new KeyValuePair<int, int>(ToInt((double)vNum), ToInt((double)vOffset)));
                    }

                    // A top-level object written after this object stream is a later update and wins.
                    foreach (KeyValuePair<int, int> Entry in HeaderPairs)
                    {
                        // An object whose top-level copy sits before this stream, or that has no
                        // top-level copy, takes the version stored here.
                        int nObjectOffset;
                        if (_topLevelOffsets.TryGetValue(Entry.Key, out nObjectOffset) && nObjectOffset > Stream.Offset)
                        {
                            continue;
                        }
                        // Offsets count from First, and an offset at or past the data's end is
                        // skipped.
                        if (Entry.Value < 0 || Entry.Value >= Bytes.Length - nFirst)
                        {
                            continue;
                        }
                        PdfLexer Body = new PdfLexer(Bytes, nFirst + Entry.Value, Bytes.Length);
                        object o;
                        try
                        {
                            o = Body.ReadObject(true);
                        }
                        catch (InvalidDataException)
                        {
                            continue;
                        }
                        // Null values are stored like any other value; only sentinels and bare
                        // keywords are discarded.
                        if (!PdfLexer.IsSentinel(o) && !(o is PdfOperator))
                        {
                            _objects[Entry.Key] = o;
                        }
                    }
                }
            }

            // --- Stream filters ---------------------------------------------------------------

            /// <summary>Applies the /Filter chain. Returns null when a filter cannot be honoured.</summary>
            public byte[] DecodeStream(PdfStream Stream, out string sImageCodec)
            {
                // The raw length is charged before copying, and each filter's output is charged
                // again as it is produced, so a chain of filters costs the sum of its stages.
                sImageCodec = null;
                if (!TrySpendDecodeBudget(Stream.Length))
                {
                    return null;
                }

                // A private copy of just this stream's bytes, so no filter can alter the shared
                // document buffer.
                byte[] Data = new byte[Stream.Length];
                Buffer.BlockCopy(Stream.Source, Stream.Offset, Data, 0, Stream.Length);

                List<string> Filters = new List<string>();
                List<PdfDict> Parms = new List<PdfDict>();
                object vFilter = Get(Stream.Dict, "Filter");
                object vParms = Get(Stream.Dict, "DecodeParms");
                // A single filter name pairs with a single DecodeParms dictionary; an array of
                // filters pairs element by element with a DecodeParms array.
                if (vFilter is PdfName)
                {
                    Filters.Add(((PdfName)vFilter).Value);
                    Parms.Add(vParms as PdfDict);
                }
                else if (vFilter is List<object>)
                {
                    List<object> FilterArray = (List<object>)vFilter;
                    List<object> ParmsArray = vParms as List<object>;
                    for (int i = 0; i < FilterArray.Count; i++)
                    {
                        // One unresolvable filter entry fails the whole stream instead of decoding
                        // it partly.
                        PdfName Name = Resolve(FilterArray[i]) as PdfName;
                        if (Name == null)
                        {
                            return null;
                        }
                        Filters.Add(Name.Value);
                        Parms.Add(ParmsArray != null && i < ParmsArray.Count ? Resolve(ParmsArray[i]) as PdfDict : null);
                    }
                }

                for (int i = 0; i < Filters.Count; i++)
                {
                    switch (Filters[i])
                    {
                        case "FlateDecode":
                        case "Fl":
                            // Inflation stops at the lesser of the per-stream cap and the
                            // remaining budget, and the result is then charged in full.
                            Data = FlateDecode(Data, Math.Min((long)MAX_DECODED_STREAM_BYTES, _lDecodeBudget));
                            if (Data == null || !TrySpendDecodeBudget(Data.Length))
                            {
                                return null;
                            }
                            // PNG predictors undo row filtering after inflation, using this
                            // filter's own DecodeParms.
                            Data = ApplyPredictor(Data, Parms[i]);
                            if (Data == null)
                            {
                                return null;
                            }
                            break;
                        case "ASCIIHexDecode":
                        case "AHx":
                            // The output is at most half the input's size, so it is charged after
                            // decoding.
                            Data = AsciiHexDecode(Data);
                            if (!TrySpendDecodeBudget(Data.Length))
                            {
                                return null;
                            }
                            break;
                        case "ASCII85Decode":
                        case "A85":
                            Data = Ascii85Decode(Data, Math.Min((long)MAX_DECODED_STREAM_BYTES, _lDecodeBudget));
                            if (Data == null || !TrySpendDecodeBudget(Data.Length))
                            {
                                return null;
                            }
                            break;
                        case "DCTDecode":
                        case "DCT":
                            // An image codec's output is not bytes that a later filter could read,
                            // so it must come last in the chain; the data is returned still
                            // encoded, with the codec name.
                            if (i != Filters.Count - 1)
                            {
                                return null; // an image codec must be the last filter
                            }
                            sImageCodec = "DCTDecode";
                            return Data;
                        case "CCITTFaxDecode":
                        case "CCF":
                        case "JBIG2Decode":
                        case "JPXDecode":
                            if (i != Filters.Count - 1)
                            {
                                return null;
                            }
                            sImageCodec = Filters[i];
                            return Data;
                        default:
                            // Unsupported filters such as LZW or RunLength make the whole stream
                            // unavailable.
                            return null;
                    }
                }
                // With no Filter entry, the raw bytes come back unchanged.
                return Data;
            }

            /// <summary>The last filter's /DecodeParms, whether or not the chain has several filters.</summary>
            public PdfDict GetLastFilterParms(PdfStream Stream)
            {
                // DecodeParms parallels Filter; with a single filter a plain dictionary applies.
                object vParms = Get(Stream.Dict, "DecodeParms");
                List<object> ParmsArray = vParms as List<object>;
                if (ParmsArray == null)
                {
                    // With a single filter, DecodeParms is a plain dictionary or absent.
                    return vParms as PdfDict;
                }
                List<object> Filters = Get(Stream.Dict, "Filter") as List<object>;
                // When Filter is a single name, nLast is 0, so the first element of a DecodeParms
                // array is used.
                int nLast = (Filters != null ? Filters.Count : 1) - 1;
                return nLast < 0 || nLast >= ParmsArray.Count ? null : Resolve(ParmsArray[nLast]) as PdfDict;
            }

            static byte[] FlateDecode(byte[] Data, long lMaxBytes)
            {
                // Fewer than two bytes cannot hold a zlib header or deflate data.
                if (Data.Length < 2)
                {
                    return null;
                }
                // Skip the 2-byte zlib header when present; DeflateStream reads raw deflate data.
                int iSkip = 0;
                // A zlib header has compression method 8 in its low nibble, and the two bytes read
                // as a 16-bit number are a multiple of 31: 0x78 0x9C is 30876 = 31 x 996, so two
                // bytes are skipped. Data without such a header is inflated from byte 0.
                if ((Data[0] & 0x0F) == 8 && ((Data[0] << 8) | Data[1]) % 31 == 0)
                {
                    iSkip = 2;
                }
                using (MemoryStream In = new MemoryStream(Data, iSkip, Data.Length - iSkip))
                using (DeflateStream Inflater = new DeflateStream(In, CompressionMode.Decompress))
                using (MemoryStream Out = new MemoryStream())
                {
                    byte[] Buffer = new byte[65536];
                    try
                    {
                        int nRead;
                        while ((nRead = Inflater.Read(Buffer, 0, Buffer.Length)) > 0)
                        {
                            // Checked before writing, so the output never exceeds lMaxBytes; a
                            // bomb returns null rather than a truncated result.
                            if (Out.Length + nRead > lMaxBytes)
                            {
                                // Decompression-bomb guard.
                                return null;
                            }
                            Out.Write(Buffer, 0, nRead);
                        }
                    }
                    catch (InvalidDataException)
                    {
                        // Truncated but mostly valid data is common; keep what decoded.
                        if (Out.Length == 0)
                        {
                            return null;
                        }
                    }
                    return Out.ToArray();
                }
            }

            byte[] ApplyPredictor(byte[] Data, PdfDict Parms)
            {
                // Predictor 1 or a missing entry means no prediction.
                int nPredictor = GetInt(Parms, "Predictor", 1);
                if (nPredictor <= 1)
                {
                    return Data;
                }
                // Values 2 to 9 (the TIFF predictor among them) are not implemented and fail the
                // stream.
                if (nPredictor < 10)
                {
                    return null;
                }

                int nColors = GetInt(Parms, "Colors", 1);
                int nBits = GetInt(Parms, "BitsPerComponent", 8);
                int nColumns = GetInt(Parms, "Columns", 1);
                // Bounds keep the row size arithmetic small and reject nonsense parameters before
                // any allocation.
                if (nColors < 1 || nColors > 32 || nBits < 1 || nBits > 16 || nColumns < 1 || nColumns > 1000000)
                {
                    return null;
                }

                int nBytesPerPixel = Math.Max(1, (nColors * nBits + 7) / 8);
                // For Colors 3, BitsPerComponent 8 and Columns 100, a pixel is 3 bytes and a row
                // 300 bytes, and each encoded row is 301 bytes because of its leading filter-type
                // byte.
                int nRowSize = (int)(((long)nColors * nBits * nColumns + 7) / 8);
                // A trailing partial row is dropped by the integer division.
                int nRows = Data.Length / (nRowSize + 1);
                byte[] Out = new byte[(long)nRows * nRowSize];
                // Starts as zeros, so the first row's "up" neighbours are 0, as PNG specifies.
                byte[] Previous = new byte[nRowSize];

                for (int iRow = 0; iRow < nRows; iRow++)
                {
                    int iSrc = iRow * (nRowSize + 1);
                    // Filter types 1 to 4 are Sub, Up, Average and Paeth; 0 and any unknown type
                    // copy the byte unchanged.
                    int nFilter = Data[iSrc];
                    int iDst = iRow * nRowSize;
                    for (int i = 0; i < nRowSize; i++)
                    {
                        int nCur = Data[iSrc + 1 + i];
                        int nLeft = i >= nBytesPerPixel ? Out[iDst + i - nBytesPerPixel] : 0;
                        int nUp = Previous[i];
                        int nUpLeft = i >= nBytesPerPixel ? Previous[i - nBytesPerPixel] : 0;
                        int nValue;
                        switch (nFilter)
                        {
                            case 1:
                                nValue = nCur + nLeft;
                                break;
                            case 2:
                                nValue = nCur + nUp;
                                break;
                            case 3:
                                // Average uses floor division of the left and up neighbours' sum.
                                nValue = nCur + (nLeft + nUp) / 2;
                                break;
                            case 4:
                                nValue = nCur + PaethPredictor(nLeft, nUp, nUpLeft);
                                break;
                            default:
                                nValue = nCur;
                                break;
                        }
                        // The cast to byte gives the modulo-256 sum that PNG requires.
                        Out[iDst + i] = (byte)nValue;
                    }
                    // The decoded row becomes the "up" row for the next one.
                    Buffer.BlockCopy(Out, iDst, Previous, 0, nRowSize);
                }
                return Out;
            }

            static int PaethPredictor(int a, int b, int c)
            {
                // Picks whichever neighbour is closest to left + up - upper-left, preferring left,
                // then up, then upper-left on ties, as PNG specifies.
                int p = a + b - c;
                int pa = Math.Abs(p - a);
                int pb = Math.Abs(p - b);
                int pc = Math.Abs(p - c);
                if (pa <= pb && pa <= pc)
                {
                    return a;
                }
                return pb <= pc ? b : c;
            }

            static byte[] AsciiHexDecode(byte[] Data)
            {
                // Same rules as a hex string literal: non-hex bytes are skipped, '>' ends the
                // data, and an odd final digit is the high nibble.
                List<byte> Out = new List<byte>(Data.Length / 2);
                int nHigh = -1;
                foreach (byte B in Data)
                {
                    if (B == '>')
                    {
                        break;
                    }
                    if (!IsHex(B))
                    {
                        continue;
                    }
                    int nValue = HexValue(B);
                    if (nHigh < 0)
                    {
                        nHigh = nValue;
                    }
                    else
                    {
                        Out.Add((byte)(nHigh * 16 + nValue));
                        nHigh = -1;
                    }
                }
                if (nHigh >= 0)
                {
                    Out.Add((byte)(nHigh * 16));
                }
                return Out.ToArray();
            }

            static byte[] Ascii85Decode(byte[] Data, long lMaxBytes)
            {
                using (MemoryStream Out = new MemoryStream())
                {
                    int i = 0;
                    // Leading whitespace and an optional "<~" prefix are skipped; '~' ends the
                    // data.
                    while (i < Data.Length && PdfLexer.IsWhite(Data[i]))
                    {
                        i++;
                    }
                    // Skip an optional "<~" prefix.
                    if (i + 1 < Data.Length && Data[i] == '<' && Data[i + 1] == '~')
                    {
                        i += 2;
                    }
                    uint Quad = 0;
                    int nGroup = 0;
                    for (; i < Data.Length; i++)
                    {
                        byte B = Data[i];
                        if (B == '~')
                        {
                            break;
                        }
                        if (PdfLexer.IsWhite(B))
                        {
                            continue;
                        }
                        // The limit is checked before each non-white byte, in steps of a whole
                        // group, so a long run of 'z' characters cannot grow past lMaxBytes.
                        if (Out.Length + 4 > lMaxBytes)
                        {
                            return null; // compression-bomb guard
                        }
                        if (B == 'z' && nGroup == 0)
                        {
                            // 'z' stands for four zero bytes and is honoured only at a group
                            // boundary; elsewhere it falls outside '!'..'u' and is ignored.
                            Out.Write(new byte[4], 0, 4);
                            continue;
                        }
                        // Bytes outside '!'..'u' are ignored rather than failing the stream.
                        if (B < '!' || B > 'u')
                        {
                            continue;
                        }
                        // Five base-85 digits make one 32-bit group, written high byte first.
                        Quad = Quad * 85 + (uint)(B - '!');
                        nGroup++;
                        if (nGroup == 5)
                        {
                            Out.WriteByte((byte)(Quad >> 24));
                            Out.WriteByte((byte)(Quad >> 16));
                            Out.WriteByte((byte)(Quad >> 8));
                            Out.WriteByte((byte)Quad);
                            Quad = 0;
                            nGroup = 0;
                        }
                    }
                    // A final group of n digits, 2 to 4 of them, is padded with 'u' (value 84) and
                    // yields n - 1 bytes; a single leftover digit carries less than one byte and
                    // is dropped.
                    if (nGroup > 1)
                    {
                        for (int k = nGroup; k < 5; k++)
                        {
                            Quad = Quad * 85 + 84;
                        }
                        for (int k = 0; k < nGroup - 1; k++)
                        {
                            Out.WriteByte((byte)(Quad >> (24 - 8 * k)));
                        }
                    }
                    return Out.ToArray();
                }
            }
        }

        // Fonts and colour spaces

        private sealed class PdfFontInfo
        {
            /// <summary>
            /// Rough byte cost charged to the decode budget for each width or CMap entry, so a
            /// giant table uses up budget like decoded data does.
            /// </summary>
            const int TABLE_ENTRY_COST = 64; // rough bytes per Widths/CMap entry

            /// <summary>
            /// Set for Type0 fonts: strings are read as big-endian 16-bit codes instead of single
            /// bytes.
            /// </summary>
            public bool TwoByteCodes;
            public bool Bold;
            public bool Italic;
            /// <summary>
            /// Selects the serif rather than the sans-serif GDI family for letters drawn in this
            /// font.
            /// </summary>
            public bool Serif;

            /// <summary>
            /// Code to text from the ToUnicode CMap; when present it takes priority over every
            /// other mapping.
            /// </summary>
            Dictionary<int, string> _toUnicode;
            /// <summary>
            /// Glyph-name overrides from the Encoding's Differences array, 256 entries, with null
            /// where the base mapping applies.
            /// </summary>
            string[] _differences;
            /// <summary>
            /// Widths for single-byte fonts, indexed by code minus FirstChar.
            /// </summary>
            double[] _widths;
            int _nFirstChar;
            /// <summary>
            /// CID to width for Type0 fonts, taken from the descendant's W array.
            /// </summary>
            Dictionary<int, double> _cidWidths;
            /// <summary>
            /// Width in 1/1000 text units used for any code without its own entry.
            /// </summary>
            double _dDefaultWidth = 500;
            double _dWidthScale = 1.0;          // Type3: glyph space -> 1/1000 units
            public bool CanDecode = true;       // false -> words are measured and greyed out when the font cannot name them
            /// <summary>
            /// The replacement character marks a code whose text is unknown, and ShowText counts
            /// such codes instead of drawing them.
            /// </summary>
            public const string UNKNOWN_GLYPH = "\uFFFD";

            /// <summary>
            /// Built once from code page 1252: the last-resort mapping for single-byte codes.
            /// </summary>
            static readonly string[] _cp1252Text = BuildCp1252Text();
            static readonly Dictionary<string, string> _glyphNames = BuildGlyphNameTable();

            public PdfFontInfo() { }

            public static PdfFontInfo Load(PdfDocument Doc, PdfDict FontDict)
            {
                // Type0 fonts take their widths and descriptor from the first descendant; simple
                // fonts take Widths, FirstChar, MissingWidth and Differences from the font itself.
                // ToUnicode, the decodability checks and the style cues then apply to both kinds.
                PdfFontInfo Info = new PdfFontInfo();
                string sSubtype = Doc.GetName(FontDict, "Subtype") ?? "";
                string sBaseFont = Doc.GetName(FontDict, "BaseFont") ?? "";
                PdfDict Desc = Doc.GetDict(FontDict, "FontDescriptor");

                if (sSubtype == "Type0")
                {
                    Info.TwoByteCodes = true;
                    Info._dDefaultWidth = 1000;
                    List<object> Descendants = Doc.GetArray(FontDict, "DescendantFonts");
                    PdfDict Descendant = Descendants != null && Descendants.Count > 0 ? Doc.Resolve(Descendants[0]) as PdfDict : null;
                    if (Descendant != null)
                    {
                        Info._dDefaultWidth = Doc.GetNumber(Descendant, "DW", 1000);
                        Info._cidWidths = ParseCidWidths(Doc, Doc.GetArray(Descendant, "W"));
                        if (Desc == null)
                        {
                            // The font's own FontDescriptor is preferred, and the descendant's is
                            // used only when the font has none.
                            Desc = Doc.GetDict(Descendant, "FontDescriptor");
                        }
                    }
                }
                else
                {
                    Info._nFirstChar = Doc.GetInt(FontDict, "FirstChar", 0);
                    List<object> Widths = Doc.GetArray(FontDict, "Widths");
                    double dMissing = Doc.GetNumber(Desc, "MissingWidth", 0);
                    // MissingWidth is used only when positive; otherwise codes without a width
                    // count as 500.
                    Info._dDefaultWidth = dMissing > 0 ? dMissing : 500;
                    if (Widths != null)
                    {
                        // At most 256 widths are kept, one per possible single-byte code.
                        Info._widths = new double[Math.Min(Widths.Count, 256)];
                        for (int i = 0; i < Info._widths.Length; i++)
                        {
                            Info._widths[i] = Doc.GetArrayNumber(Widths, i, Info._dDefaultWidth);
                        }
                    }
                    // Only an Encoding dictionary can carry Differences; a named encoding such as
                    // /WinAnsiEncoding resolves to no dictionary and leaves the map null.
                    Info._differences = ParseDifferences(Doc, Doc.GetDict(FontDict, "Encoding"));
                    if (sSubtype == "Type3")
                    {
                        // Type3 widths are in glyph space: FontMatrix [0.01 0 0 0.01 0 0] gives a
                        // scale of 10, so a width of 50 becomes 500 thousandths. A missing or
                        // non-positive first element leaves the scale at 1.
                        double d0 = Doc.GetArrayNumber(Doc.GetArray(FontDict, "FontMatrix"), 0, 0.001) * 1000;
                        Info._dWidthScale = d0 > 0 ? d0 : 1;
                    }
                }

                PdfStream ToUnicode = Doc.GetStream(FontDict, "ToUnicode");
                if (ToUnicode != null)
                {
                    Info._toUnicode = ParseToUnicodeCMap(Doc, ToUnicode);
                }

                // Without a non-empty CMap, two-byte codes have no known text.
                if (Info.TwoByteCodes && (Info._toUnicode == null || Info._toUnicode.Count == 0))
                {
                    Info.CanDecode = false; // identity CIDs are GIDs, not characters
                }

                // Symbolic fonts usually use codes that are neither text nor Latin-1.
                string sNameLower = sBaseFont.ToLowerInvariant();
                // Matched on the lowercased BaseFont, and applied even when a ToUnicode map
                // exists.
                if (sNameLower.Contains("symbol") || sNameLower.Contains("dingbat") || sNameLower.Contains("wingding"))
                {
                    Info.CanDecode = false;
                }

                // Style cues: BaseFont names, descriptor flags, weight.
                int nFlags = Doc.GetInt(Desc, "Flags", 0);
                // Bold comes from the name, a FontWeight of 600 or more, or flag bit 19 (1 << 18);
                // italic from the name or flag bit 7 (1 << 6).
                Info.Bold = sNameLower.Contains("bold") || sNameLower.Contains("black") || sNameLower.Contains("heavy") || Doc.GetNumber(Desc, "FontWeight", 400) >= 600 || (nFlags & (1 << 18)) != 0;
                Info.Italic = sNameLower.Contains("italic") || sNameLower.Contains("oblique") || (nFlags & (1 << 6)) != 0;
                bool bSansNamed = sNameLower.Contains("sans") || sNameLower.Contains("arial") || sNameLower.Contains("helvetica");
                // A sans-style name overrides every serif cue, so "SansBook" is sans-serif despite
                // containing "book"; otherwise a serif name or flag bit 2 (1 << 1) selects serif.
                Info.Serif = !bSansNamed && (sNameLower.Contains("times") || sNameLower.Contains("serif") || sNameLower.Contains("georgia") || sNameLower.Contains("garamond") || sNameLower.Contains("cambria") || sNameLower.Contains("book") || (nFlags & (1 << 1)) != 0);
                return Info;
            }

            public List<int> ReadCodes(byte[] Bytes)
            {
                List<int> Codes = new List<int>(Bytes.Length);
                if (TwoByteCodes)
                {
                    // A trailing odd byte in a two-byte font is ignored.
                    for (int i = 0; i + 1 < Bytes.Length; i += 2)
                    {
                        Codes.Add((Bytes[i] << 8) | Bytes[i + 1]);
                    }
                }
                else
                {
                    foreach (byte B in Bytes)
                    {
                        Codes.Add(B);
                    }
                }
                return Codes;
            }

            public string CodeToText(int nCode)
            {
                string sMapped;
                // Lookup order: ToUnicode, then (for two-byte fonts only) the unknown glyph, then
                // Differences, then code page 1252 on the low byte.
                if (_toUnicode != null && _toUnicode.TryGetValue(nCode, out sMapped))
                {
                    return sMapped;
                }
                if (TwoByteCodes)
                {
                    // Identity encoding without a code map: CIDs are glyph numbers, not characters.
                    return UNKNOWN_GLYPH;
                }
                // Single-byte codes never exceed 255, and the mask keeps the index inside the
                // 256-entry tables regardless.
                if (_differences != null && _differences[nCode & 0xFF] != null)
                {
                    return _differences[nCode & 0xFF];
                }
                return _cp1252Text[nCode & 0xFF];
            }

            public double GetWidth(int nCode)
            {
                double dValue;
                // The result is in 1/1000 text-space units; ShowText multiplies it by the font
                // size and divides by 1000.
                if (TwoByteCodes)
                {
                    if (_cidWidths != null && _cidWidths.TryGetValue(nCode, out dValue))
                    {
                        return dValue * _dWidthScale;
                    }
                    return _dDefaultWidth * _dWidthScale;
                }
                int nIndex = nCode - _nFirstChar;
                // Codes below FirstChar or beyond the Widths array fall back to the default width.
                return (_widths != null && nIndex >= 0 && nIndex < _widths.Length) ? _widths[nIndex] * _dWidthScale : _dDefaultWidth * _dWidthScale;
            }

            static Dictionary<int, double> ParseCidWidths(PdfDocument Doc, List<object> W)
            {
                if (W == null)
                {
                    return null;
                }
                Dictionary<int, double> Widths = new Dictionary<int, double>();
                int i = 0;
                // W mixes "c [w1 w2 ...]" and "c_first c_last w" entries: [1 [500 600] 10 20 250]
                // gives CID 1 = 500, CID 2 = 600 and CIDs 10 to 20 = 250. Parsing stops at the
                // first malformed entry, and the map never exceeds 65536 entries.
                while (i < W.Count && Widths.Count < 65536)
                {
                    object vStart = Doc.Resolve(W[i]);
                    if (!(vStart is double))
                    {
                        break;
                    }
                    int nStart = ToInt((double)vStart);
                    object vNext = i + 1 < W.Count ? Doc.Resolve(W[i + 1]) : null;
                    List<object> Explicit = vNext as List<object>;
                    if (Explicit != null)
                    {
                        // "c [w1 w2 ...]" form.
                        if (!Doc.TrySpendDecodeBudget(Math.Min(Explicit.Count, 65536) * (long)TABLE_ENTRY_COST))
                        {
                            // The budget is charged before an entry's widths are filled; a refusal
                            // keeps the widths already parsed and ignores the rest.
                            break;
                        }
                        for (int k = 0; k < Explicit.Count && Widths.Count < 65536; k++)
                        {
                            object vWidth = Doc.Resolve(Explicit[k]);
                            if (vWidth is double)
                            {
                                Widths[nStart + k] = (double)vWidth;
                            }
                        }
                        i += 2;
                    }
                    else
                    {
                        // "c_first c_last w" form.
                        if (!(vNext is double) || i + 2 >= W.Count || !(Doc.Resolve(W[i + 2]) is double))
                        {
                            break;
                        }
                        int nEnd = ToInt((double)vNext);
                        double dWidth = (double)Doc.Resolve(W[i + 2]);
                        // Computed in long so that a huge c_last cannot overflow, and clamped to 0
                        // when c_last lies below c_first, which then adds nothing.
                        long lRange = Math.Max(0L, Math.Min(nEnd - (long)nStart + 1, 65536));
                        if (!Doc.TrySpendDecodeBudget(lRange * TABLE_ENTRY_COST))
                        {
                            break;
                        }
                        for (int nCid = nStart; nCid <= nEnd && nCid - nStart < 65536 && Widths.Count < 65536; nCid++)
                        {
                            Widths[nCid] = dWidth;
                        }
                        i += 3;
                    }
                }
                return Widths;
            }

            static string[] ParseDifferences(PdfDocument Doc, PdfDict Encoding)
            {
                List<object> Differences = Doc.GetArray(Encoding, "Differences");
                if (Differences == null)
                {
                    return null;
                }
                string[] Map = new string[256];
                int nCode = 0;
                // A number sets the current code and each following name fills that code and
                // advances it: [32 /space /exclam 65 /A] maps 32 to " ", 33 to "!" and 65 to "A".
                // Codes outside 0 to 255 are skipped but still advance.
                foreach (object vItem in Differences)
                {
                    object o = Doc.Resolve(vItem);
                    if (o is double)
                    {
                        nCode = ToInt((double)o);
                        continue;
                    }
                    PdfName Name = o as PdfName;
                    if (Name != null)
                    {
                        if (nCode >= 0 && nCode < 256)
                        {
                            Map[nCode] = GlyphNameToText(Name.Value);
                        }
                        nCode++;
                    }
                }
                return Map;
            }

            static Dictionary<int, string> ParseToUnicodeCMap(PdfDocument Doc, PdfStream Stream)
            {
                string sCodec;
                byte[] Bytes = Doc.DecodeStream(Stream, out sCodec);
                if (Bytes == null || sCodec != null)
                {
                    return null;
                }

                Dictionary<int, string> Map = new Dictionary<int, string>();
                PdfLexer Lexer = new PdfLexer(Bytes, 0, Bytes.Length);
                List<object> Operands = new List<object>();
                string sSection = null;
                try
                {
                    // At most 131072 mappings are read, whatever the CMap claims.
                    while (Map.Count < 131072)
                    {
                        object o = Lexer.ReadObject(false);
                        if (o == PdfLexer.EndOfData)
                        {
                            break;
                        }
                        PdfOperator Op = o as PdfOperator;
                        if (Op != null)
                        {
                            // Only bfchar and bfrange sections are read; other sections, such as
                            // codespace or cidrange, are passed over.
                            if (Op.Name == "beginbfchar" || Op.Name == "beginbfrange")
                            {
                                sSection = Op.Name;
                            }
                            else if (Op.Name == "endbfchar" || Op.Name == "endbfrange")
                            {
                                sSection = null;
                            }
                            // Every operator clears the pending operands, so leftovers from one
                            // section never pair up with the next.
                            Operands.Clear();
                        }
                        else if (sSection != null && !PdfLexer.IsSentinel(o))
                        {
                            Operands.Add(o);
                            if (sSection == "beginbfchar" && Operands.Count == 2)
                            {
                                int nCode;
                                string sText = CMapDestinationText(Operands[1]);
                                // A pair with a code longer than 4 bytes or an unusable
                                // destination is dropped, and the next pair starts fresh.
                                if (TryReadCMapCode(Operands[0], out nCode) && sText != null)
                                {
                                    Map[nCode] = sText;
                                }
                                Operands.Clear();
                            }
                            else if (sSection == "beginbfrange" && Operands.Count == 3)
                            {
                                // false means the decode budget ran out, and the map keeps what it
                                // has.
                                if (!AddBfRange(Doc, Map, Operands[0], Operands[1], Operands[2]))
                                {
                                    break;
                                }
                                Operands.Clear();
                            }
                        }
                    }
                }
                catch (InvalidDataException)
                {
                    // Use whatever decoded before the hostile structure.
                }
                // A partial map is still returned after hostile nesting or a budget stop.
                return Map;
            }

            static bool AddBfRange(PdfDocument Doc, Dictionary<int, string> Map, object Low, object High, object Destination)
            {
                int nLow, nHigh;
                // An unusable range, reversed or covering more than 65536 codes, is skipped (true)
                // rather than stopping the whole CMap.
                if (!TryReadCMapCode(Low, out nLow) || !TryReadCMapCode(High, out nHigh) || nHigh < nLow || nHigh - nLow > 65535)
                {
                    return true;
                }
                if (!Doc.TrySpendDecodeBudget(((long)nHigh - nLow + 1) * TABLE_ENTRY_COST))
                {
                    return false;
                }
                List<object> DestinationArray = Destination as List<object>;
                if (DestinationArray != null)
                {
                    // With an array destination, each element maps one code in turn; extra
                    // elements beyond the range are ignored.
                    for (int i = 0; i < DestinationArray.Count && nLow + i <= nHigh; i++)
                    {
                        string sText = CMapDestinationText(DestinationArray[i]);
                        if (sText != null)
                        {
                            Map[nLow + i] = sText;
                        }
                    }
                    return true;
                }

                string sBase = CMapDestinationText(Destination);
                if (string.IsNullOrEmpty(sBase))
                {
                    return true;
                }
                char[] Chars = sBase.ToCharArray();
                char cLast = Chars[Chars.Length - 1];
                // A string destination counts up from its last character: <0041> <0043> <0061>
                // maps 0x41, 0x42 and 0x43 to "a", "b" and "c".
                for (int nCode = nLow; nCode <= nHigh; nCode++)
                {
                    Chars[Chars.Length - 1] = (char)(cLast + (nCode - nLow));
                    Map[nCode] = new string(Chars);
                }
                return true;
            }

            static bool TryReadCMapCode(object Value, out int nCode)
            {
                nCode = 0;
                PdfString S = Value as PdfString;
                // Codes are one to four bytes, read big-endian: <0102> is 258.
                if (S == null || S.Bytes.Length == 0 || S.Bytes.Length > 4)
                {
                    return false;
                }
                foreach (byte B in S.Bytes)
                {
                    nCode = (nCode << 8) | B;
                }
                return true;
            }

            static string CMapDestinationText(object Value)
            {
                PdfString S = Value as PdfString;
                if (S != null)
                {
                    // A 1-byte destination is a real byte, not a BMP code -- decoding it as
                    // UTF-16BE would emit nothing.
                    if (S.Bytes.Length == 1)
                    {
                        return ((char)S.Bytes[0]).ToString();
                    }
                    // UTF-16BE with any odd trailing byte dropped: <00410042> gives "AB".
                    return Encoding.BigEndianUnicode.GetString(S.Bytes, 0, S.Bytes.Length - (S.Bytes.Length % 2));
                }
                PdfName Name = Value as PdfName;
                return Name != null ? GlyphNameToText(Name.Value) : null;
            }

            static string GlyphNameToText(string sName)
            {
                // Everything from the first dot on is dropped, so "A.sc" looks up "A"; a name
                // starting with a dot, such as ".notdef", keeps its dot and ends as the unknown
                // glyph.
                int iSuffix = sName.IndexOf('.');
                if (iSuffix > 0)
                {
                    sName = sName.Substring(0, iSuffix); // ignore language/case suffixes
                }
                string sText;
                if (_glyphNames.TryGetValue(sName, out sText))
                {
                    return sText;
                }
                // A single ASCII letter names itself.
                if (sName.Length == 1 && ((sName[0] >= 'A' && sName[0] <= 'Z') || (sName[0] >= 'a' && sName[0] <= 'z')))
                {
                    return sName;
                }
                // uniXXXX, or uXXXX to uXXXXXX.
                int nCode;
                // "uni" takes exactly four hex digits, which always fit one UTF-16 unit.
                if (sName.Length == 7 && sName.StartsWith("uni", StringComparison.Ordinal) && int.TryParse(sName.Substring(3), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out nCode))
                {
                    return ((char)nCode).ToString();
                }
                // "u" takes four to six hex digits, and surrogate code points and values above
                // 0x10FFFF are rejected before ConvertFromUtf32 could throw.
                if (sName.Length >= 5 && sName.Length <= 7 && sName[0] == 'u' && int.TryParse(sName.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out nCode) && nCode >= 0 && nCode <= 0x10FFFF && (nCode < 0xD800 || nCode > 0xDFFF))
                {
                    return char.ConvertFromUtf32(nCode);
                }
                // Accented letters such as eacute, ocircumflex, ...
                string[,] Accents = new string[,] { { "acute", "\u0301" }, { "grave", "\u0300" }, { "circumflex", "\u0302" }, { "dieresis", "\u0308" }, { "tilde", "\u0303" }, { "ring", "\u030A" }, { "cedilla", "\u0327" }, { "caron", "\u030C" } };
                // A base letter plus an accent name composes into one character: "eacute" becomes
                // "e" with a combining acute, normalised to "é".
                for (int i = 0; i < Accents.GetLength(0); i++)
                {
                    string sAccent = Accents[i, 0];
                    if (sName.Length == sAccent.Length + 1 && sName.EndsWith(sAccent, StringComparison.Ordinal) && char.IsLetter(sName[0]))
                    {
                        return (sName[0] + Accents[i, 1]).Normalize(NormalizationForm.FormC);
                    }
                }
                return UNKNOWN_GLYPH;
            }

            static string[] BuildCp1252Text()
            {
                Encoding E = Encoding.GetEncoding(1252);
                string[] Map = new string[256];
                for (int i = 0; i < 256; i++)
                {
                    string sDecoded = E.GetString(new byte[] { (byte)i });
                    // Bytes that decode to a control character, or not to exactly one character,
                    // become the unknown glyph, so control codes are counted as unknown.
                    Map[i] = sDecoded.Length == 1 && !char.IsControl(sDecoded[0]) ? sDecoded : UNKNOWN_GLYPH;
                }
                return Map;
            }

            static Dictionary<string, string> BuildGlyphNameTable()
            {
                // Standard text-bearing glyph names (Adobe Glyph List subset).
                string[] Pairs = new string[] {
                    "space", " ", "exclam", "!", "quotedbl", "\"", "numbersign", "#", "dollar", "$",
                    "percent", "%", "ampersand", "&", "quotesingle", "'", "parenleft", "(", "parenright", ")",
                    "asterisk", "*", "plus", "+", "comma", ",", "hyphen", "-", "period", ".",
                    "slash", "/", "colon", ":", "semicolon", ";", "less", "<", "equal", "=",
                    "greater", ">", "question", "?", "at", "@", "bracketleft", "[", "backslash", "\\",
                    "bracketright", "]", "asciicircum", "^", "underscore", "_", "grave", "`", "braceleft", "{",
                    "bar", "|", "braceright", "}", "asciitilde", "~", "zero", "0", "one", "1",
                    "two", "2", "three", "3", "four", "4", "five", "5", "six", "6",
                    "seven", "7", "eight", "8", "nine", "9", "quoteleft", "‘", "quoteright", "’",
                    "quotedblleft", "“", "quotedblright", "”", "quotesinglbase", "‚", "quotedblbase", "„", "guillemotleft", "«",
                    "guillemotright", "»", "guilsinglleft", "‹", "guilsinglright", "›", "bullet", "•", "endash", "–",
                    "emdash", "—", "ellipsis", "…", "trademark", "™", "copyright", "©", "registered", "®",
                    "degree", "°", "section", "§", "paragraph", "¶", "dagger", "†", "daggerdbl", "‡",
                    "periodcentered", "·", "middot", "·", "perthousand", "‰", "Euro", "€", "sterling", "£",
                    "cent", "¢", "yen", "¥", "currency", "¤", "florin", "ƒ", "minus", "−",
                    "multiply", "×", "divide", "÷", "plusminus", "±", "onehalf", "½", "onequarter", "¼",
                    "threequarters", "¾", "mu", "µ", "nbspace", "\u00A0", "nonbreakingspace", "\u00A0", "sfthyphen", "\u00AD",
                    "softhyphen", "\u00AD", "exclamdown", "¡", "questiondown", "¿", "germandbls", "ß", "AE", "Æ",
                    "ae", "æ", "OE", "Œ", "oe", "œ", "Oslash", "Ø", "oslash", "ø",
                    "dotlessi", "ı", "Eth", "Ð", "eth", "ð", "Thorn", "Þ", "thorn", "þ",
                    "fi", "fi", "fl", "fl", "ff", "ff", "ffi", "ffi", "ffl", "ffl"
                };
                // The table is a flat list of name/text pairs read two at a time.
                Dictionary<string, string> Map = new Dictionary<string, string>(StringComparer.Ordinal);
                for (int i = 0; i + 1 < Pairs.Length; i += 2)
                {
                    Map[Pairs[i]] = Pairs[i + 1];
                }
                return Map;
            }

            /// <summary>
            /// Used when no Tf has selected a font or its name did not resolve: single-byte codes,
            /// code page 1252 text, width 500 for every code, no style flags.
            /// </summary>
            public static readonly PdfFontInfo Fallback = new PdfFontInfo();
        }

        /// <summary>
        /// The only colour models the preview distinguishes; anything else is unsupported and
        /// yields no colour space.
        /// </summary>
        enum ColorSpaceKind { Gray, Rgb, Cmyk, Separation, Indexed }

        private sealed class PdfColorSpace
        {
            public ColorSpaceKind Kind;
            /// <summary>
            /// Samples per pixel in image data: 1 for gray, Separation and Indexed, 3 for RGB, 4
            /// for CMYK.
            /// </summary>
            public int Components;

            /// <summary>
            /// The Indexed palette, pre-converted to RGB once, one entry per index up to
            /// _nHighIndex.
            /// </summary>
            byte[] _paletteR, _paletteG, _paletteB;
            int _nHighIndex;

            public static PdfColorSpace Parse(PdfDocument Doc, object Value, int nDepth)
            {
                // nDepth counts nesting through Indexed bases and ICC Alternates; more than two
                // levels gives null.
                Value = Doc.Resolve(Value);
                if (nDepth > 2 || Value == null)
                {
                    return null;
                }
                PdfName Name = Value as PdfName;
                if (Name != null)
                {
                    return FromFamily(Name.Value);
                }
                List<object> Array = Value as List<object>;
                if (Array == null || Array.Count == 0)
                {
                    return null;
                }
                PdfName Family = Doc.Resolve(Array[0]) as PdfName;
                if (Family == null)
                {
                    return null;
                }
                switch (Family.Value)
                {
                    case "ICCBased":
                        {
                            // Imprecise on purpose: components or an Alternate's family are close enough for a preview.
                            PdfStream Profile = Array.Count > 1 ? Doc.Resolve(Array[1]) as PdfStream : null;
                            if (Profile == null)
                            {
                                return null;
                            }
                            // The profile's N decides the device family; an N other than 1, 3 or 4
                            // falls back to the Alternate entry.
                            switch (Doc.GetInt(Profile.Dict, "N", 0))
                            {
                                case 1:
                                    return FromFamily("DeviceGray");
                                case 3:
                                    return FromFamily("DeviceRGB");
                                case 4:
                                    return FromFamily("DeviceCMYK");
                            }
                            return Parse(Doc, Doc.Get(Profile.Dict, "Alternate"), nDepth + 1);
                        }
                    case "CalGray":
                    case "CalRGB":
                        return FromFamily(Family.Value);
                    case "Indexed":
                    case "I":
                        return ParseIndexed(Doc, Array, nDepth);
                    case "Separation":
                        // DeviceN / NChannel need colourant transforms -- out of scope here.
                        return new PdfColorSpace { Kind = ColorSpaceKind.Separation, Components = 1 };
                    // An array holding a plain family name, such as [/DeviceRGB], resolves through
                    // FromFamily like the bare name.
                    default:
                        return FromFamily(Family.Value);
                }
            }

            static PdfColorSpace FromFamily(string sFamily)
            {
                switch (sFamily)
                {
                    case "DeviceGray":
                    case "G":
                    case "CalGray":
                        return new PdfColorSpace { Kind = ColorSpaceKind.Gray, Components = 1 };
                    case "DeviceRGB":
                    case "RGB":
                    case "CalRGB":
                        return new PdfColorSpace { Kind = ColorSpaceKind.Rgb, Components = 3 };
                    case "DeviceCMYK":
                    case "CMYK":
                        return new PdfColorSpace { Kind = ColorSpaceKind.Cmyk, Components = 4 };
                }
                // null tells callers the space is unsupported: sample images without a colour
                // space are not drawn, and CCITT images fall back to DeviceGray.
                return null; // Pattern, Lab, DeviceN etc.
            }

            static PdfColorSpace ParseIndexed(PdfDocument Doc, List<object> Array, int nDepth)
            {
                // [/Indexed base hival lookup] needs all four elements.
                if (Array.Count < 4)
                {
                    return null;
                }
                PdfColorSpace Base = Parse(Doc, Array[1], nDepth + 1);
                // An Indexed base must itself be a supported, non-Indexed space.
                if (Base == null || Base.Kind == ColorSpaceKind.Indexed)
                {
                    return null;
                }
                // hival is clamped to 0 to 255, so the palette has at most 256 entries.
                int nHigh = Math.Max(0, Math.Min(255, ToInt(Doc.GetArrayNumber(Array, 2, 0))));

                object vLookup = Doc.Resolve(Array[3]);
                byte[] Lookup = null;
                if (vLookup is PdfString)
                {
                    Lookup = ((PdfString)vLookup).Bytes;
                }
                else if (vLookup is PdfStream)
                {
                    string sCodec;
                    Lookup = Doc.DecodeStream((PdfStream)vLookup, out sCodec);
                    if (sCodec != null)
                    {
                        Lookup = null;
                    }
                }
                if (Lookup == null)
                {
                    return null;
                }

                PdfColorSpace Result = new PdfColorSpace { Kind = ColorSpaceKind.Indexed, Components = 1, _nHighIndex = nHigh };
                Result._paletteR = new byte[nHigh + 1];
                Result._paletteG = new byte[nHigh + 1];
                Result._paletteB = new byte[nHigh + 1];
                int[] Components = new int[4];
                // Lookup bytes are read as 8-bit base components, and missing bytes at the end
                // count as 0; each entry goes through the base's ToRgb once, so image pixels later
                // need only an array lookup.
                for (int i = 0; i <= nHigh; i++)
                {
                    for (int k = 0; k < Base.Components; k++)
                    {
                        int nIndex = i * Base.Components + k;
                        Components[k] = nIndex < Lookup.Length ? Lookup[nIndex] : 0;
                    }
                    int r, g, b;
                    Base.ToRgb(Components, 255, false, out r, out g, out b);
                    Result._paletteR[i] = (byte)r;
                    Result._paletteG[i] = (byte)g;
                    Result._paletteB[i] = (byte)b;
                }
                return Result;
            }

            public void ToRgb(int[] Samples, int nMaxSample, bool bInvert, out int r, out int g, out int b)
            {
                // Samples run from 0 to nMaxSample and are scaled to 0 to 255; bInvert is applied
                // only to gray and Separation, since RGB and CMYK ignore it.
                switch (Kind)
                {
                    case ColorSpaceKind.Indexed:
                        {
                            // Index samples are not scaled, and an index above hival is clamped to
                            // the last palette entry.
                            int nIndex = Math.Min(Samples[0], _nHighIndex);
                            r = _paletteR[nIndex];
                            g = _paletteG[nIndex];
                            b = _paletteB[nIndex];
                            return;
                        }
                    case ColorSpaceKind.Rgb:
                        r = Scale(Samples[0], nMaxSample);
                        g = Scale(Samples[1], nMaxSample);
                        b = Scale(Samples[2], nMaxSample);
                        return;
                    case ColorSpaceKind.Cmyk:
                        {
                            int c = Scale(Samples[0], nMaxSample);
                            int m = Scale(Samples[1], nMaxSample);
                            int y = Scale(Samples[2], nMaxSample);
                            int k = Scale(Samples[3], nMaxSample);
                            // A plain subtractive conversion: C 0, M 255, Y 255, K 0 gives pure
                            // red (255, 0, 0).
                            r = (255 - c) * (255 - k) / 255;
                            g = (255 - m) * (255 - k) / 255;
                            b = (255 - y) * (255 - k) / 255;
                            return;
                        }
                    case ColorSpaceKind.Separation:
                        {
                            // The colourant is not consulted: tint 1 stands in for "the ink".
                            int nGray = 255 - Scale(Samples[0], nMaxSample);
                            // Tint 0 gives white and full tint gives black.
                            if (bInvert)
                            {
                                nGray = 255 - nGray;
                            }
                            r = g = b = nGray;
                            return;
                        }
                    default:
                        {
                            int nGray = Scale(Samples[0], nMaxSample);
                            if (bInvert)
                            {
                                nGray = 255 - nGray;
                            }
                            r = g = b = nGray;
                            return;
                        }
                }
            }

            static int Scale(int nSample, int nMaxSample)
            {
                // A 4-bit sample of 8 becomes 8 x 255 / 15 = 136; 8-bit samples pass through
                // unchanged.
                return nMaxSample == 255 ? nSample : nSample * 255 / nMaxSample;
            }
        }

        // Image decoding

        private static class PdfImageDecoder
        {
            /// <summary>
            /// An alpha plane of the same size as its image, read from the image's SMask stream.
            /// </summary>
            sealed class SoftMask
            {
                byte[] _data;
                int _nRowBytes;
                int _nBitsPerComponent;
                int _nMaxSample;

                public static SoftMask Decode(PdfDocument Doc, PdfStream Mask, int nWidth, int nHeight)
                {
                    if (Mask == null)
                    {
                        return null;
                    }
                    if (Doc.GetInt(Mask.Dict, "Width", 0) != nWidth || Doc.GetInt(Mask.Dict, "Height", 0) != nHeight)
                    {
                        return null; // acceptable to ignore (resampled rarely; keep it simple)
                    }
                    // A mask with any other bit depth is ignored and the image is drawn opaque.
                    int nBits = Doc.GetInt(Mask.Dict, "BitsPerComponent", 8);
                    if (nBits != 1 && nBits != 2 && nBits != 4 && nBits != 8 && nBits != 16)
                    {
                        return null;
                    }
                    string sCodec;
                    byte[] Data = Doc.DecodeStream(Mask, out sCodec);
                    if (Data == null || sCodec != null)
                    {
                        return null;
                    }
                    long lRow = ((long)nWidth * nBits + 7) / 8;
                    // A mask shorter than its stated rows is dropped entirely instead of being
                    // read out of range.
                    if (Data.Length < lRow * nHeight)
                    {
                        return null;
                    }
                    // 16-bit masks read only each sample's high byte, so their maximum is 255.
                    return new SoftMask { _data = Data, _nRowBytes = (int)lRow, _nBitsPerComponent = nBits, _nMaxSample = nBits == 16 ? 255 : (1 << nBits) - 1 };
                }

                public int GetAlpha(int x, int y)
                {
                    // Alpha is scaled to 0 to 255: a 1-bit mask gives 0 or 255.
                    return ReadSample(_data, y * _nRowBytes, x, _nBitsPerComponent) * 255 / _nMaxSample;
                }
            }

            public static Bitmap Decode(PdfDocument Doc, PdfStream Image, int nOutMaxWidth, int nOutMaxHeight)
            {
                try
                {
                    // Image dictionaries without positive Width and Height are rejected before any
                    // decode.
                    int nWidth = Doc.GetInt(Image.Dict, "Width", 0);
                    int nHeight = Doc.GetInt(Image.Dict, "Height", 0);
                    if (nWidth <= 0 || nHeight <= 0 || (long)nWidth * nHeight > MAX_IMAGE_PIXELS)
                    {
                        return null;
                    }

                    // Charge 4 bytes per output pixel.
                    long lOutPixels = (long)Math.Min(nWidth, Math.Max(1, nOutMaxWidth)) * Math.Min(nHeight, Math.Max(1, nOutMaxHeight));
                    // Four bytes per output pixel, at the size the image will be drawn: a 3000 x
                    // 2000 image drawn at 300 x 200 costs 240000 bytes.
                    if (!Doc.TrySpendDecodeBudget(lOutPixels * 4))
                    {
                        return null;
                    }

                    string sCodec;
                    // Fails when the filter chain is unsupported or the decode budget is spent.
                    byte[] Data = Doc.DecodeStream(Image, out sCodec);
                    if (Data == null)
                    {
                        return null;
                    }

                    if (sCodec == "DCTDecode")
                    {
                        return DecodeJpeg(Doc, Data, nOutMaxWidth, nOutMaxHeight);
                    }
                    if (sCodec == "CCITTFaxDecode")
                    {
                        return DecodeCcittGroup4(Doc, Image, Data, nHeight, nOutMaxWidth, nOutMaxHeight);
                    }
                    if (sCodec != null)
                    {
                        // JBIG2 / JPX need codecs .NET does not ship: the preview simply gets no picture.
                        return null;
                    }
                    // With no image codec, the data is raw samples.
                    return DecodeSamples(Doc, Image, Data, nWidth, nHeight, nOutMaxWidth, nOutMaxHeight);
                }
                catch (Exception ex)
                {
                    // A hostile image must cost its preview, never escape into the upload form.
                    _ = ex.Message;
                    return null;
                }
            }

            static Bitmap DecodeJpeg(PdfDocument Doc, byte[] Data, int nOutMaxWidth, int nOutMaxHeight)
            {
                int nWidth, nHeight;
                // The JPEG's own dimensions are read first, so an oversized picture is refused
                // before GDI+ allocates it.
                if (!TryReadJpegSize(Data, out nWidth, out nHeight) || (long)nWidth * nHeight > MAX_IMAGE_PIXELS)
                {
                    return null;
                }
                // Charged at full decoded size, since GDI+ decodes the whole JPEG before any
                // resizing.
                if (!Doc.TrySpendDecodeBudget((long)nWidth * nHeight * 4))
                {
                    return null;
                }

                using (MemoryStream In = new MemoryStream(Data))
                using (Bitmap Full = new Bitmap(In))
                {
                    int nTargetWidth = Math.Min(Full.Width, Math.Max(1, nOutMaxWidth));
                    int nTargetHeight = Math.Min(Full.Height, Math.Max(1, nOutMaxHeight));
                    // Bitmap(Stream) needs its stream for the bitmap's lifetime, and the stream is
                    // disposed here, so even an unscaled image is returned as a new Bitmap made
                    // from Full.
                    return nTargetWidth == Full.Width && nTargetHeight == Full.Height ? new Bitmap(Full) : ImageProcessor.ResizeImageBySize(Full, nTargetWidth, nTargetHeight);
                }
            }

            /// <summary>Reads width/height from the JPEG SOF marker without allocating pixels.</summary>
            static bool TryReadJpegSize(byte[] Data, out int nWidth, out int nHeight)
            {
                nWidth = 0;
                nHeight = 0;
                // Data must start with the SOI marker FF D8.
                if (Data.Length < 4 || Data[0] != 0xFF || Data[1] != 0xD8)
                {
                    return false;
                }
                int i = 2;
                while (i + 3 < Data.Length)
                {
                    if (Data[i] != 0xFF)
                    {
                        return false;
                    }
                    byte Marker = Data[i + 1];
                    // FF bytes before a marker are fill and are skipped one at a time.
                    if (Marker == 0xFF)
                    {
                        i++; // fill byte
                        continue;
                    }
                    // TEM and RST0 to RST7, plus a repeated SOI, carry no length field.
                    if (Marker == 0x01 || (Marker >= 0xD0 && Marker <= 0xD8))
                    {
                        i += 2; // standalone marker
                        continue;
                    }
                    if (Marker == 0xD9 || Marker == 0xDA)
                    {
                        return false; // EOI / start of scan before any frame header
                    }
                    // The segment length counts its own two bytes but not the marker, hence the 2
                    // + nLength step below.
                    int nLength = (Data[i + 2] << 8) | Data[i + 3];
                    if (nLength < 2)
                    {
                        return false;
                    }
                    // SOF0 to SOF15 except C4 (Huffman tables), C8 (reserved) and CC (arithmetic
                    // conditioning) are frame headers.
                    bool bFrame = Marker >= 0xC0 && Marker <= 0xCF && Marker != 0xC4 && Marker != 0xC8 && Marker != 0xCC;
                    if (bFrame)
                    {
                        if (i + 8 >= Data.Length)
                        {
                            return false;
                        }
                        // Frame layout after the marker: 2 length bytes, 1 precision byte, then
                        // height and width as big-endian 16-bit values.
                        nHeight = (Data[i + 5] << 8) | Data[i + 6];
                        nWidth = (Data[i + 7] << 8) | Data[i + 8];
                        return nWidth > 0 && nHeight > 0;
                    }
                    i += 2 + nLength;
                }
                return false;
            }

            /// <summary>
            /// CCITT Group 4 images (the dominant scanned-page filter). The coded data is wrapped
            /// in a minimal TIFF that GDI+ decodes; the result is resized and its two colours are
            /// then rewritten to the image's black and white.
            /// </summary>
            static Bitmap DecodeCcittGroup4(PdfDocument Doc, PdfStream Image, byte[] Data, int nHeight, int nOutMaxWidth, int nOutMaxHeight)
            {
                // Parameters live in the DecodeParms of the last filter.
                PdfDict Parms = Doc.GetLastFilterParms(Image);
                // K < 0 is pure two-dimensional Group 4 coding; Group 3 (K >= 0) and byte-aligned
                // data return null.
                if (Doc.GetInt(Parms, "K", 0) >= 0 || Doc.GetBool(Parms, "EncodedByteAlign"))
                {
                    return null; // Group 3 and aligned variants are out of scope
                }

                // Columns defaults to 1728; Rows falls back to the image Height when absent or not
                // positive.
                int nColumns = Doc.GetInt(Parms, "Columns", 1728);
                int nRows = Doc.GetInt(Parms, "Rows", 0);
                if (nRows <= 0)
                {
                    nRows = nHeight;
                }
                if (nColumns <= 0 || nRows <= 0 || (long)nColumns * nRows > MAX_IMAGE_PIXELS)
                {
                    return null;
                }
                // One byte per fax pixel is charged for the full-size decode.
                if (!Doc.TrySpendDecodeBudget((long)nColumns * nRows))
                {
                    return null;
                }

                bool bImageMask = Doc.GetBool(Image.Dict, "ImageMask");
                List<object> DecodeArray = Doc.GetArray(Image.Dict, "Decode");
                // Decode [1 0] swaps which coded value maps to the colour space's minimum.
                bool bSwapped = Doc.GetArrayNumber(DecodeArray, 0, 0) > Doc.GetArrayNumber(DecodeArray, 1, 1);
                bool bBlackIs1 = Doc.GetBool(Parms, "BlackIs1");
                // With BlackIs1 false, coded 0 bits are the black runs.
                int nInk0 = bBlackIs1 ? 1 : 0; // coded value that means "ink" in index space

                // Gray 0 means black by default; Decode [1 0] flips which index carries the ink.
                int nBlackRunArgb;
                int nWhiteRunArgb;
                if (bImageMask)
                {
                    // For a stencil mask the ink runs become opaque black and the others
                    // transparent. With default settings nInk0 is 0 and bInvert is true, so black
                    // runs are opaque; Decode [1 0] flips that.
                    bool bInvert = bSwapped ? nInk0 == 1 : nInk0 == 0;
                    nBlackRunArgb = bInvert ? unchecked((int)0xFF000000) : 0;
                    nWhiteRunArgb = bInvert ? 0 : unchecked((int)0xFF000000);
                }
                else
                {
                    PdfColorSpace ColorSpace = PdfColorSpace.Parse(Doc, Doc.Get(Image.Dict, "ColorSpace"), 0) ?? PdfColorSpace.Parse(Doc, new PdfName("DeviceGray"), 0);
                    if (ColorSpace.Components != 1)
                    {
                        return null;
                    }
                    // Black runs take the colour of sample nInk0 and white runs the colour of the
                    // other sample; for plain DeviceGray with defaults these are black and white.
                    nBlackRunArgb = SampleToArgb(ColorSpace, nInk0, bSwapped);
                    nWhiteRunArgb = SampleToArgb(ColorSpace, 1 - nInk0, bSwapped);
                }

                // Wrap the raw codeword stream as a minimal little-endian TIFF and let GDI+ decode it.
                using (MemoryStream Tiff = new MemoryStream(BuildGroup4Tiff(Data, nColumns, nRows)))
                using (Bitmap Fax = new Bitmap(Tiff))
                {
                    // The decoded fax is brought to at most the requested size first, so
                    // recolouring touches output pixels rather than full-size fax pixels.
                    Bitmap Recoloured = ImageProcessor.ResizeImageBySize(Fax, Math.Min(Fax.Width, Math.Max(1, nOutMaxWidth)), Math.Min(Fax.Height, Math.Max(1, nOutMaxHeight)));
                    try
                    {
                        RecolorBilevel(Recoloured, nBlackRunArgb, nWhiteRunArgb);
                    }
                    catch
                    {
                        // The recoloured bitmap is disposed before the exception reaches Decode's
                        // catch, so nothing leaks.
                        Recoloured.Dispose();
                        throw;
                    }
                    return Recoloured;
                }
            }

            /// <summary>Minimal single-strip little-endian TIFF wrapper (PhotometricInterpretation 0 = "WhiteIsZero").</summary>
            static byte[] BuildGroup4Tiff(byte[] Data, int nColumns, int nRows)
            {
                // Layout: the 8-byte header "II", 42, then the directory offset 8; the directory
                // is a 2-byte count, ten 12-byte entries and a 4-byte next-directory offset of 0,
                // so the coded data starts at byte 8 + 2 + 120 + 4 = 134.
                const int HEADER = 8;
                const int ENTRIES = 10;
                int nDataOffset = HEADER + 2 + ENTRIES * 12 + 4;
                using (MemoryStream Out = new MemoryStream(nDataOffset + Data.Length))
                using (BinaryWriter Writer = new BinaryWriter(Out))
                {
                    Writer.Write(new byte[] { 0x49, 0x49, 42, 0 });
                    Writer.Write(HEADER);
                    Writer.Write((ushort)ENTRIES);
                    // Tags are written in ascending order, as TIFF requires: width, height, 1 bit
                    // per sample, compression 4 (T6), photometric 0, strip offset, 1 sample per
                    // pixel, all rows in one strip, strip byte count, and T6 options 0.
                    WriteTiffEntry(Writer, 256, 4, (uint)nColumns);
                    WriteTiffEntry(Writer, 257, 4, (uint)nRows);
                    WriteTiffEntry(Writer, 258, 3, 1u);
                    WriteTiffEntry(Writer, 259, 3, 4u);
                    WriteTiffEntry(Writer, 262, 3, 0u);
                    WriteTiffEntry(Writer, 273, 4, (uint)nDataOffset);
                    WriteTiffEntry(Writer, 277, 3, 1u);
                    WriteTiffEntry(Writer, 278, 4, (uint)nRows);
                    WriteTiffEntry(Writer, 279, 4, (uint)Data.Length);
                    WriteTiffEntry(Writer, 293, 4, 0u);
                    Writer.Write(0);
                    Writer.Write(Data);
                    Writer.Flush();
                    return Out.ToArray();
                }
            }

            /// <summary>
            /// Each entry has a count of 1; SHORT values (type 3) sit in the first two bytes of the
            /// 4-byte value field, followed by zero padding.
            /// </summary>
            static void WriteTiffEntry(BinaryWriter Writer, ushort nTag, ushort nType, uint nValue)
            {
                Writer.Write(nTag);
                Writer.Write(nType);
                Writer.Write(1u);
                if (nType == 3)
                {
                    Writer.Write((ushort)nValue);
                    Writer.Write((ushort)0);
                }
                else
                {
                    Writer.Write(nValue);
                }
            }

            // Colour of a 1-bit sample (honouring /Decode [1 0]), packed into 0xAARRGGBB.
            static int SampleToArgb(PdfColorSpace ColorSpace, int nSample, bool bInvert)
            {
                // The sample maximum is 1, so Scale maps samples 0 and 1 to 0 and 255 before the
                // colour space applies.
                int r, g, b;
                ColorSpace.ToRgb(new int[] { nSample, 0, 0, 0 }, 1, bInvert, out r, out g, out b);
                return unchecked((int)(0xFF000000 | (uint)(r << 16) | (uint)(g << 8) | (uint)b));
            }

            /// <summary>
            /// Maps every pixel's gray level proportionally between the two target colours,
            /// one row at a time on the locked pixel array.
            /// </summary>
            static void RecolorBilevel(Bitmap Image, int nBlackRunArgb, int nWhiteRunArgb)
            {
                // Each pixel's gray level is the mean of its RGB channels; every channel, alpha
                // included, is interpolated from the black-run colour at gray 0 to the white-run
                // colour at gray 255. With an opaque-black stencil and transparent white, a
                // resampled gray of 128 gets alpha 255 - 128 = 127.
                Rectangle All = new Rectangle(0, 0, Image.Width, Image.Height);
                BitmapData Data = Image.LockBits(All, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                try
                {
                    int[] Row = new int[Image.Width];
                    for (int y = 0; y < Image.Height; y++)
                    {
                        // Rows are addressed by Stride, since GDI+ may pad each row beyond Width x
                        // 4 bytes.
                        IntPtr pRow = IntPtr.Add(Data.Scan0, y * Data.Stride);
                        Marshal.Copy(pRow, Row, 0, Row.Length);
                        for (int x = 0; x < Row.Length; x++)
                        {
                            int nPixel = Row[x];
                            int nGray = ((nPixel >> 16 & 0xFF) + (nPixel >> 8 & 0xFF) + (nPixel & 0xFF)) / 3;
                            uint nResult = 0;
                            // Shifts 0, 8, 16 and 24 cover blue, green, red and alpha in the
                            // 0xAARRGGBB layout.
                            for (int nShift = 0; nShift <= 24; nShift += 8)
                            {
                                int nBlack = (nBlackRunArgb >> nShift) & 0xFF;
                                int nWhite = (nWhiteRunArgb >> nShift) & 0xFF;
                                nResult |= ((uint)(nBlack + (nWhite - nBlack) * nGray / 255)) << nShift;
                            }
                            Row[x] = unchecked((int)nResult);
                        }
                        Marshal.Copy(Row, 0, pRow, Row.Length);
                    }
                }
                finally
                {
                    Image.UnlockBits(Data);
                }
            }

            static Bitmap DecodeSamples(PdfDocument Doc, PdfStream Image, byte[] Data, int nWidth, int nHeight, int nOutMaxWidth, int nOutMaxHeight)
            {
                bool bImageMask = Doc.GetBool(Image.Dict, "ImageMask");
                // Stencil masks are always one bit per sample, whatever BitsPerComponent says.
                int nBits = bImageMask ? 1 : Doc.GetInt(Image.Dict, "BitsPerComponent", 8);
                if (nBits != 1 && nBits != 2 && nBits != 4 && nBits != 8 && nBits != 16)
                {
                    return null;
                }

                PdfColorSpace ColorSpace = null;
                int nComponents = 1;
                if (!bImageMask)
                {
                    // Without a supported colour space, the image is not drawn.
                    ColorSpace = PdfColorSpace.Parse(Doc, Doc.Get(Image.Dict, "ColorSpace"), 0);
                    if (ColorSpace == null)
                    {
                        return null;
                    }
                    nComponents = ColorSpace.Components;
                }

                // Each row starts on a byte boundary; long arithmetic avoids overflow for wide
                // images with many components.
                long lRowBytes = ((long)nWidth * nComponents * nBits + 7) / 8;
                // Truncated data draws only the rows it holds: 100 RGB pixels at 8 bits make
                // 300-byte rows, so 45000 bytes give 150 rows.
                int nRows = (int)Math.Min(nHeight, Data.Length / lRowBytes);
                if (nRows <= 0)
                {
                    return null;
                }

                // /Decode [1 0] means the colour space's minimum is reached at the sample maximum.
                int nMaxSample = nBits == 16 ? 255 : (1 << nBits) - 1;
                // 16-bit samples use 255 as their maximum because ReadSample returns only their
                // high byte.
                List<object> DecodeArray = Doc.GetArray(Image.Dict, "Decode");
                bool bInvert = Doc.GetArrayNumber(DecodeArray, 0, 0) > Doc.GetArrayNumber(DecodeArray, 1, 1);

                // Stencil masks take no soft mask; their opacity comes from the stencil bits.
                PdfImageDecoder.SoftMask Alpha = bImageMask ? null : PdfImageDecoder.SoftMask.Decode(Doc, Doc.GetStream(Image.Dict, "SMask"), nWidth, nHeight);

                int nOutWidth = Math.Min(nWidth, Math.Max(1, nOutMaxWidth));
                int nOutHeight = Math.Min(nHeight, Math.Max(1, nOutMaxHeight));

                // Area-average sampled source pixels straight into a managed ARGB buffer; large
                // sources are sampled at up to four samples per output pixel in each direction.
                int[] Output = new int[nOutWidth * nOutHeight];
                // Per-column accumulators for the output row now being built; colour sums are
                // weighted by alpha.
                long[] SumA = new long[nOutWidth];
                long[] SumR = new long[nOutWidth];
                long[] SumG = new long[nOutWidth];
                long[] SumB = new long[nOutWidth];
                int[] Count = new int[nOutWidth];

                int nSampleCacheRow = 0;
                // A 6000-pixel-wide source drawn 300 wide steps by 6000 / 1200 = 5, reading 1200
                // columns per row, four for each output pixel; smaller sources read every pixel.
                int nStepX = Math.Max(1, nWidth / (nOutWidth * 4));
                int nStepY = Math.Max(1, nHeight / (nOutHeight * 4));
                int[] Buffer = new int[4];
                for (int y = 0; y < nRows; y += nStepY)
                {
                    // Source rows come in increasing order, so each output row is finished once,
                    // when the first source row of the next begins; output rows past the available
                    // data stay transparent.
                    int nOutY = (int)((long)y * nOutHeight / nHeight);
                    if (nOutY != nSampleCacheRow)
                    {
                        FlushOutputRow(Output, nOutWidth, nSampleCacheRow, SumA, SumR, SumG, SumB, Count);
                        nSampleCacheRow = nOutY;
                    }
                    int iRow = (int)((long)y * lRowBytes);

                    for (int x = 0; x < nWidth; x += nStepX)
                    {
                        int r, g, b, nAlpha;
                        if (bImageMask)
                        {
                            int nSample = ReadSample(Data, iRow, x, 1);
                            bool bMarked = bInvert ? nSample == 1 : nSample == 0;
                            nAlpha = bMarked ? 255 : 0; // stencil marking = fill colour
                            r = g = b = 0;
                        }
                        else
                        {
                            for (int i = 0; i < nComponents; i++)
                            {
                                Buffer[i] = ReadSample(Data, iRow, x * nComponents + i, nBits);
                            }
                            ColorSpace.ToRgb(Buffer, nMaxSample, bInvert, out r, out g, out b);
                            // The soft mask shares the image's dimensions, so it is indexed with
                            // the same source coordinates.
                            nAlpha = Alpha == null ? 255 : Alpha.GetAlpha(x, y);
                        }

                        // Proportional mapping: source column x lands in output column x x
                        // outWidth / width.
                        int nDstX = (int)((long)x * nOutWidth / nWidth);
                        SumA[nDstX] += nAlpha;
                        // Colour is pre-multiplied by alpha here and divided back out when the row
                        // is flushed.
                        SumR[nDstX] += (long)r * nAlpha;
                        SumG[nDstX] += (long)g * nAlpha;
                        SumB[nDstX] += (long)b * nAlpha;
                        Count[nDstX]++;
                    }
                }
                FlushOutputRow(Output, nOutWidth, nSampleCacheRow, SumA, SumR, SumG, SumB, Count);
                return PixelsToBitmap(Output, nOutWidth, nOutHeight);
            }

            /// <summary>
            /// Averages one output row from the samples collected for it: alpha-weighted colour
            /// (already multiplied in per sample) keeps soft mask edges clean. The accumulators
            /// are reset afterwards.
            /// </summary>
            static void FlushOutputRow(int[] Output, int nOutWidth, int nOutY, long[] SumA, long[] SumR, long[] SumG, long[] SumB, int[] Count)
            {
                // Alpha is the plain mean of the samples, and colour is their alpha-weighted mean:
                // an opaque red sample and a fully transparent blue one give alpha 127 and pure
                // red. Cells whose samples are all transparent stay zero, which is transparent
                // black.
                int nBase = nOutY * nOutWidth;
                for (int dx = 0; dx < nOutWidth; dx++)
                {
                    if (Count[dx] > 0 && SumA[dx] > 0)
                    {
                        int nAlpha = (int)(SumA[dx] / Count[dx]);
                        int r = (int)(SumR[dx] / SumA[dx]);
                        int g = (int)(SumG[dx] / SumA[dx]);
                        int b = (int)(SumB[dx] / SumA[dx]);
                        Output[nBase + dx] = (nAlpha << 24) | (r << 16) | (g << 8) | b;
                    }
                    // The accumulators are cleared for every column, including untouched ones,
                    // ready for the next output row.
                    SumA[dx] = 0;
                    SumR[dx] = 0;
                    SumG[dx] = 0;
                    SumB[dx] = 0;
                    Count[dx] = 0;
                }
            }

            static int ReadSample(byte[] Data, int iRow, int nIndex, int nBitsPerComponent)
            {
                // 8-bit samples are byte-indexed directly, and reads past the data return 0, so
                // truncated images fill with the minimum value instead of throwing.
                if (nBitsPerComponent == 8)
                {
                    int iByte = iRow + nIndex;
                    return iByte < Data.Length ? Data[iByte] : 0;
                }
                if (nBitsPerComponent == 16)
                {
                    int iByte = iRow + nIndex * 2;
                    return iByte < Data.Length ? Data[iByte] : 0; // high byte keeps tone accurate enough
                }
                // Sub-byte samples are packed from the most significant bit: with 4 bits, index 3
                // is bit 12, which is the low nibble of byte 1 (shift 8 - 4 - 4 = 0).
                long lBit = (long)nIndex * nBitsPerComponent;
                long iByteIndex = iRow + lBit / 8;
                if (iByteIndex >= Data.Length)
                {
                    return 0;
                }
                int nShift = 8 - nBitsPerComponent - (int)(lBit % 8);
                return (Data[iByteIndex] >> nShift) & ((1 << nBitsPerComponent) - 1);
            }

            /// <summary>Copies the managed pixel array into a GDI+ bitmap (top row first).</summary>
            static Bitmap PixelsToBitmap(int[] Pixels, int nWidth, int nHeight)
            {
                // The output bitmap is disposed if the copy fails, so a caller receives a bitmap
                // or an exception, never a half-built image.
                Bitmap Output = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
                bool bSuccess = false;
                try
                {
                    BitmapData Data = Output.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        for (int y = 0; y < nHeight; y++)
                        {
                            // Pixels is row-major with no padding, while the bitmap's rows are
                            // Stride bytes apart, so the copy goes one row at a time.
                            Marshal.Copy(Pixels, y * nWidth, IntPtr.Add(Data.Scan0, y * Data.Stride), nWidth);
                        }
                    }
                    finally
                    {
                        Output.UnlockBits(Data);
                    }
                    bSuccess = true;
                    return Output;
                }
                finally
                {
                    if (!bSuccess)
                    {
                        Output.Dispose();
                    }
                }
            }
        }

        // Device renderer

        private struct PdfMatrix
        {
            /// <summary>
            /// The six entries of a PDF matrix [a b c d e f]: a to d hold scale, rotation and skew,
            /// and e and f the translation.
            /// </summary>
            public readonly double A, B, C, D, E, F;

            public PdfMatrix(double a, double b, double c, double d, double e, double f) { A = a; B = b; C = c; D = d; E = e; F = f; }

            /// <summary>
            /// Returned as a new value each time; PdfMatrix is a struct, so assigning it copies it.
            /// </summary>
            public static PdfMatrix Identity { get { return new PdfMatrix(1, 0, 0, 1, 0, 0); } }
            public static PdfMatrix Translate(double tx, double ty) { return new PdfMatrix(1, 0, 0, 1, tx, ty); }

            /// <summary>result = this x M  (PDF row-vector convention: p' = p x M)</summary>
            public PdfMatrix Multiply(PdfMatrix M)
            {
                // Applies this matrix first and M second: Translate(5, 0).Multiply(scale by 2)
                // maps the origin to (10, 0).
                return new PdfMatrix(
                    A * M.A + B * M.C,
                    A * M.B + B * M.D,
                    C * M.A + D * M.C,
                    C * M.B + D * M.D,
                    E * M.A + F * M.C + M.E,
                    E * M.B + F * M.D + M.F);
            }

            public PointF Transform(double x, double y)
            {
                // Row-vector form: x' = a x + c y + e and y' = b x + d y + f.
                return new PointF((float)(x * A + y * C + E), (float)(x * B + y * D + F));
            }

            /// <summary>Length of the transformed unit y vector, used for glyph sizing.</summary>
            public double VerticalScale { get { return Math.Sqrt(C * C + D * D); } }
        }

        /// <summary>Graphics state that q/Q must save (colours do not affect the preview).</summary>
        private sealed class GraphicsState
        {
            /// <summary>
            /// The current transformation, from user space to bitmap pixels.
            /// </summary>
            public PdfMatrix Ctm;
            /// <summary>
            /// null until a Tf names a font that resolves; ShowText then uses PdfFontInfo.Fallback.
            /// </summary>
            public PdfFontInfo Font;
            public double FontSize;
            public double CharSpacing;
            public double WordSpacing;
            /// <summary>
            /// Tz stored as a fraction, so Tz 50 becomes 0.5.
            /// </summary>
            public double HorizontalScale = 1.0;
            public double Leading;
            public double Rise;
            /// <summary>
            /// Only modes 3 and 7 are checked, and text in them is measured but not drawn.
            /// </summary>
            public int RenderMode; // 0..7 per the spec; 3 and 7 paint nothing

            /// <summary>
            /// MemberwiseClone copies the matrix struct by value and shares the font reference, so
            /// q/Q and forms can change their own copy's fields freely.
            /// </summary>
            public GraphicsState Clone() { return (GraphicsState)MemberwiseClone(); }
        }

        /// <summary>
        /// Holds one page render's GDI+ objects and caches; it is created and disposed within
        /// RenderPreview and draws onto that method's Graphics.
        /// </summary>
        private sealed class PdfPageRenderer : IDisposable
        {
            private sealed class GdiFontEntry
            {
                public Font Font;
                /// <summary>
                /// Distance in pixels from the top of the font's cell to its baseline, used to
                /// place text on the PDF baseline.
                /// </summary>
                public float Ascent;
            }

            readonly PdfDocument _doc;
            readonly Graphics _g;
            readonly int _nBitmapWidth;
            readonly int _nBitmapHeight;
            /// <summary>
            /// Pixels that drawing may still claim; when a request exceeds it, interpretation
            /// stops.
            /// </summary>
            double _dDrawBudget;   // estimate of pixels drawing may still claim
            /// <summary>
            /// One counter for the page and all its forms; TrySpendDrawBudget sets it to the cap to
            /// end every active content loop.
            /// </summary>
            int _nOperators;
            /// <summary>
            /// Stays false when the page shows nothing readable, and RenderPreview then discards
            /// the bitmap.
            /// </summary>
            bool _bDrewAnything;

            /// <summary>
            /// Keyed by dictionary or stream reference, so a font or image used many times is
            /// loaded once; a null bitmap is cached too, so a failed image is not decoded again.
            /// </summary>
            readonly Dictionary<PdfDict, PdfFontInfo> _fonts = new Dictionary<PdfDict, PdfFontInfo>();
            readonly Dictionary<PdfStream, Bitmap> _images = new Dictionary<PdfStream, Bitmap>();
            /// <summary>
            /// Decoded form content by stream, with null stored for forms that failed to decode.
            /// </summary>
            readonly Dictionary<PdfStream, byte[]> _formContents = new Dictionary<PdfStream, byte[]>();
            // GDI+ fonts cached by size and style.
            readonly Dictionary<string, GdiFontEntry> _gdiFonts = new Dictionary<string, GdiFontEntry>(StringComparer.Ordinal);
            /// <summary>
            /// Forms currently running; a form that invokes itself, directly or through others, is
            /// skipped.
            /// </summary>
            readonly HashSet<PdfStream> _activeForms = new HashSet<PdfStream>();
            readonly FontFamily _sansFamily = new FontFamily(GenericFontFamilies.SansSerif);
            readonly FontFamily _serifFamily = new FontFamily(GenericFontFamilies.Serif);
            readonly SolidBrush _textBrush = new SolidBrush(Color.FromArgb(40, 40, 40));
            readonly Color _greekColor = Color.FromArgb(165, 165, 165);
            readonly StringFormat _textFormat = NewTextFormat();
            /// <summary>
            /// TileFlipXY mirrors samples at the bitmap's edges inward, so scaled images are not
            /// blended with a transparent border.
            /// </summary>
            readonly ImageAttributes _imageAttributes = new ImageAttributes();

            PdfPageRenderer(PdfDocument Doc, Graphics g, int nBitmapWidth, int nBitmapHeight)
            {
                _doc = Doc;
                _g = g;
                _nBitmapWidth = nBitmapWidth;
                _nBitmapHeight = nBitmapHeight;
                // The budget scales with the preview's area, with MIN_DRAW_BUDGET_PIXELS as the
                // floor for small previews.
                _dDrawBudget = Math.Max(MIN_DRAW_BUDGET_PIXELS, DRAW_BUDGET_PAGE_AREAS * nBitmapWidth * (double)nBitmapHeight);
                _imageAttributes.SetWrapMode(WrapMode.TileFlipXY);
            }

            static StringFormat NewTextFormat()
            {
                // GenericTypographic adds no padding around strings, and NoWrap with NoClip keeps
                // each run on one line from its start point without clipping.
                StringFormat Format = new StringFormat(StringFormat.GenericTypographic);
                Format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                return Format;
            }

            public void Dispose()
            {
                foreach (Bitmap Image in _images.Values)
                {
                    // Entries can be null because failed decodes are cached as null.
                    if (Image != null)
                    {
                        Image.Dispose();
                    }
                }
                foreach (GdiFontEntry FontEntry in _gdiFonts.Values)
                {
                    FontEntry.Font.Dispose();
                }
                _sansFamily.Dispose();
                _serifFamily.Dispose();
                _textBrush.Dispose();
                _textFormat.Dispose();
                _imageAttributes.Dispose();
            }

            public static Image RenderPreview(PdfDocument Doc, PdfDict Page, int nMaxWidth, int nMaxHeight, out string sError)
            {
                sError = "";
                // CropBox wins over MediaBox; when neither is a usable rectangle, a 612 x 792 box
                // is assumed.
                double[] MediaBox = Doc.GetRect(Page, "CropBox") ?? Doc.GetRect(Page, "MediaBox") ?? new double[] { 0, 0, 612, 792 };
                double dPageWidth = MediaBox[2] - MediaBox[0];
                double dPageHeight = MediaBox[3] - MediaBox[1];

                // Rotate is reduced to 0 to 359 and anything but a multiple of 90 is ignored: -90
                // becomes 270 and 45 becomes 0.
                int nRotate = (Doc.GetInt(Page, "Rotate", 0) % 360 + 360) % 360;
                if (nRotate % 90 != 0)
                {
                    nRotate = 0;
                }
                bool bQuarterTurn = nRotate == 90 || nRotate == 270;
                // With a quarter turn, the page's height fits the box's width, since the bitmap is
                // rotated only after drawing.
                double dDestWidth = bQuarterTurn ? dPageHeight : dPageWidth;
                double dDestHeight = bQuarterTurn ? dPageWidth : dPageHeight;

                // PDF user space (origin bottom-left, y up) -> GDI+ device space (origin top-left, y down).
                double dScale = Math.Min(nMaxWidth / dDestWidth, nMaxHeight / dDestHeight);
                // A 612 x 792 page in a 400 x 400 box has scale min(0.654, 0.505) = 0.505, giving
                // a 309 x 400 bitmap.
                int nWidth = Math.Max(1, (int)Math.Round(dPageWidth * dScale));
                int nHeight = Math.Max(1, (int)Math.Round(dPageHeight * dScale));
                // Maps x0 to column 0 and the box's top edge y1 to row 0, flipping y so that PDF's
                // upward y becomes GDI+'s downward y.
                PdfMatrix Ctm = new PdfMatrix(dScale, 0, 0, -dScale, -MediaBox[0] * dScale, MediaBox[3] * dScale);

                Bitmap Bitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
                bool bSucceeded = false;
                try
                {
                    using (Graphics g = Graphics.FromImage(Bitmap))
                    {
                        // The page background is opaque white, since paths and fills are not
                        // drawn.
                        g.Clear(Color.White);
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                        using (PdfPageRenderer Renderer = new PdfPageRenderer(Doc, g, nWidth, nHeight))
                        {
                            GraphicsState Initial = new GraphicsState { Ctm = Ctm };
                            // Resources come from the page copy, which already includes any
                            // inherited from ancestors.
                            Renderer.RunContent(Doc.GetPageContent(Page), Doc.GetDict(Page, "Resources"), Initial, 0);
                            if (!Renderer._bDrewAnything)
                            {
                                // Returning here leaves bSucceeded false, so the finally block
                                // disposes the bitmap.
                                sError = "Page 1 of the PDF has no text or images this reader can show.";
                                return null;
                            }
                        }
                    }

                    // PDF Rotate turns pages clockwise, which is the direction RotateFlip uses.
                    if (nRotate == 90)
                    {
                        Bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
                    else if (nRotate == 180)
                    {
                        Bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    }
                    else if (nRotate == 270)
                    {
                        Bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }

                    using (Graphics g = Graphics.FromImage(Bitmap))
                    using (Pen Border = new Pen(Color.LightGray))
                    {
                        // A one-pixel light gray border marks the page edge on the white
                        // background.
                        g.DrawRectangle(Border, 0, 0, Bitmap.Width - 1, Bitmap.Height - 1);
                    }
                    bSucceeded = true;
                    return Bitmap;
                }
                finally
                {
                    if (!bSucceeded)
                    {
                        Bitmap.Dispose();
                    }
                }
            }

            void RunContent(byte[] Content, PdfDict Resources, GraphicsState Initial, int nDepth)
            {
                // Tm and TextLine are local to each call, so every form starts with its own text
                // state, while the graphics state arrives from the caller.
                if (Content == null || Content.Length == 0)
                {
                    return;
                }
                PdfLexer Lexer = new PdfLexer(Content, 0, Content.Length);
                List<object> Operands = new List<object>();
                // The q/Q stack is local, so unbalanced q operators inside a form are discarded
                // when the form ends.
                Stack<GraphicsState> Stack = new Stack<GraphicsState>();
                GraphicsState Gs = Initial;
                PdfMatrix Tm = PdfMatrix.Identity;
                PdfMatrix TextLine = PdfMatrix.Identity;

                try
                {
                    while (_nOperators < MAX_CONTENT_OPERATORS)
                    {
                        object o = Lexer.ReadObject(false);
                        if (o == PdfLexer.EndOfData)
                        {
                            break;
                        }

                        PdfOperator Op = o as PdfOperator;
                        if (Op == null)
                        {
                            if (!PdfLexer.IsSentinel(o))
                            {
                                // Operands pile up until an operator consumes them; dropping the
                                // oldest past 64 keeps junk from growing the list, and operators
                                // read from the end.
                                if (Operands.Count >= MAX_OBJECT_NESTING)
                                {
                                    Operands.RemoveAt(0);
                                }
                                Operands.Add(o);
                            }
                            continue;
                        }
                        _nOperators++;

                        switch (Op.Name)
                        {
                            case "q":
                                // A q beyond 256 levels pushes nothing, so its matching Q restores
                                // an older state.
                                if (Stack.Count < MAX_GSTATE_DEPTH)
                                {
                                    Stack.Push(Gs.Clone());
                                }
                                break;
                            // A Q with an empty stack is ignored.
                            case "Q":
                                if (Stack.Count > 0)
                                {
                                    Gs = Stack.Pop();
                                }
                                break;
                            case "cm":
                                {
                                    double[] M;
                                    if (TryGetNumbers(Operands, 6, out M))
                                    {
                                        // The new matrix applies before the current one: CTM' = M
                                        // x CTM.
                                        Gs.Ctm = MatrixFrom(M).Multiply(Gs.Ctm);
                                    }
                                    break;
                                }
                            case "BT":
                                // ET has no case; the text matrices are simply replaced at the
                                // next BT.
                                Tm = PdfMatrix.Identity;
                                TextLine = PdfMatrix.Identity;
                                break;
                            case "Tf":
                                // The font name is the operand just before the size; a name that
                                // does not resolve leaves Font null, and ShowText falls back to
                                // the default font.
                                if (Operands.Count >= 2 && Operands[Operands.Count - 1] is double)
                                {
                                    Gs.Font = GetFont(Resources, Operands[Operands.Count - 2] as PdfName);
                                    Gs.FontSize = (double)Operands[Operands.Count - 1];
                                }
                                break;
                            case "Tc":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.CharSpacing = V[0];
                                    break;
                                }
                            case "Tw":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.WordSpacing = V[0];
                                    break;
                                }
                            case "Tz":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.HorizontalScale = V[0] / 100.0;
                                    break;
                                }
                            case "TL":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.Leading = V[0];
                                    break;
                                }
                            case "Ts":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.Rise = V[0];
                                    break;
                                }
                            case "Tr":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 1, out V)) Gs.RenderMode = ToInt(V[0]);
                                    break;
                                }
                            case "Td":
                            case "TD":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 2, out V))
                                    {
                                        if (Op.Name == "TD")
                                        {
                                            // TD also sets the leading to -ty, so "0 -14 TD" gives
                                            // a leading of 14 for later T* and quote operators.
                                            Gs.Leading = -V[1];
                                        }
                                        // Td moves the start of the next line by (tx, ty) in the
                                        // line's own space, and Tm restarts there.
                                        TextLine = PdfMatrix.Translate(V[0], V[1]).Multiply(TextLine);
                                        Tm = TextLine;
                                    }
                                    break;
                                }
                            case "Tm":
                                {
                                    double[] V;
                                    if (TryGetNumbers(Operands, 6, out V))
                                    {
                                        TextLine = MatrixFrom(V);
                                        Tm = TextLine;
                                    }
                                    break;
                                }
                            case "T*":
                                // T* moves down by the current leading: a leading of 14 lowers the
                                // line by 14 text units.
                                TextLine = PdfMatrix.Translate(0, -Gs.Leading).Multiply(TextLine);
                                Tm = TextLine;
                                break;
                            case "Tj":
                                ShowText(Gs, ref Tm, LastOperand(Operands) as PdfString);
                                break;
                            case "'":
                                TextLine = PdfMatrix.Translate(0, -Gs.Leading).Multiply(TextLine);
                                Tm = TextLine;
                                ShowText(Gs, ref Tm, LastOperand(Operands) as PdfString);
                                break;
                            case "\"":
                                // The " operator takes word spacing, character spacing and the
                                // string, in that order, and sets both spacings before moving to
                                // the next line.
                                if (Operands.Count >= 3 && Operands[Operands.Count - 3] is double && Operands[Operands.Count - 2] is double)
                                {
                                    Gs.WordSpacing = (double)Operands[Operands.Count - 3];
                                    Gs.CharSpacing = (double)Operands[Operands.Count - 2];
                                }
                                TextLine = PdfMatrix.Translate(0, -Gs.Leading).Multiply(TextLine);
                                Tm = TextLine;
                                ShowText(Gs, ref Tm, LastOperand(Operands) as PdfString);
                                break;
                            case "TJ":
                                {
                                    List<object> Array = LastOperand(Operands) as List<object>;
                                    if (Array == null)
                                    {
                                        break;
                                    }
                                    foreach (object Item in Array)
                                    {
                                        // A number moves by -n / 1000 x size x horizontal scale:
                                        // -250 at size 10 and Tz 100 moves the next string 2.5
                                        // units to the right.
                                        if (Item is PdfString)
                                        {
                                            ShowText(Gs, ref Tm, (PdfString)Item);
                                        }
                                        else if (Item is double)
                                        {
                                            // Positive numbers move left; the displacement is in 1/1000 units.
                                            Tm = PdfMatrix.Translate(-(double)Item / 1000.0 * Gs.FontSize * Gs.HorizontalScale, 0).Multiply(Tm);
                                        }
                                    }
                                    break;
                                }
                            case "Do":
                                // Any other XObject type, or a name missing from Resources, draws
                                // nothing.
                                DoXObject(Gs, Resources, LastOperand(Operands) as PdfName, nDepth);
                                break;
                            case "BI":
                                // The inline image's dictionary and data are skipped so that
                                // binary sample bytes are not read as operators.
                                SkipInlineImage(Lexer);
                                break;
                        }
                        // Cleared after every operator, including ignored ones such as path
                        // construction, whose operands would otherwise feed the next operator.
                        Operands.Clear();
                    }
                }
                catch (InvalidDataException)
                {
                    // Depth cap inside an operand: stop interpreting this content stream, keep the rest.
                }
            }

            static bool TryGetNumbers(List<object> Operands, int nCount, out double[] Numbers)
            {
                Numbers = null;
                if (Operands.Count < nCount)
                {
                    return false;
                }
                double[] Result = new double[nCount];
                // Uses the last nCount operands, so stray operands before them are ignored; a
                // non-number among them fails the whole operator.
                int nStart = Operands.Count - nCount;
                for (int i = 0; i < nCount; i++)
                {
                    if (!(Operands[nStart + i] is double))
                    {
                        return false;
                    }
                    Result[i] = (double)Operands[nStart + i];
                }
                Numbers = Result;
                return true;
            }

            static object LastOperand(List<object> Operands)
            {
                return Operands.Count > 0 ? Operands[Operands.Count - 1] : null;
            }

            static PdfMatrix MatrixFrom(double[] Numbers)
            {
                return new PdfMatrix(Numbers[0], Numbers[1], Numbers[2], Numbers[3], Numbers[4], Numbers[5]);
            }

            static void SkipInlineImage(PdfLexer Lexer)
            {
                // Skip the BI dictionary through its ID keyword; the lexer already sits after BI.
                while (true)
                {
                    // Reads the inline image's dictionary tokens until ID; end of data leaves the
                    // lexer at the end.
                    object o = Lexer.ReadObject(false);
                    if (o == PdfLexer.EndOfData)
                    {
                        return;
                    }
                    PdfOperator Op = o as PdfOperator;
                    if (Op != null && Op.Name == "ID")
                    {
                        Lexer.SkipInlineImageData();
                        return;
                    }
                }
            }

            PdfFontInfo GetFont(PdfDict Resources, PdfName Name)
            {
                if (Name == null)
                {
                    return null;
                }
                PdfDict Fonts = _doc.GetDict(Resources, "Font");
                // Looks only in the current Resources' Font dictionary, which for forms is the
                // form's own or its parent's.
                PdfDict FontDict = _doc.GetDict(Fonts, Name.Value);
                if (FontDict == null)
                {
                    return null;
                }
                PdfFontInfo Info;
                // Cached by the font dictionary's identity, so Load runs once per font per render.
                if (!_fonts.TryGetValue(FontDict, out Info))
                {
                    Info = PdfFontInfo.Load(_doc, FontDict);
                    _fonts[FontDict] = Info;
                }
                return Info;
            }

            void DoXObject(GraphicsState Gs, PdfDict Resources, PdfName Name, int nDepth)
            {
                if (Name == null)
                {
                    return;
                }
                // Looks only in the current Resources' XObject dictionary.
                PdfStream XObject = _doc.GetStream(_doc.GetDict(Resources, "XObject"), Name.Value);
                if (XObject == null)
                {
                    return;
                }
                string sSubtype = _doc.GetName(XObject.Dict, "Subtype");
                if (sSubtype == "Image")
                {
                    DrawImage(Gs, XObject);
                }
                else if (sSubtype == "Form")
                {
                    RunForm(Gs, XObject, Resources, nDepth);
                }
            }

            void RunForm(GraphicsState Gs, PdfStream Form, PdfDict ParentResources, int nDepth)
            {
                // Nesting deeper than MAX_FORM_DEPTH, or re-entering a form already running, draws
                // nothing.
                if (nDepth >= MAX_FORM_DEPTH || _activeForms.Contains(Form))
                {
                    return;
                }
                byte[] Content;
                // Content is decoded once per form and reused, with failures cached as null.
                if (!_formContents.TryGetValue(Form, out Content))
                {
                    string sCodec;
                    Content = _doc.DecodeStream(Form, out sCodec);
                    if (sCodec != null) Content = null;
                    _formContents[Form] = Content;
                }
                if (Content == null)
                {
                    return;
                }
                // Each run charges the content length again, so a form placed many times keeps
                // drawing on the decode budget.
                if (!_doc.TrySpendDecodeBudget(Content.Length))
                {
                    return;
                }

                PdfMatrix FormMatrix = PdfMatrix.Identity;
                List<object> M = _doc.GetArray(Form.Dict, "Matrix");
                if (M != null && M.Count >= 6)
                {
                    double[] Values = new double[6];
                    for (int i = 0; i < 6; i++)
                    {
                        // Matrix elements that are not numbers default to the identity's value for
                        // their position.
                        Values[i] = _doc.GetArrayNumber(M, i, i == 0 || i == 3 ? 1 : 0);
                    }
                    FormMatrix = MatrixFrom(Values);
                }
                // A form without its own Resources uses the resources of whatever invoked it.
                PdfDict Resources = _doc.GetDict(Form.Dict, "Resources") ?? ParentResources;
                GraphicsState Inner = Gs.Clone();
                // The form matrix applies before the invoking CTM, and the cloned state keeps the
                // form's changes from reaching the caller.
                Inner.Ctm = FormMatrix.Multiply(Gs.Ctm);

                _activeForms.Add(Form);
                try
                {
                    RunContent(Content, Resources, Inner, nDepth + 1);
                }
                finally
                {
                    // Removed in finally, so an exception while running the form still lets later,
                    // separate uses of it run.
                    _activeForms.Remove(Form);
                }
            }

            void DrawImage(GraphicsState Gs, PdfStream Image)
            {
                // An image fills the unit square, with row 0 at its top edge: (0, 1) is the
                // upper-left corner P00, (1, 1) the upper-right P10 and (0, 0) the lower-left P01,
                // matching the three points GDI+ DrawImage takes.
                PointF P00 = Gs.Ctm.Transform(0, 1), P10 = Gs.Ctm.Transform(1, 1), P01 = Gs.Ctm.Transform(0, 0);
                if (!IsDrawable(P00) || !IsDrawable(P10) || !IsDrawable(P01))
                {
                    return;
                }

                double dWidthScaled = Distance(P00, P10);
                double dHeightScaled = Distance(P00, P01);
                // The cross product is the parallelogram's area in pixels; under a quarter pixel
                // nothing is drawn.
                if (Math.Abs((P10.X - P00.X) * (P01.Y - P00.Y) - (P10.Y - P00.Y) * (P01.X - P00.X)) < 0.25)
                {
                    return; // zero-area placement
                }

                // The quadrilateral's axis-aligned extent must touch the page, and never charges
                // more area than the page bitmap itself.
                double dL = P10.X + P01.X - P00.X;
                // (dL, dB) is the fourth corner, P10 + P01 - P00; the bounding box of all four
                // corners is clipped to the bitmap.
                double dB = P10.Y + P01.Y - P00.Y;
                double dMinX = Math.Max(0, Math.Min(Math.Min(P00.X, P10.X), Math.Min(P01.X, dL)));
                double dMaxX = Math.Min(_nBitmapWidth, Math.Max(Math.Max(P00.X, P10.X), Math.Max(P01.X, dL)));
                double dMinY = Math.Max(0, Math.Min(Math.Min(P00.Y, P10.Y), Math.Min(P01.Y, dB)));
                double dMaxY = Math.Min(_nBitmapHeight, Math.Max(Math.Max(P00.Y, P10.Y), Math.Max(P01.Y, dB)));
                if (dMaxX <= dMinX || dMaxY <= dMinY)
                {
                    return; // fully off page (CropBox offsets, negative translations)
                }

                Bitmap Bitmap;
                if (!_images.TryGetValue(Image, out Bitmap))
                {
                    // Decode at no more than the size the image covers on the page.
                    int nTargetMax = Math.Max(_nBitmapWidth, _nBitmapHeight);
                    // Decoded at the size the placement covers, capped by the bitmap's longer
                    // side; the cache means later placements of the same image reuse the first
                    // one's resolution.
                    Bitmap = PdfImageDecoder.Decode(_doc, Image, (int)Math.Min(nTargetMax, Math.Ceiling(dWidthScaled)), (int)Math.Min(nTargetMax, Math.Ceiling(dHeightScaled)));
                    _images[Image] = Bitmap;
                }
                if (Bitmap == null)
                {
                    return;
                }
                // Only the clipped bounding box is charged, so an image overhanging the page costs
                // at most the visible area.
                if (!TrySpendDrawBudget((dMaxX - dMinX) * (dMaxY - dMinY)))
                {
                    return;
                }
                try
                {
                    // A placement GDI+ rejects is ignored, and the page continues.
                    _g.DrawImage(Bitmap, new PointF[] { P00, P10, P01 }, new RectangleF(0, 0, Bitmap.Width, Bitmap.Height), GraphicsUnit.Pixel, _imageAttributes);
                    _bDrewAnything = true;
                }
                catch (Exception ex)
                {
                    _ = ex.Message; // malformed destinations
                }
            }

            void ShowText(GraphicsState Gs, ref PdfMatrix Tm, PdfString Text)
            {
                // An empty or missing string neither draws nor moves the text position.
                if (Text == null || Text.Bytes.Length == 0)
                {
                    return;
                }
                PdfFontInfo Font = Gs.Font ?? PdfFontInfo.Fallback;
                double dSize = Gs.FontSize;
                double dHorizontalScale = Gs.HorizontalScale;
                PdfMatrix StartTm = Tm;

                // Replacement glyphs stay in the glyph run as measured words (they stand in for
                // something the reader could not map); bare whitespace closes the current word.
                StringBuilder TextBuffer = new StringBuilder();
                // Word spans measured in unscaled text-space units from the run's start, used for
                // the grey bars.
                List<double> WordStarts = new List<double>();
                List<double> WordEnds = new List<double>();
                double dBaseX = 0;
                double dWordStart = -1;
                int nTotalCodes = 0;
                int nUnknownCodes = 0;

                foreach (int nCode in Font.ReadCodes(Text.Bytes))
                {
                    string sText = Font.CodeToText(nCode);
                    // Word spacing applies only to the single-byte code 32, never to two-byte
                    // codes.
                    bool bWordSpace = !Font.TwoByteCodes && nCode == 32;
                    // Width 500, size 12, no spacing and Tz 100 advance 500 / 1000 x 12 = 6 units.
                    double dHorizontal = (Font.GetWidth(nCode) / 1000.0 * dSize + Gs.CharSpacing + (bWordSpace ? Gs.WordSpacing : 0)) * dHorizontalScale;

                    bool bBlank = IsBlank(sText);
                    if (bBlank)
                    {
                        if (dWordStart >= 0)
                        {
                            WordStarts.Add(dWordStart);
                            WordEnds.Add(dBaseX);
                            dWordStart = -1;
                        }
                        // A blank mapping closes the current word and adds one space; an empty
                        // mapping adds nothing to the text.
                        if (sText.Length > 0)
                        {
                            TextBuffer.Append(' ');
                        }
                    }
                    else
                    {
                        if (dWordStart < 0)
                        {
                            dWordStart = dBaseX;
                        }
                        nTotalCodes++;
                        // Unknown glyphs count toward the word's extent and the unknown ratio but
                        // add no characters.
                        if (sText == PdfFontInfo.UNKNOWN_GLYPH)
                        {
                            nUnknownCodes++;
                        }
                        else
                        {
                            TextBuffer.Append(sText);
                        }
                    }
                    dBaseX += dHorizontal;
                }
                if (dWordStart >= 0)
                {
                    WordStarts.Add(dWordStart);
                    WordEnds.Add(dBaseX);
                }
                // Tm advances by the run's whole width even when nothing is drawn, so following
                // text stays in place.
                Tm = PdfMatrix.Translate(dBaseX, 0).Multiply(Tm);

                if (Gs.RenderMode == 3 || Gs.RenderMode == 7 || WordStarts.Count == 0)
                {
                    return; // invisible text layers (OCR over scans) must not appear as dark bars
                }

                // Maps text space at the run's start to bitmap pixels; later positions in the run
                // come from dBaseX alone.
                PdfMatrix Total = StartTm.Multiply(Gs.Ctm);
                // Scaled glyph height in pixels.
                double dPixelSize = Math.Abs(dSize) * Total.VerticalScale;
                // Size 12 under a CTM scale of 0.5 gives 6 pixels; anything over 4096 pixels or
                // NaN is dropped.
                if (dPixelSize < MIN_GREEKED_TEXT_PIXELS || dPixelSize > 4096 || double.IsNaN(dPixelSize))
                {
                    return; // sub-pixel, invalid or nonsense -- never amplify bad geometry
                }

                // Show characters only where their preview is trustworthy: an unmirrored,
                // unskewed axis-aligned placement, a font that can produce letters and a run that
                // is mostly known glyphs. Everywhere else the measured words are drawn as greyed bars.
                bool bCleanFrame = Total.A > 0 && Total.D < 0 && Math.Abs(Total.B) <= 0.05 * Total.A && Math.Abs(Total.C) <= 0.05 * Math.Abs(Total.D);
                // At most a third of the visible codes may be unknown: 3 unknown in 9 still draws
                // letters, 4 in 9 falls back to bars.
                bool bMostlyKnown = Font.CanDecode && nUnknownCodes * 3 <= nTotalCodes;
                string sRunText = TextBuffer.ToString();
                if (dPixelSize >= MIN_DRAWN_TEXT_PIXELS && bCleanFrame && bMostlyKnown && sRunText.Trim().Length > 0)
                {
                    // The whole run is drawn as one string from its start point using the
                    // substitute face's own advances rather than the PDF widths.
                    DrawTextRun(sRunText, Total.Transform(0, Gs.Rise), dPixelSize, Font);
                }
                else
                {
                    // Bars sit 0.3 em above the baseline, plus any text rise.
                    DrawGreekedWords(Total, WordStarts, WordEnds, Gs.Rise + 0.3 * dSize, dPixelSize);
                }
            }

            /// <summary>
            /// An empty string counts as blank.
            /// </summary>
            static bool IsBlank(string sText)
            {
                for (int i = 0; i < sText.Length; i++)
                {
                    if (!char.IsWhiteSpace(sText[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            void DrawTextRun(string sText, PointF Baseline, double dPixelSize, PdfFontInfo Font)
            {
                if (!IsDrawable(Baseline))
                {
                    return;
                }
                // Each character is charged as a square of the pixel size.
                if (!TrySpendDrawBudget(sText.Length * dPixelSize * dPixelSize))
                {
                    return;
                }
                GdiFontEntry FontEntry = GetGdiFont((float)dPixelSize, Font.Bold, Font.Italic, Font.Serif);
                // The font's ascent moves the top-left drawing origin onto the PDF baseline.
                _g.DrawString(sText, FontEntry.Font, _textBrush, Baseline.X, Baseline.Y - FontEntry.Ascent, _textFormat);
                // Reached only after the budget was granted, and after the DrawString call
                // returns.
                _bDrewAnything = true;
            }

            void DrawGreekedWords(PdfMatrix TextToBitmap, List<double> WordStarts, List<double> WordEnds, double dBarY, double dPixelSize)
            {
                // Bars are 40 percent of the glyph height thick, and at least one pixel.
                float fBarWidth = (float)Math.Max(1.0, dPixelSize * 0.4);
                using (Pen BarPen = new Pen(_greekColor, fBarWidth))
                {
                    for (int i = 0; i < WordStarts.Count; i++)
                    {
                        PointF P1 = TextToBitmap.Transform(WordStarts[i], dBarY);
                        PointF P2 = TextToBitmap.Transform(WordEnds[i], dBarY);
                        double dLength = Distance(P1, P2);
                        // Words that map off the drawable area or shorter than half a pixel are
                        // skipped without ending the run.
                        if (!IsDrawable(P1) || !IsDrawable(P2) || dLength < 0.5)
                        {
                            continue;
                        }
                        // On refusal, TrySpendDrawBudget has already stopped interpretation, so
                        // the remaining words are not drawn.
                        if (!TrySpendDrawBudget(dLength * fBarWidth))
                        {
                            return;
                        }
                        _g.DrawLine(BarPen, P1, P2);
                        _bDrewAnything = true;
                    }
                }
            }

            GdiFontEntry GetGdiFont(float fPixels, bool bBold, bool bItalic, bool bSerif)
            {
                // Half-pixel steps keep the number of cached fonts small while staying within a
                // fraction of a pixel of the requested size.
                fPixels = Math.Max(1, (float)(Math.Round(fPixels * 2) / 2.0));
                // 11.3 pixels rounds to 11.5, and a bold serif font at that size is cached under
                // "11.5bs".
                string sKey = fPixels.ToString(CultureInfo.InvariantCulture) + (bBold ? "b" : "") + (bItalic ? "i" : "") + (bSerif ? "s" : "");
                GdiFontEntry FontEntry;
                if (_gdiFonts.TryGetValue(sKey, out FontEntry))
                {
                    return FontEntry;
                }
                FontFamily Family = bSerif ? _serifFamily : _sansFamily;
                FontStyle Style = FontStyle.Regular;
                if (bBold) Style |= FontStyle.Bold;
                if (bItalic) Style |= FontStyle.Italic;
                // A face without the requested style falls back to regular instead of failing.
                if (!Family.IsStyleAvailable(Style))
                {
                    Style = FontStyle.Regular;
                }
                FontEntry = new GdiFontEntry();
                FontEntry.Font = new Font(Family, fPixels, Style, GraphicsUnit.Pixel);
                // The ascent in pixels is the size times the family's cell ascent divided by its
                // em height.
                FontEntry.Ascent = (fPixels * Family.GetCellAscent(Style)) / Family.GetEmHeight(Style);
                _gdiFonts[sKey] = FontEntry;
                return FontEntry;
            }

            bool TrySpendDrawBudget(double dPixels)
            {
                // The negated test also refuses NaN; on refusal the remaining budget is zeroed and
                // the operator count is set to its cap, which ends this content stream and every
                // enclosing one at their next loop check.
                if (!(dPixels <= _dDrawBudget))
                {
                    _dDrawBudget = 0;
                    _nOperators = MAX_CONTENT_OPERATORS; // hostile page: stop interpreting, keep the preview so far
                    return false;
                }
                _dDrawBudget -= dPixels;
                return true;
            }

            static bool IsDrawable(PointF Point)
            {
                // Coordinates must be real numbers within plus or minus one million pixels before
                // they are passed to GDI+.
                return !float.IsNaN(Point.X) && !float.IsNaN(Point.Y) && Math.Abs(Point.X) < 1e6f && Math.Abs(Point.Y) < 1e6f;
            }

            static double Distance(PointF P1, PointF P2)
            {
                // Euclidean distance, used for image sizes on the page and bar lengths.
                double dx = P2.X - P1.X, dy = P2.Y - P1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }
    }
}
