// Stand-in for LiveCharts (WPF) AngularGauge and AngularSection: a plain control holding its range, wedge, ticks and sections; it draws nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
}

namespace LiveCharts.Wpf
{
    public class AngularGauge : UserControl
    {
        public bool DisableaAnimations { get; set; }
        public double FromValue { get; set; }
        public double ToValue { get; set; }
        public double LabelsStep { get; set; }
        public double TicksStep { get; set; }
        public double Wedge { get; set; }
        public Brush TicksForeground { get; set; }
        public Brush NeedleFill { get; set; }
        public double SectionsInnerRadius { get; set; }
        public double Value { get; set; }
        public List<AngularSection> Sections { get; } = new List<AngularSection>();
    }

    public class AngularSection : FrameworkElement
    {
        public double FromValue { get; set; }
        public double ToValue { get; set; }
        public Brush Fill { get; set; }
    }
}
