/*
 * Fills placeholder tags in an RTF template and returns the edited RTF. Tag values are registered
 * by name, and Render then runs in two steps. It first reads the visible characters of the
 * template through SimpleRtfParser and matches delimited tags in that plain text. It then maps
 * each match back to ranges of the raw RTF and splices the replacements in. Because the tags are
 * found in the plain text, a tag still matches when RTF markup splits it inside the source. Names
 * are normalized the same way when they are stored and when they are looked up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    public class SimpleRtfTemplateEngine
    {
        /// <summary>
        /// Defaults to LeaveAsIs, the enum's zero value, so unknown tags stay in the output unless
        /// Remove is chosen.
        /// </summary>
        public UnresolvedTagAction OnUnresolvedTag { get; set; }

        /// <summary>
        /// Sets the upper bound of the tag-body quantifier in BuildTagPattern. A value below 1
        /// gives a quantifier such as {1,0}, which Regex rejects; Render then reports that through
        /// sError.
        /// </summary>
        public int MaxTagBodyLength { get; set; } = 500;

        private readonly string _sTemplate;
        private readonly string _sOpenDelim;
        private readonly string _sCloseDelim;
        /// <summary>
        /// Keys are already normalized to upper case, so setting the same name again in any
        /// spelling overwrites the earlier value.
        /// </summary>
        private readonly Dictionary<string, TagValue> _tagValues =
            new Dictionary<string, TagValue>(StringComparer.OrdinalIgnoreCase);

        public SimpleRtfTemplateEngine(string sRtfTemplate,
                                       string sOpenDelim = "[",
                                       string sCloseDelim = "]")
        {
            // A null template is treated as empty, so Render returns "".
            _sTemplate = sRtfTemplate ?? "";

            if (string.IsNullOrEmpty(sOpenDelim) || string.IsNullOrEmpty(sCloseDelim))
            {
                throw new ArgumentException("Tag delimiters cannot be null or empty.");
            }
            _sOpenDelim  = sOpenDelim;
            _sCloseDelim = sCloseDelim;
        }

        public void SetTag(string sTagName, string sValue)
        {
            // The value is escaped once, here, and Render later inserts Text without further
            // processing.
            _tagValues[NormalizeTagName(sTagName)] = new TagValue
            {
                Text  = SimpleRtfWriter.RtfEscape(sValue ?? ""),
                IsRaw = false
            };
        }

        public void SetTagRaw(string sTagName, string sRtfFragment)
        {
            // The fragment is spliced in verbatim, so any braces and control words in it become
            // part of the document structure.
            _tagValues[NormalizeTagName(sTagName)] = new TagValue
            {
                Text  = sRtfFragment ?? "",
                IsRaw = true
            };
        }

        public string Render(out string sError)
        {
            sError = "";

            try
            {
                // 1. Build plain-character projection with RTF source ranges
                List<RtfPlainChar> Projection = SimpleRtfParser.BuildPlainTextProjection(_sTemplate);

                StringBuilder sb = new StringBuilder(Projection.Count);
                foreach (RtfPlainChar Entry in Projection)
                {
                    sb.Append(Entry.Ch);
                }
                // Render uses the match indices in this string directly as indices into
                // Projection, so character i here must come from Projection[i].
                string sPlain = sb.ToString();

                // 2. Find all [TAG] occurrences
                string sPattern = BuildTagPattern();

                List<RtfEdit> Edits = new List<RtfEdit>();
                foreach (Match m in Regex.Matches(sPlain, sPattern))
                {
                    int iPlainStart = m.Index;
                    int iPlainEnd   = m.Index + m.Length;
                    // m.Value includes the delimiters. For example, "[ Name ]" looks up "NAME".
                    string sTagKey  = NormalizeTagName(m.Value);

                    string sReplacement;
                    if (_tagValues.TryGetValue(sTagKey, out TagValue Entry))
                    {
                        sReplacement = Entry.Text;
                    }
                    else
                    {
                        // With Remove, the whole tag, delimiters included, is replaced by nothing.
                        if (OnUnresolvedTag != UnresolvedTagAction.Remove)
                        {
                            continue;   // LeaveAsIs
                        }
                        sReplacement = "";
                    }

                    AddEditsForMatch(Projection, iPlainStart, iPlainEnd, sReplacement, Edits);
                }

                // 3. Apply edits in descending order of source position (safe for index-based splicing)
                Edits.Sort((a, b) => b.RawStart.CompareTo(a.RawStart));
                // For example, with edits at raw offsets 40 and 10, splicing at 40 first leaves
                // offset 10 still pointing at the same text.
                string sResult = _sTemplate;
                foreach (RtfEdit Edit in Edits)
                {
                    sResult = sResult.Remove(Edit.RawStart, Edit.RawLen).Insert(Edit.RawStart, Edit.Replacement);
                }

                return sResult;
            }
            catch (Exception ex)
            {
                // Any exception gives back the untouched template. sError holds the message and
                // stack trace, and it stays "" on success.
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return _sTemplate;
            }
        }

        /// <summary>
        /// Returns all [TAGNAME] occurrences in the template whose normalized name
        /// starts with sPrefix (delimiters included in returned strings).
        /// </summary>
        public List<string> FindTagsByPrefix(string sPrefix)
        {
            // Both sides are uppercased, so the ordinal comparison ignores case. An empty prefix
            // matches every tag.
            string sPrefixNorm = NormalizeTagName(sPrefix);
            List<string> Result = new List<string>();

            string sPlain = SimpleRtfParser.ToPlainText(_sTemplate);
            string sPattern = BuildTagPattern();

            foreach (Match m in Regex.Matches(sPlain, sPattern))
            {
                string sName = NormalizeTagName(m.Value);
                if (sName.StartsWith(sPrefixNorm, StringComparison.Ordinal))
                {
                    // Each name is rebuilt in normalized upper-case form, and repeated tags are
                    // kept in the order they appear.
                    Result.Add(_sOpenDelim + sName + _sCloseDelim);
                }
            }

            return Result;
        }

        /// <summary>
        /// Because "." does not match a newline, a tag cannot span a line break in the plain text.
        /// In "[[A]" the first "[" is left out, and only "[A]" matches.
        /// </summary>
        private string BuildTagPattern()
        {
            // A tag body is 1..MaxTagBodyLength characters, none of which is an
            // open or close delimiter. (?:(?!close)(?!open).) consumes one
            // delimiter-free character per iteration.
            return Regex.Escape(_sOpenDelim)
                 + "((?:(?!" + Regex.Escape(_sCloseDelim) + ")(?!" + Regex.Escape(_sOpenDelim) + ").)"
                 + "{1," + MaxTagBodyLength.ToString() + "})"
                 + Regex.Escape(_sCloseDelim);
        }

        /// <summary>
        /// Convert a plain-char match into one or more RtfEdit entries, one per
        /// contiguous raw-text run. The first edit carries the replacement;
        /// subsequent edits for the same tag replace with empty.
        /// </summary>
        private static void AddEditsForMatch(List<RtfPlainChar> Projection,
                                             int iPlainStart,
                                             int iPlainEnd,
                                             string sReplacement,
                                             List<RtfEdit> Edits)
        {
            // Adjacent raw ranges are merged into runs. For example, plain chars at raw 10, 11 and
            // 12 (length 1 each) followed by one at raw 25 give a run 10+3 and a run 25+1.
            List<RtfEdit> Local = new List<RtfEdit>();
            for (int i = iPlainStart; i < iPlainEnd; i++)
            {
                RtfPlainChar p = Projection[i];
                if (Local.Count > 0)
                {
                    RtfEdit prev = Local[Local.Count - 1];
                    if (prev.RawStart + prev.RawLen == p.RawStart)
                    {
                        prev.RawLen += p.RawLen;
                        Local[Local.Count - 1] = prev;
                        continue;
                    }
                }
                Local.Add(new RtfEdit { RawStart = p.RawStart, RawLen = p.RawLen });
            }

            for (int i = 0; i < Local.Count; i++)
            {
                RtfEdit Edit = Local[i];
                // The replacement lands where the tag began. Later runs are deleted, and any raw
                // RTF between the runs stays in place.
                Edit.Replacement = (i == 0) ? sReplacement : "";
                Edits.Add(Edit);
            }
        }

        /// <summary>
        /// Strips one leading open and one trailing close delimiter, trims, and uppercases. For
        /// example, " [ab ] " becomes "AB", and "ab" gives the same key.
        /// </summary>
        private string NormalizeTagName(string sTagName)
        {
            string sTag = (sTagName ?? "").Trim();

            if (sTag.StartsWith(_sOpenDelim, StringComparison.OrdinalIgnoreCase))
            {
                sTag = sTag.Substring(_sOpenDelim.Length);
            }
            if (sTag.EndsWith(_sCloseDelim, StringComparison.OrdinalIgnoreCase))
            {
                sTag = sTag.Substring(0, sTag.Length - _sCloseDelim.Length);
            }

            return sTag.Trim().ToUpperInvariant();
        }

        public enum UnresolvedTagAction
        {
            LeaveAsIs,
            Remove
        }

        /// <summary>
        /// RawStart and RawLen address the original template text, not the partly edited result.
        /// </summary>
        private struct RtfEdit
        {
            public int    RawStart;
            public int    RawLen;
            public string Replacement;
        }

        private struct TagValue
        {
            public string Text;
            public bool   IsRaw;
        }
    }
}
