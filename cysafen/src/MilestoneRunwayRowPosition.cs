/*
 * Milestone runway row placement options: No (0), Top, Bottom.
 */
namespace cysafen
{
    public enum MilestoneRunwayRowPosition
    {
        No,
        Top,
        Bottom
    }
}
