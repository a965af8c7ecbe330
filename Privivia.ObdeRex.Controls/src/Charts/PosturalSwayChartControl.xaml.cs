/*
 * Builds an off-screen SciChart XY plot of a postural sway test's centre-of-pressure data, renders
 * it once to an 800 by 800 bitmap, and shows only that bitmap in an Image. The constructor loads
 * the test data, picks the primary COP channel and sets up a non-interactive chart with two line
 * series on the right axis. UpdateChartData then fills both series and sets the axis ranges, the
 * chart is exported, and only then is the markup loaded. SharedVisibleRange is a separate bindable
 * property that raises change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using JetBrains.Annotations;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using SciChart.Data.Model;

namespace Privivia.ObdeRex.Controls.Charts
{
    /// <summary>
    /// Interaction logic for PosturalSwayChartControl.xaml
    /// </summary>
    public partial class PosturalSwayChartControl : INotifyPropertyChanged
    {
        public PosturalSwayChartControl(PosturalSwayTest test)
        {
            // Takes the first data set whose template unit is primary and of the COP field type;
            // FirstOrDefault gives null when none matches.
            _testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.ForcePlate);

            _chart = new SciChartXyPlotChartControl();

            // Mouse, key and modifier handling is switched off because only a still image of the
            // chart is shown.
            _chart.ToggleMouseEvents(false);
            _chart.MouseEnterLeave(false);
            _chart.ToggleKeyDown(false);
            _chart.SetModifiers(GraphModifiers.None);

            _chart.AddSeries("COP", 0, SeriesType.Line, null, 0, 1, AxisIds.RightAxisId);

            // The area outline is drawn in red, converted to the integer colour form that
            // AddSeries takes.
            _chart.AddSeries("COP_AREA", (int)(new IntToColorConverter().ConvertBack(System.Windows.Media.Colors.Red, typeof(int), null, null)), SeriesType.Line, null, 0, 1, AxisIds.RightAxisId);
            _chart.SetChartName("CopChart");
            
            // With AutoRange.Never, the visible ranges set in UpdateChartData are kept instead of
            // being refitted to the data.
            _chart.YAutoRange(SciChart.Charting.Visuals.Axes.AutoRange.Never, AxisIds.RightAxisId);
            _chart.XAutoRange(SciChart.Charting.Visuals.Axes.AutoRange.Never);

            _chart.SharedRange = true;

            UpdateChartData();

            var image = GenerateChartImage();

            // InitializeComponent runs after the export; ChartImage exists only once the markup is
            // loaded.
            InitializeComponent();
            ChartImage.Source = image;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IRange SharedVisibleRange
        {
            get => _sharedVisibleRange;
            set
            {
                _sharedVisibleRange = value;
                NotifyOnPropertyChanged();
            }
        }


        /// <summary>
        /// Orders the raw samples by their first element and drops the first 1000. For example,
        /// 2500 samples leave 1500, while 1000 or fewer are all kept. The same trimmed list feeds
        /// both GetAreaValues calls, and elements 1 and 2 of each result row become the x and y
        /// values.
        /// </summary>
        private void UpdateChartData()
        {
            var unsorted = _testData.RawData.Select(t => t.Value).ToList();

            var ordered = unsorted.OrderBy(d => d[0]).ToList();

            var trimmed = new List<object[]>();

            if (ordered.Count > 1000)
            {
                trimmed = ordered.ToList().GetRange(1000, ordered.Count - 1000);
            }
            else
            {
                trimmed = ordered.ToList();
            }

            var R30Values = PosturalSwayTest.GetAreaValues(trimmed, null, null, false);

            var copX = new List<double>(R30Values.Select(t => t[1]).ToList());
            var copY = new List<double>(R30Values.Select(t => t[2]).ToList());

            _chart.AddRange("COP", copX, copY);

            // Both axes get one symmetric range from the larger absolute extent. For example, maxX
            // 12 and maxY 20 give max 20 and a margin of 2, so both axes run from -22 to 22,
            // keeping the plot square and centred on zero.
            var maxX = copX.Max(t => Math.Abs(t));
            var maxY = copY.Max(t => Math.Abs(t));

            var max = maxX >= maxY ? maxX : maxY;
            var axisValueMargin = max * 0.1;

            _chart.XAxisVisibleRange(-max - axisValueMargin, max + axisValueMargin);
            _chart.YAxisVisibleRange(-max - axisValueMargin, max + axisValueMargin);

            // The second call, with the extra true argument, supplies the points of the COP_AREA
            // series.
            var calcValues = PosturalSwayTest.GetAreaValues(trimmed, null, null, true);

            copX = new List<double>(calcValues.Select(data => data[1]).ToList());
            copY = new List<double>(calcValues.Select(data => data[2]).ToList());

            _chart.AddRange("COP_AREA", copX, copY);
        }

        /// <summary>
        /// The surface is sized to 800 by 800 before export, so the bitmap has those dimensions
        /// whatever the control's layout.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource GenerateChartImage()
        {
            if (_chart == null)
                return null;

            var surfaceExportable = _chart.GetSciChartSurface();
            surfaceExportable.Height = 800;
            surfaceExportable.Width = 800;

            return surfaceExportable.ExportToBitmapSource();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter needs no string
        /// argument.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly ITestData _testData;

        private readonly SciChartXyPlotChartControl _chart;
        private IRange _sharedVisibleRange;
    }
}
