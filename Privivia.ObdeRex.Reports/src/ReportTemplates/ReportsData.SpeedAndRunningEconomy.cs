/*
 * Supplies the report engine's data sources for jump, running economy, speed shuttle and shuttle
 * stand tests, each a public select method taking a test and returning a list, a single object or
 * a DataTable to bind. Jump and running data are computed here from the test results, and most
 * speed data comes from a fresh SpeedTestDataGenerator or SpeedTestShuttleTableDataGenerator built
 * on every call, so nothing carries over between calls. The analysis table formats selected
 * results through the class's distance, velocity and length converters, using the system of
 * measurement read from the Caliburn.Micro IoC container. The centre-of-pressure graph reads raw
 * sensor recordings stored on the test under a data key.
 */
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using MoreLinq.Extensions;
using Caliburn.Micro;
using SpeedTestDataContainer = Privivia.ObdeRex.Domain.Entities.Reports.DataEntities.SpeedTestDataContainer;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {

        #region Jump

        /// <summary>
        /// Returns only the highest jumps: the best two-legged jump when bothGraph is true,
        /// otherwise the best left and best right jumps. An empty list comes back when nothing
        /// qualifies. Every result must be a JumpTestResult, or Cast throws on enumeration.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JumpTestDataContainer> GetJumpTestGraphData(TestBase test, bool bothGraph)
        {
            List<JumpTestDataContainer> list = new List<JumpTestDataContainer>();
            if (!test.Results.Any())
            {
                return list;
            }

            List<JumpTestResult> results = new List<JumpTestResult>();

            if (bothGraph)
            {
                // MoreLinq's MaxBy yields every result that shares the top height, so tied jumps
                // each become their own container.
                results = test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Both).Maxima(r => r.Height).ToList();
                if (!results.Any())
                {
                    return list;
                }
            }
            else
            {
                results = test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Left).Maxima(r => r.Height).ToList();
                // Left and right maxima are found separately and joined, so one side may be
                // missing while the other is still plotted.
                results.AddRange(test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Right).Maxima(r => r.Height).ToList());
                if (!results.Any())
                {
                    return list;
                }
            }

            foreach (JumpTestResult result in results)
            {
                TestSide side = result.Side;
                JumpTestDataContainer jumpData = null;
                switch (side)
                {
                    // Number places the bar on the chart. Left and both-sides jumps use 1 and
                    // right uses 2, so a left best of 30 and a right best of 28 give two bars, {1,
                    // LeftData=30} and {2, RightData=28}.
                    case TestSide.Both:
                        jumpData = new JumpTestDataContainer { Number = 1, BothData = result.Height };
                        break;
                    case TestSide.Left:
                        jumpData = new JumpTestDataContainer { Number = 1, LeftData = result.Height };
                        break;
                    case TestSide.Right:
                        jumpData = new JumpTestDataContainer { Number = 2, RightData = result.Height };
                        break;
                    // Any other side value is skipped by the null check below.
                    default:
                        break;
                }

                if (jumpData != null)
                {
                    list.Add(jumpData);
                }
            }

            return list;
        }

        #endregion

        #region Running Economy

        [DataObjectMethod(DataObjectMethodType.Select)]
        public RunningEconomyDataObject GetTableData(TestBase test)
        {
            return new RunningEconomyDataObject(test);
        }

        /// <summary>
        /// Builds one row per stride after dropping the slowest-numbered and highest-numbered 10
        /// percent of strides, for plotting velocity against a renumbered stride index.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRunningGraphData(TestBase test)
        {
            var graphTable = new DataTable();

            graphTable.Columns.Add("StrideNumber", typeof(int));
            graphTable.Columns.Add("Velocity", typeof(double));
            graphTable.Columns.Add("VelocityAvg", typeof(double));
            graphTable.Columns.Add("VelocityStd", typeof(double));

            // Totals and deviations come from RunningEconomyDataObject over all results, including
            // the strides trimmed below.
            var dataObject = new RunningEconomyDataObject(test);

            var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();

            // Math.Round rounds halves to even. 25 results give 2.5, rounded to 2, so 2 strides go
            // from each end; 15 give 1.5, rounded to 2; fewer than 5 give 0 and nothing is
            // trimmed.
            double sets = Math.Round(test.Results.Count * 10d / 100d, 0);
            for (int i = 0; i < sets; i++)
            {
                // The list is sorted by Stride, so index 0 and the last index are the lowest and
                // highest stride numbers still present.
                results.RemoveAt(0);
                results.RemoveAt(results.Count - 1);
            }

            int j = 1;
            foreach (var result in results)
            {
                // Only the first row carries the overall average and deviation, and later rows
                // hold 0. The report reads the summary values from that row.
                if (j == 1)
                {
                    graphTable.Rows.Add(j, result.Velocity, dataObject.VelocityTotAvg, dataObject.VelocityTotStd);
                }
                else
                {
                    graphTable.Rows.Add(j, result.Velocity, 0, 0);
                }
                j++;
            }

            return graphTable;
        }

        #endregion

        #region Speed Shuttle Test

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetSstTableData(TestBase test)
        {
            var list = new List<SpeedTestDataContainer>();

            // Tests other than SpeedTest yield an empty list instead of reaching the generator.
            if (test is SpeedTest)
            {
                SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
                list = generator.GetSstTableData();
            }
            return list;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public SpeedTestDataContainer GetFvTableData(TestBase test)
        {
            var data = new SpeedTestDataContainer();
            if (test is SpeedTest)
            {
                SpeedTestDataGenerator generator = new SpeedTestDataGenerator((SpeedTest)test);
                data = generator.GenerateFvTableData();
            }
            return data;
        }

        /// <summary>
        /// Produces one formatted row per selected analysis result. Column content depends on
        /// whether the protocol template marks the test as skating.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestAnalysisDataContainer> GetAnalysisTableData(TestBase test)
        {
            var data = new List<SpeedTestAnalysisDataContainer>();
            bool skating = false;

            // A missing or unparseable "Skating" property leaves skating false, so the running
            // columns are used.
            if (bool.TryParse(test?.ProtocolStep.Template.GetProperty("Skating"), out bool skate))
            {
                skating = skate;
            }

            if (test != null)
            {

                // Basic and interval results are left out, and so are results not marked Selected.
                // Rows follow start time.
                var results = test.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && !r.IntervalResult && r.IsSelected)
                    .OrderBy(c => c.StartInSec).ToList();

                // The measurement system is read once and passed to every converter call as its
                // ownSom parameter.
                var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
                foreach (var result in results)
                {
                    // Col1 is the start time to three decimals. Distance, velocity and step length
                    // go through converters at two decimals in the chosen system, and the force,
                    // power and frequency columns are fixed-format numbers.
                    var item = new SpeedTestAnalysisDataContainer()
                    {
                        Col1 = result.StartInSec.ToString("F3"),
                        Col2 = _distConverter.Convert(result.Distance, null, $"decimals*2|ownSom*{som}", null).ToString(),
                        Col3 = _velConverter.Convert(result.Velocity, null, $"decimals*2|ownSom*{som}", null).ToString(),
                        Col4 = result.Side.ToString(),
                        Col5 = result.AvgForceNPrKgBw.ToString("F2"),
                        Col6 = result.AvgPowerPrKgBw.ToString("F2"),

                        Col13 = _lengthConverter.Convert(result.StepLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString(),
                        Col14 = result.StepFreq.ToString("F2"),
                        Col15 = result.Imbalance.ToString("F1")
                    };

                    // Skating rows fill Col7, Col8, Col11 and Col12 with glide and double-support
                    // values and leave Col9 and Col10 unset. Running rows use contact and flight
                    // values plus the two angular velocities.
                    if (skating)
                    {
                        item.Col7 = result.GlideTime.ToString();
                        item.Col8 = result.DoubleSupportTime.ToString();
                        item.Col11 = _lengthConverter.Convert(result.GlideLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                        item.Col12 = _lengthConverter.Convert(result.DoubleSupportLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();

                    }
                    else
                    {
                        item.Col7 = result.ContactTime.ToString();
                        item.Col8 = result.FlightTime.ToString();
                        item.Col9 = result.AngVelTc.ToString();
                        item.Col10 = result.AngVelTf.ToString();
                        item.Col11 = _lengthConverter.Convert(result.ContactLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                        item.Col12 = _lengthConverter.Convert(result.FlightLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                    }

                    data.Add(item);

                }
            }

            return data;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public SpeedTestDataContainer GetAnalysisAvgTableData(TestBase test)
        {
            // Unlike GetSstTableData, there is no type check here, so a test that is not a
            // SpeedTest reaches the generator as null.
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateAnalysisAvgData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetVelocityGraphData(TestBase test)
        {
            // CheckSom runs only before the velocity graph, not before the other generator calls.
            CheckSom();
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateVelocityData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetIntervalsDataTableData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateIntervalsData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetResistanceGraphData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateResistanceData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetTimeGraphData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateTimeData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetFvGraphData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateFvData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetPowerGraphData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GeneratePowerData();
        }

        /// <summary>
        /// Gives the y-axis range as {min, max} of RunTime over all results. Non-speed tests get
        /// {0, 0}. A speed test with no results makes Min throw, and every result must be a
        /// SpeedTestResult.
        /// </summary>
        public static double[] GetMinMaxValueY(TestBase test)
        {
            double[] minMax = new double[2];
            if (test is SpeedTest sst)
            {
                minMax[0] = sst.Results.Cast<SpeedTestResult>().Min(t => t.RunTime);
                minMax[1] = sst.Results.Cast<SpeedTestResult>().Max(t => t.RunTime);
            }

            return minMax;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetPowerVelocityGraphData(TestBase test)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GeneratePowerVelocityData();
        }

        /// <summary>
        /// tableData is passed straight to the generator, so one method serves both the table and
        /// the graph.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestDataContainer> GetAccDecPowerData(TestBase test, bool tableData)
        {
            SpeedTestDataGenerator generator = new SpeedTestDataGenerator(test as SpeedTest);
            return generator.GenerateAccDecPowerData(tableData);
        }

        /// <summary>
        /// Returns centre-of-pressure points as two columns. Processed recordings under
        /// COP_RAW_DATA come first, and COP_ANALOG_RAW_DATA is used only when those are absent.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCodVelocityGraphData(TestBase test)
        {
            var data = new DataTable();
            data.Columns.Add("CopX-Values", typeof(double));
            data.Columns.Add("CopY-Values", typeof(double));

            // This key is matched ignoring case, but the analog key below must match exactly.
            var rawData = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 5) /* COP_RAW_DATA */;
            if (rawData != null)
            {
                int endTime = 0;

                // The curve is cut at the latest result end time in milliseconds. Without results
                // it runs to the last recorded key, so raw keys are compared on the same scale as
                // EndTimeMs.
                if (test.Results.Any())
                {
                    endTime = test.Results.Max(r => ((SpeedTestResult)r).End);
                }
                else
                {
                    endTime = rawData.RawData.Max(d => d.Key);
                }

                // Keys of zero or below are dropped, and points are sorted by key so the curve is
                // drawn in recording order.
                var rows = rawData.RawData.OrderBy(d => d.Key).Where(d => d.Key > 0 && d.Key <= endTime).Select(x => x.Value).ToList();
                foreach (var row in rows)
                {
                    // Column 1 is divided by 1000 and column 4 by 100000, so a row holding 2500
                    // and 150000 gives the point (2.5, 1.5).
                    data.Rows.Add(new object[] { (int)row[1] / 1000f, (float)row[4] / 100000f });
                }
            }
            else
            {
                var analogData = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 19) /* COP_ANALOG_RAW_DATA */;
                if (analogData != null)
                {
                    var rows = analogData.RawData.OrderBy(d => d.Key).Where(d => d.Key > 0).Select(x => x.Value).ToList();
                    foreach (var row in rows)
                    {
                        // Analog rows are not rescaled: columns 3 and 8 go in as stored.
                        data.Rows.Add(new object[] { row[3], row[8] });
                    }
                }
            }
            return data;
        }

        #endregion

        #region Speed Shuttle Stand Test

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestShuttleTableData> GetShsTableData(TestBase test)
        {
            SpeedTestShuttleTableDataGenerator generator = new SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return generator.GenerateTableData();
        }

        /// <summary>
        /// Returns the same generated table list as GetShsTableData, so the shuttle stand graph and
        /// table bind identical rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestShuttleTableData> GetShsVelocityGraphData(TestBase test)
        {
            SpeedTestShuttleTableDataGenerator generator = new SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return generator.GenerateTableData();
        }

        #endregion
    }
}
