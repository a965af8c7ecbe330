/*
 * Turns one stored speed test into SpeedTestDataContainer rows for report charts and tables, with
 * one public generator per chart or table. The constructor fixes the test condition, total
 * distance, start mode, gate count and metric/imperial choice, and every generator branches on
 * that condition. Curve values come either straight from raw sample arrays of the test's data
 * channels or from a ForceVelocitySprint model. That model is reused from the test's stored
 * calculation objects when present, otherwise built from point lists and a peak velocity that
 * GetDataList refills on each call. Values pass through distance, velocity and length converters
 * for the chosen unit system.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Services.Calc;
using LiveCharts;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LengthConverter = Privivia.ObdeRex.Domain.Entities.Converters.LengthConverter;
using SpeedTestDataContainer = Privivia.ObdeRex.Domain.Entities.Reports.DataEntities.SpeedTestDataContainer;
using UnitTypeMse = Privivia.ObdeRex.Domain.Entities.Enums.UnitTypes;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    /// <summary>
    /// An instance reports on exactly one SpeedTest. Only the two point lists and the peak velocity
    /// change after construction, and every generator that needs them refreshes them first through
    /// GetDataList, so the public methods can be called in any order and any number of times.
    /// </summary>
    public class SpeedTestDataGenerator
    {
        private readonly SpeedTest _speedTest;
        /// <summary>
        /// Condition of the template, read once. Almost every method branches on it and returns an
        /// empty list or default container for conditions it does not name.
        /// </summary>
        private readonly TestConditionCode _condition;
        /// <summary>
        /// Set only for SpeedFlyIn templates. Other conditions keep the enum's default value, and
        /// CanCalculate reads it only in its SpeedFlyIn branch.
        /// </summary>
        private readonly StartModes _startMode;
        /// <summary>
        /// Total run distance, parsed from the template with the invariant culture and, for the two
        /// manual dyna conditions, replaced by the first result's distance. It stays 0 when the
        /// property is missing or unparseable, which makes CanCalculate return false for
        /// distance-gated conditions.
        /// </summary>
        private readonly float _totalDistance;
        /// <summary>
        /// Gate count for SpeedFlyIn, taken from the first of three sources that yields a nonzero
        /// value. It is zero for every other condition and whenever no source gives a count.
        /// </summary>
        private readonly int _gates;
        /// <summary>
        /// Time/distance points with time in X and distance in Y. GetDataList fills them and the
        /// ForceVelocitySprint constructors read them. The field is null until GetDataList has run
        /// for a condition that fills it.
        /// </summary>
        private List<Point> _timeDistList;
        /// <summary>
        /// Time/velocity points filled by GetDataList for AutoWithSplitValues and the manual and auto
        /// speed tests, resisted or not. SpeedFlyIn never fills this list, and its models do not read it.
        /// </summary>
        private List<Point> _timeVelList;
        /// <summary>
        /// Highest raw velocity found by GetDataList. Only the ForceVelocitySprint overload that
        /// takes a peak velocity reads it.
        /// </summary>
        private float _maxVel;
        /// <summary>
        /// Converter instances shared by all generators. Convert takes the value first and an
        /// option string third, and returns a boxed object. Every call site unboxes the result with
        /// a fixed type such as float or double, so the converter must return exactly that boxed
        /// type or an InvalidCastException follows.
        /// </summary>
        private readonly DistanceConverter _distConverter = new DistanceConverter();
        private readonly VelocityConverter _velConverter = new VelocityConverter();
        private readonly LengthConverter _lengthConverter = new LengthConverter();
        /// <summary>
        /// True when distances are reported in metres. It chooses between the metre and yard
        /// variants of the interval lists and the flying-sprint values. It is assigned only in the
        /// constructor, using the same unit-system rule as the tables.
        /// </summary>
        private bool _distanceInM;

        public SpeedTestDataGenerator(SpeedTest speedTest)
        {
            this._speedTest = speedTest;

            var template = speedTest.ProtocolStep.Template;
            _condition = template.Condition.TestConditionId;

            // SpeedFlyIn templates carry their own system of measurement. Every other condition
            // follows the application-wide setting, which is resolved through the Caliburn.Micro
            // IoC container at construction time. A later change to that setting is therefore not
            // seen by an existing instance.
            if (_condition == TestConditionCode.SpeedFlyIn)
            {
                _distanceInM = template.SoM == SystemOfMeasurement.Meters;
            }
            else
            {
                _distanceInM = IoC.Get<ISystemSettings>().SystemOfMeasurement == SystemOfMeasurement.Meters;
            }
            

            // AllowDecimalPoint with the invariant culture accepts "40.5" but rejects "40,5", "-5"
            // and thousands separators. On failure TryParse writes 0 into the field, so a missing
            // TotalDistance property leaves it at 0 rather than throwing.
            Single.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _totalDistance);
            if (_condition == TestConditionCode.SpeedFlyIn)
            {
                // int.Parse has no fallback. A missing or non-numeric StartMode throws here, so no
                // generator can be created for such a SpeedFlyIn template. An integer that matches
                // no StartModes member is kept as it is, and CanCalculate then returns false.
                _startMode = (StartModes)int.Parse(template.GetProperty("StartMode"));
                // Gates is tried first; a missing, unparseable or zero value falls through to
                // LastIndex and then to counting unit types. For example, with Gates absent and
                // LastIndex "7" the count is 7. With Gates "8" the later sources are never read.
                int.TryParse(template.GetProperty("Gates"), out _gates);
                if (_gates == 0)
                {
                    int.TryParse(template.GetProperty("LastIndex"), out _gates);
                }

                if (_gates == 0)
                {
                    if (template.UnitTypes.Any(t => t.UnitTypeMseId == 13 && t.IsPrimary))
                    {
                        // Counts only unit types that are both primary and have id 13. If none
                        // match, the gate count stays 0 and CanCalculate is false for this test.
                        _gates = template.UnitTypes.Count(t => t.UnitTypeMseId == 13 && t.IsPrimary);
                    }
                }
            }
            else if (_condition == TestConditionCode.ManualSpeedTest ||
                     _condition == TestConditionCode.ManualResistedSpeedTest)
            {
                // With no results, the parsed template distance stays. Otherwise the first
                // result's distance wins. Cast is lazy and FirstOrDefault enumerates only one
                // element, so only that first result must be a SpeedTestResult.
                if (speedTest.Results.Any())
                {
                    _totalDistance = speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault().Distance;
                }
            }
        }

        /// <summary>
        /// Builds one table row per interval result: distance, total run time, interval time,
        /// interval velocity and average velocity. It never calls GetDataList, so it does not
        /// depend on whether a force-velocity model is possible.
        /// </summary>
        public List<SpeedTestDataContainer> GetSstTableData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            // Lazy query: results are cast and filtered only while the loop below runs. A
            // non-SpeedTestResult entry throws InvalidCastException at that point.
            var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult);
            var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            // The unit system follows the constructor's rule: the template's own for SpeedFlyIn,
            // the global setting otherwise. It goes into the converter option string as the enum's
            // numeric value.
            if (_speedTest.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.SpeedFlyIn)
            {
                som = _speedTest.ProtocolStep.Template.SoM;
            }

            foreach (var result in resultsList)
            {
                // Distance is unboxed as float and then cast to int, which drops any fraction
                // toward zero, so 29.7 becomes 29. IntervalVelocity unboxes to double?, so a null
                // from the converter becomes null rather than throwing. VelocityAvg needs a boxed
                // double.
                containers.Add(
                    new SpeedTestDataContainer()
                    {
                        Distance = (int)(float)_distConverter.Convert(result.Distance, null, string.Format("decimals*0|ownSom*{0}", (int)som), null),
                        Time = result.RunTime,
                        IntervalTime = result.IntervalTime,
                        IntervalVelocity = (double)_velConverter.Convert(result.IntervalVelocity, null, null, null),
                        VelocityAvg = (float)(double)_velConverter.Convert(result.AverageVelocity, null, null, null),
                    });
            }

            return containers;
        }

        /// <summary>
        /// List of container generating envelope curve of Autosplit and SplitValues in SpeedFlyInVelocity
        /// </summary>
        /// <returns></returns>
        public List<SpeedTestDataContainer> GenerateVelocityData()
        {
            // Measured points are added first and model envelope points last, all in one list.
            // Envelope rows set only CalculatedVelocity and a distance. Measured rows leave
            // CalculatedVelocity null, except in the auto split branch, which fills it from the
            // samples.
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            bool canCalculate = false;
            // GetDataList must run before any ForceVelocitySprint is built further down, because
            // it fills the point lists and peak velocity those constructors read. It also reports,
            // through canCalculate, whether the test allows a model at all.
            GetDataList(ref canCalculate);

            if (_condition == TestConditionCode.SpeedFlyIn)
            {
                // SpeedFlyIn plots the interval results instead of the Basic results chosen above.
                // The unit system comes from the template.
                resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();

                var som = _speedTest.ProtocolStep.Template.SoM;

                foreach (var result in resultsList)
                {
                    var distFromTemp = 0;
                    // For the first interval, a (0, 0) point is added when its distance converts
                    // to more than zero, so the curve starts at the origin. For example, a first
                    // gate at 5 yields (0, 0) and then (5, v). A first distance that converts to 0
                    // adds no extra point.
                    if (resultsList.IndexOf(result) == 0)
                    {
                        distFromTemp =
                            (int)(float)_distConverter.Convert(result.Distance, null,
                                string.Format("decimals*0|ownSom*{0}",
                                    (int)som), null);
                        if (distFromTemp > 0)
                        {
                            containers.Add(
                                new SpeedTestDataContainer()
                                {
                                    IntervalDistance = 0,
                                    IntervalVelocity = 0,
                                    CalculatedVelocity = 0,
                                });
                        }
                    }
                    else
                    {
                        distFromTemp = (int)(float)_distConverter.Convert(result.Distance, null,
                            string.Format("decimals*0|ownSom*{0}",
                                (int)som), null);
                    }

                    containers.Add(
                        new SpeedTestDataContainer()
                        {
                            IntervalDistance = distFromTemp,
                            IntervalVelocity =
                                (double)_velConverter.Convert(result.IntervalVelocity, null, null, null),
                            CalculatedVelocity = 0
                        });
                }
            }
            //Split Value table
            else if (_condition == TestConditionCode.ManualWithSplitValues)
            {
                // Uses the first Distance channel, whether primary or not. First throws
                // InvalidOperationException if the test has none. Samples are sorted by key, then
                // re-sorted by the integer at index 1. OrderBy is stable, so equal distances keep
                // their key order.
                var rawData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.VelocitySmoothed).RawData
                    .OrderBy(t => t.Key).Select(t => t.Value).ToList();

                containers.AddRange(rawData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer()
                {
                    IntervalDistance = ((int)data[1]) / 1000f,
                    DynaSmoothedVelocity = (float)data[2],
                }));
            }
            //Auto split table
            else if (_condition == TestConditionCode.AutoWithSplitValues)
            {
                // Requires the primary Distance channel. Samples with keys below TimestampOffset
                // are dropped, and the rest are ordered by the integer distance at index 1.
                var rawData = _speedTest.Data.First(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.VelocitySmoothed).RawData
                    .Where(t => t.Key >= _speedTest.TimestampOffset)
                    .OrderBy(t => t.Key).Select(t => t.Value).ToList();

                containers.AddRange(rawData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer()
                {
                    IntervalDistance = (float)_distConverter.Convert(((int)data[1]) / 1000f, null, null, null),
                    DynaVelocity = (double)_velConverter.Convert(data[3], null, null, null),
                    DynaSmoothedVelocity = (double)_velConverter.Convert(data[2], null, null, null),
                    CalculatedVelocity = (double)_velConverter.Convert(data[6], null, null, null),
                }));
            }
            else if (_condition == TestConditionCode.ManualSpeedTest ||
                     _condition == TestConditionCode.ManualResistedSpeedTest ||
                     _condition == TestConditionCode.AutoSpeedTest ||
                     _condition == TestConditionCode.AutoResistedSpeedTest)
            {
                // The four dyna conditions read the first Sound channel. Samples before
                // TimestampOffset are dropped, and First throws InvalidOperationException if the
                // channel is missing.
                var rawData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.Control)
                    .RawData.Where(t => t.Key >= _speedTest.TimestampOffset).OrderBy(t => t.Key).Select(t => t.Value).ToList();
                // Only samples whose index 1 value, used as velocity, is above zero are kept. They
                // are then ordered by the distance at index 3. These elements must be boxed floats
                // for the casts to succeed.
                containers.AddRange(rawData.Where(t => (float)t[1] > 0f).OrderBy(t => (float)t[3]).Select(data =>
                    new SpeedTestDataContainer()
                    {
                        IntervalDistance = (float)_distConverter.Convert(data[3], null, null, null),
                        DynaVelocity = (double)_velConverter.Convert(data[1], null, null, null),
                        DynaSmoothedVelocity = (double)_velConverter.Convert(data[8], null, null, null),
                        Resistance = (float)data[4] / 9.80665f
                    }));
            }

            // The envelope is appended only when GetDataList allowed a model.
            // ManualWithSplitValues is absent from the list below, so its curve never gets one.
            if (canCalculate)
            {
                if (_condition == TestConditionCode.SpeedFlyIn ||
                    _condition == TestConditionCode.AutoWithSplitValues ||
                    _condition == TestConditionCode.ManualSpeedTest ||
                    _condition == TestConditionCode.AutoSpeedTest ||
                    _condition == TestConditionCode.ManualResistedSpeedTest ||
                    _condition == TestConditionCode.AutoResistedSpeedTest)
                {
                    //add calculated envelope for Speed Fly In and Manual/Auto split values
                    ForceVelocitySprint fvSpeed = null;
                    if (_condition == TestConditionCode.SpeedFlyIn)
                    {
                        // A model already stored with the test is reused. Only when none exists is
                        // one built from the interval time/distance points, the parsed total
                        // distance, and the athlete's weight and height.
                        if (_speedTest.CalcObjectCollection != null && _speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _totalDistance, _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else if (_condition == TestConditionCode.ManualSpeedTest ||
                        _condition == TestConditionCode.AutoSpeedTest ||
                        _condition == TestConditionCode.ManualResistedSpeedTest ||
                        _condition == TestConditionCode.AutoResistedSpeedTest)
                    {
                        // For the dyna conditions a new model uses both point lists, weight,
                        // height, the pulling force that Template.GetDynaPullingForce derives from
                        // the test, and the condition itself.
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _speedTest.UsedWeight,
                                _speedTest.UsedHeight, Template.GetDynaPullingForce(_speedTest), _condition);
                        }
                    }

                    if (fvSpeed != null)
                    {
                        containers.AddRange(
                            (from t in fvSpeed.VelDist
                             select new SpeedTestDataContainer()
                             {
                                 // The model's VelDist points hold velocity in X and distance in
                                 // Y, so the axes swap here. Only the velocity passes through a
                                 // converter; the distance is used as the model gives it.
                                 IntervalDistance = t.Y,
                                 CalculatedVelocity = (double)_velConverter.Convert(t.X, null, null, null),
                                 IntervalVelocity = 0,
                             }).ToList());
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// For the four dyna conditions, returns model power-over-distance points followed by
        /// measured resistance-over-distance points. Every other condition gets an empty list.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateResistanceData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            bool canCalculate = false;
            // Fills the point lists and peak velocity that the model constructor below reads.
            GetDataList(ref canCalculate);

            if (_condition == TestConditionCode.ManualSpeedTest ||
                _condition == TestConditionCode.ManualResistedSpeedTest ||
                _condition == TestConditionCode.AutoSpeedTest ||
                _condition == TestConditionCode.AutoResistedSpeedTest)
            {
                if (canCalculate)
                {
                    // This model is always built fresh, never taken from the stored calculation
                    // objects. It uses the overload that takes the peak velocity.
                    var fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel, _speedTest.UsedWeight,
                        _speedTest.UsedHeight);

                    // Only the manual variants add PowDist points, with X as power and Y as
                    // distance. The model is still constructed for the automatic variants.
                    if (_condition == TestConditionCode.ManualSpeedTest ||
                        _condition == TestConditionCode.ManualResistedSpeedTest)
                    {
                        containers.AddRange(from t in fvSpeed.PowDist
                                            select new SpeedTestDataContainer()
                                            {
                                                Distance = t.Y,
                                                CalculatedPower = t.X,
                                                IntervalVelocity = 0,
                                            });
                    }
                }

                // Resistance points are added whether or not a model was possible. Samples before
                // TimestampOffset, or with an index 4 value not above zero, are dropped. The rest
                // stay in key order rather than distance order.
                var rawData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.Control)
                        .RawData.Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[4] > 0f)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                containers.AddRange(rawData.Select(data => new SpeedTestDataContainer()
                {
                    IntervalDistance = (float)_distConverter.Convert(data[3], null, null, null),
                    Resistance = (float)data[4] / 9.80665f,
                }));
            }

            return containers;
        }

        /// <summary>
        /// Returns one row per result pairing converted distance with interval time. It uses Basic
        /// results and the global unit system normally, and interval results with the template's
        /// unit system for SpeedFlyIn.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateTimeData()
        {
            var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            if (_speedTest.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.SpeedFlyIn)
            {
                som = _speedTest.ProtocolStep.Template.SoM;
                resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
            }

            return (from t in resultsList
                    select new SpeedTestDataContainer()
                    {
                        // Unlike GetSstTableData, the converted distance keeps its float value;
                        // there is no int cast, so a fraction left by the converter survives.
                        Distance =
                            (float)_distConverter.Convert(t.Distance, null, string.Format("decimals*0|ownSom*{0}", (int)som),
                                null),
                        Time = t.IntervalTime
                    }).ToList();
        }

        /// <summary>
        /// Returns two series in one list: velocity-force points, then velocity-power points. Each
        /// row sets CalculatedVelocity plus either CalculatedForce or CalculatedPower. The list is
        /// empty when the test disallows a model, the condition is not listed, or GetDataList
        /// refuses.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateFvData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            // GetDataList checks the same CanForceVelocity condition again, so canCalculate below
            // mirrors this guard.
            if (_speedTest.CanForceVelocity())
            {
                if (_condition == TestConditionCode.SpeedFlyIn ||
                    _condition == TestConditionCode.AutoWithSplitValues ||
                    _condition == TestConditionCode.ManualSpeedTest ||
                    _condition == TestConditionCode.AutoSpeedTest ||
                    _condition == TestConditionCode.ManualResistedSpeedTest ||
                    _condition == TestConditionCode.AutoResistedSpeedTest)
                {
                    bool canCalculate = false;
                    GetDataList(ref canCalculate);
                    if (canCalculate)
                    {
                        // The model source depends on the condition. SpeedFlyIn reuses a stored
                        // model or builds one from time/distance and total distance.
                        // AutoWithSplitValues reuses a stored model or uses the overload with peak
                        // velocity. The dyna conditions reuse a stored model or use the overload
                        // with pulling force.
                        ForceVelocitySprint fvSpeed;

                        if (_condition == TestConditionCode.SpeedFlyIn)
                        {
                            if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            {
                                fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                fvSpeed = new ForceVelocitySprint(_timeDistList, _totalDistance, _speedTest.UsedWeight, _speedTest.UsedHeight);
                            }
                        }
                        else if (_condition == TestConditionCode.AutoWithSplitValues)
                        {
                            if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                            {
                                fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel, _speedTest.UsedWeight, _speedTest.UsedHeight);
                            }
                        }
                        else
                        {
                            if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                            {
                                fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _speedTest.UsedWeight,
                                    _speedTest.UsedHeight, Template.GetDynaPullingForce(_speedTest), _condition);
                            }
                        }

                        containers.AddRange(
                            (from t in fvSpeed.VelForce
                             select new SpeedTestDataContainer()
                             {
                                 CalculatedVelocity = (double)_velConverter.Convert(t.X, null, null, null),
                                 CalculatedForce = double.IsNaN(t.Y) ? 0 : t.Y
                             }).ToList());

                        containers.AddRange(
                            (from t in fvSpeed.VelPow
                             select new SpeedTestDataContainer()
                             {
                                 CalculatedVelocity = (double)_velConverter.Convert(t.X, null, null, null),
                                 CalculatedPower = double.IsNaN(t.Y) ? 0 : t.Y
                             }).ToList());
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Formats the per-interval table as strings taken from the test's CalcBase object:
        /// distance, time and velocity, plus energy and energy per body weight except for
        /// ManualWithSplitValues. It returns an empty list for unlisted conditions, when no
        /// calculated object exists, or when the chosen interval list is null or empty.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateIntervalsData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            if (_condition == TestConditionCode.ManualSpeedTest ||
                _condition == TestConditionCode.ManualResistedSpeedTest ||
                _condition == TestConditionCode.AutoSpeedTest ||
                _condition == TestConditionCode.AutoResistedSpeedTest ||
                _condition == TestConditionCode.AutoWithSplitValues ||
                _condition == TestConditionCode.ManualWithSplitValues)
            {
                if (_speedTest.CalculatedDataObject != null)
                {
                    // Direct cast, so a CalculatedDataObject of another type throws
                    // InvalidCastException.
                    CalcBase calcBase = (CalcBase)_speedTest.CalculatedDataObject;

                    var haveIntervalValues = false;

                    List<string> intervals = new List<string>();
                    List<string> velIntervals = new List<string>();
                    List<string> timeIntervals = new List<string>();
                    List<string> energyIntervals = new List<string>();
                    List<string> energyBwIntervals = new List<string>();


                    // Metric output uses the metre lists. ManualWithSplitValues takes 1 m steps
                    // without energy; the other conditions take 5 m steps with energy.
                    if (_distanceInM)
                    {
                        haveIntervalValues = calcBase.IntervalsMeter != null &&
                                                       calcBase.IntervalsMeter.Any();
                        if (haveIntervalValues)
                        {
                            if (_condition == TestConditionCode.ManualWithSplitValues)
                            {
                                // These format strings round rather than cut: 12.6 with "0" gives
                                // "13", and 7.456 with "0.00" gives "7.46". The decimal separator
                                // follows the current culture.
                                intervals = calcBase.IntervalsMeter?.Select(t => t.ToString("0")).ToList();
                                velIntervals = calcBase.VelocityAt1mIntervals?.Select(t => t.ToString("0.00")).ToList();
                                timeIntervals = calcBase.TimeAt1mIntervals?.Select(t => t.ToString("0.000")).ToList();
                            }
                            else
                            {
                                intervals = calcBase.IntervalsMeter?.Select(t => t.ToString("0")).ToList();
                                velIntervals = calcBase.VelocityAt5mIntervals?.Select(t => t.ToString("0.00")).ToList();
                                timeIntervals = calcBase.TimeAt5mIntervals?.Select(t => t.ToString("0.000")).ToList();
                                energyIntervals = calcBase.EnergyAt5mIntervals?.Select(t => t.ToString("0")).ToList();
                                energyBwIntervals = calcBase.EnergyBwAt5mIntervals?.Select(t => t.ToString("0.00")).ToList();
                            }
                        }
                    }
                    else
                    {
                        // Yard output does not distinguish split-value tests and always reads the
                        // 5 yd lists. Only velocity passes through the converter, with two
                        // decimals; the other values are formatted directly.
                        haveIntervalValues = calcBase.IntervalsYard != null &&
                                                    calcBase.IntervalsYard.Any();

                        if (haveIntervalValues)
                        {
                            intervals = calcBase.IntervalsYard?.Select(t => t.ToString("0")).ToList();
                            velIntervals = calcBase.VelocityAt5YdIntervals?.Select(t => _velConverter.Convert(t, null, "decimals*2", null).ToString()).ToList();
                            timeIntervals = calcBase.TimeAt5YdIntervals?.Select(t => t.ToString("0.000")).ToList();
                            energyIntervals = calcBase.EnergyAt5YdIntervals?.Select(t => t.ToString("0")).ToList();
                            energyBwIntervals = calcBase.EnergyBwAt5YdIntervals?.Select(t => t.ToString("0.00")).ToList();
                        }
                    }

                    // Every list is read by the interval's position, so each must be at least as
                    // long as the interval list. A shorter list throws
                    // ArgumentOutOfRangeException, and a list left null by ?. throws
                    // NullReferenceException.
                    if (haveIntervalValues)
                    {
                        var i = 0;
                        foreach (var value in intervals)
                        {
                            // Split-value rows leave the energy strings unset. The energy lists
                            // are never indexed for them, so those lists may stay empty.
                            if (_condition == TestConditionCode.ManualWithSplitValues)
                            {
                                containers.Add(new SpeedTestDataContainer()
                                {
                                    DistanceStr = value,
                                    TimeStr = timeIntervals[i],
                                    VelocityStr = velIntervals[i],
                                });
                            }
                            else
                            {
                                containers.Add(new SpeedTestDataContainer()
                                {
                                    DistanceStr = value,
                                    TimeStr = timeIntervals[i],
                                    VelocityStr = velIntervals[i],
                                    EnergyStr = energyIntervals[i],
                                    EnergyBwStr = energyBwIntervals[i],
                                });
                            }

                            i++;
                        }
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Returns the model's power-over-time curve for the listed conditions. It is empty when
        /// the condition is not listed or no model is allowed.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            if (_condition == TestConditionCode.SpeedFlyIn ||
                _condition == TestConditionCode.AutoWithSplitValues ||
                _condition == TestConditionCode.ManualSpeedTest ||
                _condition == TestConditionCode.AutoSpeedTest ||
                _condition == TestConditionCode.ManualResistedSpeedTest ||
                _condition == TestConditionCode.AutoResistedSpeedTest)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);

                if (canCalculate)
                {
                    // The model is chosen per condition exactly as in GenerateFvData: a stored
                    // model when present, otherwise a new one from the matching constructor
                    // overload.
                    ForceVelocitySprint fvSpeed;

                    if (_condition == TestConditionCode.SpeedFlyIn)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _totalDistance, _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else if (_condition == TestConditionCode.AutoWithSplitValues)
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel, _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _speedTest.UsedWeight,
                                _speedTest.UsedHeight, Template.GetDynaPullingForce(_speedTest), _condition);
                        }
                    }

                    containers.AddRange(
                        (from t in fvSpeed.PowTime
                         select new SpeedTestDataContainer()
                         {
                             // PowTime holds power in X and time in Y. NaN in either becomes 0,
                             // and neither value is unit-converted.
                             CalculatedPower = double.IsNaN(t.X) ? 0 : t.X,
                             Time = double.IsNaN(t.Y) ? 0 : t.Y
                         }).ToList());
                }
            }

            return containers;
        }

        /// <summary>
        /// Returns one container of summary values. SpeedFlyIn reads them from the force-velocity
        /// model, and ManualWithSplitValues from the first Basic result or the calculated object.
        /// Every other condition combines the first Basic result, the model when allowed, and the
        /// calculated object's flying-sprint values. Without usable data the default container is
        /// returned.
        /// </summary>
        public SpeedTestDataContainer GenerateFvTableData()
        {
            SpeedTestDataContainer container = new SpeedTestDataContainer();
            // Read only for the step-length conversion in the yard branches below. It is the
            // global setting even when the template carries its own.
            var systemOfMeasurement = IoC.Get<ISystemSettings>().SystemOfMeasurement;

            if (_condition == TestConditionCode.SpeedFlyIn)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);
                if (canCalculate)
                {
                    ForceVelocitySprint fvSpeed;

                    if (_condition == TestConditionCode.SpeedFlyIn)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            fvSpeed = new ForceVelocitySprint(_timeDistList, _totalDistance, _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel, _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }

                    // Peak velocity goes through the velocity converter with the truncate option
                    // and two decimals. The V95 distance is converted, while the V95 time, force,
                    // power, time to peak power, SSFactor and offset are copied from the model.
                    container = new SpeedTestDataContainer()
                    {
                        PeakVelocity = (float)(double)_velConverter.Convert(fvSpeed.MaxV, null, "decimals*2|truncate", null),
                        Time95 = fvSpeed.timeV95,
                        Distance95 = (float)_distConverter.Convert(fvSpeed.distV95, null, null, null),
                        FvPeakForcePrKgBw = fvSpeed.MaxForce,
                        FvPeakPowerPrKgBw = fvSpeed.PeakPower,
                        TimeToPeakPower = fvSpeed.TimeToPeakPower,
                        SsFactor = fvSpeed.SSFactor,
                        TimeOffset = (float)fvSpeed.tOffset,
                    };
                }
            }
            else if (_condition == TestConditionCode.ManualWithSplitValues)
            {
                //Get max velocity and time/dist at max velocity from SpeedTestResult list
                if (_speedTest.Results.Any())
                {
                    // Only the first Basic result is read. If results exist but none is Basic, the
                    // default container is returned. The calculated-object fallback runs only when
                    // the result list is completely empty.
                    var result = _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault(r => r.Basic);
                    if (result != null)
                    {
                        container = new SpeedTestDataContainer()
                        {
                            PeakVelocity = (float)result.PeakVelocity,
                            DistanceToPeakVelocity = (float)result.DistToPeakVel / 1000,
                            VelocityAtMinus15M = result.VelocityAtMinus15M,
                            VelocityAtMinus10M = result.VelocityAtMinus10M,
                            VelocityAtMinus5M = result.VelocityAtMinus5M,
                            VelocityAtTakeOff = result.VelocityAtTakeOff
                        };
                    }
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    CalcBase fvSpeed = (CalcBase)_speedTest.CalculatedDataObject;

                    container = new SpeedTestDataContainer()
                    {
                        PeakVelocity = fvSpeed.PeakVelocity,
                        DistanceToPeakVelocity = fvSpeed.DistanceToPeakvelocity / 1000,
                        VelocityAtMinus15M = fvSpeed.VelocityAtMinus15M,
                        VelocityAtMinus10M = fvSpeed.VelocityAtMinus10M,
                        VelocityAtMinus5M = fvSpeed.VelocityAtMinus5M,
                        VelocityAtTakeOff = fvSpeed.VelocityAtTakeOff
                    };
                }
            }
            else
            {
                // fvSpeed stays null when GetDataList refuses. The model-based force, power and
                // SsFactor fields then fall back to 0.
                ForceVelocitySprint fvSpeed = null;
                var canCalculate = false;
                GetDataList(ref canCalculate);
                if (canCalculate)
                {
                    if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                    {
                        fvSpeed = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                    }
                    else
                    {
                        // For every remaining condition, a fresh model uses the overload with peak
                        // velocity. The pulling-force overload used by the curve methods is not
                        // used here.
                        fvSpeed = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel, _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }
                }

                //Get max velocity and time/dist at max velocity from SpeedTestResult list
                var result = _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault(r => r.Basic);
                if (result != null)
                {
                    // Result values and model values are mixed into one container. PeakVelocity
                    // and DistanceToPeakVelocity pass through converters with two decimals; the
                    // other result values go through the truncate helpers with two places.
                    container = new SpeedTestDataContainer()
                    {
                        PeakVelocity = (float)(double)_velConverter.Convert(result.PeakVelocity, null, "decimals*2|truncate", null),
                        TimeToPeakVelocity = (float)ExtensionMethods.TruncateDouble(result.TimeToPeakVel, 2),
                        DistanceToPeakVelocity = (float)_distConverter.Convert(result.DistToPeakVel, null, "decimals*2|truncate", null),
                        ReactionTime = result.ReactionTime,
                        PeakForcePrKgBw = (float)ExtensionMethods.TruncateDouble(result.PeakForcePrKgBw, 2),
                        PeakPower = (float)ExtensionMethods.TruncateDouble(result.PeakPowerPrKgBw, 2),
                        FvPeakForcePrKgBw = fvSpeed != null ? ExtensionMethods.TruncateFloat(fvSpeed.MaxForce, 2) : 0,
                        FvPeakPowerPrKgBw = fvSpeed != null ? ExtensionMethods.TruncateFloat(fvSpeed.PeakPower, 2) : 0,
                        AveragePowerPrKgBw = (float)ExtensionMethods.TruncateDouble(result.AvgPowerPrKgBw, 2),
                        SsFactor = fvSpeed?.SSFactor ?? 0,
                    };

                    //Add some calculated parameters
                    if (_speedTest.CalculatedDataObject != null)
                    {
                        var calc = (CalcBase)_speedTest.CalculatedDataObject;
                        if (_distanceInM)
                        {
                            // Flying-sprint times above 100 are written as "0". Other times go
                            // through TruncateFloatDoubleOut with three places and are formatted
                            // with "0.000". Velocities and start positions use two places and
                            // "0.00".
                            container.FlyTimeAt10 = calc.Fly10mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mTime, 3).ToString("0.000");
                            container.FlyVelAt10 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mVel, 2).ToString("0.00");
                            container.FlyDistAt10 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mStartPos, 2).ToString("0.00");
                            container.FlyTimeAt20 = calc.Fly20mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mTime, 3).ToString("0.000");
                            container.FlyVelAt20 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mVel, 2).ToString("0.00");
                            container.FlyDistAt20 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStartPos, 2).ToString("0.00");
                            container.FlyTimeAt30 = calc.Fly30mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mTime, 3).ToString("0.000");
                            container.FlyVelAt30 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mVel, 2).ToString("0.00");
                            container.FlyDistAt30 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mStartPos, 2).ToString("0.00");
                            container.StepLengthAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepLength, 2).ToString("0.00");
                            container.StepFreqAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepFrequency, 2).ToString("0.00");
                        }
                        else
                        {
                            // In yard mode, velocities and start positions go through converters
                            // with truncate options instead of fixed formats. Step length uses the
                            // length converter's metre-to-inch option together with the global
                            // unit system.
                            container.FlyTimeAt10 = calc.Fly10mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10YdTime, 3).ToString("0.000");
                            container.FlyVelAt10 = _velConverter.Convert(calc.Fly10YdVel, null, "decimals*2|truncate", null).ToString();
                            container.FlyDistAt10 = _distConverter.Convert(calc.Fly10YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                            container.FlyTimeAt20 = calc.Fly20mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20YdTime, 3).ToString("0.000");
                            container.FlyVelAt20 = _velConverter.Convert(calc.Fly20YdVel, null, "decimals*2|truncate", null).ToString();
                            container.FlyDistAt20 = _distConverter.Convert(calc.Fly20YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                            container.FlyTimeAt30 = calc.Fly30mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30YdTime, 3).ToString("0.000");
                            container.FlyVelAt30 = _velConverter.Convert(calc.Fly30YdVel, null, "decimals*2|truncate", null).ToString();
                            container.FlyDistAt30 = _distConverter.Convert(calc.Fly30YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                            container.StepLengthAt30m = _lengthConverter.Convert(calc.Fly20mStepLength, null, $"customconversion*mtoinch|withSomCheck|decimals*2|truncate|ownSom*{systemOfMeasurement}", null).ToString();
                            container.StepFreqAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepFrequency, 2).ToString("0.00");
                        }
                    }
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    // When there is no Basic result, the same summary is rebuilt from the calculated
                    // object. Fields with no counterpart there, such as ReactionTime and the model
                    // force and power, keep their defaults. SsFactor still comes from the model
                    // when one was built.
                    CalcBase calc = (CalcBase)_speedTest.CalculatedDataObject;

                    container = new SpeedTestDataContainer()
                    {
                        PeakVelocity = (float)(double)_velConverter.Convert(calc.PeakVelocity, null, "decimals*2|truncate", null),
                        TimeToPeakVelocity = ExtensionMethods.TruncateFloat(calc.TimeToPeakvelocity, 2),
                        DistanceToPeakVelocity = (float)_distConverter.Convert(calc.DistanceToPeakvelocity, null, "decimals*2|truncate", null),
                        PeakForcePrKgBw = calc.PeakForcePrKgBw,
                        PeakPower = calc.PeakPowerPrKgBw,
                        AveragePowerPrKgBw = calc.AveragePowerPrKgBw,
                        SsFactor = fvSpeed?.SSFactor ?? 0
                    };

                    // Same flying-sprint mapping and formats as the branch that has results.
                    if (_distanceInM)
                    {
                        container.FlyTimeAt10 = calc.Fly10mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mTime, 3).ToString("0.000");
                        container.FlyVelAt10 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mVel, 2).ToString("0.00");
                        container.FlyDistAt10 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10mStartPos, 2).ToString("0.00");
                        container.FlyTimeAt20 = calc.Fly20mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mTime, 3).ToString("0.000");
                        container.FlyVelAt20 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mVel, 2).ToString("0.00");
                        container.FlyDistAt20 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStartPos, 2).ToString("0.00");
                        container.FlyTimeAt30 = calc.Fly30mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mTime, 3).ToString("0.000");
                        container.FlyVelAt30 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mVel, 2).ToString("0.00");
                        container.FlyDistAt30 = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30mStartPos, 2).ToString("0.00");
                        container.StepLengthAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepLength, 2).ToString("0.00");
                        container.StepFreqAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepFrequency, 2).ToString("0.00");
                    }
                    else
                    {
                        container.FlyTimeAt10 = calc.Fly10mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly10YdTime, 3).ToString("0.000");
                        container.FlyVelAt10 = _velConverter.Convert(calc.Fly10YdVel, null, "decimals*2|truncate", null).ToString();
                        container.FlyDistAt10 = _distConverter.Convert(calc.Fly10YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                        container.FlyTimeAt20 = calc.Fly20mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20YdTime, 3).ToString("0.000");
                        container.FlyVelAt20 = _velConverter.Convert(calc.Fly20YdVel, null, "decimals*2|truncate", null).ToString();
                        container.FlyDistAt20 = _distConverter.Convert(calc.Fly20YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                        container.FlyTimeAt30 = calc.Fly30mTime > 100 ? "0" : ExtensionMethods.TruncateFloatDoubleOut(calc.Fly30YdTime, 3).ToString("0.000");
                        container.FlyVelAt30 = _velConverter.Convert(calc.Fly30YdVel, null, "decimals*2|truncate", null).ToString();
                        container.FlyDistAt30 = _distConverter.Convert(calc.Fly30YdStartPos, null, "decimals*2|format*0.00|truncate", null).ToString();
                        container.StepLengthAt30m = _lengthConverter.Convert(calc.Fly20mStepLength, null, $"customconversion*mtoinch|withSomCheck|decimals*2|truncate|ownSom*{systemOfMeasurement}", null).ToString();
                        container.StepFreqAt30m = ExtensionMethods.TruncateFloatDoubleOut(calc.Fly20mStepFrequency, 2).ToString("0.00");
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// Averages the selected step results, meaning those that are neither Basic nor interval
        /// results, into string columns for all steps (B), left (L) and right (R). Columns 1 to 3
        /// and 10 to 12 are always filled. Columns 4, 5, 8 and 9 hold glide and double-support
        /// values when skating, contact and flight values otherwise. Columns 6 and 7 are filled
        /// only without skating.
        /// </summary>
        public SpeedTestDataContainer GenerateAnalysisAvgData()
        {
            SpeedTestDataContainer container = new SpeedTestDataContainer();
            if (_speedTest != null)
            {
                // This existence check ignores Selected. If step results exist but none is
                // selected, every group below is empty and the container stays blank.
                if (_speedTest.Results.Cast<SpeedTestResult>().Any(r => r.Basic == false && r.IntervalResult == false))
                {
                    var results = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic == false && r.IntervalResult == false && r.IsSelected)
                                                .ToList();

                    // Results whose Side is neither Left nor Right count only toward the combined
                    // B columns.
                    var resultsLeft = results.Where(r => r.Side == TestSide.Left).ToList();

                    var resultsRight = results.Where(r => r.Side == TestSide.Right).ToList();

                    var skating = false;
                    // A missing property, an unparseable value or "false" leaves skating off.
                    // bool.TryParse accepts "true" in any letter case.
                    if (bool.TryParse(_speedTest.ProtocolStep.Template.GetProperty("Skating"), out var skatingValue))
                    {
                        skating = skatingValue;
                    }

                    // The global unit system is used for every group; its enum name is
                    // interpolated into the option strings.
                    var som = IoC.Get<ISystemSettings>().SystemOfMeasurement;

                    //ALL
                    if (results.Any())
                    {
                        container.ColB1 = _velConverter.Convert(
                            results.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null).ToString();
                        // "F2" rounds to two places, so 3.456 becomes "3.46". "F1" and "F0" behave
                        // the same way with fewer places, and the separator follows the current
                        // culture.
                        container.ColB2 = results.Average(r => r.AvgForceNPrKgBw).ToString("F2");
                        container.ColB3 = results.Average(r => r.AvgPowerPrKgBw).ToString("F2");
                        // Length columns use the length converter's custom metre-to-inch option,
                        // gated by the unit-system check and given two decimals.
                        container.ColB10 = _lengthConverter.Convert(
                            results.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        container.ColB11 = results.Average(r => r.StepFreq).ToString("F1");
                        container.ColB12 = results.Average(r => r.Imbalance).ToString("F1");

                        if (skating)
                        {
                            // Times go through TruncateFloat with zero places and are then
                            // formatted with "F0". Angular velocities take the same path through
                            // TruncateDouble.
                            container.ColB4 = results.Average(r => r.GlideTime).TruncateFloat(0).ToString("F0");
                            container.ColB5 = results.Average(r => r.DoubleSupportTime).TruncateFloat(0).ToString("F0");
                            container.ColB8 = _lengthConverter.Convert(
                                results.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColB9 = _lengthConverter.Convert(
                                results.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            container.ColB4 = results.Average(r => r.ContactTime).TruncateFloat(0).ToString("F0");
                            container.ColB5 = results.Average(r => r.FlightTime).TruncateFloat(0).ToString("F0");
                            container.ColB6 = results.Average(r => r.AngVelTc).TruncateDouble(0).ToString("F0");
                            container.ColB7 = results.Average(r => r.AngVelTf).TruncateDouble(0).ToString("F0");
                            container.ColB8 = _lengthConverter.Convert(
                                results.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColB9 = _lengthConverter.Convert(
                                results.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }

                    //LEFT
                    if (resultsLeft.Any())
                    {
                        container.ColL1 = _velConverter.Convert(
                            resultsLeft.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null).ToString();
                        container.ColL2 = resultsLeft.Average(r => r.AvgForceNPrKgBw).ToString("F2");
                        container.ColL3 = resultsLeft.Average(r => r.AvgPowerPrKgBw).ToString("F2");
                        container.ColL10 = _lengthConverter.Convert(
                            resultsLeft.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        container.ColL11 = resultsLeft.Average(r => r.StepFreq).ToString("F1");
                        container.ColL12 = resultsLeft.Average(r => r.Imbalance).ToString("F1");

                        if (skating)
                        {
                            container.ColL4 = resultsLeft.Average(r => r.GlideTime).TruncateFloat(0).ToString("F0");
                            container.ColL5 = resultsLeft.Average(r => r.DoubleSupportTime).TruncateFloat(0).ToString("F0");
                            container.ColL8 = _lengthConverter.Convert(
                                resultsLeft.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColL9 = _lengthConverter.Convert(
                                resultsLeft.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            container.ColL4 = resultsLeft.Average(r => r.ContactTime).TruncateFloat(0).ToString("F0");
                            container.ColL5 = resultsLeft.Average(r => r.FlightTime).TruncateFloat(0).ToString("F0");
                            container.ColL6 = resultsLeft.Average(r => r.AngVelTc).TruncateDouble(0).ToString("F0");
                            container.ColL7 = resultsLeft.Average(r => r.AngVelTf).TruncateDouble(0).ToString("F0");
                            container.ColL8 = _lengthConverter.Convert(
                                resultsLeft.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColL9 = _lengthConverter.Convert(
                                resultsLeft.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }

                    //RIGHT
                    if (resultsRight.Any())
                    {
                        container.ColR1 = _velConverter.Convert(
                            resultsRight.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null).ToString();
                        container.ColR2 = resultsRight.Average(r => r.AvgForceNPrKgBw).ToString("F2");
                        container.ColR3 = resultsRight.Average(r => r.AvgPowerPrKgBw).ToString("F2");
                        container.ColR10 = _lengthConverter.Convert(
                            resultsRight.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        container.ColR11 = resultsRight.Average(r => r.StepFreq).ToString("F1");
                        container.ColR12 = resultsRight.Average(r => r.Imbalance).ToString("F1");

                        if (skating)
                        {
                            container.ColR4 = resultsRight.Average(r => r.GlideTime).TruncateFloat(0).ToString("F0");
                            container.ColR5 = resultsRight.Average(r => r.DoubleSupportTime).TruncateFloat(0).ToString("F0");
                            container.ColR8 = _lengthConverter.Convert(
                                resultsRight.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColR9 = _lengthConverter.Convert(
                                resultsRight.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            container.ColR4 = resultsRight.Average(r => r.ContactTime).TruncateFloat(0).ToString("F0");
                            container.ColR5 = resultsRight.Average(r => r.FlightTime).TruncateFloat(0).ToString("F0");
                            container.ColR6 = resultsRight.Average(r => r.AngVelTc).TruncateDouble(0).ToString("F0");
                            container.ColR7 = resultsRight.Average(r => r.AngVelTf).TruncateDouble(0).ToString("F0");
                            container.ColR8 = _lengthConverter.Convert(
                                resultsRight.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            container.ColR9 = _lengthConverter.Convert(
                                resultsRight.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// Returns power and smoothed velocity against distance from raw samples, only for the two
        /// short fly-in conditions. All other conditions get an empty list. The Basic result list
        /// built first is not read afterwards.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerVelocityData()
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            if (_condition == TestConditionCode.ShortFlyInAccelerating)
            {
                // The primary Distance channel is preferred. Without it, the primary Sound channel
                // is read, and that channel must exist or accessing RawData throws
                // NullReferenceException.
                var rawDataPrimary = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.VelocitySmoothed);

                if (rawDataPrimary != null)
                {
                    var rawData = rawDataPrimary.RawData
                        .Where(t => t.Key >= _speedTest.TimestampOffset)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                    // In the Distance layout, index 1 divided by 1000 is the distance (4200
                    // becomes 4.2), index 5 is power and index 2 is smoothed velocity. In the
                    // accelerating case none of these is converted.
                    containers.AddRange(rawData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer()
                    {
                        Distance = ((int)data[1]) / 1000f,
                        CalculatedPower = (float)data[5],
                        DynaSmoothedVelocity = (float)data[2]
                    }));
                }
                else
                {
                    var rawData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.Control)
                        .RawData
                        .Where(t => t.Key >= _speedTest.TimestampOffset)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                    // The Sound layout differs: distance at index 3, power at 6 and smoothed
                    // velocity at 8. Rows are ordered by the float distance.
                    containers.AddRange(rawData.OrderBy(t => (float)t[3]).Select(data => new SpeedTestDataContainer()
                    {
                        Distance = (float)data[3],
                        CalculatedPower = (float)data[6],
                        DynaSmoothedVelocity = (float)data[8]
                    }));

                }
            }
            else if (_condition == TestConditionCode.ShortFlyInDecelerating)
            {
                var rawDataPrimary = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.VelocitySmoothed);

                if (rawDataPrimary != null)
                {
                    var rawData = rawDataPrimary.RawData
                        .Where(t => t.Key >= _speedTest.TimestampOffset)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                    // The decelerating case converts distance and velocity but leaves power as
                    // stored. The velocity converter must return a boxed double here.
                    containers.AddRange(rawData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer()
                    {
                        Distance = (float)_distConverter.Convert(((int)data[1]) / 1000f, null, null, null),
                        CalculatedPower = (float)data[5],
                        DynaSmoothedVelocity = (float)(double)_velConverter.Convert(data[2], null, null, null)
                    }));
                }
                else
                {
                    var rawData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.Control)
                        .RawData
                        .Where(t => t.Key >= _speedTest.TimestampOffset)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                    containers.AddRange(rawData.OrderBy(t => (float)t[3]).Select(data => new SpeedTestDataContainer()
                    {
                        Distance = (float)_distConverter.Convert(data[3], null, null, null),
                        CalculatedPower = (float)data[6],
                        DynaSmoothedVelocity = (float)(double)_velConverter.Convert(data[8], null, null, null)
                    }));

                }
            }

            return containers;
        }

        /// <summary>
        /// Builds acceleration/deceleration power data from Basic results. With tableData it
        /// returns table rows. Without it, only ShortFlyInAccelerating produces data, as two chart
        /// points. ShortFlyInDecelerating in chart mode and all other conditions return an empty
        /// list.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateAccDecPowerData(bool tableData)
        {
            List<SpeedTestDataContainer> containers = new List<SpeedTestDataContainer>();
            var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            if (resultsList != null)
            {
                if (resultsList.Any(r => r.Basic))
                {
                    if (_condition == TestConditionCode.ShortFlyInAccelerating)
                    {
                        var result = resultsList.FirstOrDefault(r => r.Basic);
                        if (tableData)
                        {
                            // The accelerating case uses only the first Basic result. Each float
                            // is cast to decimal before TruncateDecimal, and that cast throws
                            // OverflowException for NaN, infinity or values outside the decimal
                            // range. No unit conversion happens in this branch.
                            containers.Add(
                                new SpeedTestDataContainer()
                                {
                                    ExternalLoad = ((decimal)result.ExternalLoad).TruncateDecimal(1),
                                    AccPowerPrKgBw = ((decimal)result.AccPowerPrKgBw).TruncateDecimal(2),
                                    DecPowerPrKgBw = ((decimal)result.DecPowerPrKgBw).TruncateDecimal(2),
                                    DecAccPowerIndex = ((decimal)result.DecAccIndex).TruncateDecimal(2),
                                    PeakVelocity = (float)((decimal)result.PeakVelocity).TruncateDecimal(2),
                                    DecForcePrKgBw = ((decimal)result.DecForcePrKgBw).TruncateDecimal(2),
                                    DecImpulsePrKgBw = ((decimal)result.DecImpulsePrKgBw).TruncateDecimal(2),
                                    AvgDeceleration = ((decimal)result.AvgDeceleration).TruncateDecimal(2),
                                    EarlyDeceleration = ((decimal)result.EarlyDeceleration).TruncateDecimal(2),
                                    LateDeceleration = ((decimal)result.LateDeceleration).TruncateDecimal(2),
                                    DecelerationRatio = ((decimal)result.DecelerationRatio).TruncateDecimal(2),
                                    DecelAccelRatio = ((decimal)result.DecelAccelRatio).TruncateDecimal(2),
                                    DistanceToStop = ((decimal)result.DistanceToStop).TruncateDecimal(2),
                                    TimeToStop = ((decimal)result.TimeToStop).TruncateDecimal(2),
                                }
                            );
                        }
                        else
                        {
                            // Chart mode yields two bars at category positions 1 and 2:
                            // acceleration power at 1, deceleration power at 2. Each row sets only
                            // its own power value.
                            containers.Add(
                               new SpeedTestDataContainer()
                               {
                                   Distance = 1,
                                   AccPowerPrKgBw = ((decimal)result.AccPowerPrKgBw).TruncateDecimal(2),
                               }
                            );

                            containers.Add(
                                new SpeedTestDataContainer()
                                {
                                    Distance = 2,
                                    DecPowerPrKgBw = ((decimal)result.DecPowerPrKgBw).TruncateDecimal(2),
                                }
                             );
                        }

                    }
                    else if (_condition == TestConditionCode.ShortFlyInDecelerating)
                    {
                        // Every Basic result becomes one row, identified by its TestNumber.
                        foreach (var result in resultsList)
                        {
                            if (tableData)
                            {
                                containers.Add(
                                    new SpeedTestDataContainer()
                                    {
                                        TestNumber = result.TestNumber,
                                        ExternalLoad = ((decimal)result.ExternalLoad).TruncateDecimal(1),
                                        AccPowerPrKgBw = ((decimal)result.AccPowerPrKgBw).TruncateDecimal(2),
                                        DecPowerPrKgBw = ((decimal)result.DecPowerPrKgBw).TruncateDecimal(2),
                                        DecAccPowerIndex = ((decimal)result.DecAccIndex).TruncateDecimal(2),
                                        PeakVelocity = (float)(double)_velConverter.Convert(result.PeakVelocity, null, "decimals*2", null),
                                        DecForcePrKgBw = ((decimal)result.DecForcePrKgBw).TruncateDecimal(2),
                                        DecImpulsePrKgBw = ((decimal)result.DecImpulsePrKgBw).TruncateDecimal(2),
                                        AvgDeceleration = ((decimal)result.AvgDeceleration).TruncateDecimal(2),
                                        EarlyDeceleration = ((decimal)result.EarlyDeceleration).TruncateDecimal(2),
                                        LateDeceleration = ((decimal)result.LateDeceleration).TruncateDecimal(2),
                                        DecelerationRatio = ((decimal)result.DecelerationRatio).TruncateDecimal(2),
                                        DecelAccelRatio = ((decimal)result.DecelAccelRatio).TruncateDecimal(2),
                                        DistanceToStop = (decimal)(float)_distConverter.Convert(result.DistanceToStop, null, "decimals*2", null),
                                        TimeToStop = ((decimal)result.TimeToStop).TruncateDecimal(3),
                                        SprintTime = ((decimal)result.RunTime).TruncateDecimal(3),
                                        ContactTime = (int)result.ContactTime,
                                    }
                                );
                            }
                        }
                    }
                }
            }

            return containers;
        }

        /// <summary>
        /// Decides from distance or gate count whether enough data exists for a model. This is
        /// separate from GetDataList, which checks only CanForceVelocity. Conditions not named here
        /// always return false.
        /// </summary>
        public bool CanCalculate()
        {
            bool canCalculate = false;
            if (_condition == TestConditionCode.AutoWithSplitValues ||
                    _condition == TestConditionCode.ManualSpeedTest ||
                    _condition == TestConditionCode.ManualResistedSpeedTest)
            {
                // The threshold is inclusive: 30 gives true and 29.9 gives false. A failed parse
                // leaves 0, which gives false.
                if (_totalDistance >= 30f)
                {
                    canCalculate = true;
                }
            }
            else if (_condition == TestConditionCode.SpeedFlyIn)
            {
                // Manual and semi-automatic starts need at least 6 gates; the two automatic starts
                // need at least 5. Any other start mode leaves the result false.
                switch (_startMode)
                {
                    case StartModes.Manual:
                    case StartModes.Semiauto:
                        if (_gates >= 6)
                        {
                            canCalculate = true;
                        }
                        break;
                    case StartModes.AutoLane:
                    case StartModes.AutoPedal:
                        if (_gates >= 5)
                        {
                            canCalculate = true;
                        }
                        break;
                }
            }

            return canCalculate;
        }

        /// <summary>
        /// Refreshes the shared point lists and peak velocity for the current condition, and writes
        /// through canCalculate whether a model may be built. The flag always overwrites the
        /// caller's value. The lists are rebuilt on every call, so each generator call rescans the
        /// raw data.
        /// </summary>
        private void GetDataList(ref bool canCalculate)
        {
            if (!_speedTest.CanForceVelocity())
            {
                canCalculate = false;
            }
            else
            {
                canCalculate = true;
                var resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
                if (_condition == TestConditionCode.AutoWithSplitValues)
                {
                    // Reads every sample of the primary Distance channel in key order, without the
                    // TimestampOffset filter the chart methods apply. First throws
                    // InvalidOperationException if no such channel exists.
                    var rawData =
                        _speedTest.Data.First(
                            t => t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.VelocitySmoothed && t.TemplateUnit.IsPrimary)
                            .RawData
                            .OrderBy(t => t.Key)
                            .Select(t => t.Value)
                            .ToList();
                    // X comes from index 0 and Y from index 1, both kept as raw integers with no
                    // division. Both elements must be boxed ints.
                    _timeDistList = (from i in rawData
                                     select new Point((int)i[0], (int)i[1]))
                        .ToList();

                    _timeVelList = (from i in rawData
                                    select new Point((int)i[0], (float)i[2]))
                        .ToList();

                    // Max throws InvalidOperationException when the channel has no samples. Index
                    // 2 must hold boxed floats.
                    _maxVel = rawData.Max(t => (float)t[2]);
                }
                else if (_condition == TestConditionCode.ManualSpeedTest ||
                         _condition == TestConditionCode.AutoSpeedTest ||
                         _condition == TestConditionCode.ManualResistedSpeedTest ||
                         _condition == TestConditionCode.AutoResistedSpeedTest)
                {
                    var rawData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)UnitTypeMse.Control && t.TemplateUnit.IsPrimary)
                            .RawData.OrderBy(t => t.Key).Select(t => t.Value)
                            .ToList();

                    // Index 0 divided by 1000 gives X, so 2500 becomes 2.5. Distance comes from
                    // index 3 and velocity from index 1, both read from the primary Sound channel.
                    _timeDistList = (from i in rawData
                                     select new Point((int)i[0] / 1000f, (float)i[3])).ToList();

                    _timeVelList = (from i in rawData
                                    select new Point((int)i[0] / 1000f, (float)i[1])).ToList();
                    // Peak velocity is taken from index 8. When that column's maximum is exactly
                    // 0, the maximum of index 1 is used instead.
                    _maxVel = rawData.Max(t => (float)t[8]);

                    if (_maxVel == 0)
                    {
                        _maxVel = rawData.Max(t => (float)t[1]);
                    }
                }
                else if (_condition == TestConditionCode.SpeedFlyIn)
                {
                    // SpeedFlyIn builds only the time/distance list, from interval results ordered
                    // by RunTime, with RunTime as X and Distance as Y. _timeVelList and _maxVel
                    // keep whatever values they had before.
                    resultsList = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
                    _timeDistList = (from i in resultsList
                                     orderby i.RunTime
                                     select new Point(i.RunTime, i.Distance))
                        .ToList();
                }
            }
        }
    }
}
