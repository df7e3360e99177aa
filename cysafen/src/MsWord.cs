/*
 * Exports a DataTable to a Word document by driving a hidden Word instance through COM interop,
 * writing each row as one tab-separated paragraph instead of a Word table. ExportDataTable calls
 * TryLaunchWord, which fills the shared wordApp and document fields. It then places one tab stop
 * per visible column, types every row and formats each row's text range from optional style
 * columns. Column visibility and alignment come from BaseDataSet's grid column lookup. After
 * saving, or on any error, the COM objects are released and winword processes are killed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using System.Threading;

namespace cysafen
{
	public class MsWord
	{
		public GlobalVars GlobalVars = null;
		List<int> ProcessIdsBeforeStartingApp = new List<int>();
		Microsoft.Office.Interop.Word.Application wordApp = new Microsoft.Office.Interop.Word.Application();
		Microsoft.Office.Interop.Word.Document document = null;

		/// <summary>
		/// The constructor throws rather than accepting a null GlobalVars.
		/// </summary>
		public MsWord(GlobalVars gv) { if (gv == null) throw new Exception("MsWord ctor GlobalVars is null"); else GlobalVars = gv; }

		//** ExportDataTable *******************************************

		public bool ExportDataTable(DataTable DataTable, string sPathname, out string sExportResults, out string sError)
		{
			sExportResults = "";
			sError = "";
			try
			{
				ProcessIdsBeforeStartingApp = new List<int>();
				foreach(Process oProcess in Process.GetProcessesByName("winword"))
					ProcessIdsBeforeStartingApp.Add(oProcess.Id);

				// TryLaunchWord replaces wordApp and document, and everything below works on those
				// fields.
				if (!TryLaunchWord(out sError)) return false;
				document.PageSetup.Orientation = Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape;//wdOrientLandscape,wdOrientPortrait

				// Column widths are relative weights, not final sizes; each visible column's share
				// of this total is scaled to the printable width below.
				int iTotalVisibleColumnWidth = GetTotalVisibleColumnWidth(DataTable);
				double fPageWidthInches = wordApp.PointsToInches(document.PageSetup.PageWidth);
				double fLeftMarginInches = wordApp.PointsToInches(document.PageSetup.LeftMargin);
				double fRightMarginInches = wordApp.PointsToInches(document.PageSetup.RightMargin);
				// Usable line width in inches is page width minus both margins; the tab stops
				// below divide it among the columns.
				double fUsedWidth = (double)fPageWidthInches - (double)fLeftMarginInches - (double)fRightMarginInches;

				//remove spaces between tab stops
				wordApp.Selection.ParagraphFormat.SpaceAfter = 0.0f;
        
				//set tab stop positions
				int occurence = 1;
				double dPos = 0;
				for (int iColumn = 0; iColumn < DataTable.Columns.Count; iColumn++)
				{
					DataColumn DataColumn = DataTable.Columns[iColumn];

					//DataColumn is not included in MainGrid
					if (IsColumnVisible(DataColumn) == false)
						continue;

					int iColumnWidth = GetColumnWidth(DataColumn);
					// The total is nonzero whenever this runs, because this visible column itself
					// added at least 150 to it. Example: Name at 400 plus two columns at 150 gives
					// 700; with 9 usable inches, Name gets 9 * 400 / 700, about 5.14 inches.
					double fPctOfTotalWidth = (double)iColumnWidth / (double)iTotalVisibleColumnWidth;
					double fColumnInches = fUsedWidth * fPctOfTotalWidth;

					Microsoft.Office.Interop.Word.WdAlignmentTabAlignment hAlign = GetColumnHorzAlign(DataColumn);
					// Each stop marks where its column starts: the first at 0 inches and the next
					// at the running sum of earlier column widths, such as 5.14 inches after Name
					// in the example above.
					wordApp.Selection.ParagraphFormat.TabStops.Add(wordApp.InchesToPoints((float)dPos), hAlign);

					dPos += fColumnInches;
					occurence++;
				}

				//write rows
				int iRowCount = 0;
				for (int iRow = 0; iRow < DataTable.Rows.Count; iRow++)
				{
					System.Data.DataRow DataRow = DataTable.Rows[iRow];
					bool bIsTaskSummary = IsRowSummary(DataTable, DataRow);
					int iIndentLevel = GetRowIndentLevel(DataTable, DataRow);
					// The selection end before typing marks the row's start, so the range built
					// after the cells covers exactly this row's text.
					object oStartPosition = wordApp.Selection.End;

					occurence = 1;
					for (int iColumn = 0; iColumn < DataTable.Columns.Count; iColumn++)
					{
						DataColumn DataColumn = DataTable.Columns[iColumn];

						//DataColumn is not included in MainGrid
						if (IsColumnVisible(DataColumn) == false)
							continue;

						string sCellText = DataRow[DataColumn].ToString();

						//clear the "string" of {} characters which aren't displayed anyway
						bool bColumnIsGanttStuff = (DataColumn.ColumnName == "Gantt_Property" ||
																				DataColumn.ColumnName == "Gantt");
						if (bColumnIsGanttStuff)
							sCellText = "";

						// The indent is set once per row, at the first visible column, giving 0.1
						// inch per level, so level 3 indents 0.3 inch.
						if (DataTable.Columns[BaseDataSet.COL_LEVEL] != null && DataRow[BaseDataSet.COL_LEVEL] != null && DataRow[BaseDataSet.COL_NAME] != null)
						{
							if (occurence == 1)
								wordApp.Selection.ParagraphFormat.LeftIndent = wordApp.InchesToPoints(iIndentLevel * 0.1f);
						}
            
						wordApp.Selection.TypeText(sCellText);
						// A tab follows every cell, including the last, which moves the text to
						// the next tab stop.
						wordApp.Selection.TypeText("\t");

						occurence++;
					}

					object oEndPosition = wordApp.Selection.End;
					Microsoft.Office.Interop.Word.Range range = document.Range(ref oStartPosition, ref oEndPosition);

					// A row height multiplier above 1.0 makes the whole row bold; 1.5 is bold,
					// while 1.0 or less changes nothing.
					if (DataTable.Columns[BaseDataSet.COL_ROWHEIGHTMULT] != null && DataRow[BaseDataSet.COL_ROWHEIGHTMULT] != null)
					{
						string _sRowFHeight = DataRow[BaseDataSet.COL_ROWHEIGHTMULT].ToString();
						double _fRowFHeight = Globals.StringToDouble(_sRowFHeight);
						if (_fRowFHeight > 1.0)
						{
							range.Font.Bold = 1;
						}
					}

					if (DataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null &&
						DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null)
					{
						string _sRowFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();
						if (!String.IsNullOrEmpty(_sRowFontStyle))
						{
							int _iRowFontStyle = Globals.StringToLong(_sRowFontStyle);
							// The integer is read as System.Drawing.FontStyle flags, so 3 means
							// Bold plus Italic and 12 means Underline plus Strikeout; each set
							// flag is applied independently.
							System.Drawing.FontStyle _eRowFontStyle = (FontStyle)_iRowFontStyle;
							if ((_eRowFontStyle & System.Drawing.FontStyle.Bold) != 0) range.Font.Bold = 1;
							if ((_eRowFontStyle & System.Drawing.FontStyle.Italic) != 0) range.Font.Italic = 1;
							if ((_eRowFontStyle & System.Drawing.FontStyle.Underline) != 0) range.Font.Underline = WdUnderline.wdUnderlineSingle;
							if ((_eRowFontStyle & System.Drawing.FontStyle.Strikeout) != 0) range.Font.StrikeThrough = 1;
						}
					}

					// Summary rows get a gray highlight; other rows get wdAuto, which leaves no
					// highlight.
					range.HighlightColorIndex = GetNearestRowColorIndex(DataTable, DataRow);

					if (DataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null &&
						DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null)
					{
						string _sRowTextColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();
						if (!String.IsNullOrEmpty(_sRowTextColor))
						{
						  Color _RowTextColor = Globals.StringToColor(_sRowTextColor, System.Drawing.Color.Black);
						  // Opaque white text is switched to black, so it does not vanish on the
						  // white page.
						  if (_RowTextColor.A == 255 && _RowTextColor.R == 255 && _RowTextColor.B == 255 && _RowTextColor.G == 255)
								_RowTextColor = System.Drawing.Color.Black;
						  // Word colours pack red in the low byte, then green, then blue, so pure
						  // red gives 255 and pure blue gives 16711680.
						  WdColor _WdColor = (WdColor)(_RowTextColor.R + (256) * _RowTextColor.G + (65536) * _RowTextColor.B);
						  range.Font.Color = _WdColor;
						}
					}

					// The paragraph break is typed after formatting, so it falls outside the
					// formatted range and the next row starts a new paragraph.
					wordApp.Selection.TypeText("\r\n");

					iRowCount++;
				}

				object oPathname = sPathname;
				document.SaveAs2(ref oPathname);
				document.Close();
				wordApp.Quit();

				sExportResults = "Exported " + iRowCount.ToString() + " rows";

				return true;
			}
			catch (Exception ex)
			{
				sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
			}
			finally //important because word does not quit properly during development
			{
				// This cleanup runs on success and on failure alike, after Quit on the success
				// path.
				ReleaseComObject(document);
				ReleaseComObject(wordApp);
				foreach(Process oProcess in Process.GetProcessesByName("winword"))
				{
					KillProcess(oProcess);
				}
			}
			return false;
		}

		public bool TryLaunchWord(out string sError)
		{
			sError = "";
			// Up to four attempts, 500 ms apart. Each failure releases whatever was partly created
			// before retrying, and sError keeps the most recent failure's message.
			for (int i = 0; i < 4; i++)
			{
				try
				{
					wordApp = new Microsoft.Office.Interop.Word.Application();
					wordApp.ShowAnimation = false;
					wordApp.Visible = false;
					object missing = System.Reflection.Missing.Value;
					document = wordApp.Documents.Add(ref missing, ref missing, ref missing, ref missing);
				}
				catch(Exception ex)
				{
					sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
					Thread.Sleep(500);
					ReleaseComObject(document);
					ReleaseComObject(wordApp);
					continue;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A row counts as a summary only if the table has the summary column and its value
		/// converts to true.
		/// </summary>
		public bool IsRowSummary(System.Data.DataTable DataTable, System.Data.DataRow DataRow)
		{
			if (DataRow == null) return false;
			DataColumn DataColumn = DataTable.Columns[BaseDataSet.COL_SUMMARY];
			if (DataColumn != null) return Globals.StringToBool(DataRow[BaseDataSet.COL_SUMMARY]);
			return false;
		}

		/// <summary>
		/// Returns 0 when the row is null or the table has no level column; otherwise the level
		/// value converted to an integer.
		/// </summary>
		public int GetRowIndentLevel(System.Data.DataTable DataTable, System.Data.DataRow DataRow)
		{
			if (DataRow == null) return 0;
			DataColumn DataColumn = DataTable.Columns[BaseDataSet.COL_LEVEL];
			if (DataColumn != null) return Globals.StringToLong(DataRow[BaseDataSet.COL_LEVEL]);
			return 0;
		}
    
		public Microsoft.Office.Interop.Word.WdColorIndex GetNearestRowColorIndex(System.Data.DataTable DataTable, System.Data.DataRow DataRow)
		{
			bool bIsRowSummary = IsRowSummary(DataTable, DataRow);
			int iLevel = GetRowIndentLevel(DataTable, DataRow);
			Microsoft.Office.Interop.Word.WdColorIndex rowColor = WdColorIndex.wdAuto;//default/"auto" is black on white

			// Nested summaries (level above 0) get the lighter 25% gray, and top-level summaries
			// get 50% gray.
			if (bIsRowSummary && iLevel > 0) rowColor = WdColorIndex.wdGray25;
			else if (bIsRowSummary) rowColor = WdColorIndex.wdGray50;
		
			return rowColor;
		}
    
		/// <summary>
		/// Uses the same visibility test and width weights as the tab stop loop, so the per-column
		/// shares add up to the full usable width.
		/// </summary>
		public int GetTotalVisibleColumnWidth(System.Data.DataTable DataTable)
		{
			int total = 0;
			int occurence = 1;
			for (int iColumn = 0; iColumn < DataTable.Columns.Count; iColumn++)
			{
				DataColumn DataColumn = DataTable.Columns[iColumn];

				//DataColumn is not included in MainGrid
				if (IsColumnVisible(DataColumn) == false)
					continue;

				int iColumnWidth = GetColumnWidth(DataColumn);
				total += iColumnWidth;
				occurence++;
			}
			return total;
		}

		private int GetColumnWidth(DataColumn DataColumn)
		{
			// Every column weighs 150 except the name column at 400, which gives the name column
			// the widest share.
			int iColumnWidth = 150;//default for all columns
			if (DataColumn.ColumnName == BaseDataSet.COL_NAME) iColumnWidth = 400;//pt
			return iColumnWidth;
		}

		private bool IsColumnVisible(DataColumn DataColumn)
		{
			// A column is visible exactly when BaseDataSet maps it to a grid column.
			GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
			if (GridColumn == null) return false;
			return true;
		}

		private Microsoft.Office.Interop.Word.WdAlignmentTabAlignment GetColumnHorzAlign(DataColumn DataColumn)
		{
			GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
			if (GridColumn == null) return Microsoft.Office.Interop.Word.WdAlignmentTabAlignment.wdLeft;
			// HAlign 0, 1 and 2 map to left, center and right. Any other value, or a column with
			// no grid column, falls back to left.
			switch (GridColumn.HAlign)
			{
				case 0: return Microsoft.Office.Interop.Word.WdAlignmentTabAlignment.wdLeft;
				case 1: return Microsoft.Office.Interop.Word.WdAlignmentTabAlignment.wdCenter;
				case 2: return Microsoft.Office.Interop.Word.WdAlignmentTabAlignment.wdRight;
			}
			return Microsoft.Office.Interop.Word.WdAlignmentTabAlignment.wdLeft;
		}

		/// <summary>
		/// Errors from releasing are swallowed so cleanup keeps going, and a full garbage
		/// collection is forced after every release attempt on a non-null object.
		/// </summary>
		private void ReleaseComObject(Object obj) { if (obj != null) { try { Marshal.ReleaseComObject(obj); obj = null; } catch(Exception ex) { string x = ex.Message; obj = null; } finally { GC.Collect(); } } }
		/// <summary>
		/// Kill failures, for example on a process that has already exited, are swallowed so the
		/// loop in the finally block can move on to the next process.
		/// </summary>
		private void KillProcess(Process MyAppProcess) { try { if (MyAppProcess != null) MyAppProcess.Kill(); } catch(Exception ex) { string x = ex.Message; } }
	}
}
