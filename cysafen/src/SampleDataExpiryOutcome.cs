namespace cysafen
{
    /// <summary>
    /// Result of tickling a firm's sample-data retention keepalive.
    /// Do not renumber existing entries.
    /// </summary>
    public enum SampleDataExpiryOutcome
    {
        /// <summary>
        /// Explicit values; None = 0 is also the value of an unset field.
        /// </summary>
        None = 0,
        Active = 1,
        Kept = 2,
        AutoRemoved = 3,
        NeedsDecision = 4
    }
}
