/*
 * Turns one recorded speed test into chart rows and summary rows for reports. The constructor
 * reads the template once to fix the condition, start mode, total distance and gate count, and
 * each public Generate method then branches on that condition. Methods that need model curves
 * first call GetDataList, which fills the shared time-distance list, time-velocity list and peak
 * velocity, and reports whether a force-velocity model can be built. A ForceVelocitySprint already
 * stored on the test is usually preferred over one rebuilt from those lists. Plotted rows come
 * from the test's raw data series, and summary values come from results flagged Basic or, for
 * averages, results not flagged Basic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Track;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    /// <summary>
    /// Each instance serves one SpeedTest, and the condition-specific fields are fixed in the
    /// constructor. The list fields below are rewritten whenever a generator calls GetDataList.
    /// </summary>
    public class SpeedTestDataGenerator
    {
        #region private fields

        readonly SpeedTest _speedTest;
        /// <summary>
        /// Condition id from the template; every public method branches on it.
        /// </summary>
        readonly TestConditionCode _condition;
        /// <summary>
        /// Read only for AerobicSprint; for other conditions it keeps the enum default.
        /// </summary>
        readonly StartModes _startMode;
        /// <summary>
        /// 0 when the template property is missing or is not an integer, because TryParse writes 0
        /// on failure. Optojump power and TbyFVPF tests replace it with the first result's
        /// distance.
        /// </summary>
        readonly int _totalDistance;
        /// <summary>
        /// Gate count used by the AerobicSprint thresholds; 0 for every other condition.
        /// </summary>
        readonly int _gates;
        /// <summary>
        /// Model inputs set by GetDataList, with time on X. Y holds distance here and velocity in
        /// _timeVelList. Both stay null until a GetDataList branch assigns them.
        /// </summary>
        List<Point> _timeDistList;
        List<Point> _timeVelList;
        /// <summary>
        /// Peak velocity passed to the three-argument ForceVelocitySprint constructor.
        /// </summary>
        float _maxVel;

        #endregion

        #region constructor

        public SpeedTestDataGenerator(SpeedTest speedTest)
        {
            _speedTest = speedTest;
            var template = speedTest.ProtocolStep.Template;
            _condition = template.Condition.TestConditionId;

            // A missing or non-numeric TotalDistance leaves 0, which fails the 30 threshold that
            // TTestIH needs.
            Int32.TryParse(template.GetProperty("TotalDistance"), out _totalDistance);

            if (_condition == TestConditionCode.AerobicSprint)
            {
                // StartMode uses int.Parse, so a missing or non-numeric value throws here instead
                // of defaulting like the other properties.
                _startMode = (StartModes)int.Parse(template.GetProperty("StartMode"));
                // The gate count falls back in order: Gates, then LastIndex, then the number of
                // primary template units with UnitTypeMseId 13. Each fallback runs only while the
                // count is still 0.
                int.TryParse(template.GetProperty("Gates"), out _gates);

                if (_gates == 0)
                    int.TryParse(template.GetProperty("LastIndex"), out _gates);

                if (_gates == 0 && template.UnitTypes.Any(t => t.UnitTypeMseId == 13 && t.IsPrimary))
                {
                    _gates = template.UnitTypes.Count(t => t.UnitTypeMseId == 13 && t.IsPrimary);
                }
            }
            else if (_condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF)
            {
                // The distance is taken from the first result and truncated by the int cast. For
                // example, 29.9 becomes 29, which fails the 30 threshold in CanCalculate.
                if (_speedTest.Results.Any())
                    _totalDistance = (int)((SpeedTestResult)_speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault()).Distance;
            }
        }

        #endregion

        #region public and internal methods

        /// <summary>
        /// Builds velocity-over-distance rows. Measured points for the condition come first. When a
        /// model is available for AerobicSprint or TTestIH, calculated points are appended after
        /// them. Rows fill different properties depending on their source.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateVelocityData()
        {
            List<SpeedTestDataContainer> data = new List<SpeedTestDataContainer>();
            // Only Basic results, in their stored order, feed the AerobicSprint gate rows.
            var tr = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            bool canCalculate = false;
            // Fills the model-input fields before any ForceVelocitySprint is built further down.
            GetDataList(ref canCalculate);

            if (_condition == TestConditionCode.AerobicSprint)
            {
                foreach (var result in tr)
                {
                    int distance = 0;
                    // The first gate gets a leading (0, 0) row when its distance is positive, so
                    // the curve starts at the origin. For example, gates at 5 and 10 give rows at
                    // 0, 5 and 10. All distances are truncated to int.
                    if (tr.IndexOf(result) == 0)
                    {
                        distance = (int)result.Distance;

                        if (distance > 0)
                        {
                            data.Add(new SpeedTestDataContainer()
                            {
                                IntervalDistance = 0,
                                IntervalVelocity = 0.0
                            });
                        }
                    }
                    else
                    {
                        distance = (int)result.Distance;
                    }


                    data.Add(new SpeedTestDataContainer()
                    {
                        IntervalDistance = distance,
                        IntervalVelocity = result.IntervalVelocity
                    });
                }
            }
            else if (_condition == TestConditionCode.TTest)
            {
                // Uses the first velocity series; First throws if the test has none. Rows are
                // ordered by column 1, and that column divided by 1000 becomes the distance, e.g.
                // 12500 gives 12.5.
                var velList = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)TestUnit.Velocity).RawData.OrderBy(t => t.Key).Select(
                    t => t.Value).ToList();
                data.AddRange(velList.OrderBy(t => (int)t[1]).Select(row => new SpeedTestDataContainer()
                {
                    IntervalDistance = (int)row[1] / 1000f,
                    DynaSmoothedVelocity = (float)row[2]
                }));
            }
            else if (_condition == TestConditionCode.TTestIH)
            {
                // Only the primary velocity series is plotted, and only samples at or after
                // TimestampOffset.
                var velList = _speedTest.Data.First(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)TestUnit.Velocity).RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(
                        t => t.Value).ToList();

                // Measured distances are shifted by the stored model's DistOffset so they line up
                // with its curve; with no stored model the shift is 0. For example, column 1 =
                // 12500 and DistOffset 0.3 give 12.2.
                float distDiff = 0f;
                if (_speedTest.CalcObjectCollection.Any(t => t is ForceVelocitySprint))
                    distDiff = (float)((ForceVelocitySprint)_speedTest.CalcObjectCollection.First(t => t is ForceVelocitySprint)).DistOffset;

                data.AddRange(velList.OrderBy(t => (int)t[1]).Select(row => new SpeedTestDataContainer()
                {
                    IntervalDistance = (int)row[1] / 1000f - distDiff,
                    DynaVelocity = (float)row[3],
                    DynaSmoothedVelocity = (float)row[2]
                }));
            }
            //Optojump test
            else if (_condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF || _condition == TestConditionCode.OptojumpStrengthTest || _condition == TestConditionCode.TTestIF)
            {
                // Keeps samples at or after TimestampOffset whose column 1 is positive, then
                // orders them by column 3, which becomes the distance.
                var velList = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)TestUnit.TestAndForceUnits).RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[1] > 0).Select(
                        t => t.Value).ToList();
                data.AddRange(velList.OrderBy(t => (float)t[3]).Select(row => new SpeedTestDataContainer()
                {
                    IntervalDistance = (float)row[3],
                    DynaVelocity = (float)row[1],
                    DynaSmoothedVelocity = (float)row[8],
                }));
            }

            // Calculated curves are added only for AerobicSprint and TTestIH. The Optojump-style
            // conditions get no model rows here, even when canCalculate is true.
            if (canCalculate)
            {
                if (_condition == TestConditionCode.AerobicSprint || _condition == TestConditionCode.TTestIH)
                {
                    ForceVelocitySprint vfp;
                    if (_condition == TestConditionCode.AerobicSprint)
                    {
                        // A model stored on the test wins over a rebuilt one. The rebuilt
                        // AerobicSprint model uses only the gate time-distance points and the
                        // total distance.
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _totalDistance);
                    }
                    else
                    {
                        // When no model is stored, TTestIH rebuilds one from both time series and
                        // the peak velocity.
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);
                    }
                    // VelDist holds velocity on X and distance on Y, so the axes are swapped when
                    // copied into the container.
                    data.AddRange(vfp.VelDist.Select(t => new SpeedTestDataContainer()
                    {
                        IntervalDistance = t.Y,
                        CalculatedVelocity = t.X
                    }).ToList());
                }
            }

            return data;
        }

        /// <summary>
        /// Returns calculated power over distance for Optojump power and TbyFVPF tests, followed by
        /// measured resistance rows for all four Optojump-style conditions. Any other condition
        /// gets an empty list.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateResistanceData()
        {
            List<SpeedTestDataContainer> data = new List<SpeedTestDataContainer>();
            bool canCalculate = false;
            GetDataList(ref canCalculate);

            if (_condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF || _condition == TestConditionCode.OptojumpStrengthTest || _condition == TestConditionCode.TTestIF)
            {
                if (canCalculate)
                {
                    // Always builds a fresh model from the sampled lists, without looking for one
                    // stored on the test.
                    var force = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);
                    if (_condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF)
                    {
                        data.AddRange(force.PowDist.Select(t => new SpeedTestDataContainer()
                        {
                            Distance = t.Y,
                            CalculatedPower = t.X
                        }).ToList());                        
                    }
                }

                // Resistance rows come from samples at or after TimestampOffset with a positive
                // column 4. Column 4 is divided by 9.81, e.g. 196.2 gives 20. Unlike the velocity
                // rows, these stay in key order rather than being sorted by distance.
                var resList = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)TestUnit.TestAndForceUnits).RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[4] > 0).Select(
                        t => t.Value).ToList();
                data.AddRange(resList.Select(row => new SpeedTestDataContainer()
                {
                    IntervalDistance = (float)row[3],
                    Resistance = (float)row[4] / 9.81f
                }));
            }

            return data;
        }

        /// <summary>
        /// Returns one row per Basic result in stored order, pairing its distance with its run
        /// time. There is no condition check and no model.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateTimeData()
        {
            return _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList().Select(t => new SpeedTestDataContainer()
            {
                Distance = t.Distance,
                Time = t.RunTime
            }).ToList();
        }

        /// <summary>
        /// For AerobicSprint and TTestIH with a usable model, returns the force-velocity rows
        /// followed by the power-velocity rows in one list. Each row carries either CalculatedForce
        /// or CalculatedPower alongside its velocity.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateFvData()
        {
            List<SpeedTestDataContainer> data = new List<SpeedTestDataContainer>();

            if (_condition == TestConditionCode.AerobicSprint || _condition == TestConditionCode.TTestIH)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);

                if (canCalculate)
                {
                    ForceVelocitySprint vfp;
                    if (_condition == TestConditionCode.AerobicSprint)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _totalDistance);
                    }
                    else
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);
                    }
                    // VelForce points carry velocity on X and force on Y, while VelPow below
                    // carries velocity on X and power on Y.
                    data.AddRange(vfp.VelForce.Select(t => new SpeedTestDataContainer()
                    {
                        CalculatedVelocity = t.X,
                        CalculatedForce = t.Y
                    }).ToList());

                    data.AddRange(vfp.VelPow.Select(t => new SpeedTestDataContainer()
                    {
                        CalculatedVelocity = t.X,
                        CalculatedPower = t.Y
                    }).ToList());
                }
            }

            return data;
        }

        /// <summary>
        /// Returns power over time from the model's PowTime, with power on X and time on Y. The
        /// list is empty unless AerobicSprint or TTestIH can be modelled.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerData()
        {
            List<SpeedTestDataContainer> data = new List<SpeedTestDataContainer>();

            if (_condition == TestConditionCode.AerobicSprint || _condition == TestConditionCode.TTestIH)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);

                if (canCalculate)
                {
                    ForceVelocitySprint vfp;
                    if (_condition == TestConditionCode.AerobicSprint)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _totalDistance);
                    }
                    else
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);
                    }
                    data.AddRange(vfp.PowTime.Select(t => new SpeedTestDataContainer()
                    {
                        CalculatedPower = t.X,
                        Time = t.Y
                    }).ToList());
                }
            }

            return data;
        }

        /// <summary>
        /// Builds one summary row whose fields depend on the condition: model values for
        /// AerobicSprint, stored result values for TTest, and result values topped up from the
        /// model for every other condition. When nothing applies, it returns an empty container.
        /// </summary>
        public SpeedTestDataContainer GenerateFvTableData()
        {
            SpeedTestDataContainer fvData = new SpeedTestDataContainer();

            if (_condition == TestConditionCode.AerobicSprint)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);

                if (canCalculate)
                {
                    ForceVelocitySprint vfp;
                    if (_condition == TestConditionCode.AerobicSprint)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        else
                            vfp = new ForceVelocitySprint(_timeDistList, _totalDistance);
                    }
                    else
                        vfp = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);

                    // Every value in this row comes from the model; none is read from the results.
                    fvData = new SpeedTestDataContainer()
                    {
                        PeakVelocity = vfp.MaxV,
                        Time95 = vfp.timeV95,
                        Distance95 = vfp.distV95,
                        PeakPower = vfp.PeakPower,
                        TimeToPeakPower = vfp.TimeToPeakPower,
                        SsFactor = vfp.SSFactor,
                        TimeOffset = (float)vfp.tOffset
                    };
                }
            }
            else if (_condition == TestConditionCode.TTest)
            {
                if (_speedTest.Results.Any())
                {
                    // Uses the first Basic result. If results exist but none is Basic, the
                    // container stays empty and CalculatedDataObject is not consulted.
                    var intTime =
                        _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault(r => r.Basic);

                    // DistToPeakVel is divided by 1000 as a float, e.g. 12500 becomes 12.5.
                    if (intTime != null)
                        fvData = new SpeedTestDataContainer()
                        {
                            PeakVelocity = (float)intTime.PeakVelocity,
                            DistanceToPeakVelocity = (float)intTime.DistToPeakVel / 1000,
                            VelocityAtMinus15M = intTime.VelocityAtMinus15M,
                            VelocityAtMinus10M = intTime.VelocityAtMinus10M,
                            VelocityAtMinus5M = intTime.VelocityAtMinus5M,
                            VelocityAtTakeOff = intTime.VelocityAtTakeOff
                        };
                }
                else
                {
                    // With no results at all, values come from the calculated data object cast to
                    // CalcBase; the cast throws if the object is another type.
                    if (_speedTest.CalculatedDataObject != null)
                    {
                        var calcData = (CalcBase)_speedTest.CalculatedDataObject;
                        fvData = new SpeedTestDataContainer()
                        {
                            PeakVelocity = calcData.PeakVelocity,
                            DistanceToPeakVelocity = calcData.DistanceToPeakvelocity / 1000,
                            VelocityAtMinus15M = calcData.VelocityAtMinus15M,
                            VelocityAtMinus10M = calcData.VelocityAtMinus10M,
                            VelocityAtMinus5M = calcData.VelocityAtMinus5M,
                            VelocityAtTakeOff = calcData.VelocityAtTakeOff
                        };
                    }
                }
            }
            else
            {
                // vfp stays null when no model can be built, which is why SsFactor falls back to 0
                // below. In this branch a model is possible only for TTestIH with a total distance
                // of at least 30, and for Optojump power and TbyFVPF.
                ForceVelocitySprint vfp = null;
                bool canCalculate = false;
                GetDataList(ref canCalculate);

                if (canCalculate)
                {
                    if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        vfp = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                    else
                        vfp = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel);
                }

                if (_speedTest.Results.Cast<SpeedTestResult>().Any(r => r.Basic))
                {
                    var intTime =
                        _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).FirstOrDefault();

                    float pFor = 0, pPow = 0;
                    if (canCalculate)
                    {
                        // A stored value of 0 counts as missing and is replaced by the model's
                        // value. For example, PeakForcePrKgBw 0 with MaxForce 7.5 reports 7.5,
                        // while a stored 8.1 is kept.
                        if ((float)intTime.PeakForcePrKgBw == 0)
                            pFor = vfp.MaxForce;
                        else
                            pFor = (float)intTime.PeakForcePrKgBw;

                        if ((float)intTime.PeakPowerPrKgBw == 0)
                            pPow = vfp.PeakPower;
                        else
                            pPow = (float)intTime.PeakPowerPrKgBw;
                    }
                    else
                    {
                        // Without a model, the stored values are used even when they are 0.
                        pFor = (float)intTime.PeakForcePrKgBw;
                        pPow = (float)intTime.PeakPowerPrKgBw;
                    }

                    // Here DistToPeakVel is passed through unscaled, whereas the TTest branch
                    // divides it by 1000.
                    fvData = new SpeedTestDataContainer()
                    {
                        PeakVelocity = (float)intTime.PeakVelocity,
                        TimeToPeakVelocity = (float)intTime.TimeToPeakVel,
                        DistanceToPeakVelocity = (float)intTime.DistToPeakVel,
                        PeakForcePrKgBw = pFor,
                        PeakPower = pPow,
                        AveragePowerPrKgBw = (float)intTime.AvgPowerPrKgBw,
                        SsFactor = vfp?.SSFactor ?? 0
                    };
                }
                else
                {
                    // Fallback when there are no Basic results; the model, if one was built,
                    // contributes only SsFactor.
                    if (_speedTest.CalculatedDataObject != null)
                    {
                        var calcData = (CalcBase)_speedTest.CalculatedDataObject;
                        fvData = new SpeedTestDataContainer()
                        {
                            PeakVelocity = calcData.PeakVelocity,
                            TimeToPeakVelocity = calcData.TimeToPeakvelocity,
                            DistanceToPeakVelocity = calcData.DistanceToPeakvelocity,
                            PeakForcePrKgBw = calcData.PeakForcePrKgBw,
                            PeakPower = calcData.PeakPowerPrKgBw,
                            AveragePowerPrKgBw = calcData.AveragePowerPrKgBw,
                            SsFactor = vfp == null ? 0 : vfp.SSFactor
                        };
                    }
                }
            }

            return fvData;
        }

        /// <summary>
        /// Averages the results that are Selected and not Basic, over both sides together and per
        /// side. Each group keeps its defaults when it has no rows, because Average throws on an
        /// empty sequence.
        /// </summary>
        public SpeedTestDataContainer GenerateAnalysisAvgData()
        {
            var stData = new SpeedTestDataContainer();

            if (_speedTest != null)
            {
                // This check counts every non-Basic result, selected or not, so if none of them is
                // Selected every average stays at its default.
                if (_speedTest.Results.Cast<SpeedTestResult>().Any(r => !r.Basic))
                {
                    var tr_R = _speedTest.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && r.Selected).ToList();
                    // A result whose Side is neither Right nor Left counts toward the combined
                    // averages but toward neither side.
                    var tr_Or = tr_R.Where(r => r.Side == TestSide.Right).ToList();
                    var tr_Ol = tr_R.Where(r => r.Side == TestSide.Left).ToList();

                    if (tr_R.Any())
                    {
                        stData.VelocityAvg = (float)tr_R.Average(r => r.Velocity);
                        stData.ForceAvg = tr_R.Average(r => r.AvgForceNPrKgBw);
                        stData.PowerAvg = (float)tr_R.Average(r => r.AvgPowerPrKgBw);
                        // Contact and flight times use Math.Round's default round-half-to-even
                        // rule, e.g. 120.5 gives 120 and 121.5 gives 122.
                        stData.TcAvg = (int)Math.Round(tr_R.Average(r => r.ContactTime));
                        stData.TfAvg = (int)Math.Round(tr_R.Average(r => r.FlightTime));
                        stData.ClAvg = tr_R.Average(r => r.ContactLength);
                        stData.FlAvg = tr_R.Average(r => r.FlightLength);
                        stData.SlAvg = (float)tr_R.Average(r => r.StepLength);
                        stData.SfAvg = (float)tr_R.Average(r => r.StepFreq);
                        stData.ImbalanceAvg = (float)tr_R.Average(r => r.Imbalance);
                    }

                    if (tr_Ol.Any())
                    {
                        stData.VelocityAvgL = (float)tr_Ol.Average(r => r.Velocity);
                        stData.ForceAvgL = tr_Ol.Average(r => r.AvgForceNPrKgBw);
                        stData.PowerAvgL = (float)tr_Ol.Average(r => r.AvgPowerPrKgBw);
                        stData.TcAvgL = (int)Math.Round(tr_Ol.Average(r => r.ContactTime));
                        stData.TfAvgL = (int)Math.Round(tr_Ol.Average(r => r.FlightTime));
                        stData.ClAvgL = tr_Ol.Average(r => r.ContactLength);
                        stData.FlAvgL = tr_Ol.Average(r => r.FlightLength);
                        stData.SlAvgL = (float)tr_Ol.Average(r => r.StepLength);
                        stData.SfAvgL = (float)tr_Ol.Average(r => r.StepFreq);
                        stData.ImbalanceAvgL = (float)tr_Ol.Average(r => r.Imbalance);
                    }

                    if (tr_Or.Any())
                    {
                        stData.VelocityAvgR = (float)tr_Or.Average(r => r.Velocity);
                        stData.ForceAvgR = tr_Or.Average(r => r.AvgForceNPrKgBw);
                        stData.PowerAvgR = (float)tr_Or.Average(r => r.AvgPowerPrKgBw);
                        stData.TcAvgR = (int)Math.Round(tr_Or.Average(r => r.ContactTime));
                        stData.TfAvgR = (int)Math.Round(tr_Or.Average(r => r.FlightTime));
                        stData.ClAvgR = tr_Or.Average(r => r.ContactLength);
                        stData.FlAvgR = tr_Or.Average(r => r.FlightLength);
                        stData.SlAvgR = (float)tr_Or.Average(r => r.StepLength);
                        stData.SfAvgR = (float)tr_Or.Average(r => r.StepFreq);
                        stData.ImbalanceAvgR = (float)tr_Or.Average(r => r.Imbalance);
                    }
                }
            }
            return stData;
        }

        /// <summary>
        /// Decides from template values alone whether a model curve is available. TTestIH, Optojump
        /// power and TbyFVPF need a total distance of at least 30. AerobicSprint needs 6 gates with
        /// a push start, or 5 with a chair or running start. Any other condition or start mode
        /// returns false. GetDataList instead accepts Optojump power and TbyFVPF at any distance.
        /// </summary>
        public bool CanCalculate()
        {
            bool canCalculate = false;
            if (_condition == TestConditionCode.TTestIH || _condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF)
            {
                if (_totalDistance >= 30)
                    canCalculate = true;
            }
            else if (_condition == TestConditionCode.AerobicSprint)
            {
                switch (_startMode)
                {
                    case StartModes.PushStart:
                        if (_gates >= 6)
                            canCalculate = true;
                        break;
                    case StartModes.ChairStart:
                    case StartModes.Running:
                        if (_gates >= 5)
                            canCalculate = true;
                        break;
                }
            }
            return canCalculate;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Fills the model-input fields for the current condition and sets canCalculate to true
        /// when they can feed a ForceVelocitySprint. It never resets the flag to false, so callers
        /// pass in false. Conditions without a branch here leave the fields untouched.
        /// </summary>
        void GetDataList(ref bool canCalculate)
        {
            // Basic results are used only by the AerobicSprint branch.
            var tr = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            if (_condition == TestConditionCode.TTestIH)
            {
                if (_totalDistance >= 30)
                {
                    // The time and distance columns are truncated to int before becoming Point
                    // coordinates. Unlike the plotted rows, samples before TimestampOffset are
                    // kept.
                    var velList = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)TestUnit.Velocity &&
                        t.TemplateUnit.IsPrimary).RawData.OrderBy(t => t.Key).Select(
                        t => t.Value).ToList();

                    _timeDistList = velList.Select(i => new Point((float)(int)i[0], (float)(int)i[1])).ToList();
                    _timeVelList = velList.Select(i => new Point((float)(int)i[0], (float)i[2])).ToList();
                    // Max throws on an empty series, so this branch needs at least one sample.
                    _maxVel = velList.Max(t => (float)t[2]);
                    canCalculate = true;
                }
            }
            else if (_condition == TestConditionCode.OptojumpPowerTest || _condition == TestConditionCode.TbyFVPF)
            {
                // Runs at any total distance, so only the series lookup and the Max calls can stop
                // it.
                var velList = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)TestUnit.TestAndForceUnits &&
                        t.TemplateUnit.IsPrimary).RawData.OrderBy(t => t.Key).Select(
                        t => t.Value).ToList();

                // Column 0 is divided by 1000 for the time axis, e.g. 2500 gives 2.5.
                _timeDistList = velList.Select(i => new Point((float)((int)i[0] / 1000.0f), (float)i[3])).ToList();
                _timeVelList = velList.Select(i => new Point((float)((int)i[0] / 1000.0f), (float)i[1])).ToList();
                // Peak velocity prefers column 8 and falls back to column 1 when the largest
                // column 8 value is 0.
                _maxVel = velList.Max(t => (float)t[8]);

                if (_maxVel == 0)
                    _maxVel = velList.Max(t => (float)t[1]);

                canCalculate = true;
            }
            else if (_condition == TestConditionCode.AerobicSprint)
            {
                // Uses the same gate thresholds as CanCalculate. _timeVelList and _maxVel are not
                // set here, and the AerobicSprint model constructors used above take only
                // time-distance points and the total distance.
                switch (_startMode)
                {
                    case StartModes.PushStart:
                        if (_gates >= 6)
                            canCalculate = true;
                        break;
                    case StartModes.ChairStart:
                    case StartModes.Running:
                        if (_gates >= 5)
                            canCalculate = true;
                        break;
                }

                // When the gate count is too low, _timeDistList keeps whatever value it had
                // before.
                if (canCalculate)
                {
                    // Gate points are ordered by run time, with run time on the X axis and
                    // distance on the Y axis.
                    _timeDistList = tr.OrderBy(t => t.RunTime).Select(
                    t => new Point(t.RunTime, t.Distance)).ToList();
                }
            }
        }

        #endregion
    }
}
