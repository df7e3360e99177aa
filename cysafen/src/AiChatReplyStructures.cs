/*
 * Holds what an AI reply proposes for a project and turns it into a confirmation prompt.
 * ToConfirmationString writes the project name ("(unknown)" when empty) and whether the record
 * exists. It then adds one bulleted section per non-empty list, headed with its count, e.g. "Tasks
 * (2):". It ends with a question that has no trailing newline.
 */
using System.Collections.Generic;
using System.Text;

namespace cysafen
{
    /// <summary>
    /// A resource the reply suggests adding, listed in the prompt as "Name (ResourceType)".
    /// </summary>
    public class AiSuggestedResource
    {
        public string Name { get; set; } = "";
        public string ResourceType { get; set; } = "";
    }

    public class AiChatReplyParseSummary
    {        
        public string sProjectId { get; set; } = "";
        public string sProjectName { get; set; } = "";
        public bool bProjectExists { get; set; }
        public List<string> SubprojectNames { get; set; } = new List<string>();
        public List<string> TaskNames { get; set; } = new List<string>();
        public List<string> TasksToBeDeleted { get; set; } = new List<string>();
        public List<AiSuggestedResource> NewResources { get; set; } = new List<AiSuggestedResource>();

        public string ToConfirmationString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Project:  " + (string.IsNullOrEmpty(sProjectName) ? "(unknown)" : sProjectName));
            // bProjectExists only selects this wording; nothing here checks it against stored
            // data.
            sb.AppendLine("Status:   " + (bProjectExists ? "Existing record will be updated" : "New record will be created"));

            // An empty list is skipped entirely, including its blank separator line.
            if (SubprojectNames.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Subprojects (" + SubprojectNames.Count + "):");
                foreach (string sName in SubprojectNames)
                    sb.AppendLine("  • " + sName);
            }

            if (TaskNames.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Tasks (" + TaskNames.Count + "):");
                foreach (string sName in TaskNames)
                    sb.AppendLine("  • " + sName);
            }

            if (TasksToBeDeleted.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Tasks to be deleted (" + TasksToBeDeleted.Count + "):");
                foreach (string sName in TasksToBeDeleted)
                    sb.AppendLine("  • " + sName);
            }

            if (NewResources.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("New resources suggested (" + NewResources.Count + "):");
                foreach (AiSuggestedResource r in NewResources)
                    sb.AppendLine("  • " + r.Name + " (" + r.ResourceType + ")");
            }

            sb.AppendLine();
            sb.Append("Would you like to proceed with the update?");

            return sb.ToString();
        }
    }
}
