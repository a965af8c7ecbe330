// Stand-in for ComponentOne's WPF C1RadialGauge: a plain control holding its value and decorators (ranges); it draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Gauge
{
    public class C1RadialGauge : Control
    {
        public double Value { get; set; }

        public ObservableCollection<object> Decorators { get; } = new ObservableCollection<object>();
    }

    public class C1GaugeRange
    {
        public double From { get; set; }
        public double To { get; set; }
        public double Location { get; set; }
        public double Width { get; set; }
        public Brush Fill { get; set; }
    }
}
