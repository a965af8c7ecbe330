/*
 * Turns stored test results into the rows and points that report tables and charts bind to, for
 * jump, running economy and speed tests. Jump and running economy data are built inline here. Most
 * speed-test outputs come from a new SpeedTestDataGenerator made for each call. The analysis
 * methods filter and sort speed results themselves. They pass distances, speeds and lengths
 * through the shared distance, velocity and length converters, using the measurement system read
 * from ISystemSettings at call time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using System;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Services.Report;

public partial class ReportsDataProviderService {

    /// <summary>
    /// The Select attribute marks this as a read method for System.ComponentModel data binding. The
    /// method produces one bar per side, each holding the greatest jump height recorded for that
    /// side.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<ForceDataContainer> GetJumpTestGraphData(TestBase test, bool bothGraph) {
        // A test without results gives an empty list.
        var list = new List<ForceDataContainer>();
        if (!test.Results.Any()) {
            return list;
        }
        var altList = new List<JumpTestResult>();
        if(bothGraph) {
            // In both-legs mode only the single highest Both-side jump is kept, so the chart shows
            // one bar.
            altList.AddSafely(test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Both).MaxBy(r => r.Height));
            if(!altList.Any())
                return list;
        }
        else {
            // Otherwise the best left jump and then the best right jump are gathered, so the list
            // order is left, then right.
            altList.AddSafely(test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Left).MaxBy(a => a.Height));
            altList.AddSafely(test.Results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Right).MaxBy(a => a.Height));
            if (!altList.Any()) {
                return list;
            }
        }

        foreach (var result in altList) {
            ForceDataContainer dataContainer = null;
            // Each side writes its height to its own field. Both and Left take slot 1 and Right
            // takes slot 2, so a left/right pair sits side by side. Example: a left best of 0.31
            // and a right best of 0.28 give {Number 1, LeftData 0.31} and {Number 2, RightData
            // 0.28}.
            switch (result.Side) {
                case TestSide.Both:
                    dataContainer = new ForceDataContainer {
                        Number = 1,
                        BothData = result.Height
                    };
                    break;
                case TestSide.Left:
                    dataContainer = new ForceDataContainer {
                        Number = 1,
                        LeftData = result.Height
                    };
                    break;
                case TestSide.Right:
                    dataContainer = new ForceDataContainer {
                        Number = 2,
                        RightData = result.Height
                    };
                    break;
            }

            // A result whose side matches none of the three cases leaves dataContainer null and is
            // skipped.
            if (dataContainer != null) {
                list.Add(dataContainer);
            }
        }

        return list;
    }

    /// <summary>
    /// Always returns three rows in a fixed order: right, left, then one built with an empty side
    /// argument. Callers can rely on that order.
    /// </summary>
    public List<IReportDataContainer> GetRunEcoTableData(TestBase test) {
        return new List<IReportDataContainer> {
            new RunningEconomyRepD(test, "right"),
            new RunningEconomyRepD(test, "left"),
            new RunningEconomyRepD(test, "")
        };
    }

    public List<(int stride, double resultVelocity, double avgVelocity, double stdVelocity)> GetRunningEcoGraphData(TestBase test) {
        var list = new List<(int stride, double resultVelocity, double avgVelocity, double stdVelocity)>();

        // This aggregate is built from the whole test, not from the trimmed list below. It
        // supplies the velocity average and standard deviation.
        var rEcoD = new RunningEconomyDataObject(test);

        // Sorting by stride puts the first and last strides at the list ends, so the trim below
        // removes them.
        var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();

        // The limit is 10% of the count, rounded by Math.Round's default round-half-to-even rule.
        // For example, 25 results give 2.5, which becomes 2, so 2 strides go from each end and 21
        // remain. 35 results give 3.5, which becomes 4. With 5 or fewer results nothing is
        // trimmed.
        var limit = Math.Round(test.Results.Count * 10d / 100d, 0);
        for (var i = 0; i < limit; i++) {
            // removing the first and the last 10% strides
            results.RemoveAt(0);
            // Each pass drops one stride from the front and one from the back, so the list shrinks
            // by twice the limit.
            results.RemoveAt(results.Count - 1);
        }

        // Strides are renumbered from 1 after trimming, so the x-values stay consecutive whatever
        // the stored stride numbers were.
        int i0 = 1;
        foreach (var result in results) {
            // Only the first point carries the average and standard deviation; every later point
            // gets 0 for both.
            if (i0 == 1) {
                list.Add((i0++, result.Velocity, rEcoD.VelocityTotAvg, rEcoD.VelocityTotStd));
            }
            else {
                list.Add((i0++, result.Velocity, 0d, 0d));
            }
        }

        return list;
    }


    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<IReportDataContainer> GetSstTableData(TestBase test) {
        var list = new List<IReportDataContainer>();
        // A test that is not a speed test yields an empty list rather than an error.
        if (test is SpeedTest speedTest) {
            var generator = new SpeedTestDataGenerator(speedTest);
            list = generator.GetSstTableData();
        }
        return list;
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public IReportDataContainer GetFvTableData(TestBase test) {
        // Starting from an empty container means a non-speed test still returns a non-null value.
        IReportDataContainer dataContainer = new SpeedTestDataContainer();
        if (test is SpeedTest) {
            var generator = new SpeedTestDataGenerator((SpeedTest)test);
            dataContainer = generator.GenerateFvTableData();
        }
        return dataContainer;
    }


    [DataObjectMethod(DataObjectMethodType.Select)]
    [Obsolete]
    public List<IReportDataContainer> GetAnalysisTableData(TestBase test) {
        var list = new List<IReportDataContainer>();

        var skating = false;
        // Skating stays false when the test is null or when the template's "Skating" property does
        // not parse as a boolean. bool.TryParse accepts "true" and "false" in any letter case.
        if (test != null && bool.TryParse(test.ProtocolStep.Template.GetProperty("Skating"), out var result))
            skating = result;

        if (test != null) {
            // Keeps only selected results that are neither basic nor interval results. They are
            // ordered by start time so the rows read chronologically.
            var results = test.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && !r.IntervalResult && r.IsSelected).OrderBy(a => a.StartInSec).ToList();
            // The measurement system is read once per call and passed to every conversion, so a
            // settings change affects only later calls.
            var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            foreach (var r in results) {

                // Every cell here is a string. The start time has three decimals, force and power
                // two, and imbalance one; distance, velocity and lengths are formatted by the
                // converters.
                var dataContainer = new SpeedTestAnalysisDataContainer {
                    Col1 = r.StartInSec.ToString("F3"),
                    Col2 = _distConverter.Convert(r.Distance, null, $"decimals*2|ownSom*{som}", null).ToString(),
                    Col3 = _velConverter.Convert(r.Velocity, null, $"decimals*2|ownSom*{som}", null).ToString(),
                    Col4 = r.Side.ToString(),
                    Col5 = r.AvgForceNPrKgBw.ToString("F2"),
                    Col6 = r.AvgPowerPrKgBw.ToString("F2"),
                    Col13 = _lengthConverter.Convert(r.StepLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString(),
                    Col14 = r.StepFreq.ToString("F2"),
                    Col15 = r.Imbalance.ToString("F1")
                };
                // walking tests should get skating result and running tests should get running result.
                if (skating) {
                    // Skating rows fill columns 7, 8, 11 and 12 with glide and double-support
                    // values and leave columns 9 and 10 unset.
                    dataContainer.Col7 = r.GlideTime.ToString();
                    dataContainer.Col8 = r.DoubleSupportTime.ToString();
                    dataContainer.Col11 = _lengthConverter.Convert(r.GlideLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                    dataContainer.Col12 = _lengthConverter.Convert(r.DoubleSupportLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                }
                else {
                    // Running rows use columns 7 to 12 for contact, flight and angular-velocity
                    // values.
                    dataContainer.Col7 = r.ContactTime.ToString();
                    dataContainer.Col8 = r.FlightTime.ToString();
                    dataContainer.Col9 = r.AngVelTc.ToString();
                    dataContainer.Col10 = r.AngVelTf.ToString();
                    dataContainer.Col11 = _lengthConverter.Convert(r.ContactLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                    dataContainer.Col12 = _lengthConverter.Convert(r.FlightLength, null, $"customConversion*mToInch|decimals*2|withSomCheck|ownSom*{som}", null).ToString();
                }
                list.Add(dataContainer);
            }
        }

        return list;
    }


    public List<IReportDataContainer> GetAnalysisData(TestBase test) {
        var list = new List<IReportDataContainer>();

        // A null test or a test without results gives an empty list.
        if (test == null || !test.Results.Any()) {
            return list;
        }

        var skating = false;
        if (bool.TryParse(test.ProtocolStep.Template.GetProperty("Skating"), out var result))
            skating = result;

        // Uses the same filter and order as the string table, but the values stay numeric so they
        // can feed charts or further calculation.
        var results = test.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && r is { IntervalResult: false, IsSelected: true }).OrderBy(a => a.StartInSec).ToList();
        var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
        foreach (var r in results) {

            // The casts unbox the converters' object results. Each converter must therefore return
            // exactly the boxed type it is cast to (float for distance and lengths, double for
            // velocity), or an InvalidCastException is thrown.
            var dataContainer = new SpeedTestDataContainer {
                Time = r.StartInSec,
                Distance = (float)_distConverter.Convert(r.Distance, null, $"ownSom*{som}", null),
                Velocity = (double)_velConverter.Convert(r.Velocity, null, $"ownSom*{som}", null),
                Side = r.Side.ToString(),
                ForceAvg = r.AvgForceNPrKgBw,
                PowerAvg = (float)r.AvgPowerPrKgBw,
                Sl = (float)_lengthConverter.Convert(r.StepLength, null, $"customConversion*mToInch|withSomCheck|ownSom*{som}", null),
                Sf = (float)r.StepFreq,
                Imbalance = (float)r.Imbalance
            };
            // walking tests should get skating result and running tests should get running result.
            if (skating) {
                // The int casts truncate toward zero, so a time of 123.9 becomes 123.
                dataContainer.GlideTime = (int)r.GlideTime;
                dataContainer.DoubleSupportTime = (int)r.DoubleSupportTime;
                dataContainer.GlideLength = (float)_lengthConverter.Convert(r.GlideLength, null, $"customConversion*mToInch|withSomCheck|ownSom*{som}", null);
                dataContainer.DoubleSupportLength = (float)_lengthConverter.Convert(r.DoubleSupportLength, null, $"customConversion*mToInch|withSomCheck|ownSom*{som}", null);
            }
            else {
                dataContainer.ContactTime = (int)r.ContactTime;
                dataContainer.FlightTime = (int)r.FlightTime;
                dataContainer.AngVelTc = r.AngVelTc;
                dataContainer.AngVelTf = r.AngVelTf;
                dataContainer.Cl = (float)_lengthConverter.Convert(r.ContactLength, null, $"customConversion*mToInch|withSomCheck|ownSom*{som}", null);
                dataContainer.Fl = (float)_lengthConverter.Convert(r.FlightLength, null, $"customConversion*mToInch|withSomCheck|ownSom*{som}", null);
            }
            list.Add(dataContainer);
        }
        return list;
    }

    [Obsolete]
    [DataObjectMethod(DataObjectMethodType.Select)]
    public SpeedTestDataContainer GetAnalysisAvgTableData(TestBase test) {
        // The as-cast turns a non-speed test into null, and that null is what the generator
        // receives.
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateAnalysisAvgData();
    }

    public List<IReportDataContainer> GetAnalysisAvgData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateAnalysisAvgDataList();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetVelocityGraphData(TestBase test) {
        // The two velocity-graph methods are the only ones here that call CheckSom before building
        // the generator.
        CheckSom();
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateVelocityData();
    }

    /// <summary>
    /// Returns the velocity data grouped as a list of lists instead of one flat list.
    /// </summary>
    public List<List<SpeedTestDataContainer>> GetVelocityGraphDataVer2(TestBase test) {
        CheckSom();
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateVelocityDataVer2();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<IReportDataContainer> GetIntervalsDataTableData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateIntervalsData();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetResistanceGraphData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateResistanceData();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetTimeGraphData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateTimeData();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetFvGraphData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateFvData();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetPowerGraphData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GeneratePowerData();
    }

    public static double[] GetMinMaxValueY(TestBase test) {
        double[] limits = new double[2];
        if (test is not SpeedTest speedTest) return limits;

        // Both limits cover every result, including basic, interval and unselected ones. For
        // example, run times of 3.8, 4.1 and 4.5 give [3.8, 4.5]. A non-speed test returns [0, 0],
        // while a speed test with no results makes Min throw InvalidOperationException.
        limits[0] = speedTest.Results.Cast<SpeedTestResult>().Min(t => t.RunTime);
        limits[1] = speedTest.Results.Cast<SpeedTestResult>().Max(t => t.RunTime);
        return limits;
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetPowerVelocityGraphData(TestBase test) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GeneratePowerVelocityData();
    }

    [DataObjectMethod(DataObjectMethodType.Select)]
    public List<SpeedTestDataContainer> GetAccDecPowerData(TestBase test, bool tableData) {
        var generator = new SpeedTestDataGenerator(test as SpeedTest);
        return generator.GenerateAccDecPowerData(tableData);
    }
}
