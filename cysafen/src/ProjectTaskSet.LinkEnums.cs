using System.Linq;

namespace cysafen
{
    public partial class ProjectTaskSet : BaseDataSet
    {
        // ========================================================================
        // The nature of a Dependency (aka predecessor) link between two tasks is:
        //      FS Finish-To-Start  [default]
        //      SS Start-To-Start
        //      FF Finish-To-Finish
        //      SF Start-To-Finish
        // And tasks can also experience a 'lag' (or 'lead') which further defines
        // the scheduling constraint by this time offset (ie: +2 days or -3 days).
        //
        public enum RESOLVE_LINK_DATE
        {
            NONE = 0,           // Keep current schedule, ignore date conflicts
            BREAK_LINKS = 1,    // Remove date conflicting predecessor links
            WITH_LAG = 2        // Syncronize dates and adjust current [lag] values to match
        }
        //
        public enum TASK_LINK_CONFLICT
        {
            /// <summary>
            /// Values are distinct powers of two, so a caller can combine several conflicts with
            /// bitwise OR and test each one separately. For example, FS and FF together give 5.
            /// </summary>
            NONE = 0,
            HAS_FS_PREDECESSOR = 1,     // ----> Tells caller if the link conflicts from Finish to Start
            HAS_SS_PREDECESSOR = 2,     // ----> Tells caller if the link conflicts from Start to Start
            HAS_FF_PREDECESSOR = 4,     // ----> Tells caller if the link conflicts from Finish to Finish
            HAS_SF_PREDECESSOR = 8      // ----> Tells caller if the link conflicts from Start to Finish
        }
        //
        // ========================================================================
    }
}
