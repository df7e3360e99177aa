namespace cysafen
{
    /// <summary>
    /// Grid style values. GRALIGN gives the GridColumn.HAlign / HAlignHeader numbers that the
    /// grids, the Word export and the RTF writer read: 0 left, 1 centre, 2 right.
    /// </summary>
    public static class PreferenceStyles
    {
        public enum GRALIGN
        {
            ALIGN_LEFT = 0,
            ALIGN_CENTER = 1,
            ALIGN_RIGHT = 2
        }
    }
}
