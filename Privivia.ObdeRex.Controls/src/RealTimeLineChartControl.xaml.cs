using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Label = System.Windows.Controls.Label;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;


namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for RealTimeLineChartControl.xaml
    /// </summary>
    public partial class RealTimeLineChartControl
    {
        private com.quinncurtis.chart2dnet.ChartView _chartView;
        private com.quinncurtis.rtgraphnet.RTScrollFrame _scrollFrame;
        private com.quinncurtis.chart2dnet.ElapsedTimeCoordinates _coordinates;

        /// <summary>
        /// Keyed by sensor id. AddLine throws ArgumentException on a duplicate id at the first Add,
        /// before anything is attached to the chart.
        /// </summary>
        private Dictionary<float, com.quinncurtis.rtgraphnet.RTProcessVar> _processVars;
        private Dictionary<float, com.quinncurtis.rtgraphnet.RTSimpleSingleValuePlot> _valuePlots;

        private readonly com.quinncurtis.chart2dnet.ElapsedTimeAxisLabels _xLabel = new com.quinncurtis.chart2dnet.ElapsedTimeAxisLabels();

        private readonly com.quinncurtis.chart2dnet.NumericAxisLabels _yLabel = new com.quinncurtis.chart2dnet.NumericAxisLabels();
        private int _minValueY;

        /// <summary>
        /// Unlike MaxValueY and MaxValueX, changing this after InitializeChart updates the live y
        /// scale start and the minimum of every existing line.
        /// </summary>
        public int MinValueY
        {
            get { return _minValueY; }
            set
            {
                _minValueY = value;

                if (_coordinates != null)
                {
                    _coordinates.SetScaleStartY(value);
                }

                if (_processVars != null)
                {
                    foreach (var processVar in _processVars)
                    {
                        processVar.Value.MinimumValue = value;
                    }
                }
            }
        }

        /// <summary>
        /// Read only by InitializeChart and AddLine. A change reaches the scale at the next
        /// initialization and applies only to lines added afterwards.
        /// </summary>
        public int MaxValueY { get; set; }

        /// <summary>
        /// Length of the visible time window in seconds, read only by InitializeChart. For example,
        /// 10 gives a window from 0 to 10 s.
        /// </summary>
        public int MaxValueX { get; set; }

        /// <summary>
        /// The label objects exist from construction, so titles can be set before InitializeChart.
        /// </summary>
        public string AxisXLabel
        {
            get { return _xLabel.TextString; }
            set { _xLabel.TextString = value; }
        }

        public string AxisYLabel
        {
            get { return _yLabel.TextString; }
            set { _yLabel.TextString = value; }
        }

        public RealTimeLineChartControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the control loads, because WindowLoaded hosts whatever _chartView holds
        /// at that moment. Theme is filled in before any ChartControlTheme colour is read.
        /// </summary>
        public override void InitializeChart()
        {
            if (string.IsNullOrEmpty(Theme))
            {
                Theme = "Dark";
            }

            // Calling this again replaces both dictionaries and the view, so all earlier lines are
            // lost.
            _processVars = new Dictionary<float, com.quinncurtis.rtgraphnet.RTProcessVar>();
            _valuePlots = new Dictionary<float, com.quinncurtis.rtgraphnet.RTSimpleSingleValuePlot>();

            _chartView = new com.quinncurtis.chart2dnet.ChartView
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = ChartControlTheme.BackColor,
                Location = new Point(0, 0)
            };

            var startDatetime = TimeSpan.FromSeconds(0);
            var endDatetime = TimeSpan.FromSeconds(MaxValueX);


            _coordinates = new com.quinncurtis.chart2dnet.ElapsedTimeCoordinates(startDatetime, MinValueY, endDatetime, MaxValueY);

            // The plot area covers 10% to 90% of the view on both axes.
            _coordinates.SetGraphBorderDiagonal(0.1, 0.1, 0.9, 0.9);

            // initialize backgrounds
            var background0 = new com.quinncurtis.chart2dnet.Background(_coordinates, 0, ChartControlTheme.BackColor);

            var backgroundGraph = new com.quinncurtis.chart2dnet.Background(_coordinates, 1, ChartControlTheme.BackColor);

            _chartView.AddChartObject(background0);
            _chartView.AddChartObject(backgroundGraph);

            // The axis are normally configured automatically when they are created
            var xAxis = new com.quinncurtis.chart2dnet.ElapsedTimeAxis(_coordinates, com.quinncurtis.chart2dnet.ChartObj.X_AXIS);
            xAxis.LineColor = ChartControlTheme.AxisColor;

            var yAxis = new com.quinncurtis.chart2dnet.LinearAxis(_coordinates, com.quinncurtis.chart2dnet.ChartObj.Y_AXIS);
            yAxis.LineColor = ChartControlTheme.AxisColor;

            _chartView.AddChartObject(xAxis);
            _chartView.AddChartObject(yAxis);

            var xGrid = new com.quinncurtis.chart2dnet.Grid(xAxis, yAxis, com.quinncurtis.chart2dnet.ChartObj.X_AXIS, 0);
            var yGrid = new com.quinncurtis.chart2dnet.Grid(xAxis, yAxis, com.quinncurtis.chart2dnet.ChartObj.Y_AXIS, 0);

            // You can easily change the grid attributes
            xGrid.SetColor(ChartControlTheme.AxisColor);
            xGrid.SetLineWidth(1.0);
            xGrid.SetLineStyle(DashStyle.Dot);
            yGrid.SetColor(ChartControlTheme.AxisColor);
            yGrid.SetLineWidth(1.0);
            yGrid.SetLineStyle(DashStyle.Dot);


            _chartView.AddChartObject(xGrid);
            _chartView.AddChartObject(yGrid);

            // This section of code initiallizes the axis title objects.
            _xLabel.BaseAxis = xAxis;
            _xLabel.FillColor = ChartControlTheme.AxisColor;
            _xLabel.LineColor = ChartControlTheme.AxisColor;
            _xLabel.TextFont = new Font("Segoe UI", 9);
            _xLabel.TextString = AxisXLabel;


            _yLabel.BaseAxis = yAxis;
            _yLabel.FillColor = ChartControlTheme.AxisColor;
            _yLabel.LineColor = ChartControlTheme.AxisColor;
            _yLabel.TextFont = new Font("Segoe UI", 9);
            _yLabel.TextString = AxisYLabel;

            _chartView.AddChartObject(_xLabel);
            _chartView.AddChartObject(_yLabel);

            // Lines are attached to this frame one at a time in AddLine.
            _scrollFrame = CreateScrollFrame();
        }

        public override void AddPlot(ISensor sensor, params object[] arguments)
        {
            AddLine(sensor.SensorId, sensor.Color);
        }

        public override void RemovePlot(ISensor sensor)
        {
            RemoveLine(sensor.SensorId);
        }

        /// <summary>
        /// Removes the plots from the view and empties both dictionaries, so the same sensor ids
        /// can be added again afterwards.
        /// </summary>
        public override void Reset()
        {
            foreach (var plot in _valuePlots)
            {
                _chartView.DeleteChartObject(plot.Value);
            }

            _valuePlots.Clear();
            _processVars.Clear();
            RebuildScrollFrame();
        }

        public override void SetValue(ISensor sensor, double x, double y)
        {
            SetRealtimeValue(sensor.SensorId, x, y);
        }

        public void AddLine(float sensorId, int color)
        {
            // Only the low three bytes are used, read as R, G, B from byte 2 down to byte 0, with
            // alpha forced to 255. For example, 0x00FF8000 gives R=0xFF, G=0x80, B=0x00.
            var colorBytes = BitConverter.GetBytes(color);

            var plotAttribute = new com.quinncurtis.chart2dnet.ChartAttribute(System.Drawing.Color.FromArgb(255, colorBytes[2], colorBytes[1], colorBytes[0]), 1, DashStyle.Solid);

            // No dataset is given here. The plot is paired with the process variable through the
            // RTSimpleSingleValuePlot below.
            var plot = new com.quinncurtis.chart2dnet.SimpleLinePlot(_coordinates, null, plotAttribute);

            var processVar = new com.quinncurtis.rtgraphnet.RTProcessVar("Random", plotAttribute)
            {
                MinimumValue = MinValueY,
                MaximumValue = MaxValueY,
                DefaultMinimumDisplayValue = MinValueY,
                DefaultMaximumDisplayValue = MaxValueY,
                DatasetEnableUpdate = true,
                AutoTruncateDataset = false
            };

            var scrollvalueplot = new com.quinncurtis.rtgraphnet.RTSimpleSingleValuePlot(_coordinates, plot, processVar);

            _processVars.Add(sensorId, processVar);

            _valuePlots.Add(sensorId, scrollvalueplot);

            _scrollFrame.AddProcessVar(processVar);

            // Attach chart objects to chart
            _chartView.AddChartObject(_scrollFrame);
            _chartView.AddChartObject(scrollvalueplot);
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void RemoveLine(float sensorId)
        {
            if (!_valuePlots.ContainsKey(sensorId) || !_processVars.ContainsKey(sensorId))
            {
                return;
            }

            _chartView.DeleteChartObject(_valuePlots[sensorId]);
            _valuePlots.Remove(sensorId);
            _processVars.Remove(sensorId);
            RebuildScrollFrame();
        }

        private com.quinncurtis.rtgraphnet.RTScrollFrame CreateScrollFrame()
        {
            return new com.quinncurtis.rtgraphnet.RTScrollFrame(_chartView, _coordinates, 12)
            {
                FastClipMode = 0,
                ScrollScaleModeY = 1,
                ScrollRescaleMargin = 0.01
            };
        }

        /// <summary>
        /// Replaces the scroll frame with one that holds only the variables still in the map.
        /// </summary>
        private void RebuildScrollFrame()
        {
            _chartView.DeleteChartObject(_scrollFrame);
            _scrollFrame = CreateScrollFrame();
            foreach (var processVar in _processVars)
            {
                _scrollFrame.AddProcessVar(processVar.Value);
            }
            if (_processVars.Count > 0)
            {
                _chartView.AddChartObject(_scrollFrame);
            }
        }

        /// <summary>
        /// Readings for sensors without a line, and any reading in design mode, are dropped
        /// silently. Each accepted reading redraws the whole view.
        /// </summary>
        public void SetRealtimeValue(float sensorId, double x, double y)
        {
            if (_chartView.IsDesignMode || !_processVars.ContainsKey(sensorId))
            {
                return;
            }

            _processVars[sensorId].SetCurrentValue(x, y);
            _chartView.UpdateDraw();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Attach the ChartView to the window.
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }
    }
}
