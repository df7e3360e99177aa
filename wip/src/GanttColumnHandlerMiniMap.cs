using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using cysafen;
using st;
using GanttScale = st.GanttScale;

namespace wip
{
    /// <summary>
    /// The Gantt mini-map ("Overview") row of st's grid views: the whole span of the grid's tasks
    /// drawn small, with the part the Gantt column shows framed. Clicking it, or the arrow keys,
    /// move the Gantt column there; its corner button minimises it and its lower edge resizes it.
    /// Built into st.exe only; the rest of GanttColumnHandler is wip/src/GanttColumnHandler.cs.
    /// </summary>
    public partial class GanttColumnHandler
    {
        const int MINIMAP_GRIP_PX = 5;
        const int MINIMAP_MIN_HEIGHT = 40;

        /// <summary>The view showing the grid.</summary>
        public Control Owner;
        public FrozenRowChromeButtons MiniMapChrome = new FrozenRowChromeButtons();
        /// <summary>Raised when the mini-map row's height changes (minimise, restore, resize).</summary>
        public event EventHandler MiniMapRowGeometryChanged;

        int nMiniMapHeight = 116;
        int nMiniMapDragStartY;
        int nMiniMapDragStartHeight;
        bool bMiniMapResizing;
        ToolTip MiniMapToolTip;
        string sMiniMapToolTip;

        public int GanttMiniMapRowHeight
        {
            get { return MiniMapChrome.IsMinimized ? FrozenRowChromeButtons.MINIMIZED_HEIGHT_PX : nMiniMapHeight; }
        }

        public bool IsMiniMapRowHeightDragging
        {
            get { return bMiniMapResizing; }
        }

        public BaseDataSet GetBaseDataSet(int nRowIndex)
        {
            if (DataGridView == null || nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
                return null;
            DataRowView drv = DataGridView.Rows[nRowIndex].DataBoundItem as DataRowView;
            if (drv == null || !drv.Row.Table.Columns.Contains(BaseDataSet.COL_RECORDSET))
                return null;
            return drv.Row[BaseDataSet.COL_RECORDSET] as BaseDataSet;
        }

        bool IsMiniMapRow(int nRowIndex)
        {
            if (DataGridView == null || nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
                return false;
            DataRowView drv = DataGridView.Rows[nRowIndex].DataBoundItem as DataRowView;
            return drv != null && drv.Row.Table.Columns.Contains(BaseDataSet.COL_GUID)
                && drv.Row[BaseDataSet.COL_GUID].ToString() == BaseDataSet.ROW_GUID_GANTT_MINIMAP;
        }

        int FindMiniMapRow()
        {
            for (int i = 0; DataGridView != null && i < DataGridView.Rows.Count; i++)
                if (IsMiniMapRow(i))
                    return i;
            return -1;
        }

        /// <summary>The earliest start and latest finish of the grid's tasks.</summary>
        bool GetTasksSpan(out DateTime dStart, out DateTime dFinish)
        {
            dStart = DateTime.MaxValue;
            dFinish = DateTime.MinValue;
            for (int i = 0; i < DataGridView.Rows.Count; i++)
            {
                ProjectTaskSet pts = GetBaseDataSet(i) as ProjectTaskSet;
                if (pts == null)
                    continue;
                DateTime s = pts.GetStartDate(), f = pts.GetFinishDate();
                if (s.Year < 2000 || f.Year < 2000)
                    continue;
                if (s < dStart) dStart = s;
                if (f > dFinish) dFinish = f;
            }
            if (dStart > dFinish)
                return false;
            // A day of margin each side, so the first and last bars are not cut by the frame.
            dStart = dStart.Date.AddDays(-1);
            dFinish = dFinish.Date.AddDays(2);
            return true;
        }

        /// <summary>The dates the Gantt column shows now.</summary>
        void GetWindowDates(out DateTime dFrom, out DateTime dTo)
        {
            int nWidth = GanttColumnIndex >= 0 && GanttColumnIndex < DataGridView.Columns.Count ? DataGridView.Columns[GanttColumnIndex].Width : 0;
            dFrom = GanttScale.GanttStartDate;
            dTo = dFrom.AddDays(nWidth / Math.Max(0.01, GanttScale.dGanttScalePixelsPerDay));
        }

        Rectangle GetMiniMapCellBounds(int nRowIndex)
        {
            return DataGridView.GetCellDisplayRectangle(GanttColumnIndex, nRowIndex, false);
        }

        public void DrawGanttMiniMapCell(DataGridViewCellPaintingEventArgs e)
        {
            Rectangle r = e.CellBounds;
            Graphics g = e.Graphics;
            g.SetClip(r);
            using (SolidBrush bg = new SolidBrush(FrozenRowColors.BG))
                g.FillRectangle(bg, r);

            DateTime dStart, dFinish;
            if (!MiniMapChrome.IsMinimized && GetTasksSpan(out dStart, out dFinish))
            {
                double dDays = Math.Max(1, (dFinish - dStart).TotalDays);
                Func<DateTime, int> X = d => r.Left + (int)((d - dStart).TotalDays * (r.Width - 1) / dDays);

                // One thin bar a task, stacked top to bottom in grid order.
                int nTasks = 0;
                for (int i = 0; i < DataGridView.Rows.Count; i++)
                    if (GetBaseDataSet(i) is ProjectTaskSet) nTasks++;
                float fBar = Math.Max(1f, Math.Min(6f, (r.Height - 8f) / Math.Max(1, nTasks)));
                float y = r.Top + 4;
                using (SolidBrush bar = new SolidBrush(Color.FromArgb(120, 170, 230)))
                    for (int i = 0; i < DataGridView.Rows.Count; i++)
                    {
                        ProjectTaskSet pts = GetBaseDataSet(i) as ProjectTaskSet;
                        if (pts == null)
                            continue;
                        DateTime s = pts.GetStartDate(), f = pts.GetFinishDate();
                        if (s.Year >= 2000 && f.Year >= 2000)
                            g.FillRectangle(bar, X(s), y, Math.Max(2, X(f) - X(s)), Math.Max(1f, fBar - 1));
                        y += fBar;
                    }

                // The frame of what the Gantt column shows.
                DateTime dFrom, dTo;
                GetWindowDates(out dFrom, out dTo);
                Rectangle rWindow = Rectangle.FromLTRB(Math.Max(r.Left, X(dFrom)), r.Top + 1, Math.Min(r.Right - 1, X(dTo)), r.Bottom - 2);
                if (rWindow.Width > 0)
                    using (Pen pen = new Pen(Color.Orange, 2))
                        g.DrawRectangle(pen, rWindow);
            }

            MiniMapChrome.Draw(g, r, false, FrozenRowColors.TEXT, FrozenRowColors.BG, e.CellStyle.Font.FontFamily);
            g.ResetClip();
            e.Handled = true;
        }

        /// <summary>The dates the Gantt column shows, as the overview row's detail line.</summary>
        public string GetGanttMiniMapWindowText()
        {
            if (DataGridView == null || MiniMapChrome.IsMinimized)
                return null;
            DateTime dFrom, dTo;
            GetWindowDates(out dFrom, out dTo);
            return dFrom.ToShortDateString() + " - " + dTo.ToShortDateString();
        }

        /// <summary>
        /// Paints over the vertical grid lines the grid drew between the non-Gantt cells of the
        /// mini-map row, so the row reads as one band.
        /// </summary>
        public void EraseGanttMiniMapNonGanttGridLines(Graphics g)
        {
            int nRow = FindMiniMapRow();
            if (nRow < 0)
                return;
            Rectangle rRow = DataGridView.GetRowDisplayRectangle(nRow, true);
            if (rRow.Height <= 0)
                return;
            using (Pen pen = new Pen(DataGridView.Rows[nRow].InheritedStyle.BackColor))
                foreach (DataGridViewColumn col in DataGridView.Columns)
                {
                    if (!col.Visible || col.Index == GanttColumnIndex || col.Index + 1 == GanttColumnIndex)
                        continue;
                    Rectangle rCell = DataGridView.GetCellDisplayRectangle(col.Index, nRow, true);
                    if (rCell.Width > 0)
                        g.DrawLine(pen, rCell.Right - 1, rCell.Top, rCell.Right - 1, rCell.Bottom - 2);
                }
        }

        /// <summary>Sets the mini-map row's height to the current one (after a rebuild).</summary>
        public void ApplyMiniMapRowHeight(DataGridView Grid)
        {
            if (Grid != DataGridView && Grid != null)
                DataGridView = Grid;
            int nRow = FindMiniMapRow();
            if (nRow < 0)
                return;
            if (DataGridView.Rows[nRow].Height != GanttMiniMapRowHeight)
            {
                DataGridView.Rows[nRow].Height = GanttMiniMapRowHeight;
                MiniMapRowGeometryChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void SetMiniMapMinimized(bool bMinimized)
        {
            MiniMapChrome.SetMinimized(bMinimized);
            ApplyMiniMapRowHeight(DataGridView);
            DataGridView.Invalidate();
        }

        /// <summary>Moves the Gantt column so the given date is in its middle.</summary>
        void CenterGanttOn(DateTime dDate)
        {
            DateTime dFrom, dTo;
            GetWindowDates(out dFrom, out dTo);
            GanttScale.GanttStartDate = dDate.AddDays(-(dTo - dFrom).TotalDays / 2).Date;
            GanttScale.SaveToReg();
            DataGridView.Invalidate();
        }

        /// <summary>
        /// A click on the mini-map row: its corner button minimises or restores it, its lower edge
        /// starts a resize, and a click in the Gantt cell moves the Gantt column there.
        /// </summary>
        public bool MouseDownMiniMapChrome(MouseEventArgs e, int nRowIndex)
        {
            if (!IsMiniMapRow(nRowIndex) || GanttColumnIndex < 0 || e.Button != MouseButtons.Left)
                return false;
            Rectangle rCell = GetMiniMapCellBounds(nRowIndex);
            Rectangle rRow = DataGridView.GetRowDisplayRectangle(nRowIndex, false);

            if (MiniMapChrome.IsMinimized ? rCell.Contains(e.Location) : MiniMapChrome.HitTestTooltip(rCell, e.Location, false) != null)
            {
                SetMiniMapMinimized(!MiniMapChrome.IsMinimized);
                return true;
            }
            if (!MiniMapChrome.IsMinimized && e.Y >= rRow.Bottom - MINIMAP_GRIP_PX)
            {
                bMiniMapResizing = true;
                nMiniMapDragStartY = e.Y;
                nMiniMapDragStartHeight = nMiniMapHeight;
                return true;
            }
            DateTime dStart, dFinish;
            if (!MiniMapChrome.IsMinimized && rCell.Contains(e.Location) && GetTasksSpan(out dStart, out dFinish))
            {
                CenterGanttOn(dStart.AddDays((e.X - rCell.Left) * (dFinish - dStart).TotalDays / Math.Max(1, rCell.Width - 1)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The pointer over the mini-map row: resizes while the lower edge is held, shows the
        /// resize cursor on that edge and the buttons' tooltips.
        /// </summary>
        public bool MouseMoveMiniMapChrome(Point pt, int nRowIndex)
        {
            if (bMiniMapResizing)
            {
                if (Control.MouseButtons != MouseButtons.Left)
                {
                    bMiniMapResizing = false;
                    return true;
                }
                nMiniMapHeight = Math.Max(MINIMAP_MIN_HEIGHT, Math.Min(BaseDataSet.FROZENROW_MAXHEIGHT_DEFAULT, nMiniMapDragStartHeight + pt.Y - nMiniMapDragStartY));
                ApplyMiniMapRowHeight(DataGridView);
                return true;
            }
            if (!IsMiniMapRow(nRowIndex) || GanttColumnIndex < 0)
                return false;

            Rectangle rRow = DataGridView.GetRowDisplayRectangle(nRowIndex, false);
            bool bGrip = !MiniMapChrome.IsMinimized && pt.Y >= rRow.Bottom - MINIMAP_GRIP_PX;
            DataGridView.Cursor = bGrip ? Cursors.HSplit : Cursors.Default;

            string sTip = MiniMapChrome.HitTestTooltip(GetMiniMapCellBounds(nRowIndex), pt, false);
            if (sTip != sMiniMapToolTip)
            {
                HideAllTooltips();
                if (sTip != null)
                {
                    MiniMapToolTip = MiniMapToolTip ?? new ToolTip();
                    MiniMapToolTip.Show(sTip, DataGridView, pt.X + 12, pt.Y + 12, 3000);
                }
                sMiniMapToolTip = sTip;
            }
            return bGrip || sTip != null;
        }

        public void HideAllTooltips()
        {
            if (MiniMapToolTip != null && DataGridView != null)
                MiniMapToolTip.Hide(DataGridView);
            sMiniMapToolTip = null;
        }

        /// <summary>Left and right arrows move the Gantt column by a tenth of what it shows.</summary>
        public bool MiniMapKeyDown(KeyEventArgs e, int nRowIndex)
        {
            if (!IsMiniMapRow(nRowIndex) || (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right))
                return false;
            DateTime dFrom, dTo;
            GetWindowDates(out dFrom, out dTo);
            double dStep = Math.Max(1, Math.Round((dTo - dFrom).TotalDays / 10));
            GanttScale.GanttStartDate = GanttScale.GanttStartDate.AddDays(e.KeyCode == Keys.Left ? -dStep : dStep);
            GanttScale.SaveToReg();
            DataGridView.Invalidate();
            e.Handled = true;
            return true;
        }

        /// <summary>Each key press moves once (KeyDown); releasing it ends a resize drag if one was left open.</summary>
        public bool MiniMapKeyUp(KeyEventArgs e)
        {
            bool bWasResizing = bMiniMapResizing;
            bMiniMapResizing = false;
            return bWasResizing;
        }
    }
}
