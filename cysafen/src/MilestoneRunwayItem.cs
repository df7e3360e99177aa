using System;
using System.Collections.Generic;

namespace cysafen
{
	// One upcoming milestone, as shown in the timeline runway signboard.
	public class MilestoneRunwayItem
	{
		public string GUID { get; set; } = "";
		public string Name { get; set; } = "";
		public string ProjectName { get; set; } = "";

		// The milestone date
		public string Date { get; set; } = "";

		// The exact tooltip title
		public string TooltipTitle { get; set; } = "";

		public MilestoneRunwayItem()
		{
		}

		public static string BuildTooltipTitle(MilestoneRunwayItem Item)
		{
			if (Item == null)
				return "";

			const string NEWLINE = "\n";
			List<string> parts = new List<string>();
			parts.Add(Item.Name);
			if (!String.IsNullOrEmpty(Item.ProjectName))
				parts.Add("Project: " + Item.ProjectName);
			parts.Add("Milestone: " + Item.Date);
			parts.Add("Click to find in the grid");

			return String.Join(NEWLINE, parts);
		}
	}
}
