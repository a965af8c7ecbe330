/*
 * Wraps a SciChart surface in a WPF control that holds named XY series, a group of chart
 * modifiers, T1/T2 key markers and an optional Y-range auto-reset. Series live in the ChartSeries
 * collection, which is bound to the surface. Structural changes (add, remove, clear) go through
 * Command: it waits while a clear is pending, moves to the UI thread and runs under a lock shared
 * by all instances. With StackChart set, data calls go to ParseStackChartCommands instead, which
 * keeps an ordered list of (name, id, X, Y) records whose positions become X values and rebuilds
 * series points from it. A one-shot timer compares series data with a configured Y range and
 * returns the view to it, and the key handler sets T1/T2 from the rollover point nearest the mouse
 * and raises MarkerSet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using MoreLinq;
using JetBrains.Annotations;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace Privivia.ObdeRex.Controls.Charts
{
    /// <summary>
    /// Interaction logic for SciChartXyPlotChartControl.xaml
    /// </summary>
    public sealed partial class SciChartXyPlotChartControl : INotifyPropertyChanged
    {
        private SeriesType  _seriesType;

        /// <summary>
        /// Backs LegendVisibility, which the legend modifier's ShowLegend property is bound to in
        /// SetModifiers.
        /// </summary>
        private bool _legendVisibility;

        private bool _slicesEnabled;

        /// <summary>
        /// Static, so one lock is shared by every chart instance: Command bodies on different
        /// charts are serialized against each other, not only within one chart.
        /// </summary>
        private static readonly object _seriesLocker = new object();

        private static readonly object _seriesChangingLocker = new object();

        /// <summary>
        /// Command sets this just before it clears ChartSeries, and the CollectionChanged handlers
        /// set it back to false; while it is true, every Command call waits. ObservableCollection
        /// raises a Reset event on Clear even when it is already empty, so a clear always ends the
        /// wait.
        /// </summary>
        private bool _seriesCollectionChanging;

        /// <summary>
        /// An event that is raised when a Marker is set.
        /// </summary>
        public event EventHandler MarkerSet;

        /// <summary>
        /// Gets or sets T1 value
        /// </summary>
        public double T1 { get; set; }

        /// <summary>
        /// Gets or sets T2 value
        /// </summary>
        public double T2 { get; set; }

        /// <summary>
        /// These horizontal-line properties store a value and raise PropertyChanged on every set,
        /// even when the value is unchanged, so bound targets refresh each time.
        /// </summary>
        public double HorizLineBlue
        {
            get => _horizLineBlue;
            set
            {
                _horizLineBlue = value;
                NotifyOnPropertyChanged(nameof(HorizLineBlue));
            }
        }

        public double HorizLineRed
        {
            get => _horizLineRed;
            set
            {
                _horizLineRed = value;
                NotifyOnPropertyChanged(nameof(HorizLineRed));
            }
        }

        public double HorizLineCoral
        {
            get => _horizLineCoral;
            set
            {
                _horizLineCoral = value;
                NotifyOnPropertyChanged(nameof(HorizLineCoral));
            }
        }

        public double HorizLineY
        {
            get => _horizLineY;
            set
            {
                _horizLineY = value;
                NotifyOnPropertyChanged(nameof(HorizLineY));
            }
        }

        public double HorizLineX
        {
            get => _horizLineX;
            set
            {
                _horizLineX = value;
                NotifyOnPropertyChanged(nameof(HorizLineX));
            }
        }

        public HorizontalAlignment LineAlignment
        {
            get => _lineAlignment;
            set
            {
                _lineAlignment = value;
                NotifyOnPropertyChanged(nameof(LineAlignment));
            }
        }

        public string AxisXTitle { get; set; }

        public string AxisYTitle { get; set; }

        public bool ValueAnnotationEnabled { get; set; }

        public bool LegendVisibility
        {
            get => _legendVisibility;
            set
            {
                _legendVisibility = value;
                NotifyOnPropertyChanged(nameof(LegendVisibility));
            }
        }

        public bool SlicesEnabled
        {
            get => _slicesEnabled;
            set
            {
                if (value.Equals(_slicesEnabled))
                {
                    return;
                }

                _slicesEnabled = value;
                NotifyOnPropertyChanged(nameof(SlicesEnabled));
            }
        }

        /// <summary>
        /// Storing the name does not apply it; SetChartTheme applies it, as the tagged constructor
        /// does right after assigning.
        /// </summary>
        public string ChartTheme
        {
            get => _chartTheme;
            set
            {
                if (value == _chartTheme)
                {
                    return;
                }

                _chartTheme = value;
                NotifyOnPropertyChanged(nameof(ChartTheme));
            }
        }

        public bool AcceptUnsortedData { get; set; }

        /// <summary>
        /// These modifier flags only store and announce a value. The modifiers built in
        /// SetModifiers are configured in code and do not read these fields.
        /// </summary>
        public bool RubberBandZoomIsEnabled
        {
            get => _rubberBandZoomIsEnabled;
            set
            {
                _rubberBandZoomIsEnabled = value;
                NotifyOnPropertyChanged(nameof(RubberBandZoomIsEnabled));
            }
        }

        public bool RubberBandReceiveEvents
        {
            get => _rubberBandReceiveEvets;
            set
            {
                _rubberBandReceiveEvets = value;
                NotifyOnPropertyChanged(nameof(RubberBandReceiveEvents));
            }
        }

        public bool ZoomPanIsEnabled
        {
            get => _zoomPanIsEnabled;
            set
            {
                _zoomPanIsEnabled = value;
                NotifyOnPropertyChanged(nameof(ZoomPanIsEnabled));
            }
        }

        public bool ZoomExtentsIsEnabled
        {
            get => _zoomExtentsIsEnabled;
            set
            {
                _zoomExtentsIsEnabled = value;
                NotifyOnPropertyChanged(nameof(ZoomExtentsIsEnabled));
            }
        }

        public bool MouseWheelZoomIsEnabled
        {
            get => _mouseWheelZoomIsEnabled;
            set
            {
                _mouseWheelZoomIsEnabled = value;
                NotifyOnPropertyChanged(nameof(MouseWheelZoomIsEnabled));
            }
        }

        public bool RolloverIsEnabled
        {
            get => _rolloverIsEnabled;
            set
            {
                _rolloverIsEnabled = value;
                NotifyOnPropertyChanged(nameof(RolloverIsEnabled));
            }
        }

        public bool VerticalSliceIsEnabled
        {
            get => _verticalSliceIsEnabled;
            set
            {
                _verticalSliceIsEnabled = value;
                NotifyOnPropertyChanged(nameof(VerticalSliceIsEnabled));
            }
        }

        public bool LegendIsEnabled
        {
            get => _legendIsEnabled;
            set
            {
                _legendIsEnabled = value;
                NotifyOnPropertyChanged(nameof(LegendIsEnabled));
            }
        }

        /// <summary>
        /// Mirrors whether the modifier group is enabled; ToggleMouseEvents sets both together.
        /// </summary>
        public bool SharedRange
        {
            get => _sharedRange;
            set
            {
                _sharedRange = value;
                NotifyOnPropertyChanged(nameof(SharedRange));
            }
        }

        /// <summary>
        /// SetModifiers copies this value into the Tag of the modifiers it builds at creation time,
        /// so a later change does not reach modifiers already in the group.
        /// </summary>
        public string Tag
        {
            get => _tag;
            set
            {
                _tag = value;
                NotifyOnPropertyChanged(nameof(Tag));
            }
        }

        public bool AllModifiersEnabled
        {
            get => _allModifiersEnabled;
            set
            {
                _allModifiersEnabled = value;
                NotifyOnPropertyChanged(nameof(AllModifiersEnabled));
            }
        }

        /// <summary>
        /// Set through HideH1Annotation to HideH4Annotation; the constructor hides all four
        /// markers.
        /// </summary>
        public bool H1IsHidden
        {
            get => _h1IsHidden;
            set
            {
                if (_h1IsHidden == value) { return; }
                _h1IsHidden = value;
                NotifyOnPropertyChanged(nameof(H1IsHidden));
            }
        }

        public bool H2IsHidden
        {
            get => _h2IsHidden;
            set
            {
                if (_h2IsHidden == value) { return; }
                _h2IsHidden = value;
                NotifyOnPropertyChanged(nameof(H2IsHidden));
            }
        }

        public bool H3IsHidden
        {
            get => _h3IsHidden;
            set
            {
                if (_h3IsHidden == value) { return; }
                _h3IsHidden = value;
                NotifyOnPropertyChanged(nameof(H3IsHidden));
            }
        }

        public bool H4IsHidden
        {
            get => _h4IsHidden;
            set
            {
                if (_h4IsHidden == value) { return; }
                _h4IsHidden = value;
                NotifyOnPropertyChanged(nameof(H4IsHidden));
            }
        }

        public double XAxisMarkerValue
        {
            get => _xAxisMarkerValue;
            set
            {
                _xAxisMarkerValue = value;
                NotifyOnPropertyChanged(nameof(XAxisMarkerValue));
            }
        }

        public bool XAxisMarkerIsVisible
        {
            get => _xAxisMarkerIsVisible;
            set
            {
                _xAxisMarkerIsVisible = value;
                NotifyOnPropertyChanged(nameof(XAxisMarkerIsVisible));
            }
        }

        /// <summary>
        /// Read by the ChartSeries change handler when it sets axis padding. SetYaxisGrowBy turns
        /// the Y flag off.
        /// </summary>
        public bool DefaultGrowByY { get; set; }
        public bool DefaultGrowByX { get; set; }
        /// <summary>
        /// Holds the one-shot left-button-up handler from CreateSlice so that the handler can
        /// unsubscribe itself after placing a slice.
        /// </summary>
        private MouseButtonEventHandler _mouseClick;
        private string _chartTheme;
        private string _tag;
        /// <summary>
        /// Last mouse position in pixels relative to Chart, updated on every MouseMove of the
        /// control. The key handler measures rollover points against the X part.
        /// </summary>
        private double _mouseXValue;
        private double _mouseYValue;

        /// <summary>
        /// Reads the Y axis visible range on the chart's dispatcher thread, so the timer's
        /// thread-pool callback can call it too. The cast assumes the Y axis holds a DoubleRange.
        /// </summary>
        public DoubleRange CurrentYRange
        {
            get
            {
                if (Chart.Dispatcher.CheckAccess())
                {
                    return (DoubleRange)Chart.YAxis.VisibleRange;
                }

                return (DoubleRange)Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<DoubleRange>(() =>
                   (DoubleRange)Chart.YAxis.VisibleRange));
            }
        }

        public double H1Thickness
        {
            get => _h1Thickness;
            set
            {
                if (_h1Thickness == value) { return; }
                _h1Thickness = value;
                NotifyOnPropertyChanged(nameof(H1Thickness));
            }
        }

        public double H2Thickness
        {
            get => _h2Thickness;
            set
            {
                if (_h2Thickness == value) { return; }
                _h2Thickness = value;
                NotifyOnPropertyChanged(nameof(H2Thickness));
            }
        }

        public double H3Thickness
        {
            get => _h3Thickness;
            set
            {
                if (_h3Thickness == value) { return; }
                _h3Thickness = value;
                NotifyOnPropertyChanged(nameof(H3Thickness));
            }
        }

        public double H4Thickness
        {
            get => _h4Thickness;
            set
            {
                if (_h4Thickness == value)
                {
                    return;
                }

                _h4Thickness = value;
                NotifyOnPropertyChanged(nameof(H4Thickness));
            }
        }

        /// <summary>
        /// Sends data calls (AddValue, UpdateValue, RemoveValue, ClearSeriesData,
        /// ClearAllSeriesData, Clear) to the stacked-record path in ParseStackChartCommands.
        /// AddSeries and RemoveSeries go through Command in either mode.
        /// </summary>
        public bool StackChart { get; set; }

        /// <summary>
        /// Set as the surface's SeriesSource, so adding or removing a view model adds or removes a
        /// drawn series. Its CollectionChanged handlers adjust GrowBy and release the clearing
        /// flag.
        /// </summary>
        public ObservableCollection<IChartSeriesViewModel> ChartSeries { get; set; }

        /// <summary>
        /// Runs after the parameterless constructor, so the default modifiers built there already
        /// exist when Tag is assigned here and keep the Tag they were made with. The theme defaults
        /// to Chrome. The handler added here releases the clearing flag as well, alongside the one
        /// from this().
        /// </summary>
        public SciChartXyPlotChartControl(string tag, Color? background = null, string theme = "Chrome", bool slicesEnabled = false)
        : this()
        {
            ChartTheme = theme;
            SetChartTheme(ChartTheme);
            SlicesEnabled = slicesEnabled;
            Tag = tag;
            ChartSeries.CollectionChanged += (sender, args) =>
            {
                _seriesCollectionChanging = false;
            };
        }

        /// <summary>
        /// AutoReset is false, so each start gives one Elapsed call, raised on a thread-pool
        /// thread. ToggleYAxisAutoReset starts checking with Reset and ends it with Stop, and the
        /// Elapsed handler calls Reset again when it leaves the range alone.
        /// </summary>
        private readonly System.Timers.Timer _yAxisRefreshTimer = new System.Timers.Timer()
        {
            AutoReset = false
        };

        /// <summary>
        /// Stack-mode records in order of arrival. A record's position in the list is the X value
        /// AddStackValue gives it, and RemoveValue renumbers X to match position after a removal.
        /// Series points are rebuilt from these records, and CalculateYVisibleRange reads its Y
        /// extremes from them.
        /// </summary>
        private List<(string seriesName, int seriesId, double X, double Y)> _stackCollection = new List<(string, int, double, double)>();
        private List<(string seriesName, int seriesId, double X, double Y)> _dummyCollection = new List<(string, int, double, double)>();

        public SciChartXyPlotChartControl()
        {
            ChartSeries = new ObservableCollection<IChartSeriesViewModel>();
            // -1 marks T1 and T2 as unset; when the 1 key is pressed, the key handler swaps them
            // only if T2 is zero or more.
            T1 = -1;
            T2 = -1;

            InitializeComponent();

            // Must follow InitializeComponent, which creates Chart.
            Chart.SeriesSource = ChartSeries;

            SetChartTheme("Chrome");
            // Hides the T1/T2 lines, the X-axis marker and the four H markers until callers show
            // them.
            HideT1T2Annotations(true);
            HideXaxisMarker(true);
            HideH1Annotation(true);
            HideH2Annotation(true);
            HideH3Annotation(true);
            HideH4Annotation(true);
            
            DefaultGrowByY = true;
            DefaultGrowByX = true;

            LegendVisibility = false;

            // Applies GrowBy padding only while the chart has series, and removes it when the
            // collection empties. GrowBy adds a fraction of the data range on each side: with Y
            // data from 0 to 100 and (0.1, 0.2), the axis spans -10 to 120. A custom range from
            // SetYaxisGrowBy takes effect only on the next change to ChartSeries.
            ChartSeries.CollectionChanged += (s, e) =>
            {
                if (ChartSeries.Any())
                {
                    if (DefaultGrowByX)
                    {
                        Chart.XAxis.GrowBy = new DoubleRange(0.1, 0.2);
                    }
                    if (DefaultGrowByY)
                    {
                        Chart.YAxis.GrowBy = new DoubleRange(0.1, 0.2);
                    }
                    else
                    {
                        Chart.YAxis.GrowBy = _yGrowByRange;
                    }
                }
                else
                {
                    // Invoke returns only after the setter has run, so padding is cleared before
                    // the flag below is released.
                    Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Chart.XAxis.GrowBy = null));
                    Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Chart.YAxis.GrowBy = null));
                }
                // Releases Command callers waiting for a clear. Every collection change resets the
                // flag, not only a clear.
                _seriesCollectionChanging = false;
            };

            H1Thickness = 2;
            H2Thickness = 2;
            H3Thickness = 3;
            H4Thickness = 10;
            // Builds the modifier group with every modifier before the mouse and key hooks are
            // attached, because those hooks look modifiers up by name inside that group.
            SetModifiers(GraphModifiers.All);
            ToggleMouseEvents(true);
            MouseEnterLeave(true);
            ToggleKeyDown(true);
            AllModifiersEnabled = true;
            MouseMove += (sender, args) =>
            {
                var position = args.GetPosition(Chart);
                _mouseXValue = position.X;
                _mouseYValue = position.Y;
            };

            #region Setup Y auto-reset
            // Starts as (0, 0), the IsZero state that YVisibleRange treats as no configured range.
            _yMinMaxRangeValues = new DoubleRange(0, 0);
            // Returns the Y axis to the configured range only when every series' data lies
            // strictly inside it and the current view differs from it. With range (0, 100), data
            // from 10 to 90 and a view of (20, 40), the view becomes (0, 100). If the data reaches
            // 120, nothing changes and the timer is reset for a later check. With no series, the
            // handler does nothing and the timer is not reset.
            _yAxisRefreshTimer.Elapsed += (sender, args) =>
            {
                if (ChartSeries.Any())
                {
                    // Runs on the timer thread and reads ChartSeries directly; only CurrentYRange
                    // and the range setter are marshalled to the UI thread.
                    var maxValue = (double)ChartSeries.Select(t => t.DataSeries).Max(t => t.YMax);
                    var minValue = (double)ChartSeries.Select(t => t.DataSeries).Min(t => t.YMin);
                    var isUpdated = false;
                    if (CurrentYRange != null)
                    {
                        if (maxValue < _yMinMaxRangeValues.Max && minValue > _yMinMaxRangeValues.Min && !(CurrentYRange?.Min == _yMinMaxRangeValues.Min && CurrentYRange?.Max == _yMinMaxRangeValues.Max))
                        {
                            YAxisVisibleRange(_yMinMaxRangeValues.Min, _yMinMaxRangeValues.Max);
                            isUpdated = true;
                            NotifyOnPropertyChanged(nameof(YAxisVisibleRange));
                        }
                    }

                    if (!isUpdated)
                    {
                        _yAxisRefreshTimer.Reset();
                    }
                }
            };
            #endregion
        }

        /// <summary>
        /// Manage chart mouse enter modifiers
        /// </summary>
        private void ChartMouseEnter(object sender, MouseEventArgs e)
        {
            // Turns the rollover on while the mouse is over the chart. The lookup needs both the
            // RolloverModifier type and the name given in SetModifiers.
            if (Chart.ChartModifier is ModifierGroup modifier)
            {
                if (!(modifier.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && (t as RolloverModifier).Name == "RolloverModifier") is RolloverModifier rollover))
                {
                    return;
                }

                rollover.IsEnabled = true;
            }

            // Focus lets Chart receive KeyDown, which the T1/T2 key handler depends on; this line
            // runs even when no modifier group is set.
            Chart.Focus();
        }

        /// <summary>
        /// Manage chart mouse leave modifiers
        /// </summary>
        private void ChartMouseLeave(object sender, MouseEventArgs e)
        {
            // Mirrors ChartMouseEnter, so the rollover is off once the mouse leaves the chart.
            if (Chart.ChartModifier is ModifierGroup modifier && modifier.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && (t as RolloverModifier).Name == "RolloverModifier") is RolloverModifier rollover)
            {
                rollover.IsEnabled = false;
            }
        }

        public void SetChartTheme(string theme)
        {
            // A null or empty name leaves the current theme in place.
            if (string.IsNullOrEmpty(theme))
            {
                return;
            }

            // SetTheme touches the surface, so an off-thread call is sent to the dispatcher, and
            // the method returns after that blocking call.
            if (!Chart.Dispatcher.CheckAccess())
            {
                Chart.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() => ThemeManager.SetTheme(Chart, theme)));
                return;
            }

            ThemeManager.SetTheme(Chart, theme);            
        }

        /// <summary>
        /// Clears all chart data
        /// </summary>
        public void Clear(bool all = true, bool series = false, bool annotations = false)
        {
            // In stack mode the flags are ignored: only point data and the stack records are
            // cleared, and series and annotations stay. Otherwise, all takes precedence over
            // series, which takes precedence over annotations, and Command does the work.
            if (StackChart)
            {
                ClearAllSeriesData();
                return;
            }

            Command(SciChartCommands.Clear, new object[] { all, series, annotations });
        }

        /// <summary>
        /// Deletes all series.
        /// </summary>
        public void DeleteAllSeries()
        {
            // Stack records are dropped in both modes, because every series they refer to is being
            // deleted.
            _stackCollection.Clear();
            Command(SciChartCommands.DeleteAllSeries, null);
        }

        /// <summary>
        /// Clears data in series.
        /// </summary>
        public void ClearSeriesData(string seriesName, int seriesId = 0)
        {
            // In stack mode, name and id together select the series, and the remaining records
            // keep their X values.
            if (StackChart)
            {
                var options = new StackChartCommandOptions
                {
                    Command = SciChartCommands.ClearSeries,
                    SeriesName = seriesName,
                    SeriesId = seriesId
                };

                ParseStackChartCommands(options);

                return;
            }

            // Outside stack mode only the name is matched, the first such series is cleared, and
            // seriesId is not used.
            var series = ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (!(series?.DataSeries is XyDataSeries<double, double> seriesData))
            {
                return;
            }

            seriesData.Clear();
        }

        /// <summary>
        /// Clears data in series.
        /// </summary>
        public void ClearAllSeriesData()
        {
            if (StackChart)
            {
                var options = new StackChartCommandOptions
                {
                    Command = SciChartCommands.ClearAll,
                };

                ParseStackChartCommands(options);

                return;
            }

            if (ChartSeries.Any())
            {
                foreach (var chartSeriesViewModel in ChartSeries)
                {
                    if (!(chartSeriesViewModel.DataSeries is XyDataSeries<double, double> seriesData))
                    {
                        return;
                    }

                    seriesData.Clear();
                }
            }
        }

        /// <summary>
        /// Creates a slice annotation
        /// </summary>
        public void CreateSlice()
        {
            //Creates a line annotation as a slice
            _mouseClick = null;
            // Fires on the next left-button release over the control. It converts the click's
            // pixel X, measured against the grid-lines panel, into an X data value and adds a
            // vertical line styled by the SliceStyle resource. The handler removes itself only
            // when the SliceModifier is found; otherwise it stays subscribed for later clicks.
            _mouseClick = (s, arg) =>
            {
                if (Chart.ChartModifier is ModifierGroup modifier && modifier.ChildModifiers.FirstOrDefault(t => t is VerticalSliceModifier && (t as VerticalSliceModifier).Name == "SliceModifier") is VerticalSliceModifier slice)
                {
                    MouseLeftButtonUp -= _mouseClick;
                    var x = arg.GetPosition((IInputElement)Chart.GridLinesPanel);
                    var annotation = new VerticalLineAnnotation()
                    {
                        X1 = Chart.XAxis.GetDataValue(x.X),
                        Style = (Style) Resources["SliceStyle"]
                    };

                    slice.VerticalLines.Add(annotation);
                }
            };
            MouseLeftButtonUp -= _mouseClick;
            MouseLeftButtonUp += _mouseClick;
        }

        /// <summary>
        /// Deletes the selected slice
        /// </summary>
        public void DeleteSelectedSlice()
        {
            // Looks up the slice modifier by type and name, as CreateSlice does. ToList copies the
            // selected lines first, so the removals below do not disturb the enumeration.
            if (Chart.ChartModifier is ModifierGroup modifier &&
                modifier.ChildModifiers.FirstOrDefault(t =>
                    t is VerticalSliceModifier &&
                    (t as VerticalSliceModifier).Name == "SliceModifier") is VerticalSliceModifier slice)
            {
                var vLinesToRemove = slice.VerticalLines
                    .Where(annotation => annotation.IsSelected).ToList();

                //remove the annotation from the chart
                foreach (var vLine in vLinesToRemove)
                {
                    Chart.Annotations.Remove(vLine);
                }
            }
        }

        /// <summary>
        /// Adds a DataSeries to the Chart
        /// </summary>
        public void AddSeries(string seriesName,
            int color,
            SeriesType seriesType,
            double? dataPointWidth = null,
            int seriesId = 0,
            int strokeThikness = 1,
            AxisIds yAxisId = AxisIds.RightAxisId,
            bool useUniformWidth = false,
            IPaletteProvider paletteProvider = null)
        {
            // Packs the arguments into an array that Command's AddSeries case reads back by index,
            // so the order here and there must change together. A series whose name and id already
            // exist is skipped.
            Command(SciChartCommands.AddSeries, new object[]
            {
                seriesName,
                color,
                seriesType,
                dataPointWidth,
                seriesId,
                strokeThikness,
                yAxisId,
                useUniformWidth,
                paletteProvider
            });
        }

        /// <summary>
        /// Adds data to a line Series
        /// </summary>
        /// <param name="seriesName">Series name</param>
        /// <param name="x">Argument value</param>
        /// <param name="y">Value value</param>
        public void AddValue(string seriesName, double? x, double y, int seriesId = 0)
        {
            // In stack mode x is ignored: AddStackValue places the value at the next free
            // position, and the Y axis is then fitted to all records.
            if (StackChart)
            {
                var options = new StackChartCommandOptions
                {
                    Command = SciChartCommands.AddValue,
                    SeriesName = seriesName,
                    SeriesId = seriesId,
                    X = x,
                    Y = y
                };

                ParseStackChartCommands(options);

                return;
            }

            XyDataSeriesExt<double, double> series = null;
            // Matches name and id together; if several series match, the last one found is used.
            foreach (var t in ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == seriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = t.DataSeries as XyDataSeriesExt<double, double>;
            }

            if (series == null)
            {
                return;
            }

            // A null x is accepted but dropped, and nothing is appended.
            if (!x.HasValue)
            {
                return;
            }

            // SuspendUpdates batches the append and any annotation into one redraw when it is
            // disposed.
            using (Chart.SuspendUpdates())
            {
                var newX = (double)x.Value;

                series.Append(newX, y);

                // Each appended value gets its own text annotation, so annotations accumulate
                // until a full Clear removes them.
                if (ValueAnnotationEnabled)
                {
                    if (Chart.Dispatcher.CheckAccess())
                    {
                        AddValueAnnotation(newX, y);
                    }
                    else
                    {
                        Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() => AddValueAnnotation(newX, y)));
                    }
                }
            }
        }

        /// <summary>
        /// Updates a value in a series
        /// </summary>
        public void UpdateValue(string seriesName, double x, double y, int seriesId = 0)
        {
            // Outside stack mode x is passed to Update as an X value, not a position. In stack
            // mode it is either a position or a recorded X, depending on the options'
            // OperateByIndex, which is not set here.
            if (StackChart)
            {
                var options = new StackChartCommandOptions
                {
                    Command = SciChartCommands.UpdateValue,
                    SeriesName = seriesName,
                    SeriesId = seriesId,
                    X = x,
                    Y = y
                };

                ParseStackChartCommands(options);

                return;
            }

            XyDataSeriesExt<double, double> series = null;
            foreach (var t in ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == seriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = t.DataSeries as XyDataSeriesExt<double, double>;
            }

            if (series == null)
            {
                return;
            }

            series.Update(x, y);
        }

        public bool HasValueOnX(string seriesName, double x, int seriesId = 0)
        {
            bool result = false;

            // Starts from an empty series, so when no series matches, Any runs over no values and
            // the result is false. X values are compared exactly, so 1.0000001 does not match 1.
            XyDataSeriesExt<double, double> series = new XyDataSeriesExt<double, double>();
            foreach (var t in ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == seriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = t.DataSeries as XyDataSeriesExt<double, double>;
            }

            if (series == null)
            {
                return result;
            }

            result = series.XValues.Any(t => t == x);

            return result;
        }

        /// <summary>
        /// Removes a value from a series
        /// </summary>
        public void RemoveValue(string seriesName, double x, bool operateByInxed = true)
        {
            // In stack mode x is a position in the record list when operateByInxed is true (the
            // default), or a recorded X of the named series when it is false. The records are then
            // renumbered and the points rebuilt.
            if (StackChart)
            {
                var options = new StackChartCommandOptions
                {
                    Command = SciChartCommands.RemoveValue,
                    SeriesName = seriesName,
                    X = x,
                    OperateByIndex = operateByInxed
                };

                ParseStackChartCommands(options);

                return;
            }

            // Only the name is matched, and the first such series is used.
            var series = ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (!(series?.DataSeries is XyDataSeries<double, double> seriesData))
            {
                return;
            }
            seriesData.Remove(x);
        }

        /// <summary>
        /// Set or remove mouse enter and mouse leave events
        /// </summary>
        /// <param name="activate"></param>
        public void MouseEnterLeave(bool activate)
        {
            // Removing each handler before adding it means repeated activation still leaves
            // exactly one subscription per handler.
            if (activate)
            {
                Chart.MouseEnter -= ChartMouseEnter;
                Chart.MouseEnter += ChartMouseEnter;
                Chart.MouseLeave -= ChartMouseLeave;
                Chart.MouseLeave += ChartMouseLeave;
            }
            else
            {
                Chart.MouseEnter -= ChartMouseEnter;
                Chart.MouseLeave -= ChartMouseLeave;
            }
        }

        /// <summary>
        /// Set or remove key down event
        /// </summary>
        /// <param name="activate"></param>
        public void ToggleKeyDown(bool activate)
        {
            if (activate)
            {
                Chart.KeyDown -= Chart_OnKeyDown;
                Chart.KeyDown += Chart_OnKeyDown;
            }
            else
            {
                Chart.KeyDown -= Chart_OnKeyDown;
            }
        }

        /// <summary>
        /// Adds an IEnumerable to a chart's data
        /// </summary>
        public void AddRange(string seriesName, IEnumerable<double> xList, IEnumerable<double> yList)
        {
            // Either list being empty ends the call. Only the name is matched and the first such
            // series is used. Both sequences go to Append together, which pairs them element by
            // element.
            if (!xList.Any() || !yList.Any())
            {
                return;
            }

            var result = new XyDataSeries<double, double>() { AcceptsUnsortedData = true };

            foreach (var model in ChartSeries.Where(model => model.DataSeries.SeriesName == seriesName))
            {
                result = model.DataSeries as XyDataSeries<double, double>;
                break;
            }

            if (result == null)
            {
                return;
            }

            result.Append(xList, yList);
        }

        /// <summary>
        /// Removes line DataSeries from the Chart
        /// </summary>
        public void RemoveSeries(string seriesName, int seriesId = 0)
        {
            // Always goes through Command, so in stack mode the series' records stay in the record
            // list.
            Command(SciChartCommands.RemoveSeries, new object[] { seriesName, seriesId });
        }

        /// <summary>
        /// Hides the t1 and t2 markers
        /// </summary>
        public void HideT1T2Annotations(bool hidden)
        {
            if (hidden)
            {
                // Acts on every VerticalLineAnnotation in Chart.Annotations, not only T1 and T2.
                // ToList copies the matches first.
                foreach (VerticalLineAnnotation vl in Chart.Annotations.Where(anoo => anoo is VerticalLineAnnotation).ToList().Cast<VerticalLineAnnotation>())
                {
                    vl.Hide();
                }
            }
            else
            {
                foreach (VerticalLineAnnotation vl in Chart.Annotations.Where(anoo => anoo is VerticalLineAnnotation).ToList().Cast<VerticalLineAnnotation>())
                {
                    vl.Show();
                }
            }
        }

        /// <summary>
        /// Hides the h1 marker
        /// </summary>
        public void HideH1Annotation(bool hidden)
        {
            H1IsHidden = hidden;
        }

        /// <summary>
        /// Hides the h2 marker
        /// </summary>
        public void HideH2Annotation(bool hidden)
        {
            H2IsHidden = hidden;
        }

        /// <summary>
        /// Hides the h3 marker
        /// </summary>
        public void HideH3Annotation(bool hidden)
        {
            H3IsHidden = hidden;
        }

        /// <summary>
        /// Hides the h4 marker
        /// </summary>
        public void HideH4Annotation(bool hidden)
        {
            H4IsHidden = hidden;
        }

        /// <summary>
        /// Hides the XAxis marker
        /// </summary>
        public void HideXaxisMarker(bool hidden)
        {
            if (hidden)
            {
                // Hiding picks only markers whose name contains XAxis, while the showing branch
                // below picks every AxisMarkerAnnotation.
                foreach (AxisMarkerAnnotation vl in Chart.Annotations.Where(anoo => anoo is AxisMarkerAnnotation && (anoo as AxisMarkerAnnotation).Name.Contains("XAxis")).ToList().Cast<AxisMarkerAnnotation>())
                {
                    vl.Hide();
                }
            }
            else
            {
                foreach (AxisMarkerAnnotation vl in Chart.Annotations.Where(anoo => anoo is AxisMarkerAnnotation).ToList().Cast<AxisMarkerAnnotation>())
                {
                    vl.Show();
                }
            }
        }

        /// <summary>
        /// Sets the X-Auto Range for the Chart
        /// </summary>
        public void XAutoRange(AutoRange value)
        {
            // Off the UI thread the axis is set through a blocking Invoke, so the call returns
            // after the change has been made.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Chart.XAxis.AutoRange = value));
            }
            else
            {
                Chart.XAxis.AutoRange = value;
            }
        }

        /// <summary>
        /// Sets the Y-Auto Range for the Chart
        /// </summary>
        public void YAutoRange(AutoRange value, AxisIds id = AxisIds.RightAxisId)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Chart.YAxis.AutoRange = value));
            }
            else
            {
                Chart.YAxis.AutoRange = value;
            }
        }

        /// <summary>
        /// Sets the X-Axis' visible range
        /// </summary>
        public void XAxisVisibleRange(double minX, double maxX)
        {
            if (Chart.Dispatcher.CheckAccess())
            {
                XVisibleRange(minX, maxX);
            }
            else
            {
                Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => XVisibleRange(minX, maxX)));
            }
        }

        /// <summary>
        /// Sets the Y-Axis' visible range
        /// </summary>
        public void YAxisVisibleRange(double minY, double maxY)
        {
            // Goes through YVisibleRange, which widens the request to any configured min/max range
            // and resets the auto-reset timer.
            if (Chart.Dispatcher.CheckAccess())
            {
                YVisibleRange(minY, maxY);
            }
            else
            {
                Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => YVisibleRange(minY, maxY)));
            }
        }

        /// <summary>
        /// Tries to manually set the charts focus
        /// </summary>
        public void TryFocus()
        {
            Chart.Focus();
        }
        
        /// <summary>
        /// Hides a given series
        /// </summary>
        /// <param name="seriesName"></param>
        public void ToggleSeriesVisibility(string seriesName, bool visible)
        {
            // The All check ends the call when no series has the name, so FirstOrDefault below
            // always finds one. With duplicate names, only the first series changes.
            if (ChartSeries.All(t => t.DataSeries.SeriesName != seriesName))
            {
                return;
            }

            ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName).RenderSeries.IsVisible = visible;
        }

        public void SetPointMarker(string seriesName)
        {
            // Always goes through Invoke; from the UI thread the call still runs before returning.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
           SetPointMarkerPrivate(seriesName)));
        }

        /// <summary>
        /// AxisXTitle and AxisYTitle have no effect until this is called. It sets the axes
        /// directly, without the dispatcher, so it must be called on the UI thread.
        /// </summary>
        public void SetAxisTitle()
        {
            Chart.XAxis.AxisTitle = AxisXTitle;
            Chart.YAxis.AxisTitle = AxisYTitle;
        }
        
        public SciChartSurface GetSciChartSurface()
        {
            return Chart;
        }

        /// <summary>
        /// Toggles mouse events on or off
        /// </summary>
        public void ToggleMouseEvents(bool enable)
        {
            // Without a modifier group nothing happens, SharedRange included. Disabling collapses
            // the T1/T2 lines; enabling leaves their visibility as it is.
            if (!(Chart.ChartModifier is ModifierGroup modifier))
            {
                return;
            }

            if (enable)
            {
                modifier.IsEnabled = true;
                SharedRange = true;
            }
            else
            {
                modifier.IsEnabled = false;
                SharedRange = false;

                AnnoTationT1.Visibility = Visibility.Collapsed;
                AnnoTationT2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets a unique chart name.
        /// </summary>
        public void SetChartName(string chartName)
        {
            Chart.Name = chartName;
        }
        
        /// <summary>
        /// Activates or deactivates the option to see the lable above a column.
        /// </summary>
        /// <param name="seriesName">The series name.</param>
        /// <param name="option">True to Activate, False to deactivate.</param>
        public void ShowSeriesLables(string seriesName, bool option)
        {
            // Only stacked column series have labels; for any other series type the cast gives
            // null and the call does nothing.
            var wantedSeriesLable = ChartSeries.Where(model => model.DataSeries.SeriesName == seriesName).Select(model => model.RenderSeries as StackedColumnRenderableSeries).FirstOrDefault();

            if (wantedSeriesLable == null)
            {
                return;
            }

            wantedSeriesLable.ShowLabel = option;
        }

        public void HideSeries(string seriesName)
        {
            // Uses the first series with the name, and the visibility change runs on the chart's
            // thread.
            var series = ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (series != null)
            {
                if (Chart.Dispatcher.CheckAccess())
                {
                    series.RenderSeries.IsVisible = false;
                }
                else
                {
                    Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(()=> series.RenderSeries.IsVisible = false));
                }
            }
        }

        public void UnhideSeries(string seriesName)
        {
            var series = ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (series != null)
            {
                if (Chart.Dispatcher.CheckAccess())
                {
                    series.RenderSeries.IsVisible = true;
                }
                else
                {
                    Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => series.RenderSeries.IsVisible = true));
                }
            }
        }

        /// <summary>
        /// Toggle reverse chart x-axis coordinates
        /// </summary>
        /// <param name="reverse">Value to set</param>
        public void FlipXaxisCoordinates(bool reverse)
        {
            if (Chart.Dispatcher.CheckAccess())
            {
                Chart.XAxis.FlipCoordinates = reverse;
            }
            else
            {
                Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => Chart.XAxis.FlipCoordinates = reverse));
            }
        }

        /// <summary>
        /// Updates HorizLine alignment
        /// </summary>
        /// <param name="alignment">Value to set</param>
        public void UpdateLineAlignment(HorizontalAlignment alignment)
        {
            Chart.Dispatcher.CheckAccess();
            // LineAlignment raises PropertyChanged on whichever thread calls this method.
            LineAlignment = alignment;
        }

        /// <summary>
        /// Updates HorizLineY
        /// </summary>
        /// <param name="y">Value to set</param>
        public void UpdateHorizLineY(double y)
        {
            HorizLineY = y;
        }

        /// <summary>
        /// Updates HorizLineX
        /// </summary>
        /// <param name="x">Value to set</param>
        public void UpdateHorizLineX(double x)
        {
            HorizLineX = x;
        }

        /// <summary>
        /// Updates YAxis scope width by min and max
        /// </summary>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <remarks>
        /// This method works only under condition that DefaultGrowByY is disabled.
        /// </remarks>
        public void SetYaxisGrowBy(double min, double max)
        {
            // DefaultGrowByY stays false until a caller sets it back. The ChartSeries change
            // handler applies the new range, so it shows up on the next add, remove or clear.
            // Example: (0.05, 0.1) on data from 0 to 100 gives an axis from -5 to 110.
            DefaultGrowByY = false;
            _yGrowByRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Toggles axis labels and ticks
        /// </summary>
        /// <param name="axis">Axis will be affected</param>
        /// <param name="show">Should ticks and labels should be visible</param>
        public void ToggleAxisLabels(AxisSelection axis, bool show = true)
        {
            // Grid lines stay on in both branches; only ticks and labels follow show. Any other
            // AxisSelection value leaves both axes unchanged.
            IAxis selectedAxis = null; 
            switch (axis)
            {
                case AxisSelection.XAxis:
                    selectedAxis = Chart.XAxis;
                    break;
                case AxisSelection.YAxis:
                    selectedAxis = Chart.YAxis;
                    break;
            }

            if (selectedAxis != null)
            {
                if (show)
                {
                    selectedAxis.DrawMajorGridLines = true;
                    selectedAxis.DrawMinorGridLines = true;
                    selectedAxis.DrawMajorTicks = true;
                    selectedAxis.DrawMinorTicks = true;
                    selectedAxis.DrawLabels = true;
                }
                else
                {
                    selectedAxis.DrawMajorGridLines = true;
                    selectedAxis.DrawMinorGridLines = true;
                    selectedAxis.DrawMajorTicks = false;
                    selectedAxis.DrawMinorTicks = false;
                    selectedAxis.DrawLabels = false;
                }
            }
        }

        /// <summary>
        /// Setups YAxis min max range.
        /// Doesn't guarantee that YAxis min max range will be always fully visible.
        /// </summary>
        public (bool, string) SetupYAxisMinMaxRange(double min, double max, bool ignoreRange = false, int refreshTime = 0)
        {
            // With ignoreRange true, the range is neither checked nor replaced and only the
            // interval is handled. Min equal to max is accepted. The range is stored before
            // refreshTime is checked, so a negative refreshTime still replaces the range while
            // reporting failure. Example: (0, 100, refreshTime: 500) stores (0, 100) and a 500 ms
            // interval and returns (true, "Ok").
            if (!ignoreRange)
            {
                if (min > max)
                {
                    return (false, "Min value greater than Max value");
                }
                _yMinMaxRangeValues = new DoubleRange (min, max);
            }

            // Zero keeps the current interval, which is the timer's default of 100 ms if none was
            // set.
            if (refreshTime > 0)
            {
                _yAxisRefreshTimer.Interval = refreshTime;
            }
            else if (refreshTime < 0)
            {
                return (false, "Refresh time can't be negative value");
            }

            return (true, "Ok");
        }

        /// <summary>
        /// Resets, stops or starts YAxis Auto Reset timer.
        /// </summary>
        /// <param name="resetIsOn">Option to use min max values based on SetupYAxisMinMaxRange method.</param>
        public void ToggleYAxisAutoReset(bool resetIsOn)
        {
            // Setting the range alone does not start checking; a true value here starts it, and
            // false stops it.
            if (resetIsOn && _yAxisRefreshTimer.Interval > 0)
            {
                _yAxisRefreshTimer.Reset();
            }
            else
            {
                _yAxisRefreshTimer.Stop();
            }
        }

        /// <summary>
        /// Changes YAxis position in chart surface
        /// </summary>
        /// <param name="alignment">Left or Right (LeftInner side doesn't work properly)</param>
        public void ChangeYAxisAlignment(string alignment)
        {
            // The string is parsed case-sensitively as an AxisAlignment name such as Left or
            // Right; an unknown string leaves the axis as it is.
            Command(SciChartCommands.ChangeYAxisAlignment, new object[] { alignment });
        }

        public void UpdatePointMarker(string seriesName,
            PointMarkerOptions options,
            int seriesId = 0)
        {
            // The parameter order must match the UpdatePointMaker case in Command, which checks
            // the count and types and ignores the call if they don't fit.
            Command(SciChartCommands.UpdatePointMaker, new object[]
            {
                seriesName,
                seriesId,
                options
            });
        }

        /// <summary>
        /// Adds a marker that show's the current Y value on a curve
        /// </summary>
        private void AddValueAnnotation(double x, double y)
        {
            // Places a bold label showing Y to two decimals, anchored at its bottom centre so the
            // text sits above the point; for y = 3.14159 it reads 3.14.
            TextAnnotation tA = new TextAnnotation
            {
                FontSize = 14,
                X1 = x,
                Y1 = y,
                Text = y.ToString("0.00"),
                Foreground = new SolidColorBrush(Color.FromArgb(255, 119, 119, 255)),
                FontWeight = FontWeights.Bold,
                VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
                HorizontalAnchorPoint = HorizontalAnchorPoint.Center
            };

            Chart.Annotations.Add(tA);
        }

        /// <summary>
        /// Sets the x axis visible range
        /// </summary>
        /// <param name="minX">The min const range value</param>
        /// <param name="maxX">The max const range value</param>
        private void XVisibleRange(double minX, double maxX)
        {
            Chart.XAxis.VisibleRange = new DoubleRange(minX, maxX);
        }

        /// <summary>
        /// Sets the Y axis visible range
        /// </summary>
        /// <param name="minY">The min const range value</param>
        /// <param name="maxY">The max const range value</param>
        private void YVisibleRange(double minY, double maxY, AxisIds id = AxisIds.RightAxisId)
        {
            // Used for case when min max range in YAxis will be updated.
            _yAxisRefreshTimer.Reset();

            // A configured range can only widen a request, never narrow it. With configured (0,
            // 100), a request of (10, 50) becomes (0, 100), and a request of (-5, 120) stays (-5,
            // 120).
            if (!_yMinMaxRangeValues.IsZero)
            {
                if (minY > _yMinMaxRangeValues.Min)
                { 
                    minY = _yMinMaxRangeValues.Min;
                }
                if (maxY < _yMinMaxRangeValues.Max)
                {
                    maxY = _yMinMaxRangeValues.Max;
                }
            }
            
            Chart.YAxis.VisibleRange = new DoubleRange(minY, maxY);
        }

        /// <summary>
        /// Adds a DataSeries to the SeriesCollection
        /// </summary>
        /// <param name="seriesName">Series name</param>
        /// <param name="color">Series color</param>
        private void AddSeriesPrivate(string seriesName,
            int color,
            SeriesType seriesType,
            double? dataPointWidth = null,
            int seriesId = 0,
            int strokeThikness = 1,
            AxisIds yAxisId = AxisIds.RightAxisId,
            bool useUniformWidth = false,
            IPaletteProvider paletteProvider = null)
        {
            // IntToColorConverter turns the int into a Color. That colour fills columns and
            // scatter markers and becomes the stroke of the render series.
            Color seriesColor = ((Color) new IntToColorConverter().Convert(color, typeof(Color), null, null));
            // Name and id together identify a series throughout the class. AcceptsUnsortedData is
            // set below, so appends with an X lower than earlier points are allowed.
            var series = new XyDataSeriesExt<double, double>()
            {
                SeriesName = seriesName,
                SeriesId = seriesId
            };

            BaseRenderableSeries renderSeries = null;
            switch (seriesType)
            {
                case SeriesType.Line:
                    renderSeries = new FastLineRenderableSeries()
                    {
                        StrokeThickness = strokeThikness
                    };
                    break;
                // Column series always get UseUniformWidth set to true. A palette provider, when
                // given, colours individual columns.
                case SeriesType.Column:
                    renderSeries = dataPointWidth == null
                        ? new FastColumnRenderableSeries()
                        {
                        }
                        : new FastColumnRenderableSeries()
                        {
                            DataPointWidth = (double)dataPointWidth
                        };
                    (renderSeries as FastColumnRenderableSeries).UseUniformWidth = true;
                    (renderSeries as FastColumnRenderableSeries).Fill = new SolidColorBrush(seriesColor);
                    if (paletteProvider != null)
                    {
                        (renderSeries as FastColumnRenderableSeries).PaletteProvider = paletteProvider;
                    }
                    break;
                // StackedGroupId is the series name, so each named series forms its own stack
                // group.
                case SeriesType.StackedColumn:
                    renderSeries = dataPointWidth == null
                        ? new StackedColumnRenderableSeries()
                        {
                        }
                        : new StackedColumnRenderableSeries()
                        {
                            DataPointWidth = (double)dataPointWidth
                        };
                    (renderSeries as StackedColumnRenderableSeries).StackedGroupId = seriesName;
                    (renderSeries as StackedColumnRenderableSeries).Fill = new SolidColorBrush(seriesColor);
                    if (paletteProvider != null)
                    {
                        (renderSeries as StackedColumnRenderableSeries).PaletteProvider = paletteProvider;
                    }
                    break;
                case SeriesType.Scatter:
                    renderSeries = new XyScatterRenderableSeries
                    {
                        PointMarker = new EllipsePointMarker
                        {
                            Width = 9,
                            Height = 9,
                            StrokeThickness = 2,
                            Fill = seriesColor
                        }
                    };
                    break;
            }

            series.AcceptsUnsortedData = true;

            // The Stroke in the nested initializer applies to the render series just passed in.
            // Adding the view model to ChartSeries is what puts the series on the surface.
            var chartSeries = new ChartSeriesViewModel(series, renderSeries)
            {
                RenderSeries = {Stroke = seriesColor}
            };
            
            ChartSeries.Add(chartSeries);
        }

        /// <summary>
        /// Sets point marker
        /// </summary>
        private void SetPointMarkerPrivate(string seriesName)
        {
            // Gives the first series with the name a 7-pixel orange-red dot with a white outline;
            // an unknown name does nothing.
            var marker = new EllipsePointMarker
            {
                Fill = Colors.OrangeRed,
                Stroke = Colors.White,
                StrokeThickness = 1,
                Width = 7,
                Height = 7
            };

            var wantedSeries = ChartSeries.Where(model => model.DataSeries.SeriesName == seriesName).Select(model => model.RenderSeries as BaseRenderableSeries).FirstOrDefault();

            if (wantedSeries == null)
            {
                return;
            }

            wantedSeries.PointMarker = marker;
        }

        /// <summary>
        /// On key press event
        /// </summary>
        private void Chart_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys act only while at least one of the T1/T2 lines is shown. Only the 1 and 2 keys
            // of the main row (Key.D1 and Key.D2) are handled; the numeric keypad keys have other
            // names.
            if (AnnoTationT1.IsHidden && AnnoTationT2.IsHidden)
            {
                return;
            }


            string keyPressed = e.Key.ToString();
            if (keyPressed != "D1" && keyPressed != "D2")
            {
                return;
            }

            if (Chart.ChartModifier is ModifierGroup modifier)
            {
                if (!(modifier.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && (t as RolloverModifier).Name == "RolloverModifier") is RolloverModifier rollover))
                {
                    return;
                }

                // With no rollover entries, neither marker changes and MarkerSet is not raised.
                if (rollover.SeriesData.SeriesInfo.Count == 0)
                {
                    return;
                }

                switch (keyPressed)
                {
                    case "D1":
                        //Sets T1 value
                        if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue == 0))
                        {
                            // When every rollover point sits at X 0, the marker becomes 0.
                            T1 = 0;
                        }
                        else if (rollover.SeriesData.SeriesInfo.All(t => (double) t.XValue != 0) && !rollover.SeriesData.SeriesInfo.DistinctBy(t => t.XValue).Any())
                        {
                            T1 = (double) rollover.SeriesData.SeriesInfo[0].XValue;
                        }
                        else
                        {
                            // Picks the X value of the series whose rollover point is nearest the
                            // last mouse position, measured in pixels. Points whose X is 0 are
                            // skipped.
                            double nearestX = 0d;
                            double nearestDistance = double.MaxValue;
                            // Example: with the mouse at pixel 200 and rollover points at pixel
                            // 180 (X 3.5) and pixel 230 (X 4.0), the distances 20 and 30 make T1
                            // 3.5. On equal distances the earlier entry is kept, because only a
                            // strictly smaller distance replaces it.
                            foreach (var si in rollover.SeriesData.SeriesInfo.Where(t => (double)t.XValue != 0))
                            {
                                if (nearestDistance == double.MaxValue)
                                {
                                    nearestX = (double)si.XValue;
                                    nearestDistance = Math.Abs(si.XyCoordinate.X - _mouseXValue);
                                }
                                else
                                {
                                    if (nearestDistance > Math.Abs(si.XyCoordinate.X - _mouseXValue))
                                    {
                                        nearestX = (double)si.XValue;
                                        nearestDistance = Math.Abs(si.XyCoordinate.X - _mouseXValue);
                                    }
                                }
                            }
                            T1 = nearestX;
                        }
                        
                        // Keeps T1 at or before T2. A negative T2 counts as unset, so pressing 1
                        // before 2 never swaps with the initial -1. Example: if T1 becomes 8 while
                        // T2 is 5, they end as T1 5 and T2 8.
                        if (T1 > T2 && T2 >= 0)
                        {
                            double tValue = T1;
                            T1 = T2;
                            T2 = tValue;
                        }

                        break;
                    case "D2":
                        //Sets T2 value
                        if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue == 0))
                        {
                            T2 = 0;
                        }
                        else if (rollover.SeriesData.SeriesInfo.All(t => (double) t.XValue != 0) && !rollover.SeriesData.SeriesInfo.DistinctBy(t => t.XValue).Any())
                        {
                            T2 = (double) rollover.SeriesData.SeriesInfo[0].XValue;
                        }
                        else
                        {
                            double nearestX = 0d;
                            double nearestDistance = double.MaxValue;
                            foreach (var si in rollover.SeriesData.SeriesInfo.Where(t => (double)t.XValue != 0))
                            {
                                if (nearestDistance == double.MaxValue)
                                {
                                    nearestX = (double)si.XValue;
                                    nearestDistance = Math.Abs(si.XyCoordinate.X - _mouseXValue);
                                }
                                else
                                {
                                    if (nearestDistance > Math.Abs(si.XyCoordinate.X - _mouseXValue))
                                    {
                                        nearestX = (double)si.XValue;
                                        nearestDistance = Math.Abs(si.XyCoordinate.X - _mouseXValue);
                                    }
                                }
                            }
                            T2 = nearestX;
                        }
                        
                        // No sign check here. While T1 is still -1, a T2 of 0 or more is never
                        // below it, so nothing swaps; with T1 at 5 and T2 picked as 3, they swap
                        // to T1 3 and T2 5.
                        if (T2 < T1)
                        {
                            double tValue = T2;
                            T2 = T1;
                            T1 = tValue;
                        }

                        break;
                }
            }

            // Reached when a 1 or 2 key gets past the checks above, and also when the chart has no
            // modifier group. T1 and T2 raise no PropertyChanged, so this event is how listeners
            // learn of a change.
            OnMarkerSet();
        }

        /// <summary>
        /// Runs a registered event
        /// </summary>
        private void OnMarkerSet()
        {
            MarkerSet?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the chart modifiers based on the selected modifier
        /// </summary>
        /// <param name="selectedModifier"></param>
        public void SetModifiers(GraphModifiers selectedModifier)
        {
            IChartModifier modifier = null;

            // Creates the group on first use. MouseEventGroup lets surfaces using the same group
            // name share mouse events.
            if (!(Chart.ChartModifier is ModifierGroup modifierGroup))
            {
                modifierGroup = new ModifierGroup
                {
                    MouseEventGroup = "MyCustomGroup"
                };

                Chart.ChartModifier = modifierGroup;
            }
            switch (selectedModifier)
            {
                case GraphModifiers.None:

                    // None clears the child modifiers but keeps the group, so later calls add to
                    // the same group.
                    modifierGroup.ChildModifiers.Clear();

                    break;

                case GraphModifiers.All:

                    // Each recursive call builds and adds one modifier. A type already present is
                    // kept and the new one dropped, so calling All a second time adds nothing.
                    SetModifiers(GraphModifiers.RubberBandXyZoom);
                    SetModifiers(GraphModifiers.XAxisDrag);
                    SetModifiers(GraphModifiers.YAxisDrag);
                    SetModifiers(GraphModifiers.ZoomExtents);
                    SetModifiers(GraphModifiers.MouseWheelZoom);
                    SetModifiers(GraphModifiers.VerticalSlice);
                    SetModifiers(GraphModifiers.Legend);
                    SetModifiers(GraphModifiers.Rollover);
                    SetModifiers(GraphModifiers.ZoomPan);

                    break;

                case GraphModifiers.RubberBandXyZoom:

                    // A drag box zooms along X only, and the modifier also sees events that other
                    // modifiers have already handled.
                    modifier = new RubberBandXyZoomModifier
                    {
                        Name = "RubberBandModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        IsXAxisOnly = true
                    };

                    break;

                case GraphModifiers.XAxisDrag:

                    modifier = new XAxisDragModifier
                    {
                        Tag = Tag
                    };

                    break;

                case GraphModifiers.YAxisDrag:

                    modifier = new YAxisDragModifier
                    {
                        Tag = Tag
                    };

                    break;

                case GraphModifiers.ZoomExtents:

                    // A double-click resets the view to the data extents.
                    modifier = new ZoomExtentsModifier
                    {
                        Name = "ZoomExtentsModifier",
                        ExecuteOn = ExecuteOn.MouseDoubleClick,
                        IsEnabled = true,
                        Tag = Tag,
                        ReceiveHandledEvents = true
                    };

                    break;

                case GraphModifiers.MouseWheelZoom:

                    modifier = new MouseWheelZoomModifier
                    {
                        Name = "MouseWheelZoomModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true
                    };

                    break;

                case GraphModifiers.VerticalSlice:

                    modifier = new VerticalSliceModifier
                    {
                        Name = "SliceModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        Tag = Tag
                    };

                    break;

                case GraphModifiers.Legend:

                    // Binds ShowLegend to LegendVisibility on this control, which is why that
                    // property raises PropertyChanged. The constructor sets it to false before
                    // this runs, so the legend starts hidden.
                    var binding = new Binding
                    {
                        Source = this,
                        Path = new PropertyPath("LegendVisibility"),
                        Mode = BindingMode.Default,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    modifier = new LegendModifier
                    {
                        Name = "LegendModifier",
                        IsEnabled = true,
                        Margin = new Thickness(5, 5, 0, 0),
                        Tag = Tag,
                        GetLegendDataFor = SourceMode.AllSeries
                    };

                    ((LegendModifier)modifier).SetBinding(LegendModifier.ShowLegendProperty, binding);

                    break;

                case GraphModifiers.Rollover:

                    // The name is what the mouse enter/leave and key handlers look up. With
                    // ReceiveHandledEvents false, an event already handled by another modifier
                    // does not reach the rollover.
                    modifier = new RolloverModifier
                    {
                        Name = "RolloverModifier",
                        IsEnabled = true,
                        Tag = Tag,
                        ReceiveHandledEvents = false
                    };

                    break;
                case GraphModifiers.ZoomPan:
                    // Pans with the right mouse button in both directions. ClipModeX None lets the
                    // X range move beyond the data.
                    modifier = new ZoomPanModifier()
                    {
                        Name = "ZoomPanModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        ExecuteOn = ExecuteOn.MouseRightButton,
                        ZoomExtentsY = false,
                        XyDirection = XyDirection.XYDirection,
                        Tag = Tag,
                        ClipModeX = ClipMode.None,
                    };
                    break;
            }

            // Prevents add same modifiers in one ModifierGroup component
            if (modifier != null)
            {
                // Duplicates are judged by runtime type, not by name, so a second modifier of a
                // type already present is dropped even when its settings differ.
                var newType = modifier.GetType();
                if (modifierGroup.ChildModifiers.All(t => t.GetType() != newType))
                {
                    modifierGroup.ChildModifiers.Add(modifier);
                }
            }
        }

        /// <summary>
        /// When focus moves from a surface to a ScrollViewer, it is pulled back to the surface so
        /// the 1 and 2 keys keep reaching it.
        /// </summary>
        void Chart_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var surface = sender as SciChartSurface;
            if (surface != null && e.NewFocus is ScrollViewer && e.OldFocus is SciChartSurface)
            {
                surface.Focus();
            }
        }

        /// <summary>
        /// Every structural change to ChartSeries runs here, on the UI thread and under the shared
        /// lock, after any pending clear has finished.
        /// </summary>
        private void Command(SciChartCommands command, object[] parameters)
        {
            // Wait until series collection is not changing
            while (_seriesCollectionChanging)
            {
                if (Chart.Dispatcher.CheckAccess())
                {
                    // On the UI thread, queued work is processed while waiting, so that a
                    // clearing thread waiting on the dispatcher can finish.
                    Chart.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                }
                else
                {
                    // Off the UI thread, the wait polls the flag every 50 ms.
                    Task.Delay(50).Wait();
                }
            }

            // Off the UI thread the command runs on it, so no thread holds the shared lock while
            // it waits on the dispatcher.
            if (!Chart.Dispatcher.CheckAccess())
            {
                // The recursive call repeats the wait, this time on the UI thread.
                Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => Command(command, parameters)));
                return;
            }

            lock (_seriesLocker)
            {
                switch (command)
                {
                    case SciChartCommands.AddSeries:

                        string seriesName = (string)parameters[0];
                        int color = (int)parameters[1];
                        SeriesType seriesType = (SeriesType)parameters[2];
                        double? dataPointWidth = (double?)parameters[3];
                        int seriesId = (int)parameters[4];
                        int strokeThickness = (int)parameters[5];
                        AxisIds yAxisId = (AxisIds)parameters[6];
                        bool useUniformWidth = (bool)parameters[7];
                        IPaletteProvider paletteProvider = (IPaletteProvider)parameters[8];

                        // A series counts as a duplicate when both name and id match; the call
                        // then ends with no change.
                        if (ChartSeries.Any(s => s.DataSeries.SeriesName.Equals(seriesName) && (s.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
                        {
                            return;
                        }

                        AddSeriesPrivate(seriesName, color, seriesType, dataPointWidth, seriesId, strokeThickness, yAxisId, useUniformWidth, paletteProvider);

                        break;

                    case SciChartCommands.RemoveSeries:

                        string name = (string)parameters[0];
                        int id = (int)parameters[1];

                        if (ChartSeries.All(t => (t.DataSeries as XyDataSeriesExt<double, double>) != null && ((t.DataSeries as XyDataSeriesExt<double, double>) .SeriesId != id && t.DataSeries.SeriesName != name)))
                        {
                            return;
                        }

                        // Name and id must both match. With no match, FirstOrDefault yields null
                        // and Remove finds nothing to remove.
                        var seriesToRemove = ChartSeries.FirstOrDefault(t => (t.DataSeries as XyDataSeriesExt<double, double>) != null && t.DataSeries.SeriesName == name && (t.DataSeries as XyDataSeriesExt<double, double>).SeriesId == id);

                        ChartSeries.Remove(seriesToRemove);

                        break;

                    case SciChartCommands.DeleteAllSeries:

                        // The flag goes up before the clear, and the CollectionChanged handlers
                        // drop it when ChartSeries.Clear raises its Reset.
                        _seriesCollectionChanging = true;
                        Chart.RenderableSeries.Clear();
                        ChartSeries.Clear();
                        break;

                    case SciChartCommands.Clear:

                        bool clearAll = (bool)parameters[0];
                        bool clearSeries = (bool)parameters[1];
                        bool clearAnnotations = (bool)parameters[2];

                        if (clearAll)
                        {
                            _seriesCollectionChanging = true;
                            // Because this code already runs on the UI thread, each Invoke
                            // completes before the next line, so render series, annotations and
                            // view models are cleared in that order.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                Chart.RenderableSeries.Clear();
                            }));
                            Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                // Removes value labels and slices. The T1/T2 lines and the X-axis
                                // marker declared in XAML stay.
                                foreach (var annotation in Chart.Annotations.Where(a => a != AnnoTationT1 && a != AnnoTationT2 && a != XAxisMarker).ToList())
                                {
                                    Chart.Annotations.Remove(annotation);
                                }
                            }));
                            Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ChartSeries.Clear();
                            }));
                        }
                        else if (clearSeries)
                        {
                            _seriesCollectionChanging = true;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                Chart.RenderableSeries.Clear();
                            }));
                            Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ChartSeries.Clear();
                            }));
                        }
                        else if (clearAnnotations)
                        {
                            // This branch removes every annotation, including the T1/T2 lines and
                            // the X-axis marker, unlike the all branch.
                            Chart.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                Chart.Annotations.Clear();
                            }));
                        }

                        break;

                    case SciChartCommands.ChangeYAxisAlignment:

                        if (parameters != null &&
                            parameters[0] != null &&
                            parameters[0] is string alignmentDescription &&
                            !alignmentDescription.IsNullOrEmpty() &&
                            Enum.TryParse(alignmentDescription, out AxisAlignment axisAlignment))
                        {
                            YAxis.AxisAlignment = axisAlignment;
                        }
                        break;

                    case SciChartCommands.UpdatePointMaker:
                        if (parameters == null || parameters.Length != 3)
                        {
                            break;
                        }

                        if (!(parameters[0] is string seriesP))
                        {
                            break;
                        }

                        if (!(parameters[1] is int))
                        {
                            break;
                        }

                        if (!(parameters[2] is PointMarkerOptions optionsPM))
                        {
                            break;
                        }

                        // The lookup uses the name only; the id slot is checked for type but does
                        // not choose among series that share a name.
                        BaseRenderableSeries series = ChartSeries.Where(model =>
                                model.DataSeries.SeriesName == seriesP)
                            .Select(model => model.RenderSeries as BaseRenderableSeries).FirstOrDefault();

                        if (series == null)
                        {
                            break;
                        }

                        // A new marker is built from the options on each call, replacing any
                        // earlier marker on the series.
                        var markerOptions = new EllipsePointMarker()
                        {
                            Fill = optionsPM.Fill,
                            Stroke = optionsPM.Stroke,
                            StrokeThickness = optionsPM.StrokeThickness,
                            Width = optionsPM.Width,
                            Height = optionsPM.Height,
                        };

                        series.PointMarker = markerOptions;

                        break;
                }
            }
        }

        #region Propery changed
        [NotifyPropertyChangedInvocator]
        private void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Callers pass nameof explicitly; without an argument, CallerMemberName supplies the
            // calling member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _rubberBandZoomIsEnabled;
        private bool _rubberBandReceiveEvets;
        private bool _zoomPanIsEnabled;
        private bool _zoomExtentsIsEnabled;
        private bool _mouseWheelZoomIsEnabled;
        private bool _rolloverIsEnabled;
        private bool _verticalSliceIsEnabled;
        private bool _legendIsEnabled;
        private bool _sharedRange;
        private bool _allModifiersEnabled;
        private bool _h1IsHidden;
        private bool _h2IsHidden;
        private bool _h3IsHidden;
        private bool _h4IsHidden;
        private bool _xAxisMarkerIsVisible;
        private double _horizLineBlue;
        private double _horizLineRed;
        private double _horizLineCoral;
        private double _horizLineY;
        private double _horizLineX;
        private double _xAxisMarkerValue;
        private double _h1Thickness;
        private double _h2Thickness;
        private double _h3Thickness;
        private double _h4Thickness;
        /// <summary>
        /// Custom Y padding from SetYaxisGrowBy, used by the ChartSeries change handler while
        /// DefaultGrowByY is false.
        /// </summary>
        private DoubleRange _yGrowByRange;
        /// <summary>
        /// Configured Y range from SetupYAxisMinMaxRange. YVisibleRange widens requests to it, and
        /// the timer returns the view to it.
        /// </summary>
        private DoubleRange _yMinMaxRangeValues;
        private HorizontalAlignment _lineAlignment;

        #endregion

        /// <summary>
        /// Applies stack-mode data commands to the record list and the series points. Unlike
        /// Command, it takes no lock and does not switch threads, so it runs on the caller's
        /// thread.
        /// </summary>
        private void ParseStackChartCommands(StackChartCommandOptions options)
        {
            if (options == null)
            {
                return;
            }

            if (!this.StackChart)
            {
                return;
            }

            switch (options.Command)
            {
                case SciChartCommands.RemoveSeries:
                    if (options.SeriesName.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Records go first. The series view model is removed only if it had a record,
                    // and the Y axis is then fitted to the remaining records.
                    var seriesToRemove = _stackCollection.Where(c => c.seriesName == options.SeriesName && c.seriesId == options.SeriesId).ToList();

                    if (!seriesToRemove.Any())
                    {
                        return;
                    }

                    foreach (var s in seriesToRemove)
                    {
                        _stackCollection.Remove(s);
                    }

                    IChartSeriesViewModel stackSeries = null;

                    foreach (var model in this.ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == options.SeriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == options.SeriesId))
                    {
                        stackSeries = model;
                    }

                    if (stackSeries == null)
                    {
                        return;
                    }

                    this.ChartSeries.Remove(stackSeries);

                    var newVisibleRange = CalculateYVisibleRange();

                    YAxisVisibleRange(newVisibleRange.Item1, newVisibleRange.Item2);

                    break;

                case SciChartCommands.DeleteAllSeries:
                    
                    _stackCollection.Clear();
                    this.ChartSeries.Clear();
                    
                    break;

                case SciChartCommands.ClearSeries:

                    if (options.SeriesName.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Only this series' records and points go. Other records keep their X values,
                    // because no renumbering happens here.
                    var wantedSeries = _stackCollection.Where(c => c.seriesName == options.SeriesName && c.seriesId == options.SeriesId).ToList();

                    if (!wantedSeries.Any())
                    {
                        return;
                    }

                    foreach (var s in wantedSeries)
                    {
                        _stackCollection.Remove(s);
                    }

                    XyDataSeriesExt<double, double> seriesToClear = null;

                    foreach (var model in this.ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == options.SeriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == options.SeriesId))
                    {
                        seriesToClear = model.DataSeries as XyDataSeriesExt<double, double>;
                    }

                    if (seriesToClear == null)
                    {
                        return;
                    }

                    seriesToClear.Clear();

                    break;

                case SciChartCommands.ClearAll:

                    // Series stay on the chart with no points, and the next AddValue for each one
                    // starts it afresh, trailing zero point included.
                    _stackCollection.Clear();

                    foreach (var chartSeriesViewModel in this.ChartSeries)
                    {
                        if (!(chartSeriesViewModel.DataSeries is XyDataSeriesExt<double, double> sersData))
                        {
                            continue;
                        }

                        sersData.Clear();
                    }

                    break;

                case SciChartCommands.AddValue:

                    // Once the record and point are added, the Y axis is fitted to all records
                    // through CalculateYVisibleRange.
                    this.AddStackValue(options);

                    var visibleRange = CalculateYVisibleRange();

                    YAxisVisibleRange(visibleRange.Item1, visibleRange.Item2);

                    break;

                case SciChartCommands.RemoveValue:

                    XyDataSeriesExt<double, double> seriesToRemoveFrom = null;

                    if (!options.X.HasValue)
                    {
                        break;
                    }

                    // X is truncated to an int, so 2.7 is used as 2.
                    var usedXValue = (int)options.X;

                    bool replaceXYValues = true;

                    if (options.OperateByIndex)
                    {
                        if (usedXValue >= _stackCollection.Count)
                        {
                            break;
                        }

                        // Removing the last record needs no renumbering or rebuild; only its point
                        // is removed below.
                        replaceXYValues = options.X < _stackCollection.Count - 1;

                        var seriesData = _stackCollection[usedXValue];
                        foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == seriesData.seriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesData.seriesId))
                        {
                            seriesToRemoveFrom = model.DataSeries as XyDataSeriesExt<double, double>;
                        }

                        if (seriesToRemoveFrom == null)
                        {
                            return;
                        }

                        _stackCollection.RemoveAt(usedXValue);
                    }
                    else
                    {
                        if (options.SeriesName.IsNullOrEmpty())
                        {
                            return;
                        }

                        // Name and X must both match; the id comes from the record found.
                        var seriData = _stackCollection.FirstOrDefault(c => c.seriesName == options.SeriesName && c.X == (double)options.X);

                        if (seriData.IsDefault())
                        {
                            return;
                        }

                        foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == seriData.seriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriData.seriesId))
                        {
                            seriesToRemoveFrom = model.DataSeries as XyDataSeriesExt<double, double>;
                        }

                        if (seriesToRemoveFrom == null)
                        {
                            return;
                        }

                        usedXValue = _stackCollection.IndexOf(seriData);

                        replaceXYValues = usedXValue < _stackCollection.Count - 1;

                        _stackCollection.RemoveAt(usedXValue);
                    }

                    seriesToRemoveFrom.Remove(usedXValue);

                    if (!replaceXYValues)
                    {
                        break;
                    }

                    // Renumbers the records after the removed one so that each X equals its list
                    // position again.
                    for (int i = usedXValue; i < _stackCollection.Count; i++)
                    {
                        var sName = _stackCollection[i].seriesName;
                        foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == sName))
                        {
                            seriesToRemoveFrom = model.DataSeries as XyDataSeriesExt<double, double>;
                        }

                        if (seriesToRemoveFrom != null)
                        {
                            _stackCollection[i] = (_stackCollection[i].seriesName, _stackCollection[i].seriesId, i, _stackCollection[i].Y);
                        }
                    }

                    // Then all points are dropped and rebuilt from the records with their stored
                    // X. Example: records A@0, B@1, A@2 with index 1 removed become A@0, A@1. A is
                    // rebuilt as (0, y0) plus a zero at 1, which the second record then overwrites
                    // with y2, and B is left with no points.
                    foreach (var chartSeriesViewModel in this.ChartSeries)
                    {
                        if (!(chartSeriesViewModel.DataSeries is XyDataSeriesExt<double, double> sersData))
                        {
                            continue;
                        }

                        sersData.Clear();
                    }
                    using (this.Chart.SuspendUpdates())
                    {
                        foreach (var s in _stackCollection)
                        {
                            var sOptions = new StackChartCommandOptions
                            {
                                Command = SciChartCommands.AddValue,
                                SeriesName = s.seriesName,
                                SeriesId = s.seriesId,
                                X = s.X,
                                Y = s.Y
                            };

                            this.AddStackValue(sOptions, true);
                        }
                    }

                    break;

                // Replaces the Y of a recorded stacked value and of the matching chart point.
                // Either by index or after a lookup, xValue ends up as the position in
                // _stackCollection, and the recorded X at that position is looked up among the
                // series' points to find the point to update.
                case SciChartCommands.UpdateValue:

                    XyDataSeriesExt<double, double> seriesToUpdate = null;

                    foreach (var model in this.ChartSeries.Where(model => (model.DataSeries as XyDataSeriesExt<double, double>) != null && model.DataSeries.SeriesName == options.SeriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == options.SeriesId))
                    {
                        seriesToUpdate = model.DataSeries as XyDataSeriesExt<double, double>;
                    }

                    if (seriesToUpdate == null)
                    {
                        return;
                    }

                    if (!options.X.HasValue)
                    {
                        return;
                    }

                    // Truncated to an int, as in RemoveValue.
                    var xValue = (int) options.X;

                    if (options.OperateByIndex)
                    {
                        if (xValue >= _stackCollection.Count)
                        {
                            break;
                        }

                        var elementToUpdate = _stackCollection[xValue];

                        _stackCollection[xValue] = (elementToUpdate.seriesName, elementToUpdate.seriesId, elementToUpdate.X, options.Y);
                    }
                    else
                    {
                        var recordToUpdate = _stackCollection.FirstOrDefault(c => c.seriesName == options.SeriesName && c.X == options.X);

                        if (recordToUpdate.IsDefault())
                        {
                            return;
                        }

                        xValue = _stackCollection.IndexOf(recordToUpdate);

                        _stackCollection[xValue] = (recordToUpdate.seriesName, recordToUpdate.seriesId, recordToUpdate.X, options.Y);
                    }

                    // If the record's X is not among the series' points, only the record changes.
                    var pointIndex = seriesToUpdate.XValues.IndexOf(_stackCollection[xValue].X);
                    if (pointIndex != -1)
                    {
                        seriesToUpdate.Update(pointIndex, options.Y);
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds one stacked value, either at the next position (the record count) or, during a
        /// rebuild, at the record's own X. A series with no points gets its value and then a zero
        /// point at the following X, so a fresh series carries one placeholder after its first
        /// value. A later value whose X already holds a point updates that point instead of
        /// appending.
        /// </summary>
        private void AddStackValue(StackChartCommandOptions options, bool useOptionsXValue = false)
        {
            if (options.SeriesName.IsNullOrEmpty())
            {
                return;
            }

            double xValue;

            if (useOptionsXValue)
            {
                if (!options.X.HasValue)
                {
                    return;
                }

                xValue = options.X.Value;
            }
            else
            {
                xValue = _stackCollection.Count;
            }

            XyDataSeriesExt<double, double> seriesToAddAt = null;
            foreach (var model in this.ChartSeries.Where(model =>  model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == options.SeriesName && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == options.SeriesId))
            {
                seriesToAddAt = model.DataSeries as XyDataSeriesExt<double, double>;
            }

            if (seriesToAddAt == null)
            {
                return;
            }

            bool seriesIsNew = seriesToAddAt.Count == 0;
            bool pointExists = false;

            // Point X values are cut to ints for comparison, so stack X values are expected to be
            // whole positions.
            var currentXValues = seriesToAddAt.XValues.Select(c=> (int)c).ToList();

            // True when no existing point has this X; the value is then appended. Otherwise the
            // point at that X is updated in place.
            bool pointExistsInChart = currentXValues.All(c => c != (int)xValue);

            // Example: with an empty record list and an empty series A, a Y of 5 appends (0, 5),
            // records (A, 0, 5), then loops once more to append (1, 0). A next value of 3 for A
            // gets X 1, finds the point at 1 and sets it to 3, then records (A, 1, 3).
            while (true)
            {
                using (this.Chart.SuspendUpdates())
                {
                    if (pointExistsInChart)
                    {
                        seriesToAddAt.Append(xValue, options.Y);
                    }
                    else
                    {
                        int xIndex = currentXValues.IndexOf((int)xValue);
                        if (xIndex != -1)
                        {
                            seriesToAddAt.Update(xIndex, options.Y);
                        }
                    }

                    if (ValueAnnotationEnabled)
                    {
                        if (Chart.Dispatcher.CheckAccess())
                        {
                            AddValueAnnotation(xValue, options.Y);
                        }
                        else
                        {
                            Chart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                (Action) (() => AddValueAnnotation(xValue, options.Y)));
                        }
                    }   
                }
                
                // Only a new series runs the loop twice; the second pass appends the zero
                // placeholder.
                if (!seriesIsNew)
                {
                    break;
                }

                // During a rebuild the record already exists, so nothing new is recorded.
                if (!useOptionsXValue)
                {
                    _stackCollection.Add((options.SeriesName, options.SeriesId, xValue, options.Y));
                }

                xValue++;
                seriesIsNew = false;
                pointExists = true;
                // The placeholder's zero is written into the options object itself.
                options.Y = 0;
            }

            // Records the value for a series that already had points, the usual case after its
            // first add.
            if (!pointExists && !useOptionsXValue)
            {
                _stackCollection.Add((options.SeriesName, options.SeriesId, xValue, options.Y));
            }
            

            // Logs every point of the series through the container's ILogger after each add, so
            // the output grows with the series length.
            var debugXValues = seriesToAddAt.XValues.Select(c => (int)c).ToList();
            var debugYValues = seriesToAddAt.YValues.ToList();

            for (int i = 0; i < debugXValues.Count; i++)
            {
                IoC.Get<ILogger>().Info($"Name: {options.SeriesName} | X: {debugXValues[i]} | Y: {debugYValues[i]}");
            }
        }

        /// <summary>
        /// Calculates the stack chart's Y axis visible range
        /// </summary>
        /// <returns></returns>
        private (double min, double max) CalculateYVisibleRange()
        {
            // Outside stack mode, or with no records, the range is (0, 10). Otherwise the range
            // includes zero and extends 5% past the extremes: Y values 4 and -2 give (-2.1, 4.2),
            // values 3 and 6 give (0, 6.3), and all zeros give (0, 10).
            if (!StackChart)
            {
                return (0, 10);
            }

            if (!this._stackCollection.Any())
            {
                return (0, 10);
            }

            double max = this._stackCollection.Max(c => c.Y);
            double min = this._stackCollection.Min(c => c.Y);

            double maxYValue = 0;
            double minYValue = 0;

            if (max > 0)
            {
                maxYValue = max * 1.05;
            }

            if (min < 0)
            {
                minYValue = min * 1.05;
            }

            if (minYValue == maxYValue && maxYValue == 0)
            {
                maxYValue = 10;
            }

            return (minYValue, maxYValue);
        }
    }
}
