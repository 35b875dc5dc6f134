// Stand-in for DevExpress Charts (DevExpress.XtraCharts): a plain ChartControl keeping its series, points, titles,
// legend and view settings; nothing is drawn.
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    /// <summary>
    /// Each of these enums holds only the members listed, a subset of DevExpress's. ViewType has no
    /// Pie, Area, Point or other kinds, and ScaleType has no Numerical or DateTime. The legend
    /// alignment and direction enums lack most of their positions. The Series constructor therefore
    /// gives a BarSeriesView for Bar and a LineSeriesView for every other value.
    /// </summary>
    public enum ViewType { Line, Bar }
    public enum ScaleType { Auto, Qualitative }
    public enum LegendAlignmentHorizontal { Right }
    public enum LegendAlignmentVertical { Top, TopOutside }
    public enum LegendDirection { TopToBottom, LeftToRight }

    public class ChartControl : Control
    {
        private XYDiagram _diagram;
        public bool AutoLayout { get; set; } = true;
        public BorderOptions BorderOptions { get; } = new();
        public DefaultBoolean CrosshairEnabled { get; set; }
        public Legend Legend { get; } = new();
        public EmptyChartText EmptyChartText { get; } = new();
        public List<ChartTitle> Titles { get; } = new();
        public SeriesCollection Series { get; } = new();
        /// <summary>The diagram of the series' views: an XYDiagram once the chart has series (line and bar views), else null.</summary>
        public Diagram Diagram => Series.Count > 0 ? _diagram ??= new XYDiagram() : null;
    }

    public class SeriesCollection : List<Series> { }

    public class BorderOptions
    {
        public DefaultBoolean Visibility { get; set; }
    }

    public class Legend
    {
        public DefaultBoolean Visibility { get; set; }
        public LegendAlignmentHorizontal AlignmentHorizontal { get; set; }
        public LegendAlignmentVertical AlignmentVertical { get; set; }
        public LegendDirection Direction { get; set; }
        public BorderOptions Border { get; } = new();
        public Color BackColor { get; set; }
    }

    public class EmptyChartText
    {
        public string Text { get; set; }
    }

    public class ChartTitle
    {
        public string Text { get; set; }
        public StringAlignment Alignment { get; set; } = StringAlignment.Center;
        public Font Font { get; set; }
        public int Indent { get; set; }
        public DefaultBoolean Visibility { get; set; }
    }

    public class Series
    {
        public Series(string name, ViewType viewType)
        {
            Name = name;
            View = viewType == ViewType.Bar ? new BarSeriesView() : new LineSeriesView();
        }
        public string Name { get; set; }
        public SeriesViewBase View { get; }
        public ScaleType ArgumentScaleType { get; set; }
        public List<SeriesPoint> Points { get; } = new();
    }

    public class SeriesPoint
    {
        public SeriesPoint(object argument, params double[] values) { Argument = argument; Values = values; }
        public object Argument { get; }
        public double[] Values { get; }
    }

    public abstract class SeriesViewBase
    {
        public Color Color { get; set; }
    }

    public class LineStyle
    {
        public int Thickness { get; set; }
    }

    public class MarkerOptions
    {
        public int Size { get; set; }
        public Color Color { get; set; }
        public bool BorderVisible { get; set; } = true;
    }

    public class LineSeriesView : SeriesViewBase
    {
        public LineStyle LineStyle { get; } = new();
        public DefaultBoolean MarkerVisibility { get; set; }
        public MarkerOptions LineMarkerOptions { get; } = new();
    }

    public class BarSeriesView : SeriesViewBase { }

    public class WholeAxisRange
    {
        public bool AlwaysShowZeroLevel { get; set; } = true;
    }

    public class Axis
    {
        public WholeAxisRange WholeRange { get; } = new();
    }

    public abstract class Diagram { }

    public class XYDiagram : Diagram
    {
        public Axis AxisY { get; } = new();
    }
}
