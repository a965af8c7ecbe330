/*
 * Builds chart and table rows for one speed test from its results and raw recorded data, choosing
 * for each test condition which columns to read and which series to produce. The constructor reads
 * the condition, total distance, start mode and gate count from the test template once, and every
 * Generate method then branches on that condition. Methods that need force-velocity modelling
 * first call GetDataList, which refills the shared time-distance and time-velocity point lists and
 * reports whether the model can run, and then pass those lists to ForceVelocitySprint. The
 * velocity path also publishes raw rows as debug messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    /// <summary>
    /// Each Generate method returns a fresh list or object and can be called in any order, because
    /// each one that models force-velocity calls GetDataList again before reading the point lists.
    /// </summary>
    public class SpeedTestVelocityGraphDataGenerator
    {
        private readonly SpeedTest _speedTest;
        private readonly TestConditionCode _condition;
        private readonly StartModes _startMode;
        /// <summary>
        /// Stays 0 when the template's TotalDistance text is missing or not an integer, since
        /// int.TryParse writes 0 on failure; CanCalculate and GetDataList compare it against 30.
        /// </summary>
        private int _totalDistance;
        /// <summary>
        /// Set only for the Eight151230SpeedTest condition; it decides whether enough gate times
        /// exist to model a sprint (5 for flying or standing starts, 6 for the starting mode).
        /// </summary>
        private int _gates;
        /// <summary>
        /// Filled only by GetDataList and null before its first call; each call replaces the list
        /// rather than adding to it.
        /// </summary>
        private List<Point> _timeDistList;
        /// <summary>
        /// Set only for the uphill sprint, speed test and passive sprint conditions, so for
        /// Eight151230SpeedTest it keeps whatever an earlier call left, or null.
        /// </summary>
        private List<Point> _timeVelList;

        public SpeedTestVelocityGraphDataGenerator(SpeedTest speedTest)
        {
            _speedTest = speedTest;

            var template = _speedTest.ProtocolStep.Template;
            _condition = template.Condition.TestConditionId;

            // Parsed for every condition, but for Eight108Speedtest and Eight106PassiveSprint it
            // is overwritten below from the first result.
            int.TryParse(template.GetProperty("TotalDistance"), out _totalDistance);

            if (_condition == TestConditionCode.Eight151230SpeedTest)
            {
                // The StartMode property must hold integer text, because int.Parse throws on
                // anything else; only this condition reads it.
                _startMode = (StartModes)int.Parse(template.GetProperty("StartMode"));

                // The gate count falls back in three steps: the Gates property, then LastIndex,
                // then the number of primary units with MseId 13. For example, Gates absent and
                // LastIndex "6" gives 6.
                int.TryParse(template.GetProperty("Gates"), out _gates);

                if (_gates == 0)
                    int.TryParse(template.GetProperty("LastIndex"), out _gates);

                if (_gates == 0)
                {
                    if (template.UnitTypes.Any(t => t.UnitType.MseId == 13 && t.IsPrimary))
                        _gates = template.UnitTypes.Count(t => t.UnitType.MseId == 13 && t.IsPrimary);
                }
            }
            else if (_condition == TestConditionCode.Eight108Speedtest || _condition == TestConditionCode.Eight106PassiveSprint)
            {
                // The Any check keeps FirstOrDefault from returning null here; the cast to int
                // truncates, so a first result with Distance 30.4 gives 30 and still passes the 30
                // threshold.
                if (_speedTest.Results.Any())
                    _totalDistance = (int) (_speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault().Distance);
            }
        }

        public List<SpeedTestVelocityGraphData> GenerateVelocityData()
        {
            var velocityData = new List<SpeedTestVelocityGraphData>();

            var testResults = _speedTest.Results.Cast<SpeedTestResult>().ToList();

            //Calulated fv for sprint tests
            var canCalculate = false;
            // Called for every condition so that _timeDistList and _timeVelList are current before
            // the calculated series is added further down; for the uphill sprint and speed test
            // conditions, First throws if no primary unit of the expected type exists.
            GetDataList(out canCalculate);

            if (_condition == TestConditionCode.Eight151230SpeedTest)
            {
                foreach (var result in testResults)
                {
                    int intervalDist = 0;
                    int index = testResults.IndexOf(result);
                    // Only the first result can add the extra origin row, so a first gate at 5 m
                    // yields a (0, 0) point followed by (5, velocity), and the line starts at the
                    // origin.
                    if (index == 0)
                    {
                        // The cast truncates, so a gate Distance of 15.7 is plotted at 15.
                        intervalDist = (int)result.Distance;
                        if (intervalDist > 0)
                        {
                            velocityData.Add(new SpeedTestVelocityGraphData
                            {
                                IntervalDistance = 0,
                                IntervalVelocity = 0,
                                CalculatedVelocity = null,
                            });
                        }
                    }
                    else
                    {
                        intervalDist = (int)result.Distance;
                    }
                    velocityData.Add(new SpeedTestVelocityGraphData
                    {
                        IntervalDistance = intervalDist,
                        IntervalVelocity = result.IntervalVelocity,
                        CalculatedVelocity = null,
                    });
                }
            }
            else if (_condition == TestConditionCode.Eight120UphillSprint || _condition == TestConditionCode.Eight122Treadmill)
            {
                // Raw rows are put in key order first, then re-sorted by column 1, which is
                // divided by 1000 to give the plotted distance (1500 becomes 1.5); column 3 is the
                // velocity and column 2 the smoothed velocity.
                var data = _speedTest.Data.First(t => t.TemplateUnit.UnitType.MseId == 12)
                    .RawData.OrderBy(t => t.Key).Select(t => t.Value).ToList();
                velocityData.AddRange(data.OrderBy(t => (int)t[1])
                    .Select(data1 => new SpeedTestVelocityGraphData
                    {
                        IntervalDistance = (int)data1[1] / 1000f,
                        DynaVelocity = (float)data1[3],
                        DynaSmoothedVelocity = (float)data1[2],
                    }));
            }
            else if (_condition == TestConditionCode.Eight108Speedtest || _condition == TestConditionCode.Eight110PassiveSprint 
                || _condition == TestConditionCode.Eight106PassiveSprint || _condition == TestConditionCode.Eight109Treadmill)
            {
                // Unlike GetDataList, this lookup does not require a primary unit; rows are sorted
                // by column 3, which is used directly as distance, with column 1 as velocity and
                // column 8 as smoothed velocity.
                var data = _speedTest.Data.First(t => t.TemplateUnit.UnitType.MseId == 11)
                    .RawData.OrderBy(t => t.Key).Select(t => t.Value).ToList();
                velocityData.AddRange(data.OrderBy(t => (float)t[3])
                    .Select(data1 => new SpeedTestVelocityGraphData
                    {
                        IntervalDistance = (float)data1[3],
                        DynaVelocity = (float)data1[1],
                        DynaSmoothedVelocity = (float)data1[8],
                    }));

                // One debug message per raw row in key order, carrying columns 0, 3, 1 and 8
                // separated by three spaces; a message is resolved from IoC and published for
                // every row.
                foreach (var array in data)
                {
                    var message = new MessageForTestDebugger(MessageActions.TestSpeedFvResult, string.Format("{0}   {1}   {2}   {3}", array[0], array[3], array[1], array[8]));
                    IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);
                }
            }

            // The modelled curve is appended after the measured rows, with IntervalVelocity set to
            // null, so a chart can tell the two series apart by which velocity property is filled.
            if (canCalculate)
            {
                if (_condition == TestConditionCode.Eight151230SpeedTest
                    || _condition == TestConditionCode.Eight120UphillSprint)
                {
                    // Gate data uses the total-distance constructor, because GetDataList only
                    // fills the time-distance list for this condition; the uphill sprint passes
                    // both point lists.
                    var data = _condition == TestConditionCode.Eight151230SpeedTest
                        ? new ForceVelocitySprint(_timeDistList, _totalDistance)
                        : new ForceVelocitySprint(_timeDistList, _timeVelList);
                    // Each VelDist point keeps X as velocity and Y as distance, so the axes are
                    // swapped into IntervalDistance and CalculatedVelocity here.
                    velocityData.AddRange(data.VelDist.Select(t => new SpeedTestVelocityGraphData
                    {
                        IntervalDistance = t.Y,
                        CalculatedVelocity = t.X,
                        IntervalVelocity = null,
                    }).ToList());
                }
            }

            return velocityData;
        }

        public List<SpeedTestVelocityGraphData> GenerateResistanceData()
        {
            var strResult = new List<SpeedTestVelocityGraphData>();

            //Calulated fv for sprint tests
            var canCalculate = false;
            GetDataList(out canCalculate);

            // For these four conditions GetDataList sets canCalculate only for Eight108Speedtest
            // and Eight106PassiveSprint, so the power series can appear only for those two, and
            // only ahead of the resistance rows.
            if (_condition == TestConditionCode.Eight108Speedtest || _condition == TestConditionCode.Eight110PassiveSprint 
                    || _condition == TestConditionCode.Eight106PassiveSprint || _condition == TestConditionCode.Eight109Treadmill)
            {
                if (canCalculate)
                {
                    var data = new ForceVelocitySprint(_timeDistList, _timeVelList);

                    if (_condition == TestConditionCode.Eight108Speedtest || 
                        _condition == TestConditionCode.Eight106PassiveSprint)
                    {
                        strResult.AddRange(data.PowDist.Select(t => new SpeedTestVelocityGraphData
                        {
                            Distance = t.Y,
                            CalculatedPower = t.X,
                            IntervalVelocity = null,
                        }).ToList());
                    }
                }

                // Resistance rows are added whether or not modelling ran, in raw key order without
                // re-sorting; column 3 is the distance and column 4 is divided by 9.81.
                var data1 = _speedTest.Data.First(t => t.TemplateUnit.UnitType.MseId == 11)
                    .RawData.OrderBy(t => t.Key).Select(t => t.Value).ToList();
                strResult.AddRange(data1.Select(data2 => new SpeedTestVelocityGraphData
                {
                    IntervalDistance = (float)data2[3],
                    Resistance = (float)data2[4] / 9.81f,
                }));
            }

            return strResult;
        }

        public List<SpeedTestVelocityGraphData> GenerateTimeData()
        {
            var testResults = _speedTest.Results.Cast<SpeedTestResult>().ToList();

            // One row per result in stored order, pairing each result's distance with its run
            // time; nothing is filtered or sorted.
            return testResults.Select(t => new SpeedTestVelocityGraphData
            {
                Distance = t.Distance,
                Time = t.RunTime,
            }).ToList();
        }

        public List<SpeedTestVelocityGraphData> GenerateFvData()
        {
            var fvData = new List<SpeedTestVelocityGraphData>();

            if (_condition == TestConditionCode.Eight151230SpeedTest
                    || _condition == TestConditionCode.Eight120UphillSprint)
            {
                var canCalculate = false;
                GetDataList(out canCalculate);

                if (canCalculate)
                {
                    var fv = _condition == TestConditionCode.Eight151230SpeedTest
                               ? new ForceVelocitySprint(_timeDistList, _totalDistance)
                               : new ForceVelocitySprint(_timeDistList, _timeVelList);

                    // Velocity-force points come first and velocity-power points follow in the
                    // same list; a consumer separates them by whether CalculatedForce or
                    // CalculatedPower is set.
                    fvData.AddRange(fv.VelForce.Select(t => new SpeedTestVelocityGraphData
                    {
                        CalculatedVelocity = t.X,
                        CalculatedForce = t.Y
                    }).ToList());

                    fvData.AddRange(fv.VelPow.Select(t => new SpeedTestVelocityGraphData
                    {
                        CalculatedVelocity = t.X,
                        CalculatedPower = t.Y
                    }).ToList());
                }
            }

            return fvData;
        }

        public List<SpeedTestVelocityGraphData> GeneratePowerData()
        {
            var powerData = new List<SpeedTestVelocityGraphData>();

            if (_condition == TestConditionCode.Eight151230SpeedTest
                    || _condition == TestConditionCode.Eight120UphillSprint)
            {
                var canCalculate = false;
                GetDataList(out canCalculate);

                if (canCalculate)
                {
                    var fv = _condition == TestConditionCode.Eight151230SpeedTest
                               ? new ForceVelocitySprint(_timeDistList, _totalDistance)
                               : new ForceVelocitySprint(_timeDistList, _timeVelList);

                    // PowTime points keep power in X and time in Y, and they are mapped into
                    // CalculatedPower and Time in that order.
                    powerData.AddRange(fv.PowTime.Select(t => new SpeedTestVelocityGraphData
                    {
                        CalculatedPower = t.X,
                        Time = t.Y,
                    }).ToList());
                }
            }

            return powerData;
        }

        public SpeedTestVelocityGraphData GenerateFvTableData()
        {
            // If no branch below has data, an empty object is returned, so callers always receive
            // a non-null value.
            var speedTestFvData = new SpeedTestVelocityGraphData();

            if (_condition == TestConditionCode.Eight151230SpeedTest)
            {
                var canCalculate = false;
                GetDataList(out canCalculate);

                if (canCalculate)
                {
                    var fv = _condition == TestConditionCode.Eight151230SpeedTest
                               ? new ForceVelocitySprint(_timeDistList, _totalDistance)
                               : new ForceVelocitySprint(_timeDistList, _timeVelList);

                    // Summary values are read from the fitted model: peak velocity, the time and
                    // distance at which the run reaches 95% of it, peak power and when it occurs,
                    // the SS factor and the time offset.
                    speedTestFvData = new SpeedTestVelocityGraphData
                        {
                            PeakVelocity = fv.MaxV,
                            Time95 = fv.timeV95,
                            Distance95 = fv.distV95,
                            PeakPower = fv.PeakPower,
                            TimeToPeakPower = fv.TimeToPeakPower,
                            SsFactor = fv.SSFactor,
                            TimeOffset = (float)fv.tOffset
                        };
                }
            }
            else if (_condition == TestConditionCode.Eight122Treadmill)
            {
                // A stored result takes priority over CalculatedDataObject; both paths divide the
                // distance to peak velocity by 1000, for example 12500 becomes 12.5.
                if (_speedTest.Results.Any())
                {
                    var passiveResult = (SpeedTestResult)_speedTest.Results.FirstOrDefault();
                    speedTestFvData = new SpeedTestVelocityGraphData
                    {
                        PeakVelocity = (float)passiveResult.PeakVelocity,
                        DistanceToPeakvelocity = (float)passiveResult.DistToPeakVel / 1000,
                        VelocityAtMinus15M = passiveResult.VelocityAtMinus15M,
                        VelocityAtMinus10M = passiveResult.VelocityAtMinus10M,
                        VelocityAtMinus5M = passiveResult.VelocityAtMinus5M,
                        VelocityAtTakeOff = passiveResult.VelocityAtTakeOff,
                    };
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    var calcData = (CalcBase)_speedTest.CalculatedDataObject;

                    speedTestFvData = new SpeedTestVelocityGraphData
                    {
                        PeakVelocity = calcData.PeakVelocity,
                        DistanceToPeakvelocity = calcData.DistanceToPeakvelocity / 1000f,
                        VelocityAtMinus15M = calcData.VelocityAtMinus15M,
                        VelocityAtMinus10M = calcData.VelocityAtMinus10M,
                        VelocityAtMinus5M = calcData.VelocityAtMinus5M,
                        VelocityAtTakeOff = calcData.VelocityAtTakeOff,
                    };
                }
            }
            else
            {
                // The model here only supplies SsFactor, which stays 0 when it could not be built;
                // all other values come from the stored result or the calculated data.
                ForceVelocitySprint fv = null;
                var canCalculate = false;
                GetDataList(out canCalculate);

                if (canCalculate)
                {
                    fv = new ForceVelocitySprint(_timeDistList, _timeVelList);
                }
                if (_speedTest.Results.Any())
                {
                    var sprintResult = (SpeedTestResult)_speedTest.Results.FirstOrDefault();
                    speedTestFvData = new SpeedTestVelocityGraphData
                    {
                        PeakVelocity = (float)sprintResult.PeakVelocity,
                        TimeToPeakvelocity = (float)sprintResult.TimeToPeakVel,
                        DistanceToPeakvelocity = (float)sprintResult.DistToPeakVel,
                        PeakForcePrKgBw = (float)sprintResult.PeakForcePrKgBw,
                        PeakPower = (float)sprintResult.PeakPowerPrKgBw,
                        AveragePowerPrKgBw = (float)sprintResult.AvgPowerPrKgBw,
                        SsFactor = fv == null ? 0 : fv.SSFactor
                    };
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    var calcData = (CalcBase)_speedTest.CalculatedDataObject;

                    speedTestFvData = new SpeedTestVelocityGraphData
                    {
                        PeakVelocity = calcData.PeakVelocity,
                        TimeToPeakvelocity = calcData.TimeToPeakvelocity,
                        DistanceToPeakvelocity = calcData.DistanceToPeakvelocity,
                        PeakForcePrKgBw = calcData.PeakForcePrKgBw,
                        PeakPower = calcData.PeakPowerPrKgBw,
                        AveragePowerPrKgBw = calcData.AveragePowerPrKgBw,
                        SsFactor = fv == null ? 0 : fv.SSFactor
                    };
                }
            }

            return speedTestFvData;
        }

        public bool CanCalculate()
        {
            // Mirrors the thresholds in GetDataList without touching the point lists; for the
            // uphill sprint, speed test and passive sprint the total distance must be at least 30,
            // so 29 gives false.
            var result = false;

            if (_condition == TestConditionCode.Eight120UphillSprint 
                || _condition == TestConditionCode.Eight108Speedtest 
                || _condition == TestConditionCode.Eight106PassiveSprint)
            {
                if (_totalDistance >= 30)
                    result = true;
            }
            else if (_condition == TestConditionCode.Eight151230SpeedTest)
            {
                // Start modes not listed leave the result false; for example, Standing with 5
                // gates gives true, while Starting with 5 gates gives false.
                switch (_startMode)
                {
                    case StartModes.Flying:
                    case StartModes.Standing:
                        if (_gates >= 5)
                            result = true;
                        break;
                    case StartModes.Starting:
                        if (_gates >= 6)
                            result = true;
                        break;
                }
            }

            return result;
        }

        private void GetDataList(out bool canCalculate)
        {
            // Reset first so that any condition without a branch below reports false, and callers
            // then skip the model.
            canCalculate = false;

            var testResults = _speedTest.Results.Cast<SpeedTestResult>().ToList();

            if (_condition == TestConditionCode.Eight120UphillSprint)
            {
                // Below 30 m the point lists are left unchanged, so a later caller still checks
                // canCalculate before using them.
                if (_totalDistance >= 30)
                {
                    var data = _speedTest.Data.First(t => t.TemplateUnit.UnitType.MseId == 12 && t.TemplateUnit.IsPrimary)
                        .RawData.OrderBy(t => t.Key).Select(t => t.Value).ToList();

                    // Column 0 divided by 1000 is the time for both lists: 2500 gives 2.5. Column
                    // 1, also divided by 1000, is the distance, and column 2 is used unscaled as
                    // the velocity.
                    _timeDistList = data.Select(i => new Point(((int)i[0]) / 1000f, ((int)i[1]) / 1000f)).ToList();
                    _timeVelList = data.Select(i => new Point(((int)i[0]) / 1000f, (float)i[2])).ToList();

                    canCalculate = true;
                }
            }
            else if (_condition == TestConditionCode.Eight108Speedtest || _condition == TestConditionCode.Eight106PassiveSprint)
            {
                // Unlike the uphill sprint, this branch has no distance threshold; column 3 is
                // used directly as distance and column 1 as velocity.
                var data = _speedTest.Data.First(t => t.TemplateUnit.UnitType.MseId == 11 && t.TemplateUnit.IsPrimary)
                    .RawData.OrderBy(t => t.Key).Select(t => t.Value).ToList();

                _timeDistList = data.Select(i => new Point(((int)i[0]) / 1000f, (float)i[3])).ToList();
                _timeVelList = data.Select(i => new Point(((int)i[0]) / 1000f, (float)i[1])).ToList();

                canCalculate = true;
            }
            else if (_condition == TestConditionCode.Eight151230SpeedTest)
            {
                // The gate thresholds match those in CanCalculate, and the time-distance list is
                // rebuilt only when they are met.
                switch (_startMode)
                {
                    case StartModes.Flying:
                    case StartModes.Standing:
                        if (_gates >= 5)
                            canCalculate = true;
                        break;
                    case StartModes.Starting:
                        if (_gates >= 6)
                            canCalculate = true;
                        break;
                }

                if (canCalculate)
                    _timeDistList = testResults.OrderBy(t => t.RunTime)
                        .Select(t => new Point(t.RunTime, t.Distance))
                        .ToList();
            }
        }
    }
}
