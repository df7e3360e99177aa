/*
 * Gathers a project task's name, start date and linked task names for display. Build creates a
 * record set for SelectedTable and fills the four strings only when that set is a ProjectTaskSet,
 * after loading record SelectedRecordId; for any other table they stay empty. Empty start,
 * predecessor or successor values are replaced by fixed placeholder text, while an empty name
 * stays empty.
 */
using cysafen;

namespace FenmeNex_Web.Models.PropertyEditors
{
    public class TaskLinkDetailsPropertyEditor
    {
        public GlobalVars GlobalVars;
        public string PropertyId = "";
        public string PropertyValue = "";
        public string SelectedDataType = "";
        public string SelectedTable = "";
        public string SelectedRecordId = "";
        //
        public string sTaskName = "";
        public string sTaskStart = "";
        public string sPredecessors = "";
        public string sSuccessors = "";
        //
        // constructor
        // 
        public TaskLinkDetailsPropertyEditor(GlobalVars gv)
        {
            GlobalVars = gv; // constructor(s)
        }
        //
        public void Build()
        {
            //
            BaseDataSet baseDataSet = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(SelectedTable);

            if (baseDataSet != null)
            {
                // as gives null for a set of another type, which skips all loading.
                ProjectTaskSet projectTaskSet = baseDataSet as ProjectTaskSet;

                if (projectTaskSet != null)
                {
                    projectTaskSet.QueryById(SelectedRecordId);

                    sTaskName = projectTaskSet.GetName();
                    sTaskStart = projectTaskSet.GetStartDateAsString();
                    sPredecessors = projectTaskSet.GetPredecessorNames();
                    sSuccessors = projectTaskSet.GetSuccessorNames();

                    // Example: a task with no predecessors ends with sPredecessors = "No
                    // Predecessors".
                    if (string.IsNullOrEmpty(sPredecessors))
                    {
                        sPredecessors = "No Predecessors";
                    }
                    if (string.IsNullOrEmpty(sSuccessors))
                    {
                        sSuccessors = "No Successors";
                    }
                    if (string.IsNullOrEmpty(sTaskStart))
                    {
                        sTaskStart = "No Start Date";
                    }
                }
            }
        }
    }
}
