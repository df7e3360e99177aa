using System;
using System.Collections.Generic;
using System.Text.Json;

namespace cysafen
{
	// One person, as shown on the clocked in out signboard.
	// The job their WIP entry belongs to is flattened on to the user here,
	// every string blank if there's nothing to show for it.
	public class ClockedInOutUser
	{
		public string GUID { get; set; } = "";
		public string Name { get; set; } = "";
		public string ClockInTime { get; set; } = "";

		// Whichever bit of the project > subproject > task chain is missing is
		// just left blank here.
		public string ProjectName { get; set; } = "";
		public string SubprojectName { get; set; } = "";
		public string TaskName { get; set; } = "";
		public string CategoryName { get; set; } = "";

		// The exact tooltip title
		public string TooltipTitle { get; set; } = "";

		public ClockedInOutUser()
		{
		}

		public static string BuildTooltipTitle(ClockedInOutUser User, bool bClockedIn)
		{
			if (User == null)
				return "";

			const string NEWLINE = "\n";

			List<string> parts = new List<string>();
			parts.Add(User.Name);
			parts.Add(bClockedIn ? "Clocked in" : "Clocked out");

			if (bClockedIn)
			{
				parts.Add(String.IsNullOrEmpty(User.ClockInTime) ? "Timer not running" : "Started: " + User.ClockInTime);

				if (!String.IsNullOrEmpty(User.ProjectName))
					parts.Add("Project: " + User.ProjectName);

				if (!String.IsNullOrEmpty(User.SubprojectName))
					parts.Add("Subproject: " + User.SubprojectName);

				if (!String.IsNullOrEmpty(User.TaskName))
					parts.Add("Task: " + User.TaskName);
				else if (!String.IsNullOrEmpty(User.CategoryName))
					parts.Add("Category: " + User.CategoryName);
			}
			else
			{
				parts.Add("Timer not running");
			}

			parts.Add("Click to view time logs");
			return String.Join(NEWLINE, parts);
		}

		public static List<ClockedInOutUser> ParseUsersJson(string sJson)
		{
			if (String.IsNullOrEmpty(sJson))
				return new List<ClockedInOutUser>();

			try 
			{
				JsonSerializerOptions options = new JsonSerializerOptions();
				options.PropertyNameCaseInsensitive = true;
				return JsonSerializer.Deserialize<List<ClockedInOutUser>>(sJson, options) ?? new List<ClockedInOutUser>();
			} 
			catch 
			{
				return new List<ClockedInOutUser>();
			}
		}
	}
}
