/*
 * Shows one live value as an arc-shaped meter, drawn by a Windows Forms ChartView hosted inside
 * this WPF control. InitializeChart builds the view, the process variable and the arc indicator
 * bound to it. WindowLoaded places that view in the grid, so InitializeChart has to run before the
 * Loaded event. SetRealtimeValue then feeds each new reading to the shared process variable and
 * redraws.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using com.quinncurtis.chart2dnet;
using com.quinncurtis.rtgraphnet;

namespace Privivia.ObdeRex.Controls.Charts
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class RealTimeArcMeterControl
    {
        private ChartView _chartView;
        /// <summary>
        /// Holds the current reading; the indicator reads from this object, so every update goes
        /// through it.
        /// </summary>
        private RTProcessVar _processVar;

        public RealTimeArcMeterControl()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }

        public void InitializeChart()
        {
            _chartView = new ChartView
            {
                BackColor = Color.Black,
                Location = new System.Drawing.Point(50, 50),
                Size = new System.Drawing.Size(300, 300)
            };

            // The variable's declared range is -360 to 360, while the meter coordinates below span
            // 0 to 360.
            _processVar = new RTProcessVar("First", new ChartAttribute(Color.Green, 1, System.Drawing.Drawing2D.DashStyle.Solid, Color.Green))
            {
                MinimumValue = -360,
                MaximumValue = 360
            };

            ChartAttribute indicatorAttributes = new ChartAttribute(Color.OrangeRed, 0.0, System.Drawing.Drawing2D.DashStyle.Solid, Color.Orange);
            RTMeterCoordinates meterCoordinates = new RTMeterCoordinates(0.0, 360.0, 0.0, 360.0, false, 0, -0.02, 0.50);
            indicatorAttributes.Gradient = new ChartGradient(meterCoordinates, 4, new Color[] { Color.OrangeRed, Color.Orange }, new double[] { 0, 50 }, 40);
            meterCoordinates.SetGraphBorderDiagonal(0, 0, 0.25, 0.45);

            RTMeterArcIndicator indicator = new RTMeterArcIndicator(meterCoordinates, _processVar)
            {
                IndicatorSubtype = 4,
                InnerValueArcNormalized = 0.65,
                OuterValueArcNormalized = 0.85
            };
            indicator.SetChartObjAttributes(indicatorAttributes);


            _chartView.AddChartObject(indicator);
        }

        /// <summary>
        /// Throws NullReferenceException if InitializeChart has not run, since both fields are only
        /// set there.
        /// </summary>
        public void SetRealtimeValue(double value)
        {
            _processVar.SetCurrentValue(value);
            _chartView.UpdateDraw();
        }
    }
}
