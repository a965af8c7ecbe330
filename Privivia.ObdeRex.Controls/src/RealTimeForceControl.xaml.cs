using System;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using System.Windows;
using System.Windows.Threading;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for RealTimeForceControl.xaml
    /// </summary>
    public partial class RealTimeForceControl : ChartControl
    {
        public RealTimeForceControl()
        {
            InitializeComponent();
        }

        #region IChartControl Members

        /// <summary>
        /// This control only shows one live value, so the chart setup, plot and reset members do
        /// nothing.
        /// </summary>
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

        public override void SetValue(ISensor sensor, double x, double y)
        {
            // Single plot points are not supported here; live values go through SetRealTimeValue.
            throw new NotSupportedException();
        }

        public void ZeroSet(object[] data)
        {
        }

        public void SetRealTimeValue(object[] data)
        {
            if (Dispatcher.CheckAccess())
            {
                // data must hold at least two items; the second is shown with no decimals.
                Sensor.Text = $"{data[1]:F0}";
            }
            else
            {
                // Calls from other threads are marshalled to the UI thread, and Invoke blocks the
                // caller until the value is shown.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object[]>(SetRealTimeValue), data);
            }
        }
      
    }

    #endregion
}
