using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Privivia.ObdeRex.Domain.Annotations;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Tests.Units;
using Privivia.ObdeRex.Controls;
using System.Collections.Generic;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System.Windows.Controls;
using System;
using System.Windows.Media;

namespace Privivia.ObdeRex.Controls
{
    public partial class PosturalSwayChartControl : UserControl, INotifyPropertyChanged
    {
        public IRange SharedVisibleRange
        {
            get { return _sharedVisibleRange; }
            set
            {
                _sharedVisibleRange = value;
                NotifyOnPropertyChanged();
            }
        }

        private readonly ITestData _testData;
        private readonly SciChartXyPlotChartControl _chart;
        private IRange _sharedVisibleRange;

        public PosturalSwayChartControl(PosturalSwayTest test)
        {
            // Loads the test data so that test.Data can be searched.
            test.GetData();
            _testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitType.SwayCenterOfPressure);
            _chart = new SciChartXyPlotChartControl();
            // The chart is only exported as a picture, so mouse, key and modifier handling is
            // switched off.
            _chart.ToggleMouseEvents(false);
            _chart.MouseEnterLeave(false);
            _chart.ToggleKeyDown(false);
            _chart.SetModifiers(GraphModifiers.None);

            _chart.AddSeries("COP", 0, SeriesType.Line);
            var integerConvert = new IntToColorConverter();
            // AddSeries takes the colour as an int, so red is converted back to that form.
            _chart.AddSeries("COP_AREA", (int) integerConvert.ConvertBack(Colors.Red, typeof(int), null, null), SeriesType.Line);

            _chart.SetChartName("CopChart");
            _chart.YAutoRange(AutoRange.Never);
            _chart.XAutoRange(AutoRange.Never);
            _chart.SharedRange = true;
 
            // The chart is filled and exported before InitializeComponent, but ChartImage exists
            // only after it.
            UpdateChartData();

            // render to bitmap image
            BitmapSource chartImage = GenerateChartImage();

            InitializeComponent();

            ChartImage.Source = chartImage;
        }

        private void UpdateChartData()
        {
            // order all data by time
            List<object[]> ordered = _testData.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList();

            // Skip the first 1000 (if any)
            List<object[]> rangedData = new List<object[]>();
            // Samples are ordered by their first column, then the first 1000 are dropped, e.g.
            // 1500 samples keep the last 500. With 1000 or fewer, all are kept.
            if (ordered.Count > 1000)
            {
                rangedData = new List<object[]>(ordered).GetRange(1000, ordered.Count - 1000);
            }
            else
            {
                rangedData = new List<object[]>(ordered);
            }

            var data = PosturalSwayTest.GetAreaValues(rangedData, null, null, false);
            var x = data.Select(t => t[1]).ToList();
            var y = data.Select(t => t[2]).ToList();

            _chart.AddRange("COP", x, y);

            // Needs at least one point, since Max throws on an empty list. Both axes share a
            // square range around zero with a 10% margin, e.g. max |x| 20 and max |y| 30 give -33
            // to 33.
            double maxXabs = x.Max(t => Math.Abs(t));
            double maxYabs = y.Max(t => Math.Abs(t));
            double maxAbs = (maxXabs)>= maxYabs ? maxXabs : maxYabs;
            double extra = maxAbs * 0.1;

            _chart.XAxisVisibleRange(-maxAbs - extra, maxAbs + extra);
            _chart.YAxisVisibleRange(-maxAbs - extra, maxAbs + extra);

            // The same samples with the last argument true give the points drawn as the red
            // COP_AREA series.
            data = PosturalSwayTest.GetAreaValues(rangedData, null, null, true);
            x = new List<double>(data.Select(d => d[1]).ToList());
            y = new List<double>(data.Select(d => d[2]).ToList());

            _chart.AddRange("COP_AREA", x, y);
        }

        private BitmapSource GenerateChartImage()
        {
            if (_chart == null)
                return null;

            var surface = _chart.GetSciChartSurface();
            // make the export bitmap at 800x800 px
            surface.Height = 800;
            surface.Width = 800;
            return surface.ExportToBitmapSource();
        }
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
