/*=============================================================================
 * SimpleXlsxParser.cs
 *    Reads .xlsx (Office Open XML) workbooks without any third-party package.
 *    Opens the ZIP archive directly, parses the workbook, every worksheet,
 *    the shared-string table, the styles part and the theme part with
 *    XmlReader/LINQ-to-XML, and produces either the cached cell text of all
 *    worksheets or a bounded bitmap preview of the first sheet.
 *    Cell numbers are formatted with the supplied number format code
 *    (dates, decimals, thousands separators, percentages, scaling and
 *    literal text; only the first section of a format is applied).
 *
 *===========================================================================*/

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace cysafen
{
/// <summary>
/// Reads .xlsx (Office Open XML) workbooks without any third-party package.
/// Opens the ZIP archive directly, parses the workbook, every worksheet, the
/// shared-string table, the styles part and the theme part with
/// <see cref="XmlReader"/>/<see cref="XDocument"/>, and produces either the
/// cached cell text of all worksheets or a bounded bitmap preview of the first
/// sheet. Cell numbers are formatted by applying the supplied number format
/// code (dates, decimals, thousands separators, percentages, scaling and
/// literal text; only the first section of a format is applied).
/// </summary>
public static class SimpleXlsxParser
{
  public const int MAX_XLSX_BYTES = 64 * 1024 * 1024;   // whole package including all parts
  private const int MAX_XML_PART_BYTES = 64 * 1024 * 1024; // one XML part (sheet etc.); sheet data streams, so legitimate sheets can be large

  private const int MAX_PREVIEW_PIXELS = 4096;
  private const int MAX_PREVIEW_ROWS = 400;
  private const int MAX_PREVIEW_COLS = 100;
  private const int MAX_PREVIEW_CELLS = 40000;
  private const int MAX_TEXT_CELLS = 2000000;
  private const int MAX_TEXT_SHARED_STRINGS = 2000000;

  private const double MAX_REGION_POINTS = 792.0;
  private const double MAX_ASPECT = 2.4;
  private const double MIN_ASPECT = 0.55;
  private const float MIN_PREVIEW_TEXT_PIXELS = 5f;
  private const float MIN_PREVIEW_GREEK_PIXELS = 0.3f;
  private const double DEFAULT_COLUMN_POINTS = 48.0;
  private const double DEFAULT_ROW_POINTS = 15.0;
  private const double DEFAULT_FONT_POINTS = 11.0;
  private const double POINTS_PER_WIDTH_UNIT = 5.25;

  /// <summary>
  /// True if the bytes look like an .xlsx workbook: a ZIP package (central
  /// directory reachable from the end of the file) containing the SpreadsheetML
  /// workbook part xl/workbook.xml.
  /// </summary>
  public static bool LooksLikeXlsx(byte[] Bytes)
  {
    // 30 bytes is the fixed part of a ZIP local file header, the least any entry needs.
    if (Bytes == null || Bytes.Length < 30)
      return false;
    // Local file header "PK\x03\x04" at offset 0.
    if (Bytes[0] != 0x50 || Bytes[1] != 0x4B || Bytes[2] != 0x03 || Bytes[3] != 0x04)
      return false;

    // Find the "end of central directory" record near the end of the package.
    int nEocd = -1;
    // The end-of-central-directory record is 22 bytes plus a comment of up to 65535 bytes, so its
    // signature can only lie in that tail. The scan runs backwards from the last possible start.
    for (int nScan = Bytes.Length - 22; nScan >= Math.Max(0, Bytes.Length - 22 - 65535); nScan--)
    {
      if (Bytes[nScan] == 0x50 && Bytes[nScan + 1] == 0x4B && Bytes[nScan + 2] == 0x05 && Bytes[nScan + 3] == 0x06)
      {
        nEocd = nScan;
        break;
      }
    } // for
    if (nEocd < 0)
      return false;

    // The entry count sits at offset 10 and the directory offset at 16, both little-endian. The
    // uint cast keeps an offset with its top bit set from going negative.
    int nEntries = Bytes[nEocd + 10] | (Bytes[nEocd + 11] << 8);
    long nDirOffset = (uint) (Bytes[nEocd + 16] | (Bytes[nEocd + 17] << 8) | (Bytes[nEocd + 18] << 16) | (Bytes[nEocd + 19] << 24));
    for (int nIndex = 0; nIndex < nEntries; nIndex++)
    {
      // 46 bytes is the fixed central-directory header. Name, extra and comment lengths sit at 28,
      // 30 and 32, and the name follows the header.
      if (nDirOffset < 0 || nDirOffset + 46 > Bytes.Length)
        return false;
      if (Bytes[nDirOffset] != 0x50 || Bytes[nDirOffset + 1] != 0x4B || Bytes[nDirOffset + 2] != 0x01 || Bytes[nDirOffset + 3] != 0x02)
        return false;
      int nNameLength = Bytes[nDirOffset + 28] | (Bytes[nDirOffset + 29] << 8);
      int nExtraLength = Bytes[nDirOffset + 30] | (Bytes[nDirOffset + 31] << 8);
      int nCommentLength = Bytes[nDirOffset + 32] | (Bytes[nDirOffset + 33] << 8);
      if (nDirOffset + 46 + nNameLength > Bytes.Length)
        return false;
      if (nNameLength == "xl/workbook.xml".Length)
      {
        bool bMatch = true;
        for (int nChar = 0; nChar < nNameLength; nChar++)
        {
          // Name bytes are lowered one by one, so "XL/Workbook.xml" matches too.
          if (char.ToLowerInvariant((char) Bytes[nDirOffset + 46 + nChar]) != "xl/workbook.xml"[nChar])
          {
            bMatch = false;
            break;
          } // if
        } // for
        if (bMatch)
          return true;
      } // if
      nDirOffset += 46 + nNameLength + nExtraLength + nCommentLength;
    } // for
    // Without a central-directory entry named xl/workbook.xml, the data is not treated as a
    // workbook.
    return false;
  } // LooksLikeXlsx

  /// <summary>
  /// Returns the cached cell text of all visible worksheets as tab/CRLF
  /// separated plain text (one line per populated row of the sheet, cells
  /// joined by tab, numbers/dates formatted with their cell number format;
  /// each visible sheet is preceded by a line with its name when there are
  /// several visible sheets). Returns null and fills sError on error.
  /// </summary>
  public static string ToPlainText(byte[] XlsxBytes, out string sError)
  {
    if (!CheckInput(XlsxBytes, out sError))
      return null;
    try
    {
      using (XlsxPackage Package = XlsxPackage.Open(XlsxBytes, out sError))
      {
        if (Package == null)
          return null;
        Workbook Book = Workbook.Read(Package, out sError);
        if (Book == null)
          return null;
        Styles Style = Styles.Load(Package, Book.Date1904);
        StringBuilder sb = new StringBuilder();
        // One cell budget covers all visible sheets, and each sheet may read only what the earlier
        // ones left. With 2000000 cells and a first sheet of 1500000, the next sheet gets 500000.
        int nBlockCellsLeft = MAX_TEXT_CELLS;
        foreach (SheetRef Sheet in Book.Sheets)
        {
          if (Sheet.Hidden)
            continue;
          // Rows are unbounded for text, and 16384 columns is the most TryParseCellRef accepts.
          Worksheet Parsed = Worksheet.Read(Package, Sheet.Path, Style, int.MaxValue, 16384, nBlockCellsLeft);
          if (Parsed == null)
            continue;
          nBlockCellsLeft -= Parsed.Cells.Count;
          // The shared-string table is scanned again for each sheet, each time only up to that
          // sheet's highest needed index.
          ResolveSharedStrings(Package, Book, new List<Worksheet> { Parsed }, MAX_TEXT_SHARED_STRINGS);
          // A name line precedes each sheet only when more than one sheet is visible.
          if (Book.Sheets.Count(s => !s.Hidden) > 1)
            sb.Append(Sheet.Name).Append("\r\n");
          AppendSheetText(sb, Parsed);
          if (nBlockCellsLeft <= 0)
            break;
        } // foreach
        // Unreadable sheets are skipped. If every sheet is hidden or unreadable, the result is an
        // empty string, not null.
        return sb.ToString();
      } // using
    }
    catch (Exception Ex)
    {
      sError = "Could not read Excel workbook: " + Ex.Message;
      return null;
    }
  } // ToPlainText

  /// <summary>
  /// Renders a bounded preview of the first visible worksheet (grid lines,
  /// fills, real cell values) into a bitmap that fits inside the given size.
  /// Returns null and fills sError on error.
  /// </summary>
  public static Image GetPreviewImage(byte[] XlsxBytes, int nMaxWidth, int nMaxHeight, out string sError)
  {
    if (!CheckInput(XlsxBytes, out sError))
      return null;
    nMaxWidth = Math.Max(1, Math.Min(nMaxWidth, MAX_PREVIEW_PIXELS));
    nMaxHeight = Math.Max(1, Math.Min(nMaxHeight, MAX_PREVIEW_PIXELS));
    try
    {
      using (XlsxPackage Package = XlsxPackage.Open(XlsxBytes, out sError))
      {
        if (Package == null)
          return null;
        Workbook Book = Workbook.Read(Package, out sError);
        if (Book == null)
          return null;
        SheetRef Sheet = Book.Sheets.FirstOrDefault(s => !s.Hidden);
        if (Sheet == null)
        {
          sError = "The Excel workbook has no visible worksheet.";
          return null;
        }
        Styles Style = Styles.Load(Package, Book.Date1904);
        Worksheet Parsed = Worksheet.Read(Package, Sheet.Path, Style, MAX_PREVIEW_ROWS, MAX_PREVIEW_COLS, MAX_PREVIEW_CELLS);
        if (Parsed == null)
        {
          sError = "The first worksheet could not be read.";
          return null;
        }
        // Here the cell budget bounds the work instead of a string count.
        ResolveSharedStrings(Package, Book, new List<Worksheet> { Parsed }, int.MaxValue);
        // A sheet whose cells carry no text gives an error instead of a blank picture.
        if (!Parsed.Cells.Values.Any(c => !string.IsNullOrEmpty(c.Text)))
        {
          sError = "The Excel worksheet has no visible cell values to preview.";
          return null;
        }
        return RenderPreview(Parsed, Style, nMaxWidth, nMaxHeight);
      } // using
    }
    catch (Exception Ex)
    {
      sError = "Could not render Excel preview: " + Ex.Message;
      return null;
    }
  } // GetPreviewImage

  // ----------------------------------------------------------------------
  // Input checks
  // ----------------------------------------------------------------------

  private static bool CheckInput(byte[] XlsxBytes, out string sError)
  {
    sError = "";
    if (XlsxBytes == null || XlsxBytes.Length == 0)
    {
      sError = "No Excel workbook data was supplied.";
      return false;
    }
    if (!LooksLikeXlsx(XlsxBytes))
    {
      sError = "The supplied data is not an Excel .xlsx workbook (binary .xlsb, legacy .xls and password-protected files are not supported).";
      return false;
    }
    if (XlsxBytes.Length > MAX_XLSX_BYTES)
    {
      sError = "The Excel workbook is too large to read (" + XlsxBytes.Length + " bytes).";
      return false;
    }
    return true;
  } // CheckInput

  // ----------------------------------------------------------------------
  // Small XML helpers (element and attribute names are matched by local
  // name, ignoring XML namespaces deliberately)
  // ----------------------------------------------------------------------

  private static IEnumerable<XElement> Kids(XElement Parent, string sLocalName)
  {
    if (Parent == null)
      return Enumerable.Empty<XElement>();
    // A null parent yields nothing, so nested Kid and Kids calls on missing elements never throw.
    return Parent.Elements().Where(e => e.Name.LocalName == sLocalName);
  } // Kids

  private static XElement Kid(XElement Parent, string sLocalName)
  {
    return Kids(Parent, sLocalName).FirstOrDefault();
  } // Kid

  private static string Attr(XElement Element, string sLocalName)
  {
    if (Element == null)
      return null;
    XAttribute Attribute = Element.Attributes().FirstOrDefault(a => a.Name.LocalName == sLocalName);
    return Attribute == null ? null : Attribute.Value;
  } // Attr

  private static int? AttrInt(XElement Element, string sLocalName)
  {
    string sValue = Attr(Element, sLocalName);
    int nValue;
    if (sValue != null && int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
      return nValue;
    return null;
  } // AttrInt

  private static double? AttrDouble(XElement Element, string sLocalName)
  {
    string sValue = Attr(Element, sLocalName);
    double dValue;
    // NaN and infinities parse under Float, so they are rejected here.
    if (sValue != null && double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) && !double.IsNaN(dValue) && !double.IsInfinity(dValue))
      return dValue;
    return null;
  } // AttrDouble

  private static bool AttrBool(string sValue)
  {
    // Null and any other text mean false.
    return sValue == "1" || string.Equals(sValue, "true", StringComparison.OrdinalIgnoreCase);
  } // AttrBool

  /// <summary>
  /// Parses an A1 cell or range reference part such as "C5", "AB12".
  /// Rows/columns beyond Excel 2007 limits (1048576 rows, 16384 columns)
  /// are rejected.
  /// </summary>
  private static bool TryParseCellRef(string sRef, out int nRow, out int nCol)
  {
    nRow = 0;
    nCol = 0;
    if (string.IsNullOrEmpty(sRef))
      return false;
    int nPos = 0;
    // Letters form a bijective base-26 number, so "AB" is 1 × 26 + 2 = 28. The check inside the
    // loop stops long letter runs before they overflow.
    while (nPos < sRef.Length && ((sRef[nPos] >= 'A' && sRef[nPos] <= 'Z') || (sRef[nPos] >= 'a' && sRef[nPos] <= 'z')))
    {
      nCol = nCol * 26 + (char.ToUpperInvariant(sRef[nPos]) - 'A' + 1);
      if (nCol > 16384)
        return false;
      nPos++;
    } // while
    if (nPos == 0 || nPos == sRef.Length)
      return false;
    int nDigits = 0;
    while (nPos < sRef.Length && sRef[nPos] >= '0' && sRef[nPos] <= '9')
    {
      nRow = nRow * 10 + (sRef[nPos] - '0');
      // Checked per digit, so long digit runs cannot overflow.
      if (nRow > 1048576)
        return false;
      nPos++;
      nDigits++;
    } // while
    // Row 0 and trailing characters are rejected.
    return nDigits > 0 && nPos == sRef.Length && nRow >= 1;
  } // TryParseCellRef

  // ----------------------------------------------------------------------
  // Number formatting
  // ----------------------------------------------------------------------

  /// <summary>
  /// The first section of a number format code (up to the first unquoted,
  /// unescaped ";").
  /// </summary>
  private static string FirstSection(string sCode)
  {
    bool bInQuotes = false;
    for (int nPos = 0; nPos < sCode.Length; nPos++)
    {
      // An escaped character is skipped, so "\;" does not end the section, while "0.00;(0.00)"
      // yields "0.00".
      if (sCode[nPos] == '\\')
        nPos++; // escaped character
      else if (sCode[nPos] == '"')
        bInQuotes = !bInQuotes;
      else if (sCode[nPos] == ';' && !bInQuotes)
        return sCode.Substring(0, nPos);
    } // for
    return sCode;
  } // FirstSection

  /// <summary>
  /// Formats a cell number with the first section of its number format:
  /// dates, General/text, scientific, decimals (optional "#" decimals are
  /// trimmed), thousands separators, trailing-comma scaling, percent,
  /// literal text and currency symbols before or after the digits, and
  /// parentheses for negative values when the format asks for them.
  /// </summary>
  private static string FormatNumber(double dValue, CellStyle Style, bool bDate1904)
  {
    if (Style.IsDate)
      return FormatDate(dValue, Style.NumberFormat, bDate1904);
    string sSection = FirstSection(Style.NumberFormat);
    string sTrimmed = sSection.Trim();
    if (sTrimmed.Equals("General", StringComparison.OrdinalIgnoreCase) || sTrimmed.Length == 0 || sTrimmed == "@")
      return FormatGeneral(dValue);

    StringBuilder Prefix = new StringBuilder();
    StringBuilder Suffix = new StringBuilder();
    StringBuilder Pattern = new StringBuilder();
    bool bInQuotes = false;
    bool bPercent = false;
    bool bInNumber = false;
    bool bAfterNumber = false;
    for (int nPos = 0; nPos < sSection.Length; nPos++)
    {
      char cChar = sSection[nPos];
      if (cChar == '"')
      {
        bInQuotes = !bInQuotes;
        continue;
      } // if
      // "_" and "*" consume their operand without output, while a backslash emits its operand as
      // literal text. Any of them after the digits moves later literals into the suffix.
      if (!bInQuotes && (cChar == '\\' || cChar == '_' || cChar == '*'))
      {
        if (bInNumber)
          bAfterNumber = true;
        if (cChar == '\\' && nPos + 1 < sSection.Length)
          (bAfterNumber ? Suffix : Prefix).Append(sSection[nPos + 1]);
        nPos++; // operand of the escape/padding character
        continue;
      } // if
      // Bracketed codes are dropped except currency tags. "[$xyz-...]" adds the text between "$"
      // and the first "-", and a bare "[$-...]" tag adds nothing. Colors and conditions contribute
      // nothing, and an unclosed "[" falls through as a literal.
      if (!bInQuotes && cChar == '[')
      {
        int nClose = sSection.IndexOf(']', nPos);
        if (nClose > nPos)
        {
          string sBracket = sSection.Substring(nPos + 1, nClose - nPos - 1);
          if (sBracket.StartsWith("$", StringComparison.Ordinal))
          {
            if (bInNumber)
              bAfterNumber = true;
            int nDash = sBracket.IndexOf('-');
            (bAfterNumber ? Suffix : Prefix).Append(nDash > 0 ? sBracket.Substring(1, nDash - 1) : sBracket.Substring(1));
          } // if
          nPos = nClose;
          continue;
        } // if
      } // if
      if (!bInQuotes && cChar == '%')
      {
        bPercent = true;
        if (bInNumber)
          bAfterNumber = true;
        (bAfterNumber ? Suffix : Prefix).Append('%');
        continue;
      } // if
      // Only 0, #, ? or . can start the digit pattern. Comma, E, e, + and - join it only once it
      // has started, so a leading "-" or "+" stays literal prefix text.
      bool bNumberChar = !bInQuotes && "0#?.,Ee+-".IndexOf(cChar) >= 0 && (bInNumber || "0#?.".IndexOf(cChar) >= 0);
      if (bNumberChar)
      {
        bInNumber = true;
        Pattern.Append(cChar);
      } // if
      else
      {
        if (bInNumber)
          bAfterNumber = true;
        (bAfterNumber ? Suffix : Prefix).Append(cChar);
      } // else
    } // for

    string sPattern = Pattern.ToString();
    if (sPattern.Length == 0)
      return FormatGeneral(dValue);
    // Any E in the pattern gives a fixed two-decimal mantissa whatever its digits: 12345 prints
    // "1.23E+04".
    if (sPattern.IndexOfAny(new[] { 'E', 'e' }) >= 0)
      return Prefix.ToString() + dValue.ToString("0.00E+00", CultureInfo.InvariantCulture) + Suffix.ToString();

    int nScale = 0;
    // Each trailing comma divides by 1000: 1234567890 with "#,##0,," becomes 1234.56789 and prints
    // "1,235".
    while (sPattern.Length > 0 && sPattern[sPattern.Length - 1] == ',')
    {
      sPattern = sPattern.Substring(0, sPattern.Length - 1);
      nScale++;
    } // while
    if (sPattern.Length == 0)
      return FormatGeneral(dValue);

    int nDot = sPattern.IndexOf('.');
    int nDecimals = nDot >= 0 ? sPattern.Substring(nDot + 1).Count(c => c == '0' || c == '#' || c == '?') : 0;
    // Thousands separators apply only when a comma sits before the decimal point; trailing commas
    // were already removed as scaling.
    bool bThousands = (nDot >= 0 ? sPattern.Substring(0, nDot) : sPattern).IndexOf(',') >= 0;
    double dScaled = dValue;
    for (int nIndex = 0; nIndex < nScale; nIndex++)
      dScaled /= 1000.0;
    if (bPercent)
      dScaled *= 100.0;
    // Math.Round accepts at most 15 fractional digits and throws beyond that, hence the cap.
    int nDigits = Math.Min(nDecimals, 15);
    // The sign is decided on the rounded magnitude, so -0.001 with "0.00" gives "0.00", not
    // "-0.00".
    bool bNegative = dScaled < 0 && Math.Round(Math.Abs(dScaled), nDigits) != 0;
    // Digits come from the absolute value, and the sign goes in front of prefix, digits and
    // suffix: -1234.5 with "$#,##0.00" gives "-$1,234.50".
    string sNumber = Math.Abs(dScaled).ToString((bThousands ? "#,##0" : "0") + (nDigits > 0 ? "." + new string('0', nDigits) : ""), CultureInfo.InvariantCulture);
    // Optional digits are trimmed only when the pattern ends in "#". With "0.0#", 1.5 formats as
    // "1.50" and one zero is trimmed to give "1.5". With "0.##", 2 becomes "2.00", then "2",
    // dropping the bare point.
    if (nDecimals > 0 && sPattern.EndsWith("#", StringComparison.Ordinal) && sNumber.IndexOf('.') >= 0)
    {
      int nOptional = sPattern.Substring(nDot + 1).Count(c => c == '#' || c == '?');
      for (int nTrim = 0; nTrim < nOptional && sNumber.EndsWith("0", StringComparison.Ordinal); nTrim++)
        sNumber = sNumber.Substring(0, sNumber.Length - 1);
      if (sNumber.EndsWith(".", StringComparison.Ordinal))
        sNumber = sNumber.Substring(0, sNumber.Length - 1);
    } // if

    string sResult = Prefix.ToString() + sNumber + Suffix.ToString();
    if (!bNegative)
      return sResult;
    string sFormat = Style.NumberFormat;
    // Parentheses are chosen from the whole format code, not just the first section. A code with
    // "_(" therefore wraps negatives even though only its first section is applied.
    if (sFormat.IndexOf(";(", StringComparison.Ordinal) >= 0 || sFormat.IndexOf(";\\(", StringComparison.Ordinal) >= 0 || sFormat.IndexOf("_(", StringComparison.Ordinal) >= 0)
      return "(" + sResult + ")";
    return "-" + sResult;
  } // FormatNumber

  /// <summary>
  /// Excel-like General format: up to ten significant digits, scientific
  /// notation for very large or very small magnitudes.
  /// </summary>
  private static string FormatGeneral(double dValue)
  {
    if (dValue == 0)
      return "0";
    double dAbs = Math.Abs(dValue);
    // From 1e11 upward, or below 1e-9, the value goes scientific: 123456789012 prints
    // "1.23457E+11".
    if (dAbs >= 1e11 || dAbs < 1e-9)
      return dValue.ToString("0.#####E+00", CultureInfo.InvariantCulture);
    string sText = dValue.ToString("G10", CultureInfo.InvariantCulture);
    // G10 still uses exponent form for integers from 1e10 and for small fractions, so such results
    // are rewritten positionally. 12345678901 prints "12345678901" and 0.00001234 prints
    // "0.00001234".
    if (sText.IndexOf('E') >= 0)
      sText = dAbs >= 1 ? dValue.ToString("0", CultureInfo.InvariantCulture) : dValue.ToString("0.##########", CultureInfo.InvariantCulture);
    return sText;
  } // FormatGeneral

  /// <summary>
  /// Formats a date serial (1900 or 1904 date base) as M/d/yyyy or d-MMM-yy
  /// and/or H:mm or h:mm AM/PM, depending on which parts the format code
  /// contains. Out-of-range serials fall back to General.
  /// </summary>
  private static string FormatDate(double dSerial, string sCode, bool bDate1904)
  {
    // Negative serials and serials above 2958465 print as General numbers, and FromOADate failures
    // fall back the same way.
    if (dSerial < 0 || dSerial > 2958465)
      return FormatGeneral(dSerial);
    DateTime Date;
    try
    {
      // The 1904 date base lies 1462 days after the 1900 base, so its serials are shifted onto the
      // OLE automation scale.
      double dOaDate = bDate1904 ? dSerial + 1462 : dSerial;
      // From serial 61 on, the two numberings agree; below it the OA value is one higher.
      if (!bDate1904 && dSerial < 61)
        dOaDate = dSerial + 1; // serials before Excel's fictitious 29 Feb 1900
      Date = DateTime.FromOADate(dOaDate);
    }
    catch (ArgumentException)
    {
      return FormatGeneral(dSerial);
    }
    string sLower = FirstSection(sCode).ToLowerInvariant();
    // Time is recognised by h, or by s together with a colon, because m alone could mean month or
    // minute. Output uses fixed patterns only: 0.75 with "h:mm AM/PM" prints "6:00 PM", and with
    // "hh:mm" it prints "18:00".
    bool bHasTime = sLower.IndexOf('h') >= 0 || (sLower.IndexOf('s') >= 0 && sLower.IndexOf(':') >= 0);
    bool bHasDate = sLower.IndexOf('d') >= 0 || sLower.IndexOf('y') >= 0;
    bool bMonthName = sLower.IndexOf("mmm", StringComparison.Ordinal) >= 0;
    bool bAmPm = sLower.IndexOf("am/pm", StringComparison.Ordinal) >= 0 || sLower.IndexOf("a/p", StringComparison.Ordinal) >= 0;
    string sDate = bMonthName ? Date.ToString("d-MMM-yy", CultureInfo.InvariantCulture) : Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
    string sTime = bAmPm ? Date.ToString("h:mm tt", CultureInfo.InvariantCulture) : Date.ToString("H:mm", CultureInfo.InvariantCulture);
    if (bHasTime && bHasDate)
      return sDate + " " + sTime;
    if (bHasTime)
      return sTime;
    return sDate;
  } // FormatDate

  // ----------------------------------------------------------------------
  // Archive package access
  // ----------------------------------------------------------------------

  /// <summary>
  /// A relationship by its id within one workbook/worksheet part; TargetPath
  /// is the resolved in-archive part path for internal relationships.
  /// </summary>
  private sealed class Relationship
  {
    public string Type;
    public string TargetPath;
  } // Relationship

  /// <summary>
  /// Read-only .xlsx (ZIP/OPC) package accessed entry-by-entry with
  /// XmlReader. Package part names are matched case-insensitively.
  /// </summary>
  private sealed class XlsxPackage : IDisposable
  {
    private readonly MemoryStream _stream;
    private readonly ZipArchive _zip;
    private readonly Dictionary<string, ZipArchiveEntry> _entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Dictionary<string, Relationship>> _relationships = new Dictionary<string, Dictionary<string, Relationship>>(StringComparer.OrdinalIgnoreCase);

    public string MainPartPath { get; private set; }

    private XlsxPackage(byte[] Bytes)
    {
      _stream = new MemoryStream(Bytes, false);
      try
      {
        // leaveOpen is true, so the archive leaves the stream alone and Dispose releases both. If
        // the archive cannot be opened, the stream is disposed right here.
        _zip = new ZipArchive(_stream, ZipArchiveMode.Read, true);
      }
      catch
      {
        _stream.Dispose();
        throw;
      }
      foreach (ZipArchiveEntry Entry in _zip.Entries)
      {
        // Names are normalised to forward slashes with no leading slash. Among names equal apart
        // from case, the first entry wins.
        string sKey = Entry.FullName.Replace('\\', '/').TrimStart('/');
        if (!_entries.ContainsKey(sKey))
          _entries[sKey] = Entry;
      } // foreach
    } // XlsxPackage

    public void Dispose()
    {
      _zip.Dispose();
      _stream.Dispose();
    } // Dispose

    /// <summary>
    /// Opens the package and resolves the main workbook part through the root
    /// relationships. Returns null and fills sError on error.
    /// </summary>
    public static XlsxPackage Open(byte[] Bytes, out string sError)
    {
      sError = "";
      XlsxPackage Package;
      try
      {
        Package = new XlsxPackage(Bytes);
      }
      catch (Exception Ex)
      {
        sError = "The Excel workbook is not a readable ZIP package: " + Ex.Message;
        return null;
      }
      // An empty source path selects the root relationships part. If that names no office
      // document, the conventional path is tried, and either way the part must exist.
      string sMainPart = Package.FindRelatedPart("", "/officeDocument") ?? "xl/workbook.xml";
      if (!Package._entries.ContainsKey(sMainPart))
      {
        Package.Dispose();
        sError = "The Excel workbook has no workbook part.";
        return null;
      }
      Package.MainPartPath = sMainPart;
      return Package;
    } // Open

    /// <summary>
    /// Returns the raw bytes of a named part, or null if the part is missing
    /// or too large to read safely.
    /// </summary>
    public byte[] ReadPartBytes(string sPartPath)
    {
      ZipArchiveEntry Entry;
      if (string.IsNullOrEmpty(sPartPath) || !_entries.TryGetValue(sPartPath, out Entry))
        return null;
      // Entry.Length is the size the archive declares. The read loop enforces the same limit on
      // the bytes actually inflated, so an understated size cannot get past it.
      if (Entry.Length > MAX_XML_PART_BYTES)
        return null; // oversized part; treated as unreadable rather than truncated
      try
      {
        using (Stream PartStream = Entry.Open())
        using (MemoryStream Buffer = new MemoryStream())
        {
          byte[] aChunk = new byte[81920];
          int nRead;
          while ((nRead = PartStream.Read(aChunk, 0, aChunk.Length)) > 0)
          {
            if (Buffer.Length + nRead > MAX_XML_PART_BYTES)
              return null;
            Buffer.Write(aChunk, 0, nRead);
          } // while
          return Buffer.ToArray();
        } // using
      }
      catch (InvalidDataException) { return null; } // corrupt compressed data
      catch (IOException) { return null; }
      catch (NotSupportedException) { return null; }
    } // ReadPartBytes

    /// <summary>
    /// Opens an XmlReader over a part with DTD processing and external
    /// entities disabled (null XmlResolver), so hostile parts cannot define
    /// entities or be used for XXE/XML-bomb attacks. Returns null if the part
    /// is missing or too large.
    /// </summary>
    public XmlReader OpenXmlReader(string sPartPath)
    {
      byte[] Bytes = ReadPartBytes(sPartPath);
      if (Bytes == null)
        return null;
      XmlReaderSettings Settings = new XmlReaderSettings();
      Settings.DtdProcessing = DtdProcessing.Prohibit;
      Settings.XmlResolver = null;
      Settings.IgnoreComments = true;
      Settings.IgnoreProcessingInstructions = true;
      // Whitespace-only text nodes are kept, so a string made only of spaces is not lost.
      Settings.IgnoreWhitespace = false;
      // Disposing the reader also disposes its MemoryStream.
      Settings.CloseInput = true;
      return XmlReader.Create(new MemoryStream(Bytes), Settings);
    } // OpenXmlReader

    /// <summary>
    /// Loads a part as XDocument with the same DTD/XXE prohibition (for the
    /// small, structured workbook/styles/theme/relationship parts only).
    /// Returns null on error.
    /// </summary>
    public XDocument ReadXmlPart(string sPartPath)
    {
      try
      {
        using (XmlReader Reader = OpenXmlReader(sPartPath))
        {
          if (Reader == null)
            return null;
          return XDocument.Load(Reader, LoadOptions.PreserveWhitespace);
        } // using
      }
      catch (XmlException)
      {
        return null;
      }
    } // ReadXmlPart

    /// <summary>
    /// Relationships of a part (e.g. the workbook's _rels/workbook.xml.rels),
    /// keyed by relationship id, with internal targets resolved against the
    /// part's location. Cached per source part.
    /// </summary>
    public Dictionary<string, Relationship> GetRelationships(string sPartPath)
    {
      Dictionary<string, Relationship> RelationshipMap;
      // A missing relationships part is cached as an empty map, so it is looked up only once.
      if (_relationships.TryGetValue(sPartPath, out RelationshipMap))
        return RelationshipMap;
      RelationshipMap = new Dictionary<string, Relationship>(StringComparer.Ordinal);
      string sRelsPath = RelationshipsPartPath(sPartPath);
      XDocument Rels = ReadXmlPart(sRelsPath);
      if (Rels != null && Rels.Root != null)
      {
        foreach (XElement Element in Kids(Rels.Root, "Relationship"))
        {
          string sId = Attr(Element, "Id");
          // For duplicate ids the first wins. External targets keep a null path, so
          // FindRelatedPart and sheet lookup never follow them.
          if (string.IsNullOrEmpty(sId) || RelationshipMap.ContainsKey(sId))
            continue;
          bool bExternal = string.Equals(Attr(Element, "TargetMode"), "External", StringComparison.OrdinalIgnoreCase);
          RelationshipMap[sId] = new Relationship
          {
            Type = Attr(Element, "Type") ?? "",
            TargetPath = bExternal ? null : ResolveTarget(sPartPath, Attr(Element, "Target"))
          };
        } // foreach
      } // if
      _relationships[sPartPath] = RelationshipMap;
      return RelationshipMap;
    } // GetRelationships

    /// <summary>
    /// Resolved path of the first internal relationship of a part whose type
    /// ends with the given suffix (for example "/styles"), or null.
    /// </summary>
    public string FindRelatedPart(string sPartPath, string sTypeSuffix)
    {
      foreach (KeyValuePair<string, Relationship> Pair in GetRelationships(sPartPath))
        if (Pair.Value.TargetPath != null && Pair.Value.Type.EndsWith(sTypeSuffix, StringComparison.OrdinalIgnoreCase))
          return Pair.Value.TargetPath;
      return null;
    } // FindRelatedPart

    /// <summary>
    /// Relationships part path of any part: "xl/_rels/file.rels", with the
    /// package root being "_rels/.rels".
    /// </summary>
    private static string RelationshipsPartPath(string sPartPath)
    {
      if (string.IsNullOrEmpty(sPartPath))
        return "_rels/.rels";
      int nSlash = sPartPath.LastIndexOf('/');
      string sFolder = nSlash >= 0 ? sPartPath.Substring(0, nSlash + 1) : "";
      string sName = nSlash >= 0 ? sPartPath.Substring(nSlash + 1) : sPartPath;
      // For example, "xl/workbook.xml" maps to "xl/_rels/workbook.xml.rels".
      return sFolder + "_rels/" + sName + ".rels";
    } // RelationshipsPartPath

    /// <summary>
    /// Resolves a possibly relative relationship Target (resolved against the
    /// source part's folder) to a normalized package part path, or null for
    /// an empty target. Backslashes, leading slashes, "." and ".." segments
    /// are normalized.
    /// </summary>
    private static string ResolveTarget(string sSourcePartPath, string sTarget)
    {
      if (string.IsNullOrEmpty(sTarget))
        return null;
      try
      {
        // Targets are percent-decoded first, so "sheet%201.xml" names "sheet 1.xml".
        sTarget = Uri.UnescapeDataString(sTarget);
      }
      catch (UriFormatException) { } // keep the raw target
      sTarget = sTarget.Replace('\\', '/');
      string sCombined;
      // A leading slash makes the target package-absolute; the split below drops the empty segment
      // it leaves.
      if (sTarget.StartsWith("/", StringComparison.Ordinal))
        sCombined = sTarget;
      else
      {
        int nSlash = (sSourcePartPath ?? "").LastIndexOf('/');
        sCombined = (nSlash >= 0 ? sSourcePartPath.Substring(0, nSlash + 1) : "") + sTarget;
      } // else
      List<string> Segments = new List<string>();
      foreach (string sSegment in sCombined.Split('/'))
      {
        if (sSegment.Length == 0 || sSegment == ".")
          continue;
        // A ".." above the root is dropped, so the result never climbs above the package root.
        // From "xl/workbook.xml", "worksheets/sheet1.xml" gives "xl/worksheets/sheet1.xml" and
        // "../../x.xml" gives "x.xml".
        if (sSegment == "..")
        {
          if (Segments.Count > 0)
            Segments.RemoveAt(Segments.Count - 1);
        } // if
        else
          Segments.Add(sSegment);
      } // foreach
      return string.Join("/", Segments);
    } // ResolveTarget
  } // XlsxPackage

  /// <summary>
  /// A sheet reference from the workbook: display name, part path and hidden
  /// flag (state hidden/veryHidden).
  /// </summary>
  private sealed class SheetRef
  {
    public string Name;
    public string Path;
    public bool Hidden;
  } // SheetRef

  /// <summary>
  /// The workbook part: date base and ordered list of sheet references.
  /// </summary>
  private sealed class Workbook
  {
    public readonly List<SheetRef> Sheets = new List<SheetRef>();
    public bool Date1904;
    public string SharedStringsPath;

    public static Workbook Read(XlsxPackage Package, out string sError)
    {
      sError = "";
      XDocument Packaged = Package.ReadXmlPart(Package.MainPartPath);
      if (Packaged == null || Packaged.Root == null)
      {
        sError = "The Excel workbook part could not be read.";
        return null;
      }
      Workbook Book = new Workbook();
      XElement WorkbookPr = Kid(Packaged.Root, "workbookPr");
      Book.Date1904 = WorkbookPr != null && AttrBool(Attr(WorkbookPr, "date1904"));
      Book.SharedStringsPath = Package.FindRelatedPart(Package.MainPartPath, "/sharedStrings");
      Dictionary<string, Relationship> Rels = Package.GetRelationships(Package.MainPartPath);
      foreach (XElement SheetElement in Kids(Kid(Packaged.Root, "sheets"), "sheet"))
      {
        // Matched by local name, so this reads the id in the relationships namespace.
        string sRelationshipId = Attr(SheetElement, "id");
        Relationship Rel;
        if (string.IsNullOrEmpty(sRelationshipId) || !Rels.TryGetValue(sRelationshipId, out Rel) || Rel.TargetPath == null)
          continue;
        // Only worksheet relationships are kept. Other sheet kinds are left out, and a workbook
        // holding nothing else fails below.
        if (!Rel.Type.EndsWith("/worksheet", StringComparison.OrdinalIgnoreCase))
          continue;
        string sState = Attr(SheetElement, "state");
        Book.Sheets.Add(new SheetRef
        {
          Name = Attr(SheetElement, "name") ?? "",
          Path = Rel.TargetPath,
          Hidden = string.Equals(sState, "hidden", StringComparison.OrdinalIgnoreCase) || string.Equals(sState, "veryHidden", StringComparison.OrdinalIgnoreCase)
        });
      } // foreach
      if (Book.Sheets.Count == 0)
      {
        sError = "The Excel workbook has no worksheets.";
        return null;
      }
      return Book;
    } // Read
  } // Workbook

  /// <summary>
  /// Resolved style of one cellXfs entry: number format code (built-in ids
  /// mapped in, unknown built-ins staying General), date flag, font
  /// bold/italic/size, solid fill background and horizontal alignment;
  /// missing parts degrade to General/normal/no fill.
  /// </summary>
  private sealed class CellStyle
  {
    public string NumberFormat = "General";
    public bool IsDate;
    public bool Bold;
    public bool Italic;
    public double FontPoints = 11;
    public Color? Fill;
    public string Horizontal = "general"; // left, right, center, centerContinuous, general, fill, justify, distributed
  } // CellStyle

  /// <summary>
  /// styles.xml parts of a workbook indexed by cellXfs: resolved number format
  /// (built-in ids mapped in), date detection, fonts, solid fills and
  /// alignment. Built-in number formats not listed stay General. A missing
  /// or unreadable styles part degrades to General/normal/no fill styles.
  /// </summary>
  private sealed class Styles
  {
    public bool Date1904;
    public readonly List<CellStyle> CellXfs = new List<CellStyle>();
    /// <summary>
    /// Shared by every missing or out-of-range style index, so it must never be modified.
    /// </summary>
    private static readonly CellStyle DefaultStyle = new CellStyle();

    public CellStyle Get(int nStyle)
    {
      return nStyle >= 0 && nStyle < CellXfs.Count ? CellXfs[nStyle] : DefaultStyle;
    } // Get

    private static readonly Dictionary<int, string> BuiltInFormats = new Dictionary<int, string>
    {
      { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
      { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" },
      { 37, "#,##0" }, { 38, "#,##0" }, { 39, "#,##0.00" }, { 40, "#,##0.00" },
      { 41, "#,##0" }, { 42, "$#,##0" }, { 43, "#,##0.00" }, { 44, "$#,##0.00" },
      { 48, "##0.0E+0" }
    };

    public static Styles Load(XlsxPackage Package, bool bDate1904)
    {
      Styles Style = new Styles { Date1904 = bDate1904 };
      try
      {
        XDocument StylesPart = Package.ReadXmlPart(Package.FindRelatedPart(Package.MainPartPath, "/styles"));
        if (StylesPart == null || StylesPart.Root == null)
          return Style;
        Color[] aTheme = LoadTheme(Package);
        // numFmts: custom format codes by id.
        Dictionary<int, string> CustomFormats = new Dictionary<int, string>();
        foreach (XElement NumFmt in Kids(Kid(StylesPart.Root, "numFmts"), "numFmt"))
        {
          int? nId = AttrInt(NumFmt, "numFmtId");
          string sCode = Attr(NumFmt, "formatCode");
          if (nId != null && sCode != null)
            CustomFormats[nId.Value] = sCode;
        } // foreach

        List<XElement> FontList = Kids(Kid(StylesPart.Root, "fonts"), "font").ToList();
        List<XElement> FillList = Kids(Kid(StylesPart.Root, "fills"), "fill").ToList();

        foreach (XElement Xf in Kids(Kid(StylesPart.Root, "cellXfs"), "xf"))
        {
          CellStyle OutStyle = new CellStyle();
          // Without a numFmtId the style is General (id 0).
          int nId = AttrInt(Xf, "numFmtId") ?? 0;
          string sCode;
          // A custom code wins over a built-in id with the same number.
          if (CustomFormats.TryGetValue(nId, out sCode))
          {
            OutStyle.NumberFormat = sCode;
            OutStyle.IsDate = IsDateFormat(sCode);
          } // if
          else if ((nId >= 14 && nId <= 22) || (nId >= 45 && nId <= 47))
          {
            OutStyle.IsDate = true;
            // Built-in date ids get codes carrying only the letters FormatDate looks at. Id 14 is
            // a date, 22 is date and time, and 18 to 21 and 45 to 47 are a time. Ids 15 to 17 are
            // a date with month name.
            OutStyle.NumberFormat = nId == 14 ? "m/d/yyyy" : (nId >= 45 ? "h:mm" : (nId >= 18 && nId <= 21 ? "h:mm" : nId == 22 ? "m/d/yyyy h:mm" : "d-mmm-yy"));
          } // else if
          else if (BuiltInFormats.TryGetValue(nId, out sCode))
            OutStyle.NumberFormat = sCode;

          int? nFontId = AttrInt(Xf, "fontId");
          if (nFontId != null && nFontId.Value >= 0 && nFontId.Value < FontList.Count)
          {
            XElement Font = FontList[nFontId.Value];
            // A b or i element without val switches the style on; val "0" switches it off.
            OutStyle.Bold = Kid(Font, "b") != null && AttrBoolDefaultTrue(Kid(Font, "b"));
            OutStyle.Italic = Kid(Font, "i") != null && AttrBoolDefaultTrue(Kid(Font, "i"));
            double? dSize = AttrDouble(Kid(Font, "sz"), "val");
            // Sizes outside 0 to 400 points keep the 11-point default.
            if (dSize != null && dSize.Value > 0 && dSize.Value < 400)
              OutStyle.FontPoints = dSize.Value;
          } // if

          int? nFillId = AttrInt(Xf, "fillId");
          if (nFillId != null && nFillId.Value >= 0 && nFillId.Value < FillList.Count)
          {
            XElement PatternFill = Kid(FillList[nFillId.Value], "patternFill");
            // Only solid pattern fills paint, using their fgColor. Other fill kinds leave the cell
            // unfilled.
            if (PatternFill != null && string.Equals(Attr(PatternFill, "patternType"), "solid", StringComparison.OrdinalIgnoreCase))
              OutStyle.Fill = ParseColor(Kid(PatternFill, "fgColor"), aTheme);
          } // if

          XElement Alignment = Kid(Xf, "alignment");
          if (Alignment != null && Attr(Alignment, "horizontal") != null)
            OutStyle.Horizontal = Attr(Alignment, "horizontal");

          Style.CellXfs.Add(OutStyle);
        } // foreach
      }
      catch (Exception Ex) { var M = Ex.Message; } // styles are optional; keep General defaults
      return Style;
    } // Load

    private static bool AttrBoolDefaultTrue(XElement Element)
    {
      string sValue = Attr(Element, "val");
      return sValue == null || AttrBool(sValue);
    } // AttrBoolDefaultTrue

    /// <summary>
    /// The theme part's colors in the theme order lt1, dk1, lt2, dk2,
    /// accent1-6; falls back to the standard Office palette.
    /// </summary>
    private static Color[] LoadTheme(XlsxPackage Package)
    {
      // Array positions are the theme index used by ParseColor. A slot that is missing or
      // unparsable in the theme keeps its default.
      Color[] aDefaults = new[]
      {
        Color.White, Color.Black, Color.FromArgb(231, 230, 230), Color.FromArgb(68, 84, 106),
        Color.FromArgb(68, 114, 196), Color.FromArgb(237, 125, 49), Color.FromArgb(165, 165, 165), Color.FromArgb(255, 192, 0),
        Color.FromArgb(91, 155, 213), Color.FromArgb(112, 173, 71)
      };
      try
      {
        XDocument Theme = Package.ReadXmlPart(Package.FindRelatedPart(Package.MainPartPath, "/theme"));
        if (Theme == null || Theme.Root == null)
          return aDefaults;
        XElement ColorScheme = Theme.Descendants().FirstOrDefault(e => e.Name.LocalName == "clrScheme");
        if (ColorScheme == null)
          return aDefaults;
        string[] aNames = { "lt1", "dk1", "lt2", "dk2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6" };
        for (int nIndex = 0; nIndex < aNames.Length; nIndex++)
        {
          XElement Slot = Kid(ColorScheme, aNames[nIndex]);
          XElement ColorElement = Slot == null ? null : Slot.Elements().FirstOrDefault();
          if (ColorElement == null)
            continue;
          string sHex = Attr(ColorElement, "val");
          // System colors carry their last computed value in lastClr.
          if (ColorElement.Name.LocalName == "sysClr")
            sHex = Attr(ColorElement, "lastClr");
          Color? Parsed = ParseHex(sHex);
          if (Parsed != null)
            aDefaults[nIndex] = Parsed.Value;
        } // for
      }
      catch (Exception Ex) { var M = Ex.Message; } // theme is optional
      return aDefaults;
    } // LoadTheme

    /// <summary>
    /// Parses a 6-digit ("RRGGBB") hex color, ignoring an alpha prefix; null
    /// on missing or malformed input.
    /// </summary>
    private static Color? ParseHex(string sHex)
    {
      if (string.IsNullOrEmpty(sHex))
        return null;
      // An eight-digit value is taken as AARRGGBB, and its alpha pair is dropped.
      if (sHex.Length == 8)
        sHex = sHex.Substring(2);
      int nRgb;
      if (sHex.Length != 6 || !int.TryParse(sHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nRgb))
        return null;
      return Color.FromArgb((nRgb >> 16) & 0xFF, (nRgb >> 8) & 0xFF, nRgb & 0xFF);
    } // ParseHex

    /// <summary>
    /// Resolves a color element (rgb= absolute color, theme= theme index,
    /// indexed= small palette subset, each with optional tint) to an RGB
    /// Color; null if unresolvable.
    /// </summary>
    private static Color? ParseColor(XElement Element, Color[] Theme)
    {
      if (Element == null)
        return null;
      Color? ResolvedColor = null;
      string sRgb = Attr(Element, "rgb");
      int? nTheme = AttrInt(Element, "theme");
      int? nIndexed = AttrInt(Element, "indexed");
      // rgb wins over theme, and theme over indexed; only indexed values 0 to 7 resolve.
      if (sRgb != null)
        ResolvedColor = ParseHex(sRgb);
      else if (nTheme != null && nTheme.Value >= 0 && nTheme.Value < Theme.Length)
        ResolvedColor = Theme[nTheme.Value];
      else if (nIndexed != null)
      {
        Color[] aPalette = { Color.Black, Color.White, Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Magenta, Color.Cyan };
        if (nIndexed.Value >= 0 && nIndexed.Value < aPalette.Length)
          ResolvedColor = aPalette[nIndexed.Value];
      } // else if
      if (ResolvedColor == null)
        return null;
      double? dTint = AttrDouble(Element, "tint");
      if (dTint != null && dTint.Value != 0)
      {
        double dFactor = Math.Max(-1.0, Math.Min(1.0, dTint.Value));
        Color Base = ResolvedColor.Value;
        // A negative tint darkens toward black and a positive one lightens toward white. A channel
        // of 200 with tint 0.5 gives 227.5, rounded to even 228; with -0.25 it gives 150.
        Func<int, int> Tint = v => (int) Math.Round(dFactor < 0 ? v * (1.0 + dFactor) : v + (255 - v) * dFactor);
        ResolvedColor = Color.FromArgb(Tint(Base.R), Tint(Base.G), Tint(Base.B));
      } // if
      return ResolvedColor;
    } // ParseColor

    private static bool IsDateFormat(string sCode)
    {
      string sSection = FirstSection(sCode);
      if (sSection.Trim().Equals("General", StringComparison.OrdinalIgnoreCase))
        return false;
      bool bInQuotes = false;
      bool bInBracket = false;
      for (int nPos = 0; nPos < sSection.Length; nPos++)
      {
        char cChar = sSection[nPos];
        // The operand is skipped, so the letter in "\d" does not count.
        if (cChar == '\\' || cChar == '_' || cChar == '*')
        {
          nPos++; // next char is a literal/column-fill operand
          continue;
        } // if
        if (cChar == '"')
        {
          bInQuotes = !bInQuotes;
          continue;
        } // if
        if (!bInQuotes && cChar == '[')
        {
          bInBracket = true;
          continue;
        } // if
        if (!bInQuotes && cChar == ']')
        {
          bInBracket = false;
          continue;
        } // if
        if (bInQuotes || bInBracket)
          continue;
        // Any y, m, d, h or s outside quotes and brackets marks a date, so "[Red]0.00" and 0"d"
        // stay numeric.
        if ("ymdhsYMDHS".IndexOf(cChar) >= 0)
          return true;
      } // for
      return false;
    } // IsDateFormat
  } // Styles

  // ----------------------------------------------------------------------
  // Worksheet model + parser
  // ----------------------------------------------------------------------

  /// <summary>
  /// One worksheet cell: 1-based position, resolved text (shared string,
  /// inline string or formatted number), whether the value is numeric (for
  /// alignment) and the resolved cell style.
  /// </summary>
  private sealed class Cell
  {
    public int Row;
    public int Col;
    public string Text;
    public bool IsNumber;
    public bool IsCentered;         // logical TRUE/FALSE and error values are centered when unstyled
    public CellStyle Style;
    public int SharedIndex = -1;    // >= 0 resolves Text from the shared-string table
  } // Cell

  /// <summary>A column width element: 1-based column range, width in points and hidden flag.</summary>
  private sealed class ColumnRange
  {
    public int Min;
    public int Max;
    public double Points;
    public bool Hidden;
  }

  /// <summary>
  /// A worksheet: cells keyed by (row,col), column widths, row heights, merged
  /// ranges, defaults and extent. Cell text is the cached value only; numbers
  /// are formatted with their cell number format, nothing is recalculated.
  /// </summary>
  private sealed class Worksheet
  {
    public readonly Dictionary<long, Cell> Cells = new Dictionary<long, Cell>();
    public readonly List<ColumnRange> Columns = new List<ColumnRange>();
    public readonly Dictionary<int, double> RowPoints = new Dictionary<int, double>();
    public readonly HashSet<int> HiddenRows = new HashSet<int>();
    public readonly List<int[]> Merges = new List<int[]>(); // rowStart, colStart, rowEnd, colEnd (1-based)
    public double DefaultColumnPoints = 48;
    public double DefaultRowPoints = 15;
    public int MaxRow;
    public int MaxCol;
    public bool ShowGridLines = true;

    /// <summary>
    /// Key packs row and column into one long as row × 20000 + col. Columns never exceed 16384, so
    /// distinct cells never collide: C5 gives 5 × 20000 + 3 = 100003. The long keeps rows up to
    /// 1048576 (about 2.1e10) from overflowing an int.
    /// </summary>
    public static long Key(int nRow, int nCol) { return ((long) nRow * 20000L) + nCol; }

    public double ColumnWidth(int nCol)
    {
      // For overlapping col elements the first listed range wins, and hidden columns are zero
      // wide.
      foreach (ColumnRange Range in Columns)
        if (nCol >= Range.Min && nCol <= Range.Max)
          return Range.Hidden ? 0 : Range.Points;
      return DefaultColumnPoints;
    } // ColumnWidth

    public double RowHeight(int nRow)
    {
      // A hidden row is zero high whatever its ht.
      if (HiddenRows.Contains(nRow))
        return 0;
      double dHeight;
      return RowPoints.TryGetValue(nRow, out dHeight) ? dHeight : DefaultRowPoints;
    } // RowHeight

    /// <summary>
    /// Reads one worksheet part: grid line setting, default row height and
    /// column width from sheetFormatPr, column width elements, row elements
    /// with c cell elements, and the merge ranges, bounded by the caller's
    /// limits.
    /// </summary>
    public static Worksheet Read(XlsxPackage Package, string sPartPath, Styles Style, int nMaxRows, int nMaxCols, int nMaxCells)
    {
      Worksheet Sheet = new Worksheet();
      try
      {
        using (XmlReader Reader = Package.OpenXmlReader(sPartPath))
        {
          if (Reader == null)
            return null;
          int nPreviousRow = 0;
          while (Reader.Read())
          {
            if (Reader.NodeType != XmlNodeType.Element)
              continue;
            // When ReadRow skips a row, its c and v children are left to this loop. None of those
            // names has a case here, so they pass through without being stored.
            switch (Reader.LocalName)
            {
              case "sheetView":
                if (Reader.GetAttribute("showGridLines") != null)
                  Sheet.ShowGridLines = AttrBool(Reader.GetAttribute("showGridLines"));
                break;
              case "sheetFormatPr":
                ReadSheetFormat(Reader, Sheet);
                break;
              case "col":
                ReadColumn(Reader, Sheet);
                break;
              case "row":
                nPreviousRow = ReadRow(Reader, Sheet, Style, nPreviousRow, nMaxRows, nMaxCols, nMaxCells);
                break;
              case "mergeCell":
                ReadMerge(Reader, Sheet);
                break;
            } // switch
          } // while
        } // using
      }
      catch (XmlException)
      {
        return null;
      }
      return Sheet;
    } // Read

    private static void ReadSheetFormat(XmlReader Reader, Worksheet Sheet)
    {
      double dValue;
      string sHeight = Reader.GetAttribute("defaultRowHeight");
      // defaultRowHeight is already in points. defaultColWidth is in width units and converted, so
      // 8.43 units become about 44.26 points.
      if (sHeight != null && double.TryParse(sHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) && dValue > 0 && dValue < 1000)
        Sheet.DefaultRowPoints = dValue;
      string sWidth = Reader.GetAttribute("defaultColWidth");
      if (sWidth != null && double.TryParse(sWidth, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) && dValue > 0 && dValue < 1000)
        Sheet.DefaultColumnPoints = dValue * POINTS_PER_WIDTH_UNIT;
    } // ReadSheetFormat

    private static void ReadColumn(XmlReader Reader, Worksheet Sheet)
    {
      int nMin, nMax;
      if (!int.TryParse(Reader.GetAttribute("min"), NumberStyles.Integer, CultureInfo.InvariantCulture, out nMin) ||
          !int.TryParse(Reader.GetAttribute("max"), NumberStyles.Integer, CultureInfo.InvariantCulture, out nMax))
        return;
      bool bHidden = AttrBool(Reader.GetAttribute("hidden"));
      double dWidthUnits;
      double dPoints = Sheet.DefaultColumnPoints;
      // A col without a width takes the default read so far, so it depends on sheetFormatPr having
      // come first.
      if (double.TryParse(Reader.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out dWidthUnits) && dWidthUnits >= 0 && dWidthUnits < 1000)
        dPoints = dWidthUnits * POINTS_PER_WIDTH_UNIT;
      // Column elements beyond 2000 are ignored, as merges beyond 5000 are below.
      if (Sheet.Columns.Count < 2000) // guard against absurd column-range repetition
        Sheet.Columns.Add(new ColumnRange { Min = nMin, Max = nMax, Points = dPoints, Hidden = bHidden });
    } // ReadColumn

    private static void ReadMerge(XmlReader Reader, Worksheet Sheet)
    {
      string sRef = Reader.GetAttribute("ref");
      if (string.IsNullOrEmpty(sRef) || Sheet.Merges.Count >= 5000)
        return;
      string[] aParts = sRef.Split(':');
      int nRowStart, nColStart, nRowEnd, nColEnd;
      if (aParts.Length == 2 && TryParseCellRef(aParts[0], out nRowStart, out nColStart) && TryParseCellRef(aParts[1], out nRowEnd, out nColEnd) && nRowEnd >= nRowStart && nColEnd >= nColStart)
        Sheet.Merges.Add(new[] { nRowStart, nColStart, nRowEnd, nColEnd });
    } // ReadMerge

    /// <summary>
    /// Reads a row element: its height and hidden flag, then its c cells.
    /// Rows or cells beyond the limits are skipped. Returns the row number
    /// actually used (for implied positions when the r attribute is missing).
    /// </summary>
    private static int ReadRow(XmlReader Reader, Worksheet Sheet, Styles Style, int nPreviousRow, int nMaxRows, int nMaxCols, int nMaxCells)
    {
      int nRow;
      // A missing, unparsable or non-positive r means one past the previous row.
      if (!int.TryParse(Reader.GetAttribute("r"), NumberStyles.Integer, CultureInfo.InvariantCulture, out nRow) || nRow < 1)
        nRow = nPreviousRow + 1;
      double dHeight;
      // Heights and hidden flags are kept only for rows within the limit, and a hidden row's ht is
      // ignored.
      if (nRow <= nMaxRows)
      {
        if (AttrBool(Reader.GetAttribute("hidden")))
          Sheet.HiddenRows.Add(nRow);
        else if (double.TryParse(Reader.GetAttribute("ht"), NumberStyles.Float, CultureInfo.InvariantCulture, out dHeight) && dHeight >= 0 && dHeight < 1000)
          Sheet.RowPoints[nRow] = dHeight;
      } // if
      // The cell budget is checked only when a row starts. The last row read may therefore push
      // Cells.Count past nMaxCells by up to that row's cells, which is at most nMaxCols. Callers
      // must tolerate the overshoot, so ToPlainText can see a negative remainder.
      if (nRow > nMaxRows || Sheet.Cells.Count >= nMaxCells)
        return nRow;
      if (Reader.IsEmptyElement)
        return nRow;
      int nPreviousCol = 0;
      using (XmlReader CellReader = Reader.ReadSubtree())
      {
        // ReadSubtree starts before the row element. This Read lands on it, so the loop sees only
        // its descendants.
        CellReader.Read(); // move to the row element itself
        while (CellReader.Read())
        {
          if (CellReader.NodeType != XmlNodeType.Element || CellReader.LocalName != "c")
            continue;
          // nPreviousCol advances even for cells beyond the column limit, so implied positions
          // after them stay correct.
          nPreviousCol = ReadCell(CellReader, Sheet, Style, nRow, nPreviousCol, nMaxCols);
        } // while
      } // using
      return nRow;
    } // ReadRow

    /// <summary>
    /// Reads one c cell element (reference, type, style index, value child)
    /// and stores the cell if within the column limit. Returns the column
    /// actually used (for implied positions when the r attribute is missing).
    /// </summary>
    private static int ReadCell(XmlReader Reader, Worksheet Sheet, Styles Style, int nRow, int nPreviousCol, int nMaxCols)
    {
      int nRowFromRef, nCol;
      // The row part of the reference is ignored; the cell always takes the row of its enclosing
      // row element. Without a usable r, the column is one past the previous cell's.
      if (!TryParseCellRef(Reader.GetAttribute("r"), out nRowFromRef, out nCol))
        nCol = nPreviousCol + 1;
      string sType = Reader.GetAttribute("t") ?? "n";
      int nStyle;
      // An absent or invalid s leaves nStyle at 0, the first cellXfs entry.
      int.TryParse(Reader.GetAttribute("s"), NumberStyles.Integer, CultureInfo.InvariantCulture, out nStyle);

      string sVText = null;
      string sInlineText = null;
      if (!Reader.IsEmptyElement)
      {
        using (XmlReader CellContent = Reader.ReadSubtree())
        {
          CellContent.Read(); // move to the c element itself
          while (CellContent.Read())
          {
            if (CellContent.NodeType != XmlNodeType.Element)
              continue;
            if (CellContent.LocalName == "v")
              sVText = CellContent.ReadElementContentAsString();
            else if (CellContent.LocalName == "is")
              sInlineText = SharedStringText(XNode.ReadFrom(CellContent) as XElement);
          } // while
        } // using
      } // if

      // The column limit is applied only after the cell's subtree has been consumed, so the reader
      // stays in step even for cells that are dropped.
      if (nCol < 1 || nCol > nMaxCols)
        return nCol;

      CellStyle CellFormat = Style.Get(nStyle);
      Cell FormattedCell = new Cell { Row = nRow, Col = nCol, Style = CellFormat };
      switch (sType)
      {
        case "s":
          int nSharedIndex;
          if (sVText != null && int.TryParse(sVText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nSharedIndex) && nSharedIndex >= 0)
            FormattedCell.SharedIndex = nSharedIndex; // resolved against the shared-string table later
          break;
        case "inlineStr":
          FormattedCell.Text = sInlineText ?? sVText;
          break;
        case "str":
        case "d":
          FormattedCell.Text = sVText;
          break;
        case "b":
          FormattedCell.Text = sVText == null ? null : (AttrBool(sVText.Trim()) ? "TRUE" : "FALSE");
          FormattedCell.IsCentered = true;
          break;
        case "e":
          FormattedCell.Text = sVText;
          FormattedCell.IsCentered = true;
          break;
        // A non-numeric v leaves Text null, but the cell is still stored. It counts toward the
        // budget and extends MaxRow and MaxCol.
        default: // n (and unknown types treated as numeric)
          double dNumber;
          if (sVText != null && double.TryParse(sVText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dNumber) && !double.IsNaN(dNumber) && !double.IsInfinity(dNumber))
          {
            FormattedCell.Text = FormatNumber(dNumber, CellFormat, Style.Date1904);
            FormattedCell.IsNumber = true;
          } // if
          break;
      } // switch
      // A later cell at the same position replaces the earlier one.
      Sheet.Cells[Key(nRow, nCol)] = FormattedCell;
      Sheet.MaxRow = Math.Max(Sheet.MaxRow, nRow);
      Sheet.MaxCol = Math.Max(Sheet.MaxCol, nCol);
      return nCol;
    } // ReadCell
  } // Worksheet

  // ----------------------------------------------------------------------
  // Shared strings (si for plain text, r runs for rich text)
  // ----------------------------------------------------------------------

  /// <summary>
  /// Text content of a shared-string (si) or inline-string (is) element:
  /// plain t content, or the concatenated r run text for rich-text strings;
  /// phonetic text outside t/r elements is ignored. Null for a missing item.
  /// </summary>
  private static string SharedStringText(XElement Item)
  {
    if (Item == null)
      return null;
    StringBuilder Buffer = new StringBuilder();
    foreach (XElement Child in Item.Elements())
    {
      if (Child.Name.LocalName == "t")
        Buffer.Append(Child.Value);
      else if (Child.Name.LocalName == "r")
        foreach (XElement Run in Kids(Child, "t"))
          Buffer.Append(Run.Value);
    } // foreach
    return Buffer.ToString();
  } // SharedStringText

  /// <summary>
  /// Resolves the text of every cell that references the shared-string table,
  /// reading only as many leading shared strings as needed (bounded).
  /// </summary>
  private static void ResolveSharedStrings(XlsxPackage Package, Workbook Book, List<Worksheet> Sheets, int nMaxStrings)
  {
    HashSet<int> aNeeded = new HashSet<int>();
    foreach (Worksheet Sheet in Sheets)
      foreach (Cell SheetCell in Sheet.Cells.Values)
        if (SheetCell.SharedIndex >= 0)
          aNeeded.Add(SheetCell.SharedIndex);
    if (aNeeded.Count == 0 || Book.SharedStringsPath == null)
      return;
    Dictionary<int, string> Resolved = new Dictionary<int, string>();
    try
    {
      using (XmlReader StringsReader = Package.OpenXmlReader(Book.SharedStringsPath))
      {
        if (StringsReader == null)
          return;
        int nIndex = 0;
        // Parsing stops after the highest index any cell needs, so the tail of a large table is
        // never read. Some indexes stay unresolved: those past the end of the table, or at or
        // beyond nMaxStrings. Their cells keep null text and drop out of both text output and
        // preview.
        int nMaxNeeded = aNeeded.Max();
        bool bMore = StringsReader.Read();
        while (bMore && nIndex <= nMaxNeeded && nIndex < nMaxStrings)
        {
          if (StringsReader.NodeType == XmlNodeType.Element && StringsReader.LocalName == "si")
          {
            // Both ReadFrom and Skip already leave the reader on the next node.
            if (aNeeded.Contains(nIndex))
              Resolved[nIndex] = SharedStringText(XNode.ReadFrom(StringsReader) as XElement);
            else
              StringsReader.Skip();
            // Every si counts toward the index, including empty and skipped ones, so nIndex always
            // equals the item's position in the table.
            nIndex++;
          } // if
          else
            bMore = StringsReader.Read();
        } // while
      } // using
    }
    catch (XmlException) { } // unreadable string table; remaining cells show empty text
    foreach (Worksheet Sheet in Sheets)
      foreach (Cell SheetCell in Sheet.Cells.Values)
      {
        string sResolved;
        if (SheetCell.SharedIndex >= 0 && Resolved.TryGetValue(SheetCell.SharedIndex, out sResolved))
          SheetCell.Text = sResolved;
      } // foreach
  } // ResolveSharedStrings

  // ----------------------------------------------------------------------
  // Plain text
  // ----------------------------------------------------------------------

  /// <summary>
  /// Appends the sheet's cells as plain text: one CRLF-terminated line per
  /// populated row, cells joined by tabs, text with TAB/CR/LF characters
  /// mapped to single spaces so the line structure stays intact.
  /// </summary>
  private static void AppendSheetText(StringBuilder sb, Worksheet Sheet)
  {
    // Cells with empty text are dropped before grouping, so rows without text produce no line and
    // blank rows collapse. Columns keep their positions: texts x and y in columns 2 and 4 give
    // "\tx\t\ty".
    foreach (IGrouping<int, Cell> Row in Sheet.Cells.Values.Where(c => !string.IsNullOrEmpty(c.Text)).GroupBy(c => c.Row).OrderBy(g => g.Key))
    {
      int nNextCol = 1;
      StringBuilder Line = new StringBuilder();
      foreach (Cell RowCell in Row.OrderBy(c => c.Col))
      {
        // nNextCol ends equal to the column just written, so the number of tabs between two cells
        // is their column difference.
        while (nNextCol < RowCell.Col)
        {
          Line.Append('\t');
          nNextCol++;
        } // while
        Line.Append(RowCell.Text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' '));
      } // foreach
      sb.Append(Line).Append("\r\n");
    } // foreach
  } // AppendSheetText

  // ----------------------------------------------------------------------
  // Preview rendering (table like Excel: light grid, fills, real cell
  // values through the cell text renderer)
  // ----------------------------------------------------------------------

  /// <summary>
  /// Renders the sheet's table to a bitmap that fits nMaxWidth x nMaxHeight:
  /// the rendered region is limited to 792 points in each direction and kept
  /// within aspect limits, then scaled to the requested size. Grid lines
  /// follow the sheet view setting, fills cover the cell rectangle, merged
  /// ranges are painted as one cell, left-aligned text may overflow into
  /// empty neighbours, and numeric cells whose formatted value does not fit
  /// show # marks instead.
  /// </summary>
  private static Image RenderPreview(Worksheet Sheet, Styles Style, int nMaxWidth, int nMaxHeight)
  {
    int nRows = Math.Min(Sheet.MaxRow, MAX_PREVIEW_ROWS);
    int nCols = Math.Min(Sheet.MaxCol, MAX_PREVIEW_COLS);
    // aColEdge[c] is the right edge of column c in points, with aColEdge[0] = 0. Widths 48 and 30
    // give 0, 48, 78; row edges work the same way.
    double[] aColEdge = new double[nCols + 1];
    for (int nCol = 1; nCol <= nCols; nCol++)
      aColEdge[nCol] = aColEdge[nCol - 1] + Sheet.ColumnWidth(nCol);
    double[] aRowEdge = new double[nRows + 1];
    for (int nRow = 1; nRow <= nRows; nRow++)
      aRowEdge[nRow] = aRowEdge[nRow - 1] + Sheet.RowHeight(nRow);

    // Content beyond 792 points in either direction falls outside the bitmap, and tiny sheets
    // still get at least 40 by 20 points.
    double dRegionWidth = Math.Min(aColEdge[nCols], MAX_REGION_POINTS);
    double dRegionHeight = Math.Min(aRowEdge[nRows], MAX_REGION_POINTS);
    dRegionWidth = Math.Max(dRegionWidth, 40.0);
    dRegionHeight = Math.Max(dRegionHeight, 20.0);
    // A region that is too wide gets taller rather than narrower, so 792 by 100 becomes 792 by
    // 330. A region that is too tall is widened to the 0.55 ratio.
    if (dRegionWidth > MAX_ASPECT * dRegionHeight)
      dRegionHeight = dRegionWidth / MAX_ASPECT;
    else if (dRegionWidth < MIN_ASPECT * dRegionHeight)
      dRegionWidth = dRegionHeight * MIN_ASPECT;
    // One scale for both axes keeps cells in proportion. 792 by 330 fitted into 400 by 400 gives
    // scale 0.505 and a 400 by 167 bitmap.
    double dScale = Math.Min(nMaxWidth / dRegionWidth, nMaxHeight / dRegionHeight);
    int nWidth = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int) Math.Round(dRegionWidth * dScale)));
    int nHeight = Math.Max(1, Math.Min(MAX_PREVIEW_PIXELS, (int) Math.Round(dRegionHeight * dScale)));

    Dictionary<long, int[]> MergeByCell = new Dictionary<long, int[]>();
    HashSet<long> SecondaryMergeCells = new HashSet<long>();
    foreach (int[] Range in Sheet.Merges)
    {
      // A merge is found by its top-left cell, and two merges with the same start keep the later
      // one. Covered cells are listed only within the rendered rows and columns.
      MergeByCell[Worksheet.Key(Range[0], Range[1])] = Range;
      for (int nRow = Range[0]; nRow <= Math.Min(Range[2], nRows); nRow++)
        for (int nCol = Range[1]; nCol <= Math.Min(Range[3], nCols); nCol++)
          if (nRow != Range[0] || nCol != Range[1])
            SecondaryMergeCells.Add(Worksheet.Key(nRow, nCol));
    } // foreach

    Func<double, double> PointToScaled = d => d * dScale;

    // The caller owns the returned bitmap; it is disposed here only when rendering throws.
    Bitmap Bitmap = new Bitmap(nWidth, nHeight, PixelFormat.Format32bppArgb);
    try
    {
      using (Graphics g = Graphics.FromImage(Bitmap))
      using (CellTextRenderer TextRenderer = new CellTextRenderer())
      {
        g.Clear(Color.White);
        // Lines are drawn without antialiasing, while text keeps it.
        g.SmoothingMode = SmoothingMode.None;
        g.TextRenderingHint = TextRenderingHint.AntiAlias;

        // Grid lines: visibility per sheet view (Excel default: visible).
        if (Sheet.ShowGridLines)
          using (Pen GridPen = new Pen(Color.FromArgb(218, 220, 224), 1f))
          {
            for (int nCol = 0; nCol <= nCols; nCol++)
            {
              float fX = (float) PointToScaled(aColEdge[nCol]);
              // Edges past the bitmap are not drawn.
              if (fX <= nWidth)
                g.DrawLine(GridPen, fX, 0, fX, nHeight);
            } // for
            for (int nRow = 0; nRow <= nRows; nRow++)
            {
              float fY = (float) PointToScaled(aRowEdge[nRow]);
              if (fY <= nHeight)
                g.DrawLine(GridPen, 0, fY, nWidth, fY);
            } // for
          } // using grid

        List<Cell> OfCells = Sheet.Cells.Values.Where(c => c.Row <= nRows && c.Col <= nCols).OrderBy(c => c.Row).ThenBy(c => c.Col).ToList();

        // Fills first; merge start cells without a fill are painted white so
        // the inner grid lines of the merged range disappear.
        foreach (Cell OfCell in OfCells)
        {
          long nKey = Worksheet.Key(OfCell.Row, OfCell.Col);
          if (SecondaryMergeCells.Contains(nKey))
            continue;
          int[] Merge;
          bool bIsMergeStart = MergeByCell.TryGetValue(nKey, out Merge);
          if (OfCell.Style.Fill == null && !bIsMergeStart)
            continue;
          RectangleF Rect = CellRect(OfCell, Merge, nRows, nCols, aColEdge, aRowEdge, dScale);
          // The 1-pixel inset keeps the left and top grid lines visible over the fill.
          using (SolidBrush Brush = new SolidBrush(OfCell.Style.Fill ?? Color.White))
            g.FillRectangle(Brush, Rect.X + 1, Rect.Y + 1, Math.Max(0, Rect.Width - 1), Math.Max(0, Rect.Height - 1));
        } // foreach

        // Text, each cell clipped to its own cell rectangle; left-aligned
        // text cells may overflow into empty neighbours up to where the next
        // non-empty cell starts.
        Dictionary<int, List<Cell>> CellsByRow = OfCells.GroupBy(gr => gr.Row).ToDictionary(gr => gr.Key, gr => gr.ToList());
        foreach (Cell OfCell in OfCells)
        {
          if (string.IsNullOrEmpty(OfCell.Text))
            continue;
          long nKey = Worksheet.Key(OfCell.Row, OfCell.Col);
          if (SecondaryMergeCells.Contains(nKey))
            continue;
          int[] Merge;
          MergeByCell.TryGetValue(nKey, out Merge);
          RectangleF Rect = CellRect(OfCell, Merge, nRows, nCols, aColEdge, aRowEdge, dScale);
          if (Rect.Width <= 0 || Rect.Height <= 0 || Rect.X > nWidth || Rect.Y > nHeight)
            continue;
          float fClipRight = Rect.Right;
          // Only unmerged, non-numeric, left-aligned text overflows. The clip runs to the left
          // edge of the next column with text, or to the last rendered column. Text in column 1,
          // with column 2 empty and column 3 filled, is clipped at the right edge of column 2.
          if (IsLeftAligned(OfCell) && Merge == null && !OfCell.IsNumber)
          {
            int nNext = OfCell.Col + 1;
            // Every cell in OfCells has its row in CellsByRow, so this lookup cannot miss.
            List<Cell> RowCells = CellsByRow[OfCell.Row];
            while (nNext <= nCols && !RowCells.Any(o => o.Col == nNext && !string.IsNullOrEmpty(o.Text)))
              nNext++;
            fClipRight = (float) PointToScaled(aColEdge[Math.Min(nNext - 1, nCols)]);
          } // if
          TextRenderer.DrawCell(g, OfCell, Rect, fClipRight, (float) dScale);
        } // foreach

        // The border is drawn last, so fills and text never cover it.
        using (Pen BorderPen = new Pen(Color.FromArgb(190, 193, 198), 1f))
          g.DrawRectangle(BorderPen, 0, 0, nWidth - 1, nHeight - 1);
      } // using
      return Bitmap;
    }
    catch
    {
      Bitmap.Dispose();
      throw;
    }
  } // RenderPreview

  /// <summary>
  /// Pixel rectangle of a cell's area: a merge start cell spans every cell
  /// of its range (clipped to the rendered rows/columns); edges use the
  /// column widths and row heights in scaled pixels.
  /// </summary>
  private static RectangleF CellRect(Cell C, int[] Merge, int nRows, int nCols, double[] ColEdge, double[] RowEdge, double dScale)
  {
    // Column c spans ColEdge[c-1] to ColEdge[c]. A merge stretches to the far edge of its last
    // rendered column and row.
    int nColEnd = Merge == null ? C.Col : Math.Min(Merge[3], nCols);
    int nRowEnd = Merge == null ? C.Row : Math.Min(Merge[2], nRows);
    float fX = (float) (ColEdge[C.Col - 1] * dScale);
    float fRight = (float) (ColEdge[nColEnd] * dScale);
    float fY = (float) (RowEdge[C.Row - 1] * dScale);
    float fBottom = (float) (RowEdge[nRowEnd] * dScale);
    return new RectangleF(fX, fY, fRight - fX, fBottom - fY);
  } // CellRect

  private static bool IsLeftAligned(Cell C)
  {
    switch (C.Style.Horizontal)
    {
      case "left":
        return true;
      case "right":
      case "center":
      case "centerContinuous":
        return false;
      default: // general, justify, fill, distributed
        // Under general alignment text is left aligned, while numbers, booleans and errors are
        // not.
        return !C.IsNumber && !C.IsCentered;
    } // switch
  } // IsLeftAligned

  /// <summary>
  /// Cell text painting: the font size follows the cell font size scaled to
  /// the preview, bold/italic from the cell font. Text widths are measured
  /// once at a reference size with the GDI+ generic sans serif font and
  /// scaled; numeric cells that do not fit show # marks; very small text is
  /// drawn as gray greek blocks, and text on dark fills is white.
  /// </summary>
  private sealed class CellTextRenderer : IDisposable
  {
    /// <summary>
    /// Widths are measured once at 100 pixels and scaled linearly, so 300 pixels at the reference
    /// size becomes 36 pixels at 12.
    /// </summary>
    private const float REFERENCE_EM = 100f;

    private Graphics _measure;
    private Bitmap _measureBitmap;
    private readonly Dictionary<int, Font> _fonts = new Dictionary<int, Font>();
    private readonly Dictionary<string, float> _widths = new Dictionary<string, float>();
    private readonly StringFormat _format = new StringFormat(StringFormat.GenericTypographic);

    public CellTextRenderer()
    {
      // DrawString neither wraps nor clips; the clip set in DrawCell bounds the text.
      _format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
      _measureBitmap = new Bitmap(1, 1);
      _measure = Graphics.FromImage(_measureBitmap);
      _measure.TextRenderingHint = TextRenderingHint.AntiAlias;
    }

    public void Dispose()
    {
      foreach (Font F in _fonts.Values)
        F.Dispose();
      _fonts.Clear();
      _format.Dispose();
      _measure.Dispose();
      _measureBitmap.Dispose();
    }

    private Font FontFor(bool bBold, bool bItalic)
    {
      int nKey = (bBold ? 1 : 0) | (bItalic ? 2 : 0);
      Font F;
      if (!_fonts.TryGetValue(nKey, out F))
      {
        FontStyle Style = (bBold ? FontStyle.Bold : FontStyle.Regular) | (bItalic ? FontStyle.Italic : FontStyle.Regular);
        F = new Font(FontFamily.GenericSansSerif, REFERENCE_EM, Style, GraphicsUnit.Pixel);
        _fonts[nKey] = F;
      } // if
      return F;
    }

    /// <summary>Width of the text at the given font size (memoized, bounded).</summary>
    private float Measure(string sText, bool bBold, bool bItalic, float fEm)
    {
      string sKey = (bBold ? "b" : "-") + (bItalic ? "i" : "-") + sText;
      float dWidth;
      if (!_widths.TryGetValue(sKey, out dWidth))
      {
        dWidth = _measure.MeasureString(sText, FontFor(bBold, bItalic), PointF.Empty, _format).Width;
        // Beyond 20000 entries, widths are still measured but no longer cached.
        if (_widths.Count < 20000)
          _widths[sKey] = dWidth;
      } // if
      return dWidth * fEm / REFERENCE_EM;
    }

    /// <summary>
    /// Paints one cell's cached text: font size from the cell font size,
    /// measured-text alignment, clipped to the cell rectangle except
    /// left-aligned text that extends to fClipRight (empty neighbors);
    /// small text degrades to greek blocks, tiny text to nothing.
    /// </summary>
    public void DrawCell(Graphics g, Cell C, RectangleF Rect, float fClipRight, float fScale)
    {
      string sText = C.Text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
      // fScale is pixels per point, so 11-point text at scale 0.5 is 5.5 pixels.
      float fEm = (float) (C.Style.FontPoints * fScale);
      // Below 0.3 pixels nothing at all is drawn.
      if (fEm < MIN_PREVIEW_GREEK_PIXELS)
        return;
      float dWidth = Measure(sText, C.Style.Bold, C.Style.Italic, fEm);
      // Two points of padding on each side, scaled to pixels.
      float dAvail = Rect.Width - 2 * (2 * fScale);
      // Numeric cell content that does not fit is replaced by # marks.
      if (C.IsNumber && dWidth > dAvail && fEm >= MIN_PREVIEW_TEXT_PIXELS)
      {
        float dHashWidth = Measure("#", C.Style.Bold, C.Style.Italic, fEm);
        int nHashes = dHashWidth > 0 ? (int) Math.Floor(dAvail / dHashWidth) : 0;
        // If not even one "#" fits, nothing is drawn.
        if (nHashes < 1)
          return;
        sText = new string('#', nHashes);
        dWidth = Measure(sText, C.Style.Bold, C.Style.Italic, fEm);
      } // if
      float dX;
      switch (C.Style.Horizontal)
      {
        case "center":
        case "centerContinuous":
          dX = Rect.X + (Rect.Width - dWidth) / 2;
          break;
        case "right":
          dX = Rect.Right - (2 * fScale) - dWidth;
          break;
        default:
          if (C.IsNumber)
            dX = Rect.Right - (2 * fScale) - dWidth;
          else if (C.IsCentered)
            dX = Rect.X + (Rect.Width - dWidth) / 2;
          else
            dX = Rect.X + (2 * fScale);
          break;
      } // switch
      Color TextColor = Color.FromArgb(48, 50, 54);
      if (C.Style.Fill != null)
      {
        Color Background = C.Style.Fill.Value;
        // This is luma with 0.299/0.587/0.114 weights, and below 110 the text turns white. Pure
        // blue (0, 0, 255) gives about 29.
        double dLuma = 0.299 * Background.R + 0.587 * Background.G + 0.114 * Background.B;
        if (dLuma < 110)
          TextColor = Color.White;
      } // if
      float dTextHeight = fEm * 1.2f;
      // The 1.2-em text line sits one scaled point above the cell bottom, but never above the cell
      // top.
      float dY = Math.Max(Rect.Y, Rect.Bottom - dTextHeight - fScale);
      // Save and Restore keep each cell's clip from reaching the next cell.
      GraphicsState SavedClip = g.Save();
      try
      {
        g.SetClip(new RectangleF(Rect.X, Rect.Y, Math.Max(0f, fClipRight - Rect.X), Rect.Height), CombineMode.Intersect);
        if (fEm < MIN_PREVIEW_TEXT_PIXELS)
          using (SolidBrush GreekBrush = new SolidBrush(TextColor == Color.White ? Color.FromArgb(230, 230, 230) : Color.FromArgb(175, 178, 184)))
            g.FillRectangle(GreekBrush, dX, dY + fEm * 0.35f, Math.Max(1, dWidth), Math.Max(1, fEm * 0.5f));
        else
        {
          Font CellFont = FontFor(C.Style.Bold, C.Style.Italic);
          // The cached font supplies only the style; painting uses a fresh font at the scaled
          // pixel size.
          using (Font PaintFont = new Font(FontFamily.GenericSansSerif, fEm, CellFont.Style, GraphicsUnit.Pixel))
          using (SolidBrush TextBrush = new SolidBrush(TextColor))
            g.DrawString(sText, PaintFont, TextBrush, dX, dY, _format);
        } // else
      }
      finally
      {
        g.Restore(SavedClip);
      }
    }
  } // CellTextRenderer
} // SimpleXlsxParser
} // cysafen
