/*
 * Pairs a project task with a string of link names, storing the task's GUID when constructed and
 * returning the names from ToString.
 */
namespace cysafen
{
    public class TaskLinkDetails
    {
        public ProjectTaskSet ProjectTaskSet;
        public string sProjectTaskId = "";
        public string sNames = "";
        public TaskLinkDetails(ProjectTaskSet Task, string sLinkNames)
        {
            ProjectTaskSet = Task;
            // The GUID is read once here, so sProjectTaskId does not follow later changes to the
            // task's GUID.
            sProjectTaskId = Task.GetGUID();
            sNames = sLinkNames;
        }
        public override string ToString()
        {
            return sNames;
        }
    }
}
