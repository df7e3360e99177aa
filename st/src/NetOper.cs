namespace st
{
    /// <summary>
    /// Gantt and broadcast values named by GanttColumnHandler (built once here, used by st and wip).
    /// </summary>
    public static class NetOper
    {
        /// <summary>Width in pixels of the grab zone on a Gantt bar's start, finish and percent edges.</summary>
        public const int GANTTRECT_WIDTH = 6;

        /// <summary>Message numbers a data change is broadcast with.</summary>
        public static class IDATA_WHERE
        {
            /// <summary>WM_REBUILD_NOW, which wip and ra answer by rebuilding at once (as FormLinkConflict sends it).</summary>
            public const int WHERE_ALL = 33970;
        }
    }
}
