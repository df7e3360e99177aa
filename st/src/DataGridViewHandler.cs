/*
 * Paints, measures and drives a WinForms DataGridView that is bound to a DataTable, and shares
 * that work with a GanttColumnHandler. Cell painting, mouse, drag and key events go first to the
 * Gantt handler when they hit the Gantt column or the mini-map row; other cells get hierarchy-name
 * drawing with collapse rockers and row images, per-row heights, fonts and colours, and column
 * attributes. Rows are told apart by the value in the COL_GUID column, and sentinel GUIDs mark the
 * mini-WIP, clocked-in/out, mini resource-allocation and Gantt mini-map rows. Collapsed state for
 * summary rows is stored as registry values keyed by row GUID. Selection helpers turn the selected
 * cells and rows back into BaseDataSet records, GUIDs and date ranges. Most members dereference
 * the DataGridView property without a null check, so it must be assigned first, and
 * UpdateGridHandlerValues must run before GanttColumnIndex means anything.
 */
using cysafen;
using wip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Each instance owns one GanttColumnHandler and the mouse-down drag state, so it serves one
    /// grid at a time through the DataGridView property.
    /// </summary>
    public class DataGridViewHandler
    {
        /// <summary>
        /// The field initializer has already created GanttColumnHandler, so the subscription
        /// attaches to that instance; assigning a new handler to the public field later would leave
        /// the new one unsubscribed from this relay.
        /// </summary>
        public DataGridViewHandler()
        {
            GanttColumnHandler.RebuildGrid +=
                new GanttColumnHandler.RebuildGridEventHandler(GanttColumnHandler_RebuildGrid);
        }

        /// <summary>
        /// Public backing field; assigning it directly skips the setter, so the tooltip hookup and
        /// the propagation to the Gantt handler and scale do not happen.
        /// </summary>
        public DataGridView _DataGridView;
        public DataGridView DataGridView
        {
            get { return _DataGridView; }
            // The old grid is unhooked before the swap so it stops raising tooltip requests into
            // this handler; assigning the same grid again unhooks and rehooks it, which leaves
            // exactly one subscription.
            set
            {
                if (_DataGridView != null)
                {
                    _DataGridView.CellToolTipTextNeeded -= DataGridView_CellToolTipTextNeeded;
                }
                _DataGridView = value;
                // The Gantt handler and its scale keep their own grid references, so they are
                // updated in the same step to keep all three pointing at one control.
                GanttColumnHandler.DataGridView = value;
                GanttColumnHandler.GanttScale.DataGridView = value;
                if (_DataGridView != null)
                {
                    _DataGridView.CellToolTipTextNeeded += DataGridView_CellToolTipTextNeeded;
                }
            }
        }

        public GanttColumnHandler GanttColumnHandler = new GanttColumnHandler();

        /// <summary>
        /// Raised through Rebuild when the Gantt handler asks for a rebuild; the arguments carry
        /// the current grid.
        /// </summary>
        [Description("Occurs when grid must be rebuilt")]
        public event RebuildGridEventHandler RebuildGrid;
        public delegate void RebuildGridEventHandler(object sender, RebuildGridEventArgs e);

        /// <summary>
        /// Fixed pixel heights that GetRowHeight returns for the three sentinel row types; they are
        /// public so a caller can change them before heights are recomputed.
        /// </summary>
        public int MiniWipRowHeight = 168;
        public int ClockedInOutRowHeight = 120;
        public int MiniResAllocRowHeight = 168;
        /// <summary>
        /// Square of SystemInformation.DragSize centred on the last mouse-down point;
        /// Rectangle.Empty means no drag is armed, and MouseMove starts a drag only once the
        /// pointer leaves it.
        /// </summary>
        private Rectangle rMouseDownDragBox = Rectangle.Empty;

        /// <summary>
        /// Supplies tooltips only for body cells of the Gantt column; header cells and every other
        /// column return with no text set, so the grid's default behaviour applies there.
        /// </summary>
        private void DataGridView_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != GanttColumnHandler.GanttColumnIndex)
            {
                return;
            }

            BaseDataSet bds = GanttColumnHandler.GetBaseDataSet(e.RowIndex);
            if (bds == null)
            {
                return;
            }

            // Only the second out value of GetTooltipText is used; leading whitespace is trimmed,
            // and a null text stays null.
            bds.GetTooltipText(out _, out string sCellTooltip);
            e.ToolTipText = sCellTooltip?.TrimStart();
        }

        /// <summary>
        /// The checks run in a fixed order and each handled case returns: Gantt header scale,
        /// mini-WIP blank rows, mini-map cells left of the Gantt column, empty values, HTML
        /// columns, Gantt body cells, and finally the name column. Any cell that reaches the end
        /// without Handled set is painted by the grid's default code.
        /// </summary>
        public void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
        {
            // This range check comes before the header test, so row-header cells (column -1) never
            // reach the Gantt scale drawing.
            if (e.ColumnIndex < 0 || e.ColumnIndex >= DataGridView.Columns.Count)
            {
                return;
            }

            // The column header of the Gantt column (RowIndex -1) shows the time scale instead of
            // header text.
            if (e.ColumnIndex == GanttColumnHandler.GanttColumnIndex &&
                GanttColumnHandler.GanttColumnIndex != -1 &&
                e.RowIndex == -1)
            {
                GanttColumnHandler.DrawGanttScale(e);
                return;
            }

            // The remaining column headers stop here and keep default header painting.
            if (e.RowIndex < 0 || e.RowIndex >= DataGridView.Rows.Count)
            {
                return;
            }

            DataGridViewRow Row = DataGridView.Rows[e.RowIndex];
            if (Row == null)
            {
                return;
            }

            // Mini-WIP rows paint only their background, with the selection colour, and set
            // Handled, so no cell text or border content is drawn by the grid.
            if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_MINIWIP)
            {
                // Clipping to the cell keeps PaintBackground from drawing over neighbouring cells
                // inside the event's clip region.
                e.Graphics.SetClip(e.CellBounds);
                e.PaintBackground(e.ClipBounds, true);
                e.Handled = true;
                return;
            }

            // In the mini-map row, cells that appear left of the Gantt column in display order,
            // except the name cell, are blanked. For example, with display order Name, Start,
            // Gantt, Notes, only Start is blanked; Name goes on to hierarchy drawing and Notes to
            // the later checks.
            if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
            {
                DataGridViewColumn colNameDraw = DataGridView.Columns[BaseDataSet.COL_NAME];
                bool bNameCell = colNameDraw != null && e.ColumnIndex == colNameDraw.Index;
                if (e.ColumnIndex != GanttColumnHandler.GanttColumnIndex &&
                    GanttColumnHandler.GanttColumnIndex != -1 &&
                    GanttColumnHandler.GanttColumnIndex >= 0 &&
                    DataGridView.Columns[e.ColumnIndex].DisplayIndex < DataGridView.Columns[GanttColumnHandler.GanttColumnIndex].DisplayIndex &&
                    !bNameCell)
                {
                    e.Graphics.SetClip(e.CellBounds);
                    // The false argument leaves the selection highlight out, so these blanked
                    // cells look the same whether or not the row is selected.
                    e.PaintBackground(e.ClipBounds, false);
                    e.Handled = true;
                    return;
                }
            }

            // A null value returns before the Gantt branch, so a Gantt cell whose value is null
            // gets default painting rather than a bar.
            DataGridViewCell cell = Row.Cells[e.ColumnIndex];
            if (cell == null || cell.Value == null)
            {
                return;
            }

            // The grid column index is used directly as the DataTable column index, which relies
            // on grid column i being table column i, as SetGridColumnDataProperties sets up.
            DataTable GridDataTable = GetDataTable(DataGridView);
            GridColumn GridColumn = GetGridColumnObject(GridDataTable, e.ColumnIndex);
            // Columns whose database column name contains "ObjectHtml_Property" get the fixed
            // placeholder text from DrawHtmlCell instead of their value.
            if (GridColumn != null && GridColumn.sDbColumn.Contains("ObjectHtml_Property"))
            {
                DrawHtmlCell(sender, e);
                return;
            }

            // Assumes the grid is data-bound so each row's DataBoundItem is a DataRowView.
            DataRow DataRow = ((DataRowView)Row.DataBoundItem).Row;
            _ = DataGridView.Columns[e.ColumnIndex].HeaderText; // ColumnHeader
            if (e.ColumnIndex == GanttColumnHandler.GanttColumnIndex &&
                GanttColumnHandler.GanttColumnIndex != -1 &&
                e.RowIndex >= 0)
            {
                // The record type decides the bar style: the type tests run in the order task,
                // project, subproject, user, and the first one that matches draws and returns.
                BaseDataSet bds = (new BaseDataSet(Program.GlobalVars)).GetRecordSetFromDataRow(DataRow);
                if (bds != null)
                {
                    ProjectTaskSet task = bds as ProjectTaskSet;
                    ProjectSet proj = bds as ProjectSet;
                    SubprojectSet sproj = bds as SubprojectSet;
                    UserSet resource = bds as UserSet;

                    if (task != null)
                    {
                        GanttColumnHandler.DrawGanttCell(task, e);
                        return;
                    }
                    if (proj != null)
                    {
                        GanttColumnHandler.DrawGanttCell(proj, e);
                        return;
                    }
                    if (sproj != null)
                    {
                        GanttColumnHandler.DrawGanttCell(sproj, e);
                        return;
                    }
                    if (resource != null)
                    {
                        GanttColumnHandler.DrawGanttCell(resource, e);
                        return;
                    }

                    // For rows in the segmented list without a record
                    e.Graphics.SetClip(e.CellBounds);
                    e.PaintBackground(e.ClipBounds, true);
                    GanttColumnHandler.GanttScale.DrawWeekends(e);
                    GanttColumnHandler.GanttScale.DrawGridLines(e);
                    e.Handled = true;
                    return;
                }
                else
                {
                    // With no record behind the row, only the mini-map sentinel row gets the
                    // mini-map drawing; any other record-less row falls through to the empty
                    // timeline below.
                    if (DataRow[BaseDataSet.COL_GUID].ToString() == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
                    {
                        GanttColumnHandler.DrawGanttMiniMapCell(e);
                        return;
                    }
                }
                // Empty timeline: background, weekend shading and grid lines, with no bar.
                e.Graphics.SetClip(e.CellBounds);
                e.PaintBackground(e.ClipBounds, true);
                GanttColumnHandler.GanttScale.DrawWeekends(e);
                GanttColumnHandler.GanttScale.DrawGridLines(e);
                e.Handled = true;
                return;
            }

            // Only the name column gets custom hierarchy drawing; all other columns are left for
            // default painting.
            DataGridViewColumn colName = DataGridView.Columns[BaseDataSet.COL_NAME];
            if (colName != null && e.ColumnIndex == colName.Index)
            {
                DrawHierarchyCell(sender, e, sCollapseExpandRegKey);
            }
        }

        /// <summary>
        /// Used for both back and selection colours in SetRowBkColor and for text in
        /// GetRowTextColor, so the mini-map row looks the same whether or not it is selected.
        /// </summary>
        private static readonly Color GANTT_MINIMAP_BG = Color.FromArgb(52, 60, 74);
        private static readonly Color GANTT_MINIMAP_TEXT = Color.FromArgb(244, 246, 248);

        /// <summary>
        /// Lays the name cell out left to right: the level padding, a collapse rocker plus 8px for
        /// summary rows, the row image, then the text. ImageRect tracks where the image goes and
        /// imageClipRect where the text starts. For a level-2 summary row with a 12px-wide rocker,
        /// the image starts at 4+32+12+8 = 56px from the cell's left edge.
        /// </summary>
        private void DrawHierarchyCell(object sender, DataGridViewCellPaintingEventArgs e, string sCollapseExpandRegKey)
        {
            e.Graphics.SetClip(e.CellBounds);
            // The parts PaintBackground(clip, true) names: Mono's leaves the selection background out.
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);

            // The clip is set again before custom drawing so every later DrawImage and DrawString
            // stays inside this cell.
            e.Graphics.SetClip(e.CellBounds);

            DataGridViewCell Cell = this.DataGridView[e.ColumnIndex, e.RowIndex];
            DataGridViewRow Row = DataGridView.Rows[e.RowIndex];
            DataRow DataRow = ((DataRowView)Row.DataBoundItem).Row;

            // The text colour follows the selection state so the name stays readable on the
            // selection background.
            Color cellTextColor = (e.State & DataGridViewElementStates.Selected) != 0
                ? e.CellStyle.SelectionForeColor
                : e.CellStyle.ForeColor;

            // cell_name grid
            this.SetGridNameCellLevel(e.RowIndex);

            // This is read after SetGridNameCellLevel has just set the padding, so it already
            // reflects the row's current level and summary flag.
            int padleft = Cell.Style.Padding.Left;
            Rectangle ImageRect = e.CellBounds;
            Rectangle imageClipRect = e.CellBounds;
            ImageRect.Offset(padleft, 0);
            imageClipRect.Offset(padleft, 0);

            // The row GUID names the registry value that holds this summary row's collapsed flag.
            string sRowGuid = GetRowGuid(Row);
            DataGridViewColumn colSummary = DataGridView.Columns[BaseDataSet.COL_SUMMARY];
            if (colSummary != null && colSummary.Index >= 0)
            {
                int nColSummary = colSummary.Index;
                // The summary flag is read from the DataRow at the grid column's index, which
                // again relies on grid and table columns sharing indexes.
                if (Globals.StringToBool(DataRow[nColSummary].ToString()))
                {
                    // A true registry value means collapsed, which is what MouseDownNameCol
                    // writes, so collapsed rows show ROCKER_EXPAND and expanded rows show
                    // ROCKER_COLLAPSE, the action a click will perform.
                    Image imgRocker =
                        ((Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid))
                            ? cysafen.Images.GetImageStatic(Images.ROCKER_EXPAND)
                            : cysafen.Images.GetImageStatic(Images.ROCKER_COLLAPSE)) as
                            Bitmap);
                    // The rocker's position comes from the same helper that MouseDownNameCol
                    // hit-tests against, so the drawn icon and the clickable area match.
                    Rectangle ImageRockerRect = GetCollapseExpandControlRect(Cell);
                    e.Graphics.DrawImage(imgRocker, ImageRockerRect);

                    // The rocker width plus an 8px gap must match the offset in GetImageRect, or
                    // image hit-testing for drag would drift from the drawn image.
                    ImageRect.Offset(imgRocker.Width + 8, 0);
                    imageClipRect.Offset(imgRocker.Width + 8, 0);
                }
            }

            DataGridViewColumn colImageName = DataGridView.Columns[BaseDataSet.COL_IMAGENAME];
            if (colImageName != null && colImageName.Index >= 0)
            {
                int nColImageName = colImageName.Index;
                Image img = cysafen.Images.GetImageStatic(DataRow[nColImageName] as string);
                if (img != null)
                {
                    // Images taller than the row are scaled down to the row height
                    // (aspect preserved); smaller images are drawn at their own size,
                    // centred vertically.
                    if (img.Height > ImageRect.Height)
                    {
                        // Worked example: a 32x16 image in a 22px row is taller, so Inflate(0,-1)
                        // shrinks the rect to 20px high and 1px lower, and the width becomes 20 x
                        // 2.0 = 40.
                        double aspect = (double)img.Width / img.Height;
                        ImageRect.Inflate(0, -1);
                        ImageRect.Width = (int)(ImageRect.Height * aspect);
                    }
                    else
                    {
                        ImageRect.Width = img.Width;
                        ImageRect.Height = img.Height;
                        // Centres a smaller image: a 16px image in a 22px cell is moved down
                        // (22-16)/2 = 3px.
                        ImageRect.Offset(0, (e.CellBounds.Height - ImageRect.Height) / 2);
                    }

                    e.Graphics.DrawImage(img, ImageRect);

                    // The text starts right after the drawn image width, with no extra gap.
                    imageClipRect.Offset(ImageRect.Width, 0);
                }
            }
            string sRowGuidText = GetRowGuid(Row);
            bool bGanttMiniMap = sRowGuidText == BaseDataSet.ROW_GUID_GANTT_MINIMAP;
            // While the mini-map is minimized, its row text is not drawn.
            if (!bGanttMiniMap || !GanttColumnHandler.MiniMapChrome.IsMinimized)
            {
            // The measured height is used to centre the text vertically, and as the height of the
            // name line in the multi-line layout.
            SizeF size = e.Graphics.MeasureString(e.Value.ToString(), e.CellStyle.Font);

            // NoWrap keeps the name on one line; anything past the clip rectangle is cut off
            // rather than wrapped.
            StringFormat format = new StringFormat
            {
                FormatFlags = StringFormatFlags.NoWrap
            };

            // Detail text is only fetched for the mini-map row; every other row takes the
            // single-line branch.
            string sOverflowText = bGanttMiniMap
                ? GanttColumnHandler.GetGanttMiniMapWindowText()
                : null;

            // Multi-line detail row: the name followed by smaller detail
            // lines, the whole block centred vertically in the cell.
            if (!string.IsNullOrEmpty(sOverflowText))
            {
                // The detail font is 72% of the cell font with a 6.5pt floor: a 12pt font gives
                // 8.64pt, a 9pt font gives 6.48pt and is raised to 6.5pt. The using block disposes
                // it after drawing.
                using (Font detailFont = new Font(
                    e.CellStyle.Font.FontFamily,
                    Math.Max(6.5f, e.CellStyle.Font.SizeInPoints * 0.72f)))
                {
                    string[] lines = sOverflowText.Split(new char[] { '\n' });
                    // Measuring "Ag" covers both ascender and descender, so it gives one full line
                    // height for the detail font.
                    float lineHeight = e.Graphics.MeasureString("Ag", detailFont).Height;
                    // Block height is name height, a 4px gap, then one line height per detail
                    // line. For a 120px cell, a 15px name and three 12px lines, total is 55 and
                    // the block is moved down (120-55)/2 = 32px.
                    float totalHeight = size.Height + 4f + lines.Length * lineHeight;
                    Rectangle clip = imageClipRect;
                    clip.Offset(0, (int)((clip.Height - totalHeight) / 2f));
                    e.Graphics.DrawString(
                        e.Value.ToString(),
                        e.CellStyle.Font,
                        new SolidBrush(cellTextColor),
                        clip,
                        format);
                    // Alpha 190 of 255 mutes the detail lines against the name while keeping the
                    // same hue.
                    using (Brush bodyBrush = new SolidBrush(Color.FromArgb(190, cellTextColor)))
                    {
                        // The detail lines start below the name line and the same 4px gap used in
                        // totalHeight, so the drawn block matches the centred height.
                        float y = clip.Top + size.Height + 4f;
                        foreach (string ln in lines)
                        {
                            e.Graphics.DrawString(ln, detailFont, bodyBrush, clip.Left, y, format);
                            y += lineHeight;
                        }
                    }
                }
            }
            else
            {
                // Single-line case: the text is centred vertically, for example a 15px string in a
                // 22px cell moves down 3px.
                imageClipRect.Offset(0, (imageClipRect.Height - (int)size.Height) / 2);
                e.Graphics.DrawString(
                    e.Value.ToString(),
                    e.CellStyle.Font,
                    new SolidBrush(cellTextColor),
                    imageClipRect,
                    format);
            }
            }

            // Handled is set even when the mini-map row's text was skipped, so the grid never
            // draws the default name text over this custom layout.
            e.Graphics.SetClip(e.ClipBounds);
            e.Handled = true;
        }

        /// <summary>
        /// Does not render HTML: after a normal background it draws the fixed text "Cannot draw
        /// images", centred vertically. Null or empty values and zero-sized cells return with
        /// Handled unset, so default painting applies. Any exception is swallowed, and if it
        /// happens before Handled is set the grid paints the cell itself.
        /// </summary>
        private void DrawHtmlCell(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                if (e == null || e.Value == null || string.IsNullOrEmpty(e.Value.ToString()))
                {
                    return;
                }

                string sValue = e.Value.ToString();
                Rectangle bounds = e.CellBounds;
                // A zero width or height cell has nothing to draw into, so painting is left to the
                // grid.
                if (e.CellBounds.Width == 0 || e.CellBounds.Height == 0)
                {
                    return;
                }

                e.Graphics.SetClip(e.CellBounds);
                e.PaintBackground(e.ClipBounds, true);

                e.Graphics.SetClip(e.CellBounds);

                string s = $"Cannot draw images";
                Rectangle rect = e.CellBounds;
                SizeF size = e.Graphics.MeasureString(s, e.CellStyle.Font);
                // Centres the one-line placeholder: the cell height minus the text height, halved.
                rect.Offset(0, (rect.Height - (int)size.Height) / 2);

                StringFormat format = new StringFormat
                {
                    FormatFlags = StringFormatFlags.NoWrap
                };
                e.Graphics.DrawString(s, e.CellStyle.Font, new SolidBrush(e.CellStyle.ForeColor), rect, format);

                e.Graphics.SetClip(e.ClipBounds);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Returns the rocker's clickable rectangle: the cell's display rectangle shifted by the
        /// left padding, sized to the ROCKER_EXPAND image and centred vertically. The expand
        /// image's size is used for either state.
        /// </summary>
        private Rectangle GetCollapseExpandControlRect(DataGridViewCell Cell)
        {
            Rectangle CellRect = Cell.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, false);

            Rectangle ImageRockerRect = CellRect;
            // The padding is what SetGridNameCellLevel last wrote, so the rocker moves right by
            // 16px for each hierarchy level.
            ImageRockerRect.Offset(Cell.Style.Padding.Left, 0);

            Bitmap imgRocker = cysafen.Images.GetImageStatic(Images.ROCKER_EXPAND) as Bitmap;
            ImageRockerRect.Width = imgRocker.Width;
            ImageRockerRect.Height = imgRocker.Height;
            ImageRockerRect.Offset(0, (CellRect.Height - ImageRockerRect.Height) / 2);
            return ImageRockerRect;
        }

        /// <summary>
        /// Rebuilds the image position that DrawHierarchyCell uses, for mouse hit-testing: the
        /// padding, then rocker width plus 8 for summary rows, then the image size centred
        /// vertically. When the row has no image, the rect keeps the cell's size from the shifted
        /// origin.
        /// </summary>
        private Rectangle GetImageRect(DataGridViewCell Cell)
        {
            Rectangle CellRect = Cell.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, false);

            Rectangle ImageRect = CellRect;
            ImageRect.Offset(Cell.Style.Padding.Left, 0);

            if (IsRowSummary(Cell.OwningRow))
            {
                Bitmap imgRocker = cysafen.Images.GetImageStatic(Images.ROCKER_EXPAND) as Bitmap;
                Rectangle ImageRockerRect = GetCollapseExpandControlRect(Cell);
                ImageRect.Offset(imgRocker.Width + 8, 0);
            }

            Image img = GetRowImage(Cell.OwningRow);
            if (img != null)
            {
                // The image's own size is used here with no scaling, so for images taller than the
                // row this rectangle is the unscaled size.
                ImageRect.Width = img.Width;
                ImageRect.Height = img.Height;
                ImageRect.Offset(0, (CellRect.Height - ImageRect.Height) / 2);
            }

            return ImageRect;
        }

        /// <summary>
        /// Sets the name cell padding from the row's level: Left = 4 + 16 x level and Right = 30,
        /// with 14 more on both sides for non-summary rows. A level-1 summary gets Left 20, Right
        /// 30; a level-1 leaf gets Left 34, Right 44. It does nothing unless the level, name and
        /// summary columns all exist and the row index is in range.
        /// </summary>
        public void SetGridNameCellLevel(int nRowIndex)
        {
            DataGridViewColumn colLevel = DataGridView.Columns[BaseDataSet.COL_LEVEL];
            DataGridViewColumn colName = DataGridView.Columns[BaseDataSet.COL_NAME];
            DataGridViewColumn colSummary = DataGridView.Columns[BaseDataSet.COL_SUMMARY];

            if (colLevel == null || colName == null || colSummary == null)
            {
                return;
            }

            int nColLevel = colLevel.Index;
            int nColName = colName.Index;
            int nColSummary = colSummary.Index;
            if (nColLevel < 0 || nColName < 0 || nColSummary < 0)
            {
                return;
            }

            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return;
            }
            DataGridViewCell NameCell = DataGridView.Rows[nRowIndex].Cells[nColName];
            // Level and summary flag come from the grid cells, converted by Globals.StringToLong
            // and StringToBool.
            int nLevel = Globals.StringToLong(DataGridView.Rows[nRowIndex].Cells[nColLevel].Value);
            bool bSummary = Globals.StringToBool(DataGridView.Rows[nRowIndex].Cells[nColSummary].Value);

            Padding paddingNameCell = new Padding(4 + nLevel * 16, 0, 30, 0);  // Left, Top, Right, Bottom
            if (!bSummary)
            {
                paddingNameCell = new Padding(paddingNameCell.Left + 14, paddingNameCell.Top, paddingNameCell.Right + 14, paddingNameCell.Bottom);
            }
            NameCell.Style.Padding = paddingNameCell;
        }

        /// <summary>
        /// Computes the same left offset as SetGridNameCellLevel without touching the cell, and
        /// returns 0 when a column is missing or the row is out of range. Both formulas must be
        /// changed together or callers will disagree with the drawn layout.
        /// </summary>
        public int GetHierarchyCellLeftOffset(int nRowIndex)
        {
            DataGridViewColumn colLevel = DataGridView.Columns[BaseDataSet.COL_LEVEL];
            DataGridViewColumn colName = DataGridView.Columns[BaseDataSet.COL_NAME];
            DataGridViewColumn colSummary = DataGridView.Columns[BaseDataSet.COL_SUMMARY];

            if (colLevel == null || colName == null || colSummary == null)
            {
                return 0;
            }

            int nColLevel = colLevel.Index;
            int nColName = colName.Index;
            int nColSummary = colSummary.Index;
            if (nColLevel < 0 || nColName < 0 || nColSummary < 0)
            {
                return 0;
            }

            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return 0;
            }
            _ = DataGridView.Rows[nRowIndex].Cells[nColName];
            int nLevel = Globals.StringToLong(DataGridView.Rows[nRowIndex].Cells[nColLevel].Value);
            bool bSummary = Globals.StringToBool(DataGridView.Rows[nRowIndex].Cells[nColSummary].Value);

            int left = 4 + nLevel * 16;
            if (!bSummary)
            {
                left += 14;
            }

            return left;
        }

        /// <summary>
        /// Background precedence: the mini-map row gets its fixed colours and stops; otherwise an
        /// explicit COL_ROWBKCOLOR value wins, then summary rows get LightSteelBlue, and other rows
        /// get WhiteSmoke or the alternate tint. Per-cell shading from ShadedCells is applied next
        /// and splitter columns last, so SlateGray splitters win over both.
        /// </summary>
        public void SetRowBkColor(int nRowIndex, DataGridViewAttributes DataGridViewAttributes, BaseDisplayOptions DisplayOptions)
        {
            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return;
            }

            // Without a COL_ROWBKCOLOR column the method leaves every row unstyled, including
            // summary and mini-map rows.
            if (DataGridView.Columns[BaseDataSet.COL_ROWBKCOLOR] == null)
            {
                return;
            }

            DataGridViewRow Row = DataGridView.Rows[nRowIndex];

            if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
            {
                Row.DefaultCellStyle.BackColor = GANTT_MINIMAP_BG;
                Row.DefaultCellStyle.ForeColor = GANTT_MINIMAP_TEXT;
                Row.DefaultCellStyle.SelectionBackColor = GANTT_MINIMAP_BG;
                Row.DefaultCellStyle.SelectionForeColor = GANTT_MINIMAP_TEXT;
                return;
            }

            bool atc = false;
            RecordsetGridDisplayOptions dso = DisplayOptions as RecordsetGridDisplayOptions;
            if (dso != null)
            {
                atc = dso.bAltRowColors;
            }

            bool hasRowColor = false;
            Color rowColor = Color.White;
            if (Row.Cells[BaseDataSet.COL_ROWBKCOLOR].Value != null)
            {
                string bkColor = Row.Cells[BaseDataSet.COL_ROWBKCOLOR].Value.ToString();
                // An empty string or "0" counts as no colour, so such rows fall through to the
                // summary and default rules.
                if (!string.IsNullOrEmpty(bkColor) && bkColor != "0")
                {
                    // A value StringToColor cannot parse becomes White, and it still counts as an
                    // explicit colour.
                    rowColor = Globals.StringToColor(bkColor, Color.White);
                    hasRowColor = true;
                }
            }

            if (IsRowSummary(Row) && !hasRowColor)
            {
                rowColor = Color.LightSteelBlue;

                int nLevel = GetRowLevel(Row);
                if (nLevel > 0)
                {
                    // Only top-level summaries keep full LightSteelBlue; every deeper level gets
                    // the same lightened shade, not a progressively lighter one.
                    rowColor = ControlPaint.LightLight(rowColor);
                }

                hasRowColor = true;
            }

            if (hasRowColor)
            {
                Row.DefaultCellStyle.BackColor = rowColor;
            }
            else
            {
                Color AltColor = Color.WhiteSmoke;
                // The alternate tint goes on odd Row.Index values only when bAltRowColors is set;
                // the index counts all rows, hidden ones included.
                if (atc && (Row.Index % 2 != 0))
                {
                    AltColor = Color.FromArgb(240, 240, 255);
                }

                Row.DefaultCellStyle.BackColor = AltColor;
            }

            for (int i = 0; i < Row.Cells.Count; i++)
            {
                // ShadedCells keys are "row,column" text, for example "5,3", and their values are
                // cast to int and read as ARGB colours.
                string sKey = nRowIndex.ToString() + "," + i.ToString();
                if (DataGridViewAttributes != null)
                {
                    if (DataGridViewAttributes.ShadedCells.ContainsKey(sKey))
                    {
                        Row.Cells[i].Style.BackColor = Color.FromArgb((int)DataGridViewAttributes.ShadedCells[sKey]);
                    }
                }
            }

            SetRowSplitterColumnShading(Row, DataGridViewAttributes);
        }

        /// <summary>
        /// Returns true with a height when a rule applies, and false (height left at the template
        /// default) otherwise. Rules in order: sentinel GUID rows get fixed heights; a positive
        /// COL_ROWHEIGHTMULT gives default x multiplier with a 4px floor; a Bitmap-typed column
        /// gives the tallest bitmap, at least the default, capped at 256. With a 22px default, a
        /// multiplier of 1.5 gives 33 and 0.1 gives 2, raised to 4.
        /// </summary>
        public bool GetRowHeight(DataTable GridDataTable, int nRowIndex, out int nRowHeight)
        {
            int nDefaultRowHeight = DataGridView.RowTemplate.Height;
            nRowHeight = nDefaultRowHeight;

            try
            {
                if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
                {
                    return false;
                }

                DataGridViewRow Row = DataGridView.Rows[nRowIndex];

                if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_MINIWIP)
                {
                    nRowHeight = MiniWipRowHeight;
                    return true;
                }

                if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_CLOCKEDINOUT)
                {
                    nRowHeight = ClockedInOutRowHeight;
                    return true;
                }

                if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_MINIRESALLOC)
                {
                    nRowHeight = MiniResAllocRowHeight;
                    return true;
                }

                if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
                {
                    nRowHeight = GanttColumnHandler.GanttMiniMapRowHeight;
                    return true;
                }

                DataRow DataRow = null;
                // The table row is taken at the grid row index, which relies on grid and table
                // rows being in the same order; a grid row past the table's end leaves DataRow
                // null.
                if (nRowIndex < GridDataTable.Rows.Count)
                {
                    DataRow = GridDataTable.Rows[nRowIndex];
                }

                BaseDataSet RecordSet = (new BaseDataSet(Program.GlobalVars)).GetRecordSetFromDataRow(DataRow);

                if (DataGridView.Columns[BaseDataSet.COL_ROWHEIGHTMULT] != null && Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value != null)
                {
                    double dMult = Globals.StringToDouble(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString());
                    if (dMult > 0)
                    {
                        int nHeight = (int)(nDefaultRowHeight * dMult);
                        nHeight = System.Math.Max(nHeight, 4);
                        nRowHeight = nHeight;
                        return true;
                    }
                }
                bool bHasBitmap = false;
                int nBitmapHeight = 0;
                foreach (DataColumn DataColumn in GridDataTable.Columns)
                {
                    bool bIsGantt = (GanttColumnHandler.GanttColumnIndex != -1) ?
                        GridDataTable.Columns.IndexOf(DataColumn) == GanttColumnHandler.GanttColumnIndex
                        :
                        false;

                    // The row-count guard keeps DataRow from being read when it was left null
                    // above.
                    if (DataColumn.DataType == typeof(Bitmap) && nRowIndex < GridDataTable.Rows.Count)
                    {
                        // Only non-null Bitmap values count, so a Bitmap column holding DBNull
                        // does not change the height.
                        if (DataRow[DataColumn.ColumnName] is Bitmap bitmap)
                        {
                            bHasBitmap = true;
                            nBitmapHeight = System.Math.Max(nBitmapHeight, bitmap.Height);
                        }
                    }
                }

                if (bHasBitmap)
                {
                    nRowHeight = System.Math.Max(nBitmapHeight, nDefaultRowHeight);
                    // A 300px bitmap yields 256; a 10px bitmap in a 22px-default grid yields 22.
                    nRowHeight = System.Math.Min(nRowHeight, 256);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
                nRowHeight = nDefaultRowHeight;
                return false;
            }
            return false;
        }

        /// <summary>
        /// The mini-map row gets 125% size in bold; otherwise a COL_ROWHEIGHTMULT above 1 scales
        /// the size, truncated to whole points, in bold, so 9pt x 1.5 = 13.5 becomes 13pt. A
        /// positive COL_ROWFONTSTYLE value is then cast to FontStyle flags and added to the current
        /// style, so 2 adds Italic. With no rule, the grid's own default font instance is returned.
        /// </summary>
        public Font GetRowFont(int nRowIndex)
        {
            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return DataGridView.DefaultCellStyle.Font;
            }

            DataGridViewRow Row = DataGridView.Rows[nRowIndex];
            Font DefFont = DataGridView.DefaultCellStyle.Font;
            if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
            {
                DefFont = new Font(
                    DefFont.FontFamily,
                    DefFont.SizeInPoints * 1.25f,
                    FontStyle.Bold);
            }
            else if (DataGridView.Columns[BaseDataSet.COL_ROWHEIGHTMULT] != null && Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value != null)
            {
                double dMult = Globals.StringToDouble(Row.Cells[BaseDataSet.COL_ROWHEIGHTMULT].Value.ToString());
                if (dMult > 1)
                {
                    double dSize = DefFont.SizeInPoints * dMult;
                    // The size is truncated with an int cast, so fractional point sizes from the
                    // multiplier are dropped.
                    DefFont = new Font(DefFont.FontFamily, (int)dSize, FontStyle.Bold);
                }
            }
            if (DataGridView.Columns[BaseDataSet.COL_ROWFONTSTYLE] != null)
            {
                if (Row.Cells[BaseDataSet.COL_ROWFONTSTYLE] != null && Row.Cells[BaseDataSet.COL_ROWFONTSTYLE].Value != null)
                {
                    int nStyle = Globals.StringToLong(Row.Cells[BaseDataSet.COL_ROWFONTSTYLE].Value.ToString());
                    if (nStyle > 0)
                    {
                        FontStyle FontStyle = (FontStyle)nStyle;
                        // The flags are OR-ed with the current style, so a style value can only
                        // add to the bold from the rules above, never remove it.
                        FontStyle |= DefFont.Style;
                        DefFont = new Font(DefFont.FontFamily, DefFont.Size, FontStyle);
                    }
                }
            }

            return DefFont;
        }

        /// <summary>
        /// The mini-map row always gets its fixed light text colour; otherwise a COL_ROWTEXTCOLOR
        /// cell holding a Color is used as is, a string is parsed with the grid's default fore
        /// colour as fallback, and anything else gives the default.
        /// </summary>
        public Color GetRowTextColor(int nRowIndex)
        {
            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return DataGridView.DefaultCellStyle.ForeColor;
            }

            DataGridViewRow Row = DataGridView.Rows[nRowIndex];
            _ = DataGridView.DefaultCellStyle.Font;
            if (GetRowGuid(Row) == BaseDataSet.ROW_GUID_GANTT_MINIMAP)
            {
                return GANTT_MINIMAP_TEXT;
            }

            if (DataGridView.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null &&
                Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR] != null &&
                Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value is Color)
            {
                return (Color)Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value;
            }
            if (DataGridView.Columns[BaseDataSet.COL_ROWTEXTCOLOR] != null &&
                Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR] != null &&
                Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value is string)
            {
                return cysafen.Globals.StringToColor((string)Row.Cells[BaseDataSet.COL_ROWTEXTCOLOR].Value, DataGridView.DefaultCellStyle.ForeColor);
            }

            return DataGridView.DefaultCellStyle.ForeColor;
        }

        /// <summary>
        /// SplitterColumns holds column indexes, and each matching cell in the row is painted
        /// SlateGray. A null or empty list does nothing.
        /// </summary>
        public void SetRowSplitterColumnShading(DataGridViewRow Row, DataGridViewAttributes DataGridViewAttributes)
        {
            if (DataGridViewAttributes == null)
            {
                return;
            }
            if (DataGridViewAttributes.SplitterColumns == null)
            {
                return;
            }
            if (DataGridViewAttributes.SplitterColumns.Count == 0)
            {
                return;
            }

            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                _ = DataGridView.Columns[i].HeaderText;
                // IndexOf is a linear search, so each column costs one pass over the splitter
                // list.
                if (DataGridViewAttributes.SplitterColumns.IndexOf(i) >= 0)
                {
                    Row.Cells[i].Style.BackColor = Color.SlateGray;
                }
            }
        }

        /// <summary>
        /// When the row's COL_SPLITTERROW value is true, every cell in the row is painted
        /// SlateGray; rows without the column or with a null value are left alone.
        /// </summary>
        public void SetSplitterRowShading(DataGridViewRow Row)
        {
            if (DataGridView.Columns[BaseDataSet.COL_SPLITTERROW] != null)
            {
                if (Row.Cells[BaseDataSet.COL_SPLITTERROW].Value != null)
                {
                    if (Globals.StringToBool(Row.Cells[BaseDataSet.COL_SPLITTERROW].Value.ToString()))
                    {
                        for (int i = 0; i < Row.Cells.Count; i++)
                        {
                            Row.Cells[i].Style.BackColor = Color.SlateGray;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null: a null row, a missing GUID column or a null cell value all give "",
        /// so callers compare with the sentinel constants directly.
        /// </summary>
        public string GetRowGuid(DataGridViewRow Row)
        {
            if (Row == null)
            {
                return "";
            }

            DataGridViewColumn colGuid = DataGridView.Columns[BaseDataSet.COL_GUID];
            if (colGuid != null && colGuid.Index >= 0)
            {
                int nColGuid = colGuid.Index;
                object sRowGuid = Row.Cells[nColGuid].Value;
                if (sRowGuid != null)
                {
                    return sRowGuid.ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Whether the given row index is the Gantt mini-map row.
        /// Used by st.dll to keep its own painting pipeline from drawing underneath the
        /// package's mini-map cell (drag/scroll/grid-line clutter).
        /// </summary>
        public bool IsGanttMiniMapRow(int nRowIndex)
        {
            if (nRowIndex < 0 || nRowIndex >= DataGridView.Rows.Count)
            {
                return false;
            }
            return GetRowGuid(DataGridView.Rows[nRowIndex]) == BaseDataSet.ROW_GUID_GANTT_MINIMAP;
        }

        /// <summary>
        /// True when the given column is the package's Gantt column (which hosts
        /// the mini-map row's content pane).
        /// </summary>
        public bool IsGanttColumn(int nColumnIndex)
        {
            return nColumnIndex >= 0 &&
                   GanttColumnHandler.GanttColumnIndex != -1 &&
                   nColumnIndex == GanttColumnHandler.GanttColumnIndex;
        }

        /// <summary>
        /// Erase the vertical grid lines that DataGridView drew in non-Gantt columns of
        /// the mini-map row.
        /// </summary>
        public void EraseGanttMiniMapNonGanttGridLines(Graphics g)
        {
            GanttColumnHandler.EraseGanttMiniMapNonGanttGridLines(g);
        }

        /// <summary>
        /// Returns the name cell's text, or "" for a null row or missing name column; a null cell
        /// value raises NullReferenceException from ToString.
        /// </summary>
        public string GetRowName(DataGridViewRow Row)
        {
            if (Row == null)
            {
                return "";
            }

            DataGridViewColumn colName = DataGridView.Columns[BaseDataSet.COL_NAME];
            if (colName != null && colName.Index >= 0)
            {
                int nColName = colName.Index;
                return Row.Cells[nColName].Value.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// A row counts as a summary only when the COL_SUMMARY column exists and its value converts
        /// to true through Globals.StringToBool.
        /// </summary>
        public bool IsRowSummary(DataGridViewRow DataGridViewRow)
        {
            if (DataGridViewRow == null)
            {
                return false;
            }

            DataGridViewColumn colSummary = DataGridView.Columns[BaseDataSet.COL_SUMMARY];
            if (colSummary != null && colSummary.Index >= 0)
            {
                int nColSummary = colSummary.Index;
                return Globals.StringToBool(DataGridViewRow.Cells[nColSummary].Value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception while reading the frozen flag is treated as not frozen.
        /// </summary>
        public bool IsRowFrozen(DataGridViewRow DataGridViewRow)
        {
            if (DataGridViewRow == null)
            {
                return false;
            }

            try
            {
                if (DataGridView.Columns[BaseDataSet.COL_FROZENROW] == null)
                {
                    return false;
                }
                return Globals.StringToBool(DataGridViewRow.Cells[BaseDataSet.COL_FROZENROW].Value);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Requires the COL_LEVEL column to exist and the cell to hold a value;
        /// CollapseExpandSummary uses this level to decide which rows are descendants.
        /// </summary>
        public int GetRowLevel(DataGridViewRow DataGridViewRow)
        {
            if (DataGridViewRow == null)
            {
                return 0;
            }

            int nColLevel = DataGridView.Columns[BaseDataSet.COL_LEVEL].Index;

            return Globals.StringToLong(DataGridViewRow.Cells[nColLevel].Value.ToString());
        }

        /// <summary>
        /// Looks the image up by the name stored in COL_IMAGENAME; a non-string value becomes null
        /// before the lookup.
        /// </summary>
        public Image GetRowImage(DataGridViewRow DataGridViewRow)
        {
            if (DataGridViewRow == null)
            {
                return null;
            }

            DataRow DataRow = ((DataRowView)DataGridViewRow.DataBoundItem).Row;
            if (DataRow == null)
            {
                return null;
            }

            DataGridViewColumn colImageName = DataGridView.Columns[BaseDataSet.COL_IMAGENAME];
            if (colImageName != null && colImageName.Index >= 0)
            {
                int nColImageName = colImageName.Index;
                Image img = cysafen.Images.GetImageStatic(DataRow[nColImageName] as string);
                if (img != null)
                {
                    return img;
                }
            }

            return null;
        }

        /// <summary>
        /// Names in HiddenColumns that match no grid column are skipped by HideColumn.
        /// </summary>
        public void HideGroupColumns(DataGridViewAttributes dgva)
        {
            foreach (string sCol in dgva.HiddenColumns)
            {
                HideColumn(sCol);
            }
        }

        private void HideColumn(string sColumn)
        {
            DataGridViewColumn col = DataGridView.Columns[sColumn];
            if (col != null)
            {
                col.Visible = false;
            }
        }

        /// <summary>
        /// Searches in Columns index order, not DisplayIndex, so after columns are reordered this
        /// may not be the leftmost column on screen.
        /// </summary>
        public DataGridViewColumn GetFirstVisibleColumn()
        {
            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                if (DataGridView.Columns[i].Visible)
                {
                    return DataGridView.Columns[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs grid column i with table column i by name and caption; this index pairing is what
        /// the rest of the class relies on. The table needs at least as many columns as the grid.
        /// </summary>
        public void SetGridColumnDataProperties(DataTable GridDataTable)
        {
            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                DataGridView.Columns[i].DataPropertyName = GridDataTable.Columns[i].ColumnName;
                DataGridView.Columns[i].HeaderText = GridDataTable.Columns[i].Caption;
            }
        }

        /// <summary>
        /// Per column, in order: decode header tags, apply the GridColumn's format, alignment and
        /// read-only flag, then the dgva overrides keyed by decoded header text, splitter and
        /// ellipsis sizing, and finally turn off sorting. Because the dgva settings come later,
        /// they win over the GridColumn ones.
        /// </summary>
        public void SetGridColumnAttributes(DataTable GridDataTable, DataGridViewAttributes dgva, GridColumns Columns)
        {
            if (Columns == null)
            {
                Columns = new GridColumns();
            }

            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                DataGridViewColumn column = DataGridView.Columns[i];
                // The tags are turned back into characters, for example "Start TAG-SLASH End"
                // becomes "Start / End" and TAG-CRLF becomes a line break.
                column.HeaderText = column.HeaderText.Replace("TAG-CRLF", "\r\n");
                column.HeaderText = column.HeaderText.Replace("TAG-SLASH", "/");
                // The decoded header is captured before splitter columns blank it, so the override
                // lookups below still use the real header text.
                string sHeaderText = column.HeaderText;

                GridColumn GridColumn = GetGridColumnObject(GridDataTable, i);
                if (GridColumn != null)
                {
                    if (!string.IsNullOrEmpty(GridColumn.sColmFmt))
                    {
                        column.DefaultCellStyle.Format = GridColumn.sColmFmt;
                    }
                    // 1 centres and 2 right-aligns; any other value keeps the column's existing
                    // alignment.
                    switch (GridColumn.HAlign)
                    {
                        case 1:
                            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            break;
                        case 2:
                            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            break;

                    }

                    switch (GridColumn.HAlignHeader)
                    {
                        case 1:
                            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            break;
                        case 2:
                            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                            break;

                    }

                    if (GridColumn.bReadOnly)
                    {
                        column.ReadOnly = true;
                    }
                }

                // Only the key's presence matters: any ColAlign entry right-aligns the column
                // whatever its value.
                if (dgva.ColAlign.ContainsKey(sHeaderText))
                {
                    column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                }
                if (dgva.ColFmt.ContainsKey(sHeaderText))
                {
                    column.DefaultCellStyle.Format = dgva.ColFmt[sHeaderText];
                }
                if (dgva.FrozenColumns.IndexOf(sHeaderText) >= 0)
                {
                    column.Frozen = true;
                }
                // Splitter columns are matched by column index, while the other dgva lists are
                // matched by header text.
                if (dgva.SplitterColumns.IndexOf(i) >= 0)
                {
                    column.HeaderText = "";
                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    column.MinimumWidth = 4; // Mono throws (.NET clamps) below the default minimum of 5
                    column.Width = 4;
                    column.Resizable = DataGridViewTriState.False;
                    column.HeaderCell.Style.BackColor = Color.SlateGray;
                    column.DefaultCellStyle.BackColor = Color.SlateGray;
                }
                if (dgva.EllipsisColumns.IndexOf(sHeaderText) >= 0)
                {
                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    column.Width = 60;
                    column.Resizable = DataGridViewTriState.True;
                }
                // Clicking a header never re-sorts the grid; the sort indicator only comes from
                // SetupSortedColumnGlyph.
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Returns null when the table is null or has no column at this index, otherwise whatever
        /// BaseDataSet.GetDataTableGridColumn finds on that DataColumn.
        /// </summary>
        private GridColumn GetGridColumnObject(DataTable GridDataTable, int idxColumn)
        {
            if (GridDataTable == null || GridDataTable.Columns.Count <= idxColumn)
            {
                return null;
            }

            DataColumn DataColumn = GridDataTable.Columns[idxColumn];
            if (DataColumn == null)
            {
                return null;
            }

            return BaseDataSet.GetDataTableGridColumn(DataColumn);
        }

        private void SetGridColumnObject(DataTable GridDataTable, GridColumn GridColumn, int idxColumn)
        {
            if (GridDataTable == null || GridDataTable.Columns.Count <= idxColumn)
            {
                return;
            }

            DataColumn DataColumn = GridDataTable.Columns[idxColumn];
            if (DataColumn == null)
            {
                return;
            }

            // The GridColumn object itself is the key, with an empty value; the property
            // collection is a Hashtable, so adding the same object twice throws ArgumentException.
            DataColumn.ExtendedProperties.Add(GridColumn, "");
        }

        /// <summary>
        /// Handle clicks in grid cells
        /// All DataGridmanager grids support collapsing/expanding summary rows
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sCollapseExpandRegKey"></param>
        public bool MouseDown(object sender, System.Windows.Forms.MouseEventArgs e, string sCollapseExpandRegKey)
        {
            // Both flags and the drag box are cleared on every press, so a drag can only start
            // from this press's position and target.
            bMouseDownInCollapseExpand = false;
            bMouseDownInImage = false;
            rMouseDownDragBox = Rectangle.Empty;
            // Dispatch order: the mini-map chrome gets the click first, then the Gantt column,
            // then ordinary cells. True is returned only when the click was consumed by the
            // chrome, the Gantt column or a rocker toggle.
            DataGridView.HitTestInfo HitTest = DataGridView.HitTest(e.X, e.Y);
            DataGridViewHitTestType HitTestType = HitTest.Type;
            System.Windows.Forms.MouseButtons MouseButton = e.Button;

            // Allow the package's own mini-map chrome to claim the click on the minimize
            // chip or resize strip first, before the Gantt drag handler runs.
            if (HitTest.RowIndex >= 0 && GanttColumnHandler.MouseDownMiniMapChrome(e, HitTest.RowIndex))
            {
                return true;
            }

            if (HitTest.ColumnIndex == GanttColumnHandler.GanttColumnIndex &&
                GanttColumnHandler.GanttColumnIndex != -1)
            {
                GanttColumnHandler.MouseDown(e);
                return true;
            }

            if (HitTest.RowIndex >= 0 && HitTest.ColumnIndex >= 0)
            {
                DataTable GridDataTable = GetDataTable(DataGridView);
                DataGridViewColumn DataGridViewColumn = DataGridView.Columns[HitTest.ColumnIndex];
                DataGridViewRow DataGridRow = DataGridView.Rows[HitTest.RowIndex];
                DataGridViewCell DataGridCell = DataGridView[HitTest.ColumnIndex, HitTest.RowIndex];
                DataGridViewColumn colNameHit = DataGridView.Columns[BaseDataSet.COL_NAME];
                GridColumn GridColumn = FindStGridColumn(GridDataTable, DataGridViewColumn);
                string sRecordId = GetRecordId(HitTest.RowIndex);
                bool bSummary = IsRowSummary(DataGridRow);
                bool bColName = colNameHit != null && HitTest.ColumnIndex == colNameHit.Index;

                // either double click animation or drag
                Size dragSize = SystemInformation.DragSize;
                // The drag box is centred on the press: a 4x4 DragSize at (100,50) gives the
                // rectangle (98,48,4,4).
                rMouseDownDragBox = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);

                if (bColName)
                {
                    if (bSummary)
                    {
                        // Expand/Collapse
                        if (MouseDownNameCol(sender, e, DataGridCell, sCollapseExpandRegKey))
                        {
                            return true;
                        }
                    }
                    Rectangle ImageRect = GetImageRect(DataGridCell);

                    // Add an 4 pixel margin around the actual image.
                    ImageRect.Inflate(4, 4);

                    // Determine whether the MouseDown event occurred within the image rectangle.
                    if (ImageRect.Contains(e.Location))
                    {
                        bMouseDownInImage = true;
                    }
                }

                // The column's configured function is called by name on the main form with ("",
                // record table from the column's sDbColumn, row GUID). The wait cursor is set here
                // and not reset, and false is still returned.
                if (GridColumn != null && !string.IsNullOrEmpty(GridColumn.sCellClickFunction))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    string sRecordTable = BaseDataSet.TableOnlyFromFullColumn(GridColumn.sDbColumn);
                    object[] args = { "", sRecordTable, sRecordId };
                    Globals.InvokeMethod(Form1.MainForm, GridColumn.sCellClickFunction, args);
                }
            }

            return false;
        }

        /// <summary>
        /// Set when a plain click toggled a rocker.
        /// </summary>
        private bool bMouseDownInCollapseExpand = false;
        /// <summary>
        /// Set by MouseDown when the press landed within 4px of the row image; MouseMove uses it to
        /// decide whether moving the mouse starts a row drag.
        /// </summary>
        private bool bMouseDownInImage = false;

        /// <summary>
        /// Handle mouse move requests over DataGridmanager grids
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sCollapseExpandRegKey"></param>
        public bool MouseMove(object sender, System.Windows.Forms.MouseEventArgs e, string sCollapseExpandRegKey)
        {
            // The same dispatch order as MouseDown: mini-map chrome resize, then the Gantt column,
            // then ordinary cells.
            DataGridView.HitTestInfo HitTest = DataGridView.HitTest(e.X, e.Y);
            DataGridViewHitTestType HitTestType = HitTest.Type;
            bool bButton = (e.Button & MouseButtons.Left) == MouseButtons.Left;

            // Drive drag-resize of the mini-map content pane first.
            if (HitTest.RowIndex >= 0 && GanttColumnHandler.MouseMoveMiniMapChrome(e.Location, HitTest.RowIndex))
            {
                return true;
            }
            if (HitTest.ColumnIndex == GanttColumnHandler.GanttColumnIndex && GanttColumnHandler.GanttColumnIndex != -1)
            {
                GanttColumnHandler.MouseMove(e);
                return true;
            }

            // Moving anywhere outside the Gantt column hides the Gantt tooltips, so they do not
            // linger over other columns.
            GanttColumnHandler.HideAllTooltips();

            if (HitTest.RowIndex >= 0 && HitTest.ColumnIndex >= 0)
            {
                DataGridViewRow Row = DataGridView.Rows[HitTest.RowIndex];
                DataGridViewCell Cell = DataGridView[HitTest.ColumnIndex, HitTest.RowIndex];
                DataGridViewColumn colName = DataGridView.Columns[BaseDataSet.COL_NAME];
                bool bSummary = IsRowSummary(Row);
                bool bColName = colName != null && HitTest.ColumnIndex == colName.Index;

                if (bButton)
                {
                    // Drag: start dragging the row once the mouse leaves the drag box
                    // after a mouse down on the row image. The row is handled in DragDrop.
                    if (rMouseDownDragBox != Rectangle.Empty &&
                        !rMouseDownDragBox.Contains(e.X, e.Y) &&
                        bMouseDownInImage)
                    {
                        // DoDragDrop runs a modal drag loop until the drop or cancel, carrying the
                        // row object with a Move effect; DragDrop reads it back as a
                        // DataGridViewRow.
                        DataGridView.DoDragDrop(Row, DragDropEffects.Move);
                    }
                }
            }
            return false;
        }

        public void DragOver(object sender, DragEventArgs e)
        {
            // Move is set before the checks, so every position over the grid accepts the drag; the
            // Gantt handler gets its own DragOver only for its column or while the mini-map row
            // height is being dragged.
            e.Effect = DragDropEffects.Move;
            // DragEventArgs coordinates are in screen space, so they are converted to client space
            // before hit-testing.
            Point clientPoint = DataGridView.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo HitTest = DataGridView.HitTest(clientPoint.X, clientPoint.Y);
            if (HitTest.ColumnIndex == GanttColumnHandler.GanttColumnIndex &&
                GanttColumnHandler.GanttColumnIndex != -1 ||
                GanttColumnHandler.IsMiniMapRowHeightDragging)
            {
                GanttColumnHandler.DragOver(e);
                return;
            }
        }

        /// <summary>
        /// Drag Drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DragDrop(object sender, DragEventArgs e)
        {
            Point clientPoint = DataGridView.PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo HitTest = DataGridView.HitTest(clientPoint.X, clientPoint.Y);
            bool bDragMove = e.Effect == DragDropEffects.Move;
            DataGridViewRow dataGridRowDrag = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;

            // While the mini-map row height is being dragged the drop always goes to the Gantt
            // handler, wherever the pointer is.
            if (HitTest.ColumnIndex == GanttColumnHandler.GanttColumnIndex && GanttColumnHandler.GanttColumnIndex != -1 ||
                GanttColumnHandler.IsMiniMapRowHeightDragging)
            {
                GanttColumnHandler.DragDrop(e);
                return;
            }

            if (HitTest.RowIndex >= 0 && HitTest.ColumnIndex >= 0)
            {
                DataGridViewRow DataGridRowDrop = DataGridView.Rows[HitTest.RowIndex];
                DataGridViewCell DataGridCell = DataGridView[HitTest.ColumnIndex, HitTest.RowIndex];
                DataGridViewColumn colNameDrag = DataGridView.Columns[BaseDataSet.COL_NAME];
                bool bSummary = IsRowSummary(DataGridRowDrop);
                bool bColName = colNameDrag != null && HitTest.ColumnIndex == colNameDrag.Index;

                // For a row dropped on a cell, the names and GUIDs of both rows are shown in a
                // message box; no row or data is moved.
                if (bDragMove &&
                    dataGridRowDrag != null)
                {
                    // Drag guid
                    string sDragGuid = GetRowGuid(dataGridRowDrag);
                    string sDropGuid = GetRowGuid(DataGridRowDrop);
                    string sDragName = GetRowName(dataGridRowDrag);
                    string sDropName = GetRowName(DataGridRowDrop);
                    _ = MessageBox.Show("Drag and drop rows:\r\n\r\n"
                        + "Drag row:\r\n    " + sDragName + "\r\n    " + sDragGuid + "\r\n\r\n"
                        + "Drop row:\r\n    " + sDropName + "\r\n    " + sDropGuid
                        );
                }

            }
        }

        public void GiveFeedback(GiveFeedbackEventArgs e)
        {
            // Forwarded only while a Gantt column index is set and is still within the grid's
            // column count.
            if (GanttColumnHandler.GanttColumnIndex >= 0 &&
                GanttColumnHandler.GanttColumnIndex < DataGridView.ColumnCount)
            {
                GanttColumnHandler.GiveFeedback(e);
                return;
            }
        }

        public void RowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            // The same guard as GiveFeedback, so post-paint overlays run only when a Gantt column
            // is present.
            if (GanttColumnHandler.GanttColumnIndex >= 0 &&
                GanttColumnHandler.GanttColumnIndex < DataGridView.ColumnCount)
            {
                GanttColumnHandler.RowPostPaint(e);
            }
        }

        /// <summary>
        /// Route keyboard input on the mini-map row into the package's mini-map logic.
        /// Returns false when the key event isn't on the mini-map row so st.dll can fall
        /// through to its own navigation handling.
        /// </summary>
        public bool MiniMapKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // Keys go to the mini-map logic only when the current cell is the Gantt cell of the
            // mini-map row; otherwise false lets the caller handle them.
            DataGridViewCell cur = DataGridView.CurrentCell;
            if (cur == null || cur.ColumnIndex != GanttColumnHandler.GanttColumnIndex)
            {
                return false;
            }
            if (!IsGanttMiniMapRow(cur.RowIndex))
            {
                return false;
            }
            return GanttColumnHandler.MiniMapKeyDown(e, cur.RowIndex);
        }

        /// <summary>
        /// Stop keyboard auto-repeat when the user lifts the arrow key.
        /// </summary>
        public bool MiniMapKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            return GanttColumnHandler.MiniMapKeyUp(e);
        }

        /// <summary>
        /// Release selection repeat. Called on focus/click leaving the grid so the timer
        /// can't keep nudging after the user has switched context.
        /// </summary>
        public void StopMiniMapNudge()
        {
            // A synthetic Left key-up is passed so the existing key-up path stops the repeat.
            GanttColumnHandler.MiniMapKeyUp(new System.Windows.Forms.KeyEventArgs(Keys.Left));
        }

        /// <summary>
        /// Returns true when the click lands within 4px around the rocker. Alt+click sets every
        /// summary row to the opposite of this row's stored state. A plain click flips only this
        /// row, writing "1" for collapsed or deleting the value for expanded, then hides or shows
        /// its descendants.
        /// </summary>
        private bool MouseDownNameCol(object sender, System.Windows.Forms.MouseEventArgs e, DataGridViewCell Cell, string sCollapseExpandRegKey)
        {
            _ = Cell.DataGridView.GetCellDisplayRectangle(Cell.ColumnIndex, Cell.RowIndex, false);
            Rectangle ImageRockerRect = GetCollapseExpandControlRect(Cell);
            DataGridViewRow Row = DataGridView.Rows[Cell.RowIndex];
            string sRowGuid = GetRowGuid(Row);

            ImageRockerRect.Inflate(4, 4);

            if (ImageRockerRect.Contains(e.Location))
            {
                // A missing registry value reads as false, so a row with no stored value counts as
                // expanded.
                bool bCollapsed = Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid));
                if (Control.ModifierKeys.HasFlag(Keys.Alt))
                {
                    CollapseExpandAllSummaryRows(!bCollapsed, sCollapseExpandRegKey);
                }
                else
                {
                    bMouseDownInCollapseExpand = true;
                    if (bCollapsed)
                    {
                        Globals.DeleteRegValue(sCollapseExpandRegKey, sRowGuid);
                    }
                    else
                    {
                        Globals.SetRegKey(sCollapseExpandRegKey, sRowGuid, "1");
                    }
                    CollapseExpandSummary(Row, !bCollapsed, Row.Index, out int nLastRowIndex);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reapplies stored collapsed states, for example after the grid is reloaded. Only rows
        /// whose registry value is true are collapsed, and expanded rows are not made visible here.
        /// After a collapse, i jumps to the last hidden descendant so nested summaries inside it
        /// are skipped: a collapsed row 0 with children 1-3 sets i to 3, and the loop resumes at 4.
        /// </summary>
        public void CollapseExpandSummaryRows(string sCollapseExpandRegKey)
        {
            for (int i = 0; i < DataGridView.Rows.Count; i++)
            {
                DataGridViewRow Row = DataGridView.Rows[i];
                string sRowGuid = GetRowGuid(Row);
                string sRowName = GetRowName(Row);
                if (IsRowSummary(Row) && Globals.StringToBool(Globals.GetRegKey(sCollapseExpandRegKey, sRowGuid)))
                {
                    CollapseExpandSummary(Row, true, i, out int nLastRowIndex);
                    i = nLastRowIndex;
                }
            }
        }

        /// <summary>
        /// Writes or deletes the stored value for every summary row and applies it. Descendants are
        /// not skipped, so nested summaries get the same state and their children are set twice to
        /// the same visibility.
        /// </summary>
        public void CollapseExpandAllSummaryRows(bool bCollapse, string sCollapseExpandRegKey)
        {
            for (int i = 0; i < DataGridView.Rows.Count; i++)
            {
                DataGridViewRow Row = DataGridView.Rows[i];
                string sRowGuid = GetRowGuid(Row);
                string sRowName = GetRowName(Row);
                if (IsRowSummary(Row))
                {
                    if (bCollapse)
                    {
                        Globals.SetRegKey(sCollapseExpandRegKey, sRowGuid, "1");
                    }
                    else
                    {
                        Globals.DeleteRegValue(sCollapseExpandRegKey, sRowGuid);
                    }
                    CollapseExpandSummary(Row, bCollapse, i, out int nLastRowIndex);
                }
            }
        }

        /// <summary>
        /// Descendants are the rows after this one with a level greater than its own, up to the
        /// first row at the same or a lower level. All of them are hidden on collapse, or shown on
        /// expand, including rows under nested collapsed summaries. nLastRowIndex ends at the last
        /// descendant, or stays at start+1 when there are none or the row is not a summary.
        /// </summary>
        public void CollapseExpandSummary(DataGridViewRow Row, bool bCollapse, int nStartRowIndex, out int nLastRowIndex)
        {
            nLastRowIndex = nStartRowIndex + 1;
            string sRowGuid = GetRowGuid(Row);
            string sRowName = GetRowName(Row);
            int nRowLevel = GetRowLevel(Row);

            if (!IsRowSummary(Row))
            {
                return;
            }

            for (int i = Row.Index + 1; i < DataGridView.RowCount; i++)
            {
                DataGridViewRow ChildRow = DataGridView.Rows[i];
                if (GetRowLevel(ChildRow) <= nRowLevel)
                {
                    break;
                }
                // Attempt to resolve "changes in the currency manager are blocked" by this method
                CurrencyManager currencyManager = (CurrencyManager)DataGridView.BindingContext[DataGridView.DataSource];
                // The WinForms grid refuses to hide the row at the binding position, so binding is
                // suspended around each visibility change.
                currencyManager.SuspendBinding();
                ChildRow.Visible = !bCollapse;
                currencyManager.ResumeBinding();
                nLastRowIndex = i;
            }
        }

        /// <summary>
        /// Only the leading run of rows flagged frozen is frozen. Once any row is not frozen, every
        /// later row is unfrozen even if flagged, so flags T, T, F, T freeze rows 0 and 1 only,
        /// since grid frozen rows must sit at the top.
        /// </summary>
        public void SetFrozenRows()
        {
            bool bFreeze = true;
            for (int i = 0; i < DataGridView.Rows.Count; i++)
            {
                DataGridViewRow Row = DataGridView.Rows[i];
                string sRowGuid = GetRowGuid(Row);
                string sRowName = GetRowName(Row);
                bool bFrozenRow = bFreeze && IsRowFrozen(Row);
                if (!bFrozenRow)
                {
                    bFreeze = false;
                }
                Row.Frozen = bFrozenRow;
            }
        }

        /// <summary>
        /// No validation is done here, so every edit is accepted as entered.
        /// </summary>
        public void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {

        }

        /// <summary>
        /// Only reports why an edited cell cannot be saved: the error text is cleared, then set
        /// when the row has no record or the column has no GridColumn. bRefreshGrid is false on
        /// every path here.
        /// </summary>
        public void DataGridView_CellValueChanged(DataTable GridDataTable, object sender, DataGridViewCellEventArgs e, out bool bRefreshGrid)
        {
            // Default to no refresh of the grid needed
            bRefreshGrid = false;

            // The row must exist in both the grid and the bound table, since both are indexed by
            // the same row number below.
            if (e.RowIndex < 0 || e.RowIndex >= DataGridView.Rows.Count || e.RowIndex >= GridDataTable.Rows.Count)
            {
                return;
            }
            if (DataGridView.Rows[e.RowIndex] == null)
            {
                return;
            }
            DataColumn GridDataColumn = GridDataTable.Columns[e.ColumnIndex];
            DataRow GridDataRow = GridDataTable.Rows[e.RowIndex];
            _ = GridDataRow[e.ColumnIndex];
            DataGridViewCell DataGridViewCell = DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (GridDataRow == null || GridDataColumn == null || DataGridViewCell == null)
            {
                return;
            }

            DataGridViewCell.ErrorText = string.Empty;

            BaseDataSet DataSet = new BaseDataSet(Program.GlobalVars);
            BaseDataSet RecordSet = DataSet.GetRecordSetFromDataRow(GridDataRow);

            if (RecordSet == null)
            {
                DataGridViewCell.ErrorText = "No database record exists for this row. Values cannot be updated.";
                return;
            }
            GridColumn GridColumn = GetGridColumnObject(GridDataTable, e.ColumnIndex);
            if (GridColumn == null)
            {
                DataGridViewCell.ErrorText = "No database value exists for this cell. Values cannot be updated.";
                return;
            }
        }

        /// <summary>
        /// No parsing is done, so the grid's default conversion applies.
        /// </summary>
        public void DataGridView_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {

        }

        public void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // The error text shows the exception message, a fixed notice and the editor's current
            // text; EditingControl?.Text gives null when no editor is open, which concatenates as
            // empty.
            DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message + "\r\n\r\n"
                + "No changes were made because the entry was invalid. \r\n\r\n"
                + "Value entered: " + DataGridView.EditingControl?.Text;
            e.Cancel = false;
        }

        public void ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
        }

        /// <summary>
        /// Scrolls only as much as needed. A row above the view becomes the first shown; a row
        /// below it becomes the last shown, so with first row 10 and 15 rows displayed, row 30 sets
        /// the first row to 16. Rows already in view cause no scroll, and any exception is ignored.
        /// </summary>
        public void EnsureVisibleRow(int nRow)
        {
            try
            {
                if (nRow >= 0 && nRow < DataGridView.RowCount)
                {
                    int nNumDisplayedRows = DataGridView.DisplayedRowCount(false);
                    int nFirstVisible = DataGridView.FirstDisplayedScrollingRowIndex;
                    if (nRow < nFirstVisible)
                    {
                        DataGridView.FirstDisplayedScrollingRowIndex = nRow;
                    }
                    else if (nRow >= nFirstVisible + nNumDisplayedRows)
                    {
                        DataGridView.FirstDisplayedScrollingRowIndex = nRow - nNumDisplayedRows + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Clears the whole selection before selecting the found row; an unknown id leaves the
        /// selection untouched.
        /// </summary>
        public void SelectRowByRecordId(string sRecordId)
        {
            DataGridViewRow Row = GetRowByRecordId(sRecordId);
            if (Row == null)
            {
                return;
            }
            EnsureVisibleRow(Row.Index);
            DataGridView.ClearSelection();
            Row.Selected = true;
        }

        /// <summary>
        /// Reads the column named "GUID" directly and returns "" for an out-of-range row or a null
        /// value.
        /// </summary>
        public string GetRecordId(int nRow)
        {
            if (nRow < 0 || nRow >= DataGridView.Rows.Count)
            {
                return "";
            }
            DataGridViewRow DataGridViewRow = DataGridView.Rows[nRow];

            if (DataGridViewRow == null)
            {
                return "";
            }
            if (DataGridViewRow.Cells["GUID"].Value == null)
            {
                return "";
            }

            return DataGridViewRow.Cells["GUID"].Value.ToString();
        }

        /// <summary>
        /// The comparison ignores case, and the first row in Rows order whose GUID matches is
        /// returned.
        /// </summary>
        public DataGridViewRow GetRowByRecordId(string sRecordId)
        {
            foreach (DataGridViewRow Row in DataGridView.Rows)
            {
                if (string.Compare(sRecordId, Row.Cells["GUID"].Value.ToString(), true) == 0)
                {
                    return Row;
                }
            }
            return null;
        }

        /// <summary>
        /// -1 means no row carries the id.
        /// </summary>
        public int GetRowIndex(string sRecordId)
        {
            DataGridViewRow Row = GetRowByRecordId(sRecordId);
            return Row != null ? Row.Index : -1;
        }

        /// <summary>
        /// Try to return the DataTable containing the dataset for this grid.
        /// When the DataGridView doesn't have the DataSource property set,
        /// the table of the first row's DataBoundItem is used.
        /// </summary>
        public DataTable GetDataTable(DataGridView DataGridView)
        {
            // When DataSource is not a DataTable (for example a DataView or binding source), the
            // table is taken from the first row's bound DataRowView; an empty grid gives null.
            if (DataGridView.DataSource is DataTable DataTableSource)
            {
                return DataTableSource;
            }
            if (DataGridView.Rows.Count == 0)
            {
                return null;
            }
            DataRow DataRow = ((DataRowView)DataGridView.Rows[0].DataBoundItem).Row;
            if (DataRow == null)
            {
                return null;
            }
            return DataRow.Table;
        }

        /// <summary>
        /// Returns the row's index in DataTable.Rows, -1 when no row matches, and 0 when no table
        /// can be found.
        /// </summary>
        public int GetRowIndexById(string sGuid)
        {
            DataTable DataTable = GetDataTable(DataGridView);
            if (DataTable == null || DataTable.Rows == null)
            {
                return 0;
            }

            // Single quotes are doubled for the filter syntax, so abc'd becomes GUID = 'abc''d'.
            DataRow[] params_row = DataTable.Select("GUID = '" + (sGuid ?? "").Replace("'", "''") + "'");
            if (params_row == null || params_row.Length == 0)
            {
                return -1;
            }
            return DataTable.Rows.IndexOf(params_row[0]);
        }

        public void SelectRecordsById(List<string> Ids)
        {
            if (Ids == null)
            {
                return;
            }
            // Only the first id clears the selection; later ids add to it.
            for (int i = 0; i < Ids.Count; i++)
            {
                string sGuid = Ids[i];
                SelectRecordById(sGuid, i == 0);
            }
        }

        /// <summary>
        /// First looks for a row with this GUID and uses its table index as the grid row index.
        /// Failing that, it scans every cell holding a RecordSetListValue from the last row upward
        /// and selects each cell whose list contains the record, so several cells can end up
        /// selected.
        /// </summary>
        public void SelectRecordById(string sGuid, bool bClearSelection = true)
        {
            if (string.IsNullOrEmpty(sGuid))
            {
                return;
            }

            DataTable DataTable = GetDataTable(DataGridView);
            if (DataTable == null || DataTable.Rows == null)
            {
                return;
            }

            if (bClearSelection)
            {
                DataGridView.ClearSelection();
            }

            // This table should always have record IDs...

            int idxRow = GetRowIndexById(sGuid);
            if (idxRow >= 0 && idxRow < DataGridView.Rows.Count)
            {
                DataGridView.Rows[idxRow].Selected = true;
                EnsureVisibleRow(DataGridView.Rows[idxRow].Index);
                return;
            }

            // For records stored in RecordSetListValue, look for them...
            for (int row = DataTable.Rows.Count - 1; row >= 0; row--)
            {
                for (int column = 0; column < DataTable.Columns.Count; column++)
                {
                    object value = DataTable.Rows[row][column];

                    if (value is RecordSetListValue)
                    {
                        RecordSetListValue recordsetList = value as RecordSetListValue;
                        for (int cr = 0; cr < recordsetList.Recordsets.Count; cr++)
                        {
                            BaseDataSet recordset = (BaseDataSet)recordsetList.Recordsets[cr];
                            if (sGuid == recordset.GetGUID())
                            {
                                DataGridView.Rows[row].Cells[column].Selected = true;
                                EnsureVisibleRow(DataGridView.Rows[row].Index);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring search over visible columns; a row is selected on its first
        /// matching cell and all others are deselected. An empty search text deselects every row,
        /// and errors are shown in a message box.
        /// </summary>
        public void SearchAndSelect(DataGridView DataGridView, string sText)
        {
            if (DataGridView == null)
            {
                return;
            }
            try
            {
                foreach (DataGridViewRow DataGridViewRow in DataGridView.Rows)
                {
                    DataGridViewRow.Selected = false;
                    foreach (DataGridViewCell DataGridViewCell in DataGridViewRow.Cells)
                    {
                        if (DataGridView.Columns[DataGridViewCell.ColumnIndex].Visible
                            && DataGridViewCell != null
                            && DataGridViewCell.Value != null
                            && sText.Length > 0
                            && DataGridViewCell.Value.ToString().ToLower().IndexOf(sText.ToLower()) >= 0)
                        {
                            DataGridViewRow.Selected = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Maps a grid column to the GridColumn on the table column at the same Index (not
        /// DisplayIndex), or null when either argument is null or the index is out of range.
        /// </summary>
        public GridColumn FindStGridColumn(DataTable GridDataTable, DataGridViewColumn FindDataGridViewColumn)
        {
            if (GridDataTable == null)
            {
                return null;
            }
            if (FindDataGridViewColumn == null)
            {
                return null;
            }

            int nColumn = FindDataGridViewColumn.Index;
            if (nColumn < 0 || nColumn >= GridDataTable.Columns.Count)
            {
                return null;
            }

            DataColumn DataColumn = GridDataTable.Columns[nColumn];
            if (DataColumn == null)
            {
                return null;
            }

            GridColumn GridColumn = BaseDataSet.GetDataTableGridColumn(DataColumn);
            if (GridColumn != null)
            {
                return GridColumn;
            }

            return null;
        }

        /// <summary>
        /// Finds the first column, in Columns order, with a non-zero group id and copies its fill
        /// weight or width, depending on the grid's autosize mode, to every column in that group.
        /// It then stops, so one call syncs one group. Id 0 means no group.
        /// </summary>
        public void CheckSetColumnAllWidthsAsGroup(DataTable GridDataTable)
        {
            foreach (DataGridViewColumn column in DataGridView.Columns)
            {
                GridColumn GridColumn = FindStGridColumn(GridDataTable, column);
                if (GridColumn != null)
                {
                    if (GridColumn.nSetColWidthAsGroupId != 0)
                    {
                        if (DataGridView.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill)
                        {
                            SetColumnFillWeightAsGroup(GridDataTable, GridColumn.nSetColWidthAsGroupId, column.FillWeight);
                        }
                        else
                        {
                            SetColumnWidthsAsGroup(GridDataTable, GridColumn.nSetColWidthAsGroupId, column.Width);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every column in the group gets the same width, a fill weight derived from it, and a 20px
        /// minimum width; group 0 is ignored.
        /// </summary>
        public void SetColumnWidthsAsGroup(DataTable GridDataTable, int nSetColWidthAsGroupId, int nColWidth)
        {
            if (nSetColWidthAsGroupId == 0)
            {
                return;
            }

            try
            {
                foreach (DataGridViewColumn DataGridViewColumn in DataGridView.Columns)
                {
                    GridColumn GridColumn = FindStGridColumn(GridDataTable, DataGridViewColumn);
                    if (GridColumn != null)
                    {
                        if (nSetColWidthAsGroupId == GridColumn.nSetColWidthAsGroupId)
                        {
                            float dFillWeight = CalcColumnPercentFillWeight(nColWidth);
                            DataGridViewColumn.Width = nColWidth;
                            DataGridViewColumn.FillWeight = dFillWeight;
                            DataGridViewColumn.MinimumWidth = 20;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Fill mode counterpart: only the fill weight and the 20px minimum are set, and widths
        /// follow from the grid's fill layout.
        /// </summary>
        public void SetColumnFillWeightAsGroup(DataTable GridDataTable, int nSetColWidthAsGroupId, float dFillWeight)
        {
            if (nSetColWidthAsGroupId == 0)
            {
                return;
            }

            try
            {
                foreach (DataGridViewColumn DataGridViewColumn in DataGridView.Columns)
                {
                    GridColumn GridColumn = FindStGridColumn(GridDataTable, DataGridViewColumn);
                    if (GridColumn != null)
                    {
                        if (nSetColWidthAsGroupId == GridColumn.nSetColWidthAsGroupId)
                        {
                            DataGridViewColumn.FillWeight = dFillWeight;
                            DataGridViewColumn.MinimumWidth = 20;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Width as a percentage of the grid width, clamped to 1..1500: a 150px column in a 600px
        /// grid gives 25, and a 5px one gives 0.83, raised to 1.
        /// </summary>
        public float CalcColumnPercentFillWeight(int nColWidth)
        {
            return System.Math.Min(System.Math.Max((((float)nColWidth / (float)DataGridView.Width) * 100.0f), 1), 1500);
        }

        /// <summary>
        /// Gives each visible column an equal share of 100, so four visible columns get 25 each;
        /// hidden columns keep their weights.
        /// </summary>
        public void SetAllColumnDefaultFillWeights()
        {
            try
            {
                float fDefaultPercentColumnWidth = 10.0f; // Let it settle in

                int nNumVisibleColumns = 0;
                foreach (object o in DataGridView.Columns)
                {
                    if (((DataGridViewColumn)o).Visible)
                    {
                        nNumVisibleColumns++;
                    }
                }

                if (nNumVisibleColumns > 0)
                {
                    fDefaultPercentColumnWidth = (100.0f / nNumVisibleColumns);
                }

                foreach (DataGridViewColumn DataGridViewColumn in DataGridView.Columns)
                {
                    if (DataGridViewColumn.Visible)
                    {
                        DataGridViewColumn.FillWeight = fDefaultPercentColumnWidth;
                        DataGridViewColumn.MinimumWidth = 20;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
        }

        /// <summary>
        /// Picks the row and cell in this order: selected rows, then selected cells, then the
        /// current cell and row. It returns null when there is no table, no row, no cell or an
        /// out-of-range index, otherwise the record for that cell.
        /// </summary>
        public BaseDataSet GetSelectedRecord(DataGridView DataGridView)
        {
            DataTable dtGridTable = GetDataTable(DataGridView);
            if (dtGridTable == null)
            {
                return null;
            }

            DataGridViewCell dataGridCell = DataGridView.CurrentCell;
            DataGridViewRow dataGridRow = DataGridView.CurrentRow;
            if (DataGridView.SelectedRows != null && DataGridView.SelectedRows.Count > 0)
            {
                dataGridRow = DataGridView.SelectedRows[0];
                dataGridCell = DataGridView.SelectedCells[0];
            }
            else if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0)
            {
                dataGridCell = DataGridView.SelectedCells[0];
                dataGridRow = dataGridCell.OwningRow;
            }
            if (dataGridRow == null || dataGridCell == null)
            {
                return null;
            }
            if (dataGridCell.OwningColumn == null)
            {
                return null;
            }
            if (dataGridRow.Index < 0 || dataGridRow.Index > dtGridTable.Rows.Count)
            {
                return null;
            }

            DataRow rowSelectedDataRow = ((DataRowView)dataGridRow.DataBoundItem).Row;
            DataColumn dtGridColumn = dtGridTable.Columns[dataGridCell.ColumnIndex];
            if (rowSelectedDataRow == null || dtGridColumn == null)
            {
                return null;
            }

            return GetSelectedRecordFromRowColumn(DataGridView, dataGridCell, rowSelectedDataRow);
        }

        /// <summary>
        /// A cell holding a non-empty RecordSetListValue yields its first record; any other cell
        /// yields the record built from the whole DataRow.
        /// </summary>
        public BaseDataSet GetSelectedRecordFromRowColumn(DataGridView DataGridView, DataGridViewCell DataGridViewCell, DataRow DataRow)
        {
            if (DataRow == null || DataGridViewCell == null)
            {
                return null;
            }

            object oDataCell = DataRow[DataGridViewCell.ColumnIndex];
            if (oDataCell is RecordSetListValue)
            {
                RecordSetListValue RecordSetListValue = oDataCell as RecordSetListValue;
                if (RecordSetListValue.Recordsets != null && RecordSetListValue.Recordsets.Count > 0)
                {
                    return (BaseDataSet)RecordSetListValue.Recordsets[0];
                }
            }
            return (new BaseDataSet(Program.GlobalVars)).GetRecordSetFromDataRow(DataRow);
        }

        /// <summary>
        /// Prefers whole selected rows, then the distinct rows of selected cells, then the current
        /// row, then the current cell's row. Selections skip the new-row placeholder and are sorted
        /// by Index. The list is never null but can be empty.
        /// </summary>
        public List<DataGridViewRow> GetSelectedGridViewRows()
        {
            List<DataGridViewRow> Rows = new List<DataGridViewRow>();
            if (DataGridView.SelectedRows != null &&
                DataGridView.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow row in DataGridView.SelectedRows
                    .Cast<DataGridViewRow>()
                    .Where(row => !row.IsNewRow)
                    .OrderBy(row => row.Index)
                    .ToList())
                {
                    Rows.Add(row);
                }
            }
            else
            {
                if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0)
                {
                    List<DataGridViewRow> DataGridViewRows = new List<DataGridViewRow>();
                    foreach (DataGridViewCell DataGridViewCell in DataGridView.SelectedCells)
                    {
                        DataGridViewRow row = DataGridViewCell.OwningRow;
                        // IndexOf removes rows seen through other selected cells, so each row
                        // appears once however many of its cells are selected.
                        if (DataGridViewRows.IndexOf(row) < 0)
                        {
                            DataGridViewRows.Add(row);
                        }
                    }
                    foreach (DataGridViewRow row in DataGridViewRows
                        .Cast<DataGridViewRow>()
                        .Where(row => !row.IsNewRow)
                        .OrderBy(row => row.Index)
                        .ToList())
                    {
                        Rows.Add(row);
                    }
                }
                else if (DataGridView.CurrentRow != null)
                {
                    Rows.Add(DataGridView.CurrentRow);
                }
                else if (DataGridView.CurrentCell != null && DataGridView.CurrentCell.OwningRow != null)
                {
                    Rows.Add(DataGridView.CurrentCell.OwningRow);
                }
            }

            return Rows;
        }

        /// <summary>
        /// Distinct bound DataRows for the selected grid rows, in the same row order.
        /// </summary>
        public List<DataRow> GetSelectedDataRows()
        {
            List<DataRow> DataRows = new List<DataRow>();
            List<DataGridViewRow> GridRows = GetSelectedGridViewRows();
            foreach (DataGridViewRow GridRow in GridRows)
            {
                DataRow DataRow = ((DataRowView)GridRow.DataBoundItem).Row;
                if (DataRow != null && DataRows.IndexOf(DataRow) < 0)
                {
                    DataRows.Add(DataRow);
                }
            }
            return DataRows;
        }

        /// <summary>
        /// Selected cells are visited by row, then column, and each maps to a record through
        /// GetRecordFromRowCol, so a RecordSetListValue cell gives its own first record. Only when
        /// no cells are selected or none produced a record does it fall back to one record per
        /// selected row. Duplicates are dropped as List.IndexOf compares them.
        /// </summary>
        public List<BaseDataSet> GetSelectedRecordsets()
        {
            List<BaseDataSet> RecordSets = new List<BaseDataSet>();
            if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0)
            {
                foreach (DataGridViewCell DataGridViewCell in DataGridView.SelectedCells.Cast<DataGridViewCell>().OrderBy(cell => cell.RowIndex).ThenBy(cell => cell.ColumnIndex))
                {
                    BaseDataSet RecordSet = GetRecordFromRowCol(DataGridViewCell.RowIndex, DataGridViewCell.ColumnIndex);
                    if (RecordSets.IndexOf(RecordSet) < 0)
                    {
                        RecordSets.Add(RecordSet);
                    }
                }
                if (RecordSets.Count > 0)
                {
                    return RecordSets;
                }
            }

            List<DataRow> DataRows = GetSelectedDataRows();
            foreach (DataRow Row in DataRows)
            {
                BaseDataSet DataSet = new BaseDataSet(Program.GlobalVars);
                BaseDataSet RecordSet = DataSet.GetRecordSetFromDataRow(Row);
                if (RecordSet != null && RecordSets.IndexOf(RecordSet) < 0)
                {
                    RecordSets.Add(RecordSet);
                }
            }

            return RecordSets;
        }

        /// <summary>
        /// A cell with a non-empty RecordSetListValue gives its first record; otherwise, or when
        /// that item is not a BaseDataSet, the record is built from the row's DataRow.
        /// </summary>
        public BaseDataSet GetRecordFromRowCol(int RowIndex, int ColumnIndex)
        {
            BaseDataSet RecordSet = null;
            DataGridViewRow DataGridViewRow = DataGridView.Rows[RowIndex];
            if (DataGridViewRow == null)
            {
                return null;
            }

            DataGridViewCell DataGridViewCell = DataGridView[ColumnIndex, RowIndex];
            if (DataGridViewCell == null)
            {
                return null;
            }
            DataRow DataRow = ((DataRowView)DataGridViewRow.DataBoundItem).Row;
            if (DataRow == null)
            {
                return null;
            }

            object oDataCell = DataRow[DataGridViewCell.ColumnIndex];
            if (oDataCell is RecordSetListValue)
            {
                RecordSetListValue RecordSetListValue = oDataCell as RecordSetListValue;
                if (RecordSetListValue.Recordsets != null && RecordSetListValue.Recordsets.Count > 0)
                {
                    RecordSet = RecordSetListValue.Recordsets[0] as BaseDataSet;
                }
            }

            BaseDataSet DataSet = new BaseDataSet(Program.GlobalVars);
            if (RecordSet == null)
            {
                RecordSet = DataSet.GetRecordSetFromDataRow(DataRow);
            }
            return RecordSet;
        }

        /// <summary>
        /// Looks at selected cells whose table column carries "ColumnStartDate" and "ColumnEndDate"
        /// extended properties, keeping the earliest start and the latest end. The year-1970 checks
        /// treat the default DateTime (year 1) as unset, so the first real date replaces it. True
        /// is returned only when both ends were found.
        /// </summary>
        public bool GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
        {
            StartDate = new DateTime();
            EndDate = new DateTime();

            DataTable GridDataTable = GetDataTable(DataGridView);
            if (GridDataTable == null)
            {
                return false;
            }
            if (DataGridView.SelectedCells != null && DataGridView.SelectedCells.Count > 0)
            {
                foreach (DataGridViewCell DataGridViewCell in DataGridView.SelectedCells)
                {
                    if (DataGridViewCell.OwningColumn != null)
                    {
                        DataColumn GridDataColumn = GridDataTable.Columns[DataGridViewCell.ColumnIndex];
                        if (GridDataColumn != null && GetDataColumnExtendedProperty(GridDataColumn, "ColumnStartDate") != null)
                        {
                            DateTime dtDate = (DateTime)GetDataColumnExtendedProperty(GridDataColumn, "ColumnStartDate");
                            // The end date is read without a null check, so a column that has a
                            // start date must also carry an end date.
                            DateTime dtEndDate = (DateTime)GetDataColumnExtendedProperty(GridDataColumn, "ColumnEndDate");
                            if (((dtDate.Year > 1970) && (dtDate < StartDate)) || (StartDate.Year < 1970))
                            {
                                StartDate = dtDate;
                            }
                            if (((dtEndDate.Year > 1970) && (dtEndDate > EndDate)) || (EndDate.Year < 1970))
                            {
                                EndDate = dtEndDate;
                            }
                        }
                    }
                }
            }
            if (StartDate.Year > 1970 && EndDate.Year > 1970)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unique, non-empty GUIDs of the selected records, in the order GetSelectedRecordsets
        /// returns them; null records are skipped.
        /// </summary>
        public List<string> GetSelectedIds()
        {
            List<string> Ids = new List<string>();
            List<BaseDataSet> RowRecordSets = GetSelectedRecordsets();
            if (RowRecordSets == null || RowRecordSets.Count == 0)
            {
                return Ids;
            }

            foreach (BaseDataSet RecordSet in RowRecordSets)
            {
                if (RecordSet != null)
                {
                    string sGuid = RecordSet.GetGUID();
                    if (!string.IsNullOrEmpty(sGuid) && Ids.IndexOf(sGuid) < 0)
                    {
                        Ids.Add(sGuid);
                    }
                }
            }

            return Ids;
        }

        /// <summary>
        /// Gives null for a null column, an empty property collection or a missing key, so callers
        /// test for null before casting.
        /// </summary>
        public static object GetDataColumnExtendedProperty(DataColumn DataColumn, string sKey)
        {
            if (DataColumn == null)
            {
                return null;
            }

            if (DataColumn.ExtendedProperties == null)
            {
                return null;
            }
            if (DataColumn.ExtendedProperties.Count == 0)
            {
                return null;
            }

            if (DataColumn.ExtendedProperties[sKey] == null)
            {
                return null;
            }

            return DataColumn.ExtendedProperties[sKey];
        }

        /// <summary>
        /// Resets and rebinds the Gantt handler and scale, loads the scale settings through
        /// LoadFromReg, and copies the app instance value from the main form, then finds the Gantt
        /// column. Call it after the grid's columns and headers are in place.
        /// </summary>
        public void UpdateGridHandlerValues()
        {
            // Initialize the grid handler for gantt columns, tooltips, weekends, and selections
            GanttColumnHandler.GanttColumnIndex = -1;
            GanttColumnHandler.GanttScale.GanttColumnIndex = -1;
            GanttColumnHandler.DataGridView = DataGridView;
            GanttColumnHandler.GanttScale.DataGridView = DataGridView;
            GanttColumnHandler.GanttScale.LoadFromReg();
            GanttColumnHandler.sAppInstanceVal = Form1.MainForm.sAppInstance;
            GanttColumnHandler.GanttScale.sAppInstanceVal = Form1.MainForm.sAppInstance;

            FindGanttColumn();
        }

        /// <summary>
        /// The Gantt column is the first one whose header text is exactly "Gantt". A header already
        /// changed by AddColumnHeaderSortGlyph no longer matches, so this should run before the
        /// sort glyph is added.
        /// </summary>
        public void FindGanttColumn()
        {
            GanttColumnHandler.GanttColumnIndex = -1;
            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                if (DataGridView.Columns[i].HeaderText == "Gantt")
                {
                    GanttColumnHandler.GanttColumnIndex = i;
                    GanttColumnHandler.GanttScale.GanttColumnIndex = GanttColumnHandler.GanttColumnIndex;
                    break;
                }
            }

            // If there is a calendar/gantt column built in, don't display tooltips--it interferes with the calendar tooltips!
            DataGridView.ShowCellToolTips = GanttColumnHandler.GanttColumnIndex < 0;
        }

        /// <summary>
        /// Relays the Gantt handler's rebuild request as this class's own RebuildGrid event.
        /// </summary>
        private void GanttColumnHandler_RebuildGrid(object sender, RebuildGridEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Appends a space and an arrow to the header text; calling it again appends a second
        /// arrow, because nothing removes the old one.
        /// </summary>
        public void AddColumnHeaderSortGlyph(DataGridViewColumn Col, bool bAscending)
        {
            if (Col != null)
            {
                Col.HeaderText += " " + (bAscending ? Globals.GlobalUpArrow : Globals.GlobalDownArrow);
            }
        }

        /// <summary>
        /// Marks the first column whose sDbSqlOrderBy or sDbColumn equals the sort column; columns
        /// without a GridColumn are skipped.
        /// </summary>
        public void SetupSortedColumnGlyph(RecordsetGridDisplayOptions DisplayOptions, DataTable GridDataTable)
        {
            for (int i = 0; i < DataGridView.Columns.Count; i++)
            {
                GridColumn GridColumn = GetGridColumnObject(GridDataTable, i);
                if (GridColumn != null)
                {
                    if (GridColumn.sDbSqlOrderBy == DisplayOptions.Columns.sSortDbColumn
                        || GridColumn.sDbColumn == DisplayOptions.Columns.sSortDbColumn)
                    {
                        DataGridViewColumn DataGridViewColumn = DataGridView.Columns[i];
                        AddColumnHeaderSortGlyph(DataGridViewColumn, DisplayOptions.Columns.bSortAscending);
                        break;
                    }
                }
            }
        }

        private void Rebuild()
        {
            FireRebuildGrid(new RebuildGridEventArgs(DataGridView));
        }

        /// <summary>
        /// Virtual so a subclass can change how the event is raised; with no subscribers nothing
        /// happens.
        /// </summary>
        protected virtual void FireRebuildGrid(RebuildGridEventArgs e)
        {
            if (RebuildGrid != null)
            {
                RebuildGrid(this, e);
            }
        }
    }
}
