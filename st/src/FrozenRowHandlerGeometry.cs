using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public static class FrozenRowHandlerGeometry
    {
        //////////////////////////////////////////////////
        // LOCATE the grid row whose COL_GUID matches sRowGuid. Guid matching is
        // the only safe way — sort, in-place save, and scroll state change
        // indices; the grid may no longer hold the exact entity objects.
        // Returns -1 when absent (removed or filtered out of view).
        public static int FindRowIndex(DataGridView grid, string sRowGuid)
        {
            // A name lookup that misses returns null here instead of throwing, which lets grids
            // without a guid column report -1.
            DataGridViewColumn colGuid = grid.Columns[BaseDataSet.COL_GUID];
            if (colGuid == null) return -1;

            for (int i = 0; i < grid.Rows.Count; i++)
            {
                object val = grid.Rows[i].Cells[colGuid.Index].Value;
                // Comparison is ordinal and case-sensitive on the cell's string form.
                if (val != null && val.ToString() == sRowGuid)
                    return i;
            }
            return -1;
        }

        //////////////////////////////////////////////////
        // FORCE a vertical scroll-bar recalc by flickering RowHeadersWidth one
        // pixel up and back (which re-measures the rows). Use when computing the
        // scroll-bar width up front would double the grid suspend/refresh cost.
        public static void ForceScrollBarRecalc(DataGridView grid)
        {
            try
            {
                // Any exception from the resize is swallowed, so a grid that rejects the width
                // change is left as it was.
                int nHeadersWidth = grid.RowHeadersWidth;
                grid.RowHeadersWidth = nHeadersWidth + 1;
                grid.RowHeadersWidth = nHeadersWidth;
            }
            catch { }
        }

        //////////////////////////////////////////////////
        // WIDTH consumed by the grid's vertical scrollbar (0 when hidden).
        public static int GetVerticalScrollBarWidth(DataGridView grid)
        {
            foreach (Control ctl in grid.Controls)
            {
                VScrollBar vsb = ctl as VScrollBar;
                if (vsb != null && vsb.Visible)
                    return vsb.Width;
            }
            return 0;
        }

        //////////////////////////////////////////////////
        // SCROLL the grid so rowIndex becomes the first displayed scrolling row,
        // only for rows placed at the bottom.
        public static void ScrollToRevealBottomRow(DataGridView grid, int rowIndex, bool bBottomPosition)
        {
            if (!bBottomPosition || rowIndex < 0 || rowIndex >= grid.Rows.Count) return;
            // The setter can throw when the row cannot be scrolled to, for example while it is
            // hidden or the grid has no room; that failure is ignored.
            try { grid.FirstDisplayedScrollingRowIndex = rowIndex; }
            catch { }
        }

        //////////////////////////////////////////////////
        // LOCATE the right-most visible column in a grid: the visible column with
        // the highest DisplayIndex (its visual position).
        // Returns null when no column is visible.
        public static DataGridViewColumn FindLastVisibleColumn(DataGridView grid)
        {
            DataGridViewColumn last = null;
            foreach (DataGridViewColumn col in grid.Columns)
            {
                if (!col.Visible) continue;
                // DisplayIndex, not Index, is compared because users may reorder columns; Index
                // reflects only creation order.
                if (last == null || col.DisplayIndex > last.DisplayIndex) last = col;
            }
            return last;
        }

        //////////////////////////////////////////////////
        // LEFT mirror of FindLastVisibleColumn: the visible column with the lowest
        // DisplayIndex. Returns null when no column is visible.
        public static DataGridViewColumn FindFirstVisibleColumn(DataGridView grid)
        {
            DataGridViewColumn first = null;
            foreach (DataGridViewColumn col in grid.Columns)
            {
                if (!col.Visible) continue;
                if (first == null || col.DisplayIndex < first.DisplayIndex) first = col;
            }
            return first;
        }

        //////////////////////////////////////////////////
        // NORMALISE an absent / DBNull int cell to a fallback. TryParse also
        // swallows the stray non-numeric cell.
        public static int ReadIntCell(DataGridViewRow row, string sColumnName, int nFallback)
        {
            // A row detached from any grid has a null DataGridView, so the fallback is returned.
            DataGridViewColumn col = row.DataGridView?.Columns[sColumnName];
            if (col == null) return nFallback;

            object val = row.Cells[col.Index].Value;
            if (val == null || val == DBNull.Value) return nFallback;

            int n;
            // Parsing uses the current culture; a value such as "12.5" fails and yields the
            // fallback.
            return int.TryParse(val.ToString(), out n) ? n : nFallback;
        }

        //////////////////////////////////////////////////
        // COMPUTE where a pin overlay of height overlayHeightPx should sit, in
        // overlayParent's coordinate space. When bBottomPosition is true the
        // overlay is kept inside the grid's client area.
        //
        //   Left edge  — the first visible column's own left edge, or 0 when that
        //                cell is not displayed.
        //   Right edge — the client width less the vertical scrollbar, clamped to
        //                the last visible column's right edge when it is displayed.
        public static Rectangle ComputeOverlayBounds(DataGridView grid, Control overlayParent,
            int rowIndex, int overlayHeightPx, bool bBottomPosition)
        {
            if (rowIndex < 0 || rowIndex >= grid.Rows.Count || overlayParent == null ||
                overlayHeightPx <= 0)
                return Rectangle.Empty;

            // Passing true asks for only the displayed part of the row, so a row scrolled fully
            // out of view yields an empty rectangle and no overlay.
            Rectangle rowRect = grid.GetRowDisplayRectangle(rowIndex, true);
            if (rowRect.IsEmpty) return Rectangle.Empty;

            int nTop = rowRect.Top;
            if (bBottomPosition)
            {
                // Snap to the grid viewport (ClientSize), not to the grid's outer Height.
                int nBottomLimit = grid.ClientSize.Height - overlayHeightPx;
                if (nTop > nBottomLimit) nTop = nBottomLimit;
            }

            int nLeft, nWidth;

            // LEFT edge FIRST, because the right edge is measured relative to it.
            DataGridViewColumn firstVisible = FindFirstVisibleColumn(grid);
            Rectangle firstVisibleRect = firstVisible != null
                ? grid.GetCellDisplayRectangle(firstVisible.Index, rowIndex, true)
                : Rectangle.Empty;

            nLeft = 0;
            if (!firstVisibleRect.IsEmpty)
            {
                nLeft = firstVisibleRect.Left;
            }

            // RIGHT edge extent = the client width the vertical scrollbar leaves.
            int nRightLimit = grid.ClientSize.Width - GetVerticalScrollBarWidth(grid) - nLeft;

            DataGridViewColumn lastVisible = FindLastVisibleColumn(grid);
            if (lastVisible != null)
            {
                Rectangle lastVisibleRect = grid.GetCellDisplayRectangle(lastVisible.Index, rowIndex, true);
                if (!lastVisibleRect.IsEmpty)
                {
                    // Keeps the overlay from running past the last column into empty grid area
                    // when the columns are narrower than the client area.
                    nRightLimit = Math.Min(nRightLimit, lastVisibleRect.Right - nLeft);
                }
            }

            nWidth = nRightLimit;

            // The point is in grid client coordinates; going through screen space maps it into
            // overlayParent, whichever control that is.
            Point screenPt = new Point(nLeft, nTop);
            Point target = overlayParent.PointToClient(grid.PointToScreen(screenPt));
            return new Rectangle(target, new Size(nWidth, overlayHeightPx));
        }
    }
}
