using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace cysafen
{
	// One in-progress job, as shown in the on-the-job signboard.
	public class MiniWipJob
	{
		public string GUID { get; set; } = "";
		public string Name { get; set; } = "";

		public string TotalHours { get; set; } = "0.0";
		public string PercentComplete { get; set; } = "0";
		public string LastTask { get; set; } = "";

		// "running" = a WIP timer is currently running on the job, "idle" otherwise
		public string Status { get; set; } = "idle";

		// The exact text used for the signboard tooltip
		public string TooltipTitle { get; set; } = "";

		public MiniWipJob()
		{
		}

		// Parses the jobs JSON, returning an empty list if it is missing or invalid.
		public static List<MiniWipJob> ParseJobsJson(string sJson)
		{
			if (String.IsNullOrEmpty(sJson))
				return new List<MiniWipJob>();

			try 
			{
				JsonSerializerOptions options = new JsonSerializerOptions();
				options.PropertyNameCaseInsensitive = true;
				return JsonSerializer.Deserialize<List<MiniWipJob>>(sJson, options) ?? new List<MiniWipJob>();
			} 
			catch 
			{
				return new List<MiniWipJob>();
			}
		}

		public static string BuildTooltipTitle(MiniWipJob Job)
		{
			if (Job == null)
				return "";

			const string NEWLINE = "\n";

			List<string> parts = new List<string>();
			parts.Add(Job.Name);
			parts.Add(Job.Status == "running" ? "Timer running" : "Timer not running");

			int nPercent;
			if (int.TryParse(Job.PercentComplete, out nPercent))
			{
				parts.Add("Progress: " + nPercent.ToString() + "% complete");
			}

			if (!String.IsNullOrEmpty(Job.TotalHours))
			{
				parts.Add("Total hours: " + Job.TotalHours + "h");
			}

			if (!String.IsNullOrEmpty(Job.LastTask))
			{
				parts.Add("Last task: " + Job.LastTask);
			}

			parts.Add("Click to view time logs");
			return String.Join(NEWLINE, parts);
		}
	}
}
