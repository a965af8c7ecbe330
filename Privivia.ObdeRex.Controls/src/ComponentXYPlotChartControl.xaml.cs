using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.C1Chart;
using Privivia.ObdeRex.Domain.Entities.Enums;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Privivia.ObdeRex.Controls
{
    public partial class ComponentXYPlotChartControl
    {
        private const int DefaultLineColor = 16753408;

        public bool SnapToMarkers { get; set; }

        public double StartPoint { get; set; }
        public double EndPoint { get; set; }

        /// <summary>
        /// Write-only. True gives white chart text; false gives grey (102, 102, 102).
        /// </summary>
        public bool Live
        {
            set
            {
                SolidColorBrush foreground = value
                    ? new SolidColorBrush(Colors.White)
                    : new SolidColorBrush(Color.FromRgb(102, 102, 102));
                chart.Foreground = foreground;
            }
        }

        public delegate void PointSelectedEventHandler(object sender, TestSide side, double x);

        public event PointSelectedEventHandler PointSelecting;
        public event PointSelectedEventHandler PointSelected;

        #region Properties

        public string Title
        {
            get { return title.Text; }
            set
            {
                title.Text = value;
            }
        }

        public double MinY
        {
            get { return chart.View.AxisY.Min; }
            set { chart.View.AxisY.Min = value; }
        }

        public double MaxY
        {
            get { return chart.View.AxisY.Max; }
            set { chart.View.AxisY.Max = value; }
        }



        public double MinX
        {
            get { return chart.View.AxisX.Min; }
            set { chart.View.AxisX.Min = value; }
        }
        public double MaxX
        {
            get { return chart.View.AxisX.Max; }
            set { chart.View.AxisX.Max = value; }
        }

        public bool AutoMinX
        {
            get { return chart.View.AxisX.AutoMin; }
            set { chart.View.AxisX.AutoMin = value; }
        }

        public bool AutoMaxX
        {
            get { return chart.View.AxisX.AutoMax; }
            set { chart.View.AxisX.AutoMax = value; }
        }

        public bool AutoMinY
        {
            get { return chart.View.AxisY.AutoMin; }
            set { chart.View.AxisY.AutoMin = value; }
        }

        public bool AutoMaxY
        {
            get { return chart.View.AxisY.AutoMax; }
            set { chart.View.AxisY.AutoMax = value; }
        }

        public string AxisXTitle
        {
            // Relies on the axis Title being the TextBlock declared in XAML.
            get { return ((TextBlock)chart.View.AxisX.Title).Text; }
            set { ((TextBlock)chart.View.AxisX.Title).Text = value; }
        }

        public string AxisYTitle
        {
            get { return ((TextBlock)chart.View.AxisY.Title).Text; }
            set { ((TextBlock)chart.View.AxisY.Title).Text = value; }
        }

        public List<XYDataSeries> DataSeries { get; set; }

        public IEnumerable XValuesSource
        {
            // Reads and writes the first series only, so at least one series must exist.
            get { return ((XYDataSeries)chart.Data.Children[0]).XValuesSource; }
            set { ((XYDataSeries)chart.Data.Children[0]).XValuesSource = value; }
        }

        public string[] ItemNames
        {
            get { return (string[])chart.Data.ItemNames; }
            set { chart.Data.ItemNames = value; }
        }
        #endregion


        readonly List<ObservableCollection<Point>> _pointsCollectionList = new List<ObservableCollection<Point>>();

        /// <summary>
        /// Indexed by the TestSide value, so each side passed to AddMarker must cast to 0 through
        /// 4.
        /// </summary>
        readonly DataTemplate[] _markers = new DataTemplate[5];
        readonly ChartPanel _panel = new ChartPanel();

        public ComponentXYPlotChartControl()
        {
            InitializeComponent();

            DataSeries = new List<XYDataSeries>();

            LinearGradientBrush lgBrushCyan = new LinearGradientBrush(Color.FromRgb(29, 122, 16),
                                                                        Color.FromRgb(157, 248, 205),
                                                                        90);
            AddMarker(TestSide.LeftMarker, 0);
            AddMarker(TestSide.RightMarker, 0);
            AddMarker(TestSide.TopMarker, 0);
            AddMarker(TestSide.BottomMarker, 0);
            // A single brush, so every series that takes its brush from the palette shares this
            // gradient.
            chart.CustomPalette = new Brush[]
            {
                lgBrushCyan
            };
            // The panel already holds the four collapsed markers at X 0 when it is added as a
            // layer.
            chart.View.Layers.Add(_panel);
        }

        public double GetMarker(TestSide side)
        {
            // Returns 0 when the marker is not found, which cannot be told apart from a marker at
            // X 0.
            ChartPanelObject cpo = chart.View.Layers.Cast<ChartPanel>()
                .SelectMany(panel => from t in panel.Children where t.Name == side.ToString() select t)
                .FirstOrDefault();
            if (cpo != null)
                return cpo.DataPoint.X;
            return 0.0;
        }

        public void SetMarker(TestSide side, double x)
        {
            switch (side)
            {
                case TestSide.LeftMarker:
                case TestSide.RightMarker:
                    ChartPanelObject cpoLeft = null;
                    ChartPanelObject cpoRight = null;
                    foreach (ChartPanel panel in chart.View.Layers)
                    {
                        cpoLeft = panel.Children.SingleOrDefault(t => t.Name == TestSide.LeftMarker.ToString());
                        cpoRight = panel.Children.SingleOrDefault(t => t.Name == TestSide.RightMarker.ToString());
                    }
                    if (cpoLeft == null || cpoRight == null)
                    {
                        return;
                    }
                    switch (side)
                    {
                        case TestSide.LeftMarker:
                            cpoLeft.Visibility = Visibility.Visible;
                            cpoLeft.DataPoint = new Point(x, double.NaN);
                            StartPoint = x;
                            // Keeps the start before the end by pushing the right marker 2 units
                            // past the left one. For example, with right at 500, setting left to
                            // 600 moves right to 602 and EndPoint to 602.
                            if (x >= cpoRight.DataPoint.X)
                            {
                                cpoRight.DataPoint = new Point(x + 2, double.NaN);
                                EndPoint = x + 2;
                            }
                            break;

                        case TestSide.RightMarker:
                            cpoRight.Visibility = Visibility.Visible;
                            cpoRight.DataPoint = new Point(x, double.NaN);
                            EndPoint = x;
                            // Mirror rule: the left marker is pushed 2 units before the right one.
                            // For example, right set to 100 with left at 150 moves left to 98.
                            if (x <= cpoLeft.DataPoint.X)
                            {
                                cpoLeft.DataPoint = new Point(x - 2, double.NaN);
                                StartPoint = x - 2;
                            }
                            break;
                    }
                    break;

                case TestSide.TopMarker:
                case TestSide.BottomMarker:
                    // get all layers that have this marker
                    IEnumerable<ChartPanelObject> markers = from panel
                                                                in chart.View.Layers.Cast<ChartPanel>()
                                                                select
                                                                    panel.Children.SingleOrDefault(
                                                                        t => t.Name == side.ToString());
                    // take only the ones where the marker exists
                    foreach (ChartPanelObject cpo in markers.Where(cpo => cpo != null))
                    {
                        cpo.Visibility = Visibility.Visible;
                        cpo.DataPoint = new Point(double.NaN, x);
                    }
                    break;
            }
        }

        public void HideMarkers()
        {         
            // Collapses every object in every panel layer, not just the four range markers.
            foreach (ChartPanelObject cpo in from marker in chart.View.Layers.Cast<ChartPanel>()
                                               from cpo
                                                   in marker.Children
                                             select cpo)
            {
                cpo.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowLabels()
        {           
            // Applies only to the first series and needs at least one series added.
            DataSeries[0].PointLabelTemplate = Resources["label"] as DataTemplate;
        }
        public void ShowFloatLabels()
        {
            DataSeries[0].PointLabelTemplate = Resources["labelFloat"] as DataTemplate;
        }
        public void ShowMarker(TestSide side)
        {
            foreach (ChartPanelObject cpo in from marker in chart.View.Layers.Cast<ChartPanel>()
                                               from cpo
                                                   in marker.Children where cpo.Name == side.ToString()
                                             select cpo)
            {
                cpo.Visibility = Visibility.Visible;
            }
        }

        public void ShowMarkers()
        {
            // A zero start or end counts as unset, so a marker really placed at 0 is replaced.
            // With MaxX 1000 the defaults are 250 and 750.
            if (StartPoint == 0.0)
            {
                StartPoint = MaxX / 4;
            }
            if (EndPoint == 0.0)
            {
                EndPoint = StartPoint * 3;
            }
            SetMarker(TestSide.LeftMarker, StartPoint);
            SetMarker(TestSide.RightMarker, EndPoint);
            // Raises PointSelected for both markers, so listeners see the default range the same
            // way as a finished drag.
            if (PointSelected == null) return;
            PointSelected(this, TestSide.LeftMarker, StartPoint);
            PointSelected(this, TestSide.RightMarker, EndPoint);
        }

        public void RemoveValue(int seriesIndex, double x)
        {
            if (chart.Dispatcher.CheckAccess()) RemoveValuePrivate(seriesIndex, x);
            else chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => RemoveValuePrivate(seriesIndex, x)));
        }

        public void AddValue(int seriesIndex, double x, double y)
        {
            if (chart.Dispatcher.CheckAccess())
            {
                // BeginUpdate/EndUpdate batch both additions into one redraw.
                chart.BeginUpdate();
                // XValues and Values are paired by index and must grow together.
                DataSeries[seriesIndex].XValues.Add(x);
                DataSeries[seriesIndex].Values.Add(y);
                chart.EndUpdate();
            }
            else
            {
                // Invoke is synchronous, so a background caller waits until the UI thread has
                // added the point.
                chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => AddValue(seriesIndex, x, y)));
            }
        }

        public void AddSeries(string label, string chartType, int color = DefaultLineColor)
        {
            // "datetime" is matched case-insensitively, turns the X axis into a time axis and
            // plots as Line. Any other value must be an exact ChartType name, or Enum.Parse
            // throws.
            if (chartType.ToLower() == "datetime")
            {
                chart.View.AxisX.IsTime = true;
                chartType = "Line";
            }

            _pointsCollectionList.Add(new ObservableCollection<Point>());    
            // On little-endian platforms byte 2 is red, byte 1 green and byte 0 blue; the top byte
            // is ignored and alpha is forced to 255. For example, 0x00FF8000 gives R 255, G 128, B
            // 0.
            byte[] rgbvalues = BitConverter.GetBytes(color);
            var fillColor = Color.FromArgb(255, rgbvalues[2], rgbvalues[1], rgbvalues[0]);
            var transColor = Color.FromArgb(0, 0, 0, 0);
            var newseries = new XYDataSeries
            {
                ChartType = (ChartType?)Enum.Parse(typeof(ChartType), chartType),
                ConnectionStroke = new SolidColorBrush(fillColor),
                ConnectionStrokeThickness = 1,
                SymbolFill = new SolidColorBrush(fillColor),
                SymbolStroke = new SolidColorBrush(fillColor),
                ConnectionFill = new SolidColorBrush(transColor),
                Label = label,
                Values = new DoubleCollection(),
                XValues = new DoubleCollection() 
            };
            // Series indexes used by AddValue, RemoveValue and ClearSeries follow the order of
            // AddSeries calls. DataSeries and chart.Data.Children are kept in the same order.
            DataSeries.Add(newseries);
            chart.Data.Children.Add(newseries);
        }

        public void ToggleSeriesVisibility(int seriesIndex, bool showSeries, int color)
        {
            const bool visible = true;
            // Hiding clears stroke and fill and sets Hidden; color is only used when showing.
            if (!showSeries)
            {
                if (DataSeries[seriesIndex] == null) return;
                    DataSeries[seriesIndex].ConnectionStroke = Brushes.Transparent;
                    DataSeries[seriesIndex].ConnectionFill = Brushes.Transparent;
                    DataSeries[seriesIndex].Display = SeriesDisplay.Hidden;
            }
            else if (showSeries == visible)
            {
                if (DataSeries[seriesIndex] == null) return;
                byte[] rgbvalues = BitConverter.GetBytes(color);
                var strokeColor = Color.FromArgb(255, rgbvalues[2], rgbvalues[1], rgbvalues[0]);
                // Only the connection stroke is rebuilt from color; symbol brushes keep what
                // AddSeries set.
                DataSeries[seriesIndex].ConnectionStroke = new SolidColorBrush(strokeColor);
                DataSeries[seriesIndex].ConnectionFill = null;
                DataSeries[seriesIndex].Display = SeriesDisplay.SkipNaN;
            }
        }

        public void ClearSeries()
        {
            if (chart.Dispatcher.CheckAccess())
            {
                chart.BeginUpdate();
                // Every chart child is cast to XYDataSeries.
                foreach (var series in chart.Data.Children.Cast<XYDataSeries>())
                {
                    series.XValues.Clear();
                    series.Values.Clear();
                }
                chart.EndUpdate();
            }
            else
            {
                chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(ClearSeries));
            }
        }

        public void ClearSeries(int seriesIndex)
        {
            if (chart.Dispatcher.CheckAccess())
            {
                // Indexes past the last series are ignored.
                if (chart.Data.Children.Count <= seriesIndex) return;
                    chart.BeginUpdate();
                    var series = (XYDataSeries)chart.Data.Children[seriesIndex];
                    series.XValues.Clear();
                    series.Values.Clear();
                    chart.EndUpdate();
            }
            else
            {
                chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ClearSeries(seriesIndex)));
            }
        }
        public void HideLegend()
        {
            Legend.Visibility = Visibility.Collapsed;
        }

        public void ShowLegend()
        {
            Legend.Visibility = Visibility.Visible;
        }
        public void ToggleAxisVisibility(string axis, bool visible)
        {
            switch (axis.ToLowerInvariant())
            {
                case "x":
                    chart.View.AxisX.Visible = visible;
                    break;
                case "y":
                    chart.View.AxisY.Visible = visible;
                    break;
            }
        }
        public void HideAxisStroke(string axis)
        {
            switch (axis.ToLowerInvariant())
            {
                case "x":
                    // Fully transparent grid lines hide the stroke while keeping the axis.
                    chart.View.AxisX.MajorGridStroke = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                    break;
                case "y":
                    chart.View.AxisY.MajorGridStroke = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                    // The Y axis also gets fixed major ticks every 50 units.
                    chart.View.AxisY.MajorUnit = 50;
                    break;
            }
        }

        public void SetChartTheme(string themeType)
        {
            // Theme names other than these two leave the chart unchanged.
            switch (themeType)
            {
                case "LightTheme":
                    chart.View.AxisY.AnnoTemplate = Resources["Annotemplate"] as DataTemplate;
                    chart.Theme = chart.TryFindResource(new ComponentResourceKey(typeof(C1Chart), "Office2007Silver")) as ResourceDictionary;
                    break;
                case "DarkTheme":
                    chart.View.AxisY.AnnoTemplate = Resources["Annotemplate"] as DataTemplate;
                    chart.BorderBrush = new SolidColorBrush(Colors.White);
                    chart.BorderThickness = new Thickness(1);
                    // With no theme, the chart keeps its own default look plus a white border.
                    chart.Theme = null;
                    break;
            }
    
        }

        public void SetThreshold(double x)
        {
            ChartPanelObject cpo = null;
            foreach (ChartPanel panel in chart.View.Layers)
            {
                cpo = panel.Children.SingleOrDefault(t => t.Name == "Threshold");
                if (cpo != null) break;
            }
            if (cpo == null) return;
                cpo.Visibility = Visibility.Visible;
                // Level lines take data Y only; X is NaN.
                cpo.DataPoint = new Point(double.NaN, x);
        }

        void AddMarker(TestSide side, double x)
        {
            // Each side is created once; later calls for the same side do nothing, including
            // ignoring x.
            if (_markers[(int)side] != null) return;
            // Only the four marker sides have a template here.
            switch (side)
            {
                case TestSide.LeftMarker:
                    _markers[(int)side] = (DataTemplate)Resources["leftmarker"];
                    break;
                case TestSide.RightMarker:
                    _markers[(int)side] = (DataTemplate)Resources["rightmarker"];
                    break;
                case TestSide.TopMarker:
                    _markers[(int)side] = (DataTemplate)Resources["topmarker"];
                    break;
                case TestSide.BottomMarker:
                    _markers[(int)side] = (DataTemplate)Resources["bottommarker"];
                    break;
            }

            // LoadContent builds a new object from the template. Its Name must equal the TestSide
            // member name, because GetMarker, SetMarker and ShowMarker find markers by comparing
            // Name with side.ToString().
            var cpo = _markers[(int)side].LoadContent() as ChartPanelObject;
            if (cpo == null) return;
            switch (side)
            {
                case TestSide.RightMarker:
                case TestSide.LeftMarker:
                    // Range markers follow data X only, with Y as NaN, and can be dragged with the
                    // left mouse button.
                    cpo.DataPoint = new Point(x, double.NaN);
                    cpo.Attach = ChartPanelAttach.DataX;
                    cpo.Action = ChartPanelAction.LeftMouseButtonDrag;
                    cpo.MouseLeftButtonUp += LeftButtonUp;
                    // LeftButtonUp casts this Tag back to TestSide.
                    cpo.Tag = side;
                    cpo.DataPointChanged += (s, e) =>
                        {
                            if (PointSelecting != null)
                            {
                                PointSelecting(this, side, cpo.DataPoint.X);
                            }
                        };
                    break;
                case TestSide.TopMarker:
                case TestSide.BottomMarker:
                    // Level lines follow data Y only and cannot be dragged.
                    cpo.DataPoint = new Point(double.NaN, x);
                    cpo.Attach = ChartPanelAttach.DataY;
                    cpo.Action = ChartPanelAction.None;
                    break;
            }
            // Keeps markers inside the axis limits.
            cpo.UseAxisLimits = true;
            _panel.Children.Add(cpo);
        }

        private void LeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var cpo = sender as ChartPanelObject;
            if (cpo == null) return;
            var handler = PointSelected;
            if (handler != null) handler(this, (TestSide)cpo.Tag, cpo.DataPoint.X);
        }

        void RemoveValuePrivate(int seriesIndex, double x)
        {
            chart.BeginUpdate();
            // X is matched by exact double equality, and only the first match is removed;
            // duplicate X values stay.
            var index = DataSeries[seriesIndex].XValues.IndexOf(x);
            if (index > -1)
            {
                DataSeries[seriesIndex].XValues.RemoveAt(index);
                DataSeries[seriesIndex].Values.RemoveAt(index);
            }
            chart.EndUpdate();
        }

        public void Zoom()
        {
            var leftDataPoint = GetMarker(TestSide.LeftMarker);
            var rightDataPoint = GetMarker(TestSide.RightMarker);
            // A right marker still at X 0 counts as not yet placed, and the zoom is skipped.
            if (rightDataPoint == 0) return;
            // Pads the range by 100 X units on each side. For example, markers at 400 and 900 give
            // an X axis from 300 to 1000.
            chart.View.AxisX.Min = leftDataPoint - 100;
            chart.View.AxisX.Max = rightDataPoint + 100;
            // The bounds start swapped so that the first value in range replaces each one. With an
            // axis of 0 to 500 and values of 120 to 340, Y becomes 120 to 340.
            double minY = chart.View.AxisY.Max;
            double maxY = chart.View.AxisY.Min;

            foreach (XYDataSeries series in chart.Data.Children.Select(child => child as XYDataSeries))
            {
                double? firstVisibleX =
                    series.XValues.Cast<double?>().FirstOrDefault(t => t >= leftDataPoint);
                double? lastVisibleX =
                    series.XValues.Cast<double?>().LastOrDefault(t => t <= rightDataPoint);
                // A series with no X between the markers ends the method; Y limits set from
                // earlier series stay.
                if (firstVisibleX == null || lastVisibleX == null) return;
                int firstVisibleX2 = series.XValues.IndexOf(firstVisibleX.Value);
                int lastVisibleX2 = series.XValues.IndexOf(lastVisibleX.Value);

                for (int i = firstVisibleX2; i < lastVisibleX2; i++)
                {
                    double data = series.Values[i];
                    if (series.Values[i] > maxY)
                    {
                        maxY = data;
                    }

                    if (series.Values[i] < minY)
                    {
                        minY = data;
                    }
                }
                chart.View.AxisY.Min = minY;
                chart.View.AxisY.Max = maxY;
            }
        }

        
    }   
}
