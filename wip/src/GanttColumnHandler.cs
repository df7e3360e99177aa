/*
 * Paints a gantt column inside a DataGridView whose rows are bound to DataRowViews carrying a task
 * record set in the BaseDataSet.COL_RECORDSET column, and turns mouse drags on it into schedule
 * edits. Header, cell and row post-paint handlers all convert dates to pixels through
 * GetGanttCellValues and GanttDateToXPos. These use the start date and pixels-per-day held in
 * GanttScale. MouseDown hit-tests the cell, snapshots it from the screen and starts DoDragDrop
 * with this handler as the data. DragOver then either scrolls the scale or draws a bar preview,
 * and DragDrop commits the new dates, clears the drag fields and raises RebuildGrid. The drag
 * fields are shared state, so they are only meaningful between a MouseDown on a data row and the
 * following DragDrop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using cysafen;
using st;
using GanttScale = st.GanttScale;

namespace wip
{
    public partial class GanttColumnHandler
    {
        /// <summary>
        /// Grid that is painted, hit-tested and read for task rows; most methods dereference it, so
        /// it must be assigned before any handler runs.
        /// </summary>
        public DataGridView DataGridView;
        /// <summary>
        /// Supplies GanttStartDate and dGanttScalePixelsPerDay for every date/pixel conversion
        /// here; DragOver rewrites its start date while the background is dragged.
        /// </summary>
        public GanttScale GanttScale = new GanttScale();
        /// <summary>
        /// Negative means no gantt column yet; GanttHitTest then returns NONE and
        /// GetProjectTaskDataGridViewCell returns null.
        /// </summary>
        public int GanttColumnIndex = -1;

        /// <summary>
        /// Set by MouseDown on any data row and cleared by DragDrop; it selects the column branch
        /// in DragOver and GiveFeedback.
        /// </summary>
        public bool bDragGanttColumn;
        /// <summary>
        /// Set through a ref argument by GanttScale.MouseDown when the header is pressed, and
        /// cleared by DragDrop.
        /// </summary>
        public bool bDragGanttScale;
        /// <summary>
        /// Scale start captured at MouseDown; drag offsets are applied to this fixed value with the
        /// total pointer movement, so repeated DragOver calls do not accumulate.
        /// </summary>
        public DateTime GanttScaleStartDateBeginDrag = DateTime.Now.Date;
        /// <summary>
        /// Date under the snapped pointer during a bar drag, drawn as the preview label.
        /// </summary>
        public DateTime GanttNewDragDropDate = DateTime.Now.Date;
        /// <summary>
        /// Pointer position in grid client coordinates at MouseDown, the origin for all drag
        /// deltas.
        /// </summary>
        public Point ptClientBeginDrag;
        /// <summary>
        /// Display rectangle of the pressed cell; the preview is clipped to it and bar pixels are
        /// measured from its left edge.
        /// </summary>
        public Rectangle rCellBeginDrag;
        /// <summary>
        /// Effect handed to DoDragDrop and echoed back in every DragOver.
        /// </summary>
        public DragDropEffects BeginDragDropEffects;

        // Start of drag info, to support drag and drop of timebar
        public GANTTPART DragGanttPart;
        /// <summary>
        /// Task under the pointer at MouseDown, or null when the background or a non-gantt cell was
        /// pressed.
        /// </summary>
        public ProjectTaskSet DragProjectTaskSet;
        /// <summary>
        /// Computed by DragOverTimebar on each move and committed on drop by DragDropBarOrStart.
        /// </summary>
        public DateTime GanttTimeBarDragDropStart = DateTime.Now.Date;
        /// <summary>
        /// Computed by DragOverTimebar and committed on drop by DragDropFinish.
        /// </summary>
        public DateTime GanttTimeBarDragDropFinish = DateTime.Now.Date;
        /// <summary>
        /// Screen copy of the cell taken before any preview; DragOverTimebar paints it back first
        /// each time, erasing the previous preview.
        /// </summary>
        public Bitmap PreDragCellBitmap = null;
        /// <summary>
        /// Bar rectangles of the dragged task at drag start, used as the base that the preview
        /// moves or stretches.
        /// </summary>
        public Rectangle DragTimeBarRect;
        public Rectangle DragPercBarRect;
        /// <summary>
        /// When true, the preview also draws a diamond at the bar's left edge.
        /// </summary>
        public bool bDragGanttMilestone = false;
        /// <summary>
        /// Becomes true only after more than 2 px of horizontal movement; DragDrop commits dates
        /// only then, so a press without movement changes nothing.
        /// </summary>
        public bool bHasDragged = false;

        /// <summary>
        /// Cursor saved at MouseDown and reapplied by GiveFeedback.
        /// </summary>
        public Cursor DragDropCursor = Cursors.Default;
        public int nAppInstances = 0;
        public string sAppInstanceKey = "";
        public string sAppInstanceVal = "";

        // RebuildGrid Event Handling:  Required if gantt uses 'Auto sizing'...
        // If any line in the gantt extends beyond the timescale which is being displayed, then it must
        // be redrawn with an expanded timescale.  Note that the "Auto Sizing" row height is inefficient and
        // causes a lot of slow redraws, but unfortunately since some columns have multilined text, the grid
        // must be "auto sized".
        [System.ComponentModel.Description("Occurs when grid must be rebuilt")]
        public event RebuildGridEventHandler RebuildGrid;
        /// <summary>
        /// Raised by FireRebuildGrid with the grid in the event args after a drop.
        /// </summary>
        public delegate void RebuildGridEventHandler(object sender, RebuildGridEventArgs e);
        // End of RebuildGrid Event Handling

        // Info to format then draw the task row line...

        public enum GANTTPART
        {
            /// <summary>
            /// Hit-test result: NONE outside a usable gantt cell, BKG inside one but off the bar,
            /// STARTDATE and FINISHDATE on the bar ends, TIMEBAR on its body, PERCBAR on the end of
            /// the percent bar.
            /// </summary>
            NONE = 0,
            BKG,
            STARTDATE,
            FINISHDATE,
            TIMEBAR,
            PERCBAR
        }

        #region Overridden methods to be called from the DataGridView's methods...
        /// <summary>
        /// Header painter: clips to the header cell, paints the background, then lets GanttScale
        /// build its layout from the event before drawing it.
        /// </summary>
        public void DrawGanttScale(DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex < 0 || e.ColumnIndex >= DataGridView.ColumnCount)
                return;

            string Text = DataGridView.Columns[e.ColumnIndex].HeaderText;

            // Clip to the bounds of the column entry.
            e.Graphics.SetClip(e.CellBounds);
            // Draw the background.
            e.PaintBackground(e.ClipBounds, true);

            // Calculate the new area for the scale and use it for this draw...
            GanttScale.Build(e);
            // Draw comes after Build because it draws the scale area just computed for this event.
            GanttScale.Draw(e);

            // Clear the clip area that we applied during the paint and mark the event as handled. 
            e.Graphics.SetClip(e.ClipBounds);
            // Marking the event handled stops the grid from painting its default header over the
            // scale.
            e.Handled = true;
        }
        /// <summary>
        /// Only a set holding exactly one record is drawn; anything else leaves the event
        /// unhandled, so the grid paints the cell normally.
        /// </summary>
        public void DrawGanttCell(ProjectTaskSet ProjectTaskSet, DataGridViewCellPaintingEventArgs e)
        {
            if (ProjectTaskSet == null)
                return;
            if (ProjectTaskSet.GetNumRecords() != 1)
                return;

            string sName = ProjectTaskSet.GetValue("Name");
            bool bSummary = ProjectTaskSet.IsSummary();
            bool bMilestone = ProjectTaskSet.IsMilestone();
            Rectangle rTimeBar = new Rectangle();
            Rectangle rPercBar = new Rectangle(); ;

            GetGanttCellValues(ProjectTaskSet, e.CellBounds, ref rTimeBar, ref rPercBar);

            Brush TimeBarBrush = new SolidBrush(Color.LightSteelBlue);
            Brush PercBarBrush = new SolidBrush(Color.DarkBlue);


            // Clip to the bounds of the column entry.
            e.Graphics.SetClip(e.CellBounds);
            // Draw the background.
            e.PaintBackground(e.ClipBounds, true);

            // Weekend shading and grid lines go down first so the bars are painted on top of them.
            GanttScale.DrawWeekends(e);
            GanttScale.DrawGridLines(e);

            // Clip back up...
            e.Graphics.SetClip(e.CellBounds);
            // Draw TimeBar, PercCompleted Bar, and PaletteBar
            if (!bMilestone || bSummary)
            {
                // Timebar
                Rectangle TimeBarRect = rTimeBar;
                // A bar with start and finish on the same pixel, or one clamped to zero length, is
                // widened to 2 px so it stays visible.
                if (TimeBarRect.Width <= 1)
                    TimeBarRect.Width = 2;
                e.Graphics.FillRectangle(TimeBarBrush, TimeBarRect);
                // Percbar...
                e.Graphics.FillRectangle(PercBarBrush, rPercBar);
                // Draw any 'contributing' tasks...
                DrawContributingTasks(e.Graphics, e.CellBounds, ProjectTaskSet);
            }
            // Draw the Milestone or Summary decorations...
            else
            {
                DrawDiamond(e.Graphics, e.CellBounds, rTimeBar.Left, Color.Blue, false, Color.SlateBlue);
            }

            // Summaries are also marked by a triangle at each end of the bar.
            if (bSummary)
            {
                DrawEndTriangle(e.Graphics, e.CellBounds, rTimeBar.Left);
                DrawEndTriangle(e.Graphics, e.CellBounds, rTimeBar.Right);
            }

            // Restores the event's clip and marks the cell handled so the grid does not repaint
            // it.
            e.Graphics.SetClip(e.ClipBounds);
            e.Handled = true;
        }
        // In a virtual gantt, the column data is not displayed, so we need to init the rect values locally rather than using the 'CellPaint' event to do so.
        public void GetGanttCellValues(ProjectTaskSet ProjectTaskSet, Rectangle CellBounds, ref Rectangle rTimeBar, ref Rectangle rPercBar)
        {
            // Builds the bar and percent-bar rectangles for one task within CellBounds. With 10 px
            // per day, cell left 100, top 0, height 20, start 3 days and finish 8 days after the
            // scale start, and 40% complete: LeftPos 130, RightPos 180, Len 50, PercLen 20. The
            // bar is at y 5, height 10, and the percent bar at y 8, height 4. On a null task or
            // zero-height cell the ref rectangles are left as passed.
            if (ProjectTaskSet == null)
                return;
            if (CellBounds.Height == 0)
                return;

            bool bSummary = ProjectTaskSet.IsSummary();
            bool bMilestone = ProjectTaskSet.IsMilestone();
            DateTime dStart = ProjectTaskSet.GetStartDate();
            DateTime dFinish = ProjectTaskSet.GetFinishDate();
            // Dates with a year before 2000, such as DateTime.MinValue, are replaced by the
            // current date and time so the bar lands near now rather than far off the scale.
            if (dStart.Year < 2000)
                dStart = DateTime.Now;
            if (dFinish.Year < 2000)
                dFinish = DateTime.Now;

            TimeSpan ts = dFinish - dStart;
            double nDuration = ProjectTaskSet.GetDuration();
            int nPercComplete = ProjectTaskSet.GetPercentComplete();
            bool nCompleted = ProjectTaskSet.GetCompleted();

            // Calculate the x start/stop pos for the timebar...
            int LeftPos = GanttDateToXPos(dStart, CellBounds);
            int RightPos = GanttDateToXPos(dFinish, CellBounds);
            // A finish before the start clamps the length to 0 rather than producing a negative
            // width.
            int Len = Math.Max(RightPos - LeftPos, 0); // a Zero value indicates the Left/Right overlap...

            // Summary bars are 8 px tall and others 10 px, so the percent bar is 3 or 4 px tall by
            // integer division.
            int BarHeight = bSummary ? 8 : 10;
            int PercBarHeight = BarHeight / 3 + 1;
            // Integer arithmetic multiplies before dividing, so the fraction truncates: Len 50 at
            // 33% gives 16.
            int PercLen = Len * nPercComplete / 100;

            rTimeBar = new Rectangle(LeftPos, CellBounds.Top + (CellBounds.Height - BarHeight) / 2, Len, BarHeight);
            rPercBar = new Rectangle(LeftPos, CellBounds.Top + (CellBounds.Height - PercBarHeight) / 2, PercLen, PercBarHeight);
        }
        /// <summary>
        /// Linear scan over all rows, matching by object reference rather than by value. Every row
        /// must be bound to a DataRowView, because drv.Row is read without a check. Returns null
        /// when no row holds this instance.
        /// </summary>
        public DataGridViewRow GetProjectTaskDataGridViewRow(ProjectTaskSet FindProjectTaskSet)
        {
            // Display all project tasks...
            foreach (DataGridViewRow row in DataGridView.Rows)
            {
                DataRowView drv = (DataRowView)row.DataBoundItem;
                DataRow dr = drv.Row;
                BaseDataSet thisProjectTaskSet = dr[BaseDataSet.COL_RECORDSET] as BaseDataSet;
                if ((object)thisProjectTaskSet == (object)FindProjectTaskSet)
                    return row;
            }
            return null;
        }
        /// <summary>
        /// Returns null when the gantt column index is out of range or the task has no row.
        /// </summary>
        public DataGridViewCell GetProjectTaskDataGridViewCell(ProjectTaskSet FindProjectTaskSet)
        {
            if (GanttColumnIndex < 0 || GanttColumnIndex >= DataGridView.ColumnCount)
                return null;
            // Display all project tasks...
            DataGridViewRow dgr = GetProjectTaskDataGridViewRow(FindProjectTaskSet);
            if (dgr == null)
                return null;
            return dgr.Cells[GanttColumnIndex];
        }
        /// <summary>
        /// On false the out rectangle is empty. On true it comes from GetCellDisplayRectangle with
        /// cutOverflow set, so a row scrolled out of view can still give a zero-height rectangle,
        /// which callers test for.
        /// </summary>
        public bool GetProjectTaskGanttCellBounds(ProjectTaskSet FindProjectTaskSet, out Rectangle rCellBounds)
        {
            rCellBounds = new Rectangle();
            DataGridViewCell dgc = GetProjectTaskDataGridViewCell(FindProjectTaskSet);
            if (dgc == null)
                return false;
            rCellBounds = DataGridView.GetCellDisplayRectangle(dgc.ColumnIndex, dgc.RowIndex, true);
            return true;
        }
        /// <summary>
        /// Offset is days from the scale start times pixels per day, truncated toward zero. For
        /// example, 2.5 days at 12 px/day gives 30 px right of CellBounds.Left. Dates before the
        /// scale start give positions left of the cell.
        /// </summary>
        public int GanttDateToXPos(DateTime Date, Rectangle CellBounds)
        {
            TimeSpan ts = Date - GanttScale.GanttStartDate;
            int nPixelOffset = (int)(ts.TotalDays * GanttScale.dGanttScalePixelsPerDay);
            return CellBounds.Left + nPixelOffset;
        }
        /// <summary>
        /// Inverse of GanttDateToXPos, taking the offset from the cell's left edge. A zero scale
        /// would make the division infinite, so today's date is returned instead.
        /// </summary>
        public DateTime GanttXPosToDate(int xFromCellLeft)
        {
            if (GanttScale.dGanttScalePixelsPerDay == 0)
                return DateTime.Now.Date;
            double dDays = xFromCellLeft / GanttScale.dGanttScalePixelsPerDay;
            return GanttScale.GanttStartDate.AddDays(dDays);
        }
        /// <summary>
        /// CellBounds is not used; the scale picks the nearest interval for the point alone.
        /// CheckSnap treats a negative result as no snap.
        /// </summary>
        public int GanttNearestIntervalXPos(Point ptClient, Rectangle CellBounds)
        {
            return GanttScale.GanttNearestIntervalXPos(ptClient);
        }
        // In a virtual gantt, the column data is not displayed, so we need to draw it locally rather than using the 'CellPaint' event to do so.

        public void DrawEndTriangle(Graphics g, Rectangle CellBounds, int xPos)
        {
            // Downward-pointing triangle 14 px wide centred on xPos, with its top edge 6 px above
            // the row's midline and its apex 7 px below it.
            int x1 = xPos - 7;
            int x2 = xPos + 7;
            int y = CellBounds.Top + CellBounds.Height / 2;

            int yOff = 6;
            int y1 = y - yOff;
            int y2 = y + yOff + 1;
            Point[] _Points = {
        new Point(x1, y1),
        new Point(x2, y1),
        new Point(xPos, y2)
    };
            // Alpha 100 of 255 keeps the triangle translucent so the bar end shows through.
            Color TransBlue = Color.FromArgb(100, Color.Blue);
            Brush TriBrush = new SolidBrush(TransBlue);

            g.SetClip(CellBounds);
            g.FillPolygon(TriBrush, _Points);
        }
        public void DrawDiamond(Graphics g, Rectangle CellBounds, int xPos, Color FillColor, bool bFrame, Color FrameColor)
        {
            // Diamond 14 px wide and 14 px tall centred on xPos at the row's midline, filled with
            // a lightened FillColor and outlined only when bFrame is set.
            int x1 = xPos - 7;
            int x2 = xPos + 7;
            int yD = CellBounds.Top + CellBounds.Height / 2;

            int yOff = 7;
            int y1 = yD - yOff;
            int y2 = yD + yOff;
            Point[] _dPoints = {
        new Point(xPos, y1),
        new Point(x2, yD),
        new Point(xPos, y2),
        new Point(x1, yD)
    };

            Color Light = ControlPaint.Light(FillColor);
            Brush FillBrush = new SolidBrush(Light);
            Pen FramePen = new Pen(FrameColor);

            g.SetClip(CellBounds);
            g.FillPolygon(FillBrush, _dPoints);
            if (bFrame)
                g.DrawPolygon(FramePen, _dPoints);
        }
        public void DrawContributingTasks(Graphics g, Rectangle CellBounds, ProjectTaskSet ParentProjectTaskSet)
        {
            // Nested milestones don't have their own rows
            foreach (ProjectTaskSet Contributor in ParentProjectTaskSet.ContributingTasks)
            {
                if (Contributor.IsMilestone())
                {
                    DateTime dStart = Contributor.GetStartDate();
                    if (dStart.Year < 2000)
                        dStart = DateTime.Now;

                    int xPosD = GanttDateToXPos(dStart, CellBounds);
                    DrawDiamond(g, CellBounds, xPosD, Color.White, true, Color.SlateBlue);
                    // Handle nested tasks -- create a recursion here...
                    DrawContributingTasks(g, CellBounds, Contributor);
                }
            }
        }

        // Draw a jagged line from predecessor to successor...
        // (Queries use the predecessor's GlobalVars: this class is built once in st.exe and also runs in wip.exe.)
        public void DrawLinkLines(Graphics g, ProjectTaskSet PredecessorProjectTaskSet, Rectangle rPredecessorTimebar)
        {
            // Clip is the whole displayed gantt column, using GanttScale's column index, so lines
            // can cross rows but not spill into other columns.
            Rectangle rGanttColumn = DataGridView.GetColumnDisplayRectangle(GanttScale.GanttColumnIndex, true);
            g.SetClip(rGanttColumn);
            List<string> SuccessorIds = PredecessorProjectTaskSet.GetSuccessorIds();
            foreach (string SuccessorId in SuccessorIds)
            {
                // by setting a brand new DataSet here we attain a performance improvement because we don't need/use the 'Table' result data we returned
                ProjectTaskSet SuccessorProjectTaskSet = new BaseDataSet(PredecessorProjectTaskSet.GlobalVars).GetProjectTaskSet(SuccessorId, false);
                if (SuccessorProjectTaskSet != null)
                {
                    // Get the ganttcell rectangle for the successor...
                    Rectangle rSuccessorGanttCell;
                    // When the successor has no visible row, no line is drawn to it.
                    if (!GetProjectTaskGanttCellBounds(SuccessorProjectTaskSet, out rSuccessorGanttCell) || rSuccessorGanttCell.Height == 0)
                        continue;
                    // Get the timebar rectangle
                    bool bSummary = SuccessorProjectTaskSet.IsSummary();
                    bool bMilestone = SuccessorProjectTaskSet.IsMilestone();
                    Rectangle rSuccessorTimeBar = new Rectangle();
                    Rectangle rSuccessorPercBar = new Rectangle();
                    GetGanttCellValues(SuccessorProjectTaskSet, rSuccessorGanttCell, ref rSuccessorTimeBar, ref rSuccessorPercBar);
                    // Calculate the drawing points for the line...
                    Point ptPredecessor = new Point(rPredecessorTimebar.Right, rPredecessorTimebar.Top + rPredecessorTimebar.Height / 2);
                    Point ptSuccessor = new Point(rSuccessorTimeBar.Left, rSuccessorTimeBar.Top + rSuccessorTimeBar.Height / 2);

                    // Check for over-rides due to the LinkType...
                    string SuccLinkType = PredecessorProjectTaskSet.GetSuccessorLinkType(SuccessorProjectTaskSet);
                    string LinkType = "FS";
                    double dLag = 0.0;
                    new ProjectTaskSet(PredecessorProjectTaskSet.GlobalVars).ParseLinkType(SuccLinkType, ref LinkType, ref dLag);
                    if (LinkType == "SS" || LinkType == "SF")
                        ptPredecessor.X = rPredecessorTimebar.Left;

                    if (LinkType == "SF" || LinkType == "FF")
                        ptSuccessor.X = rSuccessorTimeBar.Right;

                    // SS is forced onto the direct route even when the successor lies to the left.
                    // FF and SF approach the successor from its right side.
                    bool bDrawTowardLeftOverride = LinkType == "SS";
                    bool bDrawTowardRightOverride = LinkType == "FF" || LinkType == "SF";
                    DrawLinkLine(g, ptPredecessor, ptSuccessor, bDrawTowardLeftOverride, bDrawTowardRightOverride, rGanttColumn);
                }
            }
        }
        /// <summary>
        /// Draws an orthogonal 3 px grey connector ending in an arrowhead at ptSuccessor. All
        /// elbows sit 12 px before the successor point on the side it is approached from.
        /// </summary>
        public void DrawLinkLine(Graphics g, Point ptPredecessor, Point ptSuccessor, bool bDrawTowardLeft, bool bDrawTowardRight, Rectangle rGanttColumn)
        {
            Pen LinkLinePen = new Pen(Color.Gray, 3);
            g.SetClip(rGanttColumn);
            int PredY = ptPredecessor.Y;
            int SuccY = ptSuccessor.Y;
            // A successor starting at or left of the predecessor's anchor needs a detour, since a
            // straight run would double back over the bar.
            bool bSuccBackwards = ptSuccessor.X <= ptPredecessor.X;
            // Vertical midpoint between the rows, used for the detour's horizontal run; integer
            // division rounds toward zero.
            int YJog = ptPredecessor.Y + (ptSuccessor.Y - ptPredecessor.Y) / 2;
            Point ptSuccessorFinal = new Point();
            if (!bDrawTowardRight)
            {
                // Detour example: predecessor (200,10), successor (150,50), YJog 30. Segments go
                // (200,10)-(212,10), then (212,10)-(212,30), then (212,30)-(138,30), then
                // (138,30)-(138,51). The final segment runs (138,50)-(150,50).
                if (bSuccBackwards && !bDrawTowardLeft)
                {
                    g.DrawLine(LinkLinePen, ptPredecessor.X, ptPredecessor.Y, ptPredecessor.X + 12, ptPredecessor.Y); ;
                    g.DrawLine(LinkLinePen, ptPredecessor.X + 12, ptPredecessor.Y, ptPredecessor.X + 12, YJog);
                    g.DrawLine(LinkLinePen, ptPredecessor.X + 12, YJog, ptSuccessor.X - 12, YJog);
                    g.DrawLine(LinkLinePen, ptSuccessor.X - 12, YJog, ptSuccessor.X - 12, ptSuccessor.Y + 1);
                    ptSuccessorFinal = new Point(ptSuccessor.X - 12, ptSuccessor.Y - 1);
                }
                else
                {
                    // Direct route: along the predecessor's row to 12 px left of the successor,
                    // then vertically to its row.
                    g.DrawLine(LinkLinePen, ptPredecessor.X, ptPredecessor.Y, ptSuccessor.X - 12, ptPredecessor.Y); ;
                    g.DrawLine(LinkLinePen, ptSuccessor.X - 12, ptPredecessor.Y, ptSuccessor.X - 12, ptSuccessor.Y + 1);
                    ptSuccessorFinal = new Point(ptSuccessor.X - 12, ptSuccessor.Y);
                }
            }
            else
            {
                // Right-side approach: run to 11 px right of the successor, drop to its row, then
                // come back leftward.
                g.DrawLine(LinkLinePen, ptPredecessor.X, ptPredecessor.Y, ptSuccessor.X + 12 - 1, ptPredecessor.Y); ;
                g.DrawLine(LinkLinePen, ptSuccessor.X + 12 - 1, ptPredecessor.Y, ptSuccessor.X + 12 - 1, ptSuccessor.Y + 1);
                ptSuccessorFinal = new Point(ptSuccessor.X + 12 - 1, ptSuccessor.Y - 1);
            }
            // Final horizontal stub from the elbow to the successor point; only the X of
            // ptSuccessorFinal is used.
            g.DrawLine(LinkLinePen, ptSuccessorFinal.X, ptSuccessor.Y, ptSuccessor.X, ptSuccessor.Y);
            if (!bDrawTowardRight)
            {
                // The two strokes meet at ptSuccessor and open to the left, so the arrow points
                // right into a successor approached from the left.
                g.DrawLine(LinkLinePen, ptSuccessor.X, ptSuccessor.Y + 1, ptSuccessor.X - 5, ptSuccessor.Y - 5);
                g.DrawLine(LinkLinePen, ptSuccessor.X, ptSuccessor.Y - 1, ptSuccessor.X - 5, ptSuccessor.Y + 5);
            }
            else
            {
                // Mirrored arrowhead opening to the right, pointing left into a successor
                // approached from the right.
                g.DrawLine(LinkLinePen, ptSuccessor.X, ptSuccessor.Y + 1, ptSuccessor.X + 5, ptSuccessor.Y - 5);
                g.DrawLine(LinkLinePen, ptSuccessor.X, ptSuccessor.Y - 1, ptSuccessor.X + 5, ptSuccessor.Y + 5);
            }

        }
        #endregion

        #region Ganttcolumn-specific overridable methods to be called from the DataGridView's methods...

        #region 'Graphics-aware' event handlers: MouseDown, MouseMove, MouseUp, DragDrop
        // In a virtual grid, we don't have Dataset row/column information so we can't use the CellMouseDown event, 
        // so we need to code our own local MouseDown/Move/Up event handlers...
        // When a mouse event occurs on the grid, decide if it pertains to us...
        public void MouseDown(MouseEventArgs e)
        {
            // Double clicks are ignored here. A press on any data row, in any column, enters
            // column-drag mode. In that mode the start scale date, the pointer, the cell
            // rectangle, a screen snapshot and the hit part are captured before DoDragDrop begins.
            // A press outside the gantt column hit-tests as NONE, which DragOver treats like
            // background.
            Point ptClient = e.Location;
            DataGridView.HitTestInfo HitEvent = DataGridView.HitTest(e.X, e.Y);
            int HitColumnIndex = HitEvent.ColumnIndex;
            int CurrentColumnIndex = GanttColumnIndex;
            bool bHitHeader = HitEvent.Type == DataGridViewHitTestType.ColumnHeader;
            //// Manually handle double click here...
            if (e.Clicks > 1)
                return;

            // If on a Gantt cell, then enter 'drag column' mode...
            if (HitEvent.RowIndex >= 0)
            {
                bDragGanttColumn = true;
                BeginDragDropEffects = DragDropEffects.Move;
                GanttScaleStartDateBeginDrag = GanttScale.GanttStartDate;
                ptClientBeginDrag = e.Location;
                bHasDragged = false;
                // cutOverflow is false, so the rectangle is the cell's full size even when partly
                // scrolled; the snapshot bitmap and preview use it.
                rCellBeginDrag = DataGridView.GetCellDisplayRectangle(HitEvent.ColumnIndex, HitEvent.RowIndex, false);
                //---- Clipboard......................................
                PreDragCellBitmap = new Bitmap(rCellBeginDrag.Width, rCellBeginDrag.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics dg = Graphics.FromImage(PreDragCellBitmap);
                {
                    Rectangle Rect = DataGridView.RectangleToScreen(rCellBeginDrag);
                    dg.CopyFromScreen(Rect.Left, Rect.Top, 0, 0, PreDragCellBitmap.Size, CopyPixelOperation.SourceCopy);
                    //---------- End of clipboard
                    DragGanttPart = GanttHitTest(ptClient, ref DragProjectTaskSet, true, false);
                    GetGanttCellValues(DragProjectTaskSet, rCellBeginDrag, ref DragTimeBarRect, ref DragPercBarRect);
                    bDragGanttMilestone = DragProjectTaskSet != null && DragProjectTaskSet.IsMilestone();
                    DragDropCursor = DataGridView.Cursor;
                    // DoDragDrop does not return until the drop or cancel, so DragOver,
                    // GiveFeedback and DragDrop all run inside this call and see the state set
                    // above.
                    DataGridView.DoDragDrop(this, BeginDragDropEffects);
                }
            }
            // If on the gantt scale, then enter that mode...
            else if (bHitHeader)
            {
                // Header presses are handed to the scale, which sets bDragGanttScale and the drag
                // effect through the ref arguments.
                DragDropCursor = Cursors.SizeWE;
                GanttScale.MouseDown(e, ref bDragGanttScale, ref BeginDragDropEffects);
            }
        }
        public void RowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            // All rows are walked on each call rather than only e's row. Rows without a task or
            // successors, or with a zero-height gantt cell, are skipped, and link lines run from
            // the remaining rows.
            for (int rowIndex = 0; rowIndex < DataGridView.RowCount; rowIndex++)
            {
                ProjectTaskSet ProjectTaskSet = GetProjectTaskSet(rowIndex);
                if (ProjectTaskSet == null)
                    continue;

                string sProjectTaskId = ProjectTaskSet.GetGUID();
                List<string> SuccessorIds = ProjectTaskSet.GetSuccessorIds();
                if (SuccessorIds.Count == 0)
                    continue;
                Rectangle GanttCellRect = DataGridView.GetCellDisplayRectangle(GanttScale.GanttColumnIndex, rowIndex, false);
                // rect is zero if row is outside the visible region
                if (GanttCellRect.Height == 0)
                    continue;

                Rectangle rTimeBar = new Rectangle();
                Rectangle rPercBar = new Rectangle();
                GetGanttCellValues(ProjectTaskSet, GanttCellRect, ref rTimeBar, ref rPercBar);
                // Draw a link line to each successor
                DrawLinkLines(e.Graphics, ProjectTaskSet, rTimeBar);
            }
            // Restores the event's clip, because DrawLinkLines leaves the gantt-column clip set.
            e.Graphics.SetClip(e.ClipBounds);
        }
        public ProjectTaskSet GetProjectTaskSet(int DataGridViewRowIndex)
        {
            // Returns null for an index outside the rows or when the record column does not hold a
            // ProjectTaskSet.
            if (DataGridViewRowIndex < 0 || DataGridViewRowIndex >= DataGridView.Rows.Count)
                return null;
            DataRow dr = ((DataRowView)DataGridView.Rows[DataGridViewRowIndex].DataBoundItem).Row;
            return dr[BaseDataSet.COL_RECORDSET] as ProjectTaskSet;
        }
        public void MouseMove(MouseEventArgs e)
        {
            // Hover feedback: the cursor is reset to the default first, so it only changes when
            // GanttHitTest finds a bar part.
            Point ptClient = e.Location;
            DataGridView.HitTestInfo HitEvent = DataGridView.HitTest(e.X, e.Y);
            bool bHitGantt = HitEvent.ColumnIndex == GanttColumnIndex && GanttColumnIndex >= 0;
            bool bHitHeader = HitEvent.Type == DataGridViewHitTestType.ColumnHeader;
            DataGridView.Cursor = Cursors.Default;
            // Set the cursor if it's over an editable cell...
            if (HitEvent.RowIndex >= 0)
            {
                if (bHitGantt)
                {
                    ProjectTaskSet HitProjectTaskSet = null;
                    GanttHitTest(ptClient, ref HitProjectTaskSet, true, true);
                    return;
                }
            }
            // Check for hover on the time scale....
            else if (bHitHeader)
            {
                // Over the scale header, the timed scale menu is requested only when the pointer
                // is away from where the last scale menu opened and no scale drag is running.
                if (bHitGantt && GanttScale.ptLastGanttScaleContextMenu != Cursor.Position)
                {
                    if (!bDragGanttScale)
                        GanttScale.ShowGanttScaleMenuOnTimer();
                    GanttScale.MouseMove(e);
                }
            }
        }
        public void DragOver(DragEventArgs e)
        {
            // The effect is echoed on every call so the drag stays accepted over the grid.
            e.Effect = BeginDragDropEffects;
            // If over gantt cell...
            if (bDragGanttColumn)
            {
                Point ptClient = DataGridView.PointToClient(new Point(e.X, e.Y));
                // Catch a personally known 'drag' event (not screwed up by double-clicks, etc...
                if (Math.Abs(ptClient.X - ptClientBeginDrag.X) > 2)
                    bHasDragged = true;

                // Background drag scrolls the scale: the pointer delta in days is negated and
                // applied to the start captured at MouseDown. At 10 px/day, moving 30 px right
                // gives dDays -3, so the start moves three days earlier and the content follows
                // the pointer.
                if (DragGanttPart == GANTTPART.BKG || DragGanttPart == GANTTPART.NONE)
                {
                    double dDays = -(ptClient.X - ptClientBeginDrag.X) / GanttScale.dGanttScalePixelsPerDay;
                    DateTime NewStartDate = GanttScaleStartDateBeginDrag.AddDays(dDays);
                    if (NewStartDate != GanttScale.GanttStartDate)
                    {
                        // Each change is stored through SaveToReg and the column repainted; equal
                        // dates skip both.
                        GanttScale.GanttStartDate = NewStartDate;
                        GanttScale.SaveToReg();
                        DataGridView.InvalidateColumn(GanttColumnIndex);
                    }
                }
                else if (DragGanttPart == GANTTPART.STARTDATE || DragGanttPart == GANTTPART.FINISHDATE || DragGanttPart == GANTTPART.TIMEBAR || DragGanttPart == GANTTPART.PERCBAR)
                {
                    // PERCBAR drags also reach the preview, but no branch there moves the bar for
                    // it and DragDrop commits nothing for that part.
                    DragOverTimebar(e, ptClient);
                }
            }
            // Else if over gantt scale...
            else if (bDragGanttScale)
            {
                GanttScale.DragOver(e);
            }
        }
        public void DragDrop(DragEventArgs e)
        {
            // If it was a personal known 'drag' event...
            if (bHasDragged)
            {
                Point ptClient = DataGridView.PointToClient(new Point(e.X, e.Y));
                // If a timebar event, then perform custom drop and redraw...
                if (DragGanttPart == GANTTPART.TIMEBAR || DragGanttPart == GANTTPART.STARTDATE)
                    DragDropBarOrStart();
                else if (DragGanttPart == GANTTPART.FINISHDATE)
                    DragDropFinish();
            }
            // Clear the drag handlers
            bDragGanttColumn = false;
            bDragGanttScale = false;
            DragGanttPart = GANTTPART.NONE;
            DragProjectTaskSet = null;
            rCellBeginDrag = new Rectangle();
            PreDragCellBitmap = null;
            bDragGanttMilestone = false;

            Rebuild();
        }
        public void DragOverTimebar(DragEventArgs e, Point ptClient)
        {
            // Draws the drag preview straight onto the grid outside of paint. The cell snapshot is
            // painted back first, then the adjusted bar and percent bar, an optional diamond, and
            // the pointer's date at the cell's left. Holding Shift snaps positions, days and dates
            // through the CheckSnap overloads.
            ptClient = CheckSnap(ptClient);
            // Pixels from the cell's left edge converted to days from the scale start captured at
            // drag begin give the date under the pointer.
            double dDays = (ptClient.X - rCellBeginDrag.X) / GanttScale.dGanttScalePixelsPerDay;
            dDays = CheckSnap(dDays);
            GanttNewDragDropDate = GanttScaleStartDateBeginDrag.AddDays(dDays);

            Graphics graphics = DataGridView.CreateGraphics();
            // Clear the tmp area where the task line is being dragged around on...
            graphics.SetClip(rCellBeginDrag);
            graphics.DrawImage(PreDragCellBitmap, rCellBeginDrag.Location);
            // Draw the details of the event being dragged around...
            Rectangle DragDropTimeBar = CheckSnap(DragTimeBarRect);
            Rectangle DragDropPercBar = CheckSnap(DragPercBarRect);

            Brush TimeBarBrush = new SolidBrush(Color.Orange);
            Brush PercBarBrush = new SolidBrush(Color.DarkGray);
            if (DragGanttPart == GANTTPART.STARTDATE)
            {
                // Start drag: the left edge follows the pointer and the right edge stays put, with
                // at least 2 px of width.
                DragDropTimeBar = new Rectangle(ptClient.X, DragDropTimeBar.Top, Math.Max(2, DragDropTimeBar.Right - ptClient.X), DragDropTimeBar.Height);
            }
            else if (DragGanttPart == GANTTPART.FINISHDATE)
            {
                // Finish drag: the right edge follows the pointer, and a pointer left of the bar
                // start gives zero width.
                DragDropTimeBar = new Rectangle(DragDropTimeBar.Left, DragDropTimeBar.Top, Math.Max(0, ptClient.X - DragDropTimeBar.Left), DragDropTimeBar.Height);
            }
            else if (DragGanttPart == GANTTPART.TIMEBAR)
            {
                // Move drag: the whole bar shifts by the pointer movement since MouseDown. With
                // the cell at x 100, 10 px/day and the bar at 130–180, a 20 px move gives 150–200,
                // so the start and finish become 5 and 10 days after the captured scale start.
                DragDropTimeBar.Offset(ptClient.X - CheckSnap(ptClientBeginDrag).X, 0);
            }
            DragDropTimeBar = CheckSnap(DragDropTimeBar);

            // Smooth the day...
            int nTimeBarStartPixel = DragDropTimeBar.Left - rCellBeginDrag.X;
            int nTimeBarFinishPixel = DragDropTimeBar.Right - rCellBeginDrag.X;
            double dTimeBarStartDays = nTimeBarStartPixel / GanttScale.dGanttScalePixelsPerDay;
            double dTimeBarFinishDays = nTimeBarFinishPixel / GanttScale.dGanttScalePixelsPerDay;
            dTimeBarStartDays = CheckSnap(dTimeBarStartDays);
            dTimeBarFinishDays = CheckSnap(dTimeBarFinishDays);
            GanttTimeBarDragDropStart = CheckSnap(GanttScaleStartDateBeginDrag.AddDays(dTimeBarStartDays));
            GanttTimeBarDragDropFinish = CheckSnap(GanttScaleStartDateBeginDrag.AddDays(dTimeBarFinishDays));
            graphics.FillRectangle(TimeBarBrush, DragDropTimeBar);
            graphics.FillRectangle(PercBarBrush, DragDropPercBar);
            if (bDragGanttMilestone)
                DrawDiamond(graphics, rCellBeginDrag, DragDropTimeBar.Left, Color.Orange, false, Color.SlateBlue);
            StringFormat textFormat = new StringFormat(System.Drawing.StringFormatFlags.NoWrap);
            textFormat.LineAlignment = StringAlignment.Center;
            Font DragDateFont = new Font("Arial", 9);
            Brush DragDateBrush = new SolidBrush(Color.Black);
            string DateStr = GanttNewDragDropDate.ToShortDateString();
            graphics.DrawString(DateStr, DragDateFont, DragDateBrush, rCellBeginDrag, textFormat);
        }
        /// <summary>
        /// Commits only when CheckPredecessorLinkConflicts(true) returns 0. A bar drag moves the
        /// task to the new start, and a start drag changes only the start. DragProjectTaskSet is
        /// set here because GanttHitTest returns TIMEBAR and STARTDATE only together with a task.
        /// </summary>
        public void DragDropBarOrStart()
        {
            bool bIsTimebar = DragGanttPart == GANTTPART.TIMEBAR;
            bool bIsStart = DragGanttPart == GANTTPART.STARTDATE;

            // Save any changes
            if (DragProjectTaskSet.CheckPredecessorLinkConflicts(true) == 0)
            {
                Cursor.Current = Cursors.WaitCursor;
                if (bIsTimebar)
                    DragProjectTaskSet.UIActionMoveToNewStartDate(GanttTimeBarDragDropStart);
                else
                    DragProjectTaskSet.UIActionMoveStartDateOnly(GanttTimeBarDragDropStart);
                // Broadcast a change to the project (for tree changes and charts)
                UtilityAppMsg.Broadcast(UtilityAppMsg.APP_MSG.MSG_TASK_CHANGED, NetOper.IDATA_WHERE.WHERE_ALL, 0, 0);
            }
        }
        public Point CheckSnap(Point ptClient)
        {
            // With Shift held, X moves to the scale's nearest interval position; a negative answer
            // leaves the point unchanged.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                int nXPos = GanttNearestIntervalXPos(ptClient, rCellBeginDrag);
                if (nXPos >= 0)
                    ptClient.X = nXPos;
            }
            return ptClient;
        }
        public Rectangle CheckSnap(Rectangle r)
        {
            // Snaps only the left edge and keeps the width, so the rectangle shifts rather than
            // stretches.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                int nXPos = GanttNearestIntervalXPos(new Point(r.Left, 0), rCellBeginDrag);
                if (nXPos >= 0)
                    r = new Rectangle(nXPos, r.Top, r.Width, r.Height);
            }
            return r;
        }
        public double CheckSnap(double dDays)
        {
            // With Shift held, the cast truncates toward zero: 3.7 becomes 3 and -2.7 becomes -2.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                dDays = (int)dDays;
            return dDays;
        }
        public DateTime CheckSnap(DateTime Date)
        {
            // With Shift held, the time of day is dropped, leaving midnight.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                return Date.Date;
            return Date;
        }
        #endregion

        #region Support functions for mouse/drag events...
        // Return the part of the gantt cell that lies under the mouse...
        public GANTTPART GanttHitTest(Point ptDataGridViewClient, ref ProjectTaskSet HitProjectTaskSet, bool bSetCursor, bool bShowTooltip)
        {
            // Initialize return values...
            HitProjectTaskSet = null;
            // Classifies the pointer against zones GANTTRECT_WIDTH+1 px wide centred on the bar's
            // start, its finish and the percent bar's end. They are tested in that order, so an
            // end zone wins over the bar body. Only TIMEBAR shows a tooltip. Any miss inside a
            // usable cell returns BKG with the task set back to null, and early exits return NONE.
            if (bSetCursor)
                SetGanttCursor(GANTTPART.NONE);

            // If we don't have a gantt col yet, then don't bother...
            if (GanttColumnIndex < 0)
                return GANTTPART.NONE;
            // Check for not being a valid column and/or row...
            DataGridView.HitTestInfo HitEvent = DataGridView.HitTest(ptDataGridViewClient.X, ptDataGridViewClient.Y);
            if (HitEvent.ColumnIndex < 0)
                return GANTTPART.NONE;
            if (HitEvent.RowIndex < 0)
                return GANTTPART.NONE;
            // Check for not being a hit on a gantt timeline col
            if (HitEvent.ColumnIndex != GanttColumnIndex)
                return GANTTPART.NONE;
            // Get the hit data...
            DataRow dr = ((DataRowView)DataGridView.Rows[HitEvent.RowIndex].DataBoundItem).Row;
            DataGridViewCell HitCell = DataGridView[HitEvent.ColumnIndex, HitEvent.RowIndex];
            HitProjectTaskSet = dr[BaseDataSet.COL_RECORDSET] as ProjectTaskSet;
            // Then onto entering the drag mode, this way if no data is available, there is no mouse click....
            if (HitProjectTaskSet == null)
                return GANTTPART.NONE;
            Rectangle rGanttCell = DataGridView.GetCellDisplayRectangle(HitEvent.ColumnIndex, HitEvent.RowIndex, false);
            // A cell with no displayed height cannot be hit.
            if (rGanttCell.Height <= 0)
                return GANTTPART.NONE;

            Rectangle rTimeBar = new Rectangle();
            Rectangle rPercBar = new Rectangle();
            GetGanttCellValues(HitProjectTaskSet, rGanttCell, ref rTimeBar, ref rPercBar);

            Rectangle rStart = new Rectangle(rTimeBar.Left - NetOper.GANTTRECT_WIDTH / 2, rTimeBar.Top, NetOper.GANTTRECT_WIDTH + 1, rTimeBar.Height);
            Rectangle rFinish = new Rectangle(rTimeBar.Right - NetOper.GANTTRECT_WIDTH / 2, rTimeBar.Top, NetOper.GANTTRECT_WIDTH + 1, rTimeBar.Height);
            Rectangle rPercRect = new Rectangle(rPercBar.Right - NetOper.GANTTRECT_WIDTH / 2, rPercBar.Top, NetOper.GANTTRECT_WIDTH + 1, rPercBar.Height);
            bool bMilestone = HitProjectTaskSet.IsMilestone();

            // Special case: widen thin line on timebar...
            if (rTimeBar.Width <= 0)
                rTimeBar = new Rectangle(rTimeBar.Left - 2, rTimeBar.Top, NetOper.GANTTRECT_WIDTH / 2, rTimeBar.Height);
            // When the start and finish zones overlap on a short bar, each is pushed a full zone
            // width outward. The percent zone is collapsed to zero width, which Contains never
            // matches.
            if (rStart.IntersectsWith(rFinish))
            {
                rStart.Offset(-NetOper.GANTTRECT_WIDTH, 0);
                rFinish.Offset(NetOper.GANTTRECT_WIDTH, 0);
                rPercRect = new Rectangle(rPercBar.Left, rPercBar.Top, 0, rPercBar.Height);
            }
            // Handle 'start' drag areas...
            if (rStart.Contains(ptDataGridViewClient))
            {
                if (bSetCursor)
                    SetGanttCursor(GANTTPART.STARTDATE);
                return GANTTPART.STARTDATE;
            }
            // Handle 'finish' drag areas...
            else if (rFinish.Contains(ptDataGridViewClient))
            {
                if (bSetCursor)
                    SetGanttCursor(GANTTPART.FINISHDATE);
                return GANTTPART.FINISHDATE;
            }
            // Handle 'percent complete' drag areas...
            else if (rPercRect.Contains(ptDataGridViewClient))
            {
                if (bSetCursor)
                    SetGanttCursor(GANTTPART.PERCBAR);
                return GANTTPART.PERCBAR;
            }
            // Handle 'move bar' drag areas...
            else if (rTimeBar.Contains(ptDataGridViewClient))
            {
                if (bSetCursor)
                    SetGanttCursor(GANTTPART.TIMEBAR);
                // If show tooltip, then go get one...
                if (bShowTooltip)
                    ShowGanttTooltip(ptDataGridViewClient, HitProjectTaskSet);
                return GANTTPART.TIMEBAR;
            }

            // Those were the main options... but background entails:
            //      mouse click
            //      or, milestone...
            HitProjectTaskSet = null;
            if (bSetCursor)
                SetGanttCursor(GANTTPART.BKG);
            return GANTTPART.BKG;
        }
        /// <summary>
        /// STARTDATE and FINISHDATE share the split cursor, and TIMEBAR and PERCBAR the horizontal
        /// resize cursor; everything else gets the default.
        /// </summary>
        public void SetGanttCursor(GANTTPART GanttPart)
        {
            switch (GanttPart)
            {
                case GANTTPART.BKG: DataGridView.Cursor = Cursors.Default; break;
                case GANTTPART.STARTDATE: DataGridView.Cursor = Cursors.VSplit; break;
                case GANTTPART.FINISHDATE: DataGridView.Cursor = Cursors.VSplit; break;
                case GANTTPART.TIMEBAR: DataGridView.Cursor = Cursors.SizeWE; break;
                case GANTTPART.PERCBAR: DataGridView.Cursor = Cursors.SizeWE; break;
                default: DataGridView.Cursor = Cursors.Default; break;
            }
        }
        public void ShowGanttTooltip(Point ptDataGridViewClient, ProjectTaskSet HitProjectTaskSet)
        {
            // Nothing is done for a null task or one with no records.
            if (HitProjectTaskSet == null)
                return;
            if (HitProjectTaskSet.GetNumRecords() == 0)
                return;
            string sCategory, sDescription;
            HitProjectTaskSet.GetTooltipText(out sCategory, out sDescription);
        }
        /// <summary>
        /// Returns true when it has set the cursor itself and turned off the default drag cursors;
        /// false leaves feedback to the defaults. In a column drag the saved cursor is applied
        /// first, then replaced by the cursor for the dragged part.
        /// </summary>
        public bool GiveFeedback(GiveFeedbackEventArgs e)
        {
            // If dragging in the gantt column, then show the drag cursor for the dragged part...
            if (bDragGanttColumn)
            {
                e.UseDefaultCursors = false;
                DataGridView.Cursor = DragDropCursor;
                SetGanttCursor(DragGanttPart);
                return true;
            }
            // Else if drag gantt scale then we need a cursor...
            if (bDragGanttScale)
            {
                e.UseDefaultCursors = false;
                DataGridView.Cursor = Cursors.SizeWE;
                return true;
            }
            return false;
        }
        public void DragDropFinish()
        {
            // Check for link conflicts...
            if (DragProjectTaskSet.CheckPredecessorLinkConflicts(false) == 0)
            {
                Cursor.Current = Cursors.WaitCursor;
                DragProjectTaskSet.UIActionMoveEndDateOnly(GanttTimeBarDragDropFinish);
                UtilityAppMsg.Broadcast(UtilityAppMsg.APP_MSG.MSG_TASK_CHANGED, NetOper.IDATA_WHERE.WHERE_ALL, 0, 0);
            }
            // Rebuild and cursor reset run whether or not the change was made.
            Rebuild();
            Cursor.Current = Cursors.Default;
        }

        #region RebuildGrid Event Handling:  Required if gantt uses 'Auto sizing'...
        /// <summary>
        /// Rebuilds by raising RebuildGrid with the current grid.
        /// </summary>
        private void Rebuild()
        {
            FireRebuildGrid(new RebuildGridEventArgs(DataGridView));
        }

        protected virtual void FireRebuildGrid(RebuildGridEventArgs e)
        {
            // Without subscribers nothing happens; derived classes may override to change how the
            // event is raised.
            if (RebuildGrid != null)
            {
                RebuildGrid(this, e);
            }
        }
        #endregion



        #endregion
        #endregion
    }
}
