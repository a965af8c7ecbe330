// Stand-in for SciChart's WPF visuals (SciChartSurface, axes, annotations, renderable series, point markers, modifiers, themes): plain controls that keep what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.PointMarkers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting
{
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(string), typeof(ThemeManager), new PropertyMetadata(null));

        /// <summary>
        /// Only stores the theme name on the element. In SciChart, the attached Theme also applies
        /// that theme's brushes and styles to the surface; that does not happen here.
        /// </summary>
        public static void SetTheme(DependencyObject element, string theme) => element.SetValue(ThemeProperty, theme);

        public static string GetTheme(DependencyObject element) => (string)element.GetValue(ThemeProperty);
    }
}

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        private int _suspendLevel;

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }

        public ObservableCollection<IAnnotation> Annotations { get; } = new ObservableCollection<IAnnotation>();

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ObservableCollection<IChartSeriesViewModel> SeriesSource { get; set; }

        public IChartModifier ChartModifier { get; set; }

        public Panel GridLinesPanel { get; } = new Canvas();

        public bool IsSuspended => _suspendLevel > 0;

        /// <summary>Holds redraws until the returned token is disposed.</summary>
        public IDisposable SuspendUpdates()
        {
            // Disposing the token here only lowers the counter. SciChart's suspender also redraws
            // the surface when the outermost suspension is disposed, but nothing is redrawn in
            // this stub.
            _suspendLevel++;
            return new UpdateSuspender(() => _suspendLevel--);
        }

        /// <summary>Renders the surface at its laid-out size.</summary>
        public BitmapSource ExportToBitmapSource()
        {
            // Renders the bare control, which draws no chart, so the bitmap holds none of the
            // series, axes or annotations that SciChart's export draws. A surface with no layout
            // yet gives a 1x1 bitmap here.
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }

        private sealed class UpdateSuspender : IDisposable
        {
            private Action _resume;

            public UpdateSuspender(Action resume)
            {
                _resume = resume;
            }

            public void Dispose()
            {
                _resume?.Invoke();
                _resume = null;
            }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment
    {
        Default,
        Left,
        Right,
        Top,
        Bottom
    }

    public enum AutoRange
    {
        Once,
        Always,
        Never
    }

    public interface IAxis
    {
        string Id { get; set; }
        IRange VisibleRange { get; set; }
        IRange GrowBy { get; set; }
        AutoRange AutoRange { get; set; }
        string AxisTitle { get; set; }
        bool FlipCoordinates { get; set; }
        AxisAlignment AxisAlignment { get; set; }
        bool DrawLabels { get; set; }
        bool DrawMajorGridLines { get; set; }
        bool DrawMinorGridLines { get; set; }
        bool DrawMajorTicks { get; set; }
        bool DrawMinorTicks { get; set; }
        IComparable GetDataValue(double pixelCoordinate);
    }

    public class NumericAxis : Control, IAxis
    {
        public string Id { get; set; }
        public IRange VisibleRange { get; set; } = new DoubleRange(0, 10);
        public IRange GrowBy { get; set; }
        public AutoRange AutoRange { get; set; }
        public string AxisTitle { get; set; }
        public bool FlipCoordinates { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public bool DrawLabels { get; set; } = true;
        public bool DrawMajorGridLines { get; set; } = true;
        public bool DrawMinorGridLines { get; set; } = true;
        public bool DrawMajorTicks { get; set; } = true;
        public bool DrawMinorTicks { get; set; } = true;

        /// <summary>The data value at a pixel along the axis: its visible range spread over the axis width.</summary>
        public IComparable GetDataValue(double pixelCoordinate)
        {
            // Always spreads the visible range over ActualWidth with the minimum at pixel 0, even
            // for a vertical axis. SciChart's coordinate calculator instead uses the axis height
            // and puts the maximum at the top of a Y axis. Example: range 0 to 10, width 200,
            // pixel 50 gives 2.5, or 7.5 with FlipCoordinates; with no width yet the divisor is 1.
            var min = Convert.ToDouble(VisibleRange.Min);
            var max = Convert.ToDouble(VisibleRange.Max);
            var size = ActualWidth > 0 ? ActualWidth : 1;
            var fraction = pixelCoordinate / size;
            return FlipCoordinates ? max - fraction * (max - min) : min + fraction * (max - min);
        }
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public enum HorizontalAnchorPoint
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAnchorPoint
    {
        Top,
        Center,
        Bottom
    }

    public interface IAnnotation
    {
        string Name { get; set; }
        IComparable X1 { get; set; }
        IComparable Y1 { get; set; }
        bool IsHidden { get; set; }
    }

    public class AnnotationBase : ContentControl, IAnnotation
    {
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            nameof(IsEditable), typeof(bool), typeof(AnnotationBase), new PropertyMetadata(false));

        public IComparable X1 { get; set; }
        public IComparable Y1 { get; set; }
        public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }
        public bool IsHidden { get; set; }
        public bool IsSelected { get; set; }
        public HorizontalAnchorPoint HorizontalAnchorPoint { get; set; }
        public VerticalAnchorPoint VerticalAnchorPoint { get; set; }

        public void Show()
        {
            IsHidden = false;
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            IsHidden = true;
            Visibility = Visibility.Collapsed;
        }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
    }

    public class AxisMarkerAnnotation : AnnotationBase
    {
    }

    public class TextAnnotation : AnnotationBase
    {
        public string Text { get; set; }
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public interface IPaletteProvider
    {
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public interface IPointMarker
    {
    }

    public class BasePointMarker : IPointMarker
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double StrokeThickness { get; set; }
        public Color Fill { get; set; }
        public Color Stroke { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        bool IsVisible { get; set; }
        Color Stroke { get; set; }
        string YAxisId { get; set; }
        string XAxisId { get; set; }
    }

    public class BaseRenderableSeries : IRenderableSeries
    {
        public IDataSeries DataSeries { get; set; }
        public bool IsVisible { get; set; } = true;
        public Color Stroke { get; set; }
        public int StrokeThickness { get; set; } = 1;
        public string YAxisId { get; set; }
        public string XAxisId { get; set; }
        public IPointMarker PointMarker { get; set; }
        public IPaletteProvider PaletteProvider { get; set; }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
    }

    public class BaseColumnRenderableSeries : BaseRenderableSeries
    {
        public double DataPointWidth { get; set; } = 0.4;
        public Brush Fill { get; set; }
    }

    public class FastColumnRenderableSeries : BaseColumnRenderableSeries
    {
        public bool UseUniformWidth { get; set; }
    }

    public class StackedColumnRenderableSeries : BaseColumnRenderableSeries
    {
        public string StackedGroupId { get; set; }
        public bool ShowLabel { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public string SeriesName { get; set; }
        public Point XyCoordinate { get; set; }
    }

    public class ChartDataObject
    {
        public ObservableCollection<SeriesInfo> SeriesInfo { get; } = new ObservableCollection<SeriesInfo>();
    }
}

namespace SciChart.Charting.ChartModifiers
{
    using SciChart.Charting.Model.ChartData;

    public enum ExecuteOn
    {
        MouseLeftButton,
        MouseRightButton,
        MouseMiddleButton,
        MouseDoubleClick
    }

    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection
    }

    public enum ClipMode
    {
        None,
        StretchAtExtents,
        ClipAtMin,
        ClipAtMax,
        ClipAtExtents
    }

    public enum SourceMode
    {
        AllSeries,
        AllVisibleSeries,
        SelectedSeries,
        UnselectedSeries
    }

    public interface IChartModifier
    {
        string Name { get; set; }
        bool IsEnabled { get; set; }
        bool ReceiveHandledEvents { get; set; }
    }

    public class ChartModifierBase : FrameworkElement, IChartModifier
    {
        public bool ReceiveHandledEvents { get; set; }
        public ExecuteOn ExecuteOn { get; set; }
    }

    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<IChartModifier> ChildModifiers { get; } = new ObservableCollection<IChartModifier>();
        public string MouseEventGroup { get; set; }
    }

    public class RolloverModifier : ChartModifierBase
    {
        /// <summary>
        /// Its SeriesInfo list is never filled in this stub. SciChart's RolloverModifier fills it
        /// with each series' values under the cursor as the mouse moves.
        /// </summary>
        public ChartDataObject SeriesData { get; } = new ChartDataObject();
    }

    public class VerticalSliceModifier : ChartModifierBase
    {
        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = new ObservableCollection<VerticalLineAnnotation>();
    }

    public class LegendModifier : ChartModifierBase
    {
        public static readonly DependencyProperty ShowLegendProperty = DependencyProperty.Register(
            nameof(ShowLegend), typeof(bool), typeof(LegendModifier), new PropertyMetadata(false));

        public bool ShowLegend { get => (bool)GetValue(ShowLegendProperty); set => SetValue(ShowLegendProperty, value); }
        public SourceMode GetLegendDataFor { get; set; }
    }

    public class ZoomPanModifier : ChartModifierBase
    {
        public bool ZoomExtentsY { get; set; } = true;
        public XyDirection XyDirection { get; set; }
        public ClipMode ClipModeX { get; set; }
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public bool IsXAxisOnly { get; set; }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    public class XAxisDragModifier : ChartModifierBase
    {
    }

    public class YAxisDragModifier : ChartModifierBase
    {
    }
}
