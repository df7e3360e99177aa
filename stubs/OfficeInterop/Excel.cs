// Stand-in for the part of the Excel object model (Microsoft.Office.Interop.Excel) that st's
// DataGridViewExporter names: the XlHAlign enum. Excel is not installed here; the grid's Excel
// export goes through the program's own writer (cysafen's SimpleMsExcelExport).
namespace Microsoft.Office.Interop.Excel
{
	public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
}
