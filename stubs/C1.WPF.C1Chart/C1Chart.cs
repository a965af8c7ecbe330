// Stand-in for ComponentOne's WPF C1Chart: a plain control holding its view (axes, layers) and data (series); it draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.C1Chart")]

namespace C1.WPF.C1Chart
{
    public enum ChartType
    {
        Line,
        LineSymbols,
        XYPlot,
        Column,
        Bar,
        Area,
        Pie,
        Doughnut
    }

    public enum SeriesDisplay
    {
        SkipNaN,
        ShowNaNGap,
        Hidden
    }

    public enum ChartPanelAttach
    {
        None,
        DataX,
        DataY,
        DataXY
    }

    public enum ChartPanelAction
    {
        None,
        LeftMouseButtonDrag,
        MouseMove
    }

    public class C1Chart : ContentControl
    {
        private int _updateLevel;

        public ChartView View { get; set; } = new ChartView();

        public ChartData Data { get; set; } = new ChartData();

        public IEnumerable<Brush> CustomPalette { get; set; }

        public ResourceDictionary Theme { get; set; }

        public bool IsUpdating => _updateLevel > 0;

        public void BeginUpdate()
        {
            // Only IsUpdating reads this count, and EndUpdate brings no redraw. ComponentOne's
            // chart defers its updates until the last EndUpdate.
            _updateLevel++;
        }

        public void EndUpdate()
        {
            if (_updateLevel > 0)
            {
                _updateLevel--;
            }
        }

        /// <summary>Drops every series of the chart's data.</summary>
        public void ResetData()
        {
            Data.Children.Clear();
        }
    }

    public class C1ChartLegend : ContentControl
    {
    }

    public class ChartView
    {
        public Axis AxisX { get; set; } = new Axis();

        public Axis AxisY { get; set; } = new Axis();

        public ObservableCollection<object> Layers { get; } = new ObservableCollection<object>();
    }

    public class Axis
    {
        public double Min { get; set; } = double.NaN;
        public double Max { get; set; } = double.NaN;
        public bool AutoMin { get; set; } = true;
        public bool AutoMax { get; set; } = true;
        public bool IsTime { get; set; }
        public bool Visible { get; set; } = true;
        public double MajorUnit { get; set; } = double.NaN;
        public Brush MajorGridStroke { get; set; }
        public object Title { get; set; }
        public object AnnoTemplate { get; set; }
    }

    public class ChartData
    {
        public ObservableCollection<DataSeries> Children { get; } = new ObservableCollection<DataSeries>();

        public IEnumerable ItemNames { get; set; }
    }

    public class DataSeries
    {
        public DoubleCollection Values { get; set; }
        public string Label { get; set; }
        public ChartType? ChartType { get; set; }
        public Brush ConnectionStroke { get; set; }
        public Brush ConnectionFill { get; set; }
        public double ConnectionStrokeThickness { get; set; }
        public Brush SymbolFill { get; set; }
        public Brush SymbolStroke { get; set; }
        public SeriesDisplay Display { get; set; }
        public DataTemplate PointLabelTemplate { get; set; }
    }

    public class XYDataSeries : DataSeries
    {
        public DoubleCollection XValues { get; set; }
        public IEnumerable XValuesSource { get; set; }
    }

    public class ChartPanel
    {
        public ObservableCollection<ChartPanelObject> Children { get; } = new ObservableCollection<ChartPanelObject>();
    }

    /// <summary>An element placed on the chart at a data point; setting DataPoint raises DataPointChanged.</summary>
    public class ChartPanelObject : ContentControl
    {
        private Point _dataPoint;

        public event System.EventHandler DataPointChanged;

        public Point DataPoint
        {
            get => _dataPoint;
            set
            {
                _dataPoint = value;
                // Setting the point only raises this event and places the element on no chart.
                // ComponentOne's ChartPanelObject is positioned on the chart at its data point.
                DataPointChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public ChartPanelAttach Attach { get; set; }
        public ChartPanelAction Action { get; set; }
        public bool UseAxisLimits { get; set; }
    }
}
