/*
 * Writes the visible columns and rows of a WinForms DataGridView to a file, in one of five forms:
 * simple Excel, simple Word, Word through Office automation, separator-delimited text, or HTML. It
 * can also copy the HTML form to the clipboard. The two simple exporters take cell text from the
 * grid but take row formatting from the DataTable row at the same index, then hand styled cells to
 * SimpleMsExcelExport or SimpleMsWordExport and write the bytes they return. The automation path
 * types one tab-separated line per row into a hidden Word instance and formats each line as a
 * range, with tab stops scaled from the grid column widths. The HTML path builds markup from grid
 * header and cell styles through a chain of small helpers, measured against the class's Arial 10
 * font, and every public export method catches any exception and shows it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using cysafen;
using st;

namespace st
{
	
	/// <summary>
	/// Holds no per-export state apart from the baseline font, so one instance can run any number
	/// of exports. Each export method takes the grid, its backing table and an output path.
	/// </summary>
	public class DataGridViewExporter
    { 
        
        /// <summary>
        /// Baseline font for HTML output: a cell font that matches it and has no styles is written
        /// as plain text, and its family name and size decide whether a font span and size are
        /// emitted.
        /// </summary>
        private Font Font = new Font("Arial", 10);
        
        //------------------------------------------------------------------------------
        // Export to Simple Excel Format
        //
        // Uses the lightweight SimpleMsExcelExport class.
        // Bold, italic, font size, colors, alignment and indent are transferred.
        //------------------------------------------------------------------------------
        public void ExportWithSimpleMsExcel( DataGridView DataGridView, DataTable GridDataTable, string sPathname )
        {
	        // The whole export runs inside one try block, and nothing is written to disk until
	        // every row has been styled and ToBytes has returned.
	        try 
	        {
				var Excel = new SimpleMsExcelExport("Sheet1");

				// Only visible columns are exported, and a column's position in this list (not its
				// grid index) becomes its sheet column number, so hidden grid columns leave no
				// gap.
				List<DataGridViewColumn> ColumnList = new List<DataGridViewColumn>();
				for(int i=0; i<DataGridView.Columns.Count; i++) 
				{
					if(DataGridView.Columns[i].Visible) {
						ColumnList.Add(DataGridView.Columns[i]);
				    }
				}
				
				//
				// Set column widths
				//
				for(int i=0; i<ColumnList.Count; i++) {
					// Grid pixel width is divided by 7, e.g. a 140-pixel column gets width 20 in
					// the sheet.
					Excel.SetColumnWidth( i, ColumnList[i].Width / 7.0 );
				}
				
				//
				// Set column header text
				//
			    for(int j=0; j<ColumnList.Count; j++) 
				{
					// Pull column header from DataGridView, not underlying data table.
					// Datagrid view column names can change depending upon runtime options.
                    String strValue = ColumnList[j].HeaderText.Replace("▼","").Replace("▲","").Trim();

					// Header cells are bold on light gray and aligned like the column's default
					// cell style.
					var boldstyle = new ExcelCellStyle() {
						Bold = true,
						BackColor = Color.LightGray,
						HAlign = GetSimpleExcelHorzAlign(ColumnList[j])
					};
					
                    // The header takes sheet row 0, which is why data rows are written at rowIndex
                    // + 1 below.
                    Excel.SetCell( 0, j, strValue, boldstyle );
				}
				
				
				//
				// Add rows
				//
				for (int rowIndex=0; rowIndex < DataGridView.Rows.Count; rowIndex++)
				{
					//---
					// Extract row text format information
					// We want rows the bold based on GridDataTable, not DataGridView()...
					//---
					DataRow DataRow = GridDataTable.Rows[rowIndex];
					// Row formatting comes from the DataTable row at the same index as the grid
					// row, so the table must hold at least as many rows as the grid, in the same
					// order. A shorter table throws, and the catch ends the export.
					bool bSummary = IsRowSummary(GridDataTable, DataRow);
					int iLevel = GetRowIndentLevel(GridDataTable, DataRow); 

                    // The flag separates "no background" from a chosen color, and the row style
                    // only takes backColor when the flag is set.
                    Color backColor = Color.Empty;  bool bBackColorSet = false;
                    Color foreColor = Color.Empty;                  // only use if not empty

					// Each formatting column is optional. A missing column leaves its default in
					// place: no background, default text color, multiplier 1, and no font style.
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWBKCOLOR] != null && DataRow[BaseDataSet.COL_ROWBKCOLOR] != null )
					{
						string sBackColor = DataRow[BaseDataSet.COL_ROWBKCOLOR].ToString();
						// An empty or "0" background means no explicit color. Summary rows then
						// get a default shade, and other rows stay unfilled.
						if ( string.IsNullOrEmpty(sBackColor) || sBackColor == "0" )
						{
							if ( bSummary == true )
							{
                                // Indented summary rows get the lighter shade, e.g. level 0 gets
                                // LightSteelBlue and level 2 gets AliceBlue.
                                backColor = iLevel > 0 ? Color.AliceBlue : Color.LightSteelBlue;
                                bBackColorSet = true;
                            }
						}
						else 
						{
							// Any other value is parsed by Globals.StringToColor, with White as
							// its second argument.
							backColor = Globals.StringToColor(sBackColor, Color.White);
							bBackColorSet = true;
						}
                    }
					
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null )
					{
						string sForeColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();
						if ( !string.IsNullOrEmpty(sForeColor) )
						{
							Color tempColor = Globals.StringToColor(sForeColor, Color.Black);
							// Opaque white text is ignored and leaves foreColor empty, so the
							// exporter's default text color applies. Any other parsed color,
							// including a partly transparent white, is kept.
							if ( tempColor.A != 255 ||  tempColor.R != 255 ||  tempColor.G != 255 ||  tempColor.B != 255 )
								foreColor = tempColor;
						}
					}
					
					// Only a parsed multiplier above 1 replaces the default of 1.
					double dRowHeightMult = 1;
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWHEIGHTMULT] != null && DataRow[BaseDataSet.COL_ROWHEIGHTMULT] != null )
					{
						string sRowHeightMult = DataRow[BaseDataSet.COL_ROWHEIGHTMULT].ToString();
                        if ( string.IsNullOrEmpty(sRowHeightMult) == false )
						{
							double dTemp = Globals.StringToDouble(sRowHeightMult);
							if ( dTemp > 1 )
							    dRowHeightMult = dTemp;
						}
					}

                    // Taller rows count as emphasized and are made bold even without a font style
                    // bit.
                    bool f_bold = dRowHeightMult > 1;
                    bool f_italic = false;

					if ( GridDataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null && DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null )
					{
						string sFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();
                        if ( string.IsNullOrEmpty(sFontStyle) == false )
						{
							// The font style is a bit mask: 1 is bold and 2 is italic, so a value
							// of 3 gives both. Higher bits are not carried into this format.
							long lFontStyle = Globals.StringToLong(sFontStyle);
							if ( (lFontStyle & 1) != 0 )  
                            {
                                f_bold = true;
                            }
							if ( (lFontStyle & 2) != 0 )  
                            {
                                f_italic = true;
                            }
                        }
                    }

                    // Build row style.
                    // Don't create a row style if we don't need to use one.

                    ExcelCellStyle rowstyle = null;
                    // A row with no special formatting passes a null style, which leaves its cells
                    // to the exporter's defaults.
                    if( bBackColorSet || 
                        foreColor.IsEmpty == false || 
                        f_bold || 
                        f_italic ||
                        dRowHeightMult > 1 )
                    {
                        // Font size scales from 11 points, e.g. a multiplier of 1.5 gives 16.5. A
                        // size of 0 means the exporter's default.
                        rowstyle = new ExcelCellStyle() {
                            Bold = f_bold,
                            Italic = f_italic,
                            ForeColor = foreColor,
                            BackColor = bBackColorSet ? backColor : Color.Empty,
                            FontSize = (dRowHeightMult > 1) ? (float)(dRowHeightMult * 11.0) : 0
                        };
                    }

                    //---
                    // Extract row data
                    //---
					for (int j=0; j<ColumnList.Count; j++) 
					{
						// column.Index reads the cell by its grid index, while j is the output
						// position. The two differ when hidden columns come before this one.
						DataGridViewColumn column = ColumnList[j];

						// Get cell text.
						// Some columns are not drawn the standard way, so just leave them blank.
						string sValue = string.Empty;
                        // Cells in the columns named "Gantt_Property" and "Gantt" are exported
                        // empty.
                        if (column.Name != "Gantt_Property" && column.Name != "Gantt" ) 
	                    {
	                        // The exported text is the cell's raw Value through ToString, not the
	                        // grid's formatted display text.
	                        object ocellVal = DataGridView.Rows[rowIndex].Cells[column.Index].Value;
	                        if ( ocellVal != null)
	                            sValue = ocellVal.ToString();
	                    }
	                        
						// Get cell align and indent
						int horzAlign = GetSimpleExcelHorzAlign(column); 
						// Only the first exported column carries the row's indent level, e.g. a
						// level-2 row indents its leftmost cell by 2 and no other cell.
						int indent = (j == 0) ? iLevel : 0;
						
						// Create a per-cell style if the alignment or indent was set.
						var cellstyle = rowstyle;
						// Alignment or indent needs a separate style object because rowstyle is
						// shared by every cell in the row. The row's fields are copied into a
						// fresh style instead of changing the shared one. A left-aligned cell with
						// no indent reuses rowstyle, which may be null.
						if( horzAlign != 0 ||  indent > 0 ) {
	                        cellstyle = new ExcelCellStyle() {
	                            Bold = rowstyle != null ? rowstyle.Bold : false,
	                            Italic = rowstyle != null ? rowstyle.Italic : false,
	                            ForeColor = rowstyle != null ? rowstyle.ForeColor : Color.Empty,
	                            BackColor = rowstyle != null ? rowstyle.BackColor : Color.Empty,
	                            FontSize = rowstyle != null ? rowstyle.FontSize : 0,
	                            HAlign = horzAlign,
	                            Indent = indent
	                        };
                        }
                        
						// Set cell.
                        Excel.SetCell(rowIndex + 1, j, sValue, cellstyle );
                    }
				}
				
				//
				// Get the excel data and write to the output file.
				//
				byte[] buf = Excel.ToBytes();
				// WriteAllBytes creates the file or overwrites an existing one at sPathname.
				System.IO.File.WriteAllBytes(sPathname, buf);
			}
			catch (Exception ex) {
                // Errors are shown, not rethrown, so a caller cannot tell from the call whether
                // the file was written.
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
		}
		
		// Horizontal alignment codes: 0 = left, 1 = center, 2 = right
		private int GetSimpleExcelHorzAlign(DataGridViewColumn col)
		{
			// Only the horizontal part of the nine alignments matters. NotSet and the three Left
			// values all map to 0.
			switch(col.DefaultCellStyle.Alignment)
			{
				case DataGridViewContentAlignment.TopCenter:
				case DataGridViewContentAlignment.MiddleCenter:
				case DataGridViewContentAlignment.BottomCenter:
					return 1;
				case DataGridViewContentAlignment.TopRight:
				case DataGridViewContentAlignment.MiddleRight:
				case DataGridViewContentAlignment.BottomRight:
					return 2;
				default:
					return 0;
			}
		}

		// Excel horzalign: xlHAlignLeft xlHAlignCenter xlHAlignRight xlHAlignDistributed
		private Excel.XlHAlign GetExcelColumnHorzAlign(DataGridViewColumn DataGridViewColumn)
		{
			// The same three-way mapping as the simple exporters, expressed as Excel interop
			// constants.
			switch(DataGridViewColumn.DefaultCellStyle.Alignment)
			{
				case DataGridViewContentAlignment.TopCenter:
				case DataGridViewContentAlignment.MiddleCenter:
				case DataGridViewContentAlignment.BottomCenter:
					return Excel.XlHAlign.xlHAlignCenter;
				case DataGridViewContentAlignment.TopRight:
				case DataGridViewContentAlignment.MiddleRight:
				case DataGridViewContentAlignment.BottomRight:
					return Excel.XlHAlign.xlHAlignRight;
				default:
					return Excel.XlHAlign.xlHAlignLeft;
			}
		}
		
		// Word columns use the per-line tab align
		private Word.WdAlignmentTabAlignment GetWordColumnHorzAlign(DataGridViewColumn DataGridViewColumn)
		{
			// Gives the tab-stop alignment that ExportToWord uses when it places each visible
			// column's stop.
			switch(DataGridViewColumn.DefaultCellStyle.Alignment)
			{
				case DataGridViewContentAlignment.TopCenter:
				case DataGridViewContentAlignment.MiddleCenter:
				case DataGridViewContentAlignment.BottomCenter:
					return Word.WdAlignmentTabAlignment.wdCenter;
				case DataGridViewContentAlignment.TopRight:
				case DataGridViewContentAlignment.MiddleRight:
				case DataGridViewContentAlignment.BottomRight:
					return Word.WdAlignmentTabAlignment.wdRight;
				default:
					return Word.WdAlignmentTabAlignment.wdLeft;
			}
		}

	 	///************************************************************************
		/// Releases a COM Object and handles garbage collection.
		/// 
		/// @param obj COM object to release.
		///************************************************************************
		private void ReleaseComObject(Object obj)
		{
			try
			{
				// Marshal.ReleaseComObject decrements the runtime callable wrapper's reference
				// count on the COM object.
				Marshal.ReleaseComObject(obj);
				obj = null;
			}
			catch (Exception ex)
			{
				obj = null;
				// A release failure is reported in a message box, not thrown, so the calling
				// export still returns normally.
				MessageBox.Show("Exception Occured while releasing object " + ex.ToString());
			}
			finally
			{
				// Forces a full garbage collection on every call, whether or not the release
				// succeeded.
				GC.Collect();
			}
		}

        // Normally displayed in bold
        public bool IsRowSummary( DataTable DataTable, DataRow DataRow )
        {
	        // A null row counts as not a summary.
	        if( DataRow == null )
	            return false;
	            
			// The summary column is optional, and when it is present its value is converted by
			// Globals.StringToBool.
			if ( DataTable.Columns[BaseDataSet.COL_SUMMARY] != null && Globals.StringToBool(DataRow[BaseDataSet.COL_SUMMARY]) ) {
			    return true;
            }
            return false;
		}
		
		//
		// Return the cell indent level
		//
		public int GetRowIndentLevel( DataTable DataTable, DataRow DataRow )
		{
	        // A null row has level 0.
	        if( DataRow == null )
	            return 0;
	            
			// Without a level column every row is level 0. Otherwise the stored value goes through
			// Globals.StringToLong.
			if ( DataTable.Columns[BaseDataSet.COL_LEVEL] != null ) {
				return Globals.StringToLong(DataRow[BaseDataSet.COL_LEVEL]);
            }
			return 0;
		}
		
        //------------------------------------------------------------------------------
        // Export to Simple Word Format
        //
        // Uses the lightweight SimpleMsWordExport class.
        //------------------------------------------------------------------------------
        public void ExportWithSimpleMsWord( DataGridView DataGridView, DataTable GridDataTable, string sPathname )
        {
	        // Follows the same steps as the simple Excel export, but with Word cell styles and
	        // SimpleMsWordExport, and its errors are reported the same way.
	        try 
	        {
				var doc = new SimpleMsWordExport();
				
				// Only visible columns are exported, and a column's list position becomes its
				// table column in the document.
				List<DataGridViewColumn> ColumnList = new List<DataGridViewColumn>();
				for(int i=0; i<DataGridView.Columns.Count; i++) 
				{
					if(DataGridView.Columns[i].Visible) {
						ColumnList.Add(DataGridView.Columns[i]);
				    }
				}
				
				//
				// Set column widths
				//
				for(int i=0; i<ColumnList.Count; i++) {
					// Grid pixel width is multiplied by 15, e.g. a 100-pixel column becomes 1500
					// in SimpleMsWordExport's width units.
					doc.SetColumnWidth( i, ColumnList[i].Width * 15 );
				}
				
				//
				// Set column header text
				//
			    for(int j=0; j<ColumnList.Count; j++) 
				{
					// Pull column header from DataGridView, not underlying data table.
					// Datagrid view column names can change depending upon runtime options.
                    String strValue = ColumnList[j].HeaderText.Replace("▼","").Replace("▲","").Trim();

					// Header cells are bold on light gray and take the column's horizontal
					// alignment.
					var boldstyle = new WordCellStyle() {
						Bold = true,
						BackColor = Color.LightGray,
						HAlign = GetSimpleWordHorzAlign(ColumnList[j])
					};
					// The header is row 0, so data rows are written one lower.
					doc.SetCell(0, j, strValue, boldstyle );
				}
				
				//
				// Add rows
				//
				for (int rowIndex=0; rowIndex < DataGridView.Rows.Count; rowIndex++)
				{
					//---
					// Extract row text format information
					// We want rows the bold based on GridDataTable, not DataGridView()...
					//---
					DataRow DataRow = GridDataTable.Rows[rowIndex];
					// The DataTable row at the grid row's index supplies all formatting, so the
					// table must be at least as long as the grid and in the same order.
					bool bSummary = IsRowSummary(GridDataTable, DataRow);
					int iLevel = GetRowIndentLevel(GridDataTable, DataRow); 

                    // backColor counts only when bBackColorSet is true. foreColor stays empty
                    // unless a non-white color is parsed.
                    Color backColor = Color.Empty;  bool bBackColorSet = false;
                    Color foreColor = Color.Empty;                  // only use if not empty

					// The background column may be absent, in which case the row keeps no
					// background.
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWBKCOLOR] != null && DataRow[BaseDataSet.COL_ROWBKCOLOR] != null )
					{
						string sBackColor = DataRow[BaseDataSet.COL_ROWBKCOLOR].ToString();
						// An empty or "0" background gives a default shade only to summary rows.
						if ( string.IsNullOrEmpty(sBackColor) || sBackColor == "0" )
						{
							if ( bSummary == true )
							{
                                // Level 0 summaries get LightSteelBlue and deeper ones AliceBlue.
                                backColor = iLevel > 0 ? Color.AliceBlue : Color.LightSteelBlue;
                                bBackColorSet = true;
                            }
						}
						else
						{
							// Other values are parsed by Globals.StringToColor with White as its
							// second argument.
							backColor = Globals.StringToColor(sBackColor, Color.White);
							bBackColorSet = true;
						}
                    }
					
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataRow[BaseDataSet.COL_ROWTEXTCOLOR] != null )
					{
						string sForeColor = DataRow[BaseDataSet.COL_ROWTEXTCOLOR].ToString();
						if ( !string.IsNullOrEmpty(sForeColor) )
						{
							Color tempColor = Globals.StringToColor(sForeColor, Color.Black);
							// Opaque white is skipped so the default text color applies.
							if ( tempColor.A != 255 ||  tempColor.R != 255 ||  tempColor.G != 255 ||  tempColor.B != 255 )
								foreColor = tempColor;
						}
					}
					
					// The multiplier defaults to 1, and only values above 1 change it.
					double dRowHeightMult = 1;
					if ( GridDataTable.Columns[BaseDataSet.COL_ROWHEIGHTMULT] != null && DataRow[BaseDataSet.COL_ROWHEIGHTMULT] != null )
					{
						string sRowHeightMult = DataRow[BaseDataSet.COL_ROWHEIGHTMULT].ToString();
                        if ( string.IsNullOrEmpty(sRowHeightMult) == false )
						{
							double dTemp = Globals.StringToDouble(sRowHeightMult);
							if ( dTemp > 1 )
							    dRowHeightMult = dTemp;
						}
					}

                    // A taller row starts out bold, before the style bits are read.
                    bool f_bold = dRowHeightMult > 1;
                    bool f_italic = false;

					if ( GridDataTable.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null && DataRow[BaseDataSet.COL_ROWFONTSTYLE] != null )
					{
						string sFontStyle = DataRow[BaseDataSet.COL_ROWFONTSTYLE].ToString();
                        if ( string.IsNullOrEmpty(sFontStyle) == false )
						{
							// Bit 1 adds bold and bit 2 italic. Underline and strikeout bits are
							// not used here.
							long lFontStyle = Globals.StringToLong(sFontStyle);
							if ( (lFontStyle & 1) != 0 )  
                            {
                                f_bold = true;
                            }
							if ( (lFontStyle & 2) != 0 )  
                            {
                                f_italic = true;
                            }
                        }
                    }

                    // Build row style.
                    // Don't create a row style if we don't need to use one.

                    WordCellStyle rowstyle = null;
                    // A row with none of these settings keeps a null style.
                    if( bBackColorSet || 
                        foreColor.IsEmpty == false || 
                        f_bold || 
                        f_italic ||
                        dRowHeightMult > 1 )
                    {
                        // Size is 11 points times the multiplier, e.g. 2 gives 22, and 0 leaves
                        // the default.
                        rowstyle = new WordCellStyle() {
                            Bold = f_bold,
                            Italic = f_italic,
                            ForeColor = foreColor,
                            BackColor = bBackColorSet ? backColor : Color.Empty,
                            FontSize = (dRowHeightMult > 1) ? (float)(11.0 * dRowHeightMult) : 0
                        };
                    }

                    //---
                    // Extract row data
                    //---
					for (int j=0; j<ColumnList.Count; j++) 
					{
						// The grid cell is read by column.Index, while j is the position in the
						// document table.
						DataGridViewColumn column = ColumnList[j];

						// Get cell text.
						// Some columns are not drawn the standard way, so just leave them blank.
						string sValue = string.Empty;
                        // The Gantt columns are written as empty cells.
                        if (column.Name != "Gantt_Property" && column.Name != "Gantt" ) 
	                    {
	                        object ocellVal = DataGridView.Rows[rowIndex].Cells[column.Index].Value;
	                        if ( ocellVal != null)
	                            sValue = ocellVal.ToString();
	                    }
	                        
						// Get cell align and indent
						int horzAlign = GetSimpleWordHorzAlign(column); 
						// The indent goes on the first exported column only.
						int indent = (j == 0) ? iLevel : 0;
						
						// Create a per-cell style if the alignment or indent was set.
						var cellstyle = rowstyle;
						// A new style copies the shared row fields and adds alignment and indent,
						// so other cells in the row are not affected.
						if( horzAlign != 0 ||  indent > 0 ) {
	                        cellstyle = new WordCellStyle() {
	                            Bold = rowstyle != null ? rowstyle.Bold : false,
	                            Italic = rowstyle != null ? rowstyle.Italic : false,
	                            ForeColor = rowstyle != null ? rowstyle.ForeColor : Color.Empty,
	                            BackColor = rowstyle != null ? rowstyle.BackColor : Color.Empty,
	                            FontSize = rowstyle != null ? rowstyle.FontSize : 0,
	                            HAlign = horzAlign,
	                            Indent = indent
	                        };
                        }
                        
						// Set cell.
                        doc.SetCell(rowIndex + 1, j, sValue, cellstyle );
                    }
				}
				
				//
				// Get the word data and write to the output file.
				//
				byte[] buf = doc.ToBytes();
				// Creates the file or overwrites an existing one.
				System.IO.File.WriteAllBytes(sPathname, buf);
			}
			catch (Exception ex) {
                // The message box replaces any exception, so the caller sees a normal return.
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
		}
		
		// Horizontal alignment codes: 0 = left, 1 = center, 2 = right
		private int GetSimpleWordHorzAlign(DataGridViewColumn col)
		{
			// Center values map to 1, right values to 2, and everything else (including NotSet) to
			// 0.
			switch(col.DefaultCellStyle.Alignment)
			{
				case DataGridViewContentAlignment.TopCenter:
				case DataGridViewContentAlignment.MiddleCenter:
				case DataGridViewContentAlignment.BottomCenter:
					return 1;
				case DataGridViewContentAlignment.TopRight:
				case DataGridViewContentAlignment.MiddleRight:
				case DataGridViewContentAlignment.BottomRight:
					return 2;
				default:
					return 0;
			}
		}

        //-----------------------------------------------------------------------------------
        // Export to Word format
        //-----------------------------------------------------------------------------------
        public void ExportToWord( DataGridView DataGridView, DataTable GridDataTable, string sPathname )
        {
	        // Everything from starting Word to releasing it sits in one try block, so Quit and the
	        // releases at the end run only when every earlier step succeeds.
	        try 
	        {
				// Starts a separate Word instance, kept hidden while the rows are typed.
				var WordApplication = new Word.Application();
				WordApplication.ShowAnimation = false;
				WordApplication.Visible = false;
				object missing = Type.Missing;

				// With every optional argument missing, Documents.Add creates a new blank
				// document.
				Word.Document oDoc = WordApplication.Documents.Add(ref missing, ref missing, ref missing, ref missing);
				// Landscape is set before the page width is read, so the widths below are
				// landscape measurements.
				oDoc.PageSetup.Orientation = Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape;
				
				// The total visible grid width turns each column width into a share of the
				// printable line.
				int DataGridView_totalwidth = GetTotalVisibleColumnWidth(DataGridView);
				double dPageWidth = WordApplication.PointsToInches(oDoc.PageSetup.PageWidth);
				double dLeftMargin = WordApplication.PointsToInches(oDoc.PageSetup.LeftMargin);
				double dRightMargin = WordApplication.PointsToInches(oDoc.PageSetup.RightMargin);
				// Printable width in inches, e.g. an 11-inch page with 1-inch margins gives 9
				// inches.
				double dTextPrintableArea = dPageWidth - dLeftMargin - dRightMargin;
				
				// No space after paragraphs, so each grid row prints as one tight line.
				WordApplication.Selection.ParagraphFormat.SpaceAfter = 0;
				
				//
				// Set Tabs
				//
				DataGridViewColumn ColName = DataGridView.Columns[ BaseDataSet.COL_NAME ];
				// Counts visible columns from 1. In the row loop, i == 1 marks the first visible
				// column.
				int i = 1;
				double tabX = 0;
				// Each visible column gets a stop at the sum of the printed widths before it. For
				// example, with 9 printable inches and visible widths 100 and 200 out of 300,
				// stops fall at 0 and 3 inches.
				for (int ColIndex = 1; ColIndex < DataGridView.Columns.Count + 1; ColIndex++)
				{
					DataGridViewColumn Col = DataGridView.Columns[ColIndex-1];
					if (Col.Visible) 
					{
						double dColWidthPct = (double)Col.Width / (double)DataGridView_totalwidth;
						double dColPrtWidth = dTextPrintableArea * dColWidthPct;
						Word.WdAlignmentTabAlignment HorzAlign = GetWordColumnHorzAlign( Col );
						object Align = HorzAlign;
						object miss = System.Reflection.Missing.Value;
						// The stops are added to the current selection's paragraph format, which
						// the rows typed afterwards use.
						WordApplication.Selection.ParagraphFormat.TabStops.Add(WordApplication.InchesToPoints((float)tabX), ref Align, ref miss);
						tabX += dColPrtWidth;
						i++;
					}
				}

				//
				// Set the text	
				//
				for ( int rowIndex = 0; rowIndex<DataGridView.Rows.Count; rowIndex++ )
				{
					//---
					// Tab but don't end-paragraph...
					//---
					DataGridViewRow DataGridViewRow = DataGridView.Rows[rowIndex];

					//---
					// Mark begin
					//---
					object begin = WordApplication.Selection.End;
					
					//---
					// Output one line per table row with tabs
					//---
					i = 1;
					// Each visible cell is typed followed by a tab, including the last one, so
					// every field lands at its column's stop.
					for (int ColIndex=0; ColIndex < DataGridView.Columns.Count; ColIndex++)
					{
						if(DataGridView.Columns[ColIndex].Visible == true)
						{
							// A null cell is written as an empty string.
							string cellval = Convert.ToString(DataGridView.Rows[rowIndex].Cells[ColIndex].Value);
							// The indent level is read from the grid row's level cell, and only
							// when both the level and name cells hold values.
							int level = 0;
                            if(DataGridViewRow.Cells[BaseDataSet.COL_LEVEL].Value != null &&
                               DataGridViewRow.Cells[BaseDataSet.COL_NAME].Value != null)         // NRE when called from wipactivity
                            {

	    						// Globals.StringToLong converts the cell value to a level.
	    						level = Globals.StringToLong(DataGridViewRow.Cells[BaseDataSet.COL_LEVEL].Value);
                                
    							// Set indent for first column
    							if(i == 1)
    							{
    								// Indent is 0.1 inch per level on the whole paragraph, e.g.
    								// level 3 gives 0.3 inch, or 21.6 points.
    								WordApplication.Selection.ParagraphFormat.LeftIndent = WordApplication.InchesToPoints( level * .1f );
    							}
                            }

							// TypeText inserts at the selection and moves it forward, so the begin
							// and end marks bracket exactly this row's text.
							WordApplication.Selection.TypeText(cellval);
							WordApplication.Selection.TypeText("\t");
							i++;
						}
					}
					
					//---
					// Mark end of row
					//---
					object end = WordApplication.Selection.End;
					// A range over only this row's text, so the formatting below touches no other
					// row.
					var re = oDoc.Range(ref begin, ref end);
					
					//---
					// OPTIONAL: Emulate summary tasks by making them bold.
					// In the future could further customize this.
					//---
					if( DataGridViewRow.Cells[BaseDataSet.COL_ROWHEIGHTMULT] != null &&
					    DataGridViewRow.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value != null &&
						Globals.StringToDouble(DataGridViewRow.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString()) > 1 )
                    {
                        // A row taller than normal is shown in bold, the same rule the simple
                        // exporters use.
                        re.Font.Bold = 1;
                    }
						
					// All four style bits apply here: 1 bold, 2 italic, 4 underline, 8
					// strikethrough, e.g. 5 gives bold underlined text.
					if ( DataGridViewRow.Cells[BaseDataSet.COL_ROWFONTSTYLE] != null && DataGridViewRow.Cells[BaseDataSet.COL_ROWFONTSTYLE].Value != null )
					{
						string FontStyle = DataGridViewRow.Cells[BaseDataSet.COL_ROWFONTSTYLE].Value.ToString();
                        if ( string.IsNullOrEmpty(FontStyle) == false )
                        {
	                        long font_style = Globals.StringToLong(FontStyle);
	                        if ( (font_style & 1) != 0 )  re.Font.Bold = 1;
	                        if ( (font_style & 2) != 0 )  re.Font.Italic = 1;
	                        if ( (font_style & 4) != 0 )  re.Font.Underline = Word.WdUnderline.wdUnderlineSingle;
	                        if ( (font_style & 8) != 0 )  re.Font.StrikeThrough = 1;
                        }
                    }
						
					if ( DataGridViewRow.Cells[BaseDataSet.COL_ROWTEXTCOLOR] != null && DataGridViewRow.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value != null )
					{
						string TextColor = DataGridViewRow.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value.ToString();
                        if ( string.IsNullOrEmpty(TextColor) == false )
						{
							Color c = Globals.StringToColor(TextColor, Color.Black); 
							// Opaque white text is printed black instead.
							if( c.A == 255 && c.R == 255 && c.B == 255 && c.G == 255 )
								c = Color.Black;
								
							// WdColor packs red in the low byte, then green, then blue. For
							// example, (255, 128, 0) gives 255 + 128 × 256 = 33023.
							Word.WdColor colorref = (Word.WdColor)(c.R + 0x100 * c.G + 0x10000 * c.B);
							re.Font.Color = colorref;
						}
					}

					//
					// Terminate paragraph so row can be formatted
					//
					WordApplication.Selection.TypeText("\r\n");
				}
				
				// SaveAs2 takes the name by reference as an object, and every other argument is
				// passed as missing.
				object filename = sPathname;
				oDoc.SaveAs2( ref filename, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
				// The document is closed, then Word is quit, and only after that are the COM
				// wrappers released, document first and application second.
				oDoc.Close(ref missing, ref missing, ref missing);
				WordApplication.Quit(ref missing, ref missing, ref missing);

				// Each release also forces a garbage collection.
				ReleaseComObject(oDoc);
				ReleaseComObject(WordApplication);
			} 
			catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
		}
		
		/// <summary>
		/// Sum of the visible column widths in pixels, or 0 when no column is visible. The loop
		/// runs ColIndex from 1 and reads ColIndex-1, so it covers every column once.
		/// </summary>
		public int GetTotalVisibleColumnWidth(DataGridView DataGridView)
		{
			int width = 0;
			int i = 1;
			for (int ColIndex = 1; ColIndex < DataGridView.Columns.Count + 1; ColIndex++)
			{
				DataGridViewColumn Col = DataGridView.Columns[ColIndex-1];
				if (Col.Visible) 
				{
					width += Col.Width;
					i++;
				}
			}
			return width;
		}
		
        //-----------------------------------------------------------------------------------
        // Draw DataGridView and DataTable to a value sepparated text file with column headers
        // I.E. CSV format 
        //-----------------------------------------------------------------------------------
        public void ExportToValueSeparatedText( DataGridView DataGridView, DataTable GridDataTable, string sPathname, string sSep )
        {
	        try 
	        {
				// StreamWriter with a path creates or overwrites the file and writes UTF-8 text.
				using(TextWriter tw = new StreamWriter(sPathname))
				{
	                  // Writes the header line from the visible columns' header text.
	                  for(int i=0; i<DataGridView.Columns.Count; i++) 
	                  {
	                      if(DataGridView.Columns[i].Visible)
	                      {
	                          String strValue;
	                          strValue = DataGridView.Columns[i].HeaderText;
	                          // Only the presence of the separator triggers quoting, e.g. with ","
	                          // the header Cost, total is written between double quotes.
	                          if (strValue.IndexOf(sSep) >= 0) 
	                              strValue = '"' + strValue + '"';
	                          // The sort arrows are removed after the quoting test.
	                          strValue = strValue.Replace("▼","");			// Remove column sort indicator
	                          strValue = strValue.Replace("▲","");
	                          
	                          tw.Write(strValue);
	                          // The separator test compares against the grid's last column index,
	                          // not the last visible one, so a hidden final column leaves a
	                          // separator at the end of each line.
	                          if (i != DataGridView.Columns.Count - 1)
	                              tw.Write(sSep);
	                      }
	                  }
	                  // Ends the header line before the rows start.
	                  tw.WriteLine();
	                     
	                  // One text line per grid row, taken from grid values rather than the
	                  // DataTable.
	                  for(int i=0; i<DataGridView.Rows.Count; i++) 
	                  {
	                      for(int j=0; j<DataGridView.Columns.Count; j++) 
	                      {
	                          if(DataGridView.Columns[j].Visible)
	                          {
	                              // A null cell value is written as an empty string.
	                              String strValue = Convert.ToString(DataGridView.Rows[i].Cells[j].Value);
	                              // The quoting rule matches the header's: wrap only when the
	                              // value holds the separator.
	                              if (strValue.IndexOf(sSep) >= 0) {
	                                  strValue = '"' + strValue + '"'; 
	                              }
	                              
	                              tw.Write(strValue);
	                              // The same last-grid-column test decides the trailing separator
	                              // for data lines.
	                              if (j != DataGridView.Columns.Count - 1)
	                                  tw.Write(sSep);
	                          }
	                      }
	                      tw.WriteLine();
				    }
				} // tw.close is automatic
			} 
			catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
		}
		
        //-----------------------------------------------------------------------------------
        // Draw DataGridView and DataTable to an HTML file with column headers
        //-----------------------------------------------------------------------------------
        public void ExportToHtml( DataGridView DataGridView, DataTable GridDataTable, string sPathname )
        {
        	try
	        {	
                // The whole page is built in memory before anything is written.
                String strHtml = ConvertDataGridViewToHTMLWithFormatting(DataGridView);
                // WriteAllText creates the file or overwrites it with UTF-8 text.
                System.IO.File.WriteAllText(sPathname, strHtml);
            }
			catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }
		}
		
		//---
		// Convert to HTML format
		//---
        public string ConvertDataGridViewToHTMLWithFormatting(DataGridView dgv)
        {
            //---
            // Convert the grid contents to an HTML string
            //---
            StringBuilder HTMLString = new StringBuilder();

            //---
            // Begin the HTML page
            //---
            HTMLString.AppendLine("<html><body><center><table border='1' cellpadding='0' cellspacing='0'>");

            //---
            // Add the columns names (table headers)
            //---
            HTMLString.AppendLine("<tr>");
       		// Header cells for visible columns, each opened with its style and closed after the
       		// font-wrapped text.
       		for (int i = 0; i < dgv.Columns.Count; i++)
       		{
       			DataGridViewColumn col = dgv.Columns[i];
		        if( col != null && col.Visible)
		        {
                	// Header text with the sort arrows stripped.
                	String ColumnName = dgv.Columns[i].HeaderText;
                	ColumnName = ColumnName.Replace("▼","");			// Remove column sort indicator
                	ColumnName = ColumnName.Replace("▲","");

                	// Appends only the opening td tag; the caller adds the content and the closing
                	// tag.
                	HTMLString.Append( DGVHeaderCellToHTMLWithFormatting(dgv, i) );
                	// Uses the header cell's own style font. A null font passes the text through
                	// plain.
                	HTMLString.Append( DGVCellFontAndValueToHTML(ColumnName, dgv.Columns[i].HeaderCell.Style.Font) );    
					HTMLString.AppendLine("</td>");
		        }
            }
            HTMLString.AppendLine("</tr>");

            //---
            // Add the rows
            //---
	        for (int i = 0; i < dgv.Rows.Count; i++)
	        {
	            // One table row per grid row.
	            HTMLString.AppendLine("<tr>");
	            
	            // Each cell's owning column is looked up so that hidden columns are skipped.
	            foreach (DataGridViewCell Cell in dgv.Rows[i].Cells)
	            {
	       			DataGridViewColumn col = dgv.Columns[Cell.ColumnIndex];
			        if( col != null && col.Visible)
			        {
						// AppendLine puts the opening tag, the value and the closing tag on
						// separate lines inside the cell.
						HTMLString.AppendLine( DGVCellToHTMLWithFormatting(dgv, i, Cell.ColumnIndex)  );
				
						// A null value becomes an empty cell.
						string strValue = Cell.Value == null ? string.Empty : Cell.Value.ToString();
		                // Only the cell's own style font is consulted. A cell with no font set on
		                // its style gets plain text.
		                HTMLString.AppendLine( DGVCellFontAndValueToHTML( strValue, Cell.Style.Font) );
					    HTMLString.AppendLine("</td>");
			        }
	            }
	            
	            HTMLString.AppendLine("</tr>");
	        }

			//---
			// Finish
			//---
			HTMLString.AppendLine("</table></center></body></html>");
           	// The result is a complete HTML document, used both for files and for the clipboard.
           	return HTMLString.ToString();
        }

        #region DataGridViewToHtml

        /// <summary>
        /// Returns the opening td tag with header colors and alignment, or an empty string for a
        /// missing or hidden column.
        /// </summary>
        public string DGVHeaderCellToHTMLWithFormatting(System.Windows.Forms.DataGridView dgv, int col) 
        {
        	DataGridViewColumn Col = dgv.Columns[col];
	        if( Col == null || !Col.Visible)
				return "";
						
            StringBuilder bldr = new StringBuilder();
            bldr.Append("<td");
            // Colors come from the header cell's own style. Unset colors add nothing.
            bldr.Append(DGVCellColorToHTML(dgv.Columns[col].HeaderCell.Style.ForeColor, dgv.Columns[col].HeaderCell.Style.BackColor));
            // Header alignment is passed as both the cell value and the fallback, so NotSet adds
            // no align attributes.
            bldr.Append(DGVCellAlignmentToHTML(dgv.Columns[col].HeaderCell.Style.Alignment, dgv.Columns[col].HeaderCell.Style.Alignment));
            bldr.Append(">");
            return bldr.ToString();
        }

        /// <summary>
        /// Returns the opening td tag for a data cell, or an empty string for a missing or hidden
        /// column.
        /// </summary>
        public string DGVCellToHTMLWithFormatting(System.Windows.Forms.DataGridView dgv, int row, int col)
        {
        	DataGridViewColumn Col = dgv.Columns[col];
	        if( Col == null || !Col.Visible)
				return "";
					 
            StringBuilder bldr = new StringBuilder();
            bldr.Append("<td");
            // Uses only the colors set on this cell's own style.
            bldr.Append(DGVCellColorToHTML(dgv.Rows[row].Cells[col].Style.ForeColor, dgv.Rows[row].Cells[col].Style.BackColor));
            // The cell's alignment wins. When it is NotSet, the column's default cell style
            // alignment is used.
            bldr.Append(DGVCellAlignmentToHTML(dgv.Rows[row].Cells[col].Style.Alignment, Col.DefaultCellStyle.Alignment));
            bldr.Append(">");
            return bldr.ToString();
        }

        /// <summary>
        /// Builds a style attribute from the colors that are set, treating a color whose Name is
        /// "0" (as Color.Empty reports) as unset.
        /// </summary>
        public string DGVCellColorToHTML(Color foreColor, Color backColor)
        {
            // With neither color set, no attribute is written.
            if (foreColor.Name == "0" && backColor.Name == "0")
            {
                return string.Empty;
            }

            StringBuilder bldr = new StringBuilder();
            bldr.Append(" style=\"");

            // Both colors are set, so both properties are written.
            if (foreColor.Name != "0" && backColor.Name != "0")
            {
                bldr.Append("color:#");
                // Written as RRGGBB hex with alpha dropped, e.g. (255, 0, 128) becomes FF0080.
                string sColor = foreColor.R.ToString("X2") + foreColor.G.ToString("X2") + foreColor.B.ToString("X2");
                bldr.Append(sColor);
                bldr.Append("; background-color:#");
                sColor = backColor.R.ToString("X2") + backColor.G.ToString("X2") + backColor.B.ToString("X2");
                bldr.Append(sColor);
            }
            else if (foreColor.Name != "0" && backColor.Name == "0")
            {
                // Only the text color is set.
                bldr.Append("color:#");
                string sColor = foreColor.R.ToString("X2") + foreColor.G.ToString("X2") + foreColor.B.ToString("X2");
                bldr.Append(sColor);
            }
            else
            {
                // Only the background is set.
                bldr.Append("background-color:#");
                string sColor = backColor.R.ToString("X2") + backColor.G.ToString("X2") + backColor.B.ToString("X2");
                bldr.Append(sColor);
            }

            // Closes the quoted style value.
            bldr.Append(";\"");
            return bldr.ToString();
        }

        //-------------------------------------------------------------------------------------
        // Normal font is Arial 10.
        // Makes use of bold, italic, underline, strikethough, font family and size.
        //-------------------------------------------------------------------------------------
        public string DGVCellFontAndValueToHTML(string value, Font font)
        {
            // && binds tighter than ||. The raw value is returned when the font is null, or when
            // it equals the baseline font and has no bold, italic, underline or strikeout.
            if (font == null || font == this.Font && !(font.Bold | font.Italic | font.Underline | font.Strikeout) )
            {
                return value;
            }

            StringBuilder bldr = new StringBuilder();
            // A space goes in front of any styled content.
            bldr.Append(" ");

            //---
            // Output style codes
            //---            
            if (font.Bold)   bldr.Append("<b>");
            // Tags open in the order bold, italic, strike, underline and close in reverse, so they
            // nest properly.
            if (font.Italic)  bldr.Append("<i>");
            if (font.Strikeout)  bldr.Append("<strike>");
            if (font.Underline)  bldr.Append("<u>");

            //---
            // Output font family
            //---   
            // <span style="font-family: Arial, Helvetica, sans-serif; "> ... </span>
            
            string sFontSize = String.Empty;
            // The size is written only when it differs from 10 points, e.g. 12 gives font-size:
            // 12pt;.
            if(font.Size != this.Font.Size) {
               sFontSize = "font-size: " + font.Size.ToString() + "pt;"; 
            }

            // The span, and with it any font-size, is emitted only when the family differs from
            // Arial, so a different size in Arial is not written.
            if( font.FontFamily.Name != this.Font.Name )
            {
            	bldr.Append("<span style=\"font-family: ");
            	bldr.Append(font.FontFamily.Name);
            	bldr.Append("; ");
            	bldr.Append(sFontSize);
            	bldr.Append("\">");
            }
            
            //---
            // Output cell value
            //---            
            bldr.Append(value);
            
            //---
            // Terminate style codes
            //---            
            if (font.FontFamily.Name != this.Font.Name)
            {
            	// Closes the span under the same condition that opened it.
            	bldr.Append("</span>");
            }
            
            // Closing tags mirror the opening order in reverse.
            if (font.Underline)  bldr.Append("</u>");
            if (font.Strikeout)  bldr.Append("</strike>");
            if (font.Italic)  bldr.Append("</i>");
            if (font.Bold)  bldr.Append("</b>");
            
            return bldr.ToString();
        }

       /// <summary>
       /// Returns align and valign attributes, or an empty string when both alignments are NotSet.
       /// </summary>
       public string DGVCellAlignmentToHTML(DataGridViewContentAlignment CellAlign, DataGridViewContentAlignment ColumnAlign)
        {
            // 0 is DataGridViewContentAlignment.NotSet.
            if (CellAlign == 0 && ColumnAlign == 0)
            {
                return string.Empty;
            }

            // The cell alignment is preferred, and the column alignment is only a fallback.
            DataGridViewContentAlignment overallAlign = CellAlign;

            if (overallAlign == 0)
            {
                overallAlign = ColumnAlign;
            }

            string horizontalAlignment = string.Empty;
            string verticalAlignment = string.Empty;

            // Fills both strings from the chosen alignment.
            this.CellAlignment(overallAlign, ref horizontalAlignment, ref verticalAlignment);

            StringBuilder bldr = new StringBuilder();
            bldr.Append(" align='");
            bldr.Append(horizontalAlignment);
            bldr.Append("' valign='");
            bldr.Append(verticalAlignment);
            bldr.Append("'");

            return bldr.ToString();
        }

        private void CellAlignment(DataGridViewContentAlignment align, ref string horizontalAlignment, ref string verticalAlignment)
        {
            // Maps each of the nine alignments to HTML words. NotSet or any other value falls
            // through to left and middle.
            switch (align)
            {
	            case DataGridViewContentAlignment.MiddleRight:
	                horizontalAlignment = "right";
	                verticalAlignment = "middle";
	                break;
	            case DataGridViewContentAlignment.MiddleLeft:
	                horizontalAlignment = "left";
	                verticalAlignment = "middle";
	                break;
	            case DataGridViewContentAlignment.MiddleCenter:
	                horizontalAlignment = "center";
	                verticalAlignment = "middle";
	                break;
	            case DataGridViewContentAlignment.TopCenter:
	                horizontalAlignment = "center";
	                verticalAlignment = "top";
	                break;
	            case DataGridViewContentAlignment.BottomCenter:
	                horizontalAlignment = "center";
	                verticalAlignment = "bottom";
	                break;
	            case DataGridViewContentAlignment.TopLeft:
	                horizontalAlignment = "left";
	                verticalAlignment = "top";
	                break;
	            case DataGridViewContentAlignment.BottomLeft:
	                horizontalAlignment = "left";
	                verticalAlignment = "bottom";
	                break;
	            case DataGridViewContentAlignment.TopRight:
	                horizontalAlignment = "right";
	                verticalAlignment = "top";
	                break;
	            case DataGridViewContentAlignment.BottomRight:
	                horizontalAlignment = "right";
	                verticalAlignment = "bottom";
	                break;
	           // The fallback matches MiddleLeft.
	           default:
	                horizontalAlignment = "left";
	                verticalAlignment = "middle";
	                break;
	        }
        }

        #endregion

        //-------------------------------------------------------
        // Export to clipboard as HTML format
        //-------------------------------------------------------
        public void SetClipboardText(DataGridView dgv)
        {
            // Clipboard.SetText stores the HTML source as plain Unicode text, and like any
            // Clipboard call it needs an STA thread.
            Clipboard.SetText(ConvertDataGridViewToHTMLWithFormatting(dgv));
        }

    }	//DataGridViewExporter
}	//st namespace
