using System;

namespace cysafen
{
	// One bucket of the accounts payable ageing:
	//
	//   Key      Days late
	//   -------- ---------------------------------------------------
	//   current	 not yet due, or up to 30 days late
	//   d31	 31 to 60 days late
	//   d61	 61 to 90 days late
	//   d90	 91 or more days late
	//   total	 every open invoice
	public class MiniApAgingBucket
	{
		public const string KEY_CURRENT = "current";
		public const string KEY_D31 = "d31";
		public const string KEY_D61 = "d61";
		public const string KEY_D90 = "d90";
		public const string KEY_TOTAL = "total";

		public string Key { get; set; } = "";
		public string Label { get; set; } = "";
		public string Count { get; set; } = "0";

		// The count with its noun
		public string CountText { get; set; } = "0 invoices";
		public string Amount { get; set; } = "0";
		public string Total { get; set; } = "";

		// 0 to 100
		public string Percent { get; set; } = "0";

		// The exact tooltip lines
		public string TooltipTitle { get; set; } = "";

		public MiniApAgingBucket()
		{
		}

		public static string BuildCountText(string sCount)
		{
			return sCount == "1" ? "1 invoice" : sCount + " invoices";
		}

		public static string BuildTooltipTitle(MiniApAgingBucket Bucket)
		{
			if (Bucket == null)
				return "";

			const string NEWLINE = "\n";

			string sCount = BuildCountText(Bucket.Count);
			string sSpan;
			if (Bucket.Key == KEY_TOTAL)
				sSpan = "All outstanding invoices";
			else if (Bucket.Key == KEY_CURRENT)
				sSpan = "Current (not yet due, or up to 30 days late)";
			else
				sSpan = Bucket.Label + " days late";

			string sMore = Bucket.Count == "0" ? "" : NEWLINE + "Click to list these invoices";
			return sSpan + NEWLINE + sCount + ", " + Bucket.Total + " outstanding" + sMore;
		}
	}
}
