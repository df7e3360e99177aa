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
  public static class SimpleRtfParser
  {

    /// <summary>
    /// Upper bound in pixels for either side of the preview bitmap; larger requested sizes are
    /// reduced to it before the scale is chosen.
    /// </summary>
    const int MAX_PREVIEW_PIXELS = 4096;
    /// <summary>
    /// The preview walk stops once this many characters, whitespace included, have been appended to
    /// the builder, so very long documents only contribute their start.
    /// </summary>
    const int MAX_PREVIEW_CHARS = 20000;
    /// <summary>
    /// Nesting beyond this many stack entries is tracked only by a counter, so deeper groups share
    /// the state object of the deepest tracked group.
    /// </summary>
    const int MAX_PREVIEW_GROUP_DEPTH = 1000;
    /// <summary>
    /// Words whose em size on the bitmap reaches this many pixels are drawn as real text; at the
    /// default 12 pt (240 twips) this needs a scale of about 0.021 pixels per twip.
    /// </summary>
    const float MIN_PREVIEW_TEXT_PIXELS = 5f;
    /// <summary>
    /// Words between this size and MIN_PREVIEW_TEXT_PIXELS are drawn as grey bars; below it nothing
    /// is drawn for them.
    /// </summary>
    const float MIN_PREVIEW_GREEK_PIXELS = 0.3f;

    /// <summary>
    /// Extract plain text from an RTF document. Best-effort — does not attempt to
    /// fully interpret the RTF spec. Handles common cases: text, basic formatting
    /// markup ignored, hex escapes, unicode escapes, common pars/breaks/tabs,
    /// skipping embedded pictures/objects/field codes.
    /// </summary>
    public static string ToPlainText(string sRtf)
    {
      // The output is exactly the projection's Ch values in order, so a null or empty input gives
      // an empty string.
      List<RtfPlainChar> tokens = BuildPlainTextProjection(sRtf);
      StringBuilder sb = new StringBuilder(tokens.Count);
      for (int i = 0; i < tokens.Count; i++)
        sb.Append(tokens[i].Ch);
      return sb.ToString();
    }

    /// <summary>
    /// True when the bytes start with the "{\rtf" signature, after an optional
    /// UTF-8 BOM and leading whitespace.
    /// </summary>
    public static bool LooksLikeRtf(byte[] Bytes)
    {
      if (Bytes == null)
        return false;
      int i = 0;
      // Only a UTF-8 byte order mark is recognised; it moves the start past its three bytes.
      if (Bytes.Length >= 3 && Bytes[0] == 0xEF && Bytes[1] == 0xBB && Bytes[2] == 0xBF)
        i = 3;
      // Only ASCII space, tab, CR and LF are skipped, and the scan stops at index 1024, so longer
      // leading whitespace makes the check fail. Example: EF BB BF 20 7B 5C 72 74 66 skips the
      // mark and one space, i is 4, and 4 + 5 = 9 fits the nine bytes, so the result is true.
      while (i < Bytes.Length && i < 1024 && (Bytes[i] == ' ' || Bytes[i] == '\t' || Bytes[i] == '\r' || Bytes[i] == '\n'))
        i++;
      // The signature match is case-sensitive and needs all five bytes to be present after the
      // skipped prefix.
      return i + 5 <= Bytes.Length && Bytes[i] == '{' && Bytes[i + 1] == '\\' && Bytes[i + 2] == 'r' && Bytes[i + 3] == 't' && Bytes[i + 4] == 'f';
    }

    // Skip destinations whose contents we never want to emit:
    //  - metadata: fonttbl, colortbl, stylesheet, info, ...
    //  - embedded pictures: pict, shppict, nonshppict (content)
    //  - OLE objects: object, objdata, objclass, objname (content)
    // Plus field results and field instructions, bookmarks, annotations and
    // other word-processor internals (xmlnstbl, themedata,
    // colorschememapping, latentstyles, ...).
    static readonly HashSet<string> _skipDestinations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "fonttbl", "colortbl", "stylesheet", "stylerestrictions", "listtable",
      "listoverridetable", "rsidtable", "generator", "info", "pict",
      "object", "objdata", "objclass", "objname", "objdata", "result",
      "fldinst", "xmlnstbl", "themedata", "colorschememapping",
      "latentstyles", "panose", "filetbl", "operator", "datastore",
      "bkmkstart", "bkmkend", "atnid", "atnauthor", "atndate", "atnicn",
      "atnref", "atntime", "annotation", "revtbl", "wgrffmtfilter",
      "protusertbl", "shppict", "nonshppict", "blipuid", "mmath",
      "background"
    };

    // Footer and footnote destinations are skipped only in the preview
    // renderer; plain-text extraction keeps their text.
    static readonly HashSet<string> _previewOnlySkipDestinations = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "footer", "footerl", "footerr", "footerf",
      "footnote", "ftnsep", "ftnsepc", "ftncn",
      "aftnsep", "aftnsepc", "aftncn"
    };

    /// <summary>Decode RTF bytes (UTF-8 with BOM or Windows-1252) and render a first-page preview.</summary>
    public static Image GetPreviewImage(byte[] RtfBytes, int nMaxWidth, int nMaxHeight, out string sError)
    {
      // sError is cleared first so it is empty on success; every failure returns null with a
      // message instead of throwing.
      sError = "";
      if (RtfBytes == null || RtfBytes.Length == 0)
      {
        sError = "No RTF data was supplied.";
        return null;
      }
      string sRtf;
      try
      {
        // With a byte order mark the three marker bytes are dropped before UTF-8 decoding; all
        // other input is read as Windows-1252.
        sRtf = (RtfBytes.Length >= 3 && RtfBytes[0] == 0xEF && RtfBytes[1] == 0xBB && RtfBytes[2] == 0xBF)
          ? Encoding.UTF8.GetString(RtfBytes, 3, RtfBytes.Length - 3)
          : Encoding.GetEncoding(1252).GetString(RtfBytes);
      }
      catch (Exception ex)
      {
        sError = "Could not decode RTF bytes: " + ex.Message;
        return null;
      }
      // The string overload repeats the signature check on the decoded text, so a successful
      // decode alone does not make the bytes count as RTF.
      return GetPreviewImage(sRtf, nMaxWidth, nMaxHeight, out sError);
    }

    /// <summary>Render the first page of an RTF document as a 32-bit preview image scaled to fit the given size.</summary>
    public static Image GetPreviewImage(string sRtf, int nMaxWidth, int nMaxHeight, out string sError)
    {
      sError = "";
      // Leading whitespace of any kind is trimmed before the check, and the match on the signature
      // is ordinal and case-sensitive.
      if (string.IsNullOrEmpty(sRtf) || !sRtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
      {
        sError = "The supplied text is not RTF (missing '{\\rtf' signature).";
        return null;
      }
      // Layout building and painting both run inside this try, so an exception from either becomes
      // an error message and a null image.
      try
      {
        PreviewDocument document = BuildPreviewDocument(sRtf);
        // A document whose appended characters are all whitespace counts as empty; hidden text and
        // text in skipped groups never reach the builder, so they do not count either, and no
        // bitmap is created.
        if (!document.HasVisibleText)
        {
          sError = "The RTF has no visible text to preview.";
          return null;
        }
        return RenderPreview(document, nMaxWidth, nMaxHeight);
      }
      catch (Exception ex)
      {
        sError = "Could not render RTF preview: " + ex.Message;
        return null;
      }
    }

    /// <summary>
    /// Walk the RTF source and emit one <see cref="RtfPlainChar"/> per
    /// plain-text character, each carrying the [RawStart, RawStart+RawLen)
    /// range in the source string it came from.  Paragraph / row / line /
    /// page / section breaks become '\n', tabs become '\t'; skipped
    /// destinations and the fallback characters consumed after \u produce
    /// no token.  The returned list's Chars, concatenated, are what
    /// <see cref="ToPlainText"/> returns.
    ///
    /// Fallback characters following a \u escape (as many as the current
    /// \uc value) are consumed without a token; their source width is added
    /// to the RawLen of the preceding \u token.
    /// </summary>
    public static List<RtfPlainChar> BuildPlainTextProjection(string sRtf)
    {
      // RawStart and RawLen let a caller map each output character back to the source span that
      // produced it.
      List<RtfPlainChar> Result = new List<RtfPlainChar>();
      if (string.IsNullOrEmpty(sRtf))
        return Result;

      int iLen = sRtf.Length;
      int i = 0;

      Stack<GroupState> stack = new Stack<GroupState>();
      stack.Push(new GroupState { Skip = false, UnicodeSkipCount = 1, IsFirstTokenInGroup = false });

      int nUnicodeFallbackCharsToSkip = 0;
      // Index of the last \u token whose RawLen absorbs the fallback
      // characters still to be skipped; -1 when there is none.
      int iPendingUnicodeResultIndex = -1;

      while (i < iLen)
      {
        char c = sRtf[i];
        // top is the state object on the stack, so changes made through it to Skip,
        // UnicodeSkipCount or the first-token flag last until this group closes.
        GroupState top = stack.Peek();

        if (c == '{')
        {
          stack.Push(new GroupState
          {
            Skip = top.Skip,
            UnicodeSkipCount = top.UnicodeSkipCount,
            IsFirstTokenInGroup = true
          });
          // An opening brace counts as the parent's first token, so a destination word that
          // follows a nested group no longer names the parent.
          top.IsFirstTokenInGroup = false;
          nUnicodeFallbackCharsToSkip = 0;
          iPendingUnicodeResultIndex = -1;
          i++;
          continue;
        }
        if (c == '}')
        {
          // A closing brace with no open group is ignored instead of popping the root state.
          if (stack.Count > 1) stack.Pop();
          nUnicodeFallbackCharsToSkip = 0;
          iPendingUnicodeResultIndex = -1;
          i++;
          continue;
        }
        if (c == '\r' || c == '\n')
        {
          // Bare CR / LF in RTF source are not text.
          i++;
          continue;
        }
        if (c == '\\')
        {
          int iTokenStart = i;
          i++; // past backslash
          // A lone backslash at the very end of the source ends the walk.
          if (i >= iLen) break;

          char ctrlChar = sRtf[i];

          // Char.IsLetter also accepts non-ASCII letters, so the word name is the whole run of
          // letters after the backslash.
          if (Char.IsLetter(ctrlChar))
          {
            // control word
            int iNameStart = i;
            while (i < iLen && Char.IsLetter(sRtf[i])) i++;
            string sWord = sRtf.Substring(iNameStart, i - iNameStart);

            int iParamStart = i;
            bool bHasParam = false;
            // The parameter is an optional minus sign followed by digits. If the digits overflow
            // Int32, or a minus has no digits, TryParse fails and iParam stays 0 while bHasParam
            // is still true.
            if (i < iLen && sRtf[i] == '-')
            {
              i++;
              bHasParam = true;
            }
            while (i < iLen && Char.IsDigit(sRtf[i]))
            {
              i++;
              bHasParam = true;
            }
            int iParam = 0;
            if (bHasParam)
              int.TryParse(sRtf.Substring(iParamStart, i - iParamStart), out iParam);

            // One optional delimiter space is consumed by the parser.
            if (i < iLen && sRtf[i] == ' ') i++;

            // iTokenEnd includes the delimiter space, so the token for "\par " has RawLen 5.
            int iTokenEnd = i;
            // HandleControlWord runs before the destination check below, so the group's first word
            // is itself handled under the Skip value the group inherited.
            HandleControlWord(sWord, bHasParam, iParam, top, Result,
              iTokenStart, iTokenEnd,
              ref nUnicodeFallbackCharsToSkip, ref iPendingUnicodeResultIndex);

            // The first control word of a group names its destination: a
            // known skip destination hides the group, \shptxt shows it.
            // Groups with any other first word keep the inherited Skip.
            if (top.IsFirstTokenInGroup)
            {
              // This comparison is case-sensitive while _skipDestinations ignores case, so
              // \FONTTBL also hides its group but \SHPTXT does not reveal one.
              if (sWord == "shptxt")
              {
                top.Skip = false;
              }
              else if (_skipDestinations.Contains(sWord))
              {
                top.Skip = true;
              }
              top.IsFirstTokenInGroup = false;
            }
            continue;
          }

          // control symbol
          i++;

          if (ctrlChar == '\'')
          {
            // \'XX hex escape — 4 bytes total: '\',''',hex1,hex2.
            if (i + 1 < iLen)
            {
              // Both characters are taken even when they are not hex digits; if parsing fails, all
              // four characters are consumed, nothing is emitted and no fallback character is
              // counted. With fewer than two characters left, only the backslash and quote are
              // consumed.
              string sHex = sRtf.Substring(i, 2);
              i += 2;
              int iTokenWidth = i - iTokenStart;
              int parsed;
              if (int.TryParse(sHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
              {
                if (nUnicodeFallbackCharsToSkip > 0)
                {
                  ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
                    ref iPendingUnicodeResultIndex, iTokenWidth);
                }
                else if (!top.Skip)
                {
                  // The byte is decoded as Windows-1252.
                  char decoded = SimpleRtfParser.Cp1252.Decode((byte)parsed);
                  // Bytes outside 0x80 to 0x9F become the char with the same number, so \'e9
                  // yields char 0xE9 with RawLen 4.
                  Result.Add(new RtfPlainChar { Ch = decoded, RawStart = iTokenStart, RawLen = iTokenWidth });
                }
              }
            }
            top.IsFirstTokenInGroup = false;
            continue;
          }

          // \* sets Skip but leaves the first-token flag as it was, so the next control word is
          // still checked: a group starting with \*\shptxt becomes visible again, while \*
          // followed by any other word stays hidden.
          if (ctrlChar == '*')
          {
            // \* — destination marker: drop the entire group
            top.Skip = true;
            continue;
          }
          if (ctrlChar == '~')
          {
            if (nUnicodeFallbackCharsToSkip > 0)
            {
              ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
                ref iPendingUnicodeResultIndex, i - iTokenStart);
            }
            else if (!top.Skip)
            {
              // \~ — non-breaking space → normal space
              Result.Add(new RtfPlainChar { Ch = ' ', RawStart = iTokenStart, RawLen = i - iTokenStart });
            }
            top.IsFirstTokenInGroup = false;
            continue;
          }
          if (ctrlChar == '_')
          {
            if (nUnicodeFallbackCharsToSkip > 0)
            {
              ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
                ref iPendingUnicodeResultIndex, i - iTokenStart);
            }
            else if (!top.Skip)
            {
              // \_ — non-breaking hyphen → normal hyphen
              Result.Add(new RtfPlainChar { Ch = '-', RawStart = iTokenStart, RawLen = i - iTokenStart });
            }
            top.IsFirstTokenInGroup = false;
            continue;
          }
          // Escaped braces and backslash are emitted as the literal character, with RawLen 2.
          if (ctrlChar == '{' || ctrlChar == '}' || ctrlChar == '\\')
          {
            if (nUnicodeFallbackCharsToSkip > 0)
            {
              ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
                ref iPendingUnicodeResultIndex, i - iTokenStart);
            }
            else if (!top.Skip)
            {
              Result.Add(new RtfPlainChar { Ch = ctrlChar, RawStart = iTokenStart, RawLen = i - iTokenStart });
            }
            top.IsFirstTokenInGroup = false;
            continue;
          }
          if (ctrlChar == '\r' || ctrlChar == '\n')
          {
            if (nUnicodeFallbackCharsToSkip > 0)
            {
              ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
                ref iPendingUnicodeResultIndex, i - iTokenStart);
            }
            else if (!top.Skip)
            {
              // backslash before a line break ends the paragraph, like \par
              Result.Add(new RtfPlainChar { Ch = '\n', RawStart = iTokenStart, RawLen = i - iTokenStart });
            }
            top.IsFirstTokenInGroup = false;
            continue;
          }
          // Any other control symbol, such as \-, consumes two characters and produces nothing.
          top.IsFirstTokenInGroup = false;
          // unknown control symbol: ignore
          continue;
        }

        // plain text
        if (nUnicodeFallbackCharsToSkip > 0)
        {
          // A literal fallback character after \u: consume it and extend
          // the preceding \u token's RawLen by the one source character.
          ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
            ref iPendingUnicodeResultIndex, 1);
        }
        else if (!top.Skip)
        {
          Result.Add(new RtfPlainChar { Ch = c, RawStart = i, RawLen = 1 });
        }
        top.IsFirstTokenInGroup = false;
        i++;
      }
      return Result;
    }

    private static void HandleControlWord(string sWord, bool bHasParam, int iParam,
      GroupState Top, List<RtfPlainChar> Result, int iTokenStart, int iTokenEnd,
      ref int nUnicodeFallbackCharsToSkip, ref int iPendingUnicodeResultIndex)
    {
      switch (sWord)
      {
        case "par":
        case "row":
        case "line":
        case "page":
        case "sect":
          // A break word arriving while fallback characters are pending is counted as a fallback
          // character rather than emitted as a break.
          if (nUnicodeFallbackCharsToSkip > 0)
          {
            ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
              ref iPendingUnicodeResultIndex, iTokenEnd - iTokenStart);
          }
          else if (!Top.Skip)
          {
            Result.Add(new RtfPlainChar { Ch = '\n', RawStart = iTokenStart, RawLen = iTokenEnd - iTokenStart });
          }
          break;
        case "tab":
          if (nUnicodeFallbackCharsToSkip > 0)
          {
            ConsumeUnicodeFallback(Result, ref nUnicodeFallbackCharsToSkip,
              ref iPendingUnicodeResultIndex, iTokenEnd - iTokenStart);
          }
          else if (!Top.Skip)
          {
            Result.Add(new RtfPlainChar { Ch = '\t', RawStart = iTokenStart, RawLen = iTokenEnd - iTokenStart });
          }
          break;
        case "uc":
          Top.UnicodeSkipCount = bHasParam ? iParam : 1;
          break;
        case "u":
          {
            int cp = iParam;
            if (cp < 0) cp += 0x10000;
            int iSkipToken = Top.UnicodeSkipCount;
            if (cp >= 0 && cp <= 0xFFFF && !Top.Skip)
            {
              Result.Add(new RtfPlainChar { Ch = (char)cp, RawStart = iTokenStart, RawLen = iTokenEnd - iTokenStart });
              // record so the following fallback characters can extend
              // this token's RawLen
              iPendingUnicodeResultIndex = iSkipToken > 0
                ? (Result.Count - 1)
                : -1;
            }
            else
            {
              iPendingUnicodeResultIndex = -1;
            }
            nUnicodeFallbackCharsToSkip = iSkipToken;
            break;
          }
      }
    }

    /// <summary>
    /// Callers pass the source width of the consumed item: 1 for a literal character, 4 for a hex
    /// escape, 2 for a control symbol, or the full length of a control word.
    /// </summary>
    private static void ConsumeUnicodeFallback(List<RtfPlainChar> Result,
      ref int nUnicodeFallbackCharsToSkip, ref int iPendingUnicodeResultIndex,
      int iRawWidth)
    {
      nUnicodeFallbackCharsToSkip--;
      if (iPendingUnicodeResultIndex >= 0)
      {
        RtfPlainChar token = Result[iPendingUnicodeResultIndex];
        token.RawLen += iRawWidth;
        Result[iPendingUnicodeResultIndex] = token;
      }
      if (nUnicodeFallbackCharsToSkip == 0)
        iPendingUnicodeResultIndex = -1;
    }

    // Builds a simplified layout model (paragraphs, runs, table rows and page
    // geometry) from the RTF source.  Hidden runs are ignored.
    private static PreviewDocument BuildPreviewDocument(string sRtf)
    {
      PreviewDocument document = new PreviewDocument();
      PreviewBuilder builder = new PreviewBuilder(document);
      Stack<PreviewGroupState> stack = new Stack<PreviewGroupState>();
      stack.Push(new PreviewGroupState { UnicodeSkipCount = 1, Char = PreviewCharFormat.Default, Para = PreviewParaFormat.Default });
      int nDeepGroupsRemaining = 0, nUnicodeFallbackCharsToSkip = 0, iLen = sRtf.Length, i = 0;
      bool bSeenSectionBreak = false;

      // The walk ends at the end of the source or once MAX_PREVIEW_CHARS characters have been
      // appended; either way Finish below closes whatever is still open.
      while (i < iLen && builder.VisibleChars < MAX_PREVIEW_CHARS)
      {
        char c = sRtf[i];
        PreviewGroupState top = stack.Peek();

        if (c == '{')
        {
          // Past the depth cap a brace only increments nDeepGroupsRemaining, so formatting and
          // Skip changes in those groups land on the deepest tracked state and are not undone when
          // they close.
          if (stack.Count < MAX_PREVIEW_GROUP_DEPTH)
          {
            PreviewGroupState child = top.Clone();
            child.IsFirstTokenInGroup = true;
            stack.Push(child);
          }
          else
          {
            nDeepGroupsRemaining++;
          }
          top.IsFirstTokenInGroup = false;
          nUnicodeFallbackCharsToSkip = 0;
          i++;
          continue;
        }
        if (c == '}')
        {
          // Closing braces first pay off untracked deep groups, so the tracked stack pops only
          // when the matching tracked group ends.
          if (nDeepGroupsRemaining > 0) nDeepGroupsRemaining--;
          else if (stack.Count > 1) stack.Pop();
          nUnicodeFallbackCharsToSkip = 0;
          i++;
          continue;
        }
        if (c == '\r' || c == '\n')
        {
          i++;
          continue;
        }
        if (c == '\\')
        {
          i++;
          if (i >= iLen) break;
          char ctrlChar = sRtf[i];
          // Control words are parsed exactly as in the plain-text walk, including the optional
          // minus, the digit run and one delimiter space.
          if (Char.IsLetter(ctrlChar))
          {
            int iNameStart = i;
            while (i < iLen && Char.IsLetter(sRtf[i])) i++;
            string sWord = sRtf.Substring(iNameStart, i - iNameStart);
            int iParamStart = i;
            bool bHasParam = false;
            if (i < iLen && sRtf[i] == '-') { i++; bHasParam = true; }
            while (i < iLen && Char.IsDigit(sRtf[i])) { i++; bHasParam = true; }
            int iParam = 0;
            if (bHasParam) Int32.TryParse(sRtf.Substring(iParamStart, i - iParamStart), out iParam);
            if (i < iLen && sRtf[i] == ' ') i++; // delimiter space
            // Formatting words change top, which is the stack's own object, so their effect lasts
            // until this group closes.
            HandlePreviewControlWord(sWord, bHasParam, iParam, top, document, builder, ref nUnicodeFallbackCharsToSkip, ref bSeenSectionBreak);
            // The first word of a group names its destination; here footer and footnote groups are
            // hidden as well.
            if (top.IsFirstTokenInGroup)
            {
              if (sWord == "shptxt")
              {
                top.Skip = false;
              }
              else if (_skipDestinations.Contains(sWord) || _previewOnlySkipDestinations.Contains(sWord))
              {
                // Only known destination names are suppressed; groups
                // with any other first word stay visible.
                top.Skip = true;
              }
              top.IsFirstTokenInGroup = false;
            }
            continue;
          }
          // Past the symbol character; literal stays '\0' when the symbol yields no text.
          i++;
          char literal = '\0';
          if (ctrlChar == '\'')
          {
            if (i + 1 < iLen)
            {
              string hex = sRtf.Substring(i, 2);
              i += 2;
              int parsed;
              // '\0' also marks "no character", so \'00 or an unparseable escape appends nothing
              // and consumes no fallback character.
              if (Int32.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
                literal = SimpleRtfParser.Cp1252.Decode((byte)parsed);
            }
            top.IsFirstTokenInGroup = false;
          }
          else if (ctrlChar == '*') { top.Skip = true; continue; }
          else if (ctrlChar == '~') literal = ' ';
          else if (ctrlChar == '_') literal = '-';
          else if (ctrlChar == '{' || ctrlChar == '}' || ctrlChar == '\\') literal = ctrlChar;
          else if (ctrlChar == '\r' || ctrlChar == '\n') { if (!top.Skip) builder.EndParagraph(top.Para, top.Char); top.IsFirstTokenInGroup = false; continue; }
          if (literal != '\0')
          {
            // A character following \u is consumed as fallback before the
            // Skip and hidden checks.
            if (nUnicodeFallbackCharsToSkip > 0) nUnicodeFallbackCharsToSkip--;
            else if (!top.Skip && !top.Char.Hidden) builder.Append(literal, top.Char);
          }
          top.IsFirstTokenInGroup = false;
          continue;
        }

        // Plain characters first satisfy pending fallback; otherwise they are appended only when
        // the group is neither skipped nor hidden by \v.
        if (nUnicodeFallbackCharsToSkip > 0) nUnicodeFallbackCharsToSkip--;
        else if (!top.Skip && !top.Char.Hidden) builder.Append(c, top.Char);
        top.IsFirstTokenInGroup = false;
        i++;
      }

      // Trailing content uses the formatting of the group the walk stopped in, which is the root
      // when braces balance and the whole source was read.
      PreviewGroupState state = stack.Peek();
      builder.Finish(state.Para, state.Char);
      return document;
    }

    /// <summary>
    /// Character-producing words obey fallback, Skip and \v hiding, while paragraph, page, cell and
    /// row breaks check only Skip.
    /// </summary>
    private static void HandlePreviewControlWord(string sWord, bool bHasParam, int iParam, PreviewGroupState Top, PreviewDocument Document, PreviewBuilder Builder, ref int nUnicodeFallbackCharsToSkip, ref bool bSeenSectionBreak)
    {
      char meaning = '\0';
      switch (sWord)
      {
        case "tab": meaning = '\t'; break;
        case "line": meaning = '\n'; break;
        case "emdash": meaning = '—'; break;
        case "endash": meaning = '–'; break;
        case "bullet": meaning = '•'; break;
        case "lquote": meaning = '‘'; break;
        case "rquote": meaning = '’'; break;
        case "ldblquote": meaning = '“'; break;
        case "rdblquote": meaning = '”'; break;
        case "emspace": case "enspace": case "qmspace": meaning = ' '; break;
      }
      // Typographic words map to one character and follow the same fallback and hidden rules as
      // literal text; they never reach the second switch.
      if (meaning != '\0') { if (nUnicodeFallbackCharsToSkip > 0) nUnicodeFallbackCharsToSkip--; else if (!Top.Skip && !Top.Char.Hidden) Builder.Append(meaning, Top.Char); return; }
      switch (sWord)
      {
        // \par checks only Skip, so a paragraph mark inside \v hidden text still ends the
        // paragraph.
        case "par": if (!Top.Skip) Builder.EndParagraph(Top.Para, Top.Char); break;
        // A section break is recorded even inside a skipped group, so
        // section-level page geometry after it is ignored.
        case "sect": if (!Top.Skip) Builder.EndParagraph(Top.Para, Top.Char); bSeenSectionBreak = true; break;
        case "page": if (!Top.Skip) Builder.PageBreak(Top.Para, Top.Char); break;
        case "cell": if (!Top.Skip) Builder.EndCell(Top.Para, Top.Char); break;
        // Nested table cells and rows are flattened into the enclosing cell as a tab and a line
        // break.
        case "nestcell": if (!Top.Skip && !Top.Char.Hidden) Builder.Append('\t', Top.Char); break;
        case "row": if (!Top.Skip) Builder.EndRow(Top.Para, Top.Char); break;
        case "nestrow": if (!Top.Skip && !Top.Char.Hidden) Builder.Append('\n', Top.Char); break;
        case "uc": Top.UnicodeSkipCount = bHasParam ? Math.Max(0, iParam) : 1; break;
        case "u":
        {
          int cp = iParam < 0 ? iParam + 0x10000 : iParam;
          if (cp >= 0 && cp <= 0xFFFF && !Top.Skip && !Top.Char.Hidden) Builder.Append((char)cp, Top.Char);
          nUnicodeFallbackCharsToSkip = Top.UnicodeSkipCount;
          break;
        }
        // \plain restores 12 pt regular visible text and leaves the paragraph format alone.
        case "plain": Top.Char = PreviewCharFormat.Default; break;
        // The size is in half points, so \fs24 is 12 pt; a missing, zero or negative value gives
        // 24, and large values are capped, e.g. \fs5000 becomes 3276.
        case "fs": Top.Char.HalfPoints = bHasParam && iParam > 0 ? Math.Min(iParam, 3276) : 24; break;
        // Toggle words follow one rule: \b and \b1 turn bold on, \b0 turns it off.
        case "b": Top.Char.Bold = !bHasParam || iParam != 0; break;
        case "i": Top.Char.Italic = !bHasParam || iParam != 0; break;
        case "v": Top.Char.Hidden = !bHasParam || iParam != 0; break;
        case "pard": Top.Para = PreviewParaFormat.Default; break;
        // Justified and distributed alignment are both drawn as left-aligned.
        case "ql": case "qj": case "qd": Top.Para.Alignment = 'l'; break;
        case "qc": Top.Para.Alignment = 'c'; break;
        case "qr": Top.Para.Alignment = 'r'; break;
        // Indents are twips and may be negative; PaintParagraph drops them when they leave less
        // than 360 twips of line.
        case "li": Top.Para.LeftIndent = iParam; break;
        case "ri": Top.Para.RightIndent = iParam; break;
        case "fi": Top.Para.FirstIndent = iParam; break;
        case "sb": Top.Para.SpaceBefore = Math.Max(0, iParam); break;
        case "sa": Top.Para.SpaceAfter = Math.Max(0, iParam); break;
        // \intbl makes the next paragraph end go into the current table cell instead of becoming a
        // block of its own.
        case "intbl": Top.Para.InTable = true; break;
        // Row-definition words change builder state directly, ignoring Skip and the group stack,
        // so a definition stays in force until the next \trowd.
        case "trowd": Builder.StartRowDefinition(); break;
        case "trleft": Builder.SetRowLeft(iParam); break;
        case "trgaph": Builder.SetCellGap(iParam); break;
        // A border side counts only if it is still pending at the next border-side word or \cellx,
        // that is, not cancelled by \brdrnone.
        case "clbrdrt": case "clbrdrl": case "clbrdrb": case "clbrdrr": Builder.CellBorderSide(); break;
        case "brdrnone": case "brdrnil": Builder.BorderNone(); break;
        // Each \cellx closes one cell definition; PaintRow adds the left margin to its value to
        // get the cell's right edge.
        case "cellx": Builder.CellRight(iParam); break;
        // Document-level paper size and margins ignore invalid values and apply wherever they
        // occur, even after a section break.
        case "paperw": if (!Top.Skip && iParam > 0) Document.PaperWidth = iParam; break;
        case "paperh": if (!Top.Skip && iParam > 0) Document.PaperHeight = iParam; break;
        // Negative margins are ignored.
        case "margl": if (!Top.Skip && iParam >= 0) Document.MarginLeft = iParam; break;
        case "margr": if (!Top.Skip && iParam >= 0) Document.MarginRight = iParam; break;
        case "margt": if (!Top.Skip && iParam >= 0) Document.MarginTop = iParam; break;
        case "margb": if (!Top.Skip && iParam >= 0) Document.MarginBottom = iParam; break;
        // Section page geometry applies only until the first section break.
        case "pgwsxn": if (!Top.Skip && !bSeenSectionBreak && iParam > 0) Document.PaperWidth = iParam; break;
        case "pghsxn": if (!Top.Skip && !bSeenSectionBreak && iParam > 0) Document.PaperHeight = iParam; break;
        case "marglsxn": if (!Top.Skip && !bSeenSectionBreak && iParam >= 0) Document.MarginLeft = iParam; break;
        case "margrsxn": if (!Top.Skip && !bSeenSectionBreak && iParam >= 0) Document.MarginRight = iParam; break;
        case "margtsxn": if (!Top.Skip && !bSeenSectionBreak && iParam >= 0) Document.MarginTop = iParam; break;
        case "margbsxn": if (!Top.Skip && !bSeenSectionBreak && iParam >= 0) Document.MarginBottom = iParam; break;
        // \deftab persists for the rest of the document, including from
        // inside a destination group, so it does not go through the group
        // stack; non-positive values keep the default.
        case "deftab": if (!Top.Skip && iParam > 0) Document.DefaultTab = iParam; break;
      }
    }

    private static Image RenderPreview(PreviewDocument Document, int nMaxWidth, int nMaxHeight)
    {
      // Requested sizes are clamped to 1 to 4096 pixels.
      nMaxWidth = Math.Max(1, Math.Min(nMaxWidth, MAX_PREVIEW_PIXELS));
      nMaxHeight = Math.Max(1, Math.Min(nMaxHeight, MAX_PREVIEW_PIXELS));
      // \paperw/\margl and the rest are Int32 control-word parameters and can
      // carry extreme values.  Cap the page geometry at the largest sane
      // paper size and keep every margin inside it.
      const int nMaxPageTwips = 31680; // 22 inches
      // Page sides are clamped to 720 to 31680 twips, half an inch to 22 inches.
      int nPageWidth = Math.Max(720, Math.Min(Document.PaperWidth, nMaxPageTwips));
      int nPageHeight = Math.Max(720, Math.Min(Document.PaperHeight, nMaxPageTwips));
      // Each margin is capped at a third of the page.
      int nMarginLeft = Math.Min(Document.MarginLeft, nPageWidth / 3);
      int nMarginRight = Math.Min(Document.MarginRight, nPageWidth / 3);
      int nMarginTop = Math.Min(Document.MarginTop, nPageHeight / 3);
      int nMarginBottom = Math.Min(Document.MarginBottom, nPageHeight / 3);
      // One scale fits the whole page into the box and keeps its aspect ratio. Example: the
      // default 12240 x 15840 page in a 400 x 400 box gives min(0.0327, 0.0253) = 0.0253 pixels
      // per twip, a 309 x 400 bitmap.
      double dScale = Math.Min(nMaxWidth / (double)nPageWidth, nMaxHeight / (double)nPageHeight);
      int nWidth = Math.Max(1, (int)Math.Round(nPageWidth * dScale));
      int nHeight = Math.Max(1, (int)Math.Round(nPageHeight * dScale));
      Bitmap bitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
      // bReturn decides disposal: if drawing throws, finally disposes the bitmap and the exception
      // reaches the caller's catch; on success the caller owns the bitmap.
      bool bReturn = false;
      try
      {
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
          graphics.Clear(Color.White);
          graphics.SmoothingMode = SmoothingMode.AntiAlias;
          graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
          graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
          // The painter works in twips throughout and multiplies by dScale only when drawing; its
          // bottom limit is the page height minus the bottom margin.
          using (PreviewPainter painter = new PreviewPainter(graphics, dScale, Document.DefaultTab, nPageHeight - nMarginBottom))
          {
            painter.PaintBlocks(Document.Blocks, nMarginLeft, nPageWidth - nMarginRight, nMarginTop);
          }
          // The light grey frame is drawn after the text, on top of anything that reached the
          // bitmap's edge.
          using (Pen border = new Pen(Color.LightGray))
          {
            graphics.DrawRectangle(border, 0, 0, nWidth - 1, nHeight - 1);
          }
        }
        bReturn = true;
        return bitmap;
      }
      finally
      {
        if (!bReturn)
          bitmap.Dispose();
      }
    }

    /// <summary>
    /// Layout units a paragraph is split into; only Word pieces are drawn, the others move the pen
    /// or end the line.
    /// </summary>
    private enum PieceKind { Word, Space, Tab, LineBreak }

    /// <summary>
    /// HalfPoints is the font size in half points, so the default 24 is 12 pt; times 10 it gives
    /// the em in twips.
    /// </summary>
    private struct PreviewCharFormat
    {
      public int HalfPoints;
      public bool Bold, Italic, Hidden;
      public static PreviewCharFormat Default { get { return new PreviewCharFormat { HalfPoints = 24 }; } }
      /// <summary>
      /// Decides whether a new character may extend the current run; any difference in the four
      /// fields starts a new run.
      /// </summary>
      public bool SameAs(PreviewCharFormat Other)
      {
        return HalfPoints == Other.HalfPoints && Bold == Other.Bold && Italic == Other.Italic && Hidden == Other.Hidden;
      }
    }

    /// <summary>
    /// All distances are twips; Alignment is 'l', 'c' or 'r'.
    /// </summary>
    private struct PreviewParaFormat
    {
      public char Alignment;
      public int LeftIndent, RightIndent, FirstIndent, SpaceBefore, SpaceAfter;
      public bool InTable;
      public static PreviewParaFormat Default { get { return new PreviewParaFormat { Alignment = 'l' }; } }
    }

    /// <summary>
    /// Char and Para are structs, so each group holds its own copies of the formatting.
    /// </summary>
    private sealed class PreviewGroupState
    {
      public bool Skip, IsFirstTokenInGroup;
      public int UnicodeSkipCount;
      public PreviewCharFormat Char;
      public PreviewParaFormat Para;
      /// <summary>
      /// MemberwiseClone copies the struct fields by value, so formatting changed in a child group
      /// is dropped when it closes and the parent's values apply again.
      /// </summary>
      public PreviewGroupState Clone() { return (PreviewGroupState)MemberwiseClone(); }
    }

    private sealed class PreviewRun { public string Text; public PreviewCharFormat Format; }

    private sealed class PreviewParagraph
    {
      public readonly List<PreviewRun> Runs = new List<PreviewRun>();
      public PreviewParaFormat Format;
      /// <summary>
      /// Height source for a paragraph with no text, taken from the character size at its end, so
      /// empty paragraphs still take a line of space.
      /// </summary>
      public int EmptyLineHalfPoints = 24;
    }

    private sealed class PreviewCell
    {
      // True when the row definition declares a border side for this cell.
      public bool Border;
      // Right edge from the row's \cellx; -1 when the row defines fewer
      // cells than it has cell marks, and the painter splits the remaining
      // page width among those instead.
      public int Right = -1;
      public List<PreviewParagraph> Paragraphs = new List<PreviewParagraph>();
    }

    /// <summary>
    /// A block is one of three things: a paragraph, a table row held in Cells, or a page-break
    /// marker; CellGap is twips inset on each side of a cell.
    /// </summary>
    private sealed class PreviewBlock { public PreviewParagraph Paragraph; public List<PreviewCell> Cells; public int RowLeft; public int CellGap = 108; public bool PageBreak; }

    private sealed class PreviewDocument
    {
      public readonly List<PreviewBlock> Blocks = new List<PreviewBlock>();
      public bool HasVisibleText;
      /// <summary>
      /// Defaults in twips: 8.5 x 11 inch paper, 1.25 inch side margins, 1 inch top and bottom
      /// margins, and half-inch tab stops.
      /// </summary>
      public int PaperWidth = 12240, PaperHeight = 15840;
      public int MarginLeft = 1800, MarginRight = 1800, MarginTop = 1440, MarginBottom = 1440;
      public int DefaultTab = 720;
    }

    // Collects runs, paragraphs, table cells and rows into the document's blocks.
    private sealed class PreviewBuilder
    {
      private readonly PreviewDocument _document;
      private readonly StringBuilder _runText = new StringBuilder();
      private PreviewCharFormat _runFormat;
      /// <summary>
      /// Open paragraph receiving runs; null until a character arrives or a break needs one.
      /// </summary>
      private PreviewParagraph _paragraph;
      /// <summary>
      /// Paragraphs collected for the cell in progress; null when no cell has content yet.
      /// </summary>
      private List<PreviewParagraph> _cellParagraphs;
      /// <summary>
      /// Cells collected for the row in progress; null between rows.
      /// </summary>
      private List<PreviewCell> _rowCells;
      // Right edges from the current row definition's \cellx words.
      private readonly List<int> _cellRights = new List<int>();
      // Per-cell border flags, collected alongside the \cellx edges.
      private readonly List<bool> _cellBorders = new List<bool>();
      /// <summary>
      /// A border side seen but not yet confirmed, and whether the cell being defined already has a
      /// confirmed side.
      /// </summary>
      private bool _bPendingBorderSide, _bCellHasBorder;
      private int _nRowLeft, _nCellGap = 108;
      /// <summary>
      /// Count of appended characters, read by BuildPreviewDocument to stop at MAX_PREVIEW_CHARS.
      /// </summary>
      public int VisibleChars;

      public PreviewBuilder(PreviewDocument Document) { _document = Document; }

      /// <summary>
      /// Consecutive characters with the same format share one run; a format change flushes the
      /// previous run first. Only non-whitespace marks the document as having visible text.
      /// </summary>
      public void Append(char c, PreviewCharFormat Format)
      {
        if (_paragraph == null) _paragraph = new PreviewParagraph();
        if (_runText.Length > 0 && !_runFormat.SameAs(Format)) FlushRun();
        _runFormat = Format;
        _runText.Append(c);
        VisibleChars++;
        if (!Char.IsWhiteSpace(c)) _document.HasVisibleText = true;
      }

      private void FlushRun()
      {
        if (_runText.Length == 0) return;
        if (_paragraph == null) _paragraph = new PreviewParagraph();
        _paragraph.Runs.Add(new PreviewRun { Text = _runText.ToString(), Format = _runFormat });
        _runText.Length = 0;
      }

      /// <summary>
      /// Closes the open paragraph, or a new empty one, with the formats in force at the break, so
      /// the format set before \par applies to the whole paragraph. Table paragraphs go to the open
      /// cell; others become document blocks at once.
      /// </summary>
      public void EndParagraph(PreviewParaFormat Para, PreviewCharFormat Char)
      {
        FlushRun();
        PreviewParagraph paragraph = _paragraph ?? new PreviewParagraph();
        _paragraph = null;
        paragraph.Format = Para;
        paragraph.EmptyLineHalfPoints = Char.HalfPoints;
        if (Para.InTable)
        {
          if (_cellParagraphs == null) _cellParagraphs = new List<PreviewParagraph>();
          _cellParagraphs.Add(paragraph);
        }
        else _document.Blocks.Add(new PreviewBlock { Paragraph = paragraph });
      }

      /// <summary>
      /// A cell always gets at least one paragraph: with nothing open and nothing collected, an
      /// empty paragraph is created. Setting Para.InTable changes only this struct copy, so the
      /// caller's group state is unaffected.
      /// </summary>
      public void EndCell(PreviewParaFormat Para, PreviewCharFormat Char)
      {
        if ((_paragraph != null || _runText.Length > 0) || _cellParagraphs == null)
        {
          Para.InTable = true;
          EndParagraph(Para, Char);
        }
        if (_rowCells == null) _rowCells = new List<PreviewCell>();
        _rowCells.Add(new PreviewCell { Paragraphs = _cellParagraphs });
        _cellParagraphs = null;
      }

      /// <summary>
      /// Pending cell content is closed first, and a \row with no cells adds nothing. Edges and
      /// border flags are matched to cells by position from the last row definition.
      /// </summary>
      public void EndRow(PreviewParaFormat Para, PreviewCharFormat Char)
      {
        if (_paragraph != null || _runText.Length > 0 || _cellParagraphs != null) EndCell(Para, Char);
        if (_rowCells == null) return;
        // A cell beyond the row's \cellx definitions falls back to the
        // equal-split / no-rule rendering.
        for (int i = 0; i < _rowCells.Count; i++)
        {
          // Example: after \cellx3000\cellx6000, a row with three cells gives edges 3000, 6000 and
          // -1.
          _rowCells[i].Right = i < _cellRights.Count ? _cellRights[i] : -1;
          _rowCells[i].Border = i < _cellBorders.Count && _cellBorders[i];
        }
        _document.Blocks.Add(new PreviewBlock { Cells = _rowCells, RowLeft = _nRowLeft, CellGap = _nCellGap });
        _rowCells = null;
      }

      /// <summary>
      /// Open content is closed as its own paragraph before the marker; PaintBlocks stops painting
      /// at the marker.
      /// </summary>
      public void PageBreak(PreviewParaFormat Para, PreviewCharFormat Char)
      {
        if (_paragraph != null || _runText.Length > 0) EndParagraph(Para, Char);
        _document.Blocks.Add(new PreviewBlock { PageBreak = true });
      }

      // Flushes unterminated trailing content at the end of the document.
      public void Finish(PreviewParaFormat Para, PreviewCharFormat Char)
      {
        // An unfinished table takes precedence, so open paragraph text at the end becomes a final
        // cell of the last row.
        if (_rowCells != null || _cellParagraphs != null) EndRow(Para, Char);
        else if (_paragraph != null || _runText.Length > 0) EndParagraph(Para, Char);
      }

      /// <summary>
      /// Clears the definition for the next row; earlier rows already hold their own edge and
      /// border values.
      /// </summary>
      public void StartRowDefinition()
      {
        _cellRights.Clear(); _cellBorders.Clear(); _bPendingBorderSide = false; _bCellHasBorder = false;
        _nRowLeft = 0; _nCellGap = 108;
      }

      public void SetRowLeft(int nTwips) { _nRowLeft = nTwips; }
      public void SetCellGap(int nTwips) { _nCellGap = Math.Max(0, nTwips); }
      /// <summary>
      /// A new side first confirms the previous one, so \brdrnone cancels only the side directly
      /// before it. Example: \clbrdrt\brdrs\clbrdrl\brdrnone\cellx confirms the top side, cancels
      /// the left one and records a bordered cell.
      /// </summary>
      public void CellBorderSide() { CommitPendingBorderSide(); _bPendingBorderSide = true; }
      public void BorderNone() { _bPendingBorderSide = false; }
      public void CellRight(int nTwips)
      {
        CommitPendingBorderSide();
        _cellRights.Add(nTwips);
        _cellBorders.Add(_bCellHasBorder);
        _bCellHasBorder = false;
      }

      private void CommitPendingBorderSide()
      {
        if (_bPendingBorderSide) _bCellHasBorder = true;
        _bPendingBorderSide = false;
      }
    }

    /// <summary>
    /// Lays out blocks in twips and draws them scaled; owns the GDI+ objects and font caches it
    /// creates, all released in Dispose.
    /// </summary>
    private sealed class PreviewPainter : IDisposable
    {
      /// <summary>
      /// Pixel size of the reference fonts used for measuring; measurements divided by it give em
      /// units.
      /// </summary>
      private const float REFERENCE_PIXELS = 100f;

      /// <summary>
      /// Width and X are twips; X is the offset from the line's left edge, set during line filling.
      /// </summary>
      private struct Piece { public PieceKind Kind; public string Text; public PreviewCharFormat Format; public double Width; public double X; }

      /// <summary>
      /// DrawString's side padding and the font's cell ascent, both as fractions of the em size.
      /// </summary>
      private sealed class ReferenceFont
      {
        public Font Font;
        public double PaddingEm;
        public double AscentEm;
      }

      private readonly Graphics _g;
      private readonly double _dScale;
      private readonly int _nDefaultTab;
      private readonly int _nPageBottom;
      /// <summary>
      /// Set when a line or empty paragraph would pass _nPageBottom; once set, no further lines,
      /// cells or blocks are painted.
      /// </summary>
      private bool _bPageFull;
      /// <summary>
      /// All text uses the generic sans-serif family; font names in the RTF are not read.
      /// </summary>
      private readonly FontFamily _family = new FontFamily(GenericFontFamilies.SansSerif);
      /// <summary>
      /// NoWrap keeps each word on one line, and NoClip lets glyphs extend past the layout point.
      /// </summary>
      private readonly StringFormat _format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
      private readonly SolidBrush _textBrush = new SolidBrush(Color.FromArgb(40, 40, 40));
      private readonly Pen _cellBorderPen = new Pen(Color.FromArgb(200, 200, 200));
      private readonly Color _greekColor = Color.FromArgb(165, 165, 165);
      private readonly Dictionary<FontStyle, ReferenceFont> _referenceFonts = new Dictionary<FontStyle, ReferenceFont>();
      /// <summary>
      /// Word widths in em, keyed by the style number and the word.
      /// </summary>
      private readonly Dictionary<string, double> _wordWidthsEm = new Dictionary<string, double>(StringComparer.Ordinal);
      /// <summary>
      /// Drawing fonts keyed by style number and rounded pixel size.
      /// </summary>
      private readonly Dictionary<string, Font> _drawFonts = new Dictionary<string, Font>(StringComparer.Ordinal);

      public PreviewPainter(Graphics g, double dScale, int nDefaultTab, int nPageBottom)
      {
        _g = g; _dScale = dScale;
        // Very small default tab intervals are raised to a minimum.
        _nDefaultTab = Math.Max(72, nDefaultTab);
        _nPageBottom = nPageBottom;
      }

      public void Dispose()
      {
        foreach (ReferenceFont referenceFont in _referenceFonts.Values) referenceFont.Font.Dispose();
        foreach (Font drawFont in _drawFonts.Values) drawFont.Dispose();
        _family.Dispose(); _format.Dispose(); _textBrush.Dispose(); _cellBorderPen.Dispose();
      }

      // Paints the first page only: a page break or a full page stops painting.
      public void PaintBlocks(List<PreviewBlock> Blocks, int nLeft, int nRight, int nTop)
      {
        // yTop is the running top position in twips; each painted block returns the position below
        // itself.
        double yTop = nTop;
        foreach (PreviewBlock block in Blocks)
        {
          if (block.PageBreak) break;
          if (_bPageFull) break;
          if (block.Paragraph != null) yTop = PaintParagraph(block.Paragraph, nLeft, nRight, yTop);
          else if (block.Cells != null) yTop = PaintRow(block, nLeft, nRight, yTop);
        }
      }

      private double PaintRow(PreviewBlock Row, int nMarginLeft, int nMarginRight, double yTop)
      {
        // Cell columns are worked out first; then each cell's paragraphs are laid out from the
        // same top, and the row ends at the lowest cell.
        int nCells = Row.Cells.Count;
        double[] cellLeft = new double[nCells], cellRight = new double[nCells];
        // Cells without a \cellx edge share the width left of the right
        // margin equally.
        double x = nMarginLeft + Row.RowLeft; int undeclared = 0;
        for (int i = 0; i < nCells; i++) if (Row.Cells[i].Right < 0) undeclared++;
        // Example: margins 1800 and 10440, RowLeft 0 and two cells without \cellx give each cell
        // (10440 - 1800) / 2 = 4320 twips.
        double defaultWidth = undeclared > 0 ? Math.Max(0, nMarginRight - x) / undeclared : 0;
        for (int i = 0; i < nCells; i++)
        {
          cellLeft[i] = x;
          // Declared edges are relative to the left margin: \cellx3000 with margin 1800 ends at
          // 4800. An edge left of the current x is raised to it, giving a zero-width cell.
          double declared = Row.Cells[i].Right >= 0 ? nMarginLeft + Row.Cells[i].Right : x + defaultWidth;
          cellRight[i] = Math.Max(x, declared);
          x = cellRight[i];
        }
        double yBottom = yTop;
        for (int i = 0; i < nCells && !_bPageFull; i++)
        {
          double cellEnd = yTop;
          // The gap is taken off both sides, and the inner right edge stays at least one twip past
          // the inner left.
          int innerLeft = (int)(cellLeft[i] + Row.CellGap), innerRight = (int)Math.Max(innerLeft + 1, cellRight[i] - Row.CellGap);
          foreach (PreviewParagraph paragraph in Row.Cells[i].Paragraphs)
          {
            cellEnd = PaintParagraph(paragraph, innerLeft, innerRight, cellEnd);
          }
          yBottom = Math.Max(yBottom, cellEnd);
        }
        // A row running past the page bottom gets its rules clipped there.
        double yRuleBottom = Math.Min(yBottom, _nPageBottom);
        for (int i = 0; i < nCells; i++)
        {
          // Rules are drawn only for cells flagged in the row definition that have some width and
          // some height above the page bottom.
          if (!Row.Cells[i].Border || cellRight[i] - cellLeft[i] < 1 || yRuleBottom <= yTop) continue;
          _g.DrawRectangle(_cellBorderPen, (float)(cellLeft[i] * _dScale), (float)(yTop * _dScale), (float)((cellRight[i] - cellLeft[i]) * _dScale), (float)((yRuleBottom - yTop) * _dScale));
        }
        return yBottom;
      }

      private double PaintParagraph(PreviewParagraph Paragraph, int nLeft, int nRight, double yTop)
      {
        PreviewParaFormat para = Paragraph.Format;
        double lineTop = yTop + para.SpaceBefore;
        // Lines are filled greedily from the flat piece list; pieces carry their own formats, so
        // one line may mix sizes.
        List<Piece> pieces = SplitIntoPieces(Paragraph);
        // An empty paragraph takes one line height; if that crosses the page bottom the page is
        // marked full, but the height is still returned.
        if (pieces.Count == 0)
        {
          double emptyHeight = LineHeight(Paragraph.EmptyLineHalfPoints);
          if (lineTop + emptyHeight > _nPageBottom) _bPageFull = true;
          return lineTop + emptyHeight + para.SpaceAfter;
        }
        int next = 0; bool firstLine = true;
        while (next < pieces.Count && !_bPageFull)
        {
          double lineLeft = nLeft + para.LeftIndent + (firstLine ? para.FirstIndent : 0);
          double lineRight = nRight - para.RightIndent;
          // When indents leave less than 360 twips, they are dropped and the line spans the whole
          // column, at least 360 twips wide.
          if (lineRight - lineLeft < 360) { lineLeft = nLeft; lineRight = Math.Max(nLeft + 360, nRight); }
          double availableWidth = lineRight - lineLeft;
          List<Piece> line = new List<Piece>();
          // x is the pen position from lineLeft; width stops at the last word, so trailing spaces
          // and tabs do not shift centred or right-aligned lines.
          double x = 0, width = 0; int nLineHalfPoints = 0;
          while (next < pieces.Count)
          {
            Piece piece = pieces[next];
            // A line break ends the line and contributes its font size, so an empty line from
            // \line still has the height of its format.
            if (piece.Kind == PieceKind.LineBreak) { nLineHalfPoints = Math.Max(nLineHalfPoints, piece.Format.HalfPoints); next++; break; }
            if (piece.Kind == PieceKind.Space)
            {
              // Spaces at the start of a wrapped line are dropped, while spaces before the first
              // word of the paragraph indent it.
              if (line.Count > 0 | firstLine) x += piece.Width;
              next++;
              continue;
            }
            if (piece.Kind == PieceKind.Tab)
            {
              // Default tab stops are multiples of the tab interval measured
              // from the paragraph's left edge.
              double tabX = (Math.Floor((lineLeft + x - nLeft) / _nDefaultTab) + 1) * _nDefaultTab + nLeft - lineLeft;
              // Example: nLeft 1800, \li360 so lineLeft 2160, x 0, interval 720: (floor(360 / 720)
              // + 1) x 720 + 1800 - 2160 = 360 twips into the line. A tab past the line end wraps
              // a line that has words; otherwise it is clamped to the end.
              if (tabX > availableWidth && line.Count > 0) break;
              x = Math.Min(tabX, availableWidth);
              next++;
              continue;
            }
            // A word that does not fit wraps unless it is the first on the line, so an over-long
            // word is drawn alone and may run past the right edge.
            if (x + piece.Width > availableWidth && line.Count > 0) break;
            piece.X = x;
            line.Add(piece);
            x += piece.Width;
            width = x;
            nLineHalfPoints = Math.Max(nLineHalfPoints, piece.Format.HalfPoints);
            next++;
          }
          if (nLineHalfPoints == 0) nLineHalfPoints = Paragraph.EmptyLineHalfPoints;
          double lineHeight = LineHeight(nLineHalfPoints);
          // The line that would cross the page bottom is not drawn; lines already drawn stay.
          if (lineTop + lineHeight > _nPageBottom) { _bPageFull = true; break; }
          double xStart = 0;
          if (para.Alignment == 'c') xStart = Math.Max(0, (availableWidth - width) / 2);
          else if (para.Alignment == 'r') xStart = Math.Max(0, availableWidth - width);
          // The baseline is one em below the line top: 24 half points put it 240 twips down, while
          // the line advances 288 twips.
          double y = lineTop + nLineHalfPoints * 10d;
          foreach (Piece piece in line) DrawWord(piece, lineLeft + xStart + piece.X, y);
          lineTop += lineHeight;
          firstLine = false;
        }
        return lineTop + para.SpaceAfter;
      }

      /// <summary>
      /// Line height is 1.2 em, with half points times 10 giving twips: 24 gives 288.
      /// </summary>
      private static double LineHeight(int nHalfPoints) { return nHalfPoints * 10d * 1.2; }

      private List<Piece> SplitIntoPieces(PreviewParagraph Paragraph)
      {
        // A word never spans two runs, so a format change inside a word splits it into two
        // adjacent pieces with no space between.
        List<Piece> pieces = new List<Piece>();
        foreach (PreviewRun run in Paragraph.Runs)
        {
          double fontEm = run.Format.HalfPoints * 10d;
          string text = run.Text;
          for (int i = 0; i < text.Length; )
          {
            char c = text[i];
            if (c == '\n') { pieces.Add(new Piece { Kind = PieceKind.LineBreak, Format = run.Format }); i++; continue; }
            if (c == '\t') { pieces.Add(new Piece { Kind = PieceKind.Tab, Format = run.Format }); i++; continue; }
            // Any other whitespace character becomes a quarter-em space in the run's size.
            if (Char.IsWhiteSpace(c)) { pieces.Add(new Piece { Kind = PieceKind.Space, Format = run.Format, Width = 0.25 * fontEm }); i++; continue; }
            int iWordStart = i;
            while (i < text.Length && !Char.IsWhiteSpace(text[i])) i++;
            string sWord = text.Substring(iWordStart, i - iWordStart);
            // Width in twips is the cached em width times the run's em in twips.
            pieces.Add(new Piece { Kind = PieceKind.Word, Text = sWord, Format = run.Format, Width = MeasureWordEm(sWord, run.Format) * fontEm });
          }
        }
        return pieces;
      }

      private void DrawWord(Piece Word, double xTwips, double dBaselineTwips)
      {
        // Example: 24 half points at scale 0.0253 gives 240 x 0.0253, about 6.1 pixels, enough for
        // real text.
        double emPixels = Word.Format.HalfPoints * 10 * _dScale;
        float x = (float)(xTwips * _dScale), baseline = (float)(dBaselineTwips * _dScale);

        if (emPixels >= MIN_PREVIEW_TEXT_PIXELS)
        {
          FontStyle style = GetStyle(Word.Format);
          ReferenceFont reference = GetReferenceFont(style);
          Font font = GetDrawFont((float)emPixels, style);
          // DrawString adds side padding to each string; shift back by half
          // of it and place the text from its ascent so the baseline lands
          // where the layout expects.
          _g.DrawString(Word.Text, font, _textBrush, x - (float)(reference.PaddingEm / 2 * emPixels), baseline - (float)(reference.AscentEm * emPixels), _format);
        }
        else if (emPixels >= MIN_PREVIEW_GREEK_PIXELS)
        {
          // Text too small to read is drawn as a grey line.
          float greekWidth = (float)(Word.Width * _dScale);
          // Bars narrower than half a pixel are not drawn.
          if (greekWidth < 0.5f) return;
          // The bar sits 0.3 em above the baseline and is 0.4 em thick, at least one pixel.
          float y = baseline - (float)(emPixels * 0.3);
          using (Pen greek = new Pen(_greekColor, (float)Math.Max(1, emPixels * 0.4))) _g.DrawLine(greek, x, y, x + greekWidth, y);
        }
      }

      private static FontStyle GetStyle(PreviewCharFormat Format)
      {
        FontStyle style = FontStyle.Regular;
        if (Format.Bold) style |= FontStyle.Bold;
        if (Format.Italic) style |= FontStyle.Italic;
        return style;
      }

      // Word widths are measured once per style at a reference size and
      // cached in em units, without the string padding.
      private double MeasureWordEm(string sWord, PreviewCharFormat Format)
      {
        FontStyle style = GetStyle(Format);
        // The style number keeps bold and regular widths of the same word apart.
        string key = ((int)style).ToString() + "|" + sWord;
        double dWidth;
        if (_wordWidthsEm.TryGetValue(key, out dWidth)) return dWidth;
        ReferenceFont reference = GetReferenceFont(style);
        double dMeasured = _g.MeasureString(sWord, reference.Font, PointF.Empty, _format).Width / REFERENCE_PIXELS;
        // Removing the padding leaves the advance width alone, clamped at zero.
        dWidth = Math.Max(0, dMeasured - reference.PaddingEm);
        _wordWidthsEm[key] = dWidth;
        return dWidth;
      }

      // Styles the font family lacks fall back to Regular.  The padding is
      // derived from the widths of "ii" and "iiii".
      private ReferenceFont GetReferenceFont(FontStyle Style)
      {
        ReferenceFont font;
        if (_referenceFonts.TryGetValue(Style, out font)) return font;
        // A missing style falls back to Regular but is cached under the requested style, so the
        // check runs once per style.
        FontStyle actualStyle = _family.IsStyleAvailable(Style) ? Style : FontStyle.Regular;
        font = new ReferenceFont();
        font.Font = new Font(_family, REFERENCE_PIXELS, actualStyle, GraphicsUnit.Pixel);
        double onePadding = _g.MeasureString("ii", font.Font, PointF.Empty, _format).Width;
        double twoPadding = _g.MeasureString("iiii", font.Font, PointF.Empty, _format).Width;
        // If each "i" is w wide and the padding is P, "ii" measures 2w + P and "iiii" 4w + P, so
        // twice the first minus the second leaves P.
        font.PaddingEm = Math.Max(0, 2 * onePadding - twoPadding) / REFERENCE_PIXELS;
        // The ascent fraction lets DrawWord move DrawString's top-left origin so the glyphs sit on
        // the layout baseline.
        font.AscentEm = (double)_family.GetCellAscent(actualStyle) / _family.GetEmHeight(actualStyle);
        _referenceFonts[Style] = font;
        return font;
      }

      private Font GetDrawFont(float fPixels, FontStyle Style)
      {
        // Sizes are rounded to half pixels so drawing fonts can be cached.
        fPixels = Math.Max(1f, (float)(Math.Round(fPixels * 2) / 2));
        string key = ((int)Style).ToString() + "|" + fPixels.ToString(CultureInfo.InvariantCulture);
        Font font;
        if (_drawFonts.TryGetValue(key, out font)) return font;
        FontStyle actualStyle = _family.IsStyleAvailable(Style) ? Style : FontStyle.Regular;
        font = new Font(_family, fPixels, actualStyle, GraphicsUnit.Pixel);
        _drawFonts[key] = font;
        return font;
      }
    }

    /// <summary>
    /// Per-group state for the plain-text walk; each '{' pushes a copy from the parent.
    /// </summary>
    private class GroupState
    {
      /// <summary>
      /// Hides the group's text; child groups inherit it.
      /// </summary>
      public bool Skip;
      // \uc — number of fallback characters after each following \u escape.
      public int UnicodeSkipCount;
      // True until the first token in this (just-pushed) group; lets a
      // destination keyword at the start of the group set its Skip state.
      public bool IsFirstTokenInGroup;
    }

    /// <summary>
    /// CP1252 8-bit-to-Unicode table.  The 0x80-0x9F region maps to
    /// specific Unicode code points that differ from a plain cast from
    /// byte to char; all other bytes map to themselves.
    /// </summary>
    private static class Cp1252
    {
      /// <summary>
      /// Indexed by the byte minus 0x80, one entry for each byte from 0x80 to 0x9F.
      /// </summary>
      private static readonly char[] _highRange = new char[]
      {
        '\u20AC', '\u0081', '\u201A', '\u0192', '\u201E', '\u2026', '\u2020', '\u2021', // 80-87
        '\u02C6', '\u2030', '\u0160', '\u2039', '\u0152', '\u008D', '\u017D', '\u008F', // 88-8F
        '\u0090', '\u2018', '\u2019', '\u201C', '\u201D', '\u2022', '\u2013', '\u2014', // 90-97
        '\u02DC', '\u2122', '\u0161', '\u203A', '\u0153', '\u009D', '\u017E', '\u0178'  // 98-9F
      };

      public static char Decode(byte b)
      {
        // Every other byte becomes the char with the same number, e.g. 0x41 gives 'A'.
        if (b >= 0x80 && b <= 0x9F) return _highRange[b - 0x80];
        return (char)b;
      }
    }
  }
}
