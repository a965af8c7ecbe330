/*
 * Builds an advanced test report. For each data set that has samples it creates a time chart and
 * one list row per sample column, and each row holds statistics over the report's Start to End
 * time window. It then replays the test so its samples are drawn onto the charts. Charts are keyed
 * by their unit's preferred sensor in _chartCollection, which InitializeChart fills and
 * DataAvailable reads, so charts must exist before ProcessTest runs. Column 0 of every sample
 * array is its time and the other columns are values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for AdvancedTest.xaml
    /// </summary>
    public partial class AdvancedTest : Report
    {
        /// <summary>
        /// Maps each unit's preferred sensor to its chart; Add throws when a second unit has the
        /// same preferred sensor.
        /// </summary>
        private readonly Dictionary<ISensor, ComponentXYPlotChartControl> _chartCollection =
            new Dictionary<ISensor, ComponentXYPlotChartControl>();

        public List<ListItem> ListItemCollection { get; set; }

        public AdvancedTest(ITestBase data, double start, double end) : base(data, start, end)
        {
            var test = data as TestBase;
            // Data that is not a TestBase returns before InitializeComponent, leaving the control
            // empty.
            if (test == null)
                return;

            InitializeComponent();

            InitializeReport(test);

            InitializeData(test);

            // Runs last because DataAvailable only plots sensors whose charts InitializeData has
            // already registered.
            ProcessTest(test);
        }

        private void InitializeReport(TestBase test)
        {
            ProtocolName.Text = test.ProtocolStep.Template.Name;
            ProtocolDescription.Text = test.ProtocolStep.Template.Description;

            PrintDate.Text = "ObdeRex™ is a registered trademark of Privivia Innovation as.";
            Copyright.Text = "www.privivia.example";
        }

        private void InitializeData(ITestBase test)
        {
            ListItemCollection = new List<ListItem>();

            // The largest sample time over every data set with samples sets the common X range, so
            // data sets ending at 4000 and 5200 give MaxX 5200. Max throws when no data set has
            // samples.
            var length =
                (uint) test.Data.Where(t => t.RawData.Count > 0)
                    .Max(t => t.RawData.Values.OrderBy(v => v[0]).Last()[0]);
            for (int i = 0; i < test.Data.Count; i++)
            {
                if (test.Data[i].RawData.Count == 0)
                    continue;

                var testdata = test.Data[i];

                var chart = new ComponentXYPlotChartControl
                {
                    AxisXTitle = "Time (msec)",
                    MinX = 0,
                    MaxX = length,
                    MaxHeight = 400,
                    Margin = new System.Windows.Thickness(0, 10, 0, 0),
                    MinHeight = 200
                };

                // The row passed is the index in test.Data, so skipped empty data sets leave gaps
                // in the row numbers.
                InitializeChart(chart, testdata, i);

                // Each column from 1 up to the width of the earliest sample becomes a list row,
                // named from the unit type's DataDescription at the same index.
                for (var j = 1;
                     j < testdata.RawData.Values.OrderBy(t => t[0]).ElementAt(0).Length;
                     j++)
                {
                    // A failing cast or missing description skips only that column's row.
                    try
                    {
                        var unit = (TemplateUnit) testdata.TemplateUnit;

                        AddListItem(j, unit.UnitType.DataDescription[j], unit.PreferredSensor);
                    }
                    catch
                    {
                    }
                }

                Charts.Children.Add(chart);
            }
            // Assigned after the list is complete, because a plain List raises no change
            // notifications for the view.
            TestListView.ItemsSource = ListItemCollection;
        }

        private void ProcessTest(TestBase test)
        {
            // ExtendRawData raises DataAvailable for the samples; the handler is detached right after,
            // so the call is taken to deliver them synchronously.
            test.DataAvailable += DataAvailable;
            test.ExtendRawData();
            test.DataAvailable -= DataAvailable;
        }

        /// <summary>
        /// Builds the row for one value column over the report's window and computes its statistics
        /// before adding it.
        /// </summary>
        private void AddListItem(int index, string name, ISensor sensor)
        {
            var listItem = new ListItem
            {
                End = End,
                Index = index,
                Name = name,
                Start = Start,
                Sensor = sensor
            };

            UpdateItem(listItem);

            ListItemCollection.Add(listItem);
        }

        private void UpdateItem(ListItem item)
        {
            try
            {
                var test = Data as TestBase;
                if (test == null)
                    return;

                // Matches the data set by the SensorId of its unit's preferred sensor;
                // SingleOrDefault throws on more than one match, and the catch turns that into
                // zeros.
                var d = test.Data.SingleOrDefault(t => ((TemplateUnit) t.TemplateUnit).PreferredSensor.SensorId == item.Sensor.SensorId);

                if (d == null)
                    return;

                if (d.RawData.Count < 2)
                    return;


                var start = item.Start;
                var end = item.End;

                // Samples are sorted by time and kept only where Start <= time <= End; an empty
                // window makes Last() below throw, so the row gets zeros.
                var preferedData =
                    d.RawData.Values.OrderBy(t => (uint) t[0]).Where(t => ((uint) t[0]) >= start && ((uint) t[0]) <= end).ToArray();

                var count = preferedData.Length;
                // Time span between the first and last sample in the window, used for Integral and
                // Slope.
                var length = Convert.ToInt32(preferedData.Last()[0]) - Convert.ToInt32(preferedData[0][0]);

                var min = double.MaxValue;
                var max = double.MinValue;
                var minAt = 0d;
                var maxAt = 0d;
                var sumOfSquares = 0d;
                var integral = 0d;
                var path = 0d;
                var previous = 0d;

                // A single pass gathers the sum, the sum of squares, the extremes with their
                // times, and the path as the total absolute change. Strict comparisons keep the
                // first time at which min or max occurs. For values 1, 3, 2 at times 0, 10, 20
                // this gives sum 6, Min 1 at 0, Max 3 at 10 and Path 3.
                for (var i = 0; i < count; i++)
                {
                    var value = Convert.ToDouble(preferedData[i][item.Index]);

                    integral += value;
                    sumOfSquares += value*value;

                    if (value < min)
                    {
                        min = value;
                        minAt = Convert.ToInt32(preferedData[i][0]);
                    }
                    if (value > max)
                    {
                        max = value;
                        maxAt = Convert.ToInt32(preferedData[i][0]);
                    }
                    if (i > 0)
                    {
                        path += Math.Abs(value - previous);
                    }
                    previous = value;
                }
                item.Y1 = Convert.ToDouble(preferedData[0][item.Index]);
                item.Y2 = Convert.ToDouble(preferedData.Last()[item.Index]);
                // Avg divides the sum of samples by the sample count; Integral scales it by the
                // time span.
                item.Avg = integral / count;
                // Continuing the example: Avg 2 and length 20 give Integral 40.
                item.Integral = item.Avg * length;
                item.Max = max;
                item.MaxAt = maxAt;
                item.Min = min;
                item.MinAt = minAt;
                item.Path = path;
                // Rms and StDev share the sample-count divisor.
                item.Rms = Math.Sqrt(sumOfSquares / count);
                // Change per 1000 time units; the example gives (2 − 1) / 20 × 1000 = 50. A zero
                // span gives 0 instead of dividing by zero.
                item.Slope = length > 0 ? (item.Y2 - item.Y1) / length * 1000.0 : 0d;
                item.Range = max - min;
                // Population standard deviation from the running sums; the example gives sqrt((14
                // − 36/3) / 3) ≈ 0.82.
                item.StDev = Math.Sqrt((sumOfSquares - integral * integral / count) / count);
            }
            catch (Exception)
            {
                // Every statistic is reset so a failed row shows zeros rather than partial values.
                item.Y1 = 0d;
                item.Y2 = 0d;
                item.Avg = 0d;
                item.Integral = 0d;
                item.Max = 0d;
                item.MaxAt = 0d;
                item.Min = 0d;
                item.MinAt = 0d;
                item.Path = 0d;
                item.Rms = 0d;
                item.Slope = 0d;
                item.Range = 0d;
                item.StDev = 0d;
            }
        }

        private void DataAvailable(ISensor sensor, object[] data, ITestBase test, ITemplateUnit templateUnit)
        {
            // The cast requires data[0] to hold a boxed int.
            var time = (int) data[0];
            // Sensors without a registered chart are ignored. IMU and encoder samples plot column
            // 1 and laser samples plot column 2 on series 0; other sensor types are not plotted.
            if (_chartCollection.ContainsKey(sensor))
            {
                if (sensor is Domain.Entities.Sensors.ImuSensor || sensor is Domain.Entities.Sensors.EncoderSensor)
                {
                    _chartCollection[sensor].AddValue(0, time, (float) data[1]);
                }
                else if (sensor is Domain.Entities.Sensors.LaserSensor)
                {
                    _chartCollection[sensor].AddValue(0, time, (float) data[2]);
                }
            }
        }

        private void InitializeChart(ComponentXYPlotChartControl chart, ITestData testData, int gridIndex)
        {
            // Unit type 12 takes its Y range from column 2 and types 4 and 1 from column 1, each
            // padded by 0.5, so values 1.2 to 3.4 give 0.7 to 3.9. Other types keep the chart's
            // default range and get no Y title.
            switch (testData.TemplateUnit.UnitTypeMseId)
            {
                case 12:
                    chart.AxisYTitle = "Velocity (m/s)";
                    chart.MinY = (float) testData.RawData.Values.OrderBy(t => t[0]).Min(t => t[2]) - 0.5;
                    chart.MaxY = (float) testData.RawData.Values.OrderBy(t => t[0]).Max(t => t[2]) + 0.5;
                    break;
                case 4:
                    chart.AxisYTitle = "Horizontal acceleration";
                    chart.MinY = (float) testData.RawData.Values.OrderBy(t => t[0]).Min(t => t[1]) - 0.5;
                    chart.MaxY = (float) testData.RawData.Values.OrderBy(t => t[0]).Max(t => t[1]) + 0.5;
                    break;
                case 1:
                    chart.AxisYTitle = "Position";
                    chart.MinY = (float) testData.RawData.Values.OrderBy(t => t[0]).Min(t => t[1]) - 0.5;
                    chart.MaxY = (float) testData.RawData.Values.OrderBy(t => t[0]).Max(t => t[1]) + 0.5;
                    break;
            }
            chart.StartPoint = Start;
            chart.EndPoint = End;
            // This becomes series 0, the one DataAvailable adds values to.
            chart.AddSeries("Testresults", "Line", 0xFFA300);
            Grid.SetRow(chart, gridIndex);
            var unit = testData.TemplateUnit as TemplateUnit;
            // Only units that are TemplateUnit register a chart, so other units never receive
            // replayed samples.
            if (unit != null)
                _chartCollection.Add(unit.PreferredSensor, chart);
        }

        /// <summary>
        /// One row in the list view: statistics for sample column Index of Sensor's data between
        /// Start and End.
        /// </summary>
        public class ListItem
        {
            public ISensor Sensor { get; set; }
            public string Name { get; set; }
            public int Index { get; set; }
            public double Y1 { get; set; }
            public double Y2 { get; set; }
            public double Start { get; set; }
            public double End { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }
            public double MinAt { get; set; }
            public double MaxAt { get; set; }
            public double Avg { get; set; }
            public double Rms { get; set; }
            public double StDev { get; set; }
            public double Slope { get; set; }
            public double Integral { get; set; }
            public double Range { get; set; }
            public double Path { get; set; }
            public double Peakf { get; set; }
        }
    }
}
