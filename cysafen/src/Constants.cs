namespace cysafen
{
    // Shared constants: the hour of day that daily accrual runs are stamped with, and the kinds
    // of filter tree nodes (a node's indent level).
    public static class Constants
    {
        public const int TIME_RUN_8AM_NOW_HOUR = 8;

        public enum DataSetFilterTypes
        {
            DateRange = 0
        }
    }
}
