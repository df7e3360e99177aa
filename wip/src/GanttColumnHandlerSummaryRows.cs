using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;
using st;

namespace wip
{
	/// <summary>
	/// Gantt cells of the rows that are not tasks: a project or subproject shows a summary bar from
	/// its computed start to finish with its percent complete; a resource row shows the scale's
	/// weekends and grid lines.
	/// </summary>
	public partial class GanttColumnHandler
	{
		public void DrawGanttCell(ProjectSet ProjectSet, DataGridViewCellPaintingEventArgs e)
		{
			if (ProjectSet == null || ProjectSet.GetNumRecords() != 1)
				return;
			DrawSummaryGanttCell(ProjectSet.GetGanttComputedStartDate(), ProjectSet.GetGanttComputedFinishDate(), ProjectSet.GetPercentComplete(), e);
		}

		public void DrawGanttCell(SubprojectSet SubprojectSet, DataGridViewCellPaintingEventArgs e)
		{
			if (SubprojectSet == null || SubprojectSet.GetNumRecords() != 1)
				return;
			DrawSummaryGanttCell(SubprojectSet.GetGanttComputedStartDate(), SubprojectSet.GetGanttComputedFinishDate(), SubprojectSet.GetPercentComplete(), e);
		}

		public void DrawGanttCell(UserSet UserSet, DataGridViewCellPaintingEventArgs e)
		{
			if (UserSet == null)
				return;
			e.Graphics.SetClip(e.CellBounds);
			e.PaintBackground(e.ClipBounds, true);
			GanttScale.DrawWeekends(e);
			GanttScale.DrawGridLines(e);
			e.Graphics.SetClip(e.ClipBounds);
			e.Handled = true;
		}

		/// <summary>
		/// Draws the mini-map row's chrome buttons again after the grid's own painting (which may
		/// have drawn grid lines over them).
		/// </summary>
		public void DrawMiniMapChromeOverlay(Graphics g)
		{
			if (DataGridView == null || GanttColumnIndex < 0 || GanttColumnIndex >= DataGridView.ColumnCount)
				return;
			int nRow = FindMiniMapRow();
			if (nRow < 0)
				return;
			Rectangle r = GetMiniMapCellBounds(nRow);
			if (r.Width <= 0 || r.Height <= 0)
				return;
			g.SetClip(r);
			MiniMapChrome.Draw(g, r, false, FrozenRowColors.TEXT, FrozenRowColors.BG, DataGridView.Font.FontFamily);
			g.ResetClip();
		}

		void DrawSummaryGanttCell(DateTime dStart, DateTime dFinish, int nPercComplete, DataGridViewCellPaintingEventArgs e)
		{
			if (dStart.Year < 2000)
				dStart = DateTime.Now;
			if (dFinish.Year < 2000)
				dFinish = dStart;
			int LeftPos = GanttDateToXPos(dStart, e.CellBounds);
			int Len = Math.Max(GanttDateToXPos(dFinish, e.CellBounds) - LeftPos, 2);
			int BarHeight = 8;
			int PercBarHeight = BarHeight / 3 + 1;
			Rectangle rTimeBar = new Rectangle(LeftPos, e.CellBounds.Top + (e.CellBounds.Height - BarHeight) / 2, Len, BarHeight);
			Rectangle rPercBar = new Rectangle(LeftPos, e.CellBounds.Top + (e.CellBounds.Height - PercBarHeight) / 2, Len * Math.Max(0, Math.Min(100, nPercComplete)) / 100, PercBarHeight);

			e.Graphics.SetClip(e.CellBounds);
			e.PaintBackground(e.ClipBounds, true);
			GanttScale.DrawWeekends(e);
			GanttScale.DrawGridLines(e);
			e.Graphics.SetClip(e.CellBounds);
			using (Brush TimeBarBrush = new SolidBrush(Color.SlateGray))
				e.Graphics.FillRectangle(TimeBarBrush, rTimeBar);
			using (Brush PercBarBrush = new SolidBrush(Color.DarkBlue))
				e.Graphics.FillRectangle(PercBarBrush, rPercBar);
			DrawEndTriangle(e.Graphics, e.CellBounds, rTimeBar.Left);
			DrawEndTriangle(e.Graphics, e.CellBounds, rTimeBar.Right);
			e.Graphics.SetClip(e.ClipBounds);
			e.Handled = true;
		}
	}
}
