// Stand-in for Telerik Reporting's graph item (Telerik.Reporting.Graph and its axes, scales, groups and series): keeps the definition; nothing is plotted.
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting
{
    public class GraphGroup : ReportObject
    {
        public ItemList<Grouping> Groupings { get; } = new ItemList<Grouping>();
        public ItemList<Sorting> Sortings { get; } = new ItemList<Sorting>();
    }

    public class GraphTitle : ReportObject
    {
        public string Text { get; set; }
        public GraphItemPosition Position { get; set; }
        public Style Style { get; } = new Style();
    }

    public class GraphLegend
    {
        public GraphItemPosition Position { get; set; }
        public Style Style { get; } = new Style();
    }

    public abstract class Scale
    {
    }

    public class CategoryScale : Scale
    {
    }

    public class NumericalScaleCrossAxisPosition
    {
        public GraphScaleCrossAxisPosition Position { get; set; }
        public double Value { get; set; }
    }

    public class NumericalScale : Scale
    {
        public ItemList<NumericalScaleCrossAxisPosition> CrossAxisPositions { get; } = new ItemList<NumericalScaleCrossAxisPosition>();
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    public class GraphAxis : ReportObject
    {
        public Style MajorGridLineStyle { get; } = new Style();
        public Style MinorGridLineStyle { get; } = new Style();
        public GraphAxisTickMarkDisplayType MajorTickMarkDisplayType { get; set; }
        public Scale Scale { get; set; }
        public Style Style { get; } = new Style();
        public string Title { get; set; }
        public GraphAxisTitlePlacement TitlePlacement { get; set; }
        public Style TitleStyle { get; } = new Style();
    }

    public abstract class GraphCoordinateSystem : ReportObject
    {
        public Style Style { get; } = new Style();
    }

    public class CartesianCoordinateSystem : GraphCoordinateSystem
    {
        public GraphAxis XAxis { get; set; }
        public GraphAxis YAxis { get; set; }
    }

    public class LegendItem
    {
        public string Value { get; set; }
        public Style Style { get; } = new Style();
    }

    public abstract class GraphSeries : ReportObject
    {
        public GraphGroup CategoryGroup { get; set; }
        public GraphGroup SeriesGroup { get; set; }
        public GraphCoordinateSystem CoordinateSystem { get; set; }
        public string DataPointLabel { get; set; }
        public Style DataPointLabelStyle { get; } = new Style();
        public Style DataPointStyle { get; } = new Style();
        public LegendItem LegendItem { get; } = new LegendItem();
        public string X { get; set; }
        public string Y { get; set; }
        public string Size { get; set; }
    }

    public class BarSeries : GraphSeries
    {
    }

    public class LineSeries : GraphSeries
    {
        public enum LineTypes { Straight, Smooth }

        public LineTypes LineType { get; set; }
        public Style LineStyle { get; } = new Style();
        public Style MissingValuesLineStyle { get; } = new Style();
        public Unit? MarkerMaxSize { get; set; }
        public Unit? MarkerMinSize { get; set; }
        public Unit? MarkerSize { get; set; }
    }

    /// <summary>
    /// Holds the data source, groups, axes and series exactly as given. In this stub no data is
    /// bound, no X or Y expression is evaluated and nothing is plotted, while Telerik's Graph binds
    /// DataSource and draws each series when the report renders.
    /// </summary>
    public class Graph : ReportItem
    {
        public object DataSource { get; set; }
        public ItemList<GraphGroup> CategoryGroups { get; } = new ItemList<GraphGroup>();
        public ItemList<GraphGroup> SeriesGroups { get; } = new ItemList<GraphGroup>();
        public ItemList<GraphCoordinateSystem> CoordinateSystems { get; } = new ItemList<GraphCoordinateSystem>();
        public ItemList<GraphSeries> Series { get; } = new ItemList<GraphSeries>();
        public ItemList<GraphTitle> Titles { get; } = new ItemList<GraphTitle>();
        public GraphLegend Legend { get; } = new GraphLegend();
        public Style PlotAreaStyle { get; } = new Style();
    }
}

namespace Telerik.Reporting.Charting
{
}
