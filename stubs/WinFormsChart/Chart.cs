// Stand-in for System.Windows.Forms.DataVisualization.Charting (the WinForms chart control), whose Mono
// copy throws NotImplementedException. Only the members ra.exe calls: one column series bound to a
// DataTable, point colours and tags, tool tips and hit tests, printing. The chart is drawn by the
// program's own cysafen.SimpleChart.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using cysafen;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// Charts through the program's SimpleChart, which DataBind rebuilds from the first series and
	/// chart area; axis, area and series settings changed afterwards show only after the next
	/// DataBind, unlike the library chart, which reads them each time it paints.
	/// </summary>
	public enum ChartElementType { Nothing, DataPoint, DataPointLabel }

	public class Grid { public Color LineColor = Color.LightGray; }
	public class LabelStyle { public int Angle; }

	public class Axis
	{
		public string Title = "";
		public double Interval;
		public LabelStyle LabelStyle = new LabelStyle();
		public Grid MajorGrid = new Grid();
	}

	public class ChartArea
	{
		public string Name = "";
		public Color BorderColor = Color.LightGray;
		public Axis AxisX = new Axis();
		public Axis AxisY = new Axis();
	}

	public class DataPoint
	{
		internal readonly SimpleChartPoint Point;
		internal DataPoint(SimpleChartPoint Point) { this.Point = Point; }
		public Color Color { get { return Point.Color; } set { Point.Color = value; } }
		public object Tag { get { return Point.Tag; } set { Point.Tag = value; } }
	}

	public class DataPointCollection : List<DataPoint> { }

	public class Series
	{
		public string Name = "";
		public string ChartArea = "";
		public string XValueMember = "";
		public string YValueMembers = "";
		public bool IsValueShownAsLabel;
		public DataPointCollection Points = new DataPointCollection();
	}

	public class HitTestResult
	{
		public ChartElementType ChartElementType;
		public int PointIndex = -1;
	}

	public class ToolTipEventArgs : EventArgs
	{
		public HitTestResult HitTestResult;
		public string Text = "";
	}

	public class PrintingManager
	{
		readonly Chart Owner;
		internal PrintingManager(Chart Owner) { this.Owner = Owner; }
		public PrintDocument PrintDocument { get; set; }
		public void PrintPreview()
		{
			using (PrintPreviewDialog Dialog = new PrintPreviewDialog { Document = PrintDocument })
				Dialog.ShowDialog();
		}
		public void PrintPaint(Graphics g, Rectangle Bounds) { Owner.Drawn.Render(g, Bounds); }
	}

	public class Chart : Control, ISupportInitialize
	{
		public List<ChartArea> ChartAreas = new List<ChartArea>();
		public List<Series> Series = new List<Series>();
		public List<object> Legends = new List<object>();
		public object DataSource;
		public readonly PrintingManager Printing;
		public event EventHandler<ToolTipEventArgs> GetToolTipText;
		internal SimpleChart Drawn = new SimpleChart();
		readonly ToolTip Tip = new ToolTip();
		string sTipText = "";

		public Chart()
		{
			Printing = new PrintingManager(this);
			DoubleBuffered = true;
			BackColor = Color.White;
		}

		public void BeginInit() { }
		public void EndInit() { }

		// The first series' X and Y columns of the DataSource table become its points.
		public void DataBind()
		{
			// Further series and chart areas are ignored, unlike the library, which binds every
			// series; an empty Series or ChartAreas list throws here.
			Series S = Series[0];
			ChartArea A = ChartAreas[0];
			Drawn = new SimpleChart { ChartType = SimpleChartType.Column, ShowValues = S.IsValueShownAsLabel, YAxisTitle = A.AxisY.Title,
				XLabelAngle = A.AxisX.LabelStyle.Angle, XLabelInterval = (int)A.AxisX.Interval, GridColor = A.AxisY.MajorGrid.LineColor,
				BorderColor = A.BorderColor, BackColor = BackColor };
			Drawn.AddSeriesFromTable(DataSource as DataTable, null, S.XValueMember, S.YValueMembers);
			S.Points.Clear();
			if (Drawn.Series.Count > 0)
				foreach (SimpleChartPoint P in Drawn.Series[0].Points) S.Points.Add(new DataPoint(P));
			Invalidate();
		}

		public HitTestResult HitTest(int x, int y, bool bIgnoreTransparent)
		{
			// bIgnoreTransparent is ignored in this stub.
			SimpleChartHit Hit = Drawn.HitTest(x, y);
			HitTestResult R = new HitTestResult();
			if (Hit != null && Hit.Element != SimpleChartElement.None)
			{
				R.ChartElementType = Hit.Element == SimpleChartElement.DataPoint ? ChartElementType.DataPoint : ChartElementType.DataPointLabel;
				R.PointIndex = Hit.PointIndex;
			}
			return R;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Drawn.Render(e.Graphics, ClientRectangle);
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); Invalidate(); }

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (GetToolTipText == null) return;
			ToolTipEventArgs Args = new ToolTipEventArgs { HitTestResult = HitTest(e.X, e.Y, true) };
			GetToolTipText(this, Args);
			if (Args.Text != sTipText) { sTipText = Args.Text; Tip.SetToolTip(this, sTipText); }
		}
	}
}
