using System;
using System.Collections.Generic;

namespace cysafen
{
	// One upcoming project task with a due time,  shown on the next deadline
	// signboard.
	public class NextDeadlineTask
	{
		public string GUID { get; set; } = "";
		public string Name { get; set; } = "";
		public string ProjectName { get; set; } = "";

		// When the task is due
		public string DueTime { get; set; } = "";

		// Display text for the due time
		public string DueText { get; set; } = "";
		public string PercentComplete { get; set; } = "0";

		// The exact tooltip title
		public string TooltipTitle { get; set; } = "";

		public NextDeadlineTask()
		{
		}

		public static string BuildTooltipTitle(NextDeadlineTask Task)
		{
			if (Task == null)
				return "";

			const string NEWLINE = "\n";
			List<string> parts = new List<string>();
			parts.Add(Task.Name);
			if (!String.IsNullOrEmpty(Task.ProjectName))
				parts.Add("Project: " + Task.ProjectName);
			parts.Add("Due: " + Task.DueText);
			parts.Add(Task.PercentComplete + "% complete");
			parts.Add("Click to find in the grid");

			return String.Join(NEWLINE, parts);
		}
	}
}
