/*
 * Turns a test's raw channel samples and stored results into rows for report tables and graphs:
 * each public method takes one test, or a list of results, and returns either a DataTable or a
 * list of report containers. The speed-test velocity profiles read samples from channel 5, or from
 * channel 19 when channel 5 is absent, skip keys below 2000 and pass values through the shared
 * distance and velocity converters. Acceleration, power and shuttle tables are handed to generator
 * objects built per call. The gait methods pair left and right gait cycles into one row per
 * left-right pair, and the strength summary relates force and load to velocity across all results.
 * The only instance state used is the two converter fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    /// <summary>
    /// This class provides the data for reports directly from the test for GX Reports
    /// </summary>
    public partial class ReportsDataProviderService
    {
        #region TEST

        /// <summary>
        /// Get data from SpeedTest for COD and Velocity analysis. For the graphs
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("Use GetCodVelocityData method instead")]
        public DataTable GetCodVelocityGraphData(TestBase test)
        {
            // Two double columns whose meaning follows the channel found: the channel 5 branch
            // fills them from indexes 1 and 3, the channel 19 branch from indexes 3 and 8.
            DataTable res = new DataTable();

            res.Columns.Add("CopX-Values", typeof(double));
            res.Columns.Add("CopY-Values", typeof(double));

            // Channel 5 is preferred and channel 19 is read only when no channel 5 data exists; if
            // neither exists the table is returned with its columns but no rows.
            ITestData speedDataB = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 5);
            if (speedDataB != null)
            {
                // The upper key bound is the largest EndTime among the test results, or the
                // largest sample key when there are no results; Max on an empty RawData would
                // throw, so channel 5 is expected to hold samples.
                int endTime = 0;
                if (test.Results.Any())
                    endTime = test.Results.Cast<SpeedTestResult>().Max(t => t.End);
                else
                    endTime = speedDataB.RawData.Max(d => d.Key);

                // Samples are sorted by key so rows come out in ascending key order, and keys from
                // 2000 to endTime inclusive are kept; with results ending at 9500, a sample keyed
                // 9600 is dropped.
                foreach (var item in speedDataB.RawData.OrderBy(d => d.Key).Where(d => d.Key >= 2000 && d.Key <= endTime).Select(d => d.Value).ToList())
                {
                    // The index-1 value is cast to int and divided by 1000f, so 12345 becomes
                    // 12.345; the index-3 value is stored as it is.
                    res.Rows.Add(new object[] { (int)item[1] / 1000f, item[3] });
                }
            }
            else
            {
                speedDataB = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 19);
                if (speedDataB != null)
                {
                    // This channel gets no upper bound: every sample from key 2000 onward is kept.
                    foreach (var item in speedDataB.RawData.OrderBy(d => d.Key).Where(d => d.Key >= 2000).Select(d => d.Value).ToList())
                    {
                        res.Rows.Add(new object[] { item[3], item[8] });
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Get data for COD Acceleration and Decceleration profile
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public List<IReportDataContainer> GetCodAccDecData(TestBase test)
        {
            List<IReportDataContainer> res = new List<IReportDataContainer>();

            // A test that is not a SpeedTest yields an empty list rather than an error, and a new
            // generator is built on each call, so nothing is cached between reports.
            if (test is SpeedTest speedTest)
            {
                SpeedTestDataGenerator generator = new SpeedTestDataGenerator(speedTest);
                res = generator.GenerateCodAccDecData();
            }

            return res;
        }

        /// <summary>
        /// Get data for COD acceleration and Decceleration profile
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public List<SpeedTestDataContainer> GetPowerDataAccDec(TestBase test)
        {
            List<SpeedTestDataContainer> res = new List<SpeedTestDataContainer>();

            // Same pattern as GetCodAccDecData, but the generator's power method returns
            // SpeedTestDataContainer items directly.
            if (test is SpeedTest speedTest)
            {
                SpeedTestDataGenerator generator = new SpeedTestDataGenerator(speedTest);
                res = generator.GeneratePowerDataAccDec();
            }

            return res;
        }

        /// <summary>
        /// Get data for COD Velocity profile
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public List<SpeedTestDataContainer> GetCodVelocityData(TestBase test)
        {
            List<SpeedTestDataContainer> res = new List<SpeedTestDataContainer>();

            // Uses the same channel choice and key filtering as GetCodVelocityGraphData, but each
            // sample becomes a SpeedTestDataContainer whose values have passed through the
            // distance and velocity converters instead of being stored raw.
            ITestData speedDataB = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 5);
            if (speedDataB != null)
            {
                int endTime = 0;
                if (test.Results.Any())
                    endTime = test.Results.Cast<SpeedTestResult>().Max(t => t.End);
                else
                    endTime = speedDataB.RawData.Max(d => d.Key);

                foreach (var item in speedDataB.RawData.OrderBy(d => d.Key).Where(d => d.Key >= 2000 && d.Key <= endTime).Select(d => d.Value).ToList())
                {
                    // The index-1 value is cast to int and divided by 1000 as a double before
                    // conversion, so a sample of 12345 is converted from 12.345; the converter's
                    // return value is cast to float.
                    float distance = (float)_distConverter.Convert((int)item[1] / 1000d, null, null, null);
                    double velocity = (double)_velConverter.Convert((float)item[3], null, null, null);
                    SpeedTestDataContainer cont = new SpeedTestDataContainer()
                    {
                        Velocity = velocity,
                        Distance = distance
                    };
                    res.Add(cont);
                }
            }
            else
            {
                speedDataB = test.Data.FirstOrDefault(d => d.TemplateUnit?.PreferredChannel == 19);
                if (speedDataB != null)
                {
                    foreach (var item in speedDataB.RawData.OrderBy(d => d.Key).Where(d => d.Key >= 2000).Select(d => d.Value).ToList())
                    {
                        // On channel 19 the index-3 value is passed to the distance converter as
                        // it is, without the division by 1000 used in the channel 5 branch.
                        float distance = (float)_distConverter.Convert((float)item[3], null, null, null);
                        double velocity = (double)_velConverter.Convert((float)item[8], null, null, null);

                        SpeedTestDataContainer cont = new SpeedTestDataContainer()
                        {
                            Velocity = velocity,
                            Distance = distance
                        };
                        res.Add(cont);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Get data for the laps from the speed test
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public List<IReportDataContainer> GetLapsData(TestBase test)
        {
            List<IReportDataContainer> res = new List<IReportDataContainer>();

            if (test is SpeedTest speedTest)
            {
                // Cast throws InvalidCastException if any result is not a SpeedTestResult; rows
                // keep the order of the Results collection, one per result.
                foreach (var item in speedTest.Results.Cast<SpeedTestResult>())
                {
                    SpeedTestDataContainer container = new SpeedTestDataContainer()
                    {
                        Distance = item.Distance,
                        Time = item.RunTime,
                        IntervalTime = item.IntervalTime,
                        IntervalVelocity = item.IntervalVelocity
                    };
                    res.Add(container);
                }
            }

            return res;
        }

        /// <summary>
        /// Get data for SHS test
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<IReportDataContainer> GetShsTableData(TestBase test)
        {
            // The as cast gives null for any test that is not a SpeedTest, and that null is what
            // the generator receives.
            SpeedTestShuttleTableDataGenerator generator = new SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return generator.GenerateTableData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<IReportDataContainer> GetShsTimeGraphData(TestBase test)
        {
            // Builds the same generator and returns the same GenerateTableData rows as
            // GetShsTableData, so both report sections receive identical data.
            SpeedTestShuttleTableDataGenerator generator = new SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return generator.GenerateTableData();
        }

        /// <summary>
        /// Return test for Gait Evaluation Result
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public IReportDataContainer GetGaitPhasesResult(TestBase test)
        {
            // Returns null when the test has no results; otherwise only the first result is used,
            // and the as cast also yields null when that result is not a GaitPhasesTestResult.
            if (!test.Results.Any())
            {
                return null;
            }
            return test.Results[0] as GaitPhasesTestResult;
        }

        /// <summary>
        /// Return a data table wiht gait phases for gait evaluation
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetGaitPhasesDataList instead")]
        public DataTable GetGaitPhasesList(TestBase test)
        {
            DataTable table = new DataTable();

            // Cycles are consumed in the order GetAllGaitCycles returns them, and the left/right
            // pairing below depends on that order.
            List<GaitCycle> gaitSections = (test as GaitPhasesTest).GetAllGaitCycles();

            // The flags track which sides of the current row are filled; a new row is started only
            // when both are false, that is, after the previous row was completed.
            bool leftGait = false;
            bool rightGait = false;

            DataRow row = null;
            table.Columns.Add("LoadResponseLeft", typeof(double));
            table.Columns.Add("FlatFootLeft", typeof(double));
            table.Columns.Add("PreSwingLeft", typeof(double));
            table.Columns.Add("SwingLeft", typeof(double));

            table.Columns.Add("LoadResponseRight", typeof(double));
            table.Columns.Add("FlatFootRight", typeof(double));
            table.Columns.Add("PreSwingRight", typeof(double));
            table.Columns.Add("SwingRight", typeof(double));

            foreach (GaitCycle gs in gaitSections)
            {
                TestSide side = gs.Side;

                if (!leftGait && !rightGait)
                {
                    row = table.NewRow();
                }
                // Each side is written only once per row: for the sequence Left, Left, Right, the
                // second Left is ignored and the row holds the first Left together with the Right.
                if (side == TestSide.Left && !leftGait)
                {
                    row["LoadResponseLeft"] = gs.LoadResponse;
                    row["FlatFootLeft"] = gs.FlatFoot;
                    row["PreSwingLeft"] = gs.PreSwing;
                    row["SwingLeft"] = gs.Swing;
                    leftGait = true;
                }
                if (side == TestSide.Right && !rightGait)
                {
                    row["LoadResponseRight"] = gs.LoadResponse;
                    row["FlatFootRight"] = gs.FlatFoot;
                    row["PreSwingRight"] = gs.PreSwing;
                    row["SwingRight"] = gs.Swing;
                    rightGait = true;
                }

                // Once both sides are set, the row is added and the flags reset; a trailing cycle
                // without its opposite side is never added, so Left, Right, Left yields one row.
                if (leftGait & rightGait)
                {
                    table.Rows.Add(row);
                    leftGait = false;
                    rightGait = false;
                }
            }

            return table;
        }

        /// <summary>
        /// Get list with gait phases for gait evaluation
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public List<IReportDataContainer> GetGaitPhasesDataList(TestBase test)
        {
            List<IReportDataContainer> res = new List<IReportDataContainer>();

            // A test that is not a GaitPhasesTest returns an empty list.
            if (test is GaitPhasesTest gaitTest)
            {
                var gaitSections = gaitTest.GetAllGaitCycles();

                bool leftGait = false;
                bool rightGait = false;

                GaitPhaseRd row = null;
                // Numbers start at 1 and increase only when a new row is started; because a new
                // row starts only after the previous one was added, the added rows are numbered 1,
                // 2, 3 without gaps.
                int gaitNumber = 1;

                foreach (GaitCycle gs in gaitSections)
                {
                    TestSide side = gs.Side;

                    if (!leftGait && !rightGait)
                    {
                        row = new GaitPhaseRd() { GaitNumber = gaitNumber++ };
                    }
                    if (side == TestSide.Left && !leftGait)
                    {
                        row.LoadResponseLeft = gs.LoadResponse;
                        row.FlatFootLeft = gs.FlatFoot;
                        row.PreSwingLeft = gs.PreSwing;
                        row.SwingLeft = gs.Swing;
                        leftGait = true;
                    }
                    if (side == TestSide.Right && !rightGait)
                    {
                        row.LoadResponseRight = gs.LoadResponse;
                        row.FlatFootRight = gs.FlatFoot;
                        row.PreSwingRight = gs.PreSwing;
                        row.SwingRight = gs.Swing;
                        rightGait = true;
                    }

                    if (leftGait & rightGait)
                    {
                        res.Add(row);
                        leftGait = false;
                        rightGait = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Expresses a new value against an original one as a percentage, and an original of 0
        /// always gives 100 whatever the new value. With rightLeft set, the result is the relative
        /// change, so 50 to 60 gives 20 and 50 to 40 gives -20; otherwise it is the plain ratio, so
        /// 50 to 60 gives 120.
        /// </summary>
        private double GetProgress(double orgNumber, double newNumber, bool rightLeft)
        {
            double progress = 0;
            if (orgNumber == 0)
            {
                progress = 100;
            }
            else
            {
                //if it is a left/right test we need to take in consideration negative values
                if (rightLeft)
                {
                    progress = ((newNumber - orgNumber) / orgNumber) * 100;
                }
                else
                {
                    //if it is a total test we must take in consideration that 0 will be normal and positive numbers
                    //better and negative numbers worst
                    progress = (newNumber / orgNumber) * 100;
                }
            }

            return progress;
        }

        /// <summary>
        /// Get a table with data value for dynamic strength summary
        /// </summary>
        /// <param name="allResults"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetFvSummary instead")]
        public DataTable GetFvSummaryData(List<DynamicStrengthTestResult> allResults)
        {
            // Results are ordered by ascending ExternalLoad and the test is taken from the
            // lightest-load result; an empty list makes list[0] throw ArgumentOutOfRangeException.
            List<DynamicStrengthTestResult> list = allResults.OrderBy(t => t.ExternalLoad).ToList();

            ITestBase test = list[0].Test;
            DataTable tableF = new DataTable();

            tableF.Columns.Add("MaxPower", typeof(double));
            tableF.Columns.Add("MaxPowExtLoad", typeof(double));
            tableF.Columns.Add("MaxPowTotLoad", typeof(double));
            tableF.Columns.Add("PowRatio", typeof(double));
            tableF.Columns.Add("OneRipMaxExtLoad", typeof(double));
            tableF.Columns.Add("OneRipMaxTotLoad", typeof(double));
            tableF.Columns.Add("LoadRatio", typeof(double));
            tableF.Columns.Add("SSFactor", typeof(double));
            tableF.Columns.Add("CorrelCoeff", typeof(double));

            //Setting Single bodyWeight
            float bodyWeight = test.UsedWeight;
            // Body weight and the template's BodyWeightIncluded value come from that one test and
            // are passed unchanged to ForceVelocityObj.
            int bodyweightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

            MassConverter conv = new MassConverter();
            conv.Convert(test.ExternalLoad, null, null, null);

            List<Point> forceVelocityRelation = new List<Point>();
            List<Point> loadVelocityRelation = new List<Point>();

            // Each result adds one point to both relations, in load order, with the average
            // concentric velocity as X and the average concentric force or the average concentric
            // load as Y.
            foreach (var item in list)
            {
                forceVelocityRelation.Add(new Point(item.ConcentricVelocityAverage, item.ConcentricForceAverage));
                loadVelocityRelation.Add(new Point(item.ConcentricVelocityAverage, item.ConcentricLoadAverage));
            }

            ForceVelocityObj obj = new ForceVelocityObj(forceVelocityRelation, loadVelocityRelation, ForceVelocityTypes.DynamicStrength, bodyWeight, bodyweightIncluded);

            // The table always has exactly one row, with the ForceVelocityObj properties placed in
            // the same order as the columns added above.
            tableF.Rows.Add(obj.MaxPower, obj.MaxPowExtLoad, obj.MaxPowTotLoad, obj.PowRatio, obj.OneRipMaxExtLoad, obj.OneRipMaxTotLoad, obj.LoadRatio, obj.SSFactor, obj.CorrelCoeff);

            return tableF;
        }

        #endregion
    }
}
