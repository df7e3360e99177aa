namespace cysafen
{
    /// <summary>Lifecycle state of an AI change proposal.</summary>
    public enum AiProposalState
    {
        /// <summary>
        /// Implicit numbering: reordering changes values; the default is Proposed.
        /// </summary>
        Proposed,
        Applied,
        Cancelled,
        Undone,
        Expired
    }
}
