/*
 * Draws one coloured column per test value inside a panel hosted by a ScrollViewer, and places a
 * horizontal threshold line over them. Each column is a Border whose DataContext holds its value.
 * Its height is that value times the viewer height less 10, divided by MaxYValue, and all columns
 * share the available width equally. MaxYValue is the value drawn at full height: it grows with
 * new values or a higher threshold and shrinks when the maximum is removed or the threshold drops.
 * Reset and SetValue queue their work on the dispatcher, so their effects appear in call order on
 * the UI thread, while RemoveValue acts at once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Controls.Charts;

public partial class ComponentColumnChartControl : UserControl
{
    #region Fields

    /// <summary>
    /// Handlers receive whatever the raiser passes; Delete passes the first element of the series
    /// panel.
    /// </summary>
    public delegate void DataPointChangedDelegate(object dataContext);

    /// <summary>
    /// Each side's counter indexes its five-brush array, so successive columns of one side step
    /// through its shades and repeat after five; Reset sets all counters back to zero.
    /// </summary>
    private int _bothColorCounter;

    private readonly SolidColorBrush[] _bothColors =
    [
        new SolidColorBrush(Color.FromRgb(83, 130, 51)),// #538233
        new SolidColorBrush(Color.FromRgb(98, 153, 62)),// #62993E
        new SolidColorBrush(Color.FromRgb(112, 173, 71)),// #70AD47
        new SolidColorBrush(Color.FromRgb(161, 196, 144)),// #A1C490
        new SolidColorBrush(Color.FromRgb(195, 216, 187)) // #C3D8BB
    ];

    private int _leftColorCounter;

    private readonly SolidColorBrush[] _leftColors =
    [
        new SolidColorBrush(Color.FromRgb(179, 93, 34)),// #B35D22
        new SolidColorBrush(Color.FromRgb(210, 110, 42)),// #D26E2A
        new SolidColorBrush(Color.FromRgb(237, 125, 49)),// #ED7D31
        new SolidColorBrush(Color.FromRgb(241, 167, 138)),// #F1A78A
        new SolidColorBrush(Color.FromRgb(245, 199, 184)) // #F5C7B8
    ];

    private int _rightColorCounter;

    private readonly SolidColorBrush[] _rightColors =
    [
        new SolidColorBrush(Color.FromRgb(49, 84, 147)),// #315493
        new SolidColorBrush(Color.FromRgb(59, 100, 173)),// #3B64AD
        new SolidColorBrush(Color.FromRgb(68, 114, 196)),// #4472C4
        new SolidColorBrush(Color.FromRgb(143, 162, 212)),// #8FA2D4
        new SolidColorBrush(Color.FromRgb(186, 196, 226)) // #BAC4E2
    ];

    /// <summary>
    /// Held in the same units as the column values, so it is scaled by MaxYValue exactly like a
    /// column height.
    /// </summary>
    private double _thresholdValue;

    #endregion
    #region Events

    public event DataPointChangedDelegate DataPointRemoved;
    public event DataPointChangedDelegate DataPointSelected;

    #endregion
    #region Properties

    public string Title
    {
        get => title.Text;
        set => title.Text = value;
    }

    public double ThresholdValue
    {
        get => _thresholdValue;
        set
        {
            // The previous value is kept because SetThresholdValue compares the new threshold
            // against it to decide whether the scale may shrink.
            var oldValue = _thresholdValue;
            _thresholdValue = value;
            SetThresholdValue(oldValue);
        }
    }

    public int PercentOfThreshold { get; set; }

    /// <summary>
    /// The value mapped to full chart height; it is 0 after Reset until the first value or
    /// threshold arrives.
    /// </summary>
    public double MaxYValue { get; set; }

    #endregion
    #region Constructors

    public ComponentColumnChartControl()
    {
        InitializeComponent();
        Reset();

        if (series.Parent is ScrollViewer _viewer)
        {
            // Rescales the existing columns when the viewer is resized; the first layout pass,
            // whose previous height is 0, is skipped.
            _viewer.SizeChanged += (s, e) =>
            {
                if (e.PreviousSize.Height <= 0.0d) return;

                foreach (var child in series.Children.OfType<Border>())
                {
                    // Example: value 30, MaxYValue 60, new height 210 gives 30 * 200 / 60 = 100
                    // pixels.
                    child.Height = (double)child.DataContext * (e.NewSize.Height - 10.0d) / MaxYValue;
                    child.Width = (_viewer.ActualWidth - 10.0d - _viewer.Margin.Left - _viewer.Margin.Right) /
                                  series.Children.Count;
                }
            };
        }

        // The threshold line stays hidden while the threshold is 0.
        ThresholdLevel.Visibility = ThresholdValue == 0 ? Visibility.Hidden : Visibility.Visible;
    }

    #endregion
    #region Methods

    public void Reset()
    {
        // Queued rather than run at once, so it clears only after SetValue calls queued before it,
        // and values queued after it start a fresh chart.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            series.Children.Clear();
            _bothColorCounter = 0;
            _leftColorCounter = 0;
            _rightColorCounter = 0;

            MaxYValue = 0;
        }));
    }

    public void Delete(object sender, MouseButtonEventArgs e)
    {
        var child = series.Children[0];

        DataPointRemoved(child);
    }

    public void HideTitle()
    {
        title.Visibility = Visibility.Collapsed;
    }

    public void ShowTitle()
    {
        title.Visibility = Visibility.Visible;
    }

    public void SetValue(TestSide side, double value)
    {
        // Queued at Normal priority, like Reset; the column is built and added on the UI thread, and the
        // value is treated as a magnitude from here on.
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        {
            if (series.Parent is not ScrollViewer _viewer) return;

            value = Math.Abs(value);

            // A new maximum rescales the existing columns and moves the threshold line before the
            // new column is sized. Example: threshold 20, viewer height 210 and new maximum 60
            // give a bottom margin of 20 * 200 / 60 + 15, about 81.7.
            if (Math.Abs(value) > MaxYValue)
            {
                MaxYValue = value;

                UpdateSeries();

                var thresholdMargin =
                    ThresholdValue * (_viewer.ActualHeight - 10.0d) / MaxYValue;

                ThresholdLevel.Margin = new Thickness(0, 0, 0, thresholdMargin + 15.0d);
            }

            // Before the viewer has been laid out, the raw value is used as the height and 20 as
            // the width; the Loaded and resize handlers rescale these later.
            var height = _viewer.ActualHeight <= 0.0d
                ? value
                : Math.Abs(value) * (_viewer.ActualHeight - 10.0d) / MaxYValue;
            // The width is shared among the existing columns plus the one being added. Example:
            // width 310 with no margins and two columns already present gives (310 - 10) / 3 =
            // 100.
            var width = _viewer.ActualWidth <= 0.0d
                ? 20.0d
                : (_viewer.ActualWidth - 10.0d - _viewer.Margin.Left - _viewer.Margin.Right) /
                  (series.Children.Count + 1);

            var grid = new Grid();
            var border = new Border
            {
                Child = grid,
                DataContext = value,
                Height = height,
                Margin = new Thickness(0, 0, 2, 0),
                ToolTip = $"{side} ({Math.Round(value, 1).ToString(CultureInfo.InvariantCulture)})",
                VerticalAlignment = VerticalAlignment.Bottom,
                Width = width,
                Tag = series.Children.Count - 1
            };

            // The side selects the palette; a side not listed here leaves the column without a
            // background.
            switch (side)
            {
                case TestSide.Both:
                    // Post-increment takes the current shade, and the counter goes back to 0 once
                    // it passes 4, so indices run 0 to 4 and repeat.
                    border.Background = _bothColors[_bothColorCounter++];
                    if (_bothColorCounter > 4)
                    {
                        _bothColorCounter = 0;
                    }

                    break;
                case TestSide.Left:
                    border.Background = _leftColors[_leftColorCounter++];
                    if (_leftColorCounter > 4)
                    {
                        _leftColorCounter = 0;
                    }

                    break;
                case TestSide.Right:
                    border.Background = _rightColors[_rightColorCounter++];
                    if (_rightColorCounter > 4)
                    {
                        _rightColorCounter = 0;
                    }

                    break;
            }


            series.Children.Add(border);

            
            // Every column gets the new width so that all columns stay equal after the addition.
            foreach (var child in series.Children.OfType<Border>())
            {
                child.Width = width;
            }
        }));
    }

    public void SetValue(ITestBase test, double value)
    {
        SetValue(test.TestSide, value);
    }

    public void SetThresholdValue(double oldValue)
    {
        // Called from another thread, it re-queues itself on the dispatcher with the same old
        // value.
        if (Dispatcher.CheckAccess())
        {
            if (series.Parent is not ScrollViewer _viewer) return;

            var maxMargin = _viewer.ActualHeight;
            if (_viewer.ActualHeight == 0)
            {
                // With no layout height yet, the line is placed 15 pixels up and is positioned
                // again on a later call.
                ThresholdLevel.Margin = new Thickness(0.0d, 0.0d, 0.0d, maxMargin + 15.0d);
            }
            else
            {
                // A threshold above every value raises the scale so that the line stays inside the
                // chart.
                if (ThresholdValue > MaxYValue)
                {
                    MaxYValue = ThresholdValue;
                    UpdateSeries();
                }

                var maxValue = 0.0d;

                if (series.Children.OfType<Border>().Any())
                {
                    maxValue = series.Children.OfType<Border>().Max(t => (double)t.DataContext);
                }

                // Lowering the threshold shrinks the scale back to the larger of the tallest
                // column and the threshold. Example: tallest column 40 and threshold lowered from
                // 80 to 30 gives a MaxYValue of 40.
                if (ThresholdValue < oldValue)
                {
                    if (ThresholdValue < maxValue)
                    {
                        MaxYValue = maxValue;
                    }
                    else
                    {
                        MaxYValue = ThresholdValue;
                    }

                    UpdateSeries();
                }

                if (MaxYValue > 0)
                {
                    var thresholdMargin = ThresholdValue * (maxMargin - 10.0d) / MaxYValue;

                    // Keeps the line inside the viewer: the bottom margin is limited to the viewer
                    // height.
                    if (thresholdMargin + 15.0d > maxMargin)
                    {
                        thresholdMargin = maxMargin - 15.0d;
                    }

                    ThresholdLevel.Margin = new Thickness(0, 0, 0, thresholdMargin + 15.0d);
                }
            }

            ThresholdLevel.Visibility = ThresholdValue == 0 ? Visibility.Hidden : Visibility.Visible;
        }
        else
        {
            Dispatcher.BeginInvoke(new Action(() => { SetThresholdValue(oldValue); }));
        }
    }

    /// <summary>
    /// Runs synchronously, so it must be called on the UI thread with an index that is valid in the
    /// series panel.
    /// </summary>
    public void RemoveValue(int index)
    {
        if (series.Children[index] == null)
        {
            IoC.Get<Castle.Core.Logging.ILogger>().InfoFormat("Oops I did it again!!!");
        }

        var test = Convert.ToDouble((series.Children[index] as Border).DataContext);

        if (series.Parent is not ScrollViewer _viewer) return;

        series.Children.RemoveAt(index);

        // Only removing the column that held the maximum forces a rescan; if no columns remain,
        // MaxYValue becomes the threshold.
        if (MaxYValue == test)
        {
            var newMaxValue = ThresholdValue;

            foreach (var child in series.Children.OfType<Border>())
            {
                var value = Convert.ToDouble(child.DataContext);
                if (value < newMaxValue)
                {
                    continue;
                }

                newMaxValue = value;
            }

            MaxYValue = newMaxValue;
        }

        // Without a laid-out size, rescaling is left to the Loaded and resize handlers.
        if (_viewer.ActualHeight <= 0.0d || _viewer.ActualWidth <= 0.0d) return;
        {
            foreach (var child in series.Children.OfType<Border>())
            {
                child.Height = (double)child.DataContext * (_viewer.ActualHeight - 10.0d) / MaxYValue;
                child.Width = (_viewer.ActualWidth - 10.0d - _viewer.Margin.Left - _viewer.Margin.Right) /
                              series.Children.Count;
            }

            SetThresholdValue(ThresholdValue);
        }
    }

    private void UpdateSeries()
    {
        if (series.Parent is not ScrollViewer viewer) return;

        // Columns are rescaled only once the viewer is taller than 10 pixels, which keeps the
        // scaled height from being zero or negative.
        foreach (var child in series.Children.OfType<Border>().Where(child => !(viewer.ActualHeight <= 10)))
        {
            child.Height = (double)child.DataContext * (viewer.ActualHeight - 10.0d) / MaxYValue;

            child.Width = (viewer.ActualWidth - 10.0d - viewer.Margin.Left - viewer.Margin.Right) /
                          series.Children.Count;
        }
    }

    private void ComponentColumnChartControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Gives a size to columns that were added before layout and so carry their raw value as
        // height and a width of 20.
        if (series.Parent is not ScrollViewer viewer) return;

        if (viewer.ActualHeight <= 0.0d || viewer.ActualWidth <= 0.0d) return;
        
        foreach (var child in series.Children.OfType<Border>())
        {
            child.Height = (double)child.DataContext * (viewer.ActualHeight - 10.0d) / MaxYValue;

            child.Width = (viewer.ActualWidth - 10.0d - viewer.Margin.Left - viewer.Margin.Right) /
                          series.Children.Count;
        }
    }

    #endregion
}
