using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace cysafen
{
	/// <summary>
	/// Formatting of one table cell written by SimpleMsWordExport. HAlign: 0 left, 1 centre,
	/// 2 right. Indent counts levels of 0.25 inch. An empty colour and a FontSize of 0 or less
	/// keep the defaults.
	/// </summary>
	public class WordCellStyle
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
	/// Writes a .docx document (WordprocessingML in a zip package) holding one table of text
	/// cells, or one PNG picture; SimpleMsWordParser reads it back.
	/// </summary>
	public class SimpleMsWordExport
	{
		private readonly SortedDictionary<int, SortedDictionary<int, KeyValuePair<string, WordCellStyle>>> _rows = new SortedDictionary<int, SortedDictionary<int, KeyValuePair<string, WordCellStyle>>>();
		private readonly SortedDictionary<int, int> _widths = new SortedDictionary<int, int>();
		private byte[] _png;

		/// <summary>Width in twips (1/1440 inch).</summary>
		public void SetColumnWidth(int col, int twips)
		{
			if (col < 0) throw new ArgumentOutOfRangeException(nameof(col));
			_widths[col] = twips;
		}

		public void SetCell(int row, int col, string text, WordCellStyle style = null)
		{
			if (row < 0) throw new ArgumentOutOfRangeException(nameof(row));
			if (col < 0) throw new ArgumentOutOfRangeException(nameof(col));
			SortedDictionary<int, KeyValuePair<string, WordCellStyle>> r;
			if (!_rows.TryGetValue(row, out r)) _rows[row] = r = new SortedDictionary<int, KeyValuePair<string, WordCellStyle>>();
			r[col] = new KeyValuePair<string, WordCellStyle>(text ?? "", style);
		}

		/// <summary>Places one PNG picture, at 96 dpi, before the table.</summary>
		public void SetImage(byte[] png)
		{
			_png = png;
		}

		public void Save(string sPath)
		{
			File.WriteAllBytes(sPath, ToBytes());
		}

		public byte[] ToBytes()
		{
			const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
			var body = new StringBuilder();
			if (_png != null && _png.Length > 0)
				body.Append(ImageParagraph(_png));

			int nCols = 0;
			foreach (var r in _rows) foreach (int c in r.Value.Keys) nCols = Math.Max(nCols, c + 1);
			foreach (int c in _widths.Keys) nCols = Math.Max(nCols, c + 1);
			if (_rows.Count > 0)
			{
				body.Append("<w:tbl><w:tblPr><w:tblW w:w=\"0\" w:type=\"auto\"/><w:tblBorders>");
				foreach (string b in new[] { "top", "left", "bottom", "right", "insideH", "insideV" })
					body.Append("<w:").Append(b).Append(" w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"BFBFBF\"/>");
				body.Append("</w:tblBorders></w:tblPr><w:tblGrid>");
				for (int c = 0; c < nCols; c++)
					body.Append("<w:gridCol w:w=\"").Append(Width(c)).Append("\"/>");
				body.Append("</w:tblGrid>");
				int nLastRow = 0;
				foreach (int r in _rows.Keys) nLastRow = r;
				for (int r = 0; r <= nLastRow; r++)
				{
					SortedDictionary<int, KeyValuePair<string, WordCellStyle>> cells;
					_rows.TryGetValue(r, out cells);
					body.Append("<w:tr>");
					for (int c = 0; c < nCols; c++)
					{
						var cell = new KeyValuePair<string, WordCellStyle>("", null);
						if (cells != null) cells.TryGetValue(c, out cell);
						body.Append(Cell(cell.Key ?? "", cell.Value, Width(c)));
					}
					body.Append("</w:tr>");
				}
				body.Append("</w:tbl><w:p/>");
			}

			string document = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<w:document xmlns:w=\"" + W + "\""
				+ " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\""
				+ " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
				+ " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
				+ " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><w:body>"
				+ body.ToString()
				+ "<w:sectPr><w:pgSz w:w=\"12240\" w:h=\"15840\"/><w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\" w:header=\"720\" w:footer=\"720\" w:gutter=\"0\"/></w:sectPr></w:body></w:document>";

			var parts = new Dictionary<string, string>
			{
				{ "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
					+ "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
					+ "<Default Extension=\"png\" ContentType=\"image/png\"/>"
					+ "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>" },
				{ "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>" },
				{ "word/_rels/document.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ (_png != null && _png.Length > 0 ? "<Relationship Id=\"rIdImg1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/image\" Target=\"media/image1.png\"/>" : "")
					+ "</Relationships>" },
				{ "word/document.xml", document },
			};
			byte[] zip = SimpleMsExcelExport.Zip(parts);
			if (_png == null || _png.Length == 0) return zip;

			// The picture is binary, so it is added to the package after the text parts.
			using (var ms = new MemoryStream())
			{
				ms.Write(zip, 0, zip.Length);
				using (var archive = new ZipArchive(ms, ZipArchiveMode.Update, true))
				using (Stream s = archive.CreateEntry("word/media/image1.png", CompressionLevel.NoCompression).Open())
					s.Write(_png, 0, _png.Length);
				return ms.ToArray();
			}
		}

		private int Width(int col)
		{
			int w;
			return _widths.TryGetValue(col, out w) && w > 0 ? w : 1440;
		}

		private static string Cell(string text, WordCellStyle st, int twips)
		{
			var sb = new StringBuilder("<w:tc><w:tcPr><w:tcW w:w=\"" + twips.ToString(CultureInfo.InvariantCulture) + "\" w:type=\"dxa\"/>");
			if (st != null && !st.BackColor.IsEmpty)
				sb.Append("<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"").Append(Rgb(st.BackColor)).Append("\"/>");
			sb.Append("</w:tcPr>");
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			foreach (string line in lines)
			{
				sb.Append("<w:p><w:pPr><w:spacing w:before=\"0\" w:after=\"0\"/>");
				if (st != null && st.Indent > 0)
					sb.Append("<w:ind w:left=\"").Append((st.Indent * 360).ToString(CultureInfo.InvariantCulture)).Append("\"/>");
				if (st != null && (st.HAlign == 1 || st.HAlign == 2))
					sb.Append("<w:jc w:val=\"").Append(st.HAlign == 1 ? "center" : "right").Append("\"/>");
				sb.Append("</w:pPr><w:r>");
				if (st != null && (st.Bold || st.Italic || !st.ForeColor.IsEmpty || st.FontSize > 0))
				{
					sb.Append("<w:rPr>");
					if (st.Bold) sb.Append("<w:b/>");
					if (st.Italic) sb.Append("<w:i/>");
					if (!st.ForeColor.IsEmpty) sb.Append("<w:color w:val=\"").Append(Rgb(st.ForeColor)).Append("\"/>");
					// Word sizes are in half points.
					if (st.FontSize > 0) sb.Append("<w:sz w:val=\"").Append(((int)Math.Round(st.FontSize * 2)).ToString(CultureInfo.InvariantCulture)).Append("\"/>");
					sb.Append("</w:rPr>");
				}
				sb.Append("<w:t xml:space=\"preserve\">").Append(SimpleMsExcelExport.Xml(line)).Append("</w:t></w:r></w:p>");
			}
			sb.Append("</w:tc>");
			return sb.ToString();
		}

		private static string ImageParagraph(byte[] png)
		{
			// Pixel size from the PNG header (IHDR width and height, big-endian, at bytes 16 and 20).
			long wPx = 300, hPx = 300;
			if (png.Length >= 24 && png[1] == (byte)'P' && png[2] == (byte)'N' && png[3] == (byte)'G')
			{
				wPx = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
				hPx = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
			}
			// 9525 EMU per pixel at 96 dpi; the picture is scaled down to the 6.5 inch text width.
			long cx = wPx * 9525, cy = hPx * 9525, maxCx = 6L * 914400 + 914400 / 2;
			if (cx > maxCx) { cy = cy * maxCx / cx; cx = maxCx; }
			string ext = "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/>";
			return "<w:p><w:r><w:drawing><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">" + ext
				+ "<wp:docPr id=\"1\" name=\"Picture 1\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
				+ "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"1\" name=\"image1.png\"/><pic:cNvPicPr/></pic:nvPicPr>"
				+ "<pic:blipFill><a:blip r:embed=\"rIdImg1\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
				+ "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic>"
				+ "</a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p>";
		}

		private static string Rgb(Color c)
		{
			return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
		}
	}
}
