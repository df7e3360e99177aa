/*
 * Customises a WinForms DataGridView bound to a DataTable that carries outline rows (a level, a
 * summary flag, a GUID, an image name), and hands one Gantt column to a GanttColumnHandler. Paint,
 * mouse, drag and row-paint events from the host form are routed here. The Gantt column is claimed
 * first, and the name column gets hand-drawn indentation, a collapse/expand rocker and an icon.
 * Collapse state for summary rows lives in per-GUID values under a key the caller passes in.
 * Clicks toggle that state and hide or show child rows. Other helpers shade rows, size rows and
 * columns, look rows up by GUID and raise RebuildGrid when the Gantt handler asks for a rebuild.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using Microsoft.Win32;

using st;
using Globals = cysafen.Globals;
using cysafen;
using wipdata;

namespace wip
{
	/// <summary>
	/// Holds no data of its own beyond the grid reference, a Gantt helper and the state of the last
	/// mouse press. Before use, set DataGridView and call UpdateGridHandlerValues so the Gantt
	/// column index is known.
	/// </summary>
	public class DataGridViewHandler
	{
		/// <summary>
		/// Public backing field; assigning it directly skips the propagation to the Gantt handler
		/// and its scale that the DataGridView property setter performs.
		/// </summary>
		public DataGridView _DataGridView;
		/// <summary>
		/// The setter pushes the same grid into GanttColumnHandler and its GanttScale so all three
		/// draw and hit-test against one control.
		/// </summary>
		public DataGridView DataGridView
		{
			get { return _DataGridView; }
			set { _DataGridView = value;
						this.GanttColumnHandler.DataGridView = value;
						this.GanttColumnHandler.GanttScale.DataGridView = value;
			}
		}

		/// <summary>
		/// Handler signature shared with subscribers of RebuildGrid; the event args wrap the grid
		/// that needs rebuilding.
		/// </summary>
		public delegate void RebuildGridEventHandler(Object sender, RebuildGridEventArgs e);
		[Description("Occurs when grid must be rebuilt")]
		public event RebuildGridEventHandler RebuildGrid;

		/// <summary>
		/// Created with the handler and never replaced, so the RebuildGrid subscription made in the
		/// constructor lasts for this object's lifetime.
		/// </summary>
		GanttColumnHandler GanttColumnHandler = new GanttColumnHandler();

		public DataGridViewHandler()
		{
			// Bubbles the Gantt handler's rebuild requests up through
			// GanttColumnHandler_RebuildGrid, Rebuild and FireRebuildGrid to this class's own
			// RebuildGrid subscribers.
			GanttColumnHandler.RebuildGrid += new GanttColumnHandler.RebuildGridEventHandler(GanttColumnHandler_RebuildGrid); 
		}

		#region private bool bMouseDownInCollapseExpand;
		/// <summary>
		/// True when the last MouseDown landed on a summary row's rocker; cleared at the start of
		/// every MouseDown.
		/// </summary>
		private bool bMouseDownInCollapseExpand;
		#endregion bool bMouseDownInCollapseExpand;

		#region private bool bMouseDownInImage;
		/// <summary>
		/// True when the last MouseDown landed within 4 pixels of the name cell's icon; MouseMove
		/// only starts a row drag while this is set.
		/// </summary>
		private bool bMouseDownInImage;
		#endregion bool bMouseDownInImage;

		#region private Rectangle rMouseDownDragBox = Rectangle.Empty;
		/// <summary>
		/// Drag threshold box centred on the last press point; Rectangle.Empty means no press
		/// inside a data cell, which blocks dragging in MouseMove.
		/// </summary>
		private Rectangle rMouseDownDragBox = Rectangle.Empty;
		#endregion private Rectangle rMouseDownDragBox = Rectangle.Empty;

		#region public void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
		/// <summary>
		/// Paint dispatcher: the Gantt header cell draws the time scale, Gantt data cells draw task
		/// bars and the name column is owner-drawn. Every other cell is left to default painting
		/// because e.Handled stays false.
		/// </summary>
		public void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
		{
			// Header-row checks come before the row bounds test because the Gantt scale is painted
			// in the column header, where e.RowIndex is -1.
			if(e.ColumnIndex < 0 || e.ColumnIndex >= DataGridView.Columns.Count) {return;}

			if( (e.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1) && e.RowIndex == -1)
			{
				this.GanttColumnHandler.DrawGanttScale(e);
				return;
			}

			// Past this point only data rows remain; row headers and all other column headers
			// return here and paint normally.
			if(e.RowIndex < 0 || e.RowIndex >= DataGridView.Rows.Count) {return;}
			DataGridViewRow DataGridViewRow = DataGridView.Rows[e.RowIndex];
			if(DataGridViewRow == null) {return;}

			DataGridViewCell Cell = DataGridViewRow.Cells[e.ColumnIndex];
			if(Cell == null) {return;}
			// Cells with a null value return before either custom branch, so such Gantt or name
			// cells paint with default behaviour.
			if(Cell.Value == null) {return;}

			// Assumes each row is bound to a DataRowView, which is the case when the DataSource is
			// a DataTable or DataView.
			DataRow drvRow = ((DataRowView)DataGridViewRow.DataBoundItem).Row;

			string sFieldName	= DataGridView.Columns[e.ColumnIndex].HeaderText;

			if( (e.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1) && e.RowIndex >= 0)
			{
				// The task set for the bar comes from the COL_RECORDSET column; the 'as' cast
				// yields null when that column holds anything other than a ProjectTaskSet.
				ProjectTaskSet ProjectTaskSet = drvRow[BaseDataSet.COL_RECORDSET] as ProjectTaskSet;
				this.GanttColumnHandler.DrawGanttCell(ProjectTaskSet, e);
				return;
			}

			DataGridViewColumn NameColumn	= DataGridView.Columns[BaseDataSet.COL_NAME];
			if(NameColumn != null && e.ColumnIndex == NameColumn.Index )
			{
				DrawHierarchyCell(sender, e, sCollapseExpandRegKey);
			}
		}
		#endregion public void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)

		#region private void DrawHierarchyCell(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
		/// <summary>
		/// Layout runs left to right from the cell's left padding: an optional rocker plus an 8
		/// pixel gap, an optional icon, then the text centred vertically. SetGridNameCellLevel sets
		/// the padding, so deeper levels start further right. Setting e.Handled stops the grid
		/// drawing the value a second time.
		/// </summary>
		private void DrawHierarchyCell(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
		{
			e.Graphics.SetClip(e.CellBounds);
			// Background is painted first so the rocker, icon and text are drawn on top of the
			// selection or row colour.
			e.PaintBackground(e.ClipBounds, true);

			e.Graphics.SetClip(e.CellBounds);

			DataGridViewCell Cell = DataGridView[e.ColumnIndex, e.RowIndex];
			DataGridViewRow DataGridViewRow = DataGridView.Rows[e.RowIndex];
			DataRow drvRow = ((DataRowView)DataGridViewRow.DataBoundItem).Row;

			Rectangle rImage							= e.CellBounds;
			Rectangle rText								= e.CellBounds;

			rImage.Offset(e.CellStyle.Padding.Left, 0);
			rText.Offset(e.CellStyle.Padding.Left, 0);

			string sRowGuid				= GetRowGuid(DataGridViewRow);

			DataGridViewColumn SummaryColumn	= DataGridView.Columns[BaseDataSet.COL_SUMMARY];
			if(SummaryColumn != null && SummaryColumn.Index >= 0)
			{
				int nSummaryColumnIndex	= SummaryColumn.Index;
				// Only summary rows get a rocker. The summary flag is read from the bound DataRow,
				// not from the grid cell.
				if(Globals.StringToBool(drvRow[nSummaryColumnIndex].ToString()))
				{
					// A true stored value for this row's GUID means collapsed, so the expand glyph
					// is shown; when no value is stored the row counts as expanded and the
					// collapse glyph is shown.
					Image ImageRocker = (Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid)) ? Images.GetImageStatic(Images.ROCKER_EXPAND) : Images.GetImageStatic(Images.ROCKER_COLLAPSE)) as Bitmap;
					// The rocker's position comes from GetCollapseExpandControlRect, the same
					// rectangle MouseDownNameCol hit-tests, so drawing and clicking stay aligned.
					Rectangle rImageRocker = GetCollapseExpandControlRect(Cell);
					e.Graphics.DrawImage(ImageRocker, rImageRocker);
					// Both the icon and text rectangles move past the rocker; GetImageRect applies
					// the same width + 8 shift when hit-testing.
					rImage.Offset(ImageRocker.Width + 8, 0);
					rText.Offset(ImageRocker.Width + 8, 0);
				}
			}

			DataGridViewColumn ImageColumn	= DataGridView.Columns[BaseDataSet.COL_IMAGENAME];
			if(ImageColumn != null && ImageColumn.Index >= 0)
			{
				int nImageColumnIndex	= ImageColumn.Index;
				Image ImageBmp	= Images.GetImageStatic(drvRow[nImageColumnIndex] as string);
				if(ImageBmp != null)
				{
					// Icons taller than the cell are scaled to fit while keeping their aspect
					// ratio. For example, a 32x32 icon in a 22 pixel cell shrinks by 1 pixel top
					// and bottom to 20 high and gets ratio 1.0, so it is drawn 20x20. Smaller
					// icons keep their size and are centred vertically.
					if(ImageBmp.Height > rImage.Height)
					{
						double dRatio = (double)ImageBmp.Width / (double)ImageBmp.Height;
						rImage.Inflate(0, -1);
						rImage.Width = (int)(rImage.Height * dRatio);
					}
					else
					{
						rImage.Width = ImageBmp.Width;
						rImage.Height = ImageBmp.Height;
						rImage.Offset(0, (e.CellBounds.Height - rImage.Height)/2);
					}

					e.Graphics.DrawImage(ImageBmp, rImage);
					// Text starts right after the drawn icon width, with no extra gap.
					rText.Offset(rImage.Width, 0);
				}
			}

			SizeF TextSize		= e.Graphics.MeasureString( e.Value.ToString(), e.CellStyle.Font);
			// Centres the text vertically using its measured height; for example, a 22 pixel
			// rectangle and 13 pixel text shift it down by (22-13)/2 = 4.
			rText.Offset(0, (rText.Height - (int) TextSize.Height)/2);

			// NoWrap keeps long names on one line; the clip set above trims whatever runs past the
			// cell edge.
			StringFormat TextFormat = new StringFormat(StringFormatFlags.NoWrap);
			e.Graphics.DrawString( e.Value.ToString(), e.CellStyle.Font, new SolidBrush(e.CellStyle.ForeColor), rText, TextFormat);
			e.Graphics.SetClip(e.ClipBounds);
			e.Handled = true;
		}
		#endregion private void DrawHierarchyCell(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)

		#region private Rectangle GetCollapseExpandControlRect(DataGridViewCell Cell)
		/// <summary>
		/// Returns the rocker rectangle in grid client coordinates, sized from the expand glyph and
		/// centred vertically after the cell style's left padding. The size is the same whichever
		/// glyph is shown.
		/// </summary>
		private Rectangle GetCollapseExpandControlRect(DataGridViewCell Cell)
		{
			Rectangle rRect		= Cell.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, true) ;
			Rectangle rButton	= rRect;

			rButton.Offset(Cell.Style.Padding.Left, 0);
			Image ImageRocker		= Images.GetImageStatic(Images.ROCKER_EXPAND) as Bitmap;
			rButton.Width		= ImageRocker.Width;
			rButton.Height	= ImageRocker.Height;
			rButton.Offset(0, (rRect.Height - rButton.Height)/2);

			return rButton;
		}
		#endregion private Rectangle GetCollapseExpandControlRect(DataGridViewCell Cell)

		#region private Rectangle GetImageRect(DataGridViewCell Cell)
		/// <summary>
		/// Rebuilds the icon position for hit-testing in MouseDown, following DrawHierarchyCell's
		/// offsets: left padding, then the rocker width + 8 on summary rows. It uses the icon's own
		/// pixel size and does not apply the downscaling that drawing uses for tall icons.
		/// </summary>
		private Rectangle GetImageRect(DataGridViewCell Cell)
		{
			Rectangle rRect		= Cell.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, true) ;
			Rectangle rButton	= rRect;

			rButton.Offset(Cell.Style.Padding.Left, 0);

			if(IsRowSummary(Cell.OwningRow))
			{
				Image ImageRocker		= Images.GetImageStatic(Images.ROCKER_EXPAND) as Bitmap;
				Rectangle rControlExpandCollapse = GetCollapseExpandControlRect(Cell);
				rButton.Offset(ImageRocker.Width + 8, 0);
			}

			// When the row has no icon the rectangle keeps the full cell size, shifted by the
			// offsets above.
			Image ImageBmp	= GetRowImage(Cell.OwningRow);
			if(ImageBmp != null)
			{
				rButton.Width		= ImageBmp.Width;
				rButton.Height	= ImageBmp.Height;
				rButton.Offset(0, (rRect.Height - rButton.Height)/2);
			}

			return rButton;
		}
		#endregion private Rectangle GetImageRect(DataGridViewCell Cell)

		#region public void SetGridNameCellLevel(int nRowIndex)
		/// <summary>
		/// Sets the name cell's padding from the row's outline level, which DrawHierarchyCell then
		/// uses as its drawing origin. It does nothing unless the level, name and summary columns
		/// all exist and the row index is valid.
		/// </summary>
		public void SetGridNameCellLevel(int nRowIndex)
		{
			DataGridViewColumn LevelColumn		= DataGridView.Columns[BaseDataSet.COL_LEVEL];
			DataGridViewColumn NameColumn			= DataGridView.Columns[BaseDataSet.COL_NAME];
			DataGridViewColumn SummaryColumn	= DataGridView.Columns[BaseDataSet.COL_SUMMARY];

			if(LevelColumn == null || NameColumn == null || SummaryColumn == null) {return;}

			int nLevelColumnIndex		= LevelColumn.Index;
			int nColumnIndexName		= NameColumn.Index;
			int nColumnIndexSummary	= SummaryColumn.Index;

			if(nLevelColumnIndex < 0 || nColumnIndexName < 0 || nColumnIndexSummary < 0) {return;}

			if(nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count) {return;}

			DataGridViewCell Cell		= DataGridView.Rows[nRowIndex].Cells[nColumnIndexName];

			int nLevel					= cysafen.Globals.StringToLong(DataGridView.Rows[nRowIndex].Cells[nLevelColumnIndex].Value);
			bool bIsSummaryRow	= cysafen.Globals.StringToBool(DataGridView.Rows[nRowIndex].Cells[nColumnIndexSummary].Value); 

			// Indent is 4 pixels plus 16 per level. For example, level 2 gives a left padding of
			// 36 and a right padding of 30.
			Padding PaddingVal = new Padding(4 + (nLevel * 16), 0, 30, 0);

			if(!bIsSummaryRow)
			{
				// Rows without a rocker get 14 more pixels on each side so their icons line up
				// with summary rows' icons; level 2 then becomes left 50, right 44.
				PaddingVal = new Padding(PaddingVal.Left + 14, PaddingVal.Top, PaddingVal.Right + 14, PaddingVal.Bottom);
			}
				
			Cell.Style.Padding	= PaddingVal;
		}
		#endregion public void SetGridNameCellLevel(int nRowIndex)

		#region public void SetRowShading(int nRowIndex, DataGridViewAttributes DataGridViewAttributes)
		/// <summary>
		/// Picks one background colour per row, then overlays per-cell shading and splitter
		/// columns, in that order. Later steps overwrite earlier ones, so splitter columns always
		/// end up SlateGray. It does nothing when the row index is out of range or the grid has no
		/// COL_ROWBKCOLOR column.
		/// </summary>
		public void SetRowShading(int nRowIndex, DataGridViewAttributes DataGridViewAttributes)
		{
			if(nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count) {return;}
			if(DataGridView.Columns[BaseDataSet.COL_ROWBKCOLOR] == null) {return;}

			DataGridViewRow Row				= DataGridView.Rows[nRowIndex];
			bool bRowHasColor					= false;
			System.Drawing.Color RowColor		= Color.White;

			if(Row.Cells[BaseDataSet.COL_ROWBKCOLOR].Value != null)
			{
				string sBgColor		= Row.Cells[BaseDataSet.COL_ROWBKCOLOR].Value.ToString();
				// An explicit colour wins unless the value is empty or "0". Anything else is
				// parsed by StringToColor, which falls back to White.
				if(!String.IsNullOrEmpty(sBgColor) && sBgColor != "0")
				{
					RowColor		= cysafen.Globals.StringToColor(sBgColor, Color.White);
					bRowHasColor	= true;
				}
			}

			// Summary rows without an explicit colour get LightSteelBlue at level 0 and a paler
			// tint of it at deeper levels. All remaining rows fall to WhiteSmoke below.
			if(IsRowSummary(Row) && !bRowHasColor)
			{
				RowColor		= Color.LightSteelBlue;
				if(GetRowLevel(Row) > 0)
				{
					RowColor		= ControlPaint.LightLight(RowColor);
				}

				bRowHasColor	= true;
			}

			if(bRowHasColor)
			{
				Row.DefaultCellStyle.BackColor		= RowColor;
			}
			else
			{
				Row.DefaultCellStyle.BackColor		= Color.WhiteSmoke;
			}

			// Shade individual cells

			for (int ColumnIndex = 0; ColumnIndex < Row.Cells.Count; ColumnIndex++) 
			{
				// ShadedCells is keyed by "row,column" in grid indices, e.g. "3,5", and holds an
				// ARGB integer, so the key depends on the row's current position in the grid.
				string sKey					= nRowIndex.ToString() + "," + ColumnIndex.ToString();
				if (DataGridViewAttributes != null && DataGridViewAttributes.ShadedCells.ContainsKey(sKey)) 
				{
					{
						Row.Cells[ColumnIndex].Style.BackColor	= Color.FromArgb((int)DataGridViewAttributes.ShadedCells[sKey]);
					}
				}
			}
			// Runs last so splitter columns override both the row colour and any per-cell shading.
			SetRowSplitterColumnShading(Row, DataGridViewAttributes);
		}
		#endregion public void SetRowShading(int nRowIndex, DataGridViewAttributes DataGridViewAttributes)

		#region public void SetRowHeight(int nRowIndex)
		/// <summary>
		/// Scales a row from the COL_ROWHEIGHTMULT value. A multiplier above 1 makes the row taller
		/// and its font bold and proportionally larger. Anything else, including 0 or unparsable
		/// text, restores the template height and default font.
		/// </summary>
		public void SetRowHeight(int nRowIndex)
		{
			if(nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count) {return;}
			if(DataGridView.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null) {return;}

			DataGridViewRow Row				= DataGridView.Rows[nRowIndex];
			int nNormalRowHeight			= DataGridView.RowTemplate.Height;
			double dNormalFontSizePoints	= 14;
			if(Control.DefaultFont != null)
			{
				dNormalFontSizePoints		= Control.DefaultFont.SizeInPoints;
			}

			if(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value != null)
			{
				double dHeightMult		= Globals.StringToDouble(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString());
				if(dHeightMult > 1)
				{
					// For example, template height 22 with multiplier 2 gives a 44 pixel row. A
					// default font of 8.25 points becomes 16.5, then 16 after the int cast, in
					// bold.
					Row.Height						= (int) (nNormalRowHeight * dHeightMult);
					double dFontSizePoints			= dNormalFontSizePoints * dHeightMult;
					Row.DefaultCellStyle.Font		= new Font(Control.DefaultFont.FontFamily, (int)dFontSizePoints, FontStyle.Bold);
				}
				else
				{
					Row.Height						= nNormalRowHeight;
					// A null multiplier cell skips both branches, so the row keeps whatever height
					// and font it already had.
					Row.DefaultCellStyle.Font		= Control.DefaultFont;
				}
			}
		}
		#endregion public void SetRowHeight(int nRowIndex)

		#region public int GetRowHeight(int nRowIndex)
		/// <summary>
		/// Reports the height SetRowHeight would aim for, without changing the row. Unlike
		/// SetRowHeight, any positive multiplier counts, so values below 1 shrink the row.
		/// </summary>
		public int GetRowHeight(int nRowIndex)
		{
			int nNormalRowHeight			= DataGridView.RowTemplate.Height;
			if(nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count) {return(nNormalRowHeight);}
			if(DataGridView.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null)	{return(nNormalRowHeight);}

			DataGridViewRow Row				= DataGridView.Rows[nRowIndex];
			if(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value == null) {return(nNormalRowHeight);}

			double dHeightMult		= Globals.StringToDouble(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString());
			if(dHeightMult > 0)
			{
				// Floor of 4 pixels: template 22 with multiplier 0.1 computes 2 and returns 4;
				// multiplier 1.5 returns 33.
				return(Math.Max((int)(nNormalRowHeight * dHeightMult), 4));
			}

			return(nNormalRowHeight);
		}
		#endregion public int GetRowHeight(int nRowIndex)

		#region public Font GetRowFont(int nRowIndex)
		/// <summary>
		/// Returns the grid's default cell font unless the row's multiplier is above 1. In that
		/// case it returns a new, non-bold Font of the same family with its size truncated to whole
		/// points (e.g. 8.25 becomes 8).
		/// </summary>
		public Font GetRowFont(int nRowIndex)
		{
			if(nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count) {return(DataGridView.DefaultCellStyle.Font);}
			if(DataGridView.Columns[BaseDataSet.COL_ROWHEIGHTMULT] == null) {return(DataGridView.DefaultCellStyle.Font);}

			DataGridViewRow Row				= DataGridView.Rows[nRowIndex];
			if(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value == null) {return(DataGridView.DefaultCellStyle.Font);}

			double dHeightMult		= Globals.StringToDouble(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString());
			if(dHeightMult > 1)
			{
				double dFontSizePoints			= DataGridView.DefaultCellStyle.Font.SizeInPoints;
				return(new Font(DataGridView.DefaultCellStyle.Font.FontFamily, (int)dFontSizePoints));
			}
			
			return(DataGridView.DefaultCellStyle.Font);
		}
		#endregion public Font GetRowFont(int nRowIndex)

		#region public void SetRowSplitterColumnShading(DataGridViewRow Row, DataGridViewAttributes DataGridViewAttributes)
		/// <summary>
		/// SplitterColumns holds column indices, not names. Each listed column's cell in this row
		/// is painted SlateGray, matching the header styling set in SetGridColumnAttributes.
		/// </summary>
		public void SetRowSplitterColumnShading(DataGridViewRow Row, DataGridViewAttributes DataGridViewAttributes)
		{
			if(DataGridViewAttributes == null) {return;}
			if(DataGridViewAttributes.SplitterColumns == null) {return;}
			if(DataGridViewAttributes.SplitterColumns.Count == 0) {return;}

			for (int ColumnIndex = 0; ColumnIndex < DataGridView.Columns.Count; ColumnIndex++) 
			{
				if(DataGridViewAttributes.SplitterColumns.IndexOf(ColumnIndex) >= 0) 
				{
					Row.Cells[ColumnIndex].Style.BackColor	= Color.SlateGray;
				}
			}
		}
		#endregion public void SetRowSplitterColumnShading(DataGridViewRow Row, DataGridViewAttributes DataGridViewAttributes)

		#region public void SetSplitterRowShading(DataGridViewRow Row)
		/// <summary>
		/// Paints every cell of the row SlateGray when its COL_SPLITTERROW value parses as true. A
		/// missing column or a null value leaves the row untouched.
		/// </summary>
		public void SetSplitterRowShading(DataGridViewRow Row)
		{
			if ( DataGridView.Columns[BaseDataSet.COL_SPLITTERROW] != null
			    && Row.Cells[BaseDataSet.COL_SPLITTERROW].Value != null
				&& Globals.StringToBool(Row.Cells[BaseDataSet.COL_SPLITTERROW].Value.ToString())
				) 
			{
				for (int ColumnIndex = 0; ColumnIndex < Row.Cells.Count; ColumnIndex++) 
				{
					Row.Cells[ColumnIndex].Style.BackColor	= Color.SlateGray;
				}
			}
		}
		#endregion public void SetSplitterRowShading(DataGridViewRow Row)

		#region public string GetRowGuid(DataGridViewRow Row)
		/// <summary>
		/// Returns "" for a null row or when the grid has no GUID column; callers use this string
		/// as the per-row key for collapse state.
		/// </summary>
		public string GetRowGuid(DataGridViewRow Row)
		{
			if(Row == null){return("");}

			DataGridViewColumn GuidColumn	= DataGridView.Columns[BaseDataSet.COL_GUID];
			if(GuidColumn != null && GuidColumn.Index >= 0)
			{
				int nGuidColumnIndex	= GuidColumn.Index;

				return(Row.Cells[nGuidColumnIndex].Value.ToString());
			}
			else{return("");}
		}
		#endregion public string GetRowGuid(DataGridViewRow Row)

		#region public string GetRowName(DataGridViewRow Row)
		/// <summary>
		/// Same lookup pattern as GetRowGuid, reading the name column instead.
		/// </summary>
		public string GetRowName(DataGridViewRow Row)
		{
			if(Row == null){return("");}

			DataGridViewColumn NameColumn	= DataGridView.Columns[BaseDataSet.COL_NAME];
			if(NameColumn != null && NameColumn.Index >= 0)
			{
				int nNameColumnIndex	= NameColumn.Index;

				return(Row.Cells[nNameColumnIndex].Value.ToString());
			}
			else{return("");}
		}
		#endregion public string GetRowName(DataGridViewRow Row)

		#region public bool IsRowSummary(DataGridViewRow DataGridViewRow)
		/// <summary>
		/// A row counts as a summary only if the summary column exists and its value converts to
		/// true via StringToBool. Without the column every row is a leaf.
		/// </summary>
		public bool IsRowSummary(DataGridViewRow DataGridViewRow)
		{
			if(DataGridViewRow == null){return(false);}

			DataGridViewColumn SummaryColumn	= DataGridView.Columns[BaseDataSet.COL_SUMMARY];
			if(SummaryColumn != null && SummaryColumn.Index >= 0)
			{
				int nSummaryColumnIndex	= SummaryColumn.Index;
				return(cysafen.Globals.StringToBool(DataGridViewRow.Cells[nSummaryColumnIndex].Value));

			}
			else{return(false);}
		}
		#endregion public bool IsRowSummary(DataGridViewRow DataGridViewRow)

		#region public int GetRowLevel(DataGridViewRow DataGridViewRow)
		/// <summary>
		/// Reads the outline level that drives indentation, shading tint and child detection in
		/// CollapseExpandSummary; a null row counts as level 0.
		/// </summary>
		public int GetRowLevel(DataGridViewRow DataGridViewRow)
		{
			if(DataGridViewRow == null){return(0);}

			int nLevelColumnIndex	= DataGridView.Columns[BaseDataSet.COL_LEVEL].Index ;

			return(Globals.StringToLong(DataGridViewRow.Cells[nLevelColumnIndex].Value.ToString()));
		}
		#endregion public int GetRowLevel(DataGridViewRow DataGridViewRow)

		#region public Image GetRowImage(DataGridViewRow DataGridViewRow)
		/// <summary>
		/// Looks up the icon named in the bound row's COL_IMAGENAME field. The 'as string' cast
		/// turns non-string values such as DBNull into null, and null comes back whenever no image
		/// is found.
		/// </summary>
		public Image GetRowImage(DataGridViewRow DataGridViewRow)
		{
			if(DataGridViewRow == null){return(null);}

			DataRow drv	= ((DataRowView)DataGridViewRow.DataBoundItem).Row;

			if(drv == null) {return(null);}

			DataGridViewColumn ImageColumn	= DataGridView.Columns[BaseDataSet.COL_IMAGENAME];
			if(ImageColumn != null && ImageColumn.Index >= 0)
			{
				int nImageColumnIndex	= ImageColumn.Index;
				Image ImageBmp			= Images.GetImageStatic(drv[nImageColumnIndex] as string);
				if(ImageBmp != null)
				{
					return(ImageBmp);
				}
			}

			return(null);
		}
		#endregion public Image GetRowImage(DataGridViewRow DataGridViewRow)

		#region public void HideGroupColumns(DataGridViewAttributes dgva)
		/// <summary>
		/// Hides each column whose name appears in HiddenColumns; names with no matching column are
		/// ignored by HideColumn.
		/// </summary>
		public void HideGroupColumns(DataGridViewAttributes dgva)
		{
			foreach(string sColName in dgva.HiddenColumns)
			{
				HideColumn(sColName);
			}
		}
		#endregion public void HideGroupColumns(DataGridViewAttributes dgva)

		#region private void HideColumn(string sColumn)
		private void HideColumn(string sColumn)
		{
			DataGridViewColumn Column		= DataGridView.Columns[sColumn];
			if(Column != null)
			{
				Column.Visible = false;
			}
		}
		#endregion private void HideColumn(string sColumn)

		#region public void SetGridColumnAttributes(DataTable GridDataTable, DataGridViewAttributes dgva, GridColumns Columns)
		/// <summary>
		/// Applies per-column display settings in two layers. Formatting and alignment stored on
		/// the DataTable column's GridColumn come first, then the DataGridViewAttributes overrides.
		/// Splitter and ellipsis columns get fixed widths. Every column is left unsortable.
		/// </summary>
		public void SetGridColumnAttributes(DataTable GridDataTable, DataGridViewAttributes dgva, GridColumns Columns)
		{
			if(Columns == null)
			{
				Columns		= new GridColumns();
			}

			for(int i=0; i<DataGridView.Columns.Count; i++)
			{
				DataGridViewColumn Column	= DataGridView.Columns[i];

				string sColHeader			= Column.HeaderText;

				GridColumn Uncertain		= GetGridColumnObject(GridDataTable, i);
				if(Uncertain != null)
				{
					// HAlign and HAlignHeader use 1 for centre and 2 for right; any other value
					// leaves the grid's existing alignment.
					if( !String.IsNullOrEmpty(Uncertain.sColmFmt) ) 
					{
						Column.DefaultCellStyle.Format = Uncertain.sColmFmt;
					}

					switch(Uncertain.HAlign)
					{
						case 1:
							Column.DefaultCellStyle.Alignment	= DataGridViewContentAlignment.MiddleCenter;
							break;

						case 2:
							Column.DefaultCellStyle.Alignment	= DataGridViewContentAlignment.MiddleRight;
							break;
					}

					switch(Uncertain.HAlignHeader)
					{
						case 1:
							Column.HeaderCell.Style.Alignment	= DataGridViewContentAlignment.MiddleCenter;
							break;

						case 2:
							Column.HeaderCell.Style.Alignment	= DataGridViewContentAlignment.MiddleRight;
							break;
					}
				}

				// Runs after the GridColumn settings, so a ColAlign entry forces right alignment
				// even where HAlign asked for centre. ColFmt likewise replaces any format set
				// above.
				if(dgva.ColAlign.ContainsKey(sColHeader))
				{
					Column.DefaultCellStyle.Alignment	= DataGridViewContentAlignment.MiddleRight;
				}
				
				if(dgva.ColFmt.ContainsKey(sColHeader)) 
				{
					Column.DefaultCellStyle.Format = dgva.ColFmt[sColHeader];
				}

				if(dgva.FrozenColumns.IndexOf(sColHeader) >= 0)
				{
					Column.Frozen = true;
				}

				// Splitter columns, matched by index, become 4 pixel non-resizable blank slate
				// bars; SetRowSplitterColumnShading colours their cells to match.
				if(dgva.SplitterColumns.IndexOf(i) >= 0)
				{
					Column.HeaderText				= "";
					Column.AutoSizeMode				= DataGridViewAutoSizeColumnMode.None;
					Column.Width					= 4;
					Column.Resizable				= DataGridViewTriState.False;
					Column.HeaderCell.Style.BackColor	= Color.SlateGray;
					Column.DefaultCellStyle.BackColor	= Color.SlateGray;
				}

				// Ellipsis columns, matched by header text, start at a fixed 60 pixels and can
				// still be resized by the user.
				if(dgva.EllipsisColumns.IndexOf(sColHeader) >= 0)
				{
					Column.AutoSizeMode					= DataGridViewAutoSizeColumnMode.None;
					Column.Width						= 60;
					Column.Resizable					= DataGridViewTriState.True;
				}
				// Turning sorting off keeps grid row order equal to the data order that the
				// outline levels, collapse logic and "row,column" shading keys rely on.
				Column.SortMode						= DataGridViewColumnSortMode.NotSortable;

			}                        	
		}
		#endregion public void SetGridColumnAttributes(DataTable GridDataTable, DataGridViewAttributes dgva, GridColumns Columns)

		#region public GridColumn GetGridColumnObject(DataTable GridDataTable, int idxColumn)
		/// <summary>
		/// Returns the GridColumn metadata that BaseDataSet.GetDataTableGridColumn finds on the
		/// DataTable column at the same index as the grid column. Returns null when the table is
		/// missing or too short.
		/// </summary>
		public GridColumn GetGridColumnObject(DataTable GridDataTable, int idxColumn)
		{
			if(GridDataTable == null || GridDataTable.Columns.Count <= idxColumn) {return(null);}			

			DataColumn DataTableColumn	= GridDataTable.Columns[idxColumn];

			if(DataTableColumn == null) {return(null);}

			return(BaseDataSet.GetDataTableGridColumn(DataTableColumn));
		}
		#endregion public GridColumn GetGridColumnObject(DataTable GridDataTable, int idxColumn)

		#region public void SetGridColumnObject(DataTable GridDataTable, GridColumn GridColumn, int idxColumn)
		public void SetGridColumnObject(DataTable GridDataTable, GridColumn GridColumn, int idxColumn)
		{
			if(GridDataTable == null || GridDataTable.Columns.Count <= idxColumn) {return;}			

			DataColumn DataTableColumn	= GridDataTable.Columns[idxColumn];

			if(DataTableColumn == null) {return;}

			// Stores the GridColumn object as a key in the column's ExtendedProperties with an
			// empty value. ExtendedProperties is a Hashtable, so adding the same object twice
			// throws.
			DataTableColumn.ExtendedProperties.Add(GridColumn, "");
		}
		#endregion public void SetGridColumnObject(DataTable GridDataTable, GridColumn GridColumn, int idxColumn)

		#region public bool MouseDown(object sender, MouseEventArgs e, string sCollapseExpandRegKey)
		/// <summary>
		/// Handles a press in three steps: the Gantt column gets it outright, a rocker click
		/// toggles collapse, and a press on a name cell's icon arms a possible row drag. Returning
		/// true tells the caller the press was consumed.
		/// </summary>
		public bool MouseDown(object sender, MouseEventArgs e, string sCollapseExpandRegKey)
		{
			bMouseDownInCollapseExpand	= false;
			bMouseDownInImage			= false;
			// All press state is reset first, so a press outside any data cell leaves dragging
			// disabled for the following MouseMove calls.
			rMouseDownDragBox = Rectangle.Empty;

			DataGridView.HitTestInfo hitTestInfo = DataGridView.HitTest(e.X, e.Y);

			if(hitTestInfo.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1)
			{
				this.GanttColumnHandler.MouseDown(e);
				return(true);
			}

			if(hitTestInfo.RowIndex >= 0 && hitTestInfo.ColumnIndex >= 0)
			{
				DataGridViewRow Row				= DataGridView.Rows[hitTestInfo.RowIndex];
				DataGridViewCell Cell			= DataGridView[hitTestInfo.ColumnIndex, hitTestInfo.RowIndex];
				bool bIsSummaryRow				= IsRowSummary(Row);
				DataGridViewColumn NameColumn	= DataGridView.Columns[BaseDataSet.COL_NAME];
				bool bIsNameCell				= (NameColumn != null && hitTestInfo.ColumnIndex == NameColumn.Index);
				Size dragSize					= SystemInformation.DragSize;
				// Centres the system drag threshold on the press point; with a 4x4 DragSize at
				// (100,50) the box spans 98..102 by 48..52.
				rMouseDownDragBox				= new Rectangle( new Point(e.X - (dragSize.Width/2), e.Y - (dragSize.Height/2)), dragSize);

				if(bIsNameCell)
				{
					// For summary rows the rocker is tested first; when it toggles, the press is
					// consumed and the icon check is skipped.
					if(bIsSummaryRow && MouseDownNameCol(sender, e, Cell, sCollapseExpandRegKey)) {return(true);}

					Rectangle rImage	= GetImageRect(Cell);
					// Icon hits get 4 pixels of slack on every side, matching the slack around the
					// rocker.
					rImage.Inflate(4, 4);
					if(rImage.Contains(e.Location)) {bMouseDownInImage = true;}
				}
			}

			return(false);
		}
		#endregion public bool MouseDown(object sender, MouseEventArgs e, string sCollapseExpandRegKey)

		#region public bool MouseMove(object sender, MouseEventArgs e, string sCollapseExpandRegKey)
		/// <summary>
		/// Starts a row drag once the left button has moved outside the drag box of a press that
		/// began on a name-cell icon. Moves over the Gantt column go to the Gantt handler instead.
		/// </summary>
		public bool MouseMove(object sender, MouseEventArgs e, string sCollapseExpandRegKey)
		{
			DataGridView.HitTestInfo hitTestInfo = DataGridView.HitTest(e.X, e.Y);

			bool bLeftMouseButton = (e.Button & MouseButtons.Left) == MouseButtons.Left;

			if(hitTestInfo.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1)
			{
				this.GanttColumnHandler.MouseMove(e);
				return(true);
			}

			if(hitTestInfo.RowIndex >= 0 && hitTestInfo.ColumnIndex >= 0)
			{
				DataGridViewRow Row				= DataGridView.Rows[hitTestInfo.RowIndex];
				bool bIsSummaryRow				= IsRowSummary(Row);
				DataGridViewColumn NameColumn	= DataGridView.Columns[BaseDataSet.COL_NAME];
				bool bIsNameCell				= (NameColumn != null && hitTestInfo.ColumnIndex == NameColumn.Index);

				if( bLeftMouseButton
				 && rMouseDownDragBox != Rectangle.Empty
				 && !rMouseDownDragBox.Contains(e.X, e.Y)
				 && bMouseDownInImage
				 ) 
				{
					// The DataGridViewRow itself is the drag payload; DragDrop reads it back with
					// GetData(typeof(DataGridViewRow)).
					DataGridView.DoDragDrop(Row, DragDropEffects.Move);
				}
			}

			return(false);
		}
		#endregion public bool MouseMove(object sender, MouseEventArgs e, string sCollapseExpandRegKey)

		#region public void DragOver(object sender, DragEventArgs e)
		/// <summary>
		/// Always offers a Move effect; the Gantt handler can adjust it when the pointer is over
		/// the Gantt column.
		/// </summary>
		public void DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;

			// DragEventArgs carries screen coordinates, so they are converted to client
			// coordinates before hit-testing.
			Point clientPoint					= DataGridView.PointToClient(new Point(e.X, e.Y));
			DataGridView.HitTestInfo hitTestInfo = DataGridView.HitTest(clientPoint.X, clientPoint.Y);

			if(hitTestInfo.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1)
			{
				this.GanttColumnHandler.DragOver(e);
				return;
			}
		}
		#endregion public void DragOver(object sender, DragEventArgs e)

		#region public void DragDrop(object sender, DragEventArgs e)
		/// <summary>
		/// Forwards drops on the Gantt column to the Gantt handler. Elsewhere, a moved row dropped
		/// on a data cell shows the dragged and target rows' names and GUIDs in a message box.
		/// </summary>
		public void DragDrop(object sender, DragEventArgs e)
		{
			Point clientPoint					= DataGridView.PointToClient(new Point(e.X, e.Y));
			DataGridView.HitTestInfo hitTestInfo = DataGridView.HitTest(clientPoint.X, clientPoint.Y);
			bool bIsMove						= e.Effect == DragDropEffects.Move;

			DataGridViewRow RowDropped			= e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;
			if(hitTestInfo.ColumnIndex == this.GanttColumnHandler.GanttColumnIndex && this.GanttColumnHandler.GanttColumnIndex != -1)
			{
				this.GanttColumnHandler.DragDrop(e);
				return;
			}

			if(hitTestInfo.RowIndex >= 0 && hitTestInfo.ColumnIndex >= 0)
			{
				DataGridViewRow Row				= DataGridView.Rows[hitTestInfo.RowIndex];
				bool bIsSummaryRow				= IsRowSummary(Row);
				DataGridViewColumn NameColumn	= DataGridView.Columns[BaseDataSet.COL_NAME];
				bool bIsNameCell				= (NameColumn != null && hitTestInfo.ColumnIndex == NameColumn.Index);


				if(bIsMove && RowDropped != null)
				{
					string sRowDroppedGuid		= GetRowGuid(RowDropped);
					string sRowDropHereGuid		= GetRowGuid(Row);
					string sRowDroppedName		= GetRowName(RowDropped);
					string sRowDropHereName		= GetRowName(Row);

					MessageBox.Show("Drag and drop rows:\r\n\r\nDrag row:\r\n    " + sRowDroppedName + "\r\n    " + sRowDroppedGuid + "\r\n\r\nDrop row:\r\n    " + sRowDropHereName + "\r\n    " + sRowDropHereGuid );

				}
			}
		}
		#endregion public void DragDrop(object sender, DragEventArgs e)

		#region public void GiveFeedback(GiveFeedbackEventArgs e)
		public void GiveFeedback(GiveFeedbackEventArgs e)
		{
			// Forwarded only when a Gantt column index within the current column count was found
			// by FindGanttColumn.
			if(
					this.GanttColumnHandler.GanttColumnIndex >= 0 && this.GanttColumnHandler.GanttColumnIndex < DataGridView.ColumnCount
			  )
			{
				this.GanttColumnHandler.GiveFeedback(e);
				return;
			}
		}
		#endregion public void GiveFeedback(GiveFeedbackEventArgs e)

		#region public void RowPostPaint(DataGridViewRowPostPaintEventArgs e)
		public void RowPostPaint(DataGridViewRowPostPaintEventArgs e)
		{
			// Same guard as GiveFeedback: row post-painting goes to the Gantt handler only when a
			// Gantt column exists.
			if(
					this.GanttColumnHandler.GanttColumnIndex >= 0 && this.GanttColumnHandler.GanttColumnIndex < DataGridView.ColumnCount
			  )
			{
				this.GanttColumnHandler.RowPostPaint(e);
				return;
			}
		}
		#endregion public void RowPostPaint(DataGridViewRowPostPaintEventArgs e)

		#region private bool MouseDownNameCol(object sender, MouseEventArgs e, DataGridViewCell Cell, string sCollapseExpandRegKey)
		/// <summary>
		/// Hit-tests the rocker with 4 pixels of slack and, on a hit, flips the row's stored
		/// collapse flag and applies it at once. Returns false when the press missed the rocker so
		/// MouseDown can go on to the icon test.
		/// </summary>
		private bool MouseDownNameCol(object sender, MouseEventArgs e, DataGridViewCell Cell, string sCollapseExpandRegKey)
		{
			Rectangle rRect			= DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, true) ;
			Rectangle rButton		= GetCollapseExpandControlRect(Cell);
			DataGridViewRow Row	= DataGridView.Rows[Cell.RowIndex];
			string sRowGuid			= GetRowGuid(Row);

			rButton.Inflate(4, 4);

			if(rButton.Contains(e.Location))
			{
				bMouseDownInCollapseExpand	= true;

				// The stored flag means collapsed. If it was set, the value is deleted (expand);
				// if not, "1" is stored (collapse). The new state is !bRegValue, which is passed
				// straight to CollapseExpandSummary.
				bool bRegValue			= Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid));
				if(bRegValue)
				{
					Globals.DeleteRegValue(sCollapseExpandRegKey, sRowGuid);
				}
				else
				{
					Globals.SetRegKey(sCollapseExpandRegKey, sRowGuid, "1");
				}

				int nLastRowIndex		= 0;
				CollapseExpandSummary(Row, !bRegValue, Row.Index, out nLastRowIndex);

				return(true);
			}

			return(false);
		}
		#endregion private bool MouseDownNameCol(object sender, MouseEventArgs e, DataGridViewCell Cell, string sCollapseExpandRegKey)

		#region public void CollapseExpandSummaryRows(string sCollapseExpandRegKey)
		/// <summary>
		/// Reapplies stored collapse state after the grid is filled, collapsing every summary row
		/// whose GUID has a true stored value.
		/// </summary>
		public void CollapseExpandSummaryRows(string sCollapseExpandRegKey)
		{
			for(int i=0; i<DataGridView.Rows.Count; i++)
			{
				DataGridViewRow DataGridViewRow	= DataGridView.Rows[i];
				string sRowGuid			= GetRowGuid(DataGridViewRow);
				string sRowName			= GetRowName(DataGridViewRow);

				if(IsRowSummary(DataGridViewRow) && Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid)))
				{
					int nLastRowIndex		= 0;
					CollapseExpandSummary(DataGridViewRow, true, i, out nLastRowIndex);
					// Jumps past the rows just hidden. For example, a summary at 5 with children 6
					// and 7 sets i to 7, and the loop continues at 8, so nested summaries inside a
					// collapsed block are not visited.
					i						= nLastRowIndex;
				}
			}
		}
		#endregion public void CollapseExpandSummaryRows(string sCollapseExpandRegKey)

		#region public void CollapseExpandSummary(DataGridViewRow Row, bool bCollapse, int nStartRowIndex, out int nLastRowIndex)
		/// <summary>
		/// Hides or shows the contiguous rows below Row whose level is deeper than Row's, stopping
		/// at the first row at the same or a shallower level. nLastRowIndex receives the last row
		/// changed. When no rows were changed it stays at nStartRowIndex + 1, and it is set before
		/// the summary check, so non-summary rows report that value too.
		/// </summary>
		public void CollapseExpandSummary(DataGridViewRow Row, bool bCollapse, int nStartRowIndex, out int nLastRowIndex)
		{
			nLastRowIndex			= nStartRowIndex + 1;
			string sGuid			= GetRowGuid(Row);
			string sName			= GetRowName(Row);
			int nLevel				= GetRowLevel(Row);

			if(!IsRowSummary(Row)) {return;}

			for(int i=Row.Index+1; i<DataGridView.RowCount; i++)
			{
				DataGridViewRow ChildRow	= DataGridView.Rows[i];
				int nChildLevel		= GetRowLevel(ChildRow);

				// For example, a level-1 summary followed by rows at levels 2, 3 and 1 changes the
				// first two and stops at the third.
				if(nChildLevel <= nLevel) {break;}

				CurrencyManager MyCurrencyManager = (CurrencyManager) DataGridView.BindingContext[DataGridView.DataSource];
				// Binding is suspended around the Visible change because a DataGridView throws
				// when asked to hide the row at the CurrencyManager's current position.
				MyCurrencyManager.SuspendBinding();
				ChildRow.Visible = !bCollapse;
				MyCurrencyManager.ResumeBinding();
				nLastRowIndex		= i;
			}
		}
		#endregion public void CollapseExpandSummary(DataGridViewRow Row, bool bCollapse, int nStartRowIndex, out int nLastRowIndex)

		#region public void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		public void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
		}
		#endregion public void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)

		#region public void DataGridView_CellValueChanged(DataTable GridDataTable, object sender, DataGridViewCellEventArgs e, out bool bRefreshGrid)
		/// <summary>
		/// Checks that an edited cell maps to a database record and a GridColumn, and reports a
		/// missing one through the cell's ErrorText. bRefreshGrid starts false for the caller.
		/// </summary>
		public void DataGridView_CellValueChanged(DataTable GridDataTable, object sender, DataGridViewCellEventArgs e, out bool bRefreshGrid)
		{
			bRefreshGrid	= false;

			if(e.RowIndex < 0 || e.RowIndex >= DataGridView.Rows.Count || e.RowIndex >= GridDataTable.Rows.Count) {return;}
			if(DataGridView.Rows[e.RowIndex] == null) {return;}

			DataColumn Column					= GridDataTable.Columns[e.ColumnIndex];
			DataRow Row							= GridDataTable.Rows[e.RowIndex];
			object	Value						= Row[e.ColumnIndex];
			DataGridViewCell Cell				= DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
			
			if(Row == null || Column == null || Cell == null) {return;}
			// Clears any earlier error first, so a cell that now passes both checks shows no stale
			// message.
			Cell.ErrorText		= "";

			// GetRecordSetFromDataRow returning null means the row has no backing record, so the
			// edit cannot be saved.
			BaseDataSet GridRecordSet	= new BaseDataSet(Program.GlobalVars).GetRecordSetFromDataRow(Row);
			if(GridRecordSet == null)
			{
				Cell.ErrorText		= "No database record exists for this row. Values cannot be updated.";
				return;
			}

			GridColumn Uncertain					= GetGridColumnObject(GridDataTable, e.ColumnIndex);
			if(Uncertain == null)
			{
				Cell.ErrorText		= "No database value exists for this cell. Values cannot be updated.";
				return;
			}
		}
		#endregion public void DataGridView_CellValueChanged(DataTable GridDataTable, object sender, DataGridViewCellEventArgs e, out bool bRefreshGrid)

		#region public void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		public void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
		}
		#endregion public void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)

		#region public void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
		/// <summary>
		/// Reports a conversion or commit failure on the offending cell, including the text still
		/// in the editor (empty when no editor is open).
		/// </summary>
		public void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText	= (e.Exception.Message
																			   + "\r\n\r\nNo changes were made because the entry was invalid. "
																			   + "\r\n\r\nValue entered: "
																			   + (DataGridView.EditingControl != null ? DataGridView.EditingControl.Text : "")
																			  );
			e.Cancel= false;
		}
		#endregion public void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)

		#region public void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		public void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
		}
		#endregion public void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)

		#region public void EnsureVisibleRow(int nRow)
		/// <summary>
		/// Scrolls only as far as needed: rows above the view become the top row, and rows below
		/// become the bottom row. Any exception raised while scrolling is caught and ignored.
		/// </summary>
		public void EnsureVisibleRow(int nRow)
		{
			try
			{
				if(nRow < 0 || nRow >= DataGridView.RowCount) {return;}

				int nVisibleRows	= DataGridView.DisplayedRowCount(false);
				int nTopRow			= DataGridView.FirstDisplayedScrollingRowIndex;

				if(nRow < nTopRow)
				{
					DataGridView.FirstDisplayedScrollingRowIndex	= nRow;
				}
				else if(nRow >= nTopRow + nVisibleRows)
				{
					// For example, top row 10 with 20 rows displayed and target 35 sets the top to
					// 16, so rows 16..35 are visible.
					DataGridView.FirstDisplayedScrollingRowIndex	= (nRow - nVisibleRows + 1);
				}
			}
			catch(Exception err)
			{
				string t = err.Message;
			}
		}
		#endregion public void EnsureVisibleRow(int nRow)

		#region public void SelectRowByRecordId(string sRecordId)
		/// <summary>
		/// Selects just the row whose GUID matches, scrolling it into view first. Unknown ids leave
		/// the current selection untouched.
		/// </summary>
		public void SelectRowByRecordId(string sRecordId)
		{
			DataGridViewRow Row	= GetRowByRecordId(sRecordId);
			if(Row == null) {return;}

			EnsureVisibleRow(Row.Index);
			DataGridView.ClearSelection();
			Row.Selected		= true;
		}
		#endregion public void SelectRowByRecordId(string sRecordId)

		#region public string GetRecordId(int nRow)
		/// <summary>
		/// Reads the cell of the column named "GUID" and returns "" for an invalid index or a null
		/// value.
		/// </summary>
		public string GetRecordId(int nRow)
		{
			if(nRow < 0 || nRow >= DataGridView.Rows.Count) {return("");}

			DataGridViewRow Row	= DataGridView.Rows[nRow];
			if(Row == null) {return("");}

			if(Row.Cells["GUID"].Value == null) {return("");}

			return(Row.Cells["GUID"].Value.ToString());
		}
		#endregion public string GetRecordId(int nRow)

		#region public DataGridViewRow GetRowByRecordId(string sRecordId)
		/// <summary>
		/// Linear scan with a case-insensitive GUID comparison; returns the first matching row, or
		/// null.
		/// </summary>
		public DataGridViewRow GetRowByRecordId(string sRecordId)
		{
			foreach(DataGridViewRow Row in DataGridView.Rows)
			{
				if(String.Compare(sRecordId, Row.Cells["GUID"].Value.ToString(), true) == 0)
				{
					return(Row);
				}
			}

			return(null);
		}
		#endregion  public DataGridViewRow GetRowByRecordId(string sRecordId)

		#region public int GetRowIndex(string sRecordId)
		public int GetRowIndex(string sRecordId)
		{
			DataGridViewRow Row	= GetRowByRecordId(sRecordId);
			if(Row != null)
			{
				return(Row.Index);
			}

			return(-1);
		}
		#endregion public int GetRowIndex(string sRecordId)

		#region public DataTable GetDataTable(DataGridView DataGridView)
		/// <summary>
		/// Handles two binding shapes: a DataTable set directly as DataSource, or any source whose
		/// rows are DataRowViews, in which case the first row's table is used. Returns null for an
		/// empty grid bound some other way.
		/// </summary>
		public DataTable GetDataTable(DataGridView DataGridView)
		{
			// this works when the source is a datatable with dataview cursor
			DataTable dtGridDataTable = DataGridView.DataSource as DataTable;
			if(dtGridDataTable != null) {return(dtGridDataTable);}

			if(DataGridView.Rows.Count == 0) {return(null);}

			DataRow Row = ((DataRowView)DataGridView.Rows[0].DataBoundItem).Row;
			if(Row == null) {return(null);}
			return(Row.Table);
		}
		#endregion public DataTable GetDataTable(DataGridView DataGridView)

		#region public int GetRowIndexById(string sGuid)
		public int GetRowIndexById(string sGuid)
		{
			DataTable dt		= GetDataTable(DataGridView);
			if(dt == null || dt.Rows == null) {return(0);}

			// Builds a DataTable.Select filter, doubling single quotes so a GUID such as O'B
			// becomes 'O''B' in the expression. The result is the row's position in the table's
			// Rows collection. It returns 0 when no table is found and -1 when no row matches.
			DataRow[] rows		= dt.Select("GUID = '" + (sGuid ?? "").Replace("'", "''") + "'");
			if(rows == null || rows.Length == 0) {return(-1);}
			return dt.Rows.IndexOf(rows[0]);
		}
		#endregion public int GetRowIndexById(string sGuid)

		#region public void SelectRecordById(string sGuid)
		/// <summary>
		/// Clears the selection, then tries a whole-row match on the row GUID. When that fails it
		/// selects every cell whose RecordSetListValue contains a record with this GUID.
		/// </summary>
		public void SelectRecordById(string sGuid)
		{
			if(String.IsNullOrEmpty(sGuid)) {return;}

			DataTable dt		= GetDataTable(DataGridView);
			if(dt == null || dt.Rows == null) {return;}

			DataGridView.ClearSelection();

			int nRowIndex		= GetRowIndexById(sGuid);
			if(nRowIndex >= 0 && nRowIndex < DataGridView.Rows.Count)
			{
				DataGridView.Rows[nRowIndex].Selected = true;
				EnsureVisibleRow(DataGridView.Rows[nRowIndex].Index);
				return;
			}

			// Scans rows from last to first and keeps every match selected. Each match calls
			// EnsureVisibleRow, so the lowest-index match is the one left in view. Here the GUID
			// comparison is exact and case-sensitive.
			for(int nRow=dt.Rows.Count - 1; nRow >= 0; nRow--)
			{
				for(int nCol=0; nCol < dt.Columns.Count; nCol++)
				{
					object Value		= dt.Rows[nRow][nCol];
					if(Value != null && Value is RecordSetListValue)
					{
						RecordSetListValue RecordSetListValue	= Value as RecordSetListValue;
						for(int i=0; i<RecordSetListValue.Recordsets.Count; i++)
						{
							BaseDataSet GridRecordSet		= (BaseDataSet) RecordSetListValue.Recordsets[i];
							if(sGuid == GridRecordSet.GetGUID())
							{
								DataGridView.Rows[nRow].Cells[nCol].Selected = true;
								EnsureVisibleRow(DataGridView.Rows[nRow].Index);
							}
						}
					}
				}
			}
		}
		#endregion public void SelectRecordById(string sGuid)

		#region public void SearchAndSelect(DataGridView DataGridView, string sText)
		/// <summary>
		/// Switches the grid to full-row selection and selects each row where any visible cell
		/// contains sText, ignoring case. Each row stops at its first hit, an empty sText selects
		/// nothing, and any exception is shown in a message box.
		/// </summary>
		public void SearchAndSelect(DataGridView DataGridView, string sText)
		{
			if(DataGridView == null) {return;}

			DataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			try
			{
				foreach(DataGridViewRow Row in DataGridView.Rows)
				{
					Row.Selected	= false;
					foreach(DataGridViewCell Cell in Row.Cells)
					{
						if( DataGridView.Columns[Cell.ColumnIndex].Visible
						&& Cell != null
						&& Cell.Value != null
						&& sText.Length > 0
						&& Cell.Value.ToString().ToLower().IndexOf(sText.ToLower()) >= 0
						)
						{
							Row.Selected	= true;
							break;
						}
					}
				}
			}
			catch(Exception err)
			{
				MessageBox.Show(err.Message);
			}
		}
		#endregion public void SearchAndSelect(DataGridView DataGridView, string sText)


		#region public cysafen.GridColumn FindStGridColumn(DataTable GridDataTable, DataGridViewColumn FindDataGridViewColumn)
		/// <summary>
		/// Finds the GridColumn metadata for a grid column by pairing it with the DataTable column
		/// at the same index; returns null when the index falls outside the table.
		/// </summary>
		public cysafen.GridColumn FindStGridColumn(DataTable GridDataTable, DataGridViewColumn FindDataGridViewColumn)
		{
			if(FindDataGridViewColumn == null) {return(null);}
			int nColIndex				= FindDataGridViewColumn.Index;
			if(nColIndex < 0 || nColIndex >= GridDataTable.Columns.Count) {return(null);}

			DataColumn DataTableColumn	= GridDataTable.Columns[nColIndex];
			if(DataTableColumn == null) {return(null);}

			GridColumn stGridColumn		= BaseDataSet.GetDataTableGridColumn(DataTableColumn);
			if(stGridColumn != null) {return(stGridColumn);}

			return(null);
		}
		#endregion public cysafen.GridColumn FindStGridColumn(DataTable GridDataTable, DataGridViewColumn FindDataGridViewColumn)

		#region public void CheckSetColumnAllWidthsAsGroup(DataTable GridDataTable)
		/// <summary>
		/// Finds the first column that belongs to a width group (a non-zero nSetColWidthAsGroupId)
		/// and copies its width to the rest of that group. It stops after that one group, so any
		/// later groups are left as they are.
		/// </summary>
		public void CheckSetColumnAllWidthsAsGroup(DataTable GridDataTable)
		{
			foreach(DataGridViewColumn Column in DataGridView.Columns)
			{
				GridColumn GridColumn	= FindStGridColumn(GridDataTable, Column);

				if(GridColumn != null && Convert.ToBoolean(GridColumn.nSetColWidthAsGroupId))
				{
					SetColumnWidthsAsGroup(GridDataTable, GridColumn.nSetColWidthAsGroupId, Column.Width);
					return;
				}
			}
		}
		#endregion public void CheckSetColumnAllWidthsAsGroup(DataTable GridDataTable)

		#region public void SetColumnWidthsAsGroup(DataTable GridDataTable, int nSetColWidthAsGroupId, int nWidth)
		/// <summary>
		/// Group id 0 means "no group" and is ignored. Otherwise every column whose GridColumn has
		/// the same id gets nWidth, including the column that supplied it.
		/// </summary>
		public void SetColumnWidthsAsGroup(DataTable GridDataTable, int nSetColWidthAsGroupId, int nWidth)
		{
			if(nSetColWidthAsGroupId == 0) {return;}

			foreach(DataGridViewColumn Column in DataGridView.Columns)
			{
				GridColumn GridColumn	= FindStGridColumn(GridDataTable, Column);

				if(GridColumn != null && nSetColWidthAsGroupId == GridColumn.nSetColWidthAsGroupId)
				{
					Column.Width	= nWidth;
				}
			}
		}
		#endregion public void SetColumnWidthsAsGroup(DataTable GridDataTable, int nSetColWidthAsGroupId, int nWidth)

		#region public BaseDataSet GetSelectedRecord(DataGridView DataGridView)
		/// <summary>
		/// Resolves the record behind the selection. The first selected row and cell are preferred
		/// over the current cell. A cell holding a RecordSetListValue yields its first record; any
		/// other cell yields a record built from the whole bound row.
		/// </summary>
		public BaseDataSet GetSelectedRecord(DataGridView DataGridView)
		{
			DataTable GridDataTable				= GetDataTable(DataGridView);
			if(GridDataTable == null)							{return(null);}

			DataGridViewCell Cell				= DataGridView.CurrentCell;
			DataGridViewRow Row					= DataGridView.CurrentRow;

			if(DataGridView.SelectedRows != null && DataGridView.SelectedRows.Count > 0)
			{
				Row								= DataGridView.SelectedRows[0];
				Cell							= DataGridView.SelectedCells[0];
			}
			if(Row == null || Cell == null)						{return(null);}
			if(Cell.OwningColumn == null)						{return(null);}

			// Bounds check against the table's row count; the DataRow itself comes from the row's
			// DataRowView, so a sorted view still maps to the right record.
			if(Row.Index < 0 || Row.Index > GridDataTable.Rows.Count) {return(null);}
			DataRow drv							= ((DataRowView)Row.DataBoundItem).Row;
			DataColumn dc						= GridDataTable.Columns[Cell.ColumnIndex];
			if(drv == null || dc == null)		{return(null);}

			object Value						= drv[Cell.ColumnIndex];
			if ( Value != null && Value is RecordSetListValue)
			{
				RecordSetListValue RecordSetListValue	= Value as RecordSetListValue;
				if(RecordSetListValue.Recordsets != null && RecordSetListValue.Recordsets.Count > 0)
				{
					return((BaseDataSet)RecordSetListValue.Recordsets[0]);
				}
			}

			return(new BaseDataSet(Program.GlobalVars).GetRecordSetFromDataRow(drv));
		}
		#endregion public BaseDataSet GetSelectedRecord(DataGridView DataGridView)

		#region public void UpdateGridHandlerValues()
		/// <summary>
		/// Re-initialises the Gantt handler for the current grid: index cleared, grid reference,
		/// scale settings loaded via LoadFromReg and app instance set. Only then is the Gantt
		/// column searched for. Call it whenever the grid's columns are rebuilt.
		/// </summary>
		public void UpdateGridHandlerValues()
		{
			this.GanttColumnHandler.GanttColumnIndex		= -1;
			this.GanttColumnHandler.GanttScale.GanttColumnIndex	= -1;

			this.GanttColumnHandler.DataGridView			= DataGridView;
			this.GanttColumnHandler.GanttScale.DataGridView	= DataGridView;
			this.GanttColumnHandler.GanttScale.LoadFromReg();

			this.GanttColumnHandler.sAppInstanceVal			= Form1.MainForm.sAppInstance;
			this.GanttColumnHandler.GanttScale.sAppInstanceVal	= Form1.MainForm.sAppInstance;

			FindGanttColumn();
		}
		#endregion public void UpdateGridHandlerValues()

		#region public void FindGanttColumn()
		/// <summary>
		/// Picks the first column whose header text is exactly "Gantt" and gives the index to both
		/// the handler and its scale. When none matches, the index stays -1, which disables every
		/// Gantt branch in the paint and mouse handlers.
		/// </summary>
		public void FindGanttColumn()
		{
			this.GanttColumnHandler.GanttColumnIndex				= -1;
			for(int i=0; i<DataGridView.Columns.Count; i++)
			{
				if(DataGridView.Columns[i].HeaderText == "Gantt")
				{
					this.GanttColumnHandler.GanttColumnIndex		= i;
					this.GanttColumnHandler.GanttScale.GanttColumnIndex	= this.GanttColumnHandler.GanttColumnIndex;
					break;
				}
			}
		}
		#endregion public void FindGanttColumn()

		#region private void GanttColumnHandler_RebuildGrid(object sender, RebuildGridEventArgs e) 
		private void GanttColumnHandler_RebuildGrid(object sender, RebuildGridEventArgs e) 
		{
			Rebuild();
		}
		#endregion private void GanttColumnHandler_RebuildGrid(object sender, RebuildGridEventArgs e) 

		#region private void Rebuild() 
		/// <summary>
		/// Raised with this handler as sender and args wrapping the current grid, not the Gantt
		/// handler's own args.
		/// </summary>
		private void Rebuild() 
		{
			this.FireRebuildGrid(new RebuildGridEventArgs(this.DataGridView));
		}
		#endregion private void Rebuild() 

		#region protected virtual void FireRebuildGrid(RebuildGridEventArgs e) 
		protected virtual void FireRebuildGrid(RebuildGridEventArgs e) 
		{
			// Copy to a temporary variable to be thread-safe.
			RebuildGridEventHandler Temp = this.RebuildGrid; 
			if (Temp != null)
			{ 
				Temp(this, e); 
			}
		}
		#endregion protected virtual void FireRebuildGrid(RebuildGridEventArgs e) 
	}
}
