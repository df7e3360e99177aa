// Stand-in for the data classes of Google.Apis.Sheets.v4 (namespace Google.Apis.Sheets.v4.Data): the
// members the program sets and reads, as plain classes. See SheetsService.cs.
using System.Collections.Generic;

namespace Google.Apis.Sheets.v4.Data
{
	public class Spreadsheet
	{
		public string SpreadsheetId { get; set; }
		public string SpreadsheetUrl { get; set; }
		public SpreadsheetProperties Properties { get; set; }
		public IList<Sheet> Sheets { get; set; }
	}

	public class SpreadsheetProperties
	{
		public string Title { get; set; }
	}

	public class Sheet
	{
		public SheetProperties Properties { get; set; }
	}

	public class SheetProperties
	{
		public int? SheetId { get; set; }
		public string Title { get; set; }
		public int? Index { get; set; }
	}

	public class ValueRange
	{
		public string Range { get; set; }
		public string MajorDimension { get; set; }
		public IList<IList<object>> Values { get; set; }
	}

	public class UpdateValuesResponse
	{
		public string SpreadsheetId { get; set; }
		public string UpdatedRange { get; set; }
		public int? UpdatedRows { get; set; }
		public int? UpdatedColumns { get; set; }
		public int? UpdatedCells { get; set; }
	}

	public class ClearValuesRequest
	{
	}

	public class ClearValuesResponse
	{
		public string SpreadsheetId { get; set; }
		public string ClearedRange { get; set; }
	}

	public class BatchUpdateSpreadsheetRequest
	{
		public IList<Request> Requests { get; set; }
	}

	public class BatchUpdateSpreadsheetResponse
	{
		public string SpreadsheetId { get; set; }
	}

	/// <summary>
	/// Only the repeatCell kind is present here; the library's Request has one property for each
	/// kind of batch update request, such as addSheet or updateCells.
	/// </summary>
	public class Request
	{
		public RepeatCellRequest RepeatCell { get; set; }
	}

	public class RepeatCellRequest
	{
		public GridRange Range { get; set; }
		public CellData Cell { get; set; }
		public string Fields { get; set; }
	}

	public class GridRange
	{
		public int? SheetId { get; set; }
		public int? StartRowIndex { get; set; }
		public int? EndRowIndex { get; set; }
		public int? StartColumnIndex { get; set; }
		public int? EndColumnIndex { get; set; }
	}

	public class CellData
	{
		public CellFormat UserEnteredFormat { get; set; }
	}

	public class CellFormat
	{
		public Color BackgroundColor { get; set; }
		public TextFormat TextFormat { get; set; }
		public string HorizontalAlignment { get; set; }
	}

	public class TextFormat
	{
		public Color ForegroundColor { get; set; }
		public bool? Bold { get; set; }
		public bool? Italic { get; set; }
	}

	public class Color
	{
		public float? Red { get; set; }
		public float? Green { get; set; }
		public float? Blue { get; set; }
		public float? Alpha { get; set; }
	}
}
