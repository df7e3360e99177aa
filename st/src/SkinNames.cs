using System;

namespace st
{
	// Single place that decides how a skin name is shown to the user. The
	// underlying CSS filename stays the source of truth (and the name we
	// save in the registry), so this never needs to round-trip back to
	// the filesystem.

	public struct SkinNameEntry
	{
		public string Id;
		public string Label;
		public SkinNameEntry(string sId, string sLabel) { Id = sId; Label = sLabel; }
	}

	/// <summary>
	/// Fixed labels for the stock skins. Skin files not listed here fall back to GetNiceName.
	/// </summary>
	public static class SkinNames
	{
		public static readonly SkinNameEntry[] Entries = new SkinNameEntry[]
		{
			new SkinNameEntry("st-default", "Default"),
			new SkinNameEntry("st-blue", "Blue"),
			new SkinNameEntry("st-dark", "Dark"),
			new SkinNameEntry("st-green", "Green"),
			new SkinNameEntry("st-high-contrast", "High Contrast"),
			new SkinNameEntry("st-compact", "Compact"),
			new SkinNameEntry("st-countryroads", "Country Roads"),
			new SkinNameEntry("st-atomicfireballs", "Atomic Fireballs"),
			new SkinNameEntry("st-cobaltbold", "Cobalt Bold"),
			new SkinNameEntry("st-sunkist", "Sun Kist"),
			new SkinNameEntry("st-thunderstorm", "Thunderstorm"),
		};

		/// <summary>
		/// The id is matched ignoring case, like skin names elsewhere. For example, "ST-Dark" gives
		/// "Dark".
		/// </summary>
		public static string GetLabel(string sId)
		{
			foreach (SkinNameEntry se in Entries)
				if (string.Compare(se.Id, sId, StringComparison.OrdinalIgnoreCase) == 0)
					return se.Label;
			return Skins.GetNiceName(sId);
		}
	}
}
