/*
 * Holds one AI chat reply and chooses the text to show for it. Parse keeps the raw reply, strips
 * an enclosing Markdown code fence and reads ShortSummary and DetailedSummary from the JSON
 * inside. The remaining properties are plain settable values.
 */
using System.Text.Json;

namespace cysafen
{
    public class AiChatReply
    {
        public string ShortSummary { get; set; } = "";
        public string DetailedSummary { get; set; } = "";
        public string RawText { get; set; } = "";
        public string Participant { get; set; } = "";
        public string FriendlyError { get; set; } = "";
        public int ExportRows { get; set; }
        public string ExportHandle { get; set; } = "";
        public string ExportFileName { get; set; } = "";
        public string ProposalHandle { get; set; } = "";

        public static AiChatReply Parse(string sReply)
        {
            // RawText is set before parsing so that it survives any failure. With invalid JSON or
            // a non-object root, both summaries stay empty. An error after ShortSummary is read,
            // such as a non-string DetailedSummary, leaves ShortSummary set.
            AiChatReply result = new AiChatReply { RawText = sReply };
            try
            {
                string sJson = StripMarkdownFences(sReply);
                using var doc = JsonDocument.Parse(sJson);
                var root = doc.RootElement;
                if (root.TryGetProperty("ShortSummary", out var shortEl))
                    result.ShortSummary = shortEl.GetString() ?? "";
                if (root.TryGetProperty("DetailedSummary", out var detailEl))
                    result.DetailedSummary = detailEl.GetString() ?? "";
            }
            catch
            {
                // best-effort: leave summaries empty if not JSON
            }
            return result;
        }

        /// <summary>
        /// Uses the requested field when it holds non-whitespace text. Otherwise, and for unknown
        /// display types, it falls back to GetFirstAvailableText.
        /// </summary>
        public string GetTextByDisplayType(AiChatReplyDisplayType displayType)
        {
            switch (displayType)
            {
                case AiChatReplyDisplayType.ShortSummary:
                    if (!string.IsNullOrWhiteSpace(ShortSummary)) return ShortSummary;
                    return GetFirstAvailableText();

                case AiChatReplyDisplayType.DetailedSummary:
                    if (!string.IsNullOrWhiteSpace(DetailedSummary)) return DetailedSummary;
                    return GetFirstAvailableText();

                case AiChatReplyDisplayType.RawText:
                    if (!string.IsNullOrWhiteSpace(RawText)) return RawText;
                    return GetFirstAvailableText();

                default:
                    return GetFirstAvailableText();
            }
        }

        public string GetFirstAvailableText()
        {
            if (!string.IsNullOrWhiteSpace(ShortSummary)) return ShortSummary;
            if (!string.IsNullOrWhiteSpace(DetailedSummary)) return DetailedSummary;
            return RawText;
        }

        /// <summary>
        /// Prefers the detailed summary, the reverse of GetFirstAvailableText. RawText is returned
        /// as the last resort, even when it is empty.
        /// </summary>
        public string GetDisplayText()
        {
            if (!string.IsNullOrWhiteSpace(DetailedSummary)) return DetailedSummary;
            if (!string.IsNullOrWhiteSpace(ShortSummary)) return ShortSummary;
            return RawText;
        }

        /// <summary>
        /// Example: "```json\n{...}\n```" keeps only "{...}", the text after the first newline up
        /// to the last fence. A lone opening fence gives nClosingFence 0, which fails the check, so
        /// the text is returned trimmed but otherwise unchanged.
        /// </summary>
        private static string StripMarkdownFences(string s)
        {
            string t = s.Trim();
            if (t.StartsWith("```"))
            {
                int nFirstNewline = t.IndexOf('\n');
                int nClosingFence = t.LastIndexOf("```");
                if (nFirstNewline >= 0 && nClosingFence > nFirstNewline)
                    return t.Substring(nFirstNewline + 1, nClosingFence - nFirstNewline - 1).Trim();
            }
            return t;
        }
    }
}
