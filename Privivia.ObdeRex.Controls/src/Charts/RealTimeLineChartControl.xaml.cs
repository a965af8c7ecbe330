/*
 * Plots live sensor readings as scrolling lines against elapsed time, in a hosted Windows Forms
 * ChartView. InitializeChart builds the view, the coordinates, axes, grids, labels and an
 * RTScrollFrame, so the X and Y limits must be set before it runs; WindowLoaded then puts the view
 * in the grid. Each sensor gets one RTProcessVar and one RTSimpleSingleValuePlot, stored under its
 * SensorId in two dictionaries kept in step. AddPlot, RemovePlot and SetValue map the base chart
 * calls onto AddLine, RemoveLine and SetRealtimeValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media.Animation;
using com.quinncurtis.chart2dnet;
using com.quinncurtis.rtgraphnet;

namespace Privivia.ObdeRex.Controls.Charts
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class RealTimeLineChartControl
    {
        private ChartView _chartView;
        private RTScrollFrame _scrollFrame;
        private ElapsedTimeCoordinates _coordinates;
        private readonly ElapsedTimeAxisLabels _xLabel = new ElapsedTimeAxisLabels();
        private readonly NumericAxisLabels _yLabel = new NumericAxisLabels();
        /// <summary>
        /// Both maps are keyed by sensor id and always gain and lose entries together in AddLine,
        /// RemoveLine and Reset.
        /// </summary>
        private Dictionary<float, RTProcessVar> _processVars;
        private Dictionary<float, RTSimpleSingleValuePlot> _valuePlots;
        private int _minValueY;

        /// <summary>
        /// Setting this after InitializeChart also moves the Y scale start and the lower limit of
        /// every existing line; before that, the value is only stored for InitializeChart and
        /// AddLine to read.
        /// </summary>
        public int MinValueY
        {
            get => _minValueY;
            set
            {
                _minValueY = value;
                _coordinates?.SetScaleStartY(value);
                if (_processVars != null) {
                    foreach (var pair in _processVars)
                        pair.Value.MinimumValue = value;
                }
            }
        }

        /// <summary>
        /// These are read only in InitializeChart, and MaxValueY also in AddLine, so later changes
        /// don't rescale the existing coordinates.
        /// </summary>
        public int MaxValueY { get; set; }
        public int MaxValueX { get; set; } // in seconds

        /// <summary>
        /// Both label texts live in label objects created with the control, so they can be set
        /// before InitializeChart and are kept when it runs.
        /// </summary>
        public string AxisXLabel
        {
            get => _xLabel.TextString;
            set => _xLabel.TextString = value;
        }

        public string AxisYLabel
        {
            get => _yLabel.TextString;
            set => _yLabel.TextString = value;
        }

        public RealTimeLineChartControl()
        {
            InitializeComponent();
        }

        public override void InitializeChart()
        {
            if (string.IsNullOrEmpty(Theme))
                Theme = "Dark";

            _processVars = new Dictionary<float, RTProcessVar>();
            _valuePlots = new Dictionary<float, RTSimpleSingleValuePlot>();
            _chartView = new ChartView
            {
                AutoSize = true,
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                BackColor = ChartControlTheme.BackColor,
                Location = new System.Drawing.Point(0, 0)
            };

            TimeSpan min = TimeSpan.FromSeconds(0);
            TimeSpan max = TimeSpan.FromSeconds(MaxValueX);

            // For example, MaxValueX 10, MinValueY 0 and MaxValueY 1000 give a plot area from 0 to
            // 10 seconds by 0 to 1000.
            _coordinates = new ElapsedTimeCoordinates(min, MinValueY, max, MaxValueY);
            // Places the plot area in the middle 80 percent of the view, leaving a 10 percent
            // margin on each side for axes and labels.
            _coordinates.SetGraphBorderDiagonal(0.10, 0.10, 0.90, 0.90);

            // Fills chart background and plotting frame background
            Background chartBackground = new Background(_coordinates, 0, ChartControlTheme.BackColor);
            Background plottingframeBackground = new Background(_coordinates, 1, ChartControlTheme.BackColor);

            _chartView.AddChartObject(chartBackground);
            _chartView.AddChartObject(plottingframeBackground);

            ElapsedTimeAxis xaxis = new ElapsedTimeAxis(_coordinates, ChartObj.X_AXIS)
            {
                LineColor = ChartControlTheme.AxisColor
            };

            LinearAxis yaxis = new LinearAxis(_coordinates, ChartObj.Y_AXIS)
            {
                LineColor = ChartControlTheme.AxisColor
            };

            _chartView.AddChartObject(xaxis);
            _chartView.AddChartObject(yaxis);

            // Horizontal and vertical grids.
            com.quinncurtis.chart2dnet.Grid gridx = new com.quinncurtis.chart2dnet.Grid(xaxis, yaxis, ChartObj.X_AXIS, 0);
            com.quinncurtis.chart2dnet.Grid gridy = new com.quinncurtis.chart2dnet.Grid(xaxis, yaxis, ChartObj.Y_AXIS, 0);

            gridx.SetColor(ChartControlTheme.AxisColor);
            gridx.SetLineWidth(1.0);
            gridx.SetLineStyle(DashStyle.Dot);
            gridy.SetColor(ChartControlTheme.AxisColor);
            gridy.SetLineWidth(1.0);
            gridy.SetLineStyle(DashStyle.Dot);
            _chartView.AddChartObject(gridx);
            _chartView.AddChartObject(gridy);

            _xLabel.BaseAxis = xaxis;
            _xLabel.FillColor = ChartControlTheme.AxisColor;
            _xLabel.LineColor = ChartControlTheme.AxisColor;
            _xLabel.TextFont = new Font(@"Segoe UI", 9);
            _xLabel.TextString = AxisXLabel;

            _yLabel.BaseAxis = yaxis;
            _yLabel.FillColor = ChartControlTheme.AxisColor;
            _yLabel.LineColor = ChartControlTheme.AxisColor;
            _yLabel.TextFont = new Font(@"Segoe UI", 9);
            _yLabel.TextString = AxisYLabel;

            _chartView.AddChartObject(_xLabel);
            _chartView.AddChartObject(_yLabel);

            // The frame starts with no process variables; AddLine attaches each line's variable to
            // it.
            _scrollFrame = new RTScrollFrame(_chartView, _coordinates, 12)
            {
                FastClipMode = 0,
                ScrollScaleModeY = 1,
                ScrollRescaleMargin = 0.01
            };
        }

        /// <summary>
        /// Uses only the sensor's id and colour; the extra arguments are ignored.
        /// </summary>
        public override void AddPlot(Domain.Interfaces.Sensors.ISensor sensor, params object[] arguments)
        {
            AddLine(sensor.SensorId, sensor.Color);
        }

        public override void RemovePlot(Domain.Interfaces.Sensors.ISensor sensor)
        {
            RemoveLine(sensor.SensorId);
        }

        /// <summary>
        /// Deletes every line plot from the view and empties both maps, so later values for those
        /// ids are ignored until AddLine runs again.
        /// </summary>
        public override void Reset()
        {
            foreach (var pair in _valuePlots)
                _chartView.DeleteChartObject(pair.Value);
            _valuePlots.Clear();
            _processVars.Clear();
            RebuildScrollFrame();
        }

        public override void SetValue(Domain.Interfaces.Sensors.ISensor sensor, double x, double y)
        {
            SetRealtimeValue(sensor.SensorId, x, y);
        }

        public void AddLine(float sensorId, int color)
        {
            // The int is read as 0xAARRGGBB with alpha forced to 255; on a little-endian machine
            // 0x00FF8000 gives red 0xFF, green 0x80 and blue 0x00.
            byte[] bytes = BitConverter.GetBytes(color);
            ChartAttribute indicatorAttributes = new ChartAttribute(Color.FromArgb(255, bytes[2], bytes[1], bytes[0]), 1, DashStyle.Solid);
            SimpleLinePlot plotLine = new SimpleLinePlot(_coordinates, null, indicatorAttributes);

            RTProcessVar processVar = new RTProcessVar("Random", indicatorAttributes)
            {
                MinimumValue = MinValueY,
                MaximumValue = MaxValueY,
                DefaultMinimumDisplayValue = MinValueY,
                DefaultMaximumDisplayValue = MaxValueY,
                DatasetEnableUpdate = true,
                AutoTruncateDataset = false
            };
            RTSimpleSingleValuePlot plot = new RTSimpleSingleValuePlot(_coordinates, plotLine, processVar);

            // A sensor id that is already present makes Dictionary.Add throw ArgumentException
            // here, before the variable reaches the scroll frame or the view.
            _processVars.Add(sensorId, processVar);
            _valuePlots.Add(sensorId, plot);
            _scrollFrame.AddProcessVar(processVar);

            _chartView.AddChartObject(_scrollFrame);
            _chartView.AddChartObject(plot);
        }

        /// <summary>
        /// Unknown ids do nothing; a known id has its plot deleted from the view and both map
        /// entries dropped.
        /// </summary>
        public void RemoveLine(float sensorId)
        {
            if (!_valuePlots.ContainsKey(sensorId) || !_processVars.ContainsKey(sensorId))
                return;

            _chartView.DeleteChartObject(_valuePlots[sensorId]);

            _valuePlots.Remove(sensorId);
            _processVars.Remove(sensorId);
            RebuildScrollFrame();
        }

        /// <summary>
        /// Replaces the scroll frame with one that holds only the variables still in the map.
        /// </summary>
        private void RebuildScrollFrame()
        {
            _chartView.DeleteChartObject(_scrollFrame);
            _scrollFrame = new RTScrollFrame(_chartView, _coordinates, 12)
            {
                FastClipMode = 0,
                ScrollScaleModeY = 1,
                ScrollRescaleMargin = 0.01
            };
            foreach (var pair in _processVars)
                _scrollFrame.AddProcessVar(pair.Value);
            if (_processVars.Count > 0)
                _chartView.AddChartObject(_scrollFrame);
        }

        public void SetRealtimeValue(float sensorId, double x, double y)
        {
            // Values are dropped in design mode and for ids not added with AddLine; each accepted
            // value triggers a full redraw.
            if (_chartView.IsDesignMode || !_processVars.ContainsKey(sensorId))
                return;

            _processVars[sensorId].SetCurrentValue(x, y);
            _chartView.UpdateDraw();
        }

        /// <summary>
        /// InitializeChart must have run before Loaded so that the host gets the built view.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }
    }
}
