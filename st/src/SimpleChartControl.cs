using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
	/// <summary>Asks the chart's owner for the tool tip of the element under the mouse (Text starts as the chart's own).</summary>
	public class SimpleChartToolTipEventArgs : EventArgs
	{
		public SimpleChartHit Hit;
		public string Text;

		public SimpleChartToolTipEventArgs(SimpleChartHit Hit, string Text)
		{
			this.Hit = Hit;
			this.Text = Text;
		}
	}

	/// <summary>
	/// A control showing a cysafen SimpleChart: it renders the chart to its client area, hit-tests
	/// the mouse against the drawn elements and shows their tool tips.
	/// </summary>
	public class SimpleChartControl : Control
	{
		public SimpleChart Chart = new SimpleChart();
		public event EventHandler<SimpleChartToolTipEventArgs> GetToolTipText;

		private readonly ToolTip ChartToolTip = new ToolTip();
		private string sLastToolTip = "";

		public SimpleChartControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = Color.White;
		}

		public List<SimpleChartSeries> Series
		{
			get { return Chart.Series; }
		}

		public void RefreshChart()
		{
			Invalidate();
		}

		public SimpleChartHit HitTest(Point pt)
		{
			return Chart.HitTest(pt.X, pt.Y);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.Clear(BackColor);
			if (ClientSize.Width > 0 && ClientSize.Height > 0)
				Chart.Render(e.Graphics, new RectangleF(0, 0, ClientSize.Width, ClientSize.Height));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			SimpleChartHit Hit = HitTest(e.Location);
			string sText = "";
			if (Hit != null)
			{
				SimpleChartToolTipEventArgs args = new SimpleChartToolTipEventArgs(Hit, Chart.GetToolTip(Hit));
				GetToolTipText?.Invoke(this, args);
				sText = args.Text ?? "";
			}
			if (sText != sLastToolTip)
			{
				sLastToolTip = sText;
				ChartToolTip.SetToolTip(this, sText);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Chart.Dispose();
				ChartToolTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
