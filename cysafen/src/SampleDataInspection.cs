namespace cysafen
{
    /// <summary>
    /// Read-only inventory of sample records and what real records still
    /// reference them. Returned by SampleDataWiper.Inspect() so a rep can
    /// see what would be lost before anything is deleted.
    /// </summary>
    public class SampleDataInspection
    {
        /// <summary>Sample rows present, summed over all tables</summary>
        public int nSampleRows = 0;

        /// <summary>Real rows that point at a sample record</summary>
        public int nReferencingRows = 0;

        /// <summary>Sample records edited after the 60-minute grace window
        /// following their [Created] stamp</summary>
        public int nEditedRows = 0;

        /// <summary>True when there is anything a rep might want to know
        /// about before the sweep proceeds on its own</summary>
        public bool Touched()
        {
            // Example: 0 referencing rows and 0 edited rows gives false, so CheckExpiry removes
            // the samples with no dialog. One of either gives true.
            return (nReferencingRows > 0) || (nEditedRows > 0);
        }
    }
}
