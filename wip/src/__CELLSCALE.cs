/*
 * Divides a Gantt column of a WinForms DataGridView into date cells (days, weeks, months, quarters
 * or years) and paints the header row and gridlines from those cells. Build must run before the
 * drawing and hit-testing methods, because they all read the GanttScaleCells list it rebuilds from
 * the start date, scale and pixels-per-day. Dragging the right edge of a header cell changes
 * pixels-per-day, and a hover-delayed context menu changes the scale or start date. Each change
 * invalidates the Gantt column so the grid repaints and builds the cells again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using cysafen;

namespace wip
{
    /// <summary>
    /// Event data that keeps the grid passed to its constructor in a private field, so callers
    /// cannot read it back through this type.
    /// </summary>
    public class RebuildGridEventArgs : EventArgs
    {
        DataGridView DataGridView;
        public RebuildGridEventArgs(DataGridView dgv)
        {
            this.DataGridView = dgv;
        }
    }
    
    /// <summary>
    /// Holds the view settings of one Gantt column, the cells built from them, and the drag and
    /// context-menu state for that column's header. Its DataGridView field must be set before any
    /// mouse, menu or selection method runs, because they all use it without a null check.
    /// </summary>
    public class GanttScale
    {
        /// <summary>
        /// NONE has no case of its own in Build or GetCellText, so cells at that scale each span
        /// the full 1000 days of Build's inner loop and keep the default month/day label.
        /// </summary>
        public enum CELLSCALE
        {
            NONE = -1, DAYS = 0, WEEKS, MONTHS, QTRS, YEARS
        }
        /// <summary>
        /// Includes the current time of day, so cell boundaries are at that time until a menu
        /// choice sets a date.
        /// </summary>
        public DateTime GanttStartDate = DateTime.Now.AddDays(-2);
        /// <summary>
        /// Horizontal zoom; 10 is also the preset that ItemClicked applies for WEEKS, which is the
        /// default scale.
        /// </summary>
        public double dGanttScalePixelsPerDay = 10;
        /// <summary>
        /// Holds GanttScaleCell objects in left-to-right order; Build replaces the whole list, so
        /// older references keep the previous layout.
        /// </summary>
        public ArrayList GanttScaleCells = new ArrayList();
        public CELLSCALE CellScale = CELLSCALE.WEEKS;
        /// <summary>
        /// -1 means no Gantt column; MouseInGanttScale then never reports a hit.
        /// </summary>
        public int GanttColumnIndex = -1;
        public string sAppInstanceKey = "";
        public string sAppInstanceVal = "";
        public DataGridView DataGridView;

        /// <summary>
        /// Walks forward from GanttStartDate one day at a time, adding dGanttScalePixelsPerDay per
        /// day, and closes a cell at each boundary of the current scale. It stops when the running
        /// x position passes the right edge of the painted cell, or after 1000 cells. Example at
        /// WEEKS with 10 px/day, starting on a Wednesday at x=0: Thu, Fri, Sat, Sun, Mon are
        /// stepped, Monday breaks, so the first cell spans 5 days and 50 px, and later cells span 7
        /// days and 70 px.
        /// </summary>
        public void Build(DataGridViewCellPaintingEventArgs e)
        {
            // A new list is built on every paint, so the cells always match the current bounds and
            // settings.
            GanttScaleCells = new ArrayList();
            DateTime dtCell = GanttStartDate;
            Double dLeftPos = e.CellBounds.Left;


            for (int i = 0; i < 1000; i++)
            {
                GanttScaleCell gsc = new GanttScaleCell();
                gsc.CellStartDate = dtCell;
                gsc.sText = GetCellText(dtCell);
                // The width given here is only temporary; it is replaced once the inner loop has
                // found where the cell ends.
                gsc.rCell = new Rectangle((int)dLeftPos, e.CellBounds.Top, (int)dLeftPos, e.CellBounds.Height);
                GanttScaleCells.Add(gsc);

                // Always ends at least 1 because it is incremented before any break, so DragOver
                // can divide by it.
                double dDays = 0;

                // At least one day is always taken, so the first cell starts at GanttStartDate
                // even if that date is not on a boundary.
                for (int j = 0; j < 1000; j++)
                {
                    // Position is kept as a double so fractional zooms such as 0.4 px/day add up
                    // and are only truncated when a rectangle is made.
                    dtCell = dtCell.AddDays(1); dLeftPos += this.dGanttScalePixelsPerDay;
                    dDays += 1;

                    if (this.CellScale == CELLSCALE.DAYS)
                    {
                        break;
                    }

                    if (this.CellScale == CELLSCALE.WEEKS)
                    {
                        if (dtCell.DayOfWeek == DayOfWeek.Monday)
                        {
                            break;
                        }
                    }
                    if (this.CellScale == CELLSCALE.MONTHS)
                    {
                        if (dtCell.Day == 1)
                        {
                            break;
                        }
                    }

                    // Breaks on the 1st of January, April, July or October; any other day runs on
                    // to the next day.
                    if (this.CellScale == CELLSCALE.QTRS)
                    {
                        if (dtCell.Day == 1)
                        {
                            if (dtCell.Month == 1 || dtCell.Month == 4 || dtCell.Month == 7)
                            {
                                break;
                            }
                            else
                            if (dtCell.Month == 10)
                            {
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Requires a later year as well as January 1st, so a cell starting on January
                    // 1st still runs a full year instead of stopping at once.
                    if (this.CellScale == CELLSCALE.YEARS)
                    {
                        if (dtCell.Year > gsc.CellStartDate.Year && dtCell.Month == 1 && dtCell.Day == 1)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                // Width is the distance walked, truncated; with 0.8 px/day a 91-day quarter is
                // 72.8 px, which becomes 72.
                int iCellWidth = (int)(dLeftPos - gsc.rCell.Left);
                gsc.rCell = new Rectangle(gsc.rCell.Left, e.CellBounds.Top, iCellWidth, e.CellBounds.Height);
                
                gsc.dDays = dDays;

                // The cell that crosses the right edge is kept, so the last cell can be wider than
                // the visible area; Draw clips it.
                if (dLeftPos > e.CellBounds.Right)
                {
                    break;
                }
            }
        } // Build()

        /// <summary>
        /// Paints the header: a separator at each cell's left edge except the first, hatching on
        /// Saturday and Sunday cells at DAYS scale, and each label centred in its cell.
        /// </summary>
        public void Draw(DataGridViewCellPaintingEventArgs e)
        {
            Pen pLines = new Pen(System.Drawing.Color.DarkGray);

            for (int i = 0; i < GanttScaleCells.Count; i++)
            {
                // Clip to the whole header cell so the separator is visible even where the earlier
                // cell clip would hide it.
                e.Graphics.SetClip(e.CellBounds);
                GanttScaleCell gsc = (GanttScaleCell)this.GanttScaleCells[i];

                // draw left border line
                if (i > 0)
                {
                    e.Graphics.DrawLine(pLines, gsc.rCell.Left, gsc.rCell.Top, gsc.rCell.Left, gsc.rCell.Bottom);
                }

                // Narrow the clip to this scale cell so its shading and text cannot spill into
                // neighbours.
                e.Graphics.SetClip(gsc.rCell);

                // If this is day scale, and the cell represents a weekend, shade the cell
                if (this.CellScale == CELLSCALE.DAYS)
                {
                    if (gsc.CellStartDate.DayOfWeek == DayOfWeek.Saturday || gsc.CellStartDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        Brush b = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.LightDownwardDiagonal,
                            Color.FromArgb(75, Color.LightGray), Color.FromArgb(5, Color.White));
                        e.Graphics.FillRectangle(b, gsc.rCell);
                    }
                }

                // Widened by 20 px on each side but centred on the same point; the cell clip set
                // above still limits what is seen.
                Rectangle rText = gsc.rCell;
                rText.Inflate(20, 0);
                // Label font is half the grid style size, but never below 4 points, so small base
                // fonts stay legible.
                Font f = new Font(e.CellStyle.Font.FontFamily, Math.Max(4, e.CellStyle.Font.SizeInPoints / 2));
                StringFormat sf = new StringFormat(StringFormatFlags.NoWrap); ;
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;
                SizeF size = e.Graphics.MeasureString(gsc.sText, f);
                e.Graphics.DrawString(gsc.sText, f, new SolidBrush(e.CellStyle.ForeColor), rText, sf);
            }
            // Restores the event's clip so later painting in the same handler is not limited to
            // the last scale cell.
            e.Graphics.SetClip(e.ClipBounds);
        } // Draw()

        /// <summary>
        /// Paints a light vertical line at the left edge of each scale cell after the first,
        /// spanning the full height of the grid cell being painted, so row cells line up with the
        /// header cells.
        /// </summary>
        public void DrawGridLines(DataGridViewCellPaintingEventArgs e)
        {
            Pen pLines = new Pen(System.Drawing.Color.LightGray);

            for (int i = 0; i < GanttScaleCells.Count; i++)
            {
                e.Graphics.SetClip(e.CellBounds);
                GanttScaleCell gsc = (GanttScaleCell)this.GanttScaleCells[i];

                // draw left border line
                if (i > 0)
                {
                    e.Graphics.DrawLine(pLines, gsc.rCell.Left, e.CellBounds.Top, gsc.rCell.Left, e.CellBounds.Bottom);
                }
            }
            e.Graphics.SetClip(e.ClipBounds);
        }
        /// <summary>
        /// Hatches Saturday and Sunday columns over the full height of the painted cell; returns at
        /// once at any scale but DAYS, where one cell is one day.
        /// </summary>
        public void DrawWeekends(DataGridViewCellPaintingEventArgs e)
        {
            if (this.CellScale != CELLSCALE.DAYS)
                return;

            for (int i = 0; i < GanttScaleCells.Count; i++)
            {
                e.Graphics.SetClip(e.CellBounds);
                GanttScaleCell gsc = (GanttScaleCell)this.GanttScaleCells[i];

                // If this is day scale, and the cell represents a weekend, shade the cell
                if (gsc.CellStartDate.DayOfWeek == DayOfWeek.Saturday || gsc.CellStartDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    Brush b = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.LightDownwardDiagonal,
                        Color.FromArgb(100, System.Drawing.Color.LightGray), Color.FromArgb(5, System.Drawing.Color.White));
                    // Uses the painted cell's vertical bounds rather than the header cell's, so
                    // the shading fills body rows.
                    Rectangle r = new Rectangle(gsc.rCell.Left, e.CellBounds.Top, gsc.rCell.Width, e.CellBounds.Height);
                    e.Graphics.FillRectangle(b, r);
                }
            }
            e.Graphics.SetClip(e.ClipBounds);
        }
        /// <summary>
        /// Builds the header label for a cell from its start date and the current scale.
        /// </summary>
        private string GetCellText(DateTime CellStartDate)
        {
            // Default month/day label, kept only when the scale matches no case below, that is
            // NONE.
            string sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Day.ToString();

            switch (this.CellScale)
            {
                case CELLSCALE.DAYS:
                    sText = CellStartDate.ToShortDateString();
                    break;

                case CELLSCALE.WEEKS:
                    sText = CellStartDate.ToShortDateString();
                    break;

                // Months and quarters both show month number, a slash and the four-digit year; a
                // quarter starting in April shows 4, a slash and its year.
                case CELLSCALE.MONTHS:
                    sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString();
                    break;

                case CELLSCALE.QTRS:
                    sText = CellStartDate.Month.ToString() + "/" + CellStartDate.Year.ToString();
                    break;

                case CELLSCALE.YEARS:
                    sText = CellStartDate.Year.ToString();
                    break;
            }
            return (sText);
        }
        /// <summary>
        /// Given a screen point, return the index of the cell whose right border the point lies on.
        /// </summary>
        public int GetCellAtPoint(Point pt, ref GanttScaleCell FindCell)
        {
            FindCell = null;
            for (int i = 0; i < this.GanttScaleCells.Count; i++)
            {
                GanttScaleCell gsc = (GanttScaleCell)this.GanttScaleCells[i];
                // Hit zone is 5 px wide, from 2 px left of the cell's right edge to 2 px right of
                // it; the first cell whose zone holds the point wins.
                Rectangle r = new Rectangle(gsc.rCell.Right - 2, gsc.rCell.Top, 5, gsc.rCell.Height);

                if (r.Contains(pt))
                {
                    FindCell = gsc;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// If the X coordinate of the screen point falls within a cell, return the X coordinate of the left side of the cell
        /// </summary>
        public int GanttNearestIntervalXPos(Point pt)
        {
            for (int i = 0; i < this.GanttScaleCells.Count; i++)
            {
                GanttScaleCell gsc = (GanttScaleCell)this.GanttScaleCells[i];
                // Left edge is inclusive and right edge exclusive, so a point on a shared border
                // belongs to the right-hand cell.
                if (pt.X >= gsc.rCell.Left && pt.X < gsc.rCell.Right)
                {
                    return gsc.rCell.Left;
                }
            }
            return -1;
        }

        /// <summary>
        /// Drag state, set only inside MouseDown while its DoDragDrop call runs, and read by
        /// DragOver.
        /// </summary>
        int iDragCellIdx = -1;
        GanttScaleCell DragCell;

        bool bDragGanttScale = false;
        Point ptClientBeginDrag;

        /// <summary>
        /// Starts a resize drag if the press is on a cell's right border. It returns true when it
        /// handled the press and sets bDragging, and it sets BeginDragDropEffects to Move only in
        /// that case.
        /// </summary>
        public bool MouseDown(MouseEventArgs e, ref bool bDragging, ref DragDropEffects BeginDragDropEffects)
        {
            bDragging = false;
            GanttScaleCell gsc = null;
            int iIdx = this.GetCellAtPoint(e.Location, ref gsc);
            if (iIdx >= 0)
            {
                bDragging = true;
                bDragGanttScale = true;
                BeginDragDropEffects = DragDropEffects.Move;
                this.ptClientBeginDrag = e.Location;
                this.iDragCellIdx = iIdx;
                this.DragCell = (GanttScaleCell)GanttScaleCells[iDragCellIdx];
                // Show the horizontal resize cursor while the edge is dragged.
                DataGridView.Cursor = System.Windows.Forms.Cursors.SizeWE;

                // This preps for a drag.
                DataGridView.DoDragDrop(gsc, DragDropEffects.Move);
                // DoDragDrop returns only when the drag ends, so every DragOver for this drag has
                // run by here and the state can be cleared.
                bDragGanttScale = false;
                this.DragCell = null;
                this.iDragCellIdx = -1;
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Shows the resize cursor over a cell's right border and returns true; otherwise it
        /// returns false and leaves the cursor unchanged.
        /// </summary>
        public bool MouseMove(MouseEventArgs e)
        {
            GanttScaleCell gsc = null;
            int iIdx = this.GetCellAtPoint(e.Location, ref gsc);
            if (iIdx >= 0)
            {
                DataGridView.Cursor = Cursors.SizeWE;
                return (true);
            }
            return (false);
        }

        public void DragOver(DragEventArgs e)
        {
            // Drag events give screen coordinates, while cell rectangles are in grid client
            // coordinates.
            Point p = DataGridView.PointToClient(new Point(e.X, e.Y));

            // Only drags begun by MouseDown on a border resize the scale; other drags over the
            // grid are ignored here.
            if (bDragGanttScale)
            {
                if (this.iDragCellIdx >= 0 && DragCell != null)
                {
                    Rectangle GanttRect = DataGridView.GetColumnDisplayRectangle(GanttColumnIndex, false);
                    // The dragged cell's new width is the pointer's distance from its fixed left
                    // edge.
                    int iNewColWidth = p.X - DragCell.rCell.Left;
                    // Widths of 4 px or less, or 1000 px or more, are ignored, which keeps the
                    // zoom within a usable range.
                    if (iNewColWidth > 4 && iNewColWidth < 1000)
                    {
                        // Zoom is taken from the dragged cell: a 7-day cell starting at x=100 with
                        // the pointer at x=170 is 70 px wide, giving 10 px/day for every cell.
                        double dPixPerDay = ((double)iNewColWidth) / DragCell.dDays;
                        // Skips the save and the repaint when the pointer moves without changing
                        // the zoom.
                        if (dPixPerDay != this.dGanttScalePixelsPerDay)
                        {
                            this.dGanttScalePixelsPerDay = dPixPerDay;
                            this.SaveToReg();
                            DataGridView.InvalidateColumn(GanttColumnIndex);
                        }
                    }
                }
            }
        }

        //***********************************************************
        // Gantt Header Context Menu
        //***********************************************************
        ContextMenuStrip GanttScaleContextMenu = null;
        Timer ShowGanttScaleMenuTimer = new Timer();
        bool bMouseInMainContextMenu = false;
        bool bMouseInDateContextMenu = false;
        /// <summary>
        /// Cursor screen position recorded when the menu was last shown or hidden.
        /// </summary>
        public Point ptLastGanttScaleContextMenu = new Point();
        public int nAppInstances = 0;

        /// <summary>
        /// Top-left corner of the Gantt column's displayed area in grid coordinates; the 100 px
        /// width does not affect the point returned.
        /// </summary>
        private Point GetGanttScaleMenuLocation()
        {
            Rectangle r = DataGridView.GetColumnDisplayRectangle(GanttColumnIndex, false);
            Rectangle r2 = new Rectangle(r.Left, r.Top, 100, r.Height);

            return (r2.Location);
        }

        /// <summary>
        /// Restarts the delay: the previous timer is stopped and a new 500 ms timer is started, so
        /// only the latest request can open the menu.
        /// </summary>
        public void ShowGanttScaleMenuOnTimer()
        {
            this.ShowGanttScaleMenuTimer.Stop();
            this.ShowGanttScaleMenuTimer = new Timer();
            this.ShowGanttScaleMenuTimer.Interval = 500;
            this.ShowGanttScaleMenuTimer.Tick += new EventHandler(ShowGanttScaleMenuTimer_Tick);
            this.ShowGanttScaleMenuTimer.Start();
        }
        /// <summary>
        /// One-shot: the timer stops first, and the menu opens only if the cursor is still over the
        /// Gantt column header after the delay.
        /// </summary>
        void ShowGanttScaleMenuTimer_Tick(object sender, EventArgs e)
        {
            this.ShowGanttScaleMenuTimer.Stop();

            if (this.MouseInGanttScale())
            {
                this.ShowGanttScaleMenu();
            }
        }
        /// <summary>
        /// Builds a new menu on each call with the scale choices, a start-date submenu and, when a
        /// task row is selected, a scroll item. It shows the menu at the Gantt column's top-left
        /// and starts a 2-second auto-close timer.
        /// </summary>
        public void ShowGanttScaleMenu()
        {
            // Each call creates a new menu and a new auto-close timer; the field then refers only
            // to the newest menu, which is the one HideGanttScaleMenu hides.
            this.GanttScaleContextMenu = new ContextMenuStrip();
            this.GanttScaleContextMenu.Close();
            AddContextMenuItem("Days", GanttScale.CELLSCALE.DAYS, CellScale);
            AddContextMenuItem("Weeks", GanttScale.CELLSCALE.WEEKS, CellScale);
            AddContextMenuItem("Months", GanttScale.CELLSCALE.MONTHS, CellScale);
            AddContextMenuItem("Quarters", GanttScale.CELLSCALE.QTRS, CellScale);
            AddContextMenuItem("Years", GanttScale.CELLSCALE.YEARS, CellScale);

            // Start Days

            this.GanttScaleContextMenu.Items.Add(new ToolStripSeparator());

            // Each submenu item carries its DateTime in Tag, which
            // DateMenuItem_DropDownItemClicked applies as the new start date.
            ToolStripMenuItem StartingDayMenu = new ToolStripMenuItem("Stating date");

            StartingDayMenu.DropDownItems.Add("Today").Tag = Globals.GetToday();
            StartingDayMenu.DropDownItems.Add("Last Week").Tag = Globals.LastWeek(DayOfWeek.Monday);
            StartingDayMenu.DropDownItems.Add("This Week").Tag = Globals.ThisWeek(DayOfWeek.Monday);
            StartingDayMenu.DropDownItems.Add("Next Week").Tag = Globals.NextWeek(DayOfWeek.Monday);

            StartingDayMenu.DropDownItems.Add(new ToolStripSeparator());

            StartingDayMenu.DropDownItems.Add("Last Month").Tag = Globals.LastMonth();
            StartingDayMenu.DropDownItems.Add("This Month").Tag = Globals.ThisMonth();
            StartingDayMenu.DropDownItems.Add("Next Month").Tag = Globals.NextMonth();

            this.GanttScaleContextMenu.Items.Add(StartingDayMenu);

            StartingDayMenu.DropDownItemClicked += new ToolStripItemClickedEventHandler(DateMenuItem_DropDownItemClicked);
            StartingDayMenu.DropDown.MouseEnter += new EventHandler(DateMenuItem_MouseEnter);
            StartingDayMenu.DropDown.MouseLeave += new EventHandler(DateMenuItem_MouseLeave);

            // If there is a selected row, add a 'scroll to selected' context menu item
            ProjectTaskSet pts = GetSelectedProjectTask();
            if (pts != null)
            {
                DateTime dt = pts.GetStartDate();

                // Task start dates in year 2000 or earlier are skipped, so no scroll item is
                // offered for them.
                if (pts.GetStartDate().Year > 2000)
                {
                    this.GanttScaleContextMenu.Items.Add(new ToolStripSeparator());
                    // Tag is two days before the task start, the same offset ScrollToSelectedTask
                    // uses, so the task is not at the very left edge.
                    this.GanttScaleContextMenu.Items.Add("Scroll to selected task: " + pts.GetName()).Tag = pts.GetStartDate().AddDays(-2);
                }
            }

            GanttScaleContextMenu.ItemClicked += new ToolStripItemClickedEventHandler(GanttScaleContextMenu_ItemClicked);
            GanttScaleContextMenu.MouseEnter += new EventHandler(GanttScaleContextMenu_MouseEnter);
            GanttScaleContextMenu.MouseLeave += new EventHandler(GanttScaleContextMenu_MouseLeave);


            Point ptMenu = this.GetGanttScaleMenuLocation();
            this.GanttScaleContextMenu.Show(DataGridView, ptMenu);
            // Cursor is in screen coordinates, unlike the menu location above.
            this.ptLastGanttScaleContextMenu = Cursor.Position;

            // Every tick checks whether the mouse is in the menu; the timer stops, and the menu
            // hides, only on the first tick with the mouse outside both the main menu and the date
            // submenu.
            Timer t = new Timer();
            t.Interval = 2000;
            t.Tick += new EventHandler(GanttScaleContextMenuAutoClose_Tick);
            t.Start();
        }
        /// <summary>
        /// True only when the cursor is over the header of the Gantt column, using a hit test on
        /// the grid in client coordinates.
        /// </summary>
        private bool MouseInGanttScale()
        {
            Point ptScreen = Cursor.Position;
            Point ptClient = DataGridView.PointToClient(ptScreen);
            DataGridView.HitTestInfo HitInfo = DataGridView.HitTest(ptClient.X, ptClient.Y);

            bool ht = HitInfo.Type == DataGridViewHitTestType.ColumnHeader;
            bool c = (HitInfo.ColumnIndex == this.GanttColumnIndex && this.GanttColumnIndex != -1);

            return (ht && c);
        }
        /// <summary>
        /// These four handlers keep the flags that stop the auto-close timer while the mouse is in
        /// either menu.
        /// </summary>
        private void DateMenuItem_MouseEnter(object sender, EventArgs e)
        {
            this.bMouseInDateContextMenu = true;
        }
        private void DateMenuItem_MouseLeave(object sender, EventArgs e)
        {
            this.bMouseInDateContextMenu = false;
        }
        private void GanttScaleContextMenu_MouseEnter(object sender, EventArgs e)
        {
            this.bMouseInMainContextMenu = true;
        }
        private void GanttScaleContextMenu_MouseLeave(object sender, EventArgs e)
        {
            this.bMouseInMainContextMenu = false;
        }
        /// <summary>
        /// Applies a start date chosen in the submenu, saves, and repaints the Gantt column so
        /// Build uses the new date.
        /// </summary>
        private void DateMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Only DateTime tags are used; the separator and any item without a date tag are
            // ignored.
            if (e.ClickedItem != null && e.ClickedItem.Tag != null && e.ClickedItem.Tag is DateTime)
            {
                this.GanttStartDate = (DateTime)e.ClickedItem.Tag;
                SaveToReg();
                DataGridView.InvalidateColumn(GanttColumnIndex);
            }
        }
        /// <summary>
        /// Moves the start date to two days before the selected task's start, if there is a task
        /// and its start year is after 2000; it does not save or repaint by itself.
        /// </summary>
        private void ScrollToSelectedTask()
        {
            ProjectTaskSet pts = GetSelectedProjectTask();
            if (pts != null)
            {
                DateTime dt = pts.GetStartDate();

                if (pts.GetStartDate().Year > 2000)
                {
                    this.GanttStartDate = pts.GetStartDate().AddDays(-2);
                }
            }
        }
        /// <summary>
        /// Safe to call before any menu has been shown; it still records the cursor position.
        /// </summary>
        public void HideGanttScaleMenu()
        {
            if (this.GanttScaleContextMenu != null)
            {
                this.GanttScaleContextMenu.Hide();
            }
            this.ptLastGanttScaleContextMenu = Cursor.Position;
        }
        /// <summary>
        /// Adds one scale choice tagged with its enum value and checks it when it equals the
        /// current scale.
        /// </summary>
        private void AddContextMenuItem(string sText, CELLSCALE scale, object SelectedTag)
        {
            ToolStripItem item = GanttScaleContextMenu.Items.Add(sText);
            item.Tag = scale;

            // Equals on the boxed enum compares values, so the item matching the current CellScale
            // is checked.
            if (item.Tag.Equals(SelectedTag))
            {
                ((ToolStripMenuItem)item).Checked = true;
            }
        }
        void GanttScaleContextMenuAutoClose_Tick(object sender, EventArgs e)
        {
            Timer t = (Timer)sender;
            // The timer keeps running while the mouse is inside a menu and is checked again on the
            // next tick.
            if (this.bMouseInMainContextMenu || this.bMouseInDateContextMenu)
                return; // do not autoclose if the mouse is inside a context menu

            t.Stop();
            this.HideGanttScaleMenu();
        }
        /// <summary>
        /// Forwards a main-menu click to ItemClicked, ignoring events without an item.
        /// </summary>
        private void GanttScaleContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null)
                return;

            ToolStripItem item = e.ClickedItem;
            ItemClicked(item);
        }

        /// <summary>
        /// Applies a menu item by its Tag: a CELLSCALE sets the scale, resets pixels-per-day to
        /// that scale's preset and moves to the selected task; a DateTime sets the start date. Any
        /// other non-null tag still saves and repaints.
        /// </summary>
        public void ItemClicked(ToolStripItem item)
        {
            if (item.Tag == null)
                return;

            if (item.Tag is CELLSCALE)
            {
                CellScale = (CELLSCALE)item.Tag;

                // Presets per scale: 60, 10, 2, 0.8 and 0.4 px/day. At 0.8 a 91-day quarter is
                // about 72 px wide, and at 0.4 a year is about 146 px.
                switch (CellScale)
                {
                    case CELLSCALE.DAYS:
                        this.dGanttScalePixelsPerDay = 60;
                        this.ScrollToSelectedTask();
                        break;
                    case CELLSCALE.WEEKS:
                        this.dGanttScalePixelsPerDay = 10;
                        this.ScrollToSelectedTask();
                        break;
                    case CELLSCALE.MONTHS:
                        this.dGanttScalePixelsPerDay = 2;
                        this.ScrollToSelectedTask();
                        break;
                    case CELLSCALE.QTRS:
                        this.dGanttScalePixelsPerDay = 0.8;
                        this.ScrollToSelectedTask();
                        break;
                    case CELLSCALE.YEARS:
                        this.dGanttScalePixelsPerDay = 0.4;
                        this.ScrollToSelectedTask();
                        break;
                }
            }
            if (item.Tag is DateTime)
            {
                GanttStartDate = (DateTime)item.Tag;
            }
            // Runs after either kind of tag, so a scale change and a date change both end with a
            // save and a repaint.
            SaveToReg();
            DataGridView.InvalidateColumn(GanttColumnIndex);
        }

        public void SaveToReg()
        {
            string sStart = this.GanttStartDate.ToShortDateString();
            string sCellScale = this.CellScale.ToString();
        }
        public void LoadFromReg()
        {
        }
        /// <summary>
        /// Returns the ProjectTaskSet behind the current selection, or null if there is no selected
        /// row or its bound value is not a ProjectTaskSet.
        /// </summary>
        public ProjectTaskSet GetSelectedProjectTask()
        {
            DataGridViewRow row = null;
            // First takes the row of the first selected cell, checking that its index is within
            // the row count.
            if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0 && DataGridView.SelectedCells[0].RowIndex >= 0 && DataGridView.SelectedCells[0].RowIndex < DataGridView.Rows.Count)
            {
                row = DataGridView.Rows[DataGridView.SelectedCells[0].RowIndex];
            }
            // A fully selected row, if there is one, replaces the row found from the selected
            // cell.
            if (DataGridView.SelectedRows != null && DataGridView.SelectedRows.Count > 0)
            {
                row = DataGridView.SelectedRows[0];
            }
            if (row != null && row.DataBoundItem != null)
            {
                // The bound item must be a DataRowView or this cast throws; the 'as' cast yields
                // null when the column holds another type.
                return ((DataRowView)row.DataBoundItem).Row[BaseDataSet.COL_RECORDSET] as cysafen.ProjectTaskSet;
            }
            return (null);
        }

    }
    /// <summary>
    /// One header cell: its start date, the number of days it spans, its rectangle in grid client
    /// coordinates and its label.
    /// </summary>
    public class GanttScaleCell
    {
        public DateTime CellStartDate = DateTime.Now;
        /// <summary>
        /// Day count from Build, at least 1, used by DragOver to turn a dragged width into pixels
        /// per day.
        /// </summary>
        public double dDays;
        public Rectangle rCell;
        public string sText = "";
        public GanttScaleCell()
        {
        }
    }
} // End namespace
