// Stand-in for System.Web.UI.DataVisualization.Charting (the ASP.NET chart control), which Mono
// lacks; Mono's System.Windows.Forms.DataVisualization throws NotImplementedException. Only the
// members rptdata's RptChart calls. The chart is drawn by the program's own cysafen.SimpleChart
// (same chart type numbers), compiled into rptdata.dll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web.UI.WebControls;
using cysafen;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100,
        Column, StackedColumn, StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Pie,
        Doughnut, Stock, Candlestick, Range, SplineRange, RangeBar, RangeColumn, Radar, Polar, ErrorBar,
        BoxPlot, Renko, ThreeLineBreak, Kagi, PointAndFigure, Funnel, Pyramid
    }

    public enum DateTimeIntervalType { Auto, Number, Years, Months, Weeks, Days, Hours, Minutes, Seconds, Milliseconds, NotSet }

    /// <summary>
    /// Only four formats, where the library's enum also has Tiff and the Emf formats.
    /// </summary>
    public enum ChartImageFormat { Png, Jpeg, Bmp, Gif }

    public class Title
    {
        public string Text = "";
    }

    public class Legend
    {
        public Font Font;
    }

    public class Grid
    {
        public Color LineColor = Color.LightGray;
    }

    public class LabelStyle
    {
        public int Angle;
        public string Format = "";
    }

    public class Axis
    {
        public string Title = "";
        public DateTimeIntervalType IntervalType = DateTimeIntervalType.Auto;
        public double Interval;
        public bool IsLabelAutoFit = true;
        public LabelStyle LabelStyle = new LabelStyle();
        public Grid MajorGrid = new Grid();
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D;
    }

    public class ChartArea
    {
        public string Name = "";
        public Axis AxisX = new Axis();
        public Axis AxisY = new Axis();
        public ChartArea3DStyle Area3DStyle = new ChartArea3DStyle();
        public Color BorderColor = Color.LightGray;
    }

    public class DataPoint
    {
        /// <summary>
        /// XValue is an object and there is a single YValue. The library's DataPoint instead has a
        /// double XValue and a double array, YValues.
        /// </summary>
        public object XValue;
        public double YValue;
        public string Label = "";

        public DataPoint(double dX, double dY)
        {
            XValue = dX;
            YValue = dY;
        }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        /// <summary>One point a row: X from the X field, Y (as a number) from the Y field.</summary>
        public void DataBind(IEnumerable Rows, string sXField, string sYFields, string sOtherFields)
        {
            // Only DataRow items are read and sYFields is used as one column name, and
            // sOtherFields is ignored. The library also binds other data sources and
            // comma-separated Y fields. A missing X column gives a null X, and a missing Y column
            // gives 0.
            foreach (object o in Rows)
            {
                DataRow Row = o as DataRow;
                if (Row == null) continue;
                object oX = Row.Table.Columns.Contains(sXField) ? Row[sXField] : null;
                object oY = Row.Table.Columns.Contains(sYFields) ? Row[sYFields] : null;
                double dY = 0.0;
                if (oY != null && !(oY is DBNull))
                    dY = Convert.ToDouble(oY, System.Globalization.CultureInfo.InvariantCulture);
                DataPoint Point = new DataPoint(0.0, dY);
                Point.XValue = oX is DBNull ? "" : oX;
                Add(Point);
            }
        }
    }

    public class Series
    {
        public string Name = "";
        public string ChartArea = "";
        public SeriesChartType ChartType = SeriesChartType.Column;
        public DataPointCollection Points = new DataPointCollection();
        public bool IsValueShownAsLabel;
        public string LabelFormat = "";
        public string XValueMember = "";
        public string YValueMembers = "";
        public Font Font;
        public string AxisLabel = "";
    }

    public class TitleCollection : Collection<Title>
    {
        public Title Add(string sName)
        {
            // sName is ignored, so the title gets no name, unlike the library's Add(name).
            Title Title = new Title();
            Add(Title);
            return Title;
        }
    }

    public class Chart
    {
        public Collection<ChartArea> ChartAreas = new Collection<ChartArea>();
        public Collection<Series> Series = new Collection<Series>();
        public Collection<Legend> Legends = new Collection<Legend>();
        public TitleCollection Titles = new TitleCollection();
        public Unit Width = Unit.Pixel(300);
        public Unit Height = Unit.Pixel(300);
        public Color BackColor = Color.White;

        /// <summary>Draws the chart with cysafen.SimpleChart at Width by Height pixels.</summary>
        public void SaveImage(Stream Stream, ChartImageFormat Format)
        {
            using (SimpleChart Simple = ToSimpleChart())
            using (Bitmap Bmp = Simple.RenderBitmap((int)Width.Value, (int)Height.Value))
            {
                switch (Format)
                {
                    case ChartImageFormat.Jpeg: Bmp.Save(Stream, System.Drawing.Imaging.ImageFormat.Jpeg); break;
                    case ChartImageFormat.Bmp: Bmp.Save(Stream, System.Drawing.Imaging.ImageFormat.Bmp); break;
                    case ChartImageFormat.Gif: Bmp.Save(Stream, System.Drawing.Imaging.ImageFormat.Gif); break;
                    default: Bmp.Save(Stream, System.Drawing.Imaging.ImageFormat.Png); break;
                }
            }
        }

        private SimpleChart ToSimpleChart()
        {
            SimpleChart Simple = new SimpleChart();
            Simple.Width = (int)Width.Value;
            Simple.Height = (int)Height.Value;
            Simple.BackColor = BackColor;
            if (Titles.Count > 0) Simple.Title = Titles[0].Text ?? "";
            if (Titles.Count > 1) Simple.SubTitle = Titles[1].Text ?? "";
            Simple.ShowLegend = Legends.Count > 0;
            if (Legends.Count > 0 && Legends[0].Font != null) Simple.LegendFontSize = Legends[0].Font.Size;
            if (ChartAreas.Count > 0)
            {
                ChartArea Area = ChartAreas[0];
                Simple.XAxisTitle = Area.AxisX.Title ?? "";
                Simple.YAxisTitle = Area.AxisY.Title ?? "";
                Simple.XLabelAngle = Area.AxisX.LabelStyle.Angle;
                Simple.AxisValueFormat = Area.AxisY.LabelStyle.Format ?? "";
                Simple.GridColor = Area.AxisY.MajorGrid.LineColor;
                Simple.BorderColor = Area.BorderColor;
                Simple.Enable3D = Area.Area3DStyle.Enable3D;
                Simple.XLabelInterval = (int)Area.AxisX.Interval;
                switch (Area.AxisX.IntervalType)
                {
                    case DateTimeIntervalType.Days: Simple.DateUnit = SimpleChartDateUnit.Day; break;
                    case DateTimeIntervalType.Weeks: Simple.DateUnit = SimpleChartDateUnit.Week; break;
                    case DateTimeIntervalType.Months: Simple.DateUnit = SimpleChartDateUnit.Month; break;
                    case DateTimeIntervalType.Years: Simple.DateUnit = SimpleChartDateUnit.Year; break;
                }
            }
            // Each series overwrites the one chart type and the shared label and font settings, so
            // the last series' type is used for all of them. Only the first chart area, the first
            // legend and the first two titles are read, where the library draws all of them.
            foreach (Series Series1 in Series)
            {
                Simple.ChartType = ToSimpleChartType(Series1.ChartType);
                if (Series1.IsValueShownAsLabel) Simple.ShowValues = true;
                if (!string.IsNullOrEmpty(Series1.LabelFormat)) Simple.ValueFormat = Series1.LabelFormat;
                if (Series1.Font != null)
                {
                    Simple.FontName = Series1.Font.Name;
                    Simple.FontSize = Series1.Font.Size;
                }
                SimpleChartSeries SimpleSeries = Simple.AddSeries(Series1.Name);
                foreach (DataPoint Point in Series1.Points)
                {
                    // A lone point labelled by the series' axis label is the "No data" placeholder.
                    object oX = Series1.Points.Count == 1 && !string.IsNullOrEmpty(Series1.AxisLabel) ? Series1.AxisLabel : Point.XValue;
                    SimpleSeries.AddPoint(oX, Point.YValue);
                }
            }
            return Simple;
        }

        /// <summary>The same numbers where SimpleChart has the type; bars draw as columns.</summary>
        private static SimpleChartType ToSimpleChartType(SeriesChartType nType)
        {
            switch (nType)
            {
                case SeriesChartType.Bar: return SimpleChartType.Column;
                case SeriesChartType.StackedBar: return SimpleChartType.StackedColumn;
                case SeriesChartType.StackedBar100: return SimpleChartType.StackedColumn100;
                case SeriesChartType.Spline:
                case SeriesChartType.FastLine: return SimpleChartType.Line;
                case SeriesChartType.SplineArea: return SimpleChartType.Area;
                case SeriesChartType.FastPoint: return SimpleChartType.Point;
            }
            if (Enum.IsDefined(typeof(SimpleChartType), (int)nType))
                return (SimpleChartType)(int)nType;
            return SimpleChartType.Column;
        }
    }
}
