using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Forms.Integration;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    ///     Interaction logic for RealTimeArcMeterControl.xaml
    /// </summary>
    public partial class RealTimeArcMeterControl
    {
        private com.quinncurtis.chart2dnet.ChartView _chartView;
        private com.quinncurtis.rtgraphnet.RTProcessVar _processVar;

        public RealTimeArcMeterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeChart must run before the control loads. Otherwise the host gets a null child,
        /// and SetRealtimeValue later throws NullReferenceException.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Attach the ChartView to the window.
            grid.Children.Add(new WindowsFormsHost { Child = _chartView });
        }

        //
        // The following function initializes the chart control ChartView and adds chart objects to it. It creates
        // an RTProcessVar 'processVar' and connects it to a new arc meter indicator. The meter indicator is filled
        // with an orange-red to orange gradient. Then the indicator is added to the chartview object.
        // To change the chart so that different readings are displayed, change the value of processVar.
        //
        public void InitializeChart()
        {
            // create the chart view with a black background
            _chartView = new com.quinncurtis.chart2dnet.ChartView
            {
                BackColor = Color.Black,
                Location = new Point(50, 50),
                Size = new Size(300, 300)
            };

            // The process variable accepts -360 to 360, while the meter scale set up below spans 0
            // to 360.
            _processVar = new com.quinncurtis.rtgraphnet.RTProcessVar("First",
                                                                      new com.quinncurtis.chart2dnet.ChartAttribute(
                                                                          Color.Green,
                                                                          1,
                                                                          DashStyle.Solid,
                                                                          Color.Green))
                          {
                              MinimumValue = -360,
                              MaximumValue = 360
                          };

            // Passed in the same width position where the process variable's attribute above uses
            // 1.
            var fillValue = 0;


            var indicatorValueAtt = new com.quinncurtis.chart2dnet.ChartAttribute(Color.OrangeRed, fillValue,
                                                                                  DashStyle.Solid,
                                                                                  Color.Orange);
            //
            // Set up the coordinates. Since meter equations use their own axis coordinates, there is no need to
            // \define any axis coordinates associated with the coordinates.
            //
            var scalecoord = new com.quinncurtis.rtgraphnet.RTMeterCoordinates(0.0, 360, 0.0, 360, false, 0, -0.02, 0.5);
            // The gradient takes the same scalecoord instance as the indicator. The border on that
            // shared object is set only afterwards.
            indicatorValueAtt.Gradient = new com.quinncurtis.chart2dnet.ChartGradient(scalecoord,
                                                                                      4,
                                                                                      new[] { Color.OrangeRed, Color.Orange },
                                                                                      new[] { 0.0, 50 },
                                                                                      40);
            scalecoord.SetGraphBorderDiagonal(0.0, 0.0, 0.25, 0.45);
            //
            // Declare the meter indicators and attach them to the process variables.
            //
            var l1 = new com.quinncurtis.rtgraphnet.RTMeterArcIndicator(
                scalecoord,
                _processVar)
            {
                IndicatorSubtype = 4,
                InnerValueArcNormalized = 0.65,
                OuterValueArcNormalized = 0.85
            };
            l1.SetChartObjAttributes(indicatorValueAtt);

            // 
            // Add the indicators to the chart.
            //
            _chartView.AddChartObject(l1);
        }

        /// <summary>
        /// Each call stores one reading and redraws the whole view at once, so the redraw rate
        /// equals the reading rate. Calling this before InitializeChart throws
        /// NullReferenceException.
        /// </summary>
        public void SetRealtimeValue(double value)
        {
            _processVar.SetCurrentValue(value);
            _chartView.UpdateDraw();
        }
    }
}
