/*
 * Drives a radial gauge with the current angle and tracks the lowest and highest angles seen since
 * construction or Reset. These extremes are shown as text and marked on the dial by two thin
 * coloured range decorators. The extremes start at 180 for the minimum and -180 for the maximum,
 * so the first reading replaces both.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Threading;
using C1.WPF.Gauge;

namespace Privivia.ObdeRex.Controls.Charts;

public partial class ComponentRadialGaugeControl
{
    #region Fields

    /// <summary>
    /// A green marker drawn around the minimum angle; its ends are moved by SetAngleMinValue.
    /// </summary>
    private readonly C1GaugeRange _minRange;

    /// <summary>
    /// An orange-red marker drawn around the maximum angle; its ends are moved by SetAngleMaxValue.
    /// </summary>
    private readonly C1GaugeRange _maxRange;

    #endregion
    #region Properties

    public int AngleValue { get; set; }

    public int AngleMinValue { get; private set; }

    public int AngleMaxValue { get; private set; }

    public double MarkMinFrom { get; private set; }

    public double MarkMaxFrom { get; private set; }

    public double MarkMinTo { get; private set; }

    public double MarkMaxTo { get; private set; }

    #endregion
    #region Constructors

    public ComponentRadialGaugeControl()
    {
        InitializeComponent();

        AngleValue = 0;

        MarkMaxFrom = 0;
        MarkMaxTo = 0;
        MarkMinFrom = 0;
        MarkMinTo = 0;

        _minRange = new C1GaugeRange
        {
            Location = 0,
            Width = 1.0,
            Fill = new SolidColorBrush(Colors.Green)
        };

        _maxRange = new C1GaugeRange
        {
            Location = 0,
            Width = 1.0,
            Fill = new SolidColorBrush(Colors.OrangeRed)
        };

        // These starting extremes sit beyond any reachable reading in the opposite direction, so
        // the first SetAngle updates both of them.
        SetAngleMinValue(180);
        SetAngleMaxValue(-180);
        AngleGauge.Decorators.Add(_minRange);
        AngleGauge.Decorators.Add(_maxRange);
        AngleGauge.Value = 0;
    }

    #endregion
    #region Methods

    public void SetValue(int value)
    {
        if (AngleGauge.Dispatcher.CheckAccess())
        {
            SetAngle(value);
        }
        else
        {
            // Invoke blocks the calling thread until the gauge, the extremes and their markers
            // have been updated.
            AngleGauge.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(() => { SetAngle(value); }));
        }
    }

    public void Reset()
    {
        SetValue(0);
        // Each step is dispatched synchronously, so the extremes are back at their starting values
        // before Reset returns.
        AngleGauge.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(() => { SetAngleMinValue(180); }));
        AngleGauge.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(() => { SetAngleMaxValue(-180); }));
    }

    private void SetAngle(int value)
    {
        AngleGauge.Value = value;

        AngleValue = value;
        // A value is compared against both extremes, so a single reading can update both of them.
        // Example: after Reset, a reading of 10 makes both the minimum and the maximum 10.
        if (AngleValue < AngleMinValue)
        {
            SetAngleMinValue(AngleValue);
        }

        if (AngleValue > AngleMaxValue)
        {
            SetAngleMaxValue(AngleValue);
        }
    }

    private void SetAngleMinValue(int minValue)
    {
        if (minValue < -180)
        {
            minValue = -179;
        }

        AngleMinValue = minValue;
        MinValue.Text = minValue.ToString(CultureInfo.InvariantCulture);
        // The marker spans from one degree on one side of the minimum to one degree on the other.
        _minRange.From = AngleMinValue + 1;
        _minRange.To = AngleMinValue - 1;
    }

    private void SetAngleMaxValue(int maxValue)
    {
        if (maxValue > 180)
        {
            maxValue = 179;
        }

        AngleMaxValue = maxValue;
        MaxValue.Text = maxValue.ToString(CultureInfo.InvariantCulture);
        // The marker spans from one degree below the maximum to one degree above it.
        _maxRange.From = AngleMaxValue - 1;
        _maxRange.To = AngleMaxValue + 1;
    }

    #endregion
}
