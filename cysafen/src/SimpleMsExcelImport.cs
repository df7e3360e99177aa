namespace cysafen {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml.Linq;

  public class SimpleMsExcelImport {

    // Reads the first worksheet of an .xlsx file (bytes the caller has already fetched)
    // and returns every row as a string[] of cell values, columns kept in position (empty cells -> "").
    // User-agnostic: no knowledge of table or column names. Does NOT skip the header row.
    public static List<string[]> RowsFromBytes(byte[] bytes, out string sError) {
      sError = "";
      if(bytes == null || bytes.Length == 0) {
        sError = "Excel file is empty";
        return null;
      }
      try {
        using(MemoryStream ms = new MemoryStream(bytes))
        using(ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Read)) {

          List<string> lSharedStrings = ReadSharedStrings(zip);

          List<string[]> lRows = ReadSheet(zip, lSharedStrings, out sError);
          if(lRows == null) return null;

          return lRows;
        }
      } catch(Exception ex) {
        sError = "Failed to read Excel file: " + ex.Message;
        return null;
      }
    }

    // Convenience for importers: reads the first worksheet and returns every row as a
    // comma-separated CSV line (csv-quoting the cells that need it), header row included.
    public static List<string> CsvRowsFromBytes(byte[] bytes, out string sError) {
      List<string[]> lRows = RowsFromBytes(bytes, out sError);
      if(lRows == null) return null;

      List<string> lCsvRows = new List<string>(lRows.Count);
      foreach(string[] row in lRows)
        lCsvRows.Add(RowToCsvLine(row));

      return lCsvRows;
    }

    private static string RowToCsvLine(string[] row) {
      StringBuilder sb = new StringBuilder();
      for(int i = 0; i < row.Length; i++) {
        if(i > 0) sb.Append(',');
        string sCell = row[i] ?? "";
        if(sCell.IndexOfAny(new char[] { ',', '"', '\n', '\r' }) >= 0) {
          sb.Append('"');
          sb.Append(sCell.Replace("\"", "\"\""));
          sb.Append('"');
        } else {
          sb.Append(sCell);
        }
      }
      return sb.ToString();
    }

    private static List<string> ReadSharedStrings(ZipArchive zip) {
      List<string> lStrings = new List<string>();

      string sContent = ReadZipEntry(zip, "xl/sharedStrings.xml");
      if(string.IsNullOrEmpty(sContent)) return lStrings; // file has no shared strings part

      XDocument doc = XDocument.Parse(sContent);
      XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

      // each <si> is one shared string, possibly assembled from several rich-text <t> runs
      foreach(XElement si in doc.Descendants(ns + "si")) {
        StringBuilder sb = new StringBuilder();
        foreach(XElement t in si.Descendants(ns + "t"))
          sb.Append(t.Value);
        lStrings.Add(sb.ToString());
      }

      return lStrings;
    }

    private static List<string[]> ReadSheet(ZipArchive zip, List<string> sharedStrings, out string sError) {
      sError = "";

      string sSheetPath = FirstSheetPath(zip);
      string sContent = ReadZipEntry(zip, sSheetPath);
      if(string.IsNullOrEmpty(sContent)) {
        sError = "Excel file has no sheet data (" + sSheetPath + " not found)";
        return null;
      }

      XDocument doc = XDocument.Parse(sContent);
      XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

      HashSet<int> lDateStyles = ReadDateStyleIndices(zip);

      // build a sparse dictionary of cells per row, then flatten to a dense string[]
      List<Dictionary<int, string>> lRowsOfCells = new List<Dictionary<int, string>>();
      int iMaxCol = 0;

      foreach(XElement rowElt in doc.Descendants(ns + "row")) {
        Dictionary<int, string> lCells = new Dictionary<int, string>();

        foreach(XElement c in rowElt.Elements(ns + "c")) {
          int iCol;
          ParseCellRef((string)c.Attribute("r") ?? "", out _, out iCol);
          if(iCol < 0) continue;

          string sType = (string)c.Attribute("t") ?? "";
          XElement elV = c.Element(ns + "v");
          string sRaw = elV != null ? elV.Value : "";

          string sValue;
          switch(sType) {
            case "s": // shared string, value is an index into sharedStrings
              if(int.TryParse(sRaw, out int iStrIdx) && iStrIdx >= 0 && iStrIdx < sharedStrings.Count)
                sValue = sharedStrings[iStrIdx];
              else
                sValue = sRaw;
              break;

            case "inlineStr": // rich string stored inline in the cell (rare, but emitted by some writers)
              XElement elIs = c.Element(ns + "is");
              sValue = elIs != null ? (elIs.Element(ns + "t")?.Value ?? "") : "";
              break;

            case "b": // boolean: <v>1</v> or <v>0</v>
              sValue = sRaw == "1" ? "TRUE" : "FALSE";
              break;

            case "e": // error cell: <v>#DIV/0!</v> etc.
              sValue = sRaw;
              break;

            default: // numeric (type absent or "n"): a style may render it as a date
              int.TryParse((string)c.Attribute("s"), out int iStyle);
              if(string.IsNullOrEmpty(sRaw) || !lDateStyles.Contains(iStyle)
                  || !double.TryParse(sRaw, NumberStyles.Any, CultureInfo.InvariantCulture, out double dRaw)) {
                sValue = sRaw;
              } else {
                DateTime dt = DateTime.FromOADate(dRaw);
                sValue = dt.TimeOfDay.TotalSeconds > 0
                  ? dt.ToString("g", CultureInfo.CurrentCulture) // date + time, e.g. 2026-07-15 19:25
                  : dt.ToString("d", CultureInfo.CurrentCulture); // pure date, e.g. 2026-07-15
              }
              break;
          }

          lCells[iCol] = sValue;
          if(iCol > iMaxCol) iMaxCol = iCol;
        }

        lRowsOfCells.Add(lCells);
      }

      int iColCount = iMaxCol + 1;
      List<string[]> lRows = new List<string[]>(lRowsOfCells.Count);
      foreach(Dictionary<int, string> lCells in lRowsOfCells) {
        string[] rowArr = new string[iColCount];
        for(int i = 0; i < iColCount; i++)
          rowArr[i] = lCells.TryGetValue(i, out string cell) ? cell : "";
        lRows.Add(rowArr);
      }

      return lRows;
    }

    // Indexes of cellXfs entries that render numbers as dates: builtin date numFmtIds
    // plus custom ones whose format code looks like a date/time pattern.
    private static HashSet<int> ReadDateStyleIndices(ZipArchive zip) {
      HashSet<int> lDateStyles = new HashSet<int>();

      string sContent = ReadZipEntry(zip, "xl/styles.xml");
      if(string.IsNullOrEmpty(sContent)) return lDateStyles; // file has no styles part

      XDocument doc = XDocument.Parse(sContent);
      XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

      // custom number formats that are date/time formats
      HashSet<int> lCustomDateFmtIds = new HashSet<int>();
      XElement elNumFmts = doc.Root?.Element(ns + "numFmts");
      if(elNumFmts != null) {
        foreach(XElement numFmt in elNumFmts.Elements(ns + "numFmt")) {
          if(int.TryParse((string)numFmt.Attribute("numFmtId"), out int iFmtId)
              && IsDateFormatCode((string)numFmt.Attribute("formatCode") ?? ""))
            lCustomDateFmtIds.Add(iFmtId);
        }
      }

      // cellXfs preserves its own order; a style's numFmtId decides if it's a date style
      XElement elCellXfs = doc.Root?.Element(ns + "cellXfs");
      if(elCellXfs == null) return lDateStyles;

      int iStyleIdx = 0;
      foreach(XElement xf in elCellXfs.Elements(ns + "xf")) {
        if(int.TryParse((string)xf.Attribute("numFmtId"), out int iNumFmtId)
            && (IsBuiltInDateNumFmtId(iNumFmtId) || lCustomDateFmtIds.Contains(iNumFmtId)))
          lDateStyles.Add(iStyleIdx);
        iStyleIdx++;
      }

      return lDateStyles;
    }

    private static bool IsBuiltInDateNumFmtId(int id) {
      return (id >= 14 && id <= 22) || (id >= 27 && id <= 36) || (id >= 45 && id <= 47) || id == 57 || id == 58;
    }

    private static bool IsDateFormatCode(string fmt) {
      fmt = Regex.Replace(fmt, "\"[^\"]*\"", ""); // drop quoted literal text (could hold stray d/y/h chars)
      return fmt.IndexOfAny(new char[] { 'y', 'Y' }) >= 0
        || (fmt.IndexOfAny(new char[] { 'd', 'D' }) >= 0 && fmt.IndexOfAny(new char[] { 'h', 'H' }) >= 0);
    }

    // Worksheet column limit of the .xlsx format (A..XFD).
    private const int MaxColumnCount = 16384;

    // A-Z, AA-ZZ, AAA-ZZZ ... -> 0-based index. Used to place each cell in the right column.
    // Returns -1 for references beyond the last worksheet column.
    private static int ColLetterToIndex(string col) {
      int iIdx = 0;
      foreach(char ch in col) {
        iIdx = iIdx * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
        if(iIdx > MaxColumnCount) return -1;
      }
      return iIdx - 1;
    }

    private static void ParseCellRef(string cellRef, out int row, out int col) {
      row = -1; col = -1;
      if(string.IsNullOrEmpty(cellRef)) return;

      int i = 0;
      while(i < cellRef.Length && char.IsLetter(cellRef[i])) i++;
      if(i == 0 || i >= cellRef.Length) return;

      string colRef = cellRef.Substring(0, i);
      if(!int.TryParse(cellRef.Substring(i), out int iRow)) return;

      col = ColLetterToIndex(colRef);
      row = iRow - 1;
    }

    // Part path of the first worksheet tab, resolved through the workbook and its relationships.
    private static string FirstSheetPath(ZipArchive zip) {
      string sPath = "xl/worksheets/sheet1.xml";
      string sWorkbook = ReadZipEntry(zip, "xl/workbook.xml");
      string sRels = ReadZipEntry(zip, "xl/_rels/workbook.xml.rels");
      if(string.IsNullOrEmpty(sWorkbook) || string.IsNullOrEmpty(sRels)) return sPath;

      XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
      XNamespace nsR = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
      XNamespace nsPkg = "http://schemas.openxmlformats.org/package/2006/relationships";

      XElement elSheet = XDocument.Parse(sWorkbook).Root?.Element(ns + "sheets")?.Element(ns + "sheet");
      string sId = (string)elSheet?.Attribute(nsR + "id");
      if(string.IsNullOrEmpty(sId)) return sPath;

      foreach(XElement rel in XDocument.Parse(sRels).Descendants(nsPkg + "Relationship")) {
        if((string)rel.Attribute("Id") != sId) continue;
        string sTarget = (string)rel.Attribute("Target") ?? "";
        if(sTarget.Length == 0) return sPath;
        return sTarget.StartsWith("/") ? sTarget.Substring(1) : "xl/" + sTarget;
      }
      return sPath;
    }

    private static string ReadZipEntry(ZipArchive zip, string entryName) {
      ZipArchiveEntry entry = zip.GetEntry(entryName);
      if(entry == null) return "";
      using(Stream s = entry.Open())
      using(StreamReader r = new StreamReader(s))
        return r.ReadToEnd();
    }
  }
}
