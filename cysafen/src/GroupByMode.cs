/*
 * Two grouping modes: project then subproject, or client first.
 */
namespace cysafen
{
    public enum GroupByMode
    {
        ProjectSubproject,
        ClientProjectSubproject
    }
}
