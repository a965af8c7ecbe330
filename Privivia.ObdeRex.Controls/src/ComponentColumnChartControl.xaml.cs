using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for ComponentColumnChartControl.xaml
    /// </summary>
    public partial class ComponentColumnChartControl : UserControl
    {
        public delegate void DataPointChangedDelegate(object dataContext);

        public event DataPointChangedDelegate DataPointRemoved;
        public event DataPointChangedDelegate DataPointSelected;

        public string Title
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        /// <summary>
        /// Each side cycles through its five shades. The counter wraps after index 4, so a side's
        /// sixth column reuses the first shade. The arrays must stay five long to match that
        /// hard-coded 4.
        /// </summary>
        private int _bothColorCounter;
        private readonly SolidColorBrush[] _bothColors =
        {
            new SolidColorBrush(Color.FromRgb(83,130,51)),
            new SolidColorBrush(Color.FromRgb(98,153,62)),
            new SolidColorBrush(Color.FromRgb(112,173,71)),
            new SolidColorBrush(Color.FromRgb(161,196,144)),
            new SolidColorBrush(Color.FromRgb(195,216,187))
        };

        private int _leftColorCounter;
        private readonly SolidColorBrush[] _leftColors =
        {
            new SolidColorBrush(Color.FromRgb(179, 93, 34)),
            new SolidColorBrush(Color.FromRgb(210, 110, 42)),
            new SolidColorBrush(Color.FromRgb(237, 125, 49)),
            new SolidColorBrush(Color.FromRgb(241, 167, 138)),
            new SolidColorBrush(Color.FromRgb(245, 199, 184))
        };
        private int _rightColorCounter;
        private readonly SolidColorBrush[] _rightColors =
        {
            new SolidColorBrush(Color.FromRgb(49, 84, 147)),
            new SolidColorBrush(Color.FromRgb(59, 100, 173)),
            new SolidColorBrush(Color.FromRgb(68, 114, 196)),
            new SolidColorBrush(Color.FromRgb(143,162, 212)),
            new SolidColorBrush(Color.FromRgb(186, 196, 226))
        };

        public ComponentColumnChartControl()
        {
            InitializeComponent();
            Reset();

            var scrollViewer = series.Parent as ScrollViewer;
            if (scrollViewer != null)
            {
                // Existing columns are rescaled only once a real layout has happened. Height keeps
                // a 10 px reserve, and width splits the usable width evenly across the columns.
                scrollViewer.SizeChanged += (s, e) =>
                {
                    if (e.PreviousSize.Height > 0)
                    {
                        foreach (var child in series.Children.OfType<Border>())
                        {
                            child.Height = (double)child.DataContext * (e.NewSize.Height - 10) / MaxYValue;
                            child.Width = (scrollViewer.ActualWidth - 10 - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / series.Children.Count;
                        }
                    }
                };
            }

            // The threshold line is hidden whenever ThresholdValue is 0.
            ThresholdLevel.Visibility = ThresholdValue == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Shade rotation restarts and MaxYValue drops to 0, so the next value sets the scale.
        /// </summary>
        public void Reset()
        {
            series.Children.Clear();
            _bothColorCounter = 0;
            _leftColorCounter = 0;
            _rightColorCounter = 0;

            MaxYValue = 0;
        }

        /// <summary>
        /// Raises DataPointRemoved without removing any column itself.
        /// </summary>
        public void Delete(object sender, MouseButtonEventArgs e)
        {
            var border = series.Children[0];
            
            if (DataPointRemoved != null) 
                DataPointRemoved(border);
        }

        public void HideTitle()
        {
            title.Visibility = Visibility.Collapsed;
        }

        public void ShowTitle()
        {
            title.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Off the UI thread, the call is queued with BeginInvoke and returns before the column
        /// exists.
        /// </summary>
        public void SetValue(TestSide side, double value)
        {
            if (Dispatcher.CheckAccess())
            {
                var scrollViewer = series.Parent as ScrollViewer;
                if (scrollViewer == null)
                    return;

                // Columns and tooltips show magnitude, so -30 plots as 30.
                value = Math.Abs(value);

                // A new maximum rescales existing columns and the threshold line before the new
                // column is sized. Example: threshold 50, ActualHeight 210, max 100 gives a height
                // of 50*200/100 = 100 and a margin of 115.
                if (MaxYValue < value)
                {
                    MaxYValue = value;

                    UpdateSeries();

                    var previousThresholdHeight = ThresholdValue * (scrollViewer.ActualHeight - 10) / MaxYValue;
                    ThresholdLevel.Margin = new Thickness(0, 0, 0, previousThresholdHeight + 15);
                }

                // Before the first layout, ActualHeight is 0, so the raw value is used as the
                // pixel height, and width falls back to 20. Width divides by Count+1 to include
                // this column. Example: a 410 px width with three columns gives 400/4 = 100.
                var height = scrollViewer.ActualHeight <= 0 ? value : value * (scrollViewer.ActualHeight - 10) / MaxYValue;
                double width = scrollViewer.ActualWidth > 0
                    ? (((scrollViewer.ActualWidth - 10) - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / (series.Children.Count + 1))
                    : 20;

                var grid = new Grid();

                // DataContext holds the absolute value as a double. Resizing code unboxes it with
                // a (double) cast, so it must stay a double.
                var border = new Border
                {
                    Child = grid,
                    DataContext = value,
                    Height = height,
                    Margin = new Thickness(0, 0, 2, 0),
                    ToolTip = string.Format("{0} ({1})", side, Math.Round(value, 1).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Width = width,
                    Tag = series.Children.Count - 1
                };

                // Any other TestSide leaves the column without a background.
                switch (side)
                {
                    case TestSide.Both:
                        border.Background = _bothColors[_bothColorCounter++];

                        if (_bothColorCounter > 4) _bothColorCounter = 0;

                        break;
                    case TestSide.Left:
                        border.Background = _leftColors[_leftColorCounter++];

                        if (_leftColorCounter > 4) _leftColorCounter = 0;

                        break;
                    case TestSide.Right:
                        border.Background = _rightColors[_rightColorCounter++];

                        if (_rightColorCounter > 4) _rightColorCounter = 0;

                        break;
                }

                series.Children.Add(border);

                // Every column gets the same width after each add.
                foreach (Border child in series.Children.OfType<Border>())
                {
                    child.Width = width;
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => SetValue(side, value)));
            }
        }

        public void SetValue(ITestBase test, double value)
        {
            SetValue(test.TestSide, value);
        }

        /// <summary>
        /// The previous value is passed on so SetThresholdValue can tell raising from lowering.
        /// </summary>
        public double ThresholdValue
        {
            get { return _thresholdValue; }
            set
            {
                var previousValue = _thresholdValue;
                _thresholdValue = value;

                SetThresholdValue(previousValue);
            }
        }

        private double _thresholdValue;
        /// <summary>
        /// Raising above the maximum stretches the scale to the threshold. Lowering sets the scale
        /// to the larger of the biggest column and the threshold.
        /// </summary>
        public void SetThresholdValue(double oldValue)
        {
            if (Dispatcher.CheckAccess())
            {
                var scrollViewer = series.Parent as ScrollViewer;
                if (scrollViewer == null)
                    return;

                // Before layout, the line sits 15 px above the bottom.
                if (scrollViewer.ActualHeight == 0)
                {
                    var height = scrollViewer.ActualHeight;

                    ThresholdLevel.Margin = new Thickness(0, 0, 0, height + 15);
                }
                else
                {
                    if (ThresholdValue > MaxYValue)
                    {
                        MaxYValue = ThresholdValue;
                        UpdateSeries();
                    }

                    double maxChildSize = 0;

                    if (series.Children.OfType<Border>().Any())
                    {
                        maxChildSize = (double)series.Children.OfType<Border>().Max(t => (double)t.DataContext);
                    }

                    if (ThresholdValue < oldValue)
                    {
                        if (ThresholdValue < maxChildSize)
                            MaxYValue = maxChildSize;
                        else
                            MaxYValue = ThresholdValue;

                        UpdateSeries();
                    }

                    // When MaxYValue is 0, the line position is left unchanged, which avoids
                    // dividing by zero.
                    if (MaxYValue > 0)
                    {
                        var height = ThresholdValue * (scrollViewer.ActualHeight - 10) / MaxYValue;

                        // The offset is capped so the line stays inside the viewer. Example:
                        // threshold 100, max 100, ActualHeight 110 gives 100, capped to 95, so the
                        // margin is 110.
                        if (height + 15 > scrollViewer.ActualHeight)
                            height = scrollViewer.ActualHeight - 15;

                        ThresholdLevel.Margin = new Thickness(0, 0, 0, height + 15);
                    }
                }

                ThresholdLevel.Visibility = ThresholdValue == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => SetThresholdValue(oldValue)));
            }
        }

        public int PercentOfThreshold { get; set; }
        public double MaxYValue { get; set; }

        /// <summary>
        /// The index is a position in series.Children. If the removed column held the maximum, the
        /// scale is recomputed from the remaining columns and the threshold, and an empty chart
        /// gives MaxYValue the threshold.
        /// </summary>
        public void RemoveValue(int index)
        {
            if (series.Children[index] == null)
            {
                IoC.Get<ILogger>().InfoFormat("Oops I did it again!!!");
            }
            var data = Convert.ToDouble((series.Children[index] as Border).DataContext);

            var scrollViewer = series.Parent as ScrollViewer;
            if (scrollViewer == null)
                return;

            series.Children.RemoveAt(index);

            if (MaxYValue == data)
            {
                double maxYValue = 0;
                foreach (var child in series.Children.OfType<Border>())
                {
                    var childData = Convert.ToDouble(child.DataContext);
                    if (childData >= maxYValue)
                        maxYValue = childData;
                }

                MaxYValue = Math.Max(maxYValue, ThresholdValue);
            }

            UpdateSeries();

            SetThresholdValue(ThresholdValue);
        }

        /// <summary>
        /// Rescaling is skipped while the viewer is 10 px or shorter, since heights would come out
        /// zero or negative.
        /// </summary>
        private void UpdateSeries()
        {
            var scrollViewer = series.Parent as ScrollViewer;
            if (scrollViewer == null)
                return;

            foreach (var child in series.Children.OfType<Border>().Where(child => scrollViewer.ActualHeight > 10))
            {
                child.Height = (double)child.DataContext * (scrollViewer.ActualHeight - 10) / MaxYValue;
                child.Width = ((scrollViewer.ActualWidth - 10 - scrollViewer.Margin.Left - scrollViewer.Margin.Right) / series.Children.Count);
            }
        }
    }
}
