/*
 * Shows one angle as a two-slice doughnut on a single C1Chart with one data series. The first two
 * values received fill the two slices. Each later value rewrites both slices so that together they
 * total 360: one slice is the rounded angle and the other is the rest, and the sign of the angle
 * decides the palette order.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Controls.Charts;

public partial class ComponentDoughnutChartControl : ChartControl
{
    #region Properties

    public string Title
    {
        get => title.Text;
        set => title.Text = value;
    }

    /// <summary>
    /// Reads and writes the Y axis maximum of the underlying chart.
    /// </summary>
    public double Max
    {
        get => chart0.View.AxisY.Max;
        set => chart0.View.AxisY.Max = value;
    }

    #endregion
    #region Constructors

    public ComponentDoughnutChartControl()
    {
        InitializeComponent();
        Reset();
    }

    #endregion
    #region Methods

    public override void RemovePlot(ISensor sensor)
    {
    }

    /// <summary>
    /// The first two calls fill an empty series with 180 and 180. The next two go through the
    /// rewrite branch and set the slice order and palette for a value of 180.
    /// </summary>
    public override sealed void Reset()
    {
        chart0.ResetData();
        chart0.Data = new C1.WPF.C1Chart.ChartData();
        AddSeries();

        SetValue(null, 0, 180);
        SetValue(null, 0, 180);
        SetValue(null, 0, 180);
        SetValue(null, 0, 180);
    }

    /// <summary>
    /// The x argument is used as a channel number, and only channel 0 maps to a chart; y is the
    /// angle. Off the UI thread the call blocks until the dispatcher has applied it.
    /// </summary>
    public override void SetValue(ISensor sensor, double x, double y)
    {
        C1.WPF.C1Chart.C1Chart chart = null;
        if (x == 0)
        {
            chart = chart0;
        }

        if (chart == null) return;
        
        if (chart.Dispatcher.CheckAccess())
        {
            SetValuePrivate(x, y);
        }
        else
        {
            chart.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                SetValuePrivate(x, y);
            }));
        }
    }

    public override void AddPlot(ISensor sensor, params object[] arguments)
    {
        AddSeries();
    }

    public delegate void DataPointSelectedDelegate(int pointIndex);

    private void AddSeries()
    {
        // Guarantees a single series, so repeated AddPlot or Reset calls never add a second one.
        if (chart0.Data.Children.Count > 0)
        {
            return;
        }

        var series = new C1.WPF.C1Chart.DataSeries();
        chart0.Data.Children.Add(series);
    }


    private void SetValuePrivate(double channel, double value)
    {
        C1.WPF.C1Chart.C1Chart chart = null;
        if (channel == 0)
        {
            chart = chart0;
        }

        if (chart == null)
        {
            return;
        }

        SetValuePrivate(chart, value);
    }

    private static void SetValuePrivate(C1.WPF.C1Chart.C1Chart chart, double value)
    {
        var series = chart.Data.Children[0];
        if (series.Values == null)
            series.Values = new DoubleCollection();

        var tempValue = Math.Round(value, 0);

        // With fewer than two values the rounded value is appended. With exactly two, both slices
        // are replaced, so calls after the first two update the display.
        if (series.Values.Count < 2)
        {
            series.Values.Add(tempValue);
        }
        else if (series.Values.Count == 2)
        {
            var _orangeColor = new SolidColorBrush(Color.FromRgb(255, 166, 42)); //FFFFA62A
            var _whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

            if (tempValue >= 0)
            {
                // Example: an angle of 30 gives slices 330 and 30, coloured white then orange. An
                // angle of -30 gives 30 and 330, coloured orange then white.
                chart.CustomPalette = new List<Brush> { _whiteColor, _orangeColor };
                series.Values[0] = 360.0d - tempValue;
                series.Values[1] = tempValue;
            }
            else
            {
                chart.CustomPalette = new List<Brush> { _orangeColor, _whiteColor };
                series.Values[0] = Math.Abs(tempValue);
                series.Values[1] = 360.0d - Math.Abs(tempValue);
            }
        }
    }

    #endregion
}
