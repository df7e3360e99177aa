using System;
using System.Collections.Generic;
using System.Globalization;

namespace cysafen
{
	// A stock item that's run low, shown on the signboard. Levels run from worst
	// to least,
	//
	//   out	out of stock,  0 or less in stock
	//   low	up to 50% of the reorder level
	//   near	above 50% of the reorder level
	public class LowStockItem
	{
		public const string LEVEL_OUT = "out";
		public const string LEVEL_LOW = "low";
		public const string LEVEL_NEAR = "near";

		public string GUID { get; set; } = "";
		public string Name { get; set; } = "";
		public string SKU { get; set; } = "";
		public string QtyInStock { get; set; } = "0";
		public string QtyWhenToReorder { get; set; } = "0";
		public string QtyToReorder { get; set; } = "0";
		public string UnitsType { get; set; } = "";

		// 0 to 100,  how close it is to the reorder level
		public string StockPercent { get; set; } = "0";

		// out, low or near
		public string Level { get; set; } = LEVEL_NEAR;

		// The exact tooltip text
		public string TooltipTitle { get; set; } = "";

		public LowStockItem()
		{
		}

		public static string Classify(double dInStock, double dReorderLevel, out int nStockPercent)
		{
			nStockPercent = 0;
			if (dReorderLevel <= 0)
				return LEVEL_NEAR;

			double dRatio = dInStock / dReorderLevel;
			nStockPercent = (int) Math.Max(0, Math.Min(100, Math.Round(dRatio * 100)));

			if (dInStock <= 0)
				return LEVEL_OUT;
			if (dRatio <= 0.5)
				return LEVEL_LOW;
			return LEVEL_NEAR;
		}

		public static string FormatQty(double d)
		{
			return d.ToString("0.##", CultureInfo.InvariantCulture);
		}

		public static string BuildTooltipTitle(LowStockItem Item)
		{
			if (Item == null)
				return "";

			const string NEWLINE = "\n";
			string sUnits = String.IsNullOrEmpty(Item.UnitsType) ? "" : " " + Item.UnitsType;

			List<string> parts = new List<string>();
			parts.Add(Item.Name);
			parts.Add(Item.Level == LEVEL_OUT ? "Out of stock" : (Item.Level == LEVEL_LOW ? "Low stock" : "Near reorder level"));
			if (!String.IsNullOrEmpty(Item.SKU))
				parts.Add("SKU: " + Item.SKU);
			parts.Add("In stock: " + Item.QtyInStock + sUnits);
			parts.Add("Reorder level: " + Item.QtyWhenToReorder + sUnits);
			if (Item.QtyToReorder != "0")
				parts.Add("Reorder qty: " + Item.QtyToReorder + sUnits);
			parts.Add("Click to find in the grid");
			return String.Join(NEWLINE, parts);
		}
	}
}
