/*
 * Row placement choices No, Top, Bottom, numbered 0 to 2.
 */
namespace cysafen
{
    public enum MiniResAllocRowPosition
    {
        No,
        Top,
        Bottom
    }
}
