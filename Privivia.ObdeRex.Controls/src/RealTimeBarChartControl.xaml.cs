using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Label = System.Windows.Controls.Label;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for RealTimeBarChartControl.xaml
    /// </summary>
    public partial class RealTimeBarChartControl
    {
        private com.quinncurtis.chart2dnet.ChartView _chartView;
        private com.quinncurtis.chart2dnet.CartesianCoordinates _coordinates;
        /// <summary>
        /// Index i holds the process variable of the i-th bar added by AddBar. SetRealtimeValue
        /// relies on that order.
        /// </summary>
        private List<com.quinncurtis.rtgraphnet.RTProcessVar> _processVars;

        // Bar attributes
        private const double BarWidth = 1;
        private const double BarBase = 0.0; // y-value which is the base of the bar
        private const int BarJust = 0;  // justification, segment i is from i to (i+1)
        private const int BarOrient = 1; // vertically oriented bar or column chart

        public RealTimeBarChartControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bar is that zero-based index. A value outside the bars added so far throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetRealtimeValue(int bar, double x, double y)
        {
            _processVars[bar].SetCurrentValue(x, y);
            _chartView.UpdateDraw();
        }

        public void AddBar(int color, int min, int max)
        {
            // Only the low three bytes are used, read as R, G, B from byte 2 down to byte 0, with
            // alpha forced to 255. For example, 0x11223344 gives R=0x22, G=0x33, B=0x44, as in
            // the line chart.
            var colorBytes = BitConverter.GetBytes(color);
            var drawColor = Color.FromArgb(255, colorBytes[2], colorBytes[1], colorBytes[0]);
            // BarWidth also serves as the outline width here.
            var attributes = new com.quinncurtis.chart2dnet.ChartAttribute(drawColor, BarWidth, System.Drawing.Drawing2D.DashStyle.Solid, drawColor);
            var processVar = new com.quinncurtis.rtgraphnet.RTProcessVar("Random", attributes)
            {
                MinimumValue = min,
                MaximumValue = max,
                DefaultMinimumDisplayValue = min,
                DefaultMaximumDisplayValue = max,
                DatasetEnableUpdate = true,
                AutoTruncateDataset = false
            };


            // Create the indicator and attach the barAtt line attributes. The last parameter to the
            // constructor is the bar orientation (vertical, horizontal, three dimensional vertical, three
            // dimensional horizontal).
            var rtbar = new com.quinncurtis.rtgraphnet.RTBarIndicator(_coordinates, processVar, BarWidth, BarBase,
                                                                      attributes, BarJust, BarOrient);
            rtbar.SegmentSpacing = 1;
            rtbar.SegmentWidth = 1;
            rtbar.SegmentValueRoundMode = 2;
            rtbar.SegmentCornerRadius = 0;
            rtbar.IndicatorSubType = 2;

            // This is the indicator's background (something to draw before the bars are drawn). Not necessary but
            // interesting.

            var rtbarBackground = rtbar.IndicatorBackground;
            rtbarBackground.SetColor(Color.White);

            // The process variable is added together with its indicator, so list positions stay
            // aligned with bar order.
            _processVars.Add(processVar);
            _chartView.AddChartObject(rtbar);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Attach the ChartView to the window.
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }

        /// <summary>
        /// Must run before AddBar and before the control loads. Calling it again starts a new list
        /// and view, dropping every bar added so far.
        /// </summary>
        public void InitializeChart()
        {
            _processVars = new List<com.quinncurtis.rtgraphnet.RTProcessVar>();
            _chartView = new com.quinncurtis.chart2dnet.ChartView
            {
                BackColor = Color.White,
                Location = new Point(12, 12),
                Size = new Size(800, 400)
            };

            // The scale is fixed: x from 0 to 1, y from 0 to 5000, whatever min and max are given
            // to AddBar.
            _coordinates = new com.quinncurtis.chart2dnet.CartesianCoordinates(
                0.0, 0, 1, 5000);
            // The plot area covers 10% to 90% of the view on both axes.
            _coordinates.SetGraphBorderDiagonal(0.1, 0.1, 0.9, 0.9);


            var axis = new com.quinncurtis.chart2dnet.LinearAxis(_coordinates, com.quinncurtis.chart2dnet.ChartObj.Y_AXIS);
            axis.LineColor = Color.Black;
            _chartView.AddChartObject(axis);
        }
    }
}
