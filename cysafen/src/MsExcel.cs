using cysafen.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;

namespace cysafen
{
    public partial class MsExcel
    {
        private Excel.Application xlApp;
        private Excel.Workbooks xlWorkBooks;                            // List of workbooks
        private Excel.Workbook xlWorkBook;                              // The actual workbook
        private Excel.Sheets xlWorkSheets;                              // List of worksheets
        private Excel.Worksheet xlWorkSheet;                            // The actual worksheet
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);
        public GlobalVars GlobalVars = null;
        private object misValue = Missing.Value;
        private Process MyAppProcess = null;
        private bool bAppOpen = false;

        public MsExcel(GlobalVars gv)
        {
            // Constructor
            if (gv == null) throw new Exception("MsExcel ctor GlobalVars is null");
            GlobalVars = gv;
        }

        public bool ExportDataTable(DataTable DataTable, string sPathname, out string sExportResults, out string sError)
        {
            sExportResults = "";
            sError = "";

            try
            {
                if (!TryLaunchExcel(out sError)) return false;

                // ---- Create Column Headers ----

                int iCol = 1;                                                                   // Excel columns are 1-based, not zero-based
                int iCount;                                                                     // Number of rows exported                               

                for (int iColT = 0; iColT < DataTable.Columns.Count; iColT++)                   // Cycle through all data table columns
                {
                    DataColumn DataColumn = DataTable.Columns[iColT];
                    if (!IsColumnVisible(DataColumn)) continue;                                 // Skip hidden columns
                    xlWorkSheet.Cells[1, iCol] = DataColumn.ColumnName;
                    xlWorkSheet.Cells[1, iCol].HorizontalAlignment = GetColumnHorzAlign(DataColumn);
                    iCol++;                                                                     // Move to the next export worksheet column
                }

                // ---- Create Rows ----

                iCount = 0;
                for (int iRow = 0; iRow < DataTable.Rows.Count; iRow++)                         // Cycle through all data table rows
                {
                    DataRow DataRow = DataTable.Rows[iRow];
                    bool IsSummaryRow = IsRowSummary(DataTable, DataRow);                       // True for a summary, otherwise false
                    int iLevel = GetRowIndentLevel(DataTable, DataRow);                         // The indent level (0=first level, >0 indented)

                    // iCol is reset for each row and only advances on visible columns. This keeps
                    // each cell under the same header column as in the header loop.
                    iCol = 1;                                                                   // Excel columns are 1-based
                    for (int iColT = 0; iColT < DataTable.Columns.Count; iColT++)               // Cycle through all data table columns
                    {
                        DataColumn DataColumn = DataTable.Columns[iColT];                       // From the data table                       
                        if (!IsColumnVisible(DataColumn)) continue;                             // Skip hidden columns
                        string sValue = DataRow[DataColumn].ToString();                         // Convert to string representation
                        // The Gantt columns are still exported and keep their width and
                        // formatting, but their cells are left empty.
                        bool BlankName = (DataColumn.ColumnName == "Gantt_Property" || DataColumn.ColumnName == "Gantt");
                        if (BlankName) sValue = "";                                             // Do not show the string "Gantt_Property"

                        // Enter the value into the worksheet

                        if (iCol == 1)
                            xlWorkSheet.Cells[iRow + 2, iCol].IndentLevel = iLevel;             // Set the first column's indentation level

                        if (!String.IsNullOrEmpty(sValue))
                        {
                            // A leading '0' only gets the apostrophe in non-numeric columns. Excel
                            // treats the apostrophe as a text prefix, so "007" stays "007" instead
                            // of becoming 7. Numeric columns are written as they are.
                            if (sValue.StartsWith("0"))                                         // If the string starts with a '0'...
                                if (!Globals.IsNumeric(DataColumn) && !Globals.IsStColumnNumeric(DataColumn))
                                    sValue = @"'" + sValue;                                     // but is not a number then Excel's strings will support the leading '0'
                        }

                        // Worksheet row = data row index + 2, because row 1 holds the headers and
                        // Excel rows start at 1. Data row 0 therefore goes to worksheet row 2.
                        xlWorkSheet.Cells[iRow + 2, iCol] = sValue;
                        xlWorkSheet.Cells[iRow + 2, iCol].HorizontalAlignment = GetColumnHorzAlign(DataColumn);

                        // Set cell background color

                        if (DataTable.Columns[BaseDataSet.COL_ROWBKCOLOR] != null && DataRow[BaseDataSet.COL_ROWBKCOLOR] != null)
                        {
                            string sRowBkColor = DataRow[BaseDataSet.COL_ROWBKCOLOR].ToString();        // OLE value
                            // A background of "0" is treated the same as no background. Only
                            // summary rows then get a default colour.
                            if (String.IsNullOrEmpty(sRowBkColor) || sRowBkColor == "0")                // If color is missing...
                            {
                                if (IsSummaryRow)                                                           // If this is a summary row...
                                    sRowBkColor = Globals.SwapRedAndBlue(Color.LightSteelBlue).ToArgb().ToString();     // ... then use officail Project's color

                                // This runs after the check above, so an indented summary (level >
                                // 0) gets AliceBlue instead of LightSteelBlue. Level 0 summaries
                                // keep LightSteelBlue.
                                if (IsSummaryRow && iLevel > 0)                                              // If this is an indented summary...
                                    sRowBkColor = Globals.SwapRedAndBlue(Color.AliceBlue).ToArgb().ToString();     // ... then use officail Project's alt line color
                            }
                            if (!String.IsNullOrEmpty(sRowBkColor) && sRowBkColor != "0")
                            {
                                Color RowBkColor = Globals.StringToColor(sRowBkColor, Color.White);             // Ignore transparent & white
                                // Pure opaque white is swapped for WhiteSmoke, so a cell that was
                                // explicitly coloured white can still be told apart from an
                                // unfilled cell.
                                if (RowBkColor.A == 255 && RowBkColor.R == 255 && RowBkColor.B == 255 && RowBkColor.G == 255)     
                                    RowBkColor = Color.WhiteSmoke;                                              // Add not-so bright to make sure its not White

                                int RowBkCol = ColorTranslator.ToOle(RowBkColor);                       // Get the OLE version of the color
                                xlWorkSheet.Cells[iRow + 2, iCol].Interior.Color = RowBkCol;
                            }
                        }

                        iCol++;                                                                 // Move to the next export worksheet column
                    }

                    // Row Height 

                    double dRowHeightMult = GetRowHeightMultiplier(DataTable, DataRow);
                    // GetRowHeightMultiplier returns 0 unless the value is greater than 1, so this
                    // branch only runs for real enlargement. For example, 1.5 scales an 11 pt font
                    // to 16.5 pt and makes it bold.
                    if (dRowHeightMult > 1)
                    {
                        ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Bold = true;
                        ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Size *= dRowHeightMult;
                    }

                    // Row Font Style

                    if (DataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null && DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null)
                    {
                        string sFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();       // Should be an integer, but make sure
                        if (!String.IsNullOrEmpty(sFontStyle))
                        {
                            long lFontStyle = Globals.StringToLong(sFontStyle);                     // Convert to a number
                            // The number is cast to the System.Drawing FontStyle flags. For
                            // example, 3 means Bold | Italic. Each flag is applied separately to
                            // the whole row.
                            FontStyle StF = (FontStyle)lFontStyle;

                            if ((StF & FontStyle.Bold) != 0)
                                ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Bold = true;
                            if ((StF & FontStyle.Italic) != 0)
                                ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Italic = true;
                            if ((StF & FontStyle.Underline) != 0)
                                ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Underline = true;
                            if ((StF & FontStyle.Strikeout) != 0)
                                ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Strikethrough = true;
                        }
                    }

                    // Row Text Color 

                    if (DataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null)
                    {
                        string sRowTextColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();        // OLE value
                        if (!String.IsNullOrEmpty(sRowTextColor))
                        {
                            Color RowTextColor = Globals.StringToColor(sRowTextColor, Color.Black);     // Ignore transparent & white
                            // White text is forced to black. Otherwise the text would be invisible
                            // on the default white background.
                            if (RowTextColor.A == 255 && RowTextColor.R == 255 && RowTextColor.B == 255 && RowTextColor.G == 255)
                                RowTextColor = Color.Black;
                            int RowTextCol = ColorTranslator.ToOle(RowTextColor);                       // Get the OLE version of the color
                            ((dynamic)xlWorkSheet).Rows[iRow + 2, Type.Missing].EntireRow.Font.Color = RowTextCol;
                        }
                    }

                    iCount++;
                }



                // AutoFit runs after all values and font sizes are set, so the enlarged rows are
                // measured at their final size.
                xlWorkSheet.Columns.AutoFit();                                                  // Auto resize columns to width of data
                xlWorkSheet.Rows.AutoFit();

                // To prevent Excel's error message when closing the app (because this app is closeing it)

                xlApp.DisplayAlerts = false;
                xlWorkBook.SaveAs(sPathname, Type.Missing, Type.Missing,
                 Type.Missing, Type.Missing, Type.Missing,
                 Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // The process has to be captured here, while xlApp.Hwnd can still be read. After
                // Quit the window handle, and so the process id, can no longer be found.
                MyAppProcess = GetExcelProcess(xlApp);
                // The workbook is closed before the application quits. The 0 means the changes are
                // not saved again, because SaveAs has already written the file.
                xlWorkBook.Close(0, System.Type.Missing, System.Type.Missing);                  // If xlApp is closed first then there will be an error
                xlWorkBooks.Close();
                xlApp.Quit();

                // A false flag tells the finally block that Quit already ran, so it does not call
                // it a second time.
                bAppOpen = false;

                sExportResults = "Exported " + iCount.ToString() + " rows";

                return true;
            }
            catch (Exception ex)
            {
                // The method still returns false after this, through the return below the finally
                // block.
                sError = ex.Message + "\r\nPath: " + sPathname + "\r\n" + ex.StackTrace;
            }
            finally
            {
                // This cleans up the MS Excel instance in memory even if there is an error, like failure to save the file because it's currently open.               
                // Don't reduce the Excel finally block to one line or more than one line because very subtle clean up issues could result.              

                if (bAppOpen)                                                                   // If we're still trying to quit because of an exception...
                {
                    try
                    {
                        xlApp.Quit();
                        bAppOpen = false;
                    }
                    catch (Exception ex)
                    {
                        // This overwrites any message the catch block already wrote, so only the
                        // Quit failure gets reported.
                        sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                    }
                }

                // This has to go in the reverse order
                ReleaseComObject(xlWorkSheets);
                // Release order: worksheet collection, worksheet, workbook collection, workbook,
                // then the application. Every reference held on an Excel object keeps the Excel
                // process alive until it is released.
                ReleaseComObject(xlWorkSheet);
                ReleaseComObject(xlWorkBooks);
                ReleaseComObject(xlWorkBook);
                ReleaseComObject(xlApp);
                // Runs last, on the process captured before Quit. If Excel exits normally, Kill
                // throws and KillProcess swallows the exception. If the save failed before the
                // capture, MyAppProcess is null and nothing is killed.
                KillProcess(MyAppProcess);
            }

            return false;
        }

        public bool IsRowSummary(DataTable DataTable, DataRow DataRow)
        {
            if (DataRow == null) return false;                                      // Validate

            DataColumn DataColumn = DataTable.Columns[BaseDataSet.COL_SUMMARY];     // The true/false summary filed
            if (DataColumn != null) return Globals.StringToBool(DataRow[BaseDataSet.COL_SUMMARY]); // Convert to true or false
            return false;                                                           // Use this as the default
        }

        public int GetRowIndentLevel(DataTable DataTable, DataRow DataRow)
        {
            if (DataRow == null) return 0;                                          // Validate

            DataColumn DataColumn = DataTable.Columns[BaseDataSet.COL_LEVEL];       // The indent level
            // The long result is implicitly narrowed to int. This method returns 0 when the row or
            // the level column is missing.
            if (DataColumn != null) return Globals.StringToLong(DataRow[BaseDataSet.COL_LEVEL]); // Convert to a number
            return 0;                                                               // Use this as the default
        }

        public double GetRowHeightMultiplier(DataTable DataTable, DataRow DataRow)
        {
            DataColumn DataColumn = DataTable.Columns[BaseDataSet.COL_ROWHEIGHTMULT];   // The row height multiplier

            if (DataColumn != null)                                                     // If a row height multiple is included...
            {
                if (DataRow[BaseDataSet.COL_ROWHEIGHTMULT] != null)
                {
                    string sHeightMult = DataRow[BaseDataSet.COL_ROWHEIGHTMULT].ToString();
                    // Blank or invalid text converts to a value that is not above 1, so it falls
                    // through to the 0 return.
                    double dHeightMult = Globals.StringToDouble(sHeightMult);           // In case its blank or invalid
                    if (dHeightMult > 1) return dHeightMult;
                }
            }

            return 0;                                                                   // Return 0 if none exists.
        }

        private Excel.XlHAlign GetColumnHorzAlign(DataColumn DataColumn)
        {
            GridColumn GC = BaseDataSet.GetDataTableGridColumn(DataColumn);             // Gets the GC for this column
            // A column with no GridColumn is left-aligned. In practice such columns are already
            // skipped by IsColumnVisible.
            if (GC == null) return Excel.XlHAlign.xlHAlignLeft;

            switch (GC.HAlign)                                                          // Gets the alignment constant used for this column
            {
                case 1:                                                                 // Center
                    return Excel.XlHAlign.xlHAlignCenter;
                case 2:                                                                 // Right
                    return Excel.XlHAlign.xlHAlignRight;
            }
            return Excel.XlHAlign.xlHAlignLeft;
        }

        private bool IsColumnVisible(DataColumn DataColumn)
        {
            GridColumn GC = BaseDataSet.GetDataTableGridColumn(DataColumn);     // Gets the GC for this column
            // Visibility is decided only by whether a GridColumn exists. Any column that has one
            // is exported.
            if (GC == null) return false;                                       // If there is no corresponding GC then it's also not supposed to be visible
            return true;
        }

        /// <summary>
        /// Try very hard to release the COM object, and cover all the bases.
        /// This get's called from a Finally block, so never thow any more exceptions from here.
        /// </summary>
        private void ReleaseComObject(object obj)
        {
            if (obj == null) return;

            try
            {
                // First use reference counting to reduce the counter to zero
                while (Marshal.ReleaseComObject(obj) > 0)
                    ;

                obj = null;
            }
            catch (Exception ex)
            {
                string sdbg = ex.Message;
                obj = null;
            }
            finally
            {
                // Forcing a collection and waiting for finalizers frees any runtime callable
                // wrappers still held by temporary objects, such as the Cells and Rows objects
                // above, which were never assigned to fields.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private Process GetExcelProcess(Excel.Application excelApp)
        {
            int id;
            if (excelApp == null) return null;

            GetWindowThreadProcessId(excelApp.Hwnd, out id);
            Process excel = Process.GetProcessById(id);
            return excel;
        }

        private void KillProcess(Process MyAppProcess)
        {
            try
            {
                MyAppProcess?.Kill();
            }
            catch (Exception ex)
            {
                string sdbg = ex.Message;
            }
        }
    }
}
