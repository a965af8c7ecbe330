namespace Privivia.ObdeRex.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Converters;
    using Domain.Annotations;
    using Domain.Entities.Enums;
    using MoreLinq;
    using SciChart.Charting;
    using SciChart.Charting.ChartModifiers;
    using SciChart.Charting.Model.ChartData;
    using SciChart.Charting.Model.ChartSeries;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals;
    using SciChart.Charting.Visuals.Annotations;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Charting.Visuals.PaletteProviders;
    using SciChart.Charting.Visuals.PointMarkers;
    using SciChart.Charting.Visuals.RenderableSeries;
    using SciChart.Core.Utility.Mouse;
    using SciChart.Data.Model;

    /// <summary>Interaction logic for SciChartXyPlotChartControl.xaml</summary>
    public sealed partial class SciChartXyPlotChartControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance of this control shares one lock, and Command calls on
        /// different charts wait for each other.
        /// </summary>
        private static readonly object _seriesLocker = new object();
        private static readonly object _seriesChangingLocker = new object();
        private SeriesType _seriesType;
        private bool _legendVisibility;
        private bool _slicesEnabled;
        /// <summary>
        /// Set to true by Command before it clears the series. Set back to false by the ChartSeries
        /// CollectionChanged handlers once the collection has changed.
        /// </summary>
        private bool _seriesCollectionChanging = false;
        private MouseButtonEventHandler _mouseClick;
        private string _chartTheme;
        /// <summary>
        /// Mouse position in pixels relative to Chart, updated on every MouseMove. Chart_OnKeyDown
        /// compares the X with rollover screen coordinates.
        /// </summary>
        private double _mouseXValue;
        private double _mouseYValue;
        private DoubleRange _yGrowByRange;
        private double _horizLineBlue;
        private double _horizLineRed;
        private double _horizLineY;
        private double _horizLineX;
        private HorizontalAlignment _lineAlignment;
        private bool _rubberBandZoomIsEnabled;
        private bool _rubberBandReceiveEvets;
        private bool _zoomPanIsEnabled;
        private bool _zoomExtentsIsEnabled;
        private bool _mouseWheelZoomIsEnabled;
        private bool _rolloverIsEnabled;
        private bool _verticalSliceIsEnabled;
        private bool _legendIsEnabled;
        private bool _sharedRange;
        private string _tag;
        private bool _allModifiersEnabled;
        private bool _h1IsHidden;
        private bool _h2IsHidden;
        private bool _h3IsHidden;
        private double _xAxisMarkerValue;
        private bool _xAxisMarkerIsVisible;

        public event EventHandler MarkerSet;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the T1.</summary>
        public double T1 { get; set; }

        /// <summary>Gets or sets the T2.</summary>
        public double T2 { get; set; }

        public double HorizLineBlue
        {
            get { return this._horizLineBlue; }
            set
            {
                this._horizLineBlue = value;
                this.NotifyOnPropertyChanged("HorizLineBlue");
            }
        }

        public double HorizLineRed
        {
            get { return this._horizLineRed; }
            set
            {
                this._horizLineRed = value;
                this.NotifyOnPropertyChanged("HorizLineRed");
            }
        }

        public double HorizLineY
        {
            get { return this._horizLineY; }
            set
            {
                this._horizLineY = value;
                this.NotifyOnPropertyChanged("HorizLineY");
            }
        }

        public double HorizLineX
        {
            get { return this._horizLineX; }
            set
            {
                this._horizLineX = value;
                this.NotifyOnPropertyChanged("HorizLineX");
            }
        }

        public HorizontalAlignment LineAlignment
        {
            get { return this._lineAlignment; }
            set
            {
                this._lineAlignment = value;
                this.NotifyOnPropertyChanged("LineAlignment");
            }
        }

        /// <summary>Gets or sets the axis x title.</summary>
        public string AxisXTitle { get; set; }

        /// <summary>Gets or sets the axis y title.</summary>
        public string AxisYTitle { get; set; }

        /// <summary>Gets or sets a value indicating whether value annotation enabled.</summary>
        public bool ValueAnnotationEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether legend visibility.</summary>
        public bool LegendVisibility
        {
            get { return this._legendVisibility; }
            set
            {
                this._legendVisibility = value;
                this.NotifyOnPropertyChanged("LegendVisibility");
            }
        }

        /// <summary>Gets or sets a value indicating whether slices enabled.</summary>
        public bool SlicesEnabled
        {
            get { return this._slicesEnabled; }
            set
            {
                // Skips the notification when the value is unchanged; most other setters here
                // notify every time.
                if (value.Equals(this._slicesEnabled)) return;
                this._slicesEnabled = value;
                this.NotifyOnPropertyChanged("SlicesEnabled");
            }
        }

        /// <summary>Gets or sets the chart theme.</summary>
        public string ChartTheme
        {
            get { return this._chartTheme; }
            set
            {
                if (value == this._chartTheme) return;
                this._chartTheme = value;
                this.NotifyOnPropertyChanged("ChartTheme");
            }
        }

        /// <summary>Gets or sets a value indicating whether accept unsorted data.</summary>
        public bool AcceptUnsortedData { get; set; }

        /// <summary>Gets or sets a value indicating whether rubber band zoom is enabled.</summary>
        public bool RubberBandZoomIsEnabled
        {
            get { return this._rubberBandZoomIsEnabled; }
            set
            {
                this._rubberBandZoomIsEnabled = value;
                this.NotifyOnPropertyChanged("RubberBandZoomIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether rubber band receive events.</summary>
        public bool RubberBandReceiveEvents
        {
            get { return this._rubberBandReceiveEvets; }
            set
            {
                this._rubberBandReceiveEvets = value;
                this.NotifyOnPropertyChanged("RubberBandReceiveEvents");
            }
        }

        /// <summary>Gets or sets a value indicating whether zoom pan is enabled.</summary>
        public bool ZoomPanIsEnabled
        {
            get { return this._zoomPanIsEnabled; }
            set
            {
                this._zoomPanIsEnabled = value;
                this.NotifyOnPropertyChanged("ZoomPanIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether zoom extents is enabled.</summary>
        public bool ZoomExtentsIsEnabled
        {
            get { return this._zoomExtentsIsEnabled; }
            set
            {
                this._zoomExtentsIsEnabled = value;
                this.NotifyOnPropertyChanged("ZoomExtentsIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether mouse wheel zoom is enabled.</summary>
        public bool MouseWheelZoomIsEnabled
        {
            get { return this._mouseWheelZoomIsEnabled; }
            set
            {
                this._mouseWheelZoomIsEnabled = value;
                this.NotifyOnPropertyChanged("MouseWheelZoomIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether rollover is enabled.</summary>
        public bool RolloverIsEnabled
        {
            get { return this._rolloverIsEnabled; }
            set
            {
                this._rolloverIsEnabled = value;
                this.NotifyOnPropertyChanged("RolloverIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether vertical slice is enabled.</summary>
        public bool VerticalSliceIsEnabled
        {
            get { return this._verticalSliceIsEnabled; }
            set
            {
                this._verticalSliceIsEnabled = value;
                this.NotifyOnPropertyChanged("VerticalSliceIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether legend is enabled.</summary>
        public bool LegendIsEnabled
        {
            get { return this._legendIsEnabled; }
            set
            {
                this._legendIsEnabled = value;
                this.NotifyOnPropertyChanged("LegendIsEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether shared range.</summary>
        public bool SharedRange
        {
            get { return this._sharedRange; }
            set
            {
                this._sharedRange = value;
                this.NotifyOnPropertyChanged("SharedRange");
            }
        }

        /// <summary>Gets or sets the tag.</summary>
        public string Tag
        {
            get { return this._tag; }
            set
            {
                this._tag = value;
                this.NotifyOnPropertyChanged("Tag");
            }
        }

        /// <summary>Gets or sets a value indicating whether all modifiers enabled.</summary>
        public bool AllModifiersEnabled
        {
            get { return this._allModifiersEnabled; }
            set
            {
                this._allModifiersEnabled = value;
                this.NotifyOnPropertyChanged("AllModifiersEnabled");
            }
        }

        /// <summary>Gets or sets a value indicating whether h1 is hidden.</summary>
        public bool H1IsHidden
        {
            get { return this._h1IsHidden; }
            set
            {
                this._h1IsHidden = value;
                this.NotifyOnPropertyChanged("H1IsHidden");
            }
        }

        /// <summary>Gets or sets a value indicating whether h 2 is hidden.</summary>
        public bool H2IsHidden
        {
            get { return this._h2IsHidden; }
            set
            {
                this._h2IsHidden = value;
                this.NotifyOnPropertyChanged("H2IsHidden");
            }
        }

        /// <summary>Gets or sets a value indicating whether h 3 is hidden.</summary>
        public bool H3IsHidden
        {
            get { return this._h3IsHidden; }
            set
            {
                this._h3IsHidden = value;
                this.NotifyOnPropertyChanged("H3IsHidden");
            }
        }

        /// <summary>Gets or sets the axis marker value.</summary>
        public double XAxisMarkerValue
        {
            get { return this._xAxisMarkerValue; }
            set
            {
                this._xAxisMarkerValue = value;
                this.NotifyOnPropertyChanged("XAxisMarkerValue");
            }
        }

        /// <summary>Gets or sets a value indicating whether axis marker is visible.</summary>
        public bool XAxisMarkerIsVisible
        {
            get { return this._xAxisMarkerIsVisible; }
            set
            {
                this._xAxisMarkerIsVisible = value;
                this.NotifyOnPropertyChanged("XAxisMarkerIsVisible");
            }
        }

        /// <summary>
        /// When false, the Y axis takes the range given to SetYaxisGrowBy at the next ChartSeries
        /// change instead of the 0.1 and 0.2 default.
        /// </summary>
        public bool DefaultGrowByY { get; set; }

        public bool DefaultGrowByX { get; set; }

        /// <summary>Gets or sets the chart series.</summary>
        public ObservableCollection<IChartSeriesViewModel> ChartSeries { get; set; }

        /// <summary>Initializes a new instance of the <see cref="SciChartXyPlotChartControl" /> class.</summary>
        public SciChartXyPlotChartControl(string tag, Color? background = null, string theme = "Chrome", bool slicesEnabled = false) : this()
        {
            // this() has already applied the Chrome theme; the requested theme replaces it here.
            this.ChartTheme = theme;
            this.SetChartTheme(this.ChartTheme);
            this.SlicesEnabled = slicesEnabled;
            this.Tag = tag;
            // A second handler on the same collection. It runs after the one added in the
            // parameterless constructor and also resets the flag.
            this.ChartSeries.CollectionChanged += (sender, args) =>
            {
                this._seriesCollectionChanging = false;
            };
        }

        /// <summary>Initializes a new instance of the <see cref="SciChartXyPlotChartControl" /> class.</summary>
        public SciChartXyPlotChartControl()
        {
            this.ChartSeries = new ObservableCollection<IChartSeriesViewModel>();
            // -1 marks T1 and T2 as not set. The swap in Chart_OnKeyDown tests T2 >= 0 to tell a
            // set marker from this value.
            this.T1 = -1;
            this.T2 = -1;

            this.InitializeComponent();
            // ChartSeries must exist before this point. Once it is the SeriesSource, adding or
            // removing view models in it adds or removes renderable series on the surface.
            this.Chart.SeriesSource = this.ChartSeries;

            this.SetChartTheme("Chrome");

            // Hides every VerticalLineAnnotation in Chart.Annotations. Right after
            // InitializeComponent these are only AnnoTationT1 and AnnoTationT2.
            this.HideT1T2Annotations(true);
            this.HideXaxisMarker(true);
            this.HideH1Annotation(true);
            this.HideH2Annotation(true);
            this.HideH3Annotation(true);

            this.DefaultGrowByY = true;
            this.DefaultGrowByX = true;

            this.LegendVisibility = false;

            // Runs on every change to ChartSeries, so grow-by settings made with SetYaxisGrowBy or
            // DefaultGrowByX apply only at the next add, remove or clear. GrowBy(0.1, 0.2) pads
            // the auto range by 10% of its span below and 20% above. Example: data from 0 to 100
            // shows from -10 to 120.
            this.ChartSeries.CollectionChanged += (s, e) =>
            {
                if (this.ChartSeries.Any())
                {
                    // When DefaultGrowByX is false, the X grow-by keeps whatever value it had
                    // before.
                    if (this.DefaultGrowByX)
                        this.Chart.XAxis.GrowBy = new DoubleRange(0.1, 0.2);
                    if (this.DefaultGrowByY)
                    {
                        this.Chart.YAxis.GrowBy = new DoubleRange(0.1, 0.2);
                    }
                    else
                    {
                        this.Chart.YAxis.GrowBy = this._yGrowByRange;
                    }
                }
                else
                {

                    // With no series left, the padding is removed from both axes, whatever
                    // DefaultGrowByX and DefaultGrowByY say.
                    this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Chart.XAxis.GrowBy = null));
                    this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Chart.YAxis.GrowBy = null));

                }

                // Clears the flag set by Command on every collection change, including the change
                // a clear causes.
                this._seriesCollectionChanging = false;
            };

            // Creates the ModifierGroup. ToggleMouseEvents below returns at once when there is no
            // group, so this call must come first.
            this.SetModifiers(GraphModifiers.All);
            this.ToggleMouseEvents(true);
            this.MouseEnterLeave(true);
            this.ToggleKeyDown(true);

            this.AllModifiersEnabled = true;

            // Subscribed on the whole control, but the position is measured against Chart.
            this.MouseMove += (sender, args) =>
            {
                var currentMousePosition = args.GetPosition(this.Chart);

                this._mouseXValue = currentMousePosition.X;
                this._mouseYValue = currentMousePosition.Y;
            };
        }

        /// <summary>
        /// The rollover runs only while the pointer is over the chart. Focus is taken here so key
        /// presses reach Chart_OnKeyDown. The lookup uses the name given in SetModifiers. If no
        /// modifier by that name is found, the method returns before taking focus.
        /// </summary>
        private void ChartMouseEnter(object sender, MouseEventArgs e)
        {
            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup != null)
            {
                var rollover = modifierGroup.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && ((t as RolloverModifier).Name == "RolloverModifier")) as RolloverModifier;
                if (rollover == null) return;
                rollover.IsEnabled = true;
            }


            this.Chart.Focus();
        }

        /// <summary>
        /// Counterpart of ChartMouseEnter, with the same name lookup; it does not change focus.
        /// </summary>
        private void ChartMouseLeave(object sender, MouseEventArgs e)
        {
            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup != null)
            {
                var rollover = modifierGroup.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && ((t as RolloverModifier).Name == "RolloverModifier")) as RolloverModifier;
                if (rollover == null) return;
                rollover.IsEnabled = false;
            }
        }

        /// <summary>The set chart theme.</summary>
        public void SetChartTheme(string theme)
        {
            if (string.IsNullOrEmpty(theme)) return;
            if (this.Chart.Dispatcher.CheckAccess())
                ThemeManager.SetTheme(this.Chart, theme);
            else
                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => ThemeManager.SetTheme(this.Chart, theme)));
        }

        /// <summary>
        /// Clear Series and Annotations
        /// </summary>
        public void Clear(bool all = true, bool series = false, bool annotations = false)
        {
            // Only the first true flag acts, checked in the order all, series, annotations.
            // Clear(false, false, true) removes only annotations.
            Command(SciChartCommands.Clear, new object[3] { all, series, annotations });
        }

        /// <summary>
        /// Delete all Series
        /// </summary>
        public void DeleteAllSeries()
        {
            Command(SciChartCommands.DeleteAllSeries, null);
        }

        /// <summary>
        /// Linpa a informação de uma Series
        /// </summary>
        public void ClearSeriesData(string seriesName)
        {
            // Matches by name only, so the first series with that name is cleared whatever its id.
            // When nothing matches, nothing happens.
            var chartItem = this.ChartSeries
                .FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            var series = (XyDataSeries<double, double>)chartItem?.DataSeries;
            series?.Clear();
        }

        /// <summary>The create slice.</summary>
        public void CreateSlice()
        {
            // Arms a one-shot handler: the next left-button release on this control adds one slice
            // line at the pointer's X, then the handler removes itself. If no modifier named
            // "SliceModifier" is found, the handler stays attached and tries again on the next
            // release.
            this._mouseClick = null;
            this._mouseClick = (s, arg) =>
            {
                var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
                if (modifierGroup != null)
                {
                    var sliceModifier = modifierGroup.ChildModifiers.FirstOrDefault(
                        t => t is VerticalSliceModifier && ((t as VerticalSliceModifier).Name == "SliceModifier")) as VerticalSliceModifier;
                    if (sliceModifier == null) return;

                    // to stop creating slices on every drag
                    this.MouseLeftButtonUp -= this._mouseClick;

                    // Pixel X relative to GridLinesPanel, turned into a data X through the X axis.
                    var mousePosition = arg.GetPosition(this.Chart.GridLinesPanel).X;
                    var verticalLineAnnotation = new VerticalLineAnnotation
                    {
                        X1 = this.Chart.XAxis.GetDataValue(mousePosition),
                        Style = (Style)this.Resources["SliceStyle"]
                    };

                    sliceModifier.VerticalLines.Add(verticalLineAnnotation);
                }
            };
            this.MouseLeftButtonUp -= this._mouseClick; // just in case it wasn't set to null on the last call to this method
            this.MouseLeftButtonUp += this._mouseClick;
        }

        /// <summary>The delete selected slice.</summary>
        public void DeleteSelectedSlice()
        {
            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup != null)
            {
                var sliceModifier = modifierGroup.ChildModifiers.FirstOrDefault(
                        t => t is VerticalSliceModifier && ((t as VerticalSliceModifier).Name == "SliceModifier")) as VerticalSliceModifier;
                if (sliceModifier == null) return;

                foreach (var annotation in sliceModifier.VerticalLines.Where(annotation => annotation.IsSelected).ToList())
                {
                    this.Chart.Annotations.Remove(annotation);
                }
            }

        }

        /// <summary>The add series.</summary>
        /// <param name="seriesName">The series name.</param>
        /// <param name="color">The color.</param>
        /// <param name="seriesType">The series type.</param>
        /// <param name="dataPointWidth">The data point width.</param>
        /// <param name="seriesId">The series id.</param>
        public void AddSeries(string seriesName, int color, SeriesType seriesType, double? dataPointWidth = null, int seriesId = 0, int strokeThikness = 1, AxisIds yAxisId = AxisIds.RightAxisId, bool useUniformWidth = false, IPaletteProvider paletteProvider = null)
        {
            Command(SciChartCommands.AddSeries, new object[9] { seriesName, color, seriesType, dataPointWidth, seriesId, strokeThikness, yAxisId, useUniformWidth, paletteProvider });
        }

        /// <summary>The add value.</summary>
        /// <param name="seriesName">The series name.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void AddValue(string seriesName, double x, double y, int seriesId = 0)
        {
            // When several series match both name and id, the last one wins. X values may arrive
            // out of order because AddSeriesPrivate sets AcceptsUnsortedData.
            XyDataSeriesExt<double, double> series = null;

            foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == seriesName
                                                                  && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = (XyDataSeriesExt<double, double>)model.DataSeries;
            }

            if (series == null) return;

            // SuspendUpdates holds back redrawing until the using block ends, so the point and its
            // value label appear in one redraw.
            using (this.Chart.SuspendUpdates())
            {
                series.Append(x, y);

                // Each appended point gets its own text annotation. These pile up in
                // Chart.Annotations until it is cleared.
                if (this.ValueAnnotationEnabled)
                {
                    if (this.Chart.Dispatcher.CheckAccess())
                        this.AddValueAnnotation(x, y);
                    else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.AddValueAnnotation(x, y)));
                }

            }
        }

        public void UpdateValue(string seriesName, double x, double y, int seriesId = 0)
        {
            var series = new XyDataSeriesExt<double, double>();

            foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == seriesName
                                                                  && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = (XyDataSeriesExt<double, double>)model.DataSeries;
            }

            if (series == null) return;

            series.Update(x, y);
        }

        /// <summary>
        /// Compares X values for exact equality, so an X computed as 0.1 + 0.2 does not match 0.3.
        /// With no matching series, the search runs on a new empty series and returns false.
        /// </summary>
        public bool HasValueOnX(string seriesName, double x, int seriesId = 0)
        {
            bool hasX = false;
            var series = new XyDataSeriesExt<double, double>();

            foreach (var model in this.ChartSeries.Where(model => model.DataSeries is XyDataSeriesExt<double, double> && model.DataSeries.SeriesName == seriesName
                                                                  && (model.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId))
            {
                series = (XyDataSeriesExt<double, double>)model.DataSeries;
            }

            if (series == null) return hasX;

            hasX = series.XValues.Any(t => t == x);

            return hasX;
        }

        /// <summary>The remove value.</summary>
        /// <param name="seriesName">The series name.</param>
        /// <param name="x">The x.</param>
        public void RemoveValue(string seriesName, double x)
        {
            // Same name-only lookup as ClearSeriesData.
            var chartItem = this.ChartSeries
                .FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            var series = (XyDataSeries<double, double>)chartItem?.DataSeries;
            series?.Remove(x);
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription, however often this is called with
        /// true.
        /// </summary>
        public void MouseEnterLeave(bool activate)
        {
            if (activate)
            {
                this.Chart.MouseEnter -= this.ChartMouseEnter;
                this.Chart.MouseEnter += this.ChartMouseEnter;
                this.Chart.MouseLeave -= this.ChartMouseLeave;
                this.Chart.MouseLeave += this.ChartMouseLeave;
            }
            else
            {
                this.Chart.MouseEnter -= this.ChartMouseEnter;
                this.Chart.MouseLeave -= this.ChartMouseLeave;
            }
        }

        /// <summary>
        /// Same remove-then-add pattern as MouseEnterLeave.
        /// </summary>
        public void ToggleKeyDown(bool activate)
        {
            if (activate)
            {
                this.Chart.KeyDown -= this.Chart_OnKeyDown;
                this.Chart.KeyDown += this.Chart_OnKeyDown;
            }
            else
            {
                this.Chart.KeyDown -= this.Chart_OnKeyDown;
            }
        }

        /// <summary>
        /// Does nothing when either list is empty. Only the first series with the name is used. New
        /// points go after the last existing point, so a series of 5 points gets them from index 5
        /// on.
        /// </summary>
        public void AddRange(string seriesName, IEnumerable<double> xList, IEnumerable<double> yList)
        {
            if (!xList.Any() || !yList.Any()) return;
            var series = new XyDataSeries<double, double> { AcceptsUnsortedData = true };

            foreach (var model in this.ChartSeries.Where(model => model.DataSeries.SeriesName == seriesName))
            {
                series = (XyDataSeries<double, double>)model.DataSeries;
                break;
            }

            if (series == null) return;

            if (series.Count > 0)
            {
                series.InsertRange(series.Count, xList, yList);
            }
            else series.InsertRange(0, xList, yList);
        }

        /// <summary>The remove series.</summary>
        /// <param name="seriesName">The series name.</param>
        /// <param name="seriesId">The series id.</param>
        public void RemoveSeries(string seriesName, int seriesId = 0)
        {
            Command(SciChartCommands.RemoveSeries, new object[2] { seriesName, seriesId });
        }

        /// <summary>
        /// Acts on every VerticalLineAnnotation in Chart.Annotations, not only AnnoTationT1 and
        /// AnnoTationT2.
        /// </summary>
        public void HideT1T2Annotations(bool hidden)
        {
            if (hidden)
            {
                foreach (var anoo in this.Chart.Annotations.Where(anoo => anoo is VerticalLineAnnotation).Cast<VerticalLineAnnotation>().ToList())
                {
                    anoo.Hide();
                }
            }
            else
            {
                foreach (var anoo in this.Chart.Annotations.Where(anoo => anoo is VerticalLineAnnotation).Cast<VerticalLineAnnotation>().ToList())
                {
                    anoo.Show();
                }
            }
        }

        public void HideH1Annotation(bool hidden)
        {
            this.H1IsHidden = hidden;
        }

        public void HideH2Annotation(bool hidden)
        {
            this.H2IsHidden = hidden;
        }

        public void HideH3Annotation(bool hidden)
        {
            this.H3IsHidden = hidden;
        }

        public void HideXaxisMarker(bool hidden)
        {
            if (hidden)
            {
                // Only markers whose name contains "XAxis" are hidden.
                foreach (var anoo in this.Chart.Annotations.Where(anoo => anoo is AxisMarkerAnnotation && (anoo as AxisMarkerAnnotation).Name.Contains("XAxis")).Cast<AxisMarkerAnnotation>().ToList())
                {
                    anoo.Hide();
                }
            }
            else
            {
                foreach (var anoo in this.Chart.Annotations.Where(anoo => anoo is AxisMarkerAnnotation).Cast<AxisMarkerAnnotation>().ToList())
                {
                    anoo.Show();
                }
            }
        }

        public void XAutoRange(AutoRange value)
        {
            this.Chart.XAxis.AutoRange = value;
        }

        public void YAutoRange(AutoRange value, AxisIds id = AxisIds.RightAxisId)
        {
            this.Chart.YAxis.AutoRange = value;
        }

        public void XAxisVisibleRange(double minX, double maxX)
        {
            if (this.Chart.Dispatcher.CheckAccess())
                this.XVisibleRange(minX, maxX);
            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.XVisibleRange(minX, maxX)));
        }

        public void YAxisVisibleRange(double minY, double maxY)
        {
            if (this.Chart.Dispatcher.CheckAccess())
                this.YVisibleRange(minY, maxY);
            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.YVisibleRange(minY, maxY)));
        }

        public void TryFocus()
        {
            this.Chart.Focus();
        }

        /// <summary>
        /// Unlike HideSeries, this does not marshal to the UI thread, so call it there. Only the
        /// first series with the name changes.
        /// </summary>
        public void ToggleSeriesVisibility(string seriesName, bool visible)
        {
            if (this.ChartSeries.All(t => t.DataSeries.SeriesName != seriesName)) return;

            this.ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName)
                .RenderSeries.IsVisible = visible;
        }

        /// <summary>
        /// Replaces any point marker on the first series with that name.
        /// </summary>
        public void SetPointMarker(string seriesName)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.SetPointMarkerPrivate(seriesName)));
        }

        /// <summary>
        /// Copies the titles once. After changing AxisXTitle or AxisYTitle, call this again to show
        /// the new text.
        /// </summary>
        public void SetAxisTitle()
        {
            this.Chart.XAxis.AxisTitle = this.AxisXTitle;
            this.Chart.YAxis.AxisTitle = this.AxisYTitle;
        }

        public SciChartSurface GetSciChartSurface()
        {
            return this.Chart;
        }

        /// <summary>
        /// Turns the whole modifier group on or off. Turning it off also collapses AnnoTationT1 and
        /// AnnoTationT2; turning it on does not show them again.
        /// </summary>
        public void ToggleMouseEvents(bool enable)
        {
            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup == null) return;

            if (enable)
            {
                modifierGroup.IsEnabled = true;
                this.SharedRange = true;
            }
            else
            {
                modifierGroup.IsEnabled = false;
                this.SharedRange = false;
                this.AnnoTationT1.Visibility = Visibility.Collapsed;
                this.AnnoTationT2.Visibility = Visibility.Collapsed;
            }
        }

        public void SetChartName(string chartName)
        {
            this.Chart.Name = chartName;
        }

        /// <summary>
        /// Only stacked column series have labels. For any other type the cast gives null and
        /// nothing changes.
        /// </summary>
        public void ShowSeriesLables(string seriesName, bool option)
        {
            var series = this.ChartSeries
                .Where(model => model.DataSeries.SeriesName == seriesName)
                .Select(model => model.RenderSeries as StackedColumnRenderableSeries).FirstOrDefault();

            if (series == null) return;

            series.ShowLabel = option;
        }

        /// <summary>
        /// Marshals to the chart's thread when called from another thread.
        /// </summary>
        public void HideSeries(string seriesName)
        {
            var series = this.ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (series != null)
            {
                if (this.Chart.Dispatcher.CheckAccess())
                {
                    series.RenderSeries.IsVisible = false;
                }
                else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    series.RenderSeries.IsVisible = false;
                }));
            }

        }

        public void UnhideSeries(string seriesName)
        {
            var series = this.ChartSeries.FirstOrDefault(t => t.DataSeries.SeriesName == seriesName);

            if (series != null)
            {
                if (this.Chart.Dispatcher.CheckAccess())
                {
                    series.RenderSeries.IsVisible = true;
                }
                else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    series.RenderSeries.IsVisible = true;
                }));
            }
        }

        public void FlipXaxisCoordinates(bool reverse)
        {
            if (this.Chart.Dispatcher.CheckAccess())
            {
                this.Chart.XAxis.FlipCoordinates = reverse;
            }
            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Chart.XAxis.FlipCoordinates = reverse;
            }));
        }

        public void UpdateLineAlignment(HorizontalAlignment alignment)
        {
            this.Chart.Dispatcher.CheckAccess();
            this.LineAlignment = alignment;
        }

        public void UpdateHorizLineY(double y)
        {
            this.HorizLineY = y;
        }

        public void UpdateHorizLineX(double x)
        {
            this.HorizLineX = x;
        }

        /// <summary>
        /// The label shows y with two decimals in the current culture: 2.5 shows as "2.50", or as
        /// "2,50" where the comma is the decimal mark. The bottom anchor puts the text above the
        /// point, centred on it.
        /// </summary>
        private void AddValueAnnotation(double x, double y)
        {
            var annotation = new TextAnnotation
            {
                X1 = x,
                Y1 = y,
                FontSize = 14,
                Text = y.ToString("0.00"),
                Foreground = new SolidColorBrush(Color.FromArgb(255, 119, 119, 255)),
                FontWeight = FontWeights.Bold,
                VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
                HorizontalAnchorPoint = HorizontalAnchorPoint.Center
            };

            this.Chart.Annotations.Add(annotation);
        }

        private void XVisibleRange(double minX, double maxX)
        {
            this.Chart.XAxis.VisibleRange = new DoubleRange(minX, maxX);
        }

        private void YVisibleRange(double minY, double maxY, AxisIds id = AxisIds.RightAxisId)
        {
            this.Chart.YAxis.VisibleRange = new DoubleRange(minY, maxY);
        }

        /// <summary>
        /// Builds the data series and its renderable series and adds the pair to ChartSeries, which
        /// puts them on the surface. This must run on the UI thread; Command dispatches it there.
        /// </summary>
        private void AddSeriesPrivate(string seriesName, int color, SeriesType seriesType, double? dataPointWidth = null, int seriesId = 0, int strokeThikness = 1, AxisIds yAxisId = AxisIds.RightAxisId, bool useUniformWidth = false, IPaletteProvider paletteProvider = null)
        {
            var converter = new IntToColorConverter();
            var newColor = (Color)converter.Convert(color, typeof(Color), null, null);

            var seriesRender = new XyDataSeriesExt<double, double>
            {
                SeriesName = seriesName,
                SeriesId = seriesId,
            };

            BaseRenderableSeries result = null;
            switch (seriesType)
            {
                case SeriesType.Line:
                    result = new FastLineRenderableSeries
                    {
                        StrokeThickness = strokeThikness,
                    };
                    break;

                case SeriesType.Column:
                    // dataPointWidth applies only to the column kinds. Null keeps the library
                    // default.
                    result = dataPointWidth == null
                        ? new FastColumnRenderableSeries()
                        : new FastColumnRenderableSeries { DataPointWidth = dataPointWidth.Value };

                    (result as FastColumnRenderableSeries).UseUniformWidth = useUniformWidth;

                    (result as FastColumnRenderableSeries).Fill = new SolidColorBrush(newColor);

                    if (paletteProvider != null)
                    {
                        (result as FastColumnRenderableSeries).PaletteProvider = paletteProvider;
                    }

                    break;

                // StackedGroupId is the series name. Series in the same group stack on each other
                // and different groups sit side by side, so each differently named series forms
                // its own stack.
                case SeriesType.StackedColumn:
                    result = dataPointWidth == null
                        ? new StackedColumnRenderableSeries()
                        : new StackedColumnRenderableSeries() { DataPointWidth = dataPointWidth.Value };

                    (result as StackedColumnRenderableSeries).StackedGroupId = seriesName;

                    (result as StackedColumnRenderableSeries).Fill = new SolidColorBrush(newColor);
                    break;

                // Scatter points are drawn as a 9-pixel circle outlined in the series color.
                case SeriesType.Scatter:
                    result = new XyScatterRenderableSeries
                    {
                        PointMarker = new EllipsePointMarker { Width = 9, Height = 9, StrokeThickness = 2, Stroke = newColor }
                    };
                    break;
            }

            // Lets callers append points with X values out of order.
            seriesRender.AcceptsUnsortedData = true;
            // Stroke is set on every kind of series after the switch. Stroke thickness is applied
            // to line series only.
            var viewModel = new ChartSeriesViewModel(seriesRender, result) { RenderSeries = { Stroke = newColor } };
            
            this.ChartSeries.Add(viewModel);
        }

        private void SetPointMarkerPrivate(string seriesName)
        {
            var marker = new EllipsePointMarker
            {
                Fill = Colors.OrangeRed,
                Stroke = Colors.White,
                StrokeThickness = 1,
                Width = 7,
                Height = 7
            };

            var series = this.ChartSeries
                .Where(model => model.DataSeries.SeriesName == seriesName)
                .Select(model => model.RenderSeries as BaseRenderableSeries).FirstOrDefault();

            if (series == null) return;

            series.PointMarker = marker;
        }

        /// <summary>
        /// Sets T1 or T2 from the rollover when D1 or D2 is pressed. Only the top-row digit keys
        /// match; NumPad1 and NumPad2 have other key names and are ignored. Nothing happens while
        /// both T1 and T2 annotations are hidden or while the rollover reports no series.
        /// </summary>
        private void Chart_OnKeyDown(object sender, KeyEventArgs e)
        {

            if (this.AnnoTationT1.IsHidden && this.AnnoTationT2.IsHidden) return;

            var key = e.Key.ToString();

            if (key != "D1" && key != "D2") return;

            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup != null)
            {
                var rollover = modifierGroup.ChildModifiers.FirstOrDefault(t => t is RolloverModifier && ((t as RolloverModifier).Name == "RolloverModifier")) as RolloverModifier;
                if (rollover == null) return;

                if (rollover.SeriesData.SeriesInfo.Count == 0) return;

                switch (key)
                {
                    case "D1":
                        if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue == 0))
                        {
                            this.T1 = 0;
                        }
                        else
                        {
                            if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue != 0)
                                && !rollover.SeriesData.SeriesInfo.DistinctBy(t => t.XValue).Any())
                            {
                                this.T1 = (double)rollover.SeriesData.SeriesInfo[0].XValue;
                            }
                            else
                            {
                                var found = 0.0;
                                var foundDfinal = -1.0;
                                // Picks the rollover X value whose screen X is nearest the last
                                // mouse X recorded by MouseMove, skipping points whose X value is
                                // 0. Both sides of the comparison are pixels, not data units.
                                foreach (var seriesInfo in rollover.SeriesData.SeriesInfo.Where(t => (double)t.XValue != 0))
                                {
                                    if (foundDfinal < 0)
                                    {
                                        found = (double)seriesInfo.XValue;
                                        foundDfinal = System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue);
                                    }
                                    else if (foundDfinal > System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue))
                                    {
                                        found = (double)seriesInfo.XValue;
                                        foundDfinal = System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue);
                                    }
                                }

                                this.T1 = found;
                            }
                        }

                        // Keeps T1 <= T2 once both are set. A T2 of -1 means unset, so nothing
                        // swaps then. Example: T2 = 5 and D1 picks 8, so T1 becomes 5 and T2
                        // becomes 8.
                        if (this.T1 > this.T2 && this.T2 >= 0)
                        {
                            var tempValue = this.T2;
                            this.T2 = this.T1;
                            this.T1 = tempValue;
                        }
                        break;

                    case "D2":
                        if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue == 0))
                        {
                            this.T2 = 0;
                        }
                        else
                        {
                            if (rollover.SeriesData.SeriesInfo.All(t => (double)t.XValue != 0)
                                && !rollover.SeriesData.SeriesInfo.DistinctBy(t => t.XValue).Any())
                            {
                                this.T2 = (double)rollover.SeriesData.SeriesInfo[0].XValue;
                            }
                            else
                            {
                                double found = 0.0;
                                double foundDeltaX = -1.0;
                                foreach (var seriesInfo in rollover.SeriesData.SeriesInfo.Where(t => (double)t.XValue != 0))
                                {
                                    if (foundDeltaX < 0)
                                    {
                                        found = (double)seriesInfo.XValue;
                                        foundDeltaX = System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue);
                                    }
                                    else if (foundDeltaX > System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue))
                                    {
                                        found = (double)seriesInfo.XValue;
                                        foundDeltaX = System.Math.Abs(seriesInfo.XyCoordinate.X - this._mouseXValue);
                                    }
                                }

                                this.T2 = found;
                            }
                        }

                        // Same ordering rule as for D1. While T1 is still -1, any T2 of 0 or more
                        // is already larger, so nothing swaps. Example: T1 = 8 and D2 picks 3, so
                        // T1 becomes 3 and T2 becomes 8.
                        if (this.T2 < this.T1)
                        {
                            var tempValue = this.T1;
                            this.T1 = this.T2;
                            this.T2 = tempValue;
                        }
                        break;

                    default:
                        break;
                }
            }


            // Raised after every D1 or D2 press that gets past the checks above, even when the
            // marker keeps its old value.
            this.OnMarkerSet();
        }

        private void OnMarkerSet()
        {
            var handler = this.MarkerSet;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates the modifier group on the first call and keeps at most one modifier of each
        /// type, so asking again for a type already present does nothing. None removes every
        /// modifier. All adds each listed kind through this method.
        /// </summary>
        public void SetModifiers(GraphModifiers selectedModifier)
        {
            IChartModifier modifier = null;
            var modifierGroup = this.Chart.ChartModifier as ModifierGroup;
            if (modifierGroup == null)
            {
                // Every instance uses the same MouseEventGroup name, so SciChart shares mouse
                // events among all charts made by this control.
                modifierGroup = new ModifierGroup { MouseEventGroup = "MyCustomGroup" };
                this.Chart.ChartModifier = modifierGroup;
            }

            switch (selectedModifier)
            {
                case GraphModifiers.None:
                    modifierGroup.ChildModifiers.Clear();
                    break;
                case GraphModifiers.All:
                    this.SetModifiers(GraphModifiers.RubberBandXyZoom);
                    this.SetModifiers(GraphModifiers.XAxisDrag);
                    this.SetModifiers(GraphModifiers.YAxisDrag);
                    this.SetModifiers(GraphModifiers.ZoomExtents);
                    this.SetModifiers(GraphModifiers.MouseWheelZoom);
                    this.SetModifiers(GraphModifiers.VerticalSlice);
                    this.SetModifiers(GraphModifiers.Legend);
                    this.SetModifiers(GraphModifiers.Rollover);
                    this.SetModifiers(GraphModifiers.ZoomPan);
                    break;

                case GraphModifiers.RubberBandXyZoom:
                    // Zooms the X axis only. ReceiveHandledEvents lets it act on mouse events
                    // another modifier has already handled.
                    modifier = new RubberBandXyZoomModifier
                    {
                        Name = "RubberBandModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        IsXAxisOnly = true,
                    };

                    break;

                case GraphModifiers.XAxisDrag:
                    modifier = new XAxisDragModifier
                    {
                        Tag = this.Tag
                    };

                    break;

                case GraphModifiers.YAxisDrag:
                    modifier = new YAxisDragModifier
                    {
                        Tag = this.Tag
                    };

                    break;

                case GraphModifiers.ZoomExtents:
                    modifier = new ZoomExtentsModifier
                    {
                        Name = "ZoomExtentsModifier",
                        ExecuteOn = ExecuteOn.MouseDoubleClick,
                        IsEnabled = true,
                        Tag = this.Tag,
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
                    // CreateSlice and DeleteSelectedSlice find this modifier by the name
                    // "SliceModifier"; renaming it here stops them.
                    modifier = new VerticalSliceModifier
                    {
                        Name = "SliceModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        Tag = this.Tag
                    };

                    break;

                case GraphModifiers.Legend:
                    // The binding shows or hides the legend whenever LegendVisibility changes. The
                    // constructor starts it as false.
                    var legenBiding = new Binding
                    {
                        Source = this,
                        Path = new System.Windows.PropertyPath("LegendVisibility"),
                        Mode = BindingMode.Default,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    };
                    modifier = new LegendModifier
                    {
                        Name = "LegendModifier",
                        IsEnabled = true,
                        Margin = new Thickness(5, 5, 0, 0),
                        Tag = this.Tag,
                        GetLegendDataFor = SourceMode.AllSeries,
                    };

                    ((LegendModifier)modifier).SetBinding(LegendModifier.ShowLegendProperty, legenBiding);

                    break;

                case GraphModifiers.Rollover:
                    // ChartMouseEnter, ChartMouseLeave and Chart_OnKeyDown find this modifier by
                    // the name "RolloverModifier"; renaming it here stops them.
                    modifier = new RolloverModifier
                    {
                        Name = "RolloverModifier",
                        IsEnabled = true,
                        Tag = this.Tag,
                        ReceiveHandledEvents = false
                    };

                    break;

                case GraphModifiers.ZoomPan:
                    // Pans with the right mouse button in both directions. ZoomExtentsY false
                    // leaves the Y range as panned instead of refitting it. ClipModeX None lets
                    // the pan move past the ends of the data.
                    modifier = new ZoomPanModifier
                    {
                        Name = "ZoomPanModifier",
                        IsEnabled = true,
                        ReceiveHandledEvents = true,
                        ExecuteOn = ExecuteOn.MouseRightButton,
                        ZoomExtentsY = false,
                        XyDirection = XyDirection.XYDirection,
                        Tag = this.Tag,
                        ClipModeX = ClipMode.None
                    };

                    break;
            }

            if (modifier != null)
            {
                var newType = modifier.GetType();
                if (modifierGroup.ChildModifiers.All(t => t.GetType() != newType))
                {
                    modifierGroup.ChildModifiers.Add(modifier);
                }
            }
        }

        /// <summary>
        /// When focus moves from the surface to a ScrollViewer, the surface takes it back, so D1
        /// and D2 keep reaching Chart_OnKeyDown.
        /// </summary>
        private void Chart_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var surface = sender as SciChartSurface;
            if (surface != null && e.NewFocus is ScrollViewer && e.OldFocus is SciChartSurface) surface.Focus();
        }

        /// <summary>
        /// Every change to the set of series goes through here under the shared static lock, so
        /// adds, removes and clears from different threads run one at a time. Parameters arrive as
        /// an object array, and the casts below must follow the order of the arrays built in
        /// AddSeries, RemoveSeries and Clear.
        /// </summary>
        private void Command(SciChartCommands command, object[] parameters)
        {
            while (this._seriesCollectionChanging)
            {
                Task.Delay(50).Wait();
            }

            if (!this.Chart.Dispatcher.CheckAccess())
            {
                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Command(command, parameters)));
                return;
            }

            lock (_seriesLocker)
            {
                switch (command)
                {
                    case SciChartCommands.AddSeries:
                        {
                            var seriesName = (string)parameters[0];
                            var color = (int)parameters[1];
                            var seriesType = (SeriesType)parameters[2];
                            var dataPointWidth = (double?)parameters[3];
                            var seriesId = (int)parameters[4];
                            var strokeThikness = (int)parameters[5];
                            var yAxisId = (AxisIds)parameters[6];
                            var useUniformWidth = (bool)parameters[7];
                            var paletteProvider = (IPaletteProvider)parameters[8];

                            // A series with the same name and id makes the call a no-op, so
                            // AddSeries never adds a duplicate. Example: adding "Force" with id 0
                            // twice leaves one series.
                            if (this.ChartSeries.Any(s => s.DataSeries.SeriesName.Equals(seriesName) && (s.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId)) return;

                            if (this.Chart.Dispatcher.CheckAccess())
                            {
                                this.AddSeriesPrivate(seriesName, color, seriesType, dataPointWidth, seriesId, strokeThikness, yAxisId, useUniformWidth, paletteProvider);
                            }
                            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(() => this.AddSeriesPrivate(seriesName, color, seriesType, dataPointWidth, seriesId, strokeThikness, yAxisId, useUniformWidth, paletteProvider)));
                        }
                        break;

                    case SciChartCommands.RemoveSeries:
                        {
                            var seriesName = (string)parameters[0];
                            var seriesId = (int)parameters[1];

                            if (this.ChartSeries.All(t => t.DataSeries is XyDataSeriesExt<double, double> && t.DataSeries.SeriesName != seriesName && (t.DataSeries as XyDataSeriesExt<double, double>).SeriesId != seriesId)) return;

                            var seriesToRemove = this.ChartSeries
                                .FirstOrDefault(t => t.DataSeries is XyDataSeriesExt<double, double> && t.DataSeries.SeriesName == seriesName && (t.DataSeries as XyDataSeriesExt<double, double>).SeriesId == seriesId);

                            if (this.Chart.Dispatcher.CheckAccess())
                            {
                                this.ChartSeries.Remove(seriesToRemove);
                            }
                            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                this.ChartSeries.Remove(seriesToRemove);
                            }));
                        }
                        break;

                    case SciChartCommands.DeleteAllSeries:
                        {
                            // Reset by the ChartSeries CollectionChanged handlers once the clear
                            // has happened.
                            this._seriesCollectionChanging = true;

                            if (this.Chart.Dispatcher.CheckAccess())
                            {
                                // The surface's renderable series are cleared first, then the
                                // bound view models.
                                this.Chart.RenderableSeries.Clear();
                                this.ChartSeries.Clear();
                            }
                            else this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                this.Chart.RenderableSeries.Clear();
                                this.ChartSeries.Clear();
                            }));
                        }
                        break;

                    case SciChartCommands.Clear:
                        {
                            var all = (bool)parameters[0];
                            var series = (bool)parameters[1];
                            var annotations = (bool)parameters[2];

                            // all wins over the other two flags. Clear() with its defaults removes
                            // the series and the value labels and slices; AnnoTationT1,
                            // AnnoTationT2 and XAxisMarker from the XAML stay for the Hide methods.
                            if (all)
                            {
                                this._seriesCollectionChanging = true;
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Chart.RenderableSeries.Clear()));
                                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.ChartSeries.Clear()));
                                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    foreach (var annotation in this.Chart.Annotations.Where(a => a != this.AnnoTationT1 && a != this.AnnoTationT2 && !(a is AxisMarkerAnnotation marker && marker.Name.Contains("XAxis"))).ToList())
                                        this.Chart.Annotations.Remove(annotation);
                                }));
                            }
                            else if (series)
                            {
                                this._seriesCollectionChanging = true;
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Chart.RenderableSeries.Clear()));
                                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.ChartSeries.Clear()));
                            }
                            else if (annotations)
                            {
                                this.Chart.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    this.Chart.Annotations.Clear()));
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The properties pass their names explicitly. CallerMemberName fills in the name only when
        /// the argument is left out.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fixes the Y grow-by for every later ChartSeries change, because DefaultGrowByY stays
        /// false until set again. It takes effect at the next add, remove or clear. Example: (0.05,
        /// 0.1) on data from 0 to 200 shows -10 to 220.
        /// </summary>
        public void SetYaxisGrowBy(double min, double max)
        {
            this.DefaultGrowByY = false;
            this._yGrowByRange = new DoubleRange(min, max);
        }
    }
}
