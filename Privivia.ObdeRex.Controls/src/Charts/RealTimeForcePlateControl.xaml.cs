/*
 * Shows four force-plate channel readings as text and marks the calibration spot with an ellipse.
 * SetRealTimeValue fills the four text blocks from one data array. SetCalibrationPosition and
 * SetCalibrationStatus move and show the marker and start or stop a blinking storyboard. The chart
 * overrides do nothing, and SetValue throws NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Animation;

namespace Privivia.ObdeRex.Controls.Charts
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class RealTimeForcePlateControl
    {
        public RealTimeForcePlateControl()
        {
            InitializeComponent();
        }

        public override void InitializeChart()
        {
        }

        public override void AddPlot(Domain.Interfaces.Sensors.ISensor sensor, params object[] arguments)
        {
        }

        public override void RemovePlot(Domain.Interfaces.Sensors.ISensor sensor)
        {
        }

        public override void Reset()
        {
        }

        public override void SetValue(Domain.Interfaces.Sensors.ISensor sensor, double x, double y)
        {
            throw new NotSupportedException();
        }

        public void ZeroSet(object[] data)
        {
        }

        /// <summary>
        /// data[1] to data[4] go to Sensor0 to Sensor3 in turn, so data needs at least five
        /// entries; data[0] is not read here.
        /// </summary>
        public void SetRealTimeValue(object[] data)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<object[]>(SetRealTimeValue), data);
            else {
                Sensor0.Text = string.Format("{0:F0}", data[1]);
                Sensor1.Text = string.Format("{0:F0}", data[2]);
                Sensor2.Text = string.Format("{0:F0}", data[3]);
                Sensor3.Text = string.Format("{0:F0}", data[4]);
            }
        }

        /// <summary>
        /// Always goes through Dispatcher.Invoke, which runs the update inline when already on the
        /// UI thread; the two alignments place the ellipse within its grid.
        /// </summary>
        public void SetCalibrationPosition(HorizontalAlignment h, VerticalAlignment v, Visibility visibility)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                Ellipse.HorizontalAlignment = h;
                Ellipse.VerticalAlignment = v;
                Ellipse.Visibility = visibility;
            }));
        }

        /// <summary>
        /// Status 0 starts the Blink storyboard, 1 stops it, and any other value leaves it as it
        /// is.
        /// </summary>
        public void SetCalibrationStatus(int status)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                var blink = FindResource("Blink") as System.Windows.Media.Animation.Storyboard;
                if (blink != null && status == 0) blink.Begin();
                if (blink != null && status == 1) blink.Stop();
            }));
        }
    }
}
