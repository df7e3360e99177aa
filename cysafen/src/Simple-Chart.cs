/*
 * Plain data classes for a chart: a series keeps its points in a list in the order they were
 * added, and a hit result ties an element to a series, a point and their indices.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace cysafen {
    public class SimpleChartPoint {
        public object XValue;              // category / x
        public double Y;                   // y value
        public double Size = double.NaN;   // NaN if not used
        public string Label;
        public int BorderWidth;
        /// <summary>
        /// Open, High, Low and Close start as NaN like Size, so a point has no price values until
        /// they are set.
        /// </summary>
        public double Open = double.NaN;
        public double High = double.NaN;
        public double Low = double.NaN;
        public double Close = double.NaN;
        public bool Selected;
        public bool Clipped;
        public Color Color = Color.Empty;
        public Color BorderColor = Color.Empty;
        public string Text;
        public string ToolTip;
        public object Tag;

        public SimpleChartPoint() { }

        public SimpleChartPoint( object xValue, double y ) {
            XValue = xValue;
            Y = y;
        }
    }

    public class SimpleChartSeries {
        public string Name = "";
        public Color Color = Color.Empty;
        /// <summary>
        /// Nullable, so null is kept apart from an explicit true or false.
        /// </summary>
        public bool? ShowValues;
        public List<SimpleChartPoint> Points = new List<SimpleChartPoint>();

        public SimpleChartSeries() { }

        public SimpleChartSeries( string sName ) {
            Name = sName;
        }

        /// <summary>
        /// Creates the point, appends it to Points and returns it so the caller can set more
        /// fields, such as Label or Color.
        /// </summary>
        public SimpleChartPoint AddPoint( object xValue, double y ) {
            var p = new SimpleChartPoint( xValue, y );
            Points.Add( p );
            return p;
        }
    }

    public class SimpleChartHit {
        public SimpleChartElement Element;
        public SimpleChartSeries Series;
        public SimpleChartPoint Point;
        /// <summary>
        /// Both indices stay -1 and CategoryText stays empty until a hit fills them in.
        /// </summary>
        public int SeriesIndex = -1;
        public int PointIndex = -1;
        public string CategoryText = "";

        public SimpleChartHit() { }
    }

}
