/*
 * Draws a set of live bar gauges on one shared Y scale of 0 to 5000, in a hosted Windows Forms
 * ChartView. InitializeChart creates the view, the coordinates and the Y axis, and empties the bar
 * list. Each AddBar call then appends a process variable and a bar indicator bound to it. Bars are
 * addressed by the order in which they were added. SetRealtimeValue pushes a value pair into the
 * chosen bar and redraws the whole view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using com.quinncurtis.chart2dnet;
using com.quinncurtis.rtgraphnet;

namespace Privivia.ObdeRex.Controls.Charts
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class RealTimeBarChartControl
    {
        private ChartView _chartView;
        private CartesianCoordinates _coordinates;
        /// <summary>
        /// Indexed in the order AddBar was called, so the first bar added is index 0.
        /// </summary>
        private List<RTProcessVar> _processVars;

        // Default values to instantiate a barIndicator.
        private const double BarWidth = 1.0;
        private const double BarBase = 0.0;
        private const int BarJust = 0;
        private const int BarOrient = 1;


        public RealTimeBarChartControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An index outside 0 to count minus one makes the list throw ArgumentOutOfRangeException
        /// before anything is drawn.
        /// </summary>
        public void SetRealtimeValue(int bar, double x, double y)
        {
            _processVars[bar].SetCurrentValue(x, y);
            _chartView.UpdateDraw();
        }

        public void AddBar(int color, int min, int max)
        {
            // The int is split into its bytes in machine order, lowest byte first on little-endian
            // machines, and the bytes are read as blue, green, red with the bar always opaque; for
            // example 0x11223344 gives red 0x22, green 0x33, blue 0x44.
            byte[] bytes = BitConverter.GetBytes(color);
            Color barColor = Color.FromArgb(255, bytes[2], bytes[1], bytes[0]);

            ChartAttribute indicatorAttributes = new ChartAttribute(barColor, 1, DashStyle.Solid, barColor);

            // min and max set both the value limits and the default display range of this bar.
            RTProcessVar processVar = new RTProcessVar("Random", indicatorAttributes)
            {
                MinimumValue = min,
                MaximumValue = max,
                DefaultMinimumDisplayValue = min,
                DefaultMaximumDisplayValue = max,
                DatasetEnableUpdate = true,
                AutoTruncateDataset = false
            };

            RTBarIndicator barIndicator = new RTBarIndicator(_coordinates, processVar,
                                                             BarWidth, BarBase,
                                                             indicatorAttributes,
                                                             BarJust, BarOrient);
            barIndicator.SegmentSpacing = 1;
            barIndicator.SegmentWidth = 1;
            barIndicator.SegmentValueRoundMode = 2;
            barIndicator.SegmentCornerRadius = 0;
            barIndicator.IndicatorSubType = 2;
            barIndicator.IndicatorBackground.SetColor(Color.White);

            // The variable goes into the list and its bar goes into the view in the same call, so
            // each list index stays paired with its bar.
            _processVars.Add(processVar);
            _chartView.AddChartObject(barIndicator);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }

        public void InitializeChart()
        {
            _processVars = new List<RTProcessVar>();
            _chartView = new ChartView
            {
                BackColor = Color.White,
                Location = new System.Drawing.Point(12, 12),
                Size = new System.Drawing.Size(800, 400)
            };

            _coordinates = new CartesianCoordinates(0.0, 0.0, 1.0, 5000.0);
            _coordinates.SetGraphBorderDiagonal(0.10, 0.10, 0.90, 0.90);

            LinearAxis yaxis = new LinearAxis(_coordinates, ChartObj.Y_AXIS);
            yaxis.LineColor = Color.Black;

            _chartView.AddChartObject(yaxis);
        }
    }
}
