using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;


namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for RealTimeForcePlateControl.xaml
    /// </summary>
    public partial class RealTimeForcePlateControl : ChartControl
    {
        public RealTimeForcePlateControl()
        {
            InitializeComponent();
        }

        #region ChartControl Implementation

        public override void InitializeChart()
        {          
        }

        public override void AddPlot(ISensor sensor, params object[] arguments)
        {

        }

        public override void RemovePlot(ISensor sensor)
        {

        }

        public override void Reset()
        {        
        }

        /// <summary>
        /// This control takes readings only through SetRealTimeValue.
        /// </summary>
        public override void SetValue(ISensor sensor, double x, double y)
        {
            throw new NotSupportedException();
        }

        public void ZeroSet(object[] data) 
        {
        }

        /// <summary>
        /// data needs at least five entries: index 0 is not shown and indices 1 to 4 feed Sensor0
        /// to Sensor3. F0 drops decimals by rounding, so 12.6 shows as "13".
        /// </summary>
        public void SetRealTimeValue(object[] data)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Sensor0.Text = String.Format("{0:F0}", data[1]);
                Sensor1.Text = String.Format("{0:F0}", data[2]);
                Sensor2.Text = String.Format("{0:F0}", data[3]);
                Sensor3.Text = String.Format("{0:F0}", data[4]);
            }
            else
            {
                // Calls itself again on the UI thread and blocks the caller until the text is set.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object[]>(SetRealTimeValue), data);
            }
        }

        /// <summary>
        /// Moves and shows or hides the calibration marker. Invoke makes this usable from any
        /// thread and returns only after it has been applied.
        /// </summary>
        public void SetCalibrationPosition(HorizontalAlignment h, VerticalAlignment v, Visibility visibility)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                         new Action(() =>
                                         {
                                             Ellipse.HorizontalAlignment = h;
                                             Ellipse.VerticalAlignment = v;
                                             Ellipse.Visibility = visibility;
                                         }
                                                  ));
        }

        /// <summary>
        /// Status 0 starts the Blink storyboard and 1 stops it; any other value changes nothing.
        /// </summary>
        public void SetCalibrationStatus(int status)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                         new Action(() =>
                                         {
                                            // FindResource throws when the key is absent; the null
                                            // check only covers a resource that isn't a
                                            // Storyboard.
                                            var storyBoard = FindResource("Blink") as Storyboard;
                                            if (storyBoard != null && status == 0)
                                            {
                                                storyBoard.Begin();
                                            }

                                            if (storyBoard != null && status == 1)
                                            {
                                                storyBoard.Stop();
                                            }
                                         }
                                                 ));
        }


        #endregion

    }
}
