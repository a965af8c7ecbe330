using System;
using C1.WPF.Gauge;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privivia.ObdeRex.Controls
{
    public partial class ComponentRadialGaugeControl : UserControl
    {
        public int AngleValue { get; set; }
        public int AngleMinValue { get; private set; }
        public int AngleMaxValue { get; private set; }
        public double MarkMinFrom { get; private set; }
        public double MarkMaxFrom { get; private set; }
        public double MarkMinTo { get; private set; }
        public double MarkMaxTo { get; private set; }

        private readonly C1GaugeRange _minRange;
        private readonly C1GaugeRange _maxRange;

        public ComponentRadialGaugeControl()
        {
            InitializeComponent();

            AngleValue = 0;
            MarkMaxFrom = 0;
            MarkMaxTo = 0;
            MarkMinFrom = 0;
            MarkMinTo = 0;

            // Both ranges must exist before SetAngleMinValue and SetAngleMaxValue run, because
            // those set the ranges' From and To.
            _minRange = new C1GaugeRange
            {
                Location = 0,
                Width = 1,
                Fill = new SolidColorBrush(Colors.Green)
            };
            _maxRange = new C1GaugeRange
            {
                Location = 0,
                Width = 1,
                Fill = new SolidColorBrush(Colors.OrangeRed)
            };

            // Sentinels put the minimum at 180 and the maximum at -180, so the first reading below
            // 180 or above -180 replaces them.
            SetAngleMinValue(180);
            SetAngleMaxValue(-180);

            AngleGauge.Decorators.Add(_minRange);
            AngleGauge.Decorators.Add(_maxRange);

            AngleGauge.Value = 0;
        }

        public void SetValue(int value)
        {
            // Callers off the UI thread block in Invoke until the gauge has been updated.
            if (AngleGauge.Dispatcher.CheckAccess())
                SetAngle(value);
            else
                AngleGauge.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                    SetAngle(value);
                }));
        }

        public void Reset()
        {
            SetValue(0);
            // SetValue(0) may have pulled the minimum or maximum to 0, so the sentinels are
            // restored afterwards.
            AngleGauge.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => SetAngleMinValue(180)));
            AngleGauge.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => SetAngleMaxValue(-180)));
        }

        private void SetAngle(int value)
        {
            AngleGauge.Value = value;
            AngleValue = value;

            // The minimum and maximum only widen with new readings and stay until Reset.
            if (AngleValue < AngleMinValue)
                SetAngleMinValue(AngleValue);
            if (AngleValue > AngleMaxValue)
                SetAngleMaxValue(AngleValue);
        }

        private void SetAngleMinValue(int minValue)
        {
            // Below -180 is stored as -179, so the mark stays between -180 and -178.
            if (minValue < -180)
                minValue = -179;
            AngleMinValue = minValue;
            MinValue.Text = minValue.ToString(CultureInfo.InvariantCulture);
            // The mark spans one degree either side, e.g. a minimum of 30 gives From 31 and To 29.
            _minRange.From = AngleMinValue + 1;
            _minRange.To = AngleMinValue - 1;
        }

        private void SetAngleMaxValue(int maxValue)
        {
            // Above 180 is stored as 179, so the mark spans 178 to 180.
            if (maxValue > 180)
                maxValue = 179;
            AngleMaxValue = maxValue;
            MaxValue.Text = maxValue.ToString(CultureInfo.InvariantCulture);
            _maxRange.From = AngleMaxValue - 1;
            _maxRange.To = AngleMaxValue + 1;
        }
    }
}
