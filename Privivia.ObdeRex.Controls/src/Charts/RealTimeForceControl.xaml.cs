/*
 * Shows a single force reading as text; only SetRealTimeValue does any work, the chart overrides
 * are empty and SetValue throws NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Animation;

namespace Privivia.ObdeRex.Controls.Charts
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class RealTimeForceControl
    {
        public RealTimeForceControl()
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
        /// Calls from other threads are re-sent synchronously to the UI thread. data[1] is shown
        /// rounded to a whole number, so 12.6 becomes "13", and data needs at least two entries.
        /// </summary>
        public void SetRealTimeValue(object[] data)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<object[]>(SetRealTimeValue), data);
            else {
                Sensor.Text = string.Format("{0:F0}", data[1]);
            }
        }
    }
}
