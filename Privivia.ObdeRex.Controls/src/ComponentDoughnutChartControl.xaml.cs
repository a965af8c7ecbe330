using System;
using System.Windows;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;


namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for ComponentDoughnutChartControl.xaml
    /// </summary>
    public partial class ComponentDoughnutChartControl : ChartControl
    {
        /// <summary>
        /// Reset is sealed because it runs from the constructor, so no further override can run
        /// before a subclass is constructed.
        /// </summary>
        public ComponentDoughnutChartControl()
        {
            InitializeComponent();
            Reset();
        }

        public delegate void DataPointSelectedDelegate(int pointIndex);
        public string Title { get { return title.Text; } set { title.Text = value; } }
        /// <summary>
        /// Sets the top of the value axis.
        /// </summary>
        public double Max { get { return chart0.View.AxisY.Max; } set { chart0.View.AxisY.Max = value;} }

        public override void InitializeChart()
        {
        }

        public override void RemovePlot(ISensor sensor)
        {
        }

        /// <summary>
        /// Rebuilds the single series and seeds it through the two channel 0 calls with 180 and
        /// 180, so later values replace slices instead of appending.
        /// </summary>
        public sealed override void Reset()
        {
            chart0.ResetData();
            chart0.Data = new C1.WPF.C1Chart.ChartData();
            AddSeries();
            SetValue(null, 0, 180);
            SetValue(null, 1, 180);
            SetValue(null, 0, 180);
            SetValue(null, 1, 180);
          
        }

        /// <summary>
        /// x is the channel and y the value; only channel 0 maps to a chart and any other channel
        /// is ignored. Off the UI thread the update is marshalled with a blocking Invoke.
        /// </summary>
        public override void SetValue(ISensor sensor, double x, double y)
        {
            C1.WPF.C1Chart.C1Chart chart = null;

            if (x == 0)
                chart = chart0;

            if (chart == null)
                return;

            bool hasAccess = chart.Dispatcher.CheckAccess();

            if (hasAccess)
            {
                SetValuePrivate(x, y);
            }
            else
            {
                chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => SetValuePrivate(x, y)));
            }
        }

        public override void AddPlot(ISensor sensor, params object[] arguments)
        {
            AddSeries();
        }


        /// <summary>
        /// Keeps exactly one series, because SetValuePrivate always reads Children[0].
        /// </summary>
        private void AddSeries()
        {
            if (chart0.Data.Children.Count > 0)
                return;
     
            var series = new C1.WPF.C1Chart.DataSeries();

            chart0.Data.Children.Add(series);
        }

        private void SetValuePrivate(double channel, double value)
        {
            C1.WPF.C1Chart.C1Chart chart = null;

            if (channel == 0)
                chart = chart0;
     

            if (chart == null)
                return;

            SetValuePrivate(chart, value);
        }

        /// <summary>
        /// The first two calls append raw slices; after that the pair is rewritten to split a 360
        /// total. For example, 89.6 rounds to 90 and gives slices 270 and 90.
        /// </summary>
        private static void SetValuePrivate(C1.WPF.C1Chart.C1Chart chart, double value)
        {
            var series = chart.Data.Children[0];

            if (series.Values == null)
                series.Values = new DoubleCollection();


            double val = Math.Round(value, 0);

            if (series.Values.Count < 2)
            {
                series.Values.Add(val);
            }
            else
            {
                // Only a two-slice series is updated; any other count is left as it is.
                if(series.Values.Count != 2)
                    return;

                var green = new SolidColorBrush(Color.FromRgb(255, 166, 42));
                var white = new SolidColorBrush(Color.FromRgb(255, 255, 255));

                // The palette order follows the slice order, so the first brush colours Values[0].
                if (val >= 0)
                {
                    chart.CustomPalette = new Brush[] { white, green };
                    series.Values[0] = 360 - val;
                    series.Values[1] = val;
                }
                else
                {
                    chart.CustomPalette = new Brush[] { green, white};
                    series.Values[0] = Math.Abs(val);
                    series.Values[1] = 360 - Math.Abs(val);
                }
            }


        }
    }
}
