using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Security;

namespace cysafen
{
	/// <summary>
	/// Formatting of one cell written by SimpleMsExcelExport. HAlign: 0 left, 1 centre, 2 right.
	/// An empty colour and a FontSize of 0 or less keep the defaults (black on no fill, 11 pt).
	/// </summary>
	public class ExcelCellStyle
	{
		public bool Bold;
		public bool Italic;
		public Color ForeColor = Color.Empty;
		public Color BackColor = Color.Empty;
		public float FontSize;
		public int HAlign;
		public int Indent;
	}

	/// <summary>
	/// Writes a one-sheet .xlsx workbook (SpreadsheetML in a zip package) of text cells, the
	/// counterpart of SimpleXlsxParser, which reads it back.
	/// </summary>
	public class SimpleMsExcelExport
	{
		private readonly string _sheetName;
		private readonly SortedDictionary<int, SortedDictionary<int, KeyValuePair<string, ExcelCellStyle>>> _rows = new SortedDictionary<int, SortedDictionary<int, KeyValuePair<string, ExcelCellStyle>>>();
		private readonly SortedDictionary<int, double> _widths = new SortedDictionary<int, double>();

		public SimpleMsExcelExport(string sheetName)
		{
			_sheetName = string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName;
		}

		/// <summary>Width in Excel character units.</summary>
		public void SetColumnWidth(int col, double width)
		{
			if (col < 0) throw new ArgumentOutOfRangeException(nameof(col));
			_widths[col] = width;
		}

		public void SetCell(int row, int col, string text, ExcelCellStyle style = null)
		{
			if (row < 0) throw new ArgumentOutOfRangeException(nameof(row));
			if (col < 0) throw new ArgumentOutOfRangeException(nameof(col));
			SortedDictionary<int, KeyValuePair<string, ExcelCellStyle>> r;
			if (!_rows.TryGetValue(row, out r)) _rows[row] = r = new SortedDictionary<int, KeyValuePair<string, ExcelCellStyle>>();
			r[col] = new KeyValuePair<string, ExcelCellStyle>(text ?? "", style);
		}

		public void Save(string sPath)
		{
			File.WriteAllBytes(sPath, ToBytes());
		}

		public byte[] ToBytes()
		{
			// Styles: index 0 is the default; each distinct style gets one cellXfs entry with its own font and fill.
			var fonts = new List<string> { "<font><sz val=\"11\"/><name val=\"Calibri\"/></font>" };
			var fills = new List<string> { "<fill><patternFill patternType=\"none\"/></fill>", "<fill><patternFill patternType=\"gray125\"/></fill>" };
			var xfs = new List<string> { "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>" };
			var xfIndex = new Dictionary<string, int>();

			var sheet = new StringBuilder();
			sheet.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
			if (_widths.Count > 0)
			{
				sheet.Append("<cols>");
				foreach (var w in _widths)
					sheet.AppendFormat(CultureInfo.InvariantCulture, "<col min=\"{0}\" max=\"{0}\" width=\"{1}\" customWidth=\"1\"/>", w.Key + 1, Math.Max(0, w.Value));
				sheet.Append("</cols>");
			}
			sheet.Append("<sheetData>");
			foreach (var row in _rows)
			{
				sheet.AppendFormat(CultureInfo.InvariantCulture, "<row r=\"{0}\">", row.Key + 1);
				foreach (var cell in row.Value)
				{
					int s = 0;
					ExcelCellStyle st = cell.Value.Value;
					if (st != null)
					{
						string font = "<font>" + (st.Bold ? "<b/>" : "") + (st.Italic ? "<i/>" : "")
							+ string.Format(CultureInfo.InvariantCulture, "<sz val=\"{0}\"/>", st.FontSize > 0 ? st.FontSize : 11f)
							+ (st.ForeColor.IsEmpty ? "" : "<color rgb=\"" + Argb(st.ForeColor) + "\"/>") + "<name val=\"Calibri\"/></font>";
						string fill = st.BackColor.IsEmpty ? null : "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"" + Argb(st.BackColor) + "\"/><bgColor indexed=\"64\"/></patternFill></fill>";
						string key = font + "|" + fill + "|" + st.HAlign + "|" + st.Indent;
						if (!xfIndex.TryGetValue(key, out s))
						{
							int fontId = fonts.IndexOf(font);
							if (fontId < 0) { fonts.Add(font); fontId = fonts.Count - 1; }
							int fillId = 0;
							if (fill != null) { fillId = fills.IndexOf(fill); if (fillId < 0) { fills.Add(fill); fillId = fills.Count - 1; } }
							string horz = st.HAlign == 1 ? "center" : st.HAlign == 2 ? "right" : "left";
							string align = (st.HAlign == 1 || st.HAlign == 2 || st.Indent > 0)
								? "<alignment horizontal=\"" + horz + "\"" + (st.Indent > 0 ? " indent=\"" + st.Indent.ToString(CultureInfo.InvariantCulture) + "\"" : "") + "/>" : "";
							xfs.Add(string.Format(CultureInfo.InvariantCulture, "<xf numFmtId=\"0\" fontId=\"{0}\" fillId=\"{1}\" borderId=\"0\" xfId=\"0\"{2}{3}{4}>{5}</xf>",
								fontId, fillId, fontId > 0 ? " applyFont=\"1\"" : "", fillId > 0 ? " applyFill=\"1\"" : "", align.Length > 0 ? " applyAlignment=\"1\"" : "", align));
							s = xfs.Count - 1;
							xfIndex[key] = s;
						}
					}
					sheet.Append("<c r=\"").Append(CellRef(row.Key, cell.Key)).Append("\"");
					if (s > 0) sheet.Append(" s=\"").Append(s.ToString(CultureInfo.InvariantCulture)).Append("\"");
					sheet.Append(" t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(Xml(cell.Value.Key)).Append("</t></is></c>");
				}
				sheet.Append("</row>");
			}
			sheet.Append("</sheetData></worksheet>");

			string styles = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">"
				+ "<fonts count=\"" + fonts.Count + "\">" + string.Concat(fonts) + "</fonts>"
				+ "<fills count=\"" + fills.Count + "\">" + string.Concat(fills) + "</fills>"
				+ "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
				+ "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
				+ "<cellXfs count=\"" + xfs.Count + "\">" + string.Concat(xfs) + "</cellXfs>"
				+ "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>";

			var parts = new Dictionary<string, string>
			{
				{ "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
					+ "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
					+ "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
					+ "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
					+ "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/></Types>" },
				{ "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>" },
				{ "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
					+ "<sheets><sheet name=\"" + Xml(SheetName(_sheetName)) + "\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" },
				{ "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
					+ "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/></Relationships>" },
				{ "xl/worksheets/sheet1.xml", sheet.ToString() },
				{ "xl/styles.xml", styles },
			};
			return Zip(parts);
		}

		internal static byte[] Zip(Dictionary<string, string> parts)
		{
			using (var ms = new MemoryStream())
			{
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					foreach (var p in parts)
					{
						ZipArchiveEntry e = zip.CreateEntry(p.Key, CompressionLevel.Optimal);
						using (var w = new StreamWriter(e.Open(), new UTF8Encoding(false)))
							w.Write(p.Value);
					}
				}
				return ms.ToArray();
			}
		}

		internal static string Xml(string s)
		{
			var sb = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				// Control characters other than tab and line breaks are not allowed in XML 1.0.
				if (c < 0x20 && c != '\t' && c != '\n' && c != '\r') continue;
				sb.Append(c);
			}
			return SecurityElement.Escape(sb.ToString());
		}

		private static string Argb(Color c)
		{
			return "FF" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
		}

		private static string SheetName(string s)
		{
			foreach (char c in "[]:*?/\\") s = s.Replace(c, '_');
			return s.Length > 31 ? s.Substring(0, 31) : s;
		}

		private static string CellRef(int row, int col)
		{
			string letters = "";
			for (int n = col + 1; n > 0; n = (n - 1) / 26)
				letters = (char)('A' + (n - 1) % 26) + letters;
			return letters + (row + 1).ToString(CultureInfo.InvariantCulture);
		}
	}
}
