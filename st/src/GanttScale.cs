/*
 * Lays out, paints and edits the date scale of a Gantt column in a DataGridView. Build splits the
 * painted cell's bounds into date intervals starting at GanttStartDate, using
 * dGanttScalePixelsPerDay and the CellScale unit, and stores them in GanttScaleCells. Draw,
 * DrawGridLines, DrawWeekends and the hit tests read only that last built list, so Build must run
 * before them in a paint pass. Dragging a cell's right edge changes the pixels per day, and a
 * delayed context menu switches the unit or the start date. Each change is saved with SaveToReg
 * and the column is invalidated so the next paint rebuilds the cells.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st 
{
	/// <summary>
	/// Holds the scale settings and the cells from the last Build for the grid in DataGridView and
	/// the column at GanttColumnIndex.
	/// </summary>
	public class GanttScale	
	{
		public enum CELLSCALE { NONE = -1, DAYS = 0, WEEKS=1, MONTHS=2, QTRS=3, YEARS=4 };
		/// <summary>
		/// -1 means there is no Gantt column, and MouseInGanttScale then never matches.
		/// </summary>
		public int GanttColumnIndex = -1;
		public System.Windows.Forms.DataGridView DataGridView = null;
		public DateTime GanttStartDate = DateTime.Now.AddDays(-2);
		/// <summary>
		/// Horizontal zoom. ItemClicked resets it to a preset for each unit, and DragOver sets it
		/// from the dragged cell's width.
		/// </summary>
		public double dGanttScalePixelsPerDay = 10;
		/// <summary>
		/// Holds GanttScaleCell items in left-to-right order and is replaced on each Build call.
		/// </summary>
		public System.Collections.ArrayList GanttScaleCells = new System.Collections.ArrayList();
		public CELLSCALE CellScale = CELLSCALE.WEEKS;
		System.Windows.Forms.ContextMenuStrip GanttScaleContextMenu = null;
		/// <summary>
		/// The menu's mouse enter and leave handlers set these two flags, and the auto-close timer
		/// does not hide the menu while either one is true.
		/// </summary>
		bool bMouseInMainContextMenu = false;
		bool bMouseInDateContextMenu = false;
		public string sAppInstanceKey = "";
		public string sAppInstanceVal = "";
		public Point ptLastGanttScaleContextMenu = new Point(0,0); // make sure GanttScaleContextMenu doesn't close too soon
		System.Windows.Forms.Timer ShowGanttScaleMenuTimer = new System.Windows.Forms.Timer(); // show menu on timer event instead of on click
		/// <summary>
		/// Optional callback that runs after any change to the scale or the start date.
		/// </summary>
		public Action InvalidateGanttMiniMapOverviewText = null;
		public int nAppInstances = 0;
		// drag/drop
		bool bDragGanttScale = false;
		/// <summary>
		/// Drag state is valid only while DoDragDrop in MouseDown is running, and DragOver reads it
		/// during that time.
		/// </summary>
		Point ptClientBeginDrag = new Point(0,0);
		GanttScaleCell DragCell = null; 
		int iDragCellIdx = -1;

		public void Build(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			GanttScaleCells = new System.Collections.ArrayList();
			DateTime CellStartDate = GanttStartDate;
			
			// Cells start at the painted cell's left edge. dCellLeft is kept as a double so
			// fractional pixels per day add up without drift, and only each rectangle edge is
			// truncated to int.
			double dCellLeft = e.CellBounds.Left;

			// At most 1000 cells are built, but the loop normally ends earlier, once a cell
			// reaches past the right edge.
			for (int i=0;i<1000;i++)
			{
				GanttScaleCell Cell = new GanttScaleCell();
				Cell.CellStartDate = CellStartDate;
				Cell.sText = GetCellText(CellStartDate);
				// This width is provisional and is replaced below once the interval's length is
				// known.
				Cell.rCell = new Rectangle((int)dCellLeft, e.CellBounds.Top, (int)dCellLeft, e.CellBounds.Height);
				GanttScaleCells.Add(Cell);

				double dDays = 0;
				// Advances one day at a time until the next boundary for the current unit.
				// Example: WEEKS at 10 pixels per day, starting on a Wednesday, stops at the next
				// Monday after 5 days, which gives a 50 pixel first cell; later cells are 7 days
				// and 70 pixels wide.
				for (int j=0;j<1000;j++)
				{
					CellStartDate = CellStartDate.AddDays(1);
					dCellLeft += dGanttScalePixelsPerDay;
					dDays += 1;

					if (CellScale == CELLSCALE.DAYS)
					{
						break;
					}
					else
					if (CellScale == CELLSCALE.WEEKS)
					{
						if (CellStartDate.DayOfWeek == DayOfWeek.Monday)
							break;
					}
					else
					if (CellScale == CELLSCALE.MONTHS)
					{
						if (CellStartDate.Day == 1)
							break;
					}
					else
					if (CellScale == CELLSCALE.QTRS)
					{
						// Quarters begin on the first of January, April, July or October.
						if (CellStartDate.Day == 1)
						{
							if (CellStartDate.Month == 1 || CellStartDate.Month == 4 || CellStartDate.Month == 7 || CellStartDate.Month == 10)
								break;
						}
					}
					else
					if (CellScale == CELLSCALE.YEARS)
					{
						// Closes the cell on the first January 1 after the cell's own start date.
						if (CellStartDate.Year > Cell.CellStartDate.Year)
						{
							if (CellStartDate.Month == 1 && CellStartDate.Day == 1)
							{
								break;
							}
						}
					}
				}

				// Width is the truncated distance covered by dDays days. At 0.8 pixels per day, a
				// 91-day quarter starting at 0 ends at 72.8, so it gets width 72 and the next cell
				// starts at 72.
				int nCellWidth = (int)(dCellLeft - Cell.rCell.Left);
				Cell.rCell = new Rectangle(Cell.rCell.Left, e.CellBounds.Top, nCellWidth, e.CellBounds.Height);
				Cell.dDays = dDays;
				
				// The last cell added is the one that crosses the right edge, so the scale reaches
				// the edge unless the 1000-cell limit comes first.
				if (dCellLeft > e.CellBounds.Right)
				{
					break;
				}
			}
		}

		public void Draw(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			Pen pen = new Pen(Color.DarkGray);

			for (int i=0;i<GanttScaleCells.Count;i++)
			{
				// The clip is reset to the whole cell on each pass because the text step below
				// narrows it to the previous interval.
				e.Graphics.SetClip(e.CellBounds);
				GanttScaleCell Cell = (GanttScaleCell)GanttScaleCells[i];
				// The first interval gets no divider on its left because it sits on the column's
				// edge.
				if (i > 0)
				{
					e.Graphics.DrawLine(pen, Cell.rCell.Left, Cell.rCell.Top, Cell.rCell.Left, Cell.rCell.Bottom);
				}

				e.Graphics.SetClip(Cell.rCell);
				if (CellScale == CELLSCALE.DAYS)
				{
					// In DAYS scale, weekend intervals get a light hatch behind the label.
					if (Cell.CellStartDate.DayOfWeek == DayOfWeek.Saturday || Cell.CellStartDate.DayOfWeek == DayOfWeek.Sunday)
					{
						Brush oBrush = new HatchBrush(HatchStyle.LightDownwardDiagonal, Color.FromArgb(75, Color.LightGray), Color.FromArgb(5, Color.White));
						e.Graphics.FillRectangle(oBrush, Cell.rCell);
					}
				}

				Rectangle r = Cell.rCell;
				// The label box is widened by 20 pixels on each side so a centred label can
				// overhang a narrow cell, but the clip set above still cuts the text at the cell's
				// edges.
				r.Inflate(20,0);
				// Labels use half of the cell style's point size, and never less than 4 points.
				Font font = new Font(e.CellStyle.Font.FontFamily, Math.Max(4, e.CellStyle.Font.SizeInPoints/2));
				StringFormat oStringFormat = new StringFormat(StringFormatFlags.NoWrap);
				oStringFormat.LineAlignment = StringAlignment.Center;
				oStringFormat.Alignment = StringAlignment.Center;

				SizeF tWidth = e.Graphics.MeasureString(Cell.sText, font);
				e.Graphics.DrawString(Cell.sText, font, new SolidBrush(e.CellStyle.ForeColor), r, oStringFormat);
			}

			// Restores the event's clip for later painting of the same cell.
			e.Graphics.SetClip(e.ClipBounds);
		}

		/// <summary>
		/// Draws the dividers from the last Build across the full height of whatever cell is being
		/// painted, so body rows line up with the header scale.
		/// </summary>
		public void DrawGridLines(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			Pen pen = new Pen(Color.LightGray);

			for (int i=0;i<GanttScaleCells.Count;i++)
			{
				e.Graphics.SetClip(e.CellBounds);
				GanttScaleCell Cell = (GanttScaleCell)GanttScaleCells[i];
				if (i > 0)
				{
					e.Graphics.DrawLine(pen, Cell.rCell.Left, e.CellBounds.Top, Cell.rCell.Left, e.CellBounds.Bottom);
				}
			}

			e.Graphics.SetClip(e.ClipBounds);
		}
		
		/// <summary>
		/// Hatches weekend days across the painted cell's full height, only in DAYS scale, where
		/// each interval is one day.
		/// </summary>
		public void DrawWeekends(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			if (CellScale != CELLSCALE.DAYS)
				return;

			for (int i=0;i<GanttScaleCells.Count;i++)
			{
				e.Graphics.SetClip(e.CellBounds);
				GanttScaleCell Cell = (GanttScaleCell)GanttScaleCells[i];
				if (Cell.CellStartDate.DayOfWeek == DayOfWeek.Saturday || Cell.CellStartDate.DayOfWeek == DayOfWeek.Sunday)
				{
					Brush oBrush = new HatchBrush(HatchStyle.LightDownwardDiagonal, Color.FromArgb(100, Color.LightGray), Color.FromArgb(5, Color.White));
					Rectangle rCell = new Rectangle(Cell.rCell.Left, e.CellBounds.Top, Cell.rCell.Width, e.CellBounds.Height);
					e.Graphics.FillRectangle(oBrush, rCell);
				}
			}

			e.Graphics.SetClip(e.ClipBounds);
		}
		
		/// <summary>
		/// Month/day is the fallback label and is kept only for NONE. DAYS and WEEKS use the
		/// culture's short date, MONTHS and QTRS use month/year, and YEARS uses the year.
		/// </summary>
		string GetCellText(DateTime CellStartDate)
		{
			string sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Day.ToString();

			if (CellScale == CELLSCALE.DAYS) sText = CellStartDate.ToShortDateString();
			else
			if (CellScale == CELLSCALE.WEEKS) sText = CellStartDate.ToShortDateString();
			else
			if (CellScale == CELLSCALE.MONTHS) sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString();
			else
			if (CellScale == CELLSCALE.QTRS) sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString();
			else
			if (CellScale == CELLSCALE.YEARS) sText = CellStartDate.Year.ToString();

			return sText;
		}

		/// <summary>
		/// Returns the index of the first interval whose right edge lies within the grab zone
		/// around pt, or -1 with FindCell set to null. The zone spans 5 pixels from Right-2, so for
		/// a cell with Right 70, X values 68 to 72 match.
		/// </summary>
		public int GetCellAtPoint(Point pt, ref GanttScaleCell FindCell)
		{
			FindCell = null;

			for (int i=0;i<GanttScaleCells.Count;i++)
			{
				GanttScaleCell Cell = (GanttScaleCell)GanttScaleCells[i];
				Rectangle rInterval = new Rectangle(Cell.rCell.Right-2, Cell.rCell.Top, 5, Cell.rCell.Height);
				if (rInterval.Contains(pt))
				{
					FindCell = Cell;
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the left edge of the interval that contains pt.X, or -1 when X is before the
		/// first cell or past the last one. Y is not checked.
		/// </summary>
		public int GanttNearestIntervalXPos(Point pt)
		{
			for (int i=0;i<GanttScaleCells.Count;i++)
			{
				GanttScaleCell Cell = (GanttScaleCell)GanttScaleCells[i];
				if (pt.X >= Cell.rCell.Left && pt.X < Cell.rCell.Right)
				{
					return Cell.rCell.Left;
				}
			}

			return -1;
		}

		/// <summary>
		/// Starts a resize drag when the press lands on a divider. DoDragDrop blocks until the drag
		/// ends, DragOver does the resizing meanwhile, and the drag state is cleared afterwards.
		/// With no divider hit it returns false and leaves BeginDragDropEffects unchanged.
		/// </summary>
		public bool MouseDown(System.Windows.Forms.MouseEventArgs e, ref bool bDragging, ref System.Windows.Forms.DragDropEffects BeginDragDropEffects)
		{
			bDragging = false;

			GanttScaleCell FindCell = null;
			int iCell = GetCellAtPoint(e.Location, ref FindCell);
			if (iCell >= 0)
			{
				bDragging = true;
				bDragGanttScale = true;
				BeginDragDropEffects = System.Windows.Forms.DragDropEffects.Move;
				ptClientBeginDrag = e.Location;
				iDragCellIdx = iCell;
				DragCell = ((GanttScaleCell)GanttScaleCells[iDragCellIdx]);
				DataGridView.Cursor = Cursors.SizeWE;
				DataGridView.DoDragDrop(FindCell, DragDropEffects.Move);
				bDragGanttScale = false;
				DragCell = null;
				iDragCellIdx = -1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only sets the resize cursor over a divider. It returns false elsewhere and leaves the
		/// cursor as it is.
		/// </summary>
		public bool MouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			GanttScaleCell FindCell = null;
			int iCell = GetCellAtPoint(e.Location, ref FindCell);
			if (iCell >= 0)
			{
				DataGridView.Cursor = Cursors.SizeWE;
				return true;
			}

			return false;
		}

		public void DragOver(System.Windows.Forms.DragEventArgs e)
		{
			// e.X and e.Y are screen coordinates, so they are converted to grid client coordinates
			// first.
			Point ptClientPos = DataGridView.PointToClient(new Point(e.X, e.Y));
			if (bDragGanttScale && iDragCellIdx >= 0 && DragCell != null)
			{
				Rectangle RightHeaderRect = DataGridView.GetColumnDisplayRectangle(GanttColumnIndex, false);
				// The new width is measured from the dragged cell's fixed left edge to the
				// pointer.
				int nNewWidth = ptClientPos.X - DragCell.rCell.Left;
				// Widths from 5 to 999 pixels are accepted, and any other width leaves the scale
				// unchanged.
				if (nNewWidth > 4 && nNewWidth < 1000)
				{
					// Example: a 7-day week cell dragged to 84 pixels gives 12 pixels per day, and
					// that rate then applies to every cell.
					double dNewPixelsPerDay = (nNewWidth / DragCell.dDays);
					// Skips saving and repainting when the ratio has not changed.
					if (dNewPixelsPerDay != dGanttScalePixelsPerDay)
					{
						dGanttScalePixelsPerDay = dNewPixelsPerDay;
						SaveToReg();
						DataGridView.InvalidateColumn(GanttColumnIndex);

						if (InvalidateGanttMiniMapOverviewText != null)
						{
							InvalidateGanttMiniMapOverviewText();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the top-left corner of the Gantt column's displayed rectangle, in grid client
		/// coordinates, as the anchor for the menu.
		/// </summary>
		Point GetGanttScaleMenuLocation()
		{
			Rectangle rightHeaderRect = DataGridView.GetColumnDisplayRectangle(GanttColumnIndex, false);
			Rectangle tempRect = new Rectangle(rightHeaderRect.Left, rightHeaderRect.Top, 100, rightHeaderRect.Height);
			return tempRect.Location;
		}

		/// <summary>
		/// Each call restarts a 500 ms delay, so the menu appears only after the calls stop, and
		/// then only if the pointer is still over the Gantt header.
		/// </summary>
		public void ShowGanttScaleMenuOnTimer()
		{
			ShowGanttScaleMenuTimer.Stop();
			ShowGanttScaleMenuTimer = new System.Windows.Forms.Timer();
			ShowGanttScaleMenuTimer.Interval = 500;
			ShowGanttScaleMenuTimer.Tick += ShowGanttScaleMenuTimer_Tick;
			ShowGanttScaleMenuTimer.Start();
		}

		private void ShowGanttScaleMenuTimer_Tick(object sender, EventArgs e)
		{
			ShowGanttScaleMenuTimer.Stop();
			if (MouseInGanttScale())
			{
				ShowGanttScaleMenu();
			}
		}

		/// <summary>
		/// Builds a new menu on every call. Item Tags drive the click handlers: a CELLSCALE
		/// switches the unit and a DateTime sets GanttStartDate.
		/// </summary>
		public void ShowGanttScaleMenu()
		{
			GanttScaleContextMenu = new System.Windows.Forms.ContextMenuStrip();
			GanttScaleContextMenu.Close();

			// populate
			AddContextMenuItem("Days", GanttScale.CELLSCALE.DAYS, CellScale);
			AddContextMenuItem("Weeks", GanttScale.CELLSCALE.WEEKS, CellScale);
			AddContextMenuItem("Months", GanttScale.CELLSCALE.MONTHS, CellScale);
			AddContextMenuItem("Quarters", GanttScale.CELLSCALE.QTRS, CellScale);
			AddContextMenuItem("Years", GanttScale.CELLSCALE.YEARS, CellScale);

			// date submenu
			GanttScaleContextMenu.Items.Add(new ToolStripSeparator());
			ToolStripMenuItem DateMenuItem = new ToolStripMenuItem("Gantt Start Date");
			// The date choices are computed by Globals when the menu is built, not when an item is
			// clicked.
			DateMenuItem.DropDownItems.Add("Today").Tag = st.Globals.Today();
			DateMenuItem.DropDownItems.Add("Last Week").Tag = st.Globals.LastWeek();
			DateMenuItem.DropDownItems.Add("This Week").Tag = st.Globals.ThisWeek();
			DateMenuItem.DropDownItems.Add("Next Week").Tag = st.Globals.NextWeek();
			DateMenuItem.DropDownItems.Add(new ToolStripSeparator());
			DateMenuItem.DropDownItems.Add("Last Month").Tag = st.Globals.LastMonth();
			DateMenuItem.DropDownItems.Add("This Month").Tag = st.Globals.ThisMonth();
			DateMenuItem.DropDownItems.Add("Next Month").Tag = st.Globals.NextMonth();

			GanttScaleContextMenu.Items.Add(DateMenuItem);
			DateMenuItem.DropDownItemClicked += DateMenuItem_DropDownItemClicked;
			DateMenuItem.DropDown.MouseEnter += DateMenuItem_MouseEnter;
			DateMenuItem.DropDown.MouseLeave += DateMenuItem_MouseLeave;


			// scroll to project task
			cysafen.ProjectTaskSet earliestProjectTask = null;
			DateTime dtEarliestStartTime = new DateTime();
			earliestProjectTask = GetEarliestProjectTask(out dtEarliestStartTime);
			if (earliestProjectTask != null)
			{
				GanttScaleContextMenu.Items.Add(new ToolStripSeparator());
				// The scroll target is two days before the task's start, so the task begins two
				// days into the visible scale.
				GanttScaleContextMenu.Items.Add("Scroll to earliest task: " + earliestProjectTask.GetName() + " (" + earliestProjectTask.GetStartDateOnlyAsString() + ")").Tag = earliestProjectTask.GetStartDate().AddDays(-2);
			}

			cysafen.ProjectTaskSet task = GetSelectedProjectTask();
			if (task != null)
			{
				DateTime tempLoadStartDate = task.GetStartDate();
				// A task whose start year is 2000 or earlier is not offered.
				if (task.GetStartDate().Year > 2000)
				{
					// Adds the separator only when the earliest-task entry has not already added
					// one.
					if (earliestProjectTask == null)
					{
						GanttScaleContextMenu.Items.Add(new ToolStripSeparator());
					}
					GanttScaleContextMenu.Items.Add("Scroll to selected task: " + task.GetName() + " (" + task.GetStartDateOnlyAsString() + ")").Tag = task.GetStartDate().AddDays(-2);
				}
			}


			// events
			GanttScaleContextMenu.ItemClicked += GanttScaleContextMenu_ItemClicked;
			GanttScaleContextMenu.MouseEnter += GanttScaleContextMenu_MouseEnter;
			GanttScaleContextMenu.MouseLeave += GanttScaleContextMenu_MouseLeave;

			// show
			Point MenuLocation = GetGanttScaleMenuLocation();
			GanttScaleContextMenu.Show(DataGridView, MenuLocation);

			ptLastGanttScaleContextMenu = Cursor.Position;

			// Ticks every 2 seconds and hides the menu on the first tick where the pointer is in
			// neither the menu nor the date submenu; until then the timer keeps running.
			System.Windows.Forms.Timer tmrClose = new System.Windows.Forms.Timer();
			tmrClose.Interval = 2000;
			tmrClose.Tick += GanttScaleContextMenuAutoClose_Tick;
			tmrClose.Start();
		}

		/// <summary>
		/// True only when the pointer is over the header of the Gantt column.
		/// </summary>
		bool MouseInGanttScale()
		{
			Point ptClientMousePos = DataGridView.PointToClient(Cursor.Position); 
			System.Windows.Forms.DataGridView.HitTestInfo LastHitTest = DataGridView.HitTest(ptClientMousePos.X, ptClientMousePos.Y);
			bool b1 = LastHitTest.Type == System.Windows.Forms.DataGridViewHitTestType.ColumnHeader;
			bool b2 = LastHitTest.ColumnIndex == GanttColumnIndex && GanttColumnIndex != -1;

			// if mouse is over the gantt cells then show the contextmenu
			return b1 && b2;
		}

		private void DateMenuItem_MouseEnter(object sender, System.EventArgs e)
		{
			bMouseInDateContextMenu = true;
		}

		private void DateMenuItem_MouseLeave(object sender, System.EventArgs e)
		{
			bMouseInDateContextMenu = false;
		}

		private void GanttScaleContextMenu_MouseEnter(object sender, System.EventArgs e)
		{
			bMouseInMainContextMenu = true;
		}

		private void GanttScaleContextMenu_MouseLeave(object sender, System.EventArgs e)
		{
			bMouseInMainContextMenu = false;
		}

		private void DateMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem != null && e.ClickedItem.Tag != null && e.ClickedItem.Tag is System.DateTime)
			{
				GanttStartDate = (DateTime)e.ClickedItem.Tag;
				SaveToReg();
				DataGridView.InvalidateColumn(GanttColumnIndex);
				if (InvalidateGanttMiniMapOverviewText != null)
				{
					InvalidateGanttMiniMapOverviewText();
				}
			}		
		}

		/// <summary>
		/// Only moves GanttStartDate, and callers save and repaint. It does nothing when no task is
		/// selected or the task's start year is 2000 or earlier.
		/// </summary>
		private void ScrollToSelectedTask()
		{
			cysafen.ProjectTaskSet task = GetSelectedProjectTask();
			if (task != null)
			{
				if (task.GetStartDate().Year > 2000)
				{
					GanttStartDate = task.GetStartDate().AddDays(-2);
				}
			}
		}

		public void HideGanttScaleMenu()
		{
			if (GanttScaleContextMenu != null)
			{
				GanttScaleContextMenu.Hide();
			}
			// The cursor position is recorded when the menu is hidden as well as when it is shown.
			ptLastGanttScaleContextMenu = Cursor.Position;
		}

		private void AddContextMenuItem(string sText, GanttScale.CELLSCALE scale, object SelectedTag)
		{
			System.Windows.Forms.ToolStripItem item = GanttScaleContextMenu.Items.Add(sText);
			item.Tag = scale;
			// Equals on a boxed enum compares values, so the item for the current CellScale is the
			// one checked.
			if (item.Tag.Equals(SelectedTag))
			{
				((ToolStripMenuItem)(object)item).Checked = true;
			}
		}

		private void GanttScaleContextMenuAutoClose_Tick(object sender, EventArgs e)
		{
			if (bMouseInMainContextMenu || bMouseInDateContextMenu)
			{
				return;
			}

			((System.Windows.Forms.Timer)sender).Stop();
			HideGanttScaleMenu();
		}

		private void GanttScaleContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e == null || e.ClickedItem == null)
			{
				return;
			}
			
			System.Windows.Forms.ToolStripItem item = e.ClickedItem;
			ItemClicked(item);
		}

		/// <summary>
		/// Called by the menu's click handler. A null Tag does nothing, and any other Tag leads to
		/// a save and a repaint.
		/// </summary>
		public void ItemClicked(System.Windows.Forms.ToolStripItem item)
		{
			if (item.Tag == null)
				return;

			if (item.Tag is CELLSCALE)
			{
				CellScale = (CELLSCALE)item.Tag;

				// Each unit resets the zoom to a preset and discards any dragged width. For
				// example, YEARS at 0.4 pixels per day makes a 365-day year 146 pixels wide.
				if (CellScale == CELLSCALE.DAYS)
				{
					dGanttScalePixelsPerDay = 60;
					ScrollToSelectedTask();
				}
				else
				if (CellScale == CELLSCALE.WEEKS)
				{
					dGanttScalePixelsPerDay = 10;
					ScrollToSelectedTask();
				}
				else
				if (CellScale == CELLSCALE.MONTHS)
				{
					dGanttScalePixelsPerDay = 2;
					ScrollToSelectedTask();
				}
				else
				if (CellScale == CELLSCALE.QTRS)
				{
					dGanttScalePixelsPerDay = 0.8;
					ScrollToSelectedTask();
				}
				else
				if (CellScale == CELLSCALE.YEARS)
				{
					dGanttScalePixelsPerDay = 0.4;
					ScrollToSelectedTask();
				}

			}
			else
			if (item.Tag is System.DateTime)
			{
				GanttStartDate = (DateTime)item.Tag;
			}
			
			SaveToReg();
			DataGridView.InvalidateColumn(GanttColumnIndex);
			if (InvalidateGanttMiniMapOverviewText != null)
			{
				InvalidateGanttMiniMapOverviewText();
			}
		}

		/// <summary>
		/// Writes the start date, the scale number and the pixels per day as strings through
		/// Globals.SetRegKey, under a key name that ends with sAppInstanceKey.
		/// </summary>
		public void SaveToReg()
		{
			string sGanttStartDate = GanttStartDate.ToShortDateString();
			int nGanttCellScale = (int)CellScale;
			Globals.SetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Start Date", sGanttStartDate);
			Globals.SetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Scale", nGanttCellScale.ToString());
			Globals.SetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Pixels Per Day", dGanttScalePixelsPerDay.ToString());
		}

		/// <summary>
		/// Reads the values that SaveToReg writes, and a missing or empty value leaves its field
		/// unchanged. The start date must also pass Globals.IsValidDate, and the scale number is
		/// cast straight to CELLSCALE.
		/// </summary>
		public void LoadFromReg()
		{
			string sGanttStartDate = Globals.GetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Start Date");
			string sGanttCellScale = Globals.GetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Scale");
			string sGanttPixelsPerDay = Globals.GetRegKey("FenmeNex" + sAppInstanceKey, "Gantt Pixels Per Day");
			if (!string.IsNullOrEmpty(sGanttStartDate) && Globals.IsValidDate(sGanttStartDate))
			{
				GanttStartDate = Globals.StringToDateTime(sGanttStartDate);
			}
			if (!string.IsNullOrEmpty(sGanttCellScale))
			{
				CellScale = (CELLSCALE)Globals.StringToLong(sGanttCellScale);
			}
			if (!string.IsNullOrEmpty(sGanttPixelsPerDay))
			{
				dGanttScalePixelsPerDay = Globals.StringToDouble(sGanttPixelsPerDay);
			}
		}

		public cysafen.ProjectTaskSet GetSelectedProjectTask()
		{
			System.Windows.Forms.DataGridViewRow row = null;

			if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0)
			{
				// The row of the first selected cell is taken first, and a selected row, if there
				// is one, replaces it below.
				if (DataGridView.SelectedCells[0].RowIndex >= 0 && DataGridView.SelectedCells[0].RowIndex < DataGridView.Rows.Count)
				{
					row = DataGridView.Rows[DataGridView.SelectedCells[0].RowIndex];
				}
			}

			if (DataGridView.SelectedRows != null && DataGridView.SelectedRows.Count > 0)
			{
				row = DataGridView.SelectedRows[0];
			}

			if (row != null && row.DataBoundItem != null)
			{
				// Assumes a bound row is bound to a DataRowView with a COL_RECORDSET column.
				return ((DataRowView)row.DataBoundItem).Row[cysafen.BaseDataSet.COL_RECORDSET] as cysafen.ProjectTaskSet;
			}

			// Reached when nothing is selected or the selected row is not bound to an item.
			return null;
		}

		/// <summary>
		/// Scans every grid row for the earliest task start in 1970 or later. EarliestStartDate
		/// begins at the default year-1 value, so the Year &lt; 1970 test lets the first valid date
		/// win. When no row qualifies it returns null along with that default date.
		/// </summary>
		public cysafen.ProjectTaskSet GetEarliestProjectTask(out DateTime EarliestStartDate)
		{
			EarliestStartDate = new DateTime();

			cysafen.ProjectTaskSet FindEarliestProjectTask = null;

			foreach (System.Windows.Forms.DataGridViewRow row in DataGridView.Rows)
			{
				cysafen.ProjectTaskSet TestProjectTask = row.DataBoundItem == null ? null : ((DataRowView)row.DataBoundItem).Row[cysafen.BaseDataSet.COL_RECORDSET] as cysafen.ProjectTaskSet;
				if (TestProjectTask != null)
				{
					DateTime dtTestLoadStartDate = TestProjectTask.GetStartDate();
					if (dtTestLoadStartDate.Year >= 1970)
					{
						if (dtTestLoadStartDate < EarliestStartDate || EarliestStartDate.Year < 1970)
						{
							EarliestStartDate = dtTestLoadStartDate;
							FindEarliestProjectTask = TestProjectTask;
						}
					}
				}
			}

			return FindEarliestProjectTask;
		}
}

/// <summary>
/// One interval of the scale: its start date, its pixel rectangle, its label and the number of
/// whole days it spans, which DragOver divides into the new width.
/// </summary>
public class GanttScaleCell
	{
		public double dDays = 0;
		public Rectangle rCell;
		public DateTime CellStartDate = DateTime.Now;
		public string sText = "";
	}
}
