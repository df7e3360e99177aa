namespace cysafen
{
    /// <summary>
    /// How an assistant chat reply is rendered.
    /// Do not renumber existing entries.
    /// </summary>
    public enum AiChatReplyDisplayType
    {
        /// <summary>Short AI summary.</summary>
        ShortSummary = 0,
        /// <summary>Detailed AI summary.</summary>
        DetailedSummary = 1,
        /// <summary>Raw text / data dump.</summary>
        RawText = 2,
        /// <summary>The reply as shown in the chat window.</summary>
        AiPublicReply = 3
    }
}
