// Part of the Google.Apis.Sheets.v4 stand-in (see SheetsService.cs): where the spreadsheets live.
// Each spreadsheet is the file <spreadsheetId>.json in $FENMENEX_SHEETS_DIR (default ~/.fenmenex/sheets):
// its title, and per tab (sheet id, title) the cell values as rows and the format requests applied.
// Ranges are A1 notation: "Tab", "'Tab name'", "Tab!A1", "Tab!B2:D9".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4
{
	internal class StoredSheet
	{
		public int SheetId;
		public string Title = "";
		public List<List<object>> Values = new List<List<object>>();
		public List<RepeatCellRequest> Formats = new List<RepeatCellRequest>();
	}

	internal class StoredSpreadsheet
	{
		public string SpreadsheetId = "";
		public string Title = "";
		public List<StoredSheet> Sheets = new List<StoredSheet>();
	}

	internal class SheetStore
	{
		private static readonly object Lock = new object();
		private static readonly Random Rnd = new Random();
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			DateParseHandling = DateParseHandling.None,
			NullValueHandling = NullValueHandling.Ignore,
			Formatting = Formatting.Indented,
		};

		public static string GetFolder()
		{
			string sDir = Environment.GetEnvironmentVariable("FENMENEX_SHEETS_DIR");
			if (string.IsNullOrEmpty(sDir))
				sDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fenmenex"), "sheets");
			return sDir;
		}

		private static GoogleApiException NotFound()
		{
			return new GoogleApiException("Sheets", "Requested entity was not found.");
		}

		private static string GetPathname(string sSpreadsheetId)
		{
			if (string.IsNullOrEmpty(sSpreadsheetId) || !Regex.IsMatch(sSpreadsheetId, "^[A-Za-z0-9_-]+$"))
				throw NotFound();
			return Path.Combine(GetFolder(), sSpreadsheetId + ".json");
		}

		private static StoredSpreadsheet Load(string sSpreadsheetId)
		{
			string sPathname = GetPathname(sSpreadsheetId);
			if (!File.Exists(sPathname))
				throw NotFound();
			return JsonConvert.DeserializeObject<StoredSpreadsheet>(File.ReadAllText(sPathname), Settings);
		}

		private static void Save(StoredSpreadsheet Doc)
		{
			Directory.CreateDirectory(GetFolder());
			string sPathname = GetPathname(Doc.SpreadsheetId);
			string sTemp = sPathname + ".tmp";
			File.WriteAllText(sTemp, JsonConvert.SerializeObject(Doc, Settings));
			if (File.Exists(sPathname))
				File.Delete(sPathname);
			File.Move(sTemp, sPathname);
		}

		private static Spreadsheet ToSpreadsheet(StoredSpreadsheet Doc)
		{
			Spreadsheet Result = new Spreadsheet
			{
				SpreadsheetId = Doc.SpreadsheetId,
				SpreadsheetUrl = "https://docs.google.com/spreadsheets/d/" + Doc.SpreadsheetId + "/edit",
				Properties = new SpreadsheetProperties { Title = Doc.Title },
				Sheets = new List<Sheet>(),
			};
			for (int i = 0; i < Doc.Sheets.Count; i++)
				Result.Sheets.Add(new Sheet { Properties = new SheetProperties { SheetId = Doc.Sheets[i].SheetId, Title = Doc.Sheets[i].Title, Index = i } });
			return Result;
		}

		public Spreadsheet Create(Spreadsheet Body)
		{
			lock (Lock)
			{
				StoredSpreadsheet Doc = new StoredSpreadsheet();
				Doc.SpreadsheetId = "1" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 11);
				Doc.Title = (Body != null && Body.Properties != null && !string.IsNullOrEmpty(Body.Properties.Title)) ? Body.Properties.Title : "Untitled spreadsheet";
				if (Body != null && Body.Sheets != null)
				{
					foreach (Sheet Tab in Body.Sheets)
					{
						SheetProperties Props = Tab.Properties ?? new SheetProperties();
						StoredSheet Stored = new StoredSheet();
						Stored.SheetId = Props.SheetId ?? (Doc.Sheets.Count == 0 ? 0 : Rnd.Next(1, int.MaxValue));
						Stored.Title = string.IsNullOrEmpty(Props.Title) ? "Sheet" + (Doc.Sheets.Count + 1) : Props.Title;
						if (Doc.Sheets.Any(s => string.Equals(s.Title, Stored.Title, StringComparison.OrdinalIgnoreCase) || s.SheetId == Stored.SheetId))
							throw new GoogleApiException("Sheets", "A sheet with the name \"" + Stored.Title + "\" or id " + Stored.SheetId + " already exists.");
						Doc.Sheets.Add(Stored);
					}
				}
				if (Doc.Sheets.Count == 0)
					Doc.Sheets.Add(new StoredSheet { SheetId = 0, Title = "Sheet1" });
				Save(Doc);
				return ToSpreadsheet(Doc);
			}
		}

		public Spreadsheet Get(string sSpreadsheetId)
		{
			lock (Lock)
				return ToSpreadsheet(Load(sSpreadsheetId));
		}

		public BatchUpdateSpreadsheetResponse BatchUpdate(string sSpreadsheetId, BatchUpdateSpreadsheetRequest Body)
		{
			lock (Lock)
			{
				StoredSpreadsheet Doc = Load(sSpreadsheetId);
				if (Body != null && Body.Requests != null)
				{
					foreach (Request Req in Body.Requests)
					{
						// Only repeatCell requests are accepted here, while the real API also
						// carries out many other kinds.
						if (Req == null || Req.RepeatCell == null)
							throw new GoogleApiException("Sheets", "Invalid requests: a request has no kind set.");
						int nSheetId = (Req.RepeatCell.Range != null) ? (Req.RepeatCell.Range.SheetId ?? 0) : 0;
						StoredSheet Tab = Doc.Sheets.FirstOrDefault(s => s.SheetId == nSheetId);
						if (Tab == null)
							throw new GoogleApiException("Sheets", "Invalid requests: No grid with id: " + nSheetId);
						// The request is only kept with its tab, whereas the real API changes the
						// format of the cells in its range.
						Tab.Formats.Add(Req.RepeatCell);
					}
				}
				Save(Doc);
				return new BatchUpdateSpreadsheetResponse { SpreadsheetId = sSpreadsheetId };
			}
		}

		public ValueRange GetValues(string sSpreadsheetId, string sRange, bool bFormatted)
		{
			lock (Lock)
			{
				StoredSpreadsheet Doc = Load(sSpreadsheetId);
				int r0, c0, r1, c1;
				StoredSheet Tab = FindRange(Doc, sRange, out r0, out c0, out r1, out c1);

				List<IList<object>> Rows = new List<IList<object>>();
				for (int r = r0; r <= r1 && r < Tab.Values.Count; r++)
				{
					List<object> Row = new List<object>();
					List<object> Src = Tab.Values[r] ?? new List<object>();
					// Formatted text here is the invariant-culture string of the stored value,
					// with bools as TRUE and FALSE; the real API renders each value by the cell's
					// number format and the spreadsheet's locale.
					for (int c = c0; c <= c1 && c < Src.Count; c++)
						Row.Add(bFormatted ? FormatValue(Src[c]) : (Src[c] ?? ""));
					// trailing empty cells and rows are left out, as the API does
					while (Row.Count > 0 && IsEmpty(Row[Row.Count - 1]))
						Row.RemoveAt(Row.Count - 1);
					Rows.Add(Row);
				}
				while (Rows.Count > 0 && Rows[Rows.Count - 1].Count == 0)
					Rows.RemoveAt(Rows.Count - 1);

				// Range names only the tab, whereas the real API also gives the cells, such as
				// Sheet1!A1:D10.
				return new ValueRange { Range = QuoteTitle(Tab.Title), MajorDimension = "ROWS", Values = Rows.Count > 0 ? Rows : null };
			}
		}

		public UpdateValuesResponse UpdateValues(string sSpreadsheetId, string sRange, ValueRange Body, bool bUserEntered)
		{
			lock (Lock)
			{
				StoredSpreadsheet Doc = Load(sSpreadsheetId);
				int r0, c0, r1, c1;
				StoredSheet Tab = FindRange(Doc, sRange, out r0, out c0, out r1, out c1);

				int nRows = 0, nCols = 0, nCells = 0;
				if (Body != null && Body.Values != null)
				{
					for (int i = 0; i < Body.Values.Count; i++)
					{
						IList<object> Src = Body.Values[i];
						if (Src == null)
							continue;
						// Only the range's start is used, so values past its end are written too;
						// the real API rejects values that do not fit the range.
						int r = r0 + i;
						while (Tab.Values.Count <= r)
							Tab.Values.Add(new List<object>());
						List<object> Row = Tab.Values[r];
						for (int j = 0; j < Src.Count; j++)
						{
							// a null cell leaves the stored value as it is
							if (Src[j] == null)
								continue;
							int c = c0 + j;
							while (Row.Count <= c)
								Row.Add(null);
							// Apart from the apostrophe, user-entered values are stored as sent;
							// the real API parses them as typed text, so "12" becomes a number and
							// "=A1" a formula.
							object Value = Src[j];
							string sValue = Value as string;
							// user-entered text with a leading apostrophe is kept as text, without it
							if (bUserEntered && sValue != null && sValue.StartsWith("'"))
								Value = sValue.Substring(1);
							Row[c] = Value;
							nCells++;
						}
						nRows++;
						nCols = Math.Max(nCols, Src.Count);
					}
				}
				Save(Doc);
				// UpdatedRange echoes the request string, whereas the real API returns the range
				// written, such as Sheet1!A1:C2.
				return new UpdateValuesResponse { SpreadsheetId = sSpreadsheetId, UpdatedRange = sRange, UpdatedRows = nRows, UpdatedColumns = nCols, UpdatedCells = nCells };
			}
		}

		public ClearValuesResponse ClearValues(string sSpreadsheetId, string sRange)
		{
			lock (Lock)
			{
				StoredSpreadsheet Doc = Load(sSpreadsheetId);
				int r0, c0, r1, c1;
				StoredSheet Tab = FindRange(Doc, sRange, out r0, out c0, out r1, out c1);
				for (int r = r0; r <= r1 && r < Tab.Values.Count; r++)
				{
					List<object> Row = Tab.Values[r];
					if (Row == null)
						continue;
					for (int c = c0; c <= c1 && c < Row.Count; c++)
						Row[c] = null;
					while (Row.Count > 0 && Row[Row.Count - 1] == null)
						Row.RemoveAt(Row.Count - 1);
				}
				while (Tab.Values.Count > 0 && (Tab.Values[Tab.Values.Count - 1] == null || Tab.Values[Tab.Values.Count - 1].Count == 0))
					Tab.Values.RemoveAt(Tab.Values.Count - 1);
				Save(Doc);
				return new ClearValuesResponse { SpreadsheetId = sSpreadsheetId, ClearedRange = sRange };
			}
		}

		private static bool IsEmpty(object Value)
		{
			return Value == null || (Value is string && ((string)Value).Length == 0);
		}

		private static object FormatValue(object Value)
		{
			if (Value == null)
				return "";
			if (Value is bool)
				return ((bool)Value) ? "TRUE" : "FALSE";
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}

		private static string QuoteTitle(string sTitle)
		{
			return Regex.IsMatch(sTitle, "^[A-Za-z0-9_]+$") ? sTitle : "'" + sTitle.Replace("'", "''") + "'";
		}

		/// <summary>
		/// The tab a range names (the first tab when it names none) and its cells, 0-based and
		/// inclusive; an open end is int.MaxValue.
		/// </summary>
		private static StoredSheet FindRange(StoredSpreadsheet Doc, string sRange, out int r0, out int c0, out int r1, out int c1)
		{
			string sTitle = "";
			string sCells = "";
			sRange = (sRange ?? "").Trim();
			if (sRange.StartsWith("'"))
			{
				int i = 1;
				System.Text.StringBuilder Sb = new System.Text.StringBuilder();
				while (i < sRange.Length)
				{
					if (sRange[i] == '\'')
					{
						if (i + 1 < sRange.Length && sRange[i + 1] == '\'') { Sb.Append('\''); i += 2; continue; }
						break;
					}
					Sb.Append(sRange[i]);
					i++;
				}
				sTitle = Sb.ToString();
				string sRest = (i + 1 < sRange.Length) ? sRange.Substring(i + 1) : "";
				sCells = sRest.StartsWith("!") ? sRest.Substring(1) : "";
			}
			else
			{
				int nBang = sRange.IndexOf('!');
				// With no '!' the whole string is taken as a tab title, so a bare A1:B2 fails
				// unless a tab has that name; the real API reads it as cells of the first visible
				// sheet.
				sTitle = (nBang < 0) ? sRange : sRange.Substring(0, nBang);
				sCells = (nBang < 0) ? "" : sRange.Substring(nBang + 1);
			}

			StoredSheet Tab = string.IsNullOrEmpty(sTitle) ? Doc.Sheets.FirstOrDefault()
				: Doc.Sheets.FirstOrDefault(s => string.Equals(s.Title, sTitle, StringComparison.OrdinalIgnoreCase));
			if (Tab == null)
				throw new GoogleApiException("Sheets", "Unable to parse range: " + sRange);

			r0 = 0; c0 = 0; r1 = int.MaxValue; c1 = int.MaxValue;
			if (sCells.Length > 0)
			{
				string[] Parts = sCells.Split(':');
				if (Parts.Length > 2 || !ParseCell(Parts[0], ref r0, ref c0))
					throw new GoogleApiException("Sheets", "Unable to parse range: " + sRange);
				if (Parts.Length == 2 && !ParseCell(Parts[1], ref r1, ref c1))
					throw new GoogleApiException("Sheets", "Unable to parse range: " + sRange);
			}
			return Tab;
		}

		private static bool ParseCell(string sCell, ref int nRow, ref int nCol)
		{
			Match M = Regex.Match(sCell.Trim().ToUpperInvariant(), "^([A-Z]*)([0-9]*)$");
			if (!M.Success || (M.Groups[1].Length == 0 && M.Groups[2].Length == 0))
				return false;
			if (M.Groups[1].Length > 0)
			{
				int nValue = 0;
				foreach (char ch in M.Groups[1].Value)
					nValue = nValue * 26 + (ch - 'A' + 1);
				nCol = nValue - 1;
			}
			if (M.Groups[2].Length > 0)
			{
				int nValue = int.Parse(M.Groups[2].Value, CultureInfo.InvariantCulture);
				if (nValue < 1)
					return false;
				nRow = nValue - 1;
			}
			return true;
		}
	}
}
