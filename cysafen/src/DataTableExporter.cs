/*
 * Turns a grid DataTable into export bytes in one of several formats chosen by file extension:
 * delimited text, HTML, an xlsx workbook, a docx document or a project XML file. ExportToFile
 * dispatches on the extension to a fresh DataTableExporter and can also write the bytes to disk.
 * The text, HTML, workbook and document exporters share helpers that read per-column settings
 * (visibility, width, alignment) and per-row markers (summary, level, background colour, font
 * style) from the table. The HTML path keeps a GanttScale in a field between the header row and
 * the data rows, so Gantt header and cell markup depend on that order. The project export instead
 * resolves each row to a record set, walks the tasks of the first project found, then adds links
 * and daily actual hours queried from the database.
 */
using System;
using System.Data;
using System.Net;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace cysafen
{
	/// <summary>
	/// Each export method reports success through its bool return and fills three out values: the
	/// encoded bytes, a result message with the row count, and an error message holding the
	/// exception text and stack trace on failure.
	/// </summary>
	public class DataTableExporter
	{
	    /// <summary>
	    /// Alignment codes compared with GridColumn.HAlign and HAlignHeader; any value other than
	    /// these two is rendered as right alignment.
	    /// </summary>
	    private const int TEXT_ALIGN_LEFT = 0;
	    private const int TEXT_ALIGN_CENTER = 1;
	    /// <summary>
	    /// Bit flags read from the COL_ROWFONTSTYLE value: a stored 3 sets both bold and italic, a
	    /// stored 2 sets italic only.
	    /// </summary>
	    private const int ROW_FONT_BOLD = 1;
	    private const int ROW_FONT_ITALIC = 2;

	    /// <summary>
	    /// Passed on to GanttScale and to each new exporter that ExportToFile creates; the
	    /// constructor refuses a null one.
	    /// </summary>
	    public GlobalVars GlobalVars;
	    /// <summary>
	    /// ExportToHtml's header loop creates and builds it for each Gantt column before the data
	    /// rows read it; GetHtmlCellText creates one without Build only if none exists yet.
	    /// </summary>
	    GanttScale GanttScale;  // gets set if a GanttScale column used and we create it to build an HTML Gantt cell

	    /// <summary>
	    /// Rejects a missing GlobalVars, or one without UserLogin, before any export can run.
	    /// </summary>
	    public DataTableExporter(GlobalVars gv)
	    {
		if (gv == null) { throw new Exception("DataTableExporter ctor GlobalVars is null"); }
		if (gv.UserLogin == null) { throw new Exception("DataTableExporter ctor GlobalVars.UserLogin is null"); }
		GlobalVars = gv;
	    }

	    /// <summary>
	    /// Builds delimited text: one header line of visible column names, then one line per row,
	    /// each ending with CRLF, returned as UTF-8 bytes. ExportToFile calls it with a comma for
	    /// csv and a tab for txt. Any exception is caught, leaving ExportData empty and the message
	    /// plus stack trace in sExportError.
	    /// </summary>
	    public bool ExportToValueSeparatedText(DataTable DataTable, string sSep, out byte [] ExportData, out string sExportResults, out string sExportError)
	    {
		ExportData = new byte[0];
		sExportError = "";
		sExportResults = "Success!";

		// Accumulates the whole output, header and data lines alike.
		string sHeader = "";

		try
		{
		    // build header row

		    for (int i = 0; (i < DataTable.Columns.Count); i++)
		    {
			// Hidden columns are left out of the header and of every data line.
			if (!BaseDataSet.IsDataColumnHidden(DataTable.Columns[i]))
			{
			    string col = DataTable.Columns[i].ColumnName;

			    // A name containing the separator is wrapped in double quotes, so in a csv export
			    // Cost, total is written as "Cost, total".
			    if (col.IndexOf(sSep) >= 0) { col = "\"" + col + "\""; }

				// remove filter image strings
				col = col.Replace("▼", "");
				col = col.Replace("▲", "");
			    sHeader += col;

			    if (i != DataTable.Columns.Count - 1)
			    {
				sHeader += sSep;
			    }
			}
		    }
		    sHeader += "\r\n";

		    // Counts data lines for the result message; every row is counted, even one whose
		    // visible cells are all empty.
		    int nRowsExported = 0;

		    // export all rows

		    for (int rowindex = 0; rowindex < DataTable.Rows.Count; rowindex++)
		    {
			DataRow DataRow = DataTable.Rows[rowindex];

			for (int colindex = 0; colindex < DataTable.Columns.Count; colindex++)
			{
			    DataColumn DataColumn = DataTable.Columns[colindex];

			    if (!BaseDataSet.IsDataColumnHidden(DataColumn))
			    {
					// Gantt columns hold a JSON value, so they become a readable sentence from
					// BuildGanttPlainTextCell; other columns use GetExportCellText, which prefers
					// sparkline tooltip text over the raw value.
					string cell = (DataColumn.ColumnName == "Gantt_Property" || DataColumn.ColumnName == "Gantt") ? BuildGanttPlainTextCell(DataRow[colindex].ToString()) : GetExportCellText(DataTable, DataColumn, DataRow);

					// Same quoting rule as the header names.
					if (cell.IndexOf(sSep) >= 0) { cell = "\"" + cell + "\""; }

					sHeader += cell;

					if (colindex != DataTable.Columns.Count - 1)
					{
					    sHeader += sSep;
					}
			    }
			}
			sHeader += "\r\n";

			nRowsExported++;
		    }

		    // UTF-8 keeps non-ASCII names intact in the returned bytes.
		    ExportData = Encoding.UTF8.GetBytes(sHeader);
		    sExportResults = "Exported " + nRowsExported.ToString() + " rows";
		    return true;
		}
		catch (Exception e)
		{
		    sExportError = e.Message + "\r\n\r\n" + e.StackTrace;
		}
		return false;
	    }

	    /// <summary>
	    /// Picks the exporter from the lower-cased extension without its dot, so Report.CSV selects
	    /// comma-separated text and plan.xml the project export. Each format runs on a new
	    /// DataTableExporter sharing GlobalVars, so no GanttScale from an earlier export carries
	    /// over. When bCreateFile is false only the bytes are returned; otherwise any existing file
	    /// at sPathname is deleted and replaced.
	    /// </summary>
	    public bool ExportToFile(DataTable DataTable, String sPathname, bool bCreateFile, out byte [] ExportData, out string sExportResults, out string sError)
	    {
		String extension = Path.GetExtension(sPathname);
		extension = extension.Replace(".", "");

		extension = extension.ToLower();

		bool bOK = false;

		ExportData = new byte[0];
		sExportResults = "";

		// Each branch sets sError through its exporter's out parameter, which is why only the else
		// branch assigns it here.
		if (extension == "xlsx") { bOK = new DataTableExporter(GlobalVars).ExportWithSimpleMsExcel(GlobalVars, DataTable, out ExportData, out sExportResults, out sError); }
		else if (extension == "docx") { bOK = new DataTableExporter(GlobalVars).ExportWithSimpleMsWord(GlobalVars, DataTable, out ExportData, out sExportResults, out sError); }
		else if (extension == "csv") { bOK = new DataTableExporter(GlobalVars).ExportToValueSeparatedText(DataTable, ",", out ExportData, out sExportResults, out sError); }
		else if (extension == "txt") { bOK = new DataTableExporter(GlobalVars).ExportToValueSeparatedText(DataTable, "\t", out ExportData, out sExportResults, out sError); }
		else if (extension == "html") { bOK = new DataTableExporter(GlobalVars).ExportToHtml(DataTable, out ExportData, out sExportResults, out sError); }
		else if (extension == "xml") { bOK = new DataTableExporter(GlobalVars).ExportWithSimpleMsProject(GlobalVars, DataTable, out ExportData, out sExportResults, out sError); }
		else
		{
		    // Unknown extensions return false with ExportData and sExportResults both empty.
		    sError = "Export is not available for: " + extension;
		    return false;
		}

		if (!bOK) { return false; }

		// Only the bytes were asked for, so no file is touched.
		if (!bCreateFile) { return true; }

		// export success - create the file

		if (File.Exists(sPathname)) { File.Delete(sPathname); }

		// Reached only after a successful export, so neither the delete above nor this write
		// happens when the export fails.
		File.WriteAllBytes(sPathname, ExportData);

		return bOK;
	    }

	    /// <summary>
	    /// Writes a standalone HTML page: a style block from CreateHtmlStylesText, then one table
	    /// with a header row and one row per DataRow, each cell carrying inline width, alignment,
	    /// indent, font and background styles. The header loop must run first because it creates
	    /// and builds GanttScale, which GetHtmlHeaderText and the Gantt data cells then read.
	    /// </summary>
	    public bool ExportToHtml(DataTable DataTable, out byte[] ExportData, out string sExportResults, out string sExportError)
	    {
		ExportData = new byte[0];
		sExportError = "";
		// Runs on the caller's table before the header and cell loops, so both see the table as
		// this call leaves it.
		BaseDataSet.ConvertBitmapColumnsToBase64UrlImages(DataTable);
		sExportResults = "Success!";

		// Header text is 1.25 times and summary rows 1.5 times the table size: 12pt gives 15pt
		// headers and 18pt summary rows after the int cast.
		int nTableFontSize = 12;
		int nColumnFontSize = (int)(nTableFontSize * 1.25);
		int nSummaryRowFontSize = (int)(nTableFontSize * 1.5);

		string sText = "<html>\r\n";
		sText += "<head>\r\n";

		sText += CreateHtmlStylesText();

		sText += "</head>\r\n";

		sText += "<body><center>\r\n";
		sText += "<div id=\"contentdiv\">\r\n";

		string sTableClassAttribute = "class=\"exporttable\"";

		sText += "<table " + sTableClassAttribute + "border='1' cellpadding='0' cellspacing='0' style = \"font-size:" + nTableFontSize.ToString() + "pt; \">\r\n";

		try
		{
		    // build header row

		    sText += "  <tr>\r\n";

		    for (int colindex = 0; colindex < DataTable.Columns.Count; colindex++)
		    {
			DataColumn DataColumn = DataTable.Columns[colindex];

			if (!BaseDataSet.IsDataColumnHidden(DataColumn))
			{
			    // get the pixel width of the column and the text horizontal alignment

			    int nColumnWidth = GetColumnWidth(DataTable, DataColumn);

			    int nTextHorzAlign = GetHeaderTextHorzAlign(DataTable, DataColumn);

			    string sTextHorzAlign = "";
			    if (nTextHorzAlign != TEXT_ALIGN_LEFT)
			    {
				sTextHorzAlign = "text-align:"
					+ ((nTextHorzAlign == TEXT_ALIGN_CENTER) ? "center; "
							: "right; ");
			    }

			    string sColumnWidthStyle = GetHtmlColumnWidthStyle(DataTable, DataColumn);

			    bool bIsGanttColumn = ((DataColumn.ColumnName == "Gantt_Property") || (DataColumn.ColumnName == "Gantt"));

			    string sTextCellStyle = "style=\"" + sColumnWidthStyle
					+ "overflow:hidden; "
					+ "font-size:" + nColumnFontSize.ToString() + "pt; "
					+ sTextHorzAlign + "\"";

			    // make sure the gantt scale is created if column has Gantt in the name

			    if (bIsGanttColumn)
			    {
				// Each Gantt column gets a new GanttScale from the JSON in the column's extended
				// property, built over a rectangle as wide as the column (800px by default) and
				// 50px high; a later Gantt column replaces the earlier scale in the field.
				string sGanttScaleJsonString = BaseDataSet.GetDataColumnExtendedPropertyAsString(DataColumn, "GanttScaleJsonString");
				GanttScale = new GanttScale(GlobalVars, sGanttScaleJsonString);
				GanttScale.Build(new Rectangle(0, 0, nColumnWidth, 50));
			    }

			    // get the cell text and build the cell HTML to render it

			    string sCellText = GetHtmlHeaderText(DataTable, DataColumn);

			    string sClassAttribute = "class=\"exporttableheadercell\"";

			    sText += "    <td " + sClassAttribute + sTextCellStyle + ">";
			    sText += sCellText;
			    sText += "</td>\r\n";
			}
		    }

		    sText += "  </tr>\r\n";

		    int nRowsExported = 0;

		    // build all data rows

		    for (int rowindex = 0; rowindex < DataTable.Rows.Count; rowindex++)
		    {
			DataRow DataRow = DataTable.Rows[rowindex];

			sText += "  <tr>\r\n";

			for (int colindex = 0; colindex < DataTable.Columns.Count; colindex++)
			{
			    DataColumn DataColumn = DataTable.Columns[colindex];

			    if (!BaseDataSet.IsDataColumnHidden(DataColumn))
			    {
				int nColumnWidth = GetColumnWidth(DataTable, DataColumn);

				string sColumnWidthStyle = GetHtmlColumnWidthStyle(DataTable, DataColumn);

				// These row-level values depend only on the row, so every visible cell in a row
				// gets the same summary, colour and font choices even though they are recomputed
				// per cell.
				bool bRowIsSummary = IsRowSummary(DataTable, DataRow);

				int nIndentLevel = 0;

				int nTextHorzAlign = GetCellTextHorzAlign(DataTable, DataColumn);

				Color RowBkColor = Color.White;
				bool bUsingRowBkColor = GetRowBkColor(DataTable, DataRow, out RowBkColor);

				// Indent is applied only to the name column, so the hierarchy shows there while
				// other cells stay flush.
				if (DataColumn.ColumnName == BaseDataSet.COL_NAME)
				{
				    nIndentLevel = GetRowIndentLevel(DataTable, DataRow);
				}

				string sCellText = GetHtmlCellText(DataTable, DataColumn, DataRow, colindex);

				string sTextCellStyle = "style=\"" + "overflow:hidden; " + sColumnWidthStyle + " ";

				if (bRowIsSummary)
				{
				    sTextCellStyle += "font-size:" + nSummaryRowFontSize.ToString() + "pt; ";
				    sTextCellStyle += "font-weight:bold; ";
				}

				// Each outline level adds 20px of left padding: a row at level 3 gets
				// padding-left:60px.
				if (nIndentLevel > 0)
				{
				    sTextCellStyle
					+= "padding-left:" + (nIndentLevel * 20).ToString() + "px; ";
				}

				if (nTextHorzAlign != TEXT_ALIGN_LEFT) // left alignment is default
				{
				    sTextCellStyle += "text-align:" + ((nTextHorzAlign == TEXT_ALIGN_CENTER) ? "center; " : "right; ");
				}

				// A background-color is written only when GetRowBkColor found a colour for the
				// row.
				if (bUsingRowBkColor)
				{
				    sTextCellStyle += "background-color:" + Globals.ColorToHexString(RowBkColor) + "; ";
				}

				sTextCellStyle += "\"";

				string sClassAttribute = "class=\"exporttableRowcell\"";

				sText += "    <td " + sClassAttribute + sTextCellStyle + ">";

				sText += sCellText;

				// Gantt cells end with CRLF; padding before the closing tag keeps it indented
				// under the cell content rather than at the start of a line.
				if ((sText[sText.Length - 1] == '\n') || (sText[sText.Length - 1] == '\r'))
				{
				    sText += "    "; // need some spaces for formatting - don't end the "<td>...</td>" section on a new line
				}

				sText += "</td>\r\n";
			    }
			}

			sText += "  </tr>\r\n";

			nRowsExported++;
		    }

		    sText += "</table>\r\n";
		    sText += "</div>\r\n";
		    sText += "</center></body></html>";

		    ExportData = Encoding.UTF8.GetBytes(sText);
		    sExportResults = "Exported " + nRowsExported.ToString() + " rows";

		    return true;
		}
		catch (Exception e)
		{
		    sExportError = e.Message + "\r\n\r\n" + e.StackTrace;
		}
		return false;
	    }

	    /// <summary>
	    /// Header text for one column: trimmed, filter arrows removed and HTML-encoded, after which
	    /// the TAG-CRLF and TAG-SLASH markers become a line break and a slash; encoding first keeps
	    /// the inserted br tag from being escaped. Gantt columns instead get the scale divs from
	    /// GanttScale, which ExportToHtml's header loop sets just before this call; a null
	    /// GanttScale here raises NullReferenceException.
	    /// </summary>
	    public string GetHtmlHeaderText(DataTable DataTable, DataColumn DataColumn)
	    {
		if (DataTable == null) { return ""; }
		if (DataColumn == null) { return ""; }

		string sHeaderText = DataColumn.ColumnName;
		sHeaderText = sHeaderText.Trim();

		// remove filter image strings
		sHeaderText = sHeaderText.Replace("▼", "");
		sHeaderText = sHeaderText.Replace("▲", "");

		sHeaderText = WebUtility.HtmlEncode(sHeaderText);

		sHeaderText = sHeaderText.Replace("TAG-CRLF", "<br>");
		sHeaderText = sHeaderText.Replace("TAG-SLASH", "/");

		// replace Gantt std column header with days scale

		if (DataColumn.ColumnName == "Gantt_Property" || DataColumn.ColumnName == "Gantt") { return GanttScale.BuildGanttHtmlScaleDivs(true); }

		return sHeaderText;
	    }
		
		/// <summary>
		/// Text for the delimited, workbook and document exports: a sparkline's tooltip text when
		/// one exists, otherwise the cell value through ToString, which gives an empty string for
		/// DBNull.
		/// </summary>
		private static string GetExportCellText(DataTable DataTable, DataColumn DataColumn, DataRow DataRow)
		{
			string sTooltipText = GetSparklineTooltipText(DataTable, DataColumn, DataRow);
			if (sTooltipText != null) { return sTooltipText; }
			return DataRow[DataColumn].ToString();
		}

		/// <summary>
		/// Finds readable text for an image cell, returning null when there is none so callers can
		/// fall back. A Bitmap value supplies the sText of a SparklineTooltipTag in its Tag. For a
		/// column marked Base64UrlImage, it looks for a companion column named from the grid
		/// column's sDbColumn plus the __tip suffix and returns that row's value.
		/// </summary>
		private static string GetSparklineTooltipText(DataTable DataTable, DataColumn DataColumn, DataRow DataRow)
		{
			if ((DataRow[DataColumn] as Bitmap) != null)
			{
				Bitmap BitmapImage = (Bitmap)(DataRow[DataColumn]);
				cysafen.SparklineTooltipTag BitmapTag = BitmapImage.Tag as SparklineTooltipTag;
				if (BitmapTag != null) { return BitmapTag.sText; }
				return null;
			}

			// DataColumnCollection's string indexer returns null for an unknown name, so a missing
			// companion column shows up as null below rather than as an exception.
			if (DataColumn.ExtendedProperties["Base64UrlImage"] != null)
			{
				GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
				if (GridColumn != null)
				{
					DataColumn TootipDataColumn = DataTable.Columns[BaseDataSet.ConvertDbColumnToTaggedText(GridColumn.sDbColumn) + "__tip"];
					if (TootipDataColumn != null)
					{
						return DataRow[TootipDataColumn].ToString();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Produces the inner HTML of one data cell from the trimmed value at idxColumn. The name
		/// column is encoded and, when COL_IMAGENAME names an image, prefixed with that image as an
		/// inline data URL. Base64UrlImage columns become a centred img tag whose src is the cell
		/// text, with a title when GetSparklineTooltipText finds one. Gantt columns become divs
		/// from BuildGanttCell; every other value is just HTML-encoded.
		/// </summary>
		public string GetHtmlCellText(DataTable DataTable, DataColumn DataColumn, DataRow DataRow, int idxColumn)
	    {
		if (DataRow == null) { return ""; }

		string sCellText = DataRow[idxColumn].ToString();
		sCellText = sCellText.Trim();

		if (DataColumn.ColumnName == BaseDataSet.COL_NAME)
		{
		    sCellText = WebUtility.HtmlEncode(sCellText);

		    // add image if there is one
		    string sImageHtml = "";
		    if (DataTable.Columns[BaseDataSet.COL_IMAGENAME] != null)
		    {
			string sImageName = DataRow[DataTable.Columns[BaseDataSet.COL_IMAGENAME]].ToString();
			if (!string.IsNullOrEmpty(sImageName))
			{
			    string sBase64Url = Images.GetBase64UrlString(Images.GetImageStatic(sImageName));

			    if (!string.IsNullOrEmpty(sBase64Url))
			    {
				sImageHtml = "<img src=\"" + sBase64Url + "\" style=\" \"  >";
			    }
			}
		    }

		    // The inline div keeps the icon and the name together on one line.
		    if (!string.IsNullOrEmpty(sImageHtml))
		    {
			sCellText =
				"<div style=\"display: inline; \">"
					+ sImageHtml
					+ sCellText
					+ "</div>";
		    }
		}
		else if (DataColumn.ExtendedProperties["Base64UrlImage"] != null)
		{
			string sTooltipText = GetSparklineTooltipText(DataTable, DataColumn, DataRow);
			if (sTooltipText != null)
			{
				sCellText =
					"<img src=\"" + WebUtility.HtmlEncode(sCellText) + "\" title=\"" + WebUtility.HtmlEncode(sTooltipText) + "\" style=\"display:block; margin:auto;\"  >";
			}
			else
			{
				sCellText =
					"<img src=\"" + WebUtility.HtmlEncode(sCellText) + "\" style=\"display:block; margin:auto;\"  >";		    }
		}
		else if ((DataColumn.ColumnName == "Gantt_Property") || (DataColumn.ColumnName == "Gantt"))
		{
		    // A scale made here has not had Build called on it, unlike the one from ExportToHtml's
		    // header loop.
		    if (GanttScale == null)
		    {
			string sGanttScaleJsonString = BaseDataSet.GetDataColumnExtendedPropertyAsString(DataColumn, "GanttScaleJsonString");
			GanttScale = new GanttScale(GlobalVars, sGanttScaleJsonString);
		    }

		    sCellText = BuildGanttCell(DataTable, DataColumn, DataRow);
		}
		else
		{
		    sCellText = WebUtility.HtmlEncode(sCellText);
		}

		return sCellText;
	    }

	    /// <summary>
	    /// True only when the table has a COL_SUMMARY column and Globals.StringToBool accepts the
	    /// row's value; a null row or a missing column gives false.
	    /// </summary>
	    public bool IsRowSummary(DataTable DataTable, DataRow DataRow)
	    {
		if (DataRow == null) { return false; }
		if (DataTable.Columns[BaseDataSet.COL_SUMMARY] == null) { return false; }
		return Globals.StringToBool(DataRow[BaseDataSet.COL_SUMMARY]);
	    }

	    /// <summary>
	    /// Sets width, min-width and max-width to the same pixel count so the column cannot stretch
	    /// or shrink: a name column yields width:200px; min-width:200px; max-width:200px; .
	    /// </summary>
	    public string GetHtmlColumnWidthStyle(DataTable DataTable, DataColumn DataColumn)
	    {
		if (DataColumn == null) { return ""; }

		int nWidth = GetColumnWidth(DataTable, DataColumn);

		string sStyleWidth = "width:" + "TAG_WIDTH" + "px; "
				+ "min-width:" + "TAG_WIDTH" + "px; "
				+ "max-width:" + "TAG_WIDTH" + "px; ";

		sStyleWidth = sStyleWidth.Replace("TAG_WIDTH", nWidth.ToString());

		return sStyleWidth;
	    }

	    /// <summary>
	    /// Default pixel widths are 100 for ordinary columns, 200 for the name column and 800 for
	    /// Gantt columns; a GridColumn with bUsePixelWidth set overrides all of these with
	    /// iWidthAsPixels. A null column gives 0.
	    /// </summary>
	    public int GetColumnWidth(DataTable DataTable, DataColumn DataColumn)
	    {
		if (DataColumn == null) { return 0; }

		int nWidth = 100;
		bool bIsTaskNameColumn = (DataColumn.ColumnName == BaseDataSet.COL_NAME);
		bool bIsGanttColumn = ((DataColumn.ColumnName == "Gantt_Property") || (DataColumn.ColumnName == "Gantt"));

		if (bIsTaskNameColumn) { nWidth = 200; }

		if (bIsGanttColumn) { nWidth = 800; }

		GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);

		if ((GridColumn != null) && (GridColumn.bUsePixelWidth == true))
		{ return GridColumn.iWidthAsPixels; }

		return nWidth;
	    }

	    /// <summary>
	    /// Header and cell alignment come from separate GridColumn fields, so a column can have a
	    /// centred header over right-aligned values; without a GridColumn both are left.
	    /// </summary>
	    public int GetHeaderTextHorzAlign(DataTable DataTable, DataColumn DataColumn)
	    {
		if (DataColumn == null) { return TEXT_ALIGN_LEFT; }

		GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);

		if (GridColumn != null) { return GridColumn.HAlignHeader; }

		return TEXT_ALIGN_LEFT;
	    }
	    public int GetCellTextHorzAlign(DataTable DataTable, DataColumn DataColumn)
	    {
		if (DataColumn == null) { return TEXT_ALIGN_LEFT; }

		GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);

		if (GridColumn != null) { return GridColumn.HAlign; }

		return TEXT_ALIGN_LEFT;
	    }

	    /// <summary>
	    /// Outline level from COL_LEVEL, used for HTML padding and the first-column indent in
	    /// workbook and document exports; 0 when the row or the column is missing.
	    /// </summary>
	    public int GetRowIndentLevel(DataTable DataTable, DataRow DataRow)
	    {
		if (DataRow == null) { return 0; }

		if (DataTable.Columns[BaseDataSet.COL_LEVEL] != null)
		{
		    return Globals.StringToLong(DataRow[BaseDataSet.COL_LEVEL]);
		}

		return 0;
	    }

	    /// <summary>
	    /// Returns the COL_ROWHEIGHTMULT value only when it exceeds 1, so 1.0 gives 0, and callers
	    /// treat 0 as no enlargement. A value of 1.5 makes workbook and document rows bold with
	    /// 16.5pt text.
	    /// </summary>
	    public double GetRowHeightMultiplier(DataTable DataTable, DataRow DataRow)
	    {
		if (DataTable.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null) { return 0; }

		if (DataRow[BaseDataSet.COL_ROWHEIGHTMULT] != null)
		{
		    double dMult = Globals.StringToDouble(DataRow[BaseDataSet.COL_ROWHEIGHTMULT].ToString());

		    if (dMult > 1) { return dMult; }
		}

		return 0; // none exists
	    }
	    /// <summary>
	    /// Returns true with a colour only when the row should be tinted. An empty or 0
	    /// COL_ROWBKCOLOR value falls back to light steel blue for summary rows, or alice blue for
	    /// summary rows below the top level, because the second check overrides the first;
	    /// non-summary rows with no value return false. Opaque white is replaced by WhiteSmoke.
	    /// </summary>
	    public bool GetRowBkColor(DataTable DataTable, DataRow DataRow, out Color RowBkColor)
	    {
		RowBkColor = Color.White;

		bool bIsSummary = IsRowSummary(DataTable, DataRow);
		int nIndentLevel = GetRowIndentLevel(DataTable, DataRow);

		if (DataTable.Columns[BaseDataSet.COL_ROWBKCOLOR] != null)
		{
		    if (DataRow[BaseDataSet.COL_ROWBKCOLOR] != null)
		    {
			string sColor = DataRow[BaseDataSet.COL_ROWBKCOLOR].ToString();

			if (string.IsNullOrEmpty(sColor) || (sColor == "0"))
			{
			    if (bIsSummary) { sColor = Globals.SwapRedAndBlue(Color.LightSteelBlue).ToArgb().ToString(); }
			    if (bIsSummary && nIndentLevel > 0) { sColor = Globals.SwapRedAndBlue(Color.AliceBlue).ToArgb().ToString(); }
			}

			if (!string.IsNullOrEmpty(sColor) && (sColor != "0"))
			{
			    Color ThisColor = Globals.StringToColor(sColor, Color.White);

			    // replace opaque white colors

			    if ((ThisColor.A == 255) && (ThisColor.R == 255) && (ThisColor.B == 255) && (ThisColor.G == 255))
			    {
				ThisColor = Color.WhiteSmoke;
			    }

			    RowBkColor = ThisColor;
			    return true;
			}
		    }
		}
		return false;
	    }

	    /// <summary>
	    /// Style block shared by every HTML export: the table, header and row cell classes, plus
	    /// the Gantt classes used by the divs built below. The -webkit-print-color-adjust:exact
	    /// rules ask browsers to keep background colours when the page is printed.
	    /// </summary>
	    protected static string CreateHtmlStylesText()
	    {
		string sText = "";
		sText += "<style>\r\n";
		sText += "    .exporttable { border: 1px solid lightgray; border-collapse: collapse; font-family:Calibri; -webkit-print-color-adjust:exact;  }\r\n";
		sText += "    .exporttableheadercell { font-weight:bold; background-color:lightgray; -webkit-print-color-adjust:exact;  }\r\n";
		sText += "    .exporttablerowcell { white-space:nowrap; overflow:hidden; background-color:white; -webkit-print-color-adjust:exact;  }\r\n";
		sText += "    .ganttcelldiv { -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttbar { background-color: lightsteelblue; height: 10px; border-radius: 3px; transform: translateY(50%); -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttsummarybar { background-color: orange; height: 12px; transform: translateY(50%); -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttpercentbar { background-color: darkblue; height: 5px; transform: translateY(150%); -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttscale { -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttscaleheadercell { font-size: calc(4pt + 0.25vw); border-right: solid; border-width: 1px; border-collapse: collapse; border-color:white; display:flex; align-items:center; justify-content:center; text-align: center; overflow: hidden; -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttscalerowcell { font-size: calc(4pt + 0.25vw); border-right: solid; border-width: 1px; border-collapse: collapse; border-color:lightgray; display:flex; align-items:center; justify-content:center; text-align: center; overflow: hidden; }\r\n";
		sText += "    .ganttgridline { border-right: solid; border-width: 1px; border-collapse: collapse; border-color: lightgray; -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttsummarytriangle { width: 0; height: 0; border: 7px solid transparent; border-top: 15px solid darkorange; border-bottom: 0; transform: translateY(40%); -webkit-print-color-adjust:exact; }\r\n";
		// The diamond is two 7px border triangles, the upward one here and a downward one in
		// :after, which is why milestone divs are shifted left by 7px.
		sText += "    .ganttmilestonediamond { width: 0; height: 0; border: 7px solid transparent; border-bottom-color: slateblue; position: relative; top: -7px; transform: translateY(40%); -webkit-print-color-adjust:exact; }\r\n";
		sText += "    .ganttmilestonediamond:after { content: ''; position: absolute; left: -7px; top: 7px; width: 0; height: 0; border: 7px solid transparent; border-top-color: slateblue; }\r\n";
		sText += "</style>\r\n";
		return sText;
	    }

	    /// <summary>
	    /// Fills a single-sheet workbook: row 0 holds bold grey headers and data row n goes to
	    /// sheet row n+1. Visible columns are collected first, so sheet column numbers run without
	    /// gaps even when hidden columns sit between visible ones. Row formatting is worked out
	    /// once per row and merged with per-column alignment and the first-column indent.
	    /// </summary>
	    public bool ExportWithSimpleMsExcel(GlobalVars gv, DataTable DataTable, out byte[] ExportData, out string sExportResults, out string sExportError)
	    {
		ExportData = new byte[0];
		sExportResults = "";
		sExportError = "";
		try
		{
		    SimpleMsExcelExport Workbook = new SimpleMsExcelExport("Sheet1");

		    // collect visible columns
		    var lstCols = new System.Collections.Generic.List<DataColumn>();
		    foreach (DataColumn dc in DataTable.Columns)
			if (!BaseDataSet.IsDataColumnHidden(dc))
			    lstCols.Add(dc);

		    // set column widths (pixels → Excel character-width units, 7 px/unit)
		    for (int col = 0; col < lstCols.Count; col++)
		    {
			int nWidth = GetColumnWidth(DataTable, lstCols[col]);
			// A 200px name column becomes about 28.6 units and an 800px Gantt column about 114.3.
			Workbook.SetColumnWidth(col, nWidth / 7.0);
		    }

		    // header row
		    for (int col = 0; col < lstCols.Count; col++)
		    {
			string sHeader = lstCols[col].ColumnName.Replace("▼", "").Replace("▲", "").Trim();
			var hdrStyle = new ExcelCellStyle
			{
			    Bold = true,
			    BackColor = Color.LightGray,
			    HAlign = GetHeaderTextHorzAlign(DataTable, lstCols[col])
			};
			Workbook.SetCell(0, col, sHeader, hdrStyle);
		    }

		    // per-column horizontal alignment
		    int[] HAligns = new int[lstCols.Count];
		    // Alignment is looked up once per column here rather than once per cell.
		    for (int col = 0; col < lstCols.Count; col++)
			HAligns[col] = GetCellTextHorzAlign(DataTable, lstCols[col]);

		    int nRowsExported = 0;

		    // data rows
		    for (int rowindex = 0; rowindex < DataTable.Rows.Count; rowindex++)
		    {
			DataRow DataRow = DataTable.Rows[rowindex];

			// row-level formatting
			Color RowBkColor;
			bool bUsingRowBkColor = GetRowBkColor(DataTable, DataRow, out RowBkColor);

			Color RowTextColor = Color.Empty;
			// Opaque white is discarded, leaving Color.Empty, which means no text colour override.
			if (DataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null)
			{
			    string sTextColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();
			    if (!string.IsNullOrEmpty(sTextColor))
			    {
				Color tc = Globals.StringToColor(sTextColor, Color.Black);
				if (!(tc.A == 255 && tc.R == 255 && tc.G == 255 && tc.B == 255))
				    RowTextColor = tc;
			    }
			}

			double dRowHeightMult = GetRowHeightMultiplier(DataTable, DataRow);
			// Enlarged rows are bold as well as larger; COL_ROWFONTSTYLE can add bold or italic
			// but never clears bold set here.
			bool bRowBold = dRowHeightMult > 1;
			bool bRowItalic = false;

			if (DataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null && DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null)
			{
			    string sFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();
			    if (!string.IsNullOrEmpty(sFontStyle))
			    {
				int nStyle = Globals.StringToLong(sFontStyle);
				if ((nStyle & ROW_FONT_BOLD) != 0) bRowBold = true;
				if ((nStyle & ROW_FONT_ITALIC) != 0) bRowItalic = true;
			    }
			}

			// build a shared row-level style (null indicates no formatting)
			ExcelCellStyle rowStyle = null;
			// rowStyle stays null for rows with no formatting at all, so their plain cells are
			// written with a null style.
			if (bUsingRowBkColor || !RowTextColor.IsEmpty || bRowBold || bRowItalic || dRowHeightMult > 1)
			{
			    rowStyle = new ExcelCellStyle
			    {
				Bold = bRowBold,
				Italic = bRowItalic,
				ForeColor = RowTextColor,
				BackColor = bUsingRowBkColor ? RowBkColor : Color.Empty,
				FontSize = dRowHeightMult > 1 ? (float)(11.0 * dRowHeightMult) : 0
			    };
			}

			// first-column indent
			int nIndent = GetRowIndentLevel(DataTable, DataRow);

			for (int col = 0; col < lstCols.Count; col++)
			{
			    DataColumn DataColumn = lstCols[col];

			    string cellText = (DataColumn.ColumnName == "Gantt_Property" || DataColumn.ColumnName == "Gantt")
				? BuildGanttPlainTextCell(DataRow[DataColumn].ToString())
				: GetExportCellText(DataTable, DataColumn, DataRow);

			    int horzAlign = HAligns[col];
			    // Only the first visible column gets the outline indent, e.g. level 2 on column 0
			    // and 0 elsewhere.
			    int cellIndent = (col == 0) ? nIndent : 0;

			    // per-cell style: override horzalign/indent only if needed, merge row-level fields
			    ExcelCellStyle cellStyle = rowStyle;
			    // Cells needing no alignment or indent reuse the same rowStyle object, so it must
			    // not be changed per cell; the others get a copy of its fields plus HAlign and
			    // Indent.
			    if (horzAlign != TEXT_ALIGN_LEFT || cellIndent > 0)
			    {
				cellStyle = new ExcelCellStyle
				{
				    Bold = rowStyle != null ? rowStyle.Bold : false,
				    Italic = rowStyle != null ? rowStyle.Italic : false,
				    ForeColor = rowStyle != null ? rowStyle.ForeColor : Color.Empty,
				    BackColor = rowStyle != null ? rowStyle.BackColor : Color.Empty,
				    FontSize = rowStyle != null ? rowStyle.FontSize : 0,
				    HAlign = horzAlign,
				    Indent = cellIndent
				};
			    }

			    Workbook.SetCell(rowindex + 1, col, cellText, cellStyle);
			}

			nRowsExported++;
		    }

		    ExportData = Workbook.ToBytes();
		    sExportResults = "Exported " + nRowsExported.ToString() + " rows";
		    return true;
		}
		catch (Exception e)
		{
		    sExportError = e.Message + "\r\n\r\n" + e.StackTrace;
		}
		return false;
	    }

	    /// <summary>
	    /// Same layout and styling rules as the workbook export, written as a docx table through
	    /// SimpleMsWordExport with widths in twips.
	    /// </summary>
	    public bool ExportWithSimpleMsWord(GlobalVars gv, DataTable DataTable, out byte[] ExportData, out string sExportResults, out string sExportError)
	    {
		ExportData = new byte[0];
		sExportResults = "";
		sExportError = "";
		try
		{
		    SimpleMsWordExport doc = new SimpleMsWordExport();

		    // collect visible columns
		    var lstCols = new System.Collections.Generic.List<DataColumn>();
		    foreach (DataColumn dc in DataTable.Columns)
			if (!BaseDataSet.IsDataColumnHidden(dc))
			    lstCols.Add(dc);

		    // column widths: pixels → twips at 96 DPI (1 px ≈ 15 twips)
		    for (int col = 0; col < lstCols.Count; col++)
		    {
			int nWidth = GetColumnWidth(DataTable, lstCols[col]);
			// An 800px Gantt column becomes 12000 twips and a 100px column 1500.
			doc.SetColumnWidth(col, nWidth * 15);
		    }

		    // Header row
		    for (int col = 0; col < lstCols.Count; col++)
		    {
			string sHeader = lstCols[col].ColumnName.Replace("▼","").Replace("▲","").Trim();
			var hdrStyle = new WordCellStyle
			{
			    Bold = true,
			    BackColor = Color.LightGray,
			    HAlign = GetHeaderTextHorzAlign(DataTable, lstCols[col])
			};
			doc.SetCell(0, col, sHeader, hdrStyle);
		    }

		    // Per-column horizontal alignment
		    int[] HAligns = new int[lstCols.Count];
		    for (int col = 0; col < lstCols.Count; col++)
			HAligns[col] = GetCellTextHorzAlign(DataTable, lstCols[col]);

		    int nRowsExported = 0;

		    // Data rows
		    for (int rowindex = 0; rowindex < DataTable.Rows.Count; rowindex++)
		    {
			DataRow DataRow = DataTable.Rows[rowindex];

			Color RowBkColor;
			bool bUsingRowBkColor = GetRowBkColor(DataTable, DataRow, out RowBkColor);

			Color RowTextColor = Color.Empty;
			if (DataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null)
			{
			    string sTextColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();
			    if (!string.IsNullOrEmpty(sTextColor))
			    {
				Color tc = Globals.StringToColor(sTextColor, Color.Black);
				if (!(tc.A == 255 && tc.R == 255 && tc.G == 255 && tc.B == 255))
				    RowTextColor = tc;
			    }
			}

			double dRowHeightMult = GetRowHeightMultiplier(DataTable, DataRow);
			bool bRowBold = dRowHeightMult > 1;
			bool bRowItalic = false;

			if (DataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null && DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null)
			{
			    string sFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();
			    if (!string.IsNullOrEmpty(sFontStyle))
			    {
				int nStyle = Globals.StringToLong(sFontStyle);
				if ((nStyle & ROW_FONT_BOLD) != 0) bRowBold = true;
				if ((nStyle & ROW_FONT_ITALIC) != 0) bRowItalic = true;
			    }
			}

			WordCellStyle rowStyle = null;
			if (bUsingRowBkColor || !RowTextColor.IsEmpty || bRowBold || bRowItalic || dRowHeightMult > 1)
			{
			    rowStyle = new WordCellStyle
			    {
				Bold = bRowBold,
				Italic = bRowItalic,
				ForeColor = RowTextColor,
				BackColor = bUsingRowBkColor ? RowBkColor : Color.Empty,
				FontSize = dRowHeightMult > 1 ? (float)(11.0 * dRowHeightMult) : 0
			    };
			}

			// First-column indent
			int nIndent = GetRowIndentLevel(DataTable, DataRow);

			for (int col = 0; col < lstCols.Count; col++)
			{
			    DataColumn DataColumn = lstCols[col];

			    string cellText = (DataColumn.ColumnName == "Gantt_Property" || DataColumn.ColumnName == "Gantt")
				? BuildGanttPlainTextCell(DataRow[DataColumn].ToString())
				: GetExportCellText(DataTable, DataColumn, DataRow);

			    int horzAlign = HAligns[col];
			    int cellIndent = (col == 0) ? nIndent : 0;

			    // As in the workbook export, the shared rowStyle is reused unless alignment or
			    // indent forces a per-cell copy.
			    WordCellStyle cellStyle = rowStyle;
			    if (horzAlign != TEXT_ALIGN_LEFT || cellIndent > 0)
			    {
				cellStyle = new WordCellStyle
				{
				    Bold = rowStyle != null ? rowStyle.Bold : false,
				    Italic = rowStyle != null ? rowStyle.Italic : false,
				    ForeColor = rowStyle != null ? rowStyle.ForeColor : Color.Empty,
				    BackColor = rowStyle != null ? rowStyle.BackColor : Color.Empty,
				    FontSize = rowStyle != null ? rowStyle.FontSize : 0,
				    HAlign = horzAlign,
				    Indent = cellIndent
				};
			    }

			    doc.SetCell(rowindex + 1, col, cellText, cellStyle);
			}

			nRowsExported++;
		    }

		    ExportData = doc.ToBytes();
		    sExportResults = "Exported " + nRowsExported.ToString() + " rows";
		    return true;
		}
		catch (Exception e)
		{
		    sExportError = e.Message + "\r\n\r\n" + e.StackTrace;
		}
		return false;
	    }

	    /// <summary>
	    /// Polls every 100ms, ten times at most, and returns whether or not the file appeared; the
	    /// caller gets no result.
	    /// </summary>
	    private static void WaitForFileToExist(string sPathname)
	    {
		// wait up to about 1 second for the file to exist

		for (int x = 0; x < 10; x++)
		{
		    if (File.Exists(sPathname)) { break; }

		    System.Threading.Thread.Sleep(100);
		}
	    }

	    /// <summary>
	    /// One parsed successor reference: the referenced task GUID, an upper-case two-letter link
	    /// type and a lag in days.
	    /// </summary>
	    private sealed class SuccessorLink
	    {
		public string SuccessorGuid;
		public string LinkType;
		public double LagDays;
	    }

	    // Parses the Successors value: "GUID[FSd]" or "GUID1[FS],GUID2[SS2]" — comma-separated
	    // list of successor tasks, each with an optional 2-letter link type + numeric lag in brackets.
	    // The caller emits each link with this task as the predecessor.
	    private static List<SuccessorLink> ParseSuccessorsField(string sSuccessors)
	    {
		var lst = new List<SuccessorLink>();
		if (string.IsNullOrEmpty(sSuccessors)) { return lst; }

		string[] items = sSuccessors.Split(new char[] { ',' });
		foreach (string item in items)
		{
		    string t = item.Trim();
		    if (string.IsNullOrEmpty(t)) { continue; }

		    string sGuid;
		    string sTokenInner = "";
		    // For abc[SS2] the GUID is abc and the bracket text SS2; an entry without a bracket is
		    // all GUID, and a missing closing bracket leaves the bracket text empty.
		    int idxBracket = t.IndexOf('[');
		    if (idxBracket >= 0)
		    {
			sGuid = t.Substring(0, idxBracket).Trim();
			int idxClose = t.IndexOf(']', idxBracket);
			sTokenInner = (idxClose > idxBracket) ? t.Substring(idxBracket + 1, idxClose - idxBracket - 1) : "";
		    }
		    else
		    {
			sGuid = t;
		    }

		    if (string.IsNullOrEmpty(sGuid)) { continue; }

		    string sLinkType = "FS";
		    double dLag = 0;
		    // Bracket text shorter than two characters keeps FS with lag 0; otherwise the first
		    // two letters are the type and the rest, 2 in SS2, goes to Globals.StringToDouble as
		    // the lag.
		    if (sTokenInner.Length >= 2)
		    {
			sLinkType = sTokenInner.Substring(0, 2).ToUpperInvariant();
			dLag = Globals.StringToDouble(sTokenInner.Substring(2));
		    }

		    lst.Add(new SuccessorLink { SuccessorGuid = sGuid, LinkType = sLinkType, LagDays = dLag });
		}
		return lst;
	    }

	    // Sums the time entries logged against this project task from the Tasks table,
	    // grouped by UserID + calendar date. Dates are returned at midnight.
	    private void QueryDailyActualHours(GlobalVars gv, string sProjectTaskId, out List<string> userIds, out List<DateTime> dates, out List<double> hours)
	    {
		userIds = new List<string>();
		dates = new List<DateTime>();
		hours = new List<double>();
		// The three lists are parallel, entry i of each describing one user-day; an empty task id
		// returns them empty.
		if (string.IsNullOrEmpty(sProjectTaskId)) { return; }

		// Duration is stored as seconds — convert to hours by dividing by 3600.
		string sDateExpr;
		string sSumExpr;
		// When gv.bMsAccess is set, DateValue gives the calendar date and Duration is summed
		// directly; otherwise the date is a CAST to DATE and the sum is done as BIGINT.
		if (gv != null && gv.bMsAccess)
		{
		    sSumExpr = "SUM(Tasks.Duration)";
		    sDateExpr = "DateValue(Tasks.StartTime)";
		}
		else
		{
		    // SQL Server: Duration can exceed Int32 over many months, cast to BIGINT before SUM.
		    sSumExpr = "SUM(CAST(Tasks.Duration AS BIGINT))";
		    sDateExpr = "CAST(Tasks.StartTime AS DATE)";
		}

		// Dividing by 3600.0 gives a fractional result: 5400 seconds becomes 1.5 hours. Single
		// quotes in the id are doubled so they stay inside the string literal.
		string sql = "SELECT "
			+ sSumExpr + " / 3600.0 AS Hours, "
			+ "Tasks.UserID AS UserID, "
			+ sDateExpr + " AS WorkDate "
			+ "FROM Tasks "
			+ "WHERE Tasks.ProjectTaskID = '" + sProjectTaskId.Replace("'", "''") + "' "
			+ "GROUP BY Tasks.UserID, " + sDateExpr + " "
			+ "ORDER BY Tasks.UserID, " + sDateExpr;

		var ts = new ProjectTaskSet(gv);
		ts.QuerySql(sql);
		DataTable dt = ts.Tables[ts.sDbTable];
		if (dt == null || dt.Rows == null || dt.Rows.Count == 0) { return; }

		foreach (DataRow dr in dt.Rows)
		{
		    string sUser = dr["UserID"].ToString();
		    double dHrs = Globals.StringToDouble(dr["Hours"].ToString());
		    string sDate = dr["WorkDate"].ToString();

		    // Users with no id, days with zero or negative hours and rows whose date fails
		    // Globals.IsValidDate are dropped; .Date trims each date to midnight.
		    if (string.IsNullOrEmpty(sUser) || dHrs <= 0) { continue; }
		    if (!Globals.IsValidDate(sDate)) { continue; }

		    userIds.Add(sUser);
		    dates.Add(Convert.ToDateTime(sDate).Date);
		    hours.Add(dHrs);
		}
	    }

	    // Caches UserID→Name lookups across the export run so we don't re-scan GlobalUserSet
	    // for every assignment row of every task in the project.
	    private static string ResolveUserName(GlobalVars gv, string sUserId, Dictionary<string, string> userNameById)
	    {
		// Lookup order: a non-empty cached name, then a case-insensitive scan of the GUID column
		// in GlobalUserSet, and finally the id itself, so the result is empty only for an empty
		// id. Names found by the scan are cached; an empty User value ends the scan and the id is
		// returned.
		if (string.IsNullOrEmpty(sUserId)) { return ""; }

		string sCached;
		if (userNameById.TryGetValue(sUserId, out sCached) && !string.IsNullOrEmpty(sCached)) { return sCached; }

		if (gv != null && gv.GlobalUserSet != null)
		{
		    DataTable dt = gv.GlobalUserSet.Tables[gv.GlobalUserSet.sDbTable];
		    if (dt != null)
		    {
			foreach (DataRow dr in dt.Rows)
			{
			    if (string.Equals(dr["GUID"].ToString(), sUserId, StringComparison.OrdinalIgnoreCase))
			    {
				sCached = dr["User"].ToString();
				if (string.IsNullOrEmpty(sCached)) { break; }
				userNameById[sUserId] = sCached;
				return sCached;
			    }
			}
		    }
		}

		return sUserId;
	    }

	    /// <summary>
	    /// Builds a project XML file from the grid in four passes: locate the first project row,
	    /// add its subprojects and tasks with resources and assignments, add dependency links from
	    /// each task's Successors value, then add per-day actual hours from the Tasks table. Passes
	    /// three and four need the task list from pass two, and pass four uses the GUID-to-name map
	    /// pass two fills. A second project ends pass two early; the export still succeeds but
	    /// sExportError carries a warning.
	    /// </summary>
	    public bool ExportWithSimpleMsProject(GlobalVars gv, DataTable DataTable, out byte[] ExportData, out string sExportResults, out string sExportError)
	    {
		ExportData = new byte[0];
		sExportResults = "";
		sExportError = "";
		try
		{
		    SimpleMsProjectExport Export = new SimpleMsProjectExport();

		    // pass 1: find the project row (first ProjectSet encountered)
		    ProjectSet proj = null;
		    int projIdx = -1;
		    // Rows before the first project row are never exported, because pass two starts at
		    // projIdx.
		    for (int i = 0; i < DataTable.Rows.Count; i++)
		    {
		    BaseDataSet bs = new BaseDataSet(gv);
		    BaseDataSet RecordSet = bs.GetRecordSetFromDataRow(DataTable.Rows[i]);
		    if (RecordSet is ProjectSet) { proj = (ProjectSet)RecordSet; projIdx = i; break; }
		    }
		    if (proj == null)
		    {
		    sExportError = "This grid view does not contain a FenmeNex project to export.\r\n\r\nUse filter choices to display tasks for an existing project.";
		    return false;
		    }

		    string sProjectGuid = proj.GetGUID();
		    string sProjectName = proj.GetName();
		    DateTime dtProjectStart = proj.GetStartDate();
		    DateTime dtProjectFinish = proj.GetFinishDate();
		    // Dates in 1970 or earlier are passed as null, treating them as unset.
		    Export.SetProject(sProjectName,
			        (dtProjectStart.Year > 1970) ? dtProjectStart : (DateTime?)null,
			        (dtProjectFinish.Year > 1970) ? dtProjectFinish : (DateTime?)null,
			        proj.GetValue("Description"));

		    // pass 2: walk rows starting at projIdx, add subprojects and project tasks.
		    // Skip other record types and stop if we hit a different project GUID.
		    var taskList = new List<ProjectTaskSet>();
		    var userNameById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		    bool bMultipleProjects = false;
		    int nRowsExported = 0;

		    for (int i = projIdx; i < DataTable.Rows.Count; i++)
		    {
			    DataRow DataRow = DataTable.Rows[i];
			    if (DataRow == null) { continue; }

			    BaseDataSet bs = new BaseDataSet(gv);
			    BaseDataSet RecordSet = bs.GetRecordSetFromDataRow(DataRow);
			    if (RecordSet == null) { continue; }

			    string sTaskGuid = RecordSet.GetGUID();
			    if (string.IsNullOrEmpty(sTaskGuid)) { continue; }

			    string sProjectId = RecordSet.GetProjectIdBase();
			    // Rows with no project id are kept; only a non-empty id different from the first
			    // project's GUID stops the walk, and rows after that point are not exported.
			    if (!string.IsNullOrEmpty(sProjectId) && !string.Equals(sProjectId, sProjectGuid, StringComparison.OrdinalIgnoreCase))
			    {
				bMultipleProjects = true;
				break; // first project only; warn after export
			    }

			    // outline level lookup
			    int nOutlineLevel = bs.GetOutlineLevelFromDataRow(DataRow);

			    // build the task element with derived fields

			    if (RecordSet is ProjectSet) { continue; } // already emitted in the project header

			    // Subprojects are added as summary entries with zero duration and percent and are
			    // not put in taskList, so they get no links or actual hours.
			    if (RecordSet is SubprojectSet)
			    {
				SubprojectSet sub = (SubprojectSet)RecordSet;
				DateTime dtSubStart = sub.GetStartDate();
				DateTime dtSubFinish = sub.GetFinishDate();
				Export.AddTask(sub.GetName(), nOutlineLevel,
				    (dtSubStart.Year > 1970) ? dtSubStart : (DateTime?)null,
				    (dtSubFinish.Year > 1970) ? dtSubFinish : (DateTime?)null,
				    0, 0, false, true,
				    sub.GetValue("Description"),
				    sTaskGuid);
				continue;
			    }

			    if (!(RecordSet is ProjectTaskSet)) { continue; } // other record types — skip

			    ProjectTaskSet task = (ProjectTaskSet)RecordSet;
			    DateTime dtStart = task.GetStartDate();
			    DateTime dtFinish = task.GetFinishDate();
			    double dDurSeconds = task.GetDuration();
			    // Zero duration marks a milestone.
			    bool bMilestone = (dDurSeconds == 0);
			    bool bSummary = (Globals.StringToLong(task.GetValue("Summary")) != 0);

			    Export.AddTask(task.GetName(), nOutlineLevel,
				(dtStart.Year > 1970) ? dtStart : (DateTime?)null,
				(dtFinish.Year > 1970) ? dtFinish : (DateTime?)null,
				dDurSeconds,
				task.GetPercentComplete(),
				bMilestone, bSummary,
				task.GetValue("Description"),
				sTaskGuid);

			    // add one resource + assignment per assigned user
			    string sAssigned = task.GetAssignedUsersAsString();
			    // The literal <All users> value and an empty list add no resources.
			    if (sAssigned != "<All users>" && !string.IsNullOrEmpty(sAssigned))
			    {
				string sAssignedIds = task.GetValue("UserIDs");
				List<string> AssignedNames = Globals.StringToList(sAssigned, ',');
				List<string> AssignedIds = Globals.StringToList(sAssignedIds, ',');
				// Names and UserIDs are paired by position, so the third name is matched with the
				// third id; extra names without an id still get a resource and assignment.
				for (int u = 0; u < AssignedNames.Count; u++)
				{
				    string sName = AssignedNames[u].Trim();
				    if (string.IsNullOrEmpty(sName)) { continue; }
				    Export.AddResource(sName);
				    Export.AddAssignment(sTaskGuid, sName, 1); // Units=1 (default)

				    // populate the GUID→Name lookup while we're iterating, for actual hours resolution
				    if (u < AssignedIds.Count)
				    {
					string sId = AssignedIds[u].Trim();
					if (!string.IsNullOrEmpty(sId) && !userNameById.ContainsKey(sId))
					{
					    userNameById[sId] = sName;
					}
				    }
				}
			    }

			    taskList.Add(task);
			    nRowsExported++;
		    }

		    // pass 3: emit a predecessor link for each successor reference (owned by the predecessor)
		    foreach (ProjectTaskSet t in taskList)
		    {
			// successorGuid holds this task's own GUID and goes in the second argument; the GUID
			// parsed from each Successors entry goes first, with its link type and lag.
			string successorGuid = t.GetGUID();
			List<SuccessorLink> links = ParseSuccessorsField(t.GetValue("Successors"));
			foreach (SuccessorLink link in links)
			{
			    Export.AddPredecessorLink(link.SuccessorGuid, successorGuid, link.LinkType, link.LagDays);
			}
		    }

		    // pass 4: per-day actual hours for each user who logged time on each task
		    foreach (ProjectTaskSet task in taskList)
		    {
			string sTaskGuid = task.GetGUID();
			List<string> dayUsers;
			List<DateTime> dayDatesParsed;
			List<double> dayHours;
			QueryDailyActualHours(gv, sTaskGuid, out dayUsers, out dayDatesParsed, out dayHours);
			for (int i = 0; i < dayUsers.Count; i++)
			{
			    string sUserId = dayUsers[i];
			    string sResourceName = ResolveUserName(gv, sUserId, userNameById);
			    // Skipped only if ResolveUserName returns empty, which happens only for an empty
			    // id.
			    if (string.IsNullOrEmpty(sResourceName)) { continue; }
			    Export.AddActualHours(sTaskGuid, sResourceName, dayDatesParsed[i], dayHours[i]);
			}
		    }

		    ExportData = Export.ToBytes();
		    sExportResults = "Exported " + nRowsExported.ToString() + " rows";

		    // surface the multi-project warning even though export succeeded
		    if (bMultipleProjects)
		    {
			sExportError = "This grid contains multiple projects.\r\n\r\nOnly the first project was exported: " + sProjectName
				     + "\r\n\r\nUse filter choices to display tasks for a single project.";
		    }

		    return true;
		}
		catch (Exception e)
		{
		    sExportError = e.Message + "\r\n\r\n" + e.StackTrace;
		}
		return false;
	    }

	    /// <summary>
	    /// Wraps a row's Gantt bar divs in a grid div together with the scale's gridline divs.
	    /// Returns empty when GanttScale is unset, its Start is before 1970, any argument is null,
	    /// or the JSON yields no bars.
	    /// </summary>
	    public string BuildGanttCell(DataTable DataTable, DataColumn GanttColumn, DataRow DataRow)
	    {
		if (GanttScale == null) { return ""; }
		if (GanttScale.Start.Year < 1970) { return ""; }
		if (DataTable == null) { return ""; }
		if (GanttColumn == null) { return ""; }
		if (DataRow == null) { return ""; }

		string sGanttValuesJsonString = DataRow[GanttColumn].ToString();

		string sTasksHtml = BuildGanttHtmlTaskDivsFromJsonString(sGanttValuesJsonString);

		if (string.IsNullOrEmpty(sTasksHtml)) { return ""; }

		// build all the cell rows

		string sCellText = "";

		// The leading CRLF puts the grid div on its own line after the td tag.
		sCellText += "\r\n";

		// hack - brute force build 200 columns
		string sColumns = "";
		// The track list is 0px repeated 200 times, declaring 200 zero-width grid columns for the
		// cell div.
		for (int i = 0; i < 200; i++) { sColumns += " 0px"; }

		string sGridTemplateColumnsStyle = "grid-template-columns: " + sColumns + "; ";

		// hard-coded to 24px minimum height right now
		sCellText += "      <div class=\"ganttcelldiv\" style=\"width:100%; min-height:24px; overflow:hidden; display:grid; " + sGridTemplateColumnsStyle + "/*background-color:lightgreen;*/\">\r\n";

		// task scale column: divs containing vertical lines
		sCellText += GanttScale.BuildGanttHtmlScaleDivs(false);

		// task bars
		sCellText += sTasksHtml;

		sCellText += "      </div>\r\n";

		return sCellText;
	    }
	    /// <summary>
	    /// Readable form of a Gantt JSON value for text, workbook and document exports. A milestone
	    /// gives Name (start); other tasks give Name: start - finish (40%), or just the name when
	    /// Finish is before 1970. Missing Start or Finish default to now and a missing Name to
	    /// Task; empty or unparseable JSON and a Start before 1970 give an empty string. Dates use
	    /// the current culture's short date format.
	    /// </summary>
	    public string BuildGanttPlainTextCell(string sGanttValuesJsonString)
	    {
		if (string.IsNullOrEmpty(sGanttValuesJsonString)) { return ""; }

		Dictionary<string, object> gantt = cysafen.Globals.ParseJSON(sGanttValuesJsonString);

		if (gantt == null) { return ""; }
		if (gantt.Keys == null || gantt.Keys.Count == 0) { return ""; }

		DateTime dtStart = gantt.ContainsKey("Start") ? cysafen.Globals.StringToDateTime(gantt["Start"]) : DateTime.Now;
		DateTime dtFinish = gantt.ContainsKey("Finish") ? cysafen.Globals.StringToDateTime(gantt["Finish"]) : DateTime.Now;
		int Percent = gantt.ContainsKey("Percent") ? cysafen.Globals.StringToLong(gantt["Percent"]) : 0;
		bool bMilestone = gantt.ContainsKey("Milestone") ? cysafen.Globals.StringToBool(gantt["Milestone"]) : false;
		string sName = gantt.ContainsKey("Name") ? gantt["Name"].ToString() : "Task";

		if (dtStart.Year < 1970) { return ""; }

		if (bMilestone)
		{
		    return sName + " (" + dtStart.ToShortDateString() + ")";
		}
		else
		{
		    if (dtFinish.Year < 1970) { return sName; }

		    return sName + ": " + dtStart.ToShortDateString() + " - " + dtFinish.ToShortDateString() + " (" + Percent.ToString() + "%)";
		}
	    }
	    /// <summary>
	    /// Turns one Gantt JSON value into divs placed relative to GanttScale.Start, which must be
	    /// set, as BuildGanttCell checks. Offsets are rounded up to whole days and multiplied by
	    /// dPixelsPerDay: at 10 pixels per day, a start 3.2 days and a finish 8.5 days after the
	    /// scale start give left 40px and width 50px, and 40 percent gives a 20px percent bar.
	    /// </summary>
	    public string BuildGanttHtmlTaskDivsFromJsonString(string sGanttValuesJsonString)
	    {
		if (string.IsNullOrEmpty(sGanttValuesJsonString)) { return ""; }

		string sTaskHtml = "";

		Dictionary<string, object> gantt = cysafen.Globals.ParseJSON(sGanttValuesJsonString);

		if (gantt == null) { return ""; }
		if (gantt.Keys == null || gantt.Keys.Count == 0) { return ""; }

		DateTime dtStart = gantt.ContainsKey("Start") ? cysafen.Globals.StringToDateTime(gantt["Start"]) : DateTime.Now;
		DateTime dtFinish = gantt.ContainsKey("Finish") ? cysafen.Globals.StringToDateTime(gantt["Finish"]) : DateTime.Now;
		int Percent = gantt.ContainsKey("Percent") ? cysafen.Globals.StringToLong(gantt["Percent"]) : 0;
		bool bSummary = gantt.ContainsKey("Summary") ? cysafen.Globals.StringToBool(gantt["Summary"]) : false;
		bool bMilestone = gantt.ContainsKey("Milestone") ? cysafen.Globals.StringToBool(gantt["Milestone"]) : false;
		string sName = gantt.ContainsKey("Name") ? gantt["Name"].ToString() : "Task";
		// A Milestones value that is not a List of Object becomes null here, which
		// BuildHtmlGanttMilestoneDivs treats as no milestones.
		List<Object> Milestones = (gantt.ContainsKey("Milestones") ? gantt["Milestones"] : new List<Object>()) as List<Object>;

		if (dtStart.Year < 1970) { return ""; }
		if (dtFinish.Year < 1970) { return ""; };

		TimeSpan tsStart = dtStart - GanttScale.Start;
		TimeSpan tsFinish = dtFinish - GanttScale.Start;

		double dDaysToStart = Math.Ceiling(tsStart.TotalDays);
		double dDaysToFinish = Math.Ceiling(tsFinish.TotalDays);

		double dLeftPositionX = dDaysToStart * GanttScale.dPixelsPerDay;
		// Math.Abs keeps the width positive when Finish falls before Start.
		double dTaskWidth = Math.Abs((dDaysToFinish * GanttScale.dPixelsPerDay) - dLeftPositionX);

		int nLeftPosition = (int)dLeftPositionX;
		int nRightPosition = (int)(dLeftPositionX + dTaskWidth);

		// The int cast truncates, so 33 percent of 50px gives 16px.
		int nBarPercentWidth = (int)(dTaskWidth * Percent / 100);

		// generate main bar HTML

		string sTitleText = sName + " (" + dtStart.ToShortDateString() + " - " + dtFinish.ToShortDateString() + ")";

		string sTaskBarClass = bSummary ? "ganttsummarybar" : "ganttbar";

		sTaskBarClass = "class=\"" + sTaskBarClass + "\"";

		string sPosStyle = "position:relative; ";
		string sLeftStyle = "left:" + dLeftPositionX.ToString() + "px; ";
		string sWidthStyle = "width:" + dTaskWidth.ToString() + "px; ";
		string sPercentWidthStyle = "width:" + nBarPercentWidth.ToString() + "px; ";

		string sTitleAttribute = "title=\"" + WebUtility.HtmlEncode(sTitleText) + "\"";
		string sPercentTitleAttribute = "title=\"" + Percent.ToString() + "% Complete\"";

		// build a main bar div, background style color or summary color, with the left and right postions

		if (!bMilestone)
		{
		    // task bar
		    sTaskHtml += "        <div " + sTaskBarClass + " style=\"" + sPosStyle + sLeftStyle + sWidthStyle + "  \" " + sTitleAttribute + "></div>\r\n";

		    // Percent bar
		    sTaskHtml += "        <div class=\"ganttpercentbar\" style=\"" + sPosStyle + sLeftStyle + sPercentWidthStyle + "  \" " + sPercentTitleAttribute + "></div>\r\n";

		    // Child milestones from the Milestones list are drawn only on non-milestone bars; a
		    // milestone task itself becomes a single diamond at its start.
		    sTaskHtml += BuildHtmlGanttMilestoneDivs(Milestones);

		    // if summary bar, add triangles at both ends

		    if (bSummary)
		    {
			// With the example bar from 40px to 90px, the triangles land at left 33px and 83px
			// after the 7px shift.
			sTaskHtml += BuildHtmlGanttSummaryBarTriangleDiv(nLeftPosition);
			sTaskHtml += BuildHtmlGanttSummaryBarTriangleDiv(nRightPosition);
		    }
		}
		else
		{
		    sTaskHtml += BuildHtmlGanttMilestoneDiv(sName, dtStart);
		}

		return sTaskHtml;
	    }
	    /// <summary>
	    /// Places a downward triangle 14px wide (7px transparent borders on each side) so its tip
	    /// sits over nLeftPosition, hence the 7px shift.
	    /// </summary>
	    public string BuildHtmlGanttSummaryBarTriangleDiv(int nLeftPosition)
	    {
		string sDivHtml = "";

		string sPosStyle = "position:relative; ";
		string sClassAttribute = "class=\"ganttsummarytriangle\" ";
		string sLeftStyle = "left:" + (nLeftPosition - 7).ToString() + "px; ";
		string sTitleAttribute = "";

		sDivHtml += "<div " + sClassAttribute + "style=\"" + sPosStyle + sLeftStyle + "  \" " + sTitleAttribute + "></div>";

		return sDivHtml;
	    }
	    /// <summary>
	    /// Adds a diamond for each entry that is a string-keyed dictionary with a Start in 1970 or
	    /// later; null entries, other types and earlier dates are skipped, and a missing Start
	    /// means now.
	    /// </summary>
	    public string BuildHtmlGanttMilestoneDivs(List<Object> GanttMilestonesList)
	    {
		if (GanttMilestonesList == null) { return ""; }
		if (GanttMilestonesList.Count == 0) { return ""; }

		string sTasksHtml = "";

		foreach (var vol in GanttMilestonesList)
		{
		    if (vol != null)
		    {
			var spv = vol as Dictionary<string, object>;

			if (spv != null)
			{
			    DateTime dtStart = spv.ContainsKey("Start") ? cysafen.Globals.StringToDateTime(spv["Start"]) : DateTime.Now;
			    string sName = spv.ContainsKey("Name") ? spv["Name"].ToString() : "Task";

			    if (dtStart.Year >= 1970)
			    {
				sTasksHtml += BuildHtmlGanttMilestoneDiv(sName, dtStart);
			    }
			}
		    }
		}

		return sTasksHtml;
	    }
	    /// <summary>
	    /// Places a diamond at the task's start using the same rounded-up day offset as bars: 3.2
	    /// days at 10 pixels per day gives 40px, shifted to 33px to centre the 14px shape. The
	    /// title is Milestone: followed by the HTML-encoded name.
	    /// </summary>
	    public string BuildHtmlGanttMilestoneDiv(string sTaskName, DateTime TaskStartDate)
	    {
		string sDivHtml = "";

		TimeSpan tsStart = TaskStartDate - GanttScale.Start;

		int nLeftPosition = (int)(Math.Ceiling(tsStart.TotalDays) * GanttScale.dPixelsPerDay);

		string sPosStyle = "position:relative; ";
		string sClassAttribute = "class=\"ganttmilestonediamond\" ";
		string sLeftStyle = "left:" + (nLeftPosition - 7).ToString() + "px; ";
		string sTitleAttribute = "Milestone: " + sTaskName;

		sTitleAttribute = "title=\"" + WebUtility.HtmlEncode(sTitleAttribute) + "\"";

		sDivHtml += "<div " + sClassAttribute + "style=\"" + sPosStyle + sLeftStyle + "  \" " + sTitleAttribute + "></div>";

		return sDivHtml;
	    }
	}
}
