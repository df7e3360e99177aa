using System.Collections.Generic;
using System.Text.Json;

namespace radata
{
	/// <summary>
	/// One weekly bar of the "Team Capacity" row: MiniResAllocRowBuilder writes a list of these as
	/// the row's JSON payload, the program's strip control reads them back with ParseBarsJson.
	/// Every value is text, as the builder formats it.
	/// </summary>
	public class MiniResAllocBar
	{
		public string ResourceLabel { get; set; } = "";
		public string TimePeriodLabel { get; set; } = "";
		public string Label { get; set; } = "";
		public string AllocatedHours { get; set; } = "";
		public string CapacityHours { get; set; } = "";
		public string PercentAllocated { get; set; } = "";
		public string Color { get; set; } = "";
		public string Tooltip { get; set; } = "";
		public string IsCurrent { get; set; } = "";
		public string RecordIds { get; set; } = "";

		/// <summary>
		/// The bars of a payload; none for an empty cell (the row then shows its guidance message only).
		/// </summary>
		public static List<MiniResAllocBar> ParseBarsJson(string sJson)
		{
			if (string.IsNullOrEmpty(sJson))
				return new List<MiniResAllocBar>();
			List<MiniResAllocBar> bars = JsonSerializer.Deserialize<List<MiniResAllocBar>>(sJson,
				new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
			return bars ?? new List<MiniResAllocBar>();
		}
	}
}
