/*
 * Turns one speed test, with its results, raw sample data and any stored calculation objects, into
 * lists of report containers for charts and tables. The constructor reads the condition code, unit
 * system, total distance, start mode and gate count from the test's template once. Each public
 * generator then picks a branch by condition code and fills SpeedTestDataContainer objects.
 * Force-velocity figures come from a ForceVelocitySprint already held in the test's calculation
 * collection, or from a new one built from the time-distance and time-velocity point lists that
 * GetDataList stores in fields. Every generator that needs those lists therefore calls GetDataList
 * before building a calculation. Distances and velocities pass through the converter fields before
 * they reach a container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
using Point = System.Windows.Point;
using LengthConverter = Privivia.ObdeRex.Domain.Entities.Converters.LengthConverter;
using MseId = Privivia.ObdeRex.Domain.Entities.Enums.UnitTypes;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    /// <summary>
    /// Holds one speed test and the settings read in the constructor. The point-list fields and
    /// _maxVel are overwritten by every GetDataList call, so all generator calls made on one
    /// instance share and replace that state.
    /// </summary>
    public class SpeedTestDataGenerator
    {
        /// <summary>
        /// The test that every generator reads: Results, Data, CalcObjectCollection and
        /// CalculatedDataObject. Results are cast to SpeedTestResult throughout, so an element of
        /// any other type makes Cast throw InvalidCastException when the sequence is enumerated.
        /// </summary>
        private readonly SpeedTest _speedTest;
        /// <summary>
        /// The condition code of the template, fixed at construction. Nearly every method branches
        /// on it, and a code that no branch names gives an empty list or an empty container.
        /// </summary>
        private readonly TestConditionCode _condition;
        /// <summary>
        /// Set only for Sst tests. For other conditions it keeps the enum's default value.
        /// CanCalculate compares it with the five- and six-gate start modes.
        /// </summary>
        private readonly StartModes _startMode;
        /// <summary>
        /// Parsed from the template's TotalDistance property. For Res and Ovr the constructor
        /// replaces it with the first result's Distance when results exist. It feeds the Sst
        /// force-velocity calculation and the threshold of 30 in CanCalculate.
        /// </summary>
        private readonly float _totalDistance;
        /// <summary>
        /// The number of timing gates of an Sst test, found through three fallbacks in the
        /// constructor. It stays 0 for other conditions, and also when none of the fallbacks gives
        /// a number.
        /// </summary>
        private readonly int _gates;
        /// <summary>
        /// Filled by GetDataList with points whose layout depends on the condition: for Lfv (raw
        /// time, raw distance), for Res and Ovr (seconds, distance), and for Sst (run time, distance) per
        /// interval result. Other conditions leave it as an earlier call left it, or null.
        /// </summary>
        private List<Point> _timeDistList;
        /// <summary>
        /// Set by GetDataList for Lfv, Res and Ovr only. Sst calculations use the overload that takes
        /// the total distance, so they never read this list.
        /// </summary>
        private List<Point> _timeVelList;
        /// <summary>
        /// The highest velocity GetDataList found in the samples. It is passed to the
        /// ForceVelocitySprint overloads that take a maximum velocity.
        /// </summary>
        private float _maxVel;
        /// <summary>
        /// True when distances are shown in meters. It decides between the meter and yard sets of
        /// interval and flying-sprint values. It is assigned only in the constructor.
        /// </summary>
        private bool _distanceInM;
        /// <summary>
        /// Each converter call passes either null or a pipe-separated parameter string as its third
        /// argument. The result comes back as object and is unboxed or turned into text at the call
        /// site, so the cast there must match the boxed type.
        /// </summary>
        private DistanceConverter _distConverter = new DistanceConverter();
        private VelocityConverter _velConverter = new VelocityConverter();
        private LengthConverter _lengthConverter = new LengthConverter();
        /// <summary>
        /// Reads everything that stays fixed for the generator's life. Later calls only read these
        /// fields, apart from the point lists and the maximum velocity that GetDataList refreshes.
        /// </summary>
        public SpeedTestDataGenerator(SpeedTest speedTest)
        {
            _speedTest = speedTest;
            // ProtocolStep and its Template must be non-null here. The template supplies the
            // condition, the unit system and the string properties read below.
            ITemplate template = speedTest.ProtocolStep.Template;
            _condition = template.Condition.TestConditionId;

            // Sst tests carry their own unit system on the template, so their distances follow the
            // setup of the test rather than the current global setting.
            if (_condition == TestConditionCode.Sst)
            {
                _distanceInM = template.SoM == SystemOfMeasurement.Meters;
            }
            else
            {
                _distanceInM = IoC.Get<ISystemSettings>().SystemOfMeasurement == SystemOfMeasurement.Meters;
            }
            
            // Parsing uses the invariant culture and allows only a decimal point. "42.5" gives
            // 42.5, while "42,5", "-42" or text with spaces fail and leave the distance at 0.
            float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _totalDistance);

            if (_condition == TestConditionCode.Sst)
            {
                // int.Parse throws when StartMode is missing or not an integer, so an Sst template
                // without it fails construction. The number is cast to StartModes without a range
                // check.
                _startMode = (StartModes)int.Parse(template.GetProperty("StartMode"));
                // Gate count fallbacks, in order: the Gates property, then LastIndex, then the
                // number of primary unit types with the IntervalResults id. Each later source is
                // tried only while the count is still 0. For example, Gates missing and LastIndex
                // "6" gives 6.
                int.TryParse(template.GetProperty("Gates"), out _gates);

                if (_gates == 0)
                {
                    int.TryParse(template.GetProperty("LastIndex"), out _gates);
                }

                if (_gates == 0 && template.UnitTypes.Any(t => t.UnitTypeMseId == (int)MseId.IntervalResults && t.IsPrimary))
                {
                    _gates = template.UnitTypes.Count(t => t.UnitTypeMseId == (int)MseId.IntervalResults && t.IsPrimary);
                }
            }
            else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                // For Res and Ovr the run distance comes from the stored results instead of the
                // template: the first result's Distance replaces the parsed value. With no results
                // the template value stays.
                if (_speedTest.Results.Any())
                {
                    _totalDistance = _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault().Distance;
                }
            }
        }

        /// <summary>
        /// Builds one table row per interval result, in the order Results holds them. Distances are
        /// converted with the unit system resolved below and cast to int, which drops the fraction,
        /// so 9.9 becomes 9. Velocities go through the velocity converter with no parameter string.
        /// </summary>
        public List<IReportDataContainer> GetSstTableData()
        {
            List<IReportDataContainer> sstDataList = new List<IReportDataContainer>();
            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult);
            // The global setting is the default. Sst replaces it with the template's unit system,
            // the same choice the constructor makes for _distanceInM.
            SystemOfMeasurement testMeasurement = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            if (_speedTest.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Sst)
            {
                testMeasurement = _speedTest.ProtocolStep.Template.SoM;
            }
            
            // Interval velocity is unboxed as double. Average velocity is unboxed as double and
            // then narrowed to float, because the two container fields differ in type.
            foreach (SpeedTestResult result in speedTestResults)
            {
                sstDataList.Add(new SpeedTestDataContainer
                {
                    Distance = (int) (float) _distConverter.Convert(result.Distance, null, $"decimals*0|ownSom*{(int)testMeasurement}", null),
                    Time = result.RunTime,
                    IntervalTime = result.IntervalTime,
                    IntervalVelocity =
                        (double) _velConverter.Convert(result.IntervalVelocity, null, null, null),
                    Velocity = (float) (double) _velConverter.Convert(result.AverageVelocity, null, null, null)
                });
            }

            return sstDataList;
        }

        /// <summary>
        /// Builds one combined list for the velocity chart. The measured points for the condition
        /// come first; when a force-velocity calculation is available, the calculated
        /// velocity-distance curve is appended to the same list. GenerateVelocityDataVer2 builds
        /// the same points but returns the two parts as separate lists.
        /// </summary>
        [Obsolete]
        public List<SpeedTestDataContainer> GenerateVelocityData()
        {
            List<SpeedTestDataContainer> velocityDataList = new List<SpeedTestDataContainer>();
            // This Basic list is replaced in the Sst branch and not read in the other branches.
            List<SpeedTestResult> speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            bool canCalculate = false;
            // Refreshes the point-list fields and reports whether a calculated curve can be added.
            // It must run before any ForceVelocitySprint is built from those fields.
            GetDataList(ref canCalculate);
            //First add actual velocity data, used in lower left chart
            if (_condition == TestConditionCode.Sst)
            {
                // Sst draws measured velocity from interval results, one per gate, with distances
                // in the template's units.
                speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
                SystemOfMeasurement testMeasurement = _speedTest.ProtocolStep.Template.SoM;
                foreach (var velocityData in speedTestResults)
                {
                    int distance = 0;
                    // The zero point is added only before the first interval, and only when that
                    // interval lies beyond 0. The rest of the intervals follow in result order.
                    if (speedTestResults.IndexOf(velocityData) == 0)
                    {
                        distance = (int) (float) _distConverter.Convert(velocityData.Distance, null, $"decimals*0|ownSom*{(int)testMeasurement}", null);
                        //don't create data object if distance is zero, to allow graphing of intervals on low left curve
                        if (distance > 0) velocityDataList.Add(new SpeedTestDataContainer
                        {
                            IntervalDistance = 0,
                            IntervalVelocity = 0,
                            CalculatedVelocity = 0
                        });
                    }
                    else
                    {
                        distance = (int) (float) _distConverter.Convert(velocityData.Distance, null, $"decimals*0|ownSom*{(int)testMeasurement}", null);
                    }

                    velocityDataList.Add(new SpeedTestDataContainer
                    {
                        IntervalDistance = distance,
                        IntervalVelocity =
                            (double) _velConverter.Convert(velocityData.IntervalVelocity, null, null, null),
                        CalculatedVelocity = 0
                    });
                }
            }
            else if (_condition == TestConditionCode.Rus)
            {
                // Rus samples are ordered by key and then by column 1, so the final order follows
                // distance. Rus values are not passed through the converters.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int) MseId.VelocitySmoothed).RawData
                                        .OrderBy(t => t.Key).Select(t => t.Value).ToList();
                velocityDataList.AddRange(velData.OrderBy(t => (int) t[1]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (int) data[1]/1000f,
                    DynaSmoothedVelocity = (float) data[2]
                }));
            }
            else if (_condition == TestConditionCode.Lfv)
            {
                // Lfv uses only the primary smoothed-velocity unit and drops samples whose key is
                // below the test's TimestampOffset. First throws InvalidOperationException when no
                // such unit exists.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int) MseId.VelocitySmoothed).RawData
                                        .OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(t => t.Value).ToList();
                velocityDataList.AddRange(velData.OrderBy(t => (int) t[1]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (float) _distConverter.Convert((int) data[1]/1000f, null, null, null),
                    DynaVelocity = (double) _velConverter.Convert(data[3], null, null, null),
                    DynaSmoothedVelocity = (double) _velConverter.Convert(data[2], null, null, null),
                    CalculatedVelocity = (double) _velConverter.Convert(data[6], null, null, null)
                }));
            }
            else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                // Res and Ovr take the first Control unit, primary or not, and keep only samples
                // at or after TimestampOffset whose column 1 is above 0.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int) MseId.Control).RawData
                                        .OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[1] > 0f).Select(t => t.Value).ToList();
                velocityDataList.AddRange(velData.OrderBy(t => (float) t[3]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (float) _distConverter.Convert(data[3], null, null, null),
                    DynaVelocity = (double) _velConverter.Convert(data[1], null, null, null),
                    DynaSmoothedVelocity = (double) _velConverter.Convert(data[8], null, null, null),
                    Resistance = (float)data[4] / Constants.GRAVITY
                }));
            }

            // Lfv passes this check, but none of the branches below builds a calculation for it.
            // forceVelCalculation then stays null and nothing is appended for Lfv.
            if (canCalculate && (_condition == TestConditionCode.Sst || _condition == TestConditionCode.Lfv || _condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr))
            {
                ForceVelocitySprint forceVelCalculation = null;
                if (_condition == TestConditionCode.Sst)
                {
                    if (_speedTest.CalcObjectCollection != null)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            forceVelCalculation = (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            // A new Sst calculation works from the gate time-distance points and
                            // the total distance, together with the test's UsedWeight and
                            // UsedHeight.
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                                _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                            _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }
                }
                else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
                {
                    // CalcObjectExists decides whether the stored calculation is reused. Otherwise
                    // a new one is built from both point lists, the pulling force from the
                    // template helper, and the condition code.
                    if (_speedTest.CalcObjectExists(typeof (ForceVelocitySprint)))
                    {
                        forceVelCalculation =
                            (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                    }
                    else
                    {
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList,
                            _speedTest.UsedWeight, _speedTest.UsedHeight, Template.Template.GetDynaPullingForce(_speedTest), _condition);
                    }
                }

                if (forceVelCalculation != null)
                {
                    // VelDist points hold velocity in X and distance in Y. The distance is taken
                    // as is, the velocity goes through the converter, and IntervalVelocity is 0 on
                    // these rows.
                    velocityDataList.AddRange(forceVelCalculation.VelDist.Select(t => new SpeedTestDataContainer
                    {
                        IntervalDistance = t.Y,
                        CalculatedVelocity = (double) _velConverter.Convert(t.X, null, null, null),
                        IntervalVelocity = 0
                    }).ToList());
                }
            }

            return velocityDataList;
        }

        /// <summary>
        /// Returns two lists. Index 0 holds the measured velocity for the condition; index 1 holds
        /// the calculated velocity-distance curve, which is empty when no force-velocity
        /// calculation is available. The measured part and the calculation choice match the
        /// combined GenerateVelocityData.
        /// </summary>
        public List<List<SpeedTestDataContainer>> GenerateVelocityDataVer2()
        {
            List<SpeedTestDataContainer> velocityDataList = new List<SpeedTestDataContainer>();
            List<SpeedTestDataContainer> velocityDataList2 = new List<SpeedTestDataContainer>();
            List<SpeedTestResult> speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            bool canCalculate = false;
            // GetDataList must run before any calculation below reads _timeDistList or
            // _timeVelList. Through canCalculate it also reports whether the test supports a
            // force-velocity profile at all.
            GetDataList(ref canCalculate);
            //First add actual velocity data, used in lower left chart
            if (_condition == TestConditionCode.Sst)
            {
                // The Basic results fetched above are discarded here. Sst plots one point per
                // interval result, with distances in the template's unit system.
                speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
                SystemOfMeasurement testMeasurement = _speedTest.ProtocolStep.Template.SoM;
                foreach (var velocityData in speedTestResults)
                {
                    int distance = 0;
                    // The first interval gets a leading origin point when its converted distance
                    // is above 0, so the line starts at zero distance and zero velocity. A first
                    // gate at 10 gives points at 0 and 10. When the first distance is itself 0, no
                    // origin is added, because that point already sits there.
                    if (speedTestResults.IndexOf(velocityData) == 0)
                    {
                        // The converted distance is unboxed as float and then cast to int, which
                        // truncates toward zero, so 19.6 is plotted at 19.
                        distance = (int)(float)_distConverter.Convert(velocityData.Distance, null, $"decimals*0|ownSom*{(int)testMeasurement}", null);
                        //don't create data object if distance is zero, to allow graphing of intervals on low left curve
                        if (distance > 0)
                            velocityDataList.Add(new SpeedTestDataContainer
                            {
                                IntervalDistance = 0,
                                IntervalVelocity = 0,
                                CalculatedVelocity = 0
                            });
                    }
                    else
                    {
                        distance = (int)(float)_distConverter.Convert(velocityData.Distance, null, $"decimals*0|ownSom*{(int)testMeasurement}", null);
                    }

                    velocityDataList.Add(new SpeedTestDataContainer
                    {
                        IntervalDistance = distance,
                        IntervalVelocity =
                            (double)_velConverter.Convert(velocityData.IntervalVelocity, null, null, null),
                        CalculatedVelocity = 0
                    });
                }
            }
            else if (_condition == TestConditionCode.Rus)
            {
                // First throws InvalidOperationException when no unit matches, so a Rus test must
                // have a smoothed-velocity data unit. Unlike Lfv, this lookup does not require the
                // unit to be primary.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)MseId.VelocitySmoothed).RawData
                                        .OrderBy(t => t.Key).Select(t => t.Value).ToList();
                // Column 1 is unboxed as int and divided by 1000f for the distance, so 12345 gives
                // 12.345. Column 2 is unboxed as float for the smoothed velocity.
                velocityDataList.AddRange(velData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (int)data[1] / 1000f,
                    DynaSmoothedVelocity = (float)data[2]
                }));
            }
            else if (_condition == TestConditionCode.Lfv)
            {
                // Each kept Lfv sample maps column 1, divided by 1000f and then converted, to
                // distance. Column 3 becomes the raw velocity, column 2 the smoothed velocity and
                // column 6 the calculated velocity, each passed through the velocity converter.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)MseId.VelocitySmoothed).RawData
                                        .OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(t => t.Value).ToList();
                velocityDataList.AddRange(velData.OrderBy(t => (int)t[1]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (float)_distConverter.Convert((int)data[1] / 1000f, null, null, null),
                    DynaVelocity = (double)_velConverter.Convert(data[3], null, null, null),
                    DynaSmoothedVelocity = (double)_velConverter.Convert(data[2], null, null, null),
                    CalculatedVelocity = (double)_velConverter.Convert(data[6], null, null, null)
                }));
            }
            else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                // Only rows with column 1 above 0 are kept. Column 1 is the velocity shown below,
                // so zero and negative velocity values never reach the measured curve.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)MseId.Control).RawData
                                        .OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[1] > 0f).Select(t => t.Value).ToList();
                // Rows are ordered by column 3, which becomes the converted distance. Column 4 is
                // divided by standard gravity, 9.80665, to give Resistance, so 98.0665 shows as
                // 10. Column 8 supplies the smoothed velocity.
                velocityDataList.AddRange(velData.OrderBy(t => (float)t[3]).Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (float)_distConverter.Convert(data[3], null, null, null),
                    DynaVelocity = (double)_velConverter.Convert(data[1], null, null, null),
                    DynaSmoothedVelocity = (double)_velConverter.Convert(data[8], null, null, null),
                    Resistance = (float)data[4] / Constants.GRAVITY
                }));
            }

            // A curve is added only for conditions that have a calculation path below. Lfv passes
            // the check but has no branch, so its second list stays empty.
            if (canCalculate && (_condition == TestConditionCode.Sst || _condition == TestConditionCode.Lfv || _condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr))
            {
                ForceVelocitySprint forceVelCalculation = null;
                // Sst reuses a stored ForceVelocitySprint when the collection holds one. Both a
                // null collection and a collection without one lead to a new calculation from the
                // gate points, the total distance, UsedWeight and UsedHeight.
                if (_condition == TestConditionCode.Sst)
                {
                    if (_speedTest.CalcObjectCollection != null)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            forceVelCalculation = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                                _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                            _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }
                }
                else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
                {
                    // For Res and Ovr a stored calculation is reused when present. Otherwise the
                    // pulling-force overload is built from both point lists.
                    if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                    {
                        forceVelCalculation =
                            (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                    }
                    else
                    {
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList,
                            _speedTest.UsedWeight, _speedTest.UsedHeight, Template.Template.GetDynaPullingForce(_speedTest), _condition);
                    }
                }

                if (forceVelCalculation != null)
                {
                    // These rows take distance from the Y component and the converted velocity
                    // from X, with IntervalVelocity set to 0.
                    velocityDataList2.AddRange(forceVelCalculation.VelDist.Select(t => new SpeedTestDataContainer
                    {
                        IntervalDistance = t.Y,
                        CalculatedVelocity = (double)_velConverter.Convert(t.X, null, null, null),
                        IntervalVelocity = 0
                    }).ToList());
                }
            }

            // Both lists are always returned, even when one or both are empty, so callers can
            // index 0 and 1 without checking.
            return new List<List<SpeedTestDataContainer>>
            {
                velocityDataList,
                velocityDataList2
            };
        }

        /// <summary>
        /// For Res and Ovr, returns one list that mixes two kinds of row. Calculated power rows
        /// have Distance and CalculatedPower set; measured resistance rows have IntervalDistance
        /// and Resistance set. Other conditions get an empty list.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateResistanceData()
        {
            List<SpeedTestDataContainer> velocityDataList = new List<SpeedTestDataContainer>();

            bool canCalculate = false;
            // The call refreshes _timeDistList, _timeVelList and _maxVel. The calculation below
            // consumes all three.
            GetDataList(ref canCalculate);

            if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                if (canCalculate)
                {
                    // A new calculation is always built here, even when the test already stores
                    // one. It uses the overload that takes the maximum velocity rather than the
                    // pulling force.
                    ForceVelocitySprint forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList,
                        _maxVel,
                        _speedTest.UsedWeight, _speedTest.UsedHeight);
                    // PowDist points hold power in X and distance in Y. Neither value is
                    // unit-converted, unlike the resistance distances below.
                    velocityDataList.AddRange(forceVelCalculation.PowDist.Select(t => new SpeedTestDataContainer
                    {
                        Distance = t.Y,
                        CalculatedPower = t.X,
                        IntervalVelocity = 0
                    }));
                }

                // Resistance rows keep only samples at or after TimestampOffset whose column 4 is
                // above 0. They stay in key order and are not sorted by distance as in the
                // velocity methods. Column 3 is converted to the distance, and column 4 is divided
                // by 9.80665.
                var velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int) MseId.Control).RawData
                    .OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset && (float)t.Value[4] > 0f).Select(t => t.Value).ToList();
                velocityDataList.AddRange(velData.Select(data => new SpeedTestDataContainer
                {
                    IntervalDistance = (float) _distConverter.Convert(data[3], null, null, null),
                    Resistance = (float)data[4]/Constants.GRAVITY
                }));
            }

            return velocityDataList;
        }

        /// <summary>
        /// Returns one row per result, with the converted distance and the interval time. Non-Sst
        /// tests use Basic results and the global unit system; Sst uses interval results and the
        /// template's unit system.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateTimeData()
        {
            SystemOfMeasurement som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            
            List<SpeedTestResult> speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            if (_speedTest.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Sst)
            {
                som = _speedTest.ProtocolStep.Template.SoM;
                speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
            }
            // Distance keeps the converter's float output, without the int cast that
            // GetSstTableData applies.
            return speedTestResults.Select(t => new SpeedTestDataContainer
            {
                Distance = (float) _distConverter.Convert(t.Distance, null, $"decimals*0|ownSom*{(int)som}", null),
                Time = t.IntervalTime,
            }).ToList();
        }

        /// <summary>
        /// Builds force and power against velocity for the force-velocity chart. The list is empty
        /// unless the test supports force-velocity, its condition is Sst, Lfv, Res or Ovr, and
        /// GetDataList reports that it can calculate.
        /// </summary>
        public List<SpeedTestDataContainer> GenerateFvData()
        {
            List<SpeedTestDataContainer> velocityDataList = new List<SpeedTestDataContainer>();

            if (_speedTest.CanForceVelocity())
            {
                if (_condition == TestConditionCode.Sst || _condition == TestConditionCode.Lfv
                                                        || _condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
                {
                    bool canCalculate = false;
                    GetDataList(ref canCalculate);
                    if (canCalculate)
                    {
                        ForceVelocitySprint forceVelCalculation;
                        if (_condition == TestConditionCode.Sst)
                        {
                            // The Sst path needs a non-null CalcObjectCollection, because Any
                            // throws ArgumentNullException on null.
                            if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                            {
                                forceVelCalculation = (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                                    _speedTest.UsedWeight, _speedTest.UsedHeight);
                            }
                        }
                        else if (_condition == TestConditionCode.Lfv)
                        {
                            if (_speedTest.CalcObjectExists(typeof (ForceVelocitySprint)))
                            {
                                forceVelCalculation =
                                    (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                // Lfv builds from both point lists and the maximum velocity. Res
                                // and Ovr below use the pulling-force overload instead.
                                forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel,
                                    _speedTest.UsedWeight, _speedTest.UsedHeight);
                            }
                        }
                        else
                        {
                            if (_speedTest.CalcObjectExists(typeof (ForceVelocitySprint)))
                            {
                                forceVelCalculation =
                                    (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                            }
                            else
                            {
                                forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList,
                                    _speedTest.UsedWeight, _speedTest.UsedHeight, Template.Template.GetDynaPullingForce(_speedTest), _condition);
                            }
                        }

                        // VelForce and VelPow are read with the same index, so VelPow must have at
                        // least as many points as VelForce. A NaN force or power is stored as 0,
                        // so no NaN reaches the container. Velocity is converted to display units.
                        for (int i = 0; i < forceVelCalculation.VelForce.Count; i++)
                        {
                            velocityDataList.Add(new SpeedTestDataContainer
                            {
                                CalculatedVelocity = (double) _velConverter.Convert(forceVelCalculation.VelForce[i].X, null, null, null),
                                CalculatedForce = double.IsNaN(forceVelCalculation.VelForce[i].Y)
                                    ? 0
                                    : forceVelCalculation.VelForce[i].Y,
                                CalculatedPower = double.IsNaN(forceVelCalculation.VelPow[i].Y)
                                    ? 0
                                    : forceVelCalculation.VelPow[i].Y
                            });
                        }
                    }
                }
            }

            return velocityDataList;
        }

        /// <summary>
        /// Builds the split-interval table for Res, Ovr, Lfv and Rus from the test's CalcBase. Each
        /// row pairs a distance with a time and a velocity, plus the two energy values except for
        /// Rus in meters. Each value is kept both as a number and as a formatted string. Other
        /// conditions, or a missing CalculatedDataObject, give an empty list.
        /// </summary>
        public List<IReportDataContainer> GenerateIntervalsData()
        {
            List<IReportDataContainer> velocityDataList = new List<IReportDataContainer>();

            if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr
                                                    || _condition == TestConditionCode.Lfv
                                                    || _condition == TestConditionCode.Rus)
            {
                if (_speedTest.CalculatedDataObject != null)
                {
                    // The cast throws InvalidCastException when CalculatedDataObject is not a
                    // CalcBase.
                    CalcBase calcBase = (CalcBase)_speedTest.CalculatedDataObject;
                    // Both unit branches use this test, so the yard lists are read only when the
                    // meter interval list is non-empty.
                    bool intervalsExist = calcBase.IntervalsMeter != null && calcBase.IntervalsMeter.Any();

                    List<(int, string)> distancesStrings = new List<(int, string)>();
                    List<(float, string)> velListStrings = new List<(float, string)>();
                    List<(float, string)> timeListStrings = new List<(float, string)>();
                    List<(float, string)> energyListStrings = new List<(float, string)>();
                    List<(float, string)> energyBwListStrings = new List<(float, string)>();

                    if (_distanceInM)
                    {
                        // Formats: distance "0", velocity "0.00", time "0.000", energy "0" and the
                        // second energy value "0.00". All use the current culture, so 1.5 becomes
                        // "1.50" where the decimal separator is a point.
                        if (intervalsExist)
                        {
                            // Rus in meters uses the 1 m interval velocity and time lists and no
                            // energy. The other conditions use the 5 m lists and add both energy
                            // lists.
                            if (_condition == TestConditionCode.Rus)
                            {
                                distancesStrings = calcBase.IntervalsMeter?.Select(x => (x, x.ToString("0"))).ToList();
                                velListStrings = calcBase.VelocityAt1mIntervals?.Select(t => (t, t.ToString("0.00")))
                                    .ToList();
                                timeListStrings = calcBase.TimeAt1mIntervals?.Select(t => (t, t.ToString("0.000")))
                                    .ToList();
                            }
                            else
                            {
                                distancesStrings = calcBase.IntervalsMeter?.Select(x => (x, x.ToString("0"))).ToList();
                                velListStrings = calcBase.VelocityAt5mIntervals?.Select(t => (t, t.ToString("0.00")))
                                    .ToList();
                                timeListStrings = calcBase.TimeAt5mIntervals?.Select(t => (t, t.ToString("0.000")))
                                    .ToList();
                                energyListStrings = calcBase.EnergyAt5mIntervals?.Select(t => (t, t.ToString("0")))
                                    .ToList();
                                energyBwListStrings = calcBase.EnergyBwAt5mIntervals?.Select(t => (t, t.ToString("0.00")))
                                    .ToList();
                            }
                        }
                    }
                    else
                    {
                        if (intervalsExist)
                        {
                            // In yards every condition, Rus included, reads the 5-yard lists.
                            // Velocities pass through the velocity converter twice: once unboxed
                            // as double and narrowed to float for the number, and once turned into
                            // text for the string. Times and energies are not converted.
                            distancesStrings = calcBase.IntervalsYard?.Select(x => (x, x.ToString("0"))).ToList();
                            velListStrings = calcBase.VelocityAt5YdIntervals
                                ?.Select(t => ((float)(double)_velConverter.Convert(t, null, "decimals*2", null),
                                    _velConverter.Convert(t, null, "decimals*2", null).ToString())).ToList();
                            timeListStrings = calcBase.TimeAt5YdIntervals
                                ?.Select(t => (t, t.ToString("0.000"))).ToList();
                            energyListStrings = calcBase.EnergyAt5YdIntervals
                                ?.Select(t => (t, t.ToString("0"))).ToList();
                            energyBwListStrings = calcBase.EnergyBwAt5YdIntervals
                                ?.Select(t => (t, t.ToString("0.00"))).ToList();
                        }
                    }

                    // Rows are built by position: the i-th distance is paired with the i-th time,
                    // velocity and energy entries. Those lists must be at least as long as the
                    // distance list, or indexing throws ArgumentOutOfRangeException.
                    if (intervalsExist)
                    {
                        int i = 0;
                        foreach ((int, string) valueTuple in distancesStrings)
                        {
                            // Rus rows never carry energy, even in yards, where the energy lists
                            // are filled.
                            if (_condition == TestConditionCode.Rus)
                            {
                                velocityDataList.Add(new SpeedTestDataContainer()
                                {
                                    DistanceStr = valueTuple.Item2,
                                    TimeStr = timeListStrings[i].Item2,
                                    VelocityStr = velListStrings[i].Item2,
                                    Distance = valueTuple.Item1,
                                    Time = timeListStrings[i].Item1,
                                    Velocity = velListStrings[i].Item1,
                                });
                            }
                            else
                            {
                                velocityDataList.Add(new SpeedTestDataContainer()
                                {
                                    DistanceStr = valueTuple.Item2,
                                    TimeStr = timeListStrings[i].Item2,
                                    VelocityStr = velListStrings[i].Item2,
                                    EnergyStr = energyListStrings[i].Item2,
                                    EnergyBwStr = energyBwListStrings[i].Item2,
                                    Distance = valueTuple.Item1,
                                    Time = timeListStrings[i].Item1,
                                    Velocity = velListStrings[i].Item1,
                                    Energy = energyListStrings[i].Item1,
                                    EnergyBw = energyBwListStrings[i].Item1
                                });
                            }

                            i++;
                        }
                    }
                }
            }

            return velocityDataList;
        }

        /// <summary>
        /// Builds power against time for Sst, Lfv, Res and Ovr tests, with force at the same index.
        /// The calculation is picked the same way as in GenerateFvData. Other conditions, or a test
        /// that GetDataList rejects, give an empty list.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerData()
        {
            List<SpeedTestDataContainer> velocityDataList = new List<SpeedTestDataContainer>();

            if (_condition == TestConditionCode.Sst || _condition == TestConditionCode.Lfv
                                                    || _condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                bool canCalculate = false;
                // No separate CanForceVelocity check is needed here, because GetDataList makes it
                // and returns false when the test does not support force-velocity.
                GetDataList(ref canCalculate);
                if (canCalculate)
                {
                    ForceVelocitySprint forceVelCalculation;
                    if (_condition == TestConditionCode.Sst)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            forceVelCalculation = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                                _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else if (_condition == TestConditionCode.Lfv)
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        {
                            forceVelCalculation =
                                (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel,
                                _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        if (_speedTest.CalcObjectExists(typeof(ForceVelocitySprint)))
                        {
                            forceVelCalculation =
                                (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList,
                                _speedTest.UsedWeight, _speedTest.UsedHeight, Template.Template.GetDynaPullingForce(_speedTest), _condition);
                        }
                    }

                    // PowTime points hold power in X and time in Y. VelForce is indexed with the
                    // same i, so it must be at least as long as PowTime. Each NaN is stored as 0.
                    for (int i = 0; i < forceVelCalculation.PowTime.Count; i++)
                    {
                        velocityDataList.Add(new SpeedTestDataContainer
                        {
                            CalculatedPower = double.IsNaN(forceVelCalculation.PowTime[i].X)
                                ? 0
                                : forceVelCalculation.PowTime[i].X,
                            Time = double.IsNaN(forceVelCalculation.PowTime[i].Y)
                                ? 0
                                : forceVelCalculation.PowTime[i].Y,
                            CalculatedForce = double.IsNaN(forceVelCalculation.VelForce[i].Y) ? 0 : forceVelCalculation.VelForce[i].Y
                        });
                    }
                }
            }

            return velocityDataList;
        }

        /// <summary>
        /// Builds a single summary container of peak and force-velocity figures. For conditions
        /// other than Sst and Rus it also holds the flying-sprint strings. When nothing applies it
        /// returns an empty container, never null.
        /// </summary>
        public IReportDataContainer GenerateFvTableData()
        {
            SpeedTestDataContainer data = new SpeedTestDataContainer();
            // som is used only for the step-length conversion in the yard branches below.
            SystemOfMeasurement som = IoC.Get<ISystemSettings>().SystemOfMeasurement;

            if (_condition == TestConditionCode.Sst)
            {
                bool canCalculate = false;
                GetDataList(ref canCalculate);
                // When GetDataList refuses, the empty container created above is returned for Sst.
                if (canCalculate)
                {
                    ForceVelocitySprint forceVelCalculation;
                    if (_condition == TestConditionCode.Sst)
                    {
                        if (_speedTest.CalcObjectCollection.Any(o => o is ForceVelocitySprint))
                        {
                            forceVelCalculation = (ForceVelocitySprint)_speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                        }
                        else
                        {
                            forceVelCalculation = new ForceVelocitySprint(_timeDistList, _totalDistance,
                                _speedTest.UsedWeight, _speedTest.UsedHeight);
                        }
                    }
                    else
                    {
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel,
                            _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }

                    // Peak velocity is converted with two-decimal truncation parameters and
                    // Distance95 with no parameters. Time95, force, power, time to peak power,
                    // SSFactor and the time offset are copied as computed.
                    data = new SpeedTestDataContainer
                    {
                        PeakVelocity = (float) (double) _velConverter.Convert(forceVelCalculation.MaxV, null, "decimals*2|truncate", null),
                        Time95 = forceVelCalculation.timeV95,
                        Distance95 = (float) _distConverter.Convert(forceVelCalculation.distV95, null, null, null),
                        FvPeakForcePrKgBw = forceVelCalculation.MaxForce,
                        FvPeakPowerPrKgBw = forceVelCalculation.PeakPower,
                        TimeToPeakPower = forceVelCalculation.TimeToPeakPower,
                        SsFactor = forceVelCalculation.SSFactor,
                        TimeOffset = (float) forceVelCalculation.tOffset,
                    };
                }
            }
            else if (_condition == TestConditionCode.Rus)
            {
                // Rus prefers the first Basic result. If results exist but none is Basic, the
                // empty container is kept and the CalcBase branch is not tried, because that
                // branch runs only when Results is empty.
                if (_speedTest.Results.Any())
                {
                    SpeedTestResult testResult = _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault(r => r.Basic);
                    if (testResult != null)
                    {
                        // DistToPeakVel is divided by 1000f, so 23500 gives 23.5. Rus values are
                        // not passed through the converters.
                        data = new SpeedTestDataContainer
                        {
                            PeakVelocity = (float) testResult.PeakVelocity,
                            DistanceToPeakVelocity = (float) testResult.DistToPeakVel/1000f,
                            VelocityAtMinus15M = testResult.VelocityAtMinus15M,
                            VelocityAtMinus10M = testResult.VelocityAtMinus10M,
                            VelocityAtMinus5M = testResult.VelocityAtMinus5M,
                            VelocityAtTakeOff = testResult.VelocityAtTakeOff
                        };
                    }
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    // Without results, the same Rus figures come from the calculated object, with
                    // DistanceToPeakvelocity scaled the same way.
                    CalcBase calcBase = (CalcBase)_speedTest.CalculatedDataObject;

                    data = new SpeedTestDataContainer
                    {
                        PeakVelocity = calcBase.PeakVelocity,
                        DistanceToPeakVelocity = calcBase.DistanceToPeakvelocity / 1000f,
                        VelocityAtMinus15M = calcBase.VelocityAtMinus15M,
                        VelocityAtMinus10M = calcBase.VelocityAtMinus10M,
                        VelocityAtMinus5M = calcBase.VelocityAtMinus5M,
                        VelocityAtTakeOff = calcBase.VelocityAtTakeOff
                    };
                }
            }
            else
            {
                // The remaining conditions first try to obtain a force-velocity calculation. When
                // GetDataList refuses, forceVelCalculation stays null and the force-velocity
                // fields below fall back to 0.
                ForceVelocitySprint forceVelCalculation = null;
                bool canCalculate = false;
                GetDataList(ref canCalculate);
                if (canCalculate)
                {    
                    if (_speedTest.CalcObjectExists(typeof (ForceVelocitySprint)))
                    {
                        forceVelCalculation = (ForceVelocitySprint) _speedTest.CalcObjectCollection.First(o => o is ForceVelocitySprint);
                    }
                    else
                    {
                        // A new calculation uses the maximum-velocity overload for every condition
                        // that reaches this branch.
                        forceVelCalculation = new ForceVelocitySprint(_timeDistList, _timeVelList, _maxVel,
                            _speedTest.UsedWeight, _speedTest.UsedHeight);
                    }
                }
                

                if (_speedTest.Results.Any())
                {
                    // Only the first Basic result is used. With results present but none Basic,
                    // data stays empty and no flying values are added.
                    SpeedTestResult testResult = _speedTest.Results.Cast<SpeedTestResult>().FirstOrDefault(r => r.Basic);
                    if (testResult != null)
                    {
                        // Peak velocity and distance to peak are converted with truncation
                        // parameters. Time, force and power figures go through the two-place
                        // truncation helpers, and reaction time is copied unchanged.
                        data = new SpeedTestDataContainer
                        {
                            PeakVelocity = (float) (double) _velConverter.Convert(testResult.PeakVelocity, null, "decimals*2|truncate", null),
                            TimeToPeakVelocity = ((float)ExtensionMethods.TruncateDouble(testResult.TimeToPeakVel, 2)),
                            DistanceToPeakVelocity = ((float) _distConverter.Convert(testResult.DistToPeakVel, null, "decimals*2|truncate", null)),
                            ReactionTime = testResult.ReactionTime,
                            PeakForcePrKgBw = (float)ExtensionMethods.TruncateDouble(testResult.PeakForcePrKgBw, 2),
                            PeakPower = (float)ExtensionMethods.TruncateDouble(testResult.PeakPowerPrKgBw, 2),
                            FvPeakForcePrKgBw = forceVelCalculation != null ? ExtensionMethods.TruncateFloat(forceVelCalculation.MaxForce, 2) : 0f,
                            FvPeakPowerPrKgBw = forceVelCalculation != null ? ExtensionMethods.TruncateFloat(forceVelCalculation.PeakPower, 2) : 0f,
                            AveragePowerPrKgBw = (float)ExtensionMethods.TruncateDouble(testResult.AvgPowerPrKgBw, 2),
                            SsFactor = forceVelCalculation?.SSFactor ?? 0,
                        };

                        // Flying-sprint values are added only when a CalcBase exists. They are
                        // stored as preformatted strings rather than numbers.
                        if (_speedTest.CalculatedDataObject != null)
                        {
                            CalcBase calcBase = (CalcBase) _speedTest.CalculatedDataObject;

                            if (_distanceInM)
                            {
                                // A flying time above 100 is shown as "0". Other times are
                                // formatted with three decimals, and velocities and start
                                // positions with two, using the current culture.
                                data.FlyTimeAt10 = calcBase.Fly10mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt10 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mVel, 2)
                                    .ToString("0.00");
                                data.FlyDistAt10 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mStartPos, 2)
                                    .ToString("0.00");

                                data.FlyTimeAt20 = calcBase.Fly20mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt20 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mVel, 2)
                                    .ToString("0.00");
                                data.FlyDistAt20 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mStartPos, 2)
                                    .ToString("0.00");

                                data.FlyTimeAt30 = calcBase.Fly30mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt30 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mVel, 2)
                                    .ToString("0.00");
                                data.FlyDistAt30 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mStartPos, 2)
                                    .ToString("0.00");

                                // StepLengthAt30m and StepFreqAt30m take the Fly20m step values
                                // from CalcBase.
                                data.StepLengthAt30m = ExtensionMethods
                                    .TruncateFloatDoubleOut(calcBase.Fly20mStepLength, 2).ToString("0.00");
                                data.StepFreqAt30m = ExtensionMethods
                                    .TruncateFloatDoubleOut(calcBase.Fly20mStepFrequency, 2).ToString("0.00");
                            }
                            else
                            {
                                // In yards the times come from the yard fields, while the
                                // above-100 test reads the meter fields. Velocities and start
                                // positions go through the converters with truncation parameters
                                // and are turned into text with ToString.
                                data.FlyTimeAt10 = calcBase.Fly10mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10YdTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt10 = (_velConverter.Convert(calcBase.Fly10YdVel, null, "decimals*2|truncate", null))
                                    .ToString();
                                data.FlyDistAt10 = (_distConverter.Convert(calcBase.Fly10YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                                data.FlyTimeAt20 = calcBase.Fly20mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20YdTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt20 = (_velConverter.Convert(calcBase.Fly20YdVel, null, "decimals*2|truncate", null))
                                    .ToString();
                                data.FlyDistAt20 = (_distConverter.Convert(calcBase.Fly20YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                                data.FlyTimeAt30 = calcBase.Fly30mTime > 100
                                    ? "0"
                                    : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30YdTime, 3)
                                        .ToString("0.000");
                                data.FlyVelAt30 = (_velConverter.Convert(calcBase.Fly30YdVel, null, "decimals*2|truncate", null))
                                    .ToString();
                                data.FlyDistAt30 = (_distConverter.Convert(calcBase.Fly30YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                                // Step length is converted from the meter value with the length
                                // converter's mtoinch parameter and the global unit system. Step
                                // frequency is formatted as in the meter branch.
                                data.StepLengthAt30m =
                                    (_lengthConverter.Convert(calcBase.Fly20mStepLength, null, $"customconversion*mtoinch|withSomCheck|decimals*2|truncate|ownSom*{som}", null)).ToString();
                                data.StepFreqAt30m = ExtensionMethods
                                    .TruncateFloatDoubleOut(calcBase.Fly20mStepFrequency, 2).ToString("0.00");
                            }
                        }
                    }
                }
                else if (_speedTest.CalculatedDataObject != null)
                {
                    // Without any results, the summary comes entirely from CalcBase. Force and
                    // power figures are copied without truncation, and only SsFactor depends on
                    // the force-velocity calculation.
                    CalcBase calcBase = (CalcBase) _speedTest.CalculatedDataObject;
                    data = new SpeedTestDataContainer
                    {
                        PeakVelocity = (float) (double) _velConverter.Convert(calcBase.PeakVelocity, null, "decimals*2|truncate", null),
                        TimeToPeakVelocity = (ExtensionMethods.TruncateFloat(calcBase.TimeToPeakvelocity,2)),
                        DistanceToPeakVelocity = ((float) _distConverter.Convert(calcBase.DistanceToPeakvelocity, null, "decimals*2|truncate", null)),
                        PeakForcePrKgBw = calcBase.PeakForcePrKgBw,
                        PeakPower = calcBase.PeakPowerPrKgBw,
                        AveragePowerPrKgBw = calcBase.AveragePowerPrKgBw,
                        SsFactor = forceVelCalculation?.SSFactor ?? 0
                    };

                    // The flying-value block follows the same rules as the results branch: meter
                    // fields are formatted directly, and yard fields go through the converters.
                    if (_distanceInM)
                    {
                        data.FlyTimeAt10 = calcBase.Fly10mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mTime, 3).ToString("0.000");
                        data.FlyVelAt10 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mVel, 2)
                            .ToString("0.00");
                        data.FlyDistAt10 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10mStartPos, 2)
                            .ToString("0.00");

                        data.FlyTimeAt20 = calcBase.Fly20mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mTime, 3).ToString("0.000");
                        data.FlyVelAt20 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mVel, 2)
                            .ToString("0.00");
                        data.FlyDistAt20 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20mStartPos, 2)
                            .ToString("0.00");

                        data.FlyTimeAt30 = calcBase.Fly30mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mTime, 3).ToString("0.000");
                        data.FlyVelAt30 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mVel, 2)
                            .ToString("0.00");
                        data.FlyDistAt30 = ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30mStartPos, 2)
                            .ToString("0.00");

                        data.StepLengthAt30m = ExtensionMethods
                            .TruncateFloatDoubleOut(calcBase.Fly20mStepLength, 2).ToString("0.00");
                        data.StepFreqAt30m = ExtensionMethods
                            .TruncateFloatDoubleOut(calcBase.Fly20mStepFrequency, 2).ToString("0.00");
                    }
                    else
                    {
                        data.FlyTimeAt10 = calcBase.Fly10mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly10YdTime, 3)
                                .ToString("0.000");
                        data.FlyVelAt10 = (_velConverter.Convert(calcBase.Fly10YdVel, null, "decimals*2|truncate", null))
                            .ToString();
                        data.FlyDistAt10 = (_distConverter.Convert(calcBase.Fly10YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                        data.FlyTimeAt20 = calcBase.Fly20mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly20YdTime, 3)
                                .ToString("0.000");
                        data.FlyVelAt20 = (_velConverter.Convert(calcBase.Fly20YdVel, null, "decimals*2|truncate", null))
                            .ToString();
                        data.FlyDistAt20 = (_distConverter.Convert(calcBase.Fly20YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                        data.FlyTimeAt30 = calcBase.Fly30mTime > 100
                            ? "0"
                            : ExtensionMethods.TruncateFloatDoubleOut(calcBase.Fly30YdTime, 3)
                                .ToString("0.000");
                        data.FlyVelAt30 = (_velConverter.Convert(calcBase.Fly30YdVel, null, "decimals*2|truncate", null))
                            .ToString();
                        data.FlyDistAt30 = (_distConverter.Convert(calcBase.Fly30YdStartPos, null, "decimals*2|format*0.00|truncate", null)).ToString();

                        data.StepLengthAt30m =
                            (_lengthConverter.Convert(calcBase.Fly20mStepLength, null, $"customconversion*mtoinch|withSomCheck|decimals*2|truncate|ownSom*{som}", null)).ToString();
                        data.StepFreqAt30m = ExtensionMethods
                            .TruncateFloatDoubleOut(calcBase.Fly20mStepFrequency, 2).ToString("0.00");
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Produces one container whose B, L and R columns hold averaged values as strings, for all
        /// selected results, the left ones and the right ones. GenerateAnalysisAvgDataList returns
        /// the same averages as numbers, one container per group.
        /// </summary>
        [Obsolete]
        public SpeedTestDataContainer GenerateAnalysisAvgData()
        {
            SpeedTestDataContainer output = new SpeedTestDataContainer();

            if (_speedTest != null)
            {
                // The outer check counts every non-Basic, non-interval result, selected or not,
                // while the averages use only selected ones. Each group is therefore checked with
                // Any again, because Average throws InvalidOperationException on an empty
                // sequence.
                if (_speedTest.Results.Cast<SpeedTestResult>().Any(r => !r.Basic && !r.IntervalResult))
                {
                    List<SpeedTestResult> speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && !r.IntervalResult && r.IsSelected).ToList();

                    //filter bi, left, right
                    List<SpeedTestResult> speedTestResultsLeft = speedTestResults.Where(r => r.Side == TestSide.Left).ToList();
                    List<SpeedTestResult> speedTestResultsRight = speedTestResults.Where(r => r.Side == TestSide.Right).ToList();
                    bool imbalanceCalc = false;
                    bool skating;
                    // When the template property Skating parses as true, columns 4, 5, 8 and 9
                    // switch to glide and double-support values and columns 6 and 7 stay unset. A
                    // missing or unparseable property keeps the contact and flight values.
                    if (bool.TryParse(_speedTest.ProtocolStep.Template.GetProperty("Skating"), out skating))
                    {
                        imbalanceCalc = skating;
                    }

                    // This method always uses the global unit system, Sst tests included.
                    SystemOfMeasurement som = IoC.Get<ISystemSettings>().SystemOfMeasurement;
                    if (speedTestResults.Any())
                    {
                        // Column 1 velocity is converted with two decimals in the global units.
                        // The force and power columns are plain averages formatted "F2" in the
                        // current culture.
                        output.ColB1 = _velConverter
                            .Convert(speedTestResults.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}",
                                      null).ToString();
                        output.ColB2 =
                            speedTestResults.Average(r => r.AvgForceNPrKgBw)
                                            .ToString("F2");
                        output.ColB3 = speedTestResults.Average(r => r.AvgPowerPrKgBw)
                                                       .ToString("F2");

                        // Step, contact, flight, glide and double-support lengths go through the
                        // length converter with the mtoinch parameter and the global unit system.
                        output.ColB10 = _lengthConverter.Convert(speedTestResults.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        output.ColB11 =
                            speedTestResults.Average(r => r.StepFreq)
                                            .ToString("F1");
                        output.ColB12 =
                            speedTestResults.Average(r => r.Imbalance)
                                            .ToString("F1");
                        if (imbalanceCalc)
                        {
                            // Times are averaged, passed through TruncateFloat and formatted with
                            // no decimals. The angular columns use TruncateDouble the same way.
                            output.ColB4 =
                                speedTestResults.Average(r => r.GlideTime).TruncateFloat().ToString("F0");
                            output.ColB5 =
                                speedTestResults.Average(r => r.DoubleSupportTime).TruncateFloat()
                                                .ToString("F0");
                            output.ColB8 = _lengthConverter.Convert(speedTestResults.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColB9 = _lengthConverter.Convert(speedTestResults.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            output.ColB4 =
                                speedTestResults.Average(r => r.ContactTime).TruncateFloat().ToString("F0");
                            output.ColB5 =
                                speedTestResults.Average(r => r.FlightTime).TruncateFloat()
                                                .ToString("F0");
                            output.ColB6 =
                                speedTestResults.Average(r => r.AngVelTc)
                                                .TruncateDouble().ToString("F0");
                            output.ColB7 =
                                speedTestResults.Average(r => r.AngVelTf)
                                                .TruncateDouble().ToString("F0");
                            output.ColB8 = _lengthConverter.Convert(speedTestResults.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColB9 = _lengthConverter.Convert(speedTestResults.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }

                    // The left group repeats the rules for all results on its own subset. A side
                    // with no selected results keeps its columns unset.
                    if (speedTestResultsLeft.Any())
                    {
                        output.ColL1 = _velConverter.Convert(speedTestResultsLeft.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null).ToString();
                        output.ColL2 = speedTestResultsLeft.Average(r => r.AvgForceNPrKgBw)
                                                           .ToString("F2");
                        output.ColL3 = speedTestResultsLeft.Average(r => r.AvgPowerPrKgBw)
                                                           .ToString("F2");

                        output.ColL10 = _lengthConverter.Convert(speedTestResultsLeft.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        output.ColL11 =
                            speedTestResultsLeft.Average(r => r.StepFreq)
                                                .ToString("F1");
                        output.ColL12 =
                            speedTestResultsLeft.Average(r => r.Imbalance)
                                                .ToString("F1");
                        if (imbalanceCalc)
                        {
                            output.ColL4 =
                                speedTestResultsLeft.Average(r => r.GlideTime).TruncateFloat().ToString("F0");
                            output.ColL5 =
                                speedTestResultsLeft.Average(r => r.DoubleSupportTime)
                                                    .TruncateFloat().ToString("F0");
                            output.ColL8 = _lengthConverter.Convert(speedTestResultsLeft.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColL9 = _lengthConverter.Convert(speedTestResultsLeft.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            output.ColL4 =
                                speedTestResultsLeft.Average(r => r.ContactTime).TruncateFloat()
                                                    .ToString("F0");
                            output.ColL5 =
                                speedTestResultsLeft.Average(r => r.FlightTime).TruncateFloat()
                                                    .ToString("F0");
                            output.ColL6 =
                                speedTestResultsLeft.Average(r => r.AngVelTc)
                                                    .TruncateDouble().ToString("F0");
                            output.ColL7 =
                                speedTestResultsLeft.Average(r => r.AngVelTf)
                                                    .TruncateDouble().ToString("F0");

                            output.ColL8 = _lengthConverter.Convert(speedTestResultsLeft.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColL9 = _lengthConverter.Convert(speedTestResultsLeft.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }

                    // The right group follows the same column rules, again switching on the
                    // Skating flag.
                    if (speedTestResultsRight.Any())
                    {
                        output.ColR1 = _velConverter.Convert(speedTestResultsRight.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null).ToString();
                        output.ColR2 = speedTestResultsRight.Average(r => r.AvgForceNPrKgBw)
                                                            .ToString("F2");
                        output.ColR3 = speedTestResultsRight.Average(r => r.AvgPowerPrKgBw)
                                                            .ToString("F2");

                        output.ColR10 = _lengthConverter.Convert(speedTestResultsRight.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        output.ColR11 =
                            speedTestResultsRight.Average(r => r.StepFreq).ToString("F1");
                        output.ColR12 =
                            speedTestResultsRight.Average(r => r.Imbalance)
                                                 .ToString("F1");
                        if (imbalanceCalc)
                        {
                            output.ColR4 =
                                speedTestResultsRight.Average(r => r.GlideTime).TruncateFloat()
                                                     .ToString("F0");
                            output.ColR5 =
                                speedTestResultsRight.Average(r => r.DoubleSupportTime)
                                                     .TruncateFloat().ToString("F0");
                            output.ColR8 = _lengthConverter.Convert(speedTestResultsRight.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColR9 = _lengthConverter.Convert(speedTestResultsRight.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                        else
                        {
                            output.ColR4 =
                                speedTestResultsRight.Average(r => r.ContactTime).TruncateFloat()
                                                     .ToString("F0");
                            output.ColR5 =
                                speedTestResultsRight.Average(r => r.FlightTime).TruncateFloat()
                                                     .ToString("F0");
                            output.ColR6 =
                                speedTestResultsRight.Average(r => r.AngVelTc)
                                                     .TruncateDouble().ToString("F0");
                            output.ColR7 =
                                speedTestResultsRight.Average(r => r.AngVelTf)
                                                     .TruncateDouble().ToString("F0");

                            output.ColR8 = _lengthConverter.Convert(speedTestResultsRight.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                            output.ColR9 = _lengthConverter.Convert(speedTestResultsRight.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null).ToString();
                        }
                    }
                }
            }

            return output;
        }
        
        /// <summary>
        /// Returns up to three containers, in the order all, left, right, each only when its group
        /// has selected non-Basic, non-interval results. Unlike the obsolete string version, it
        /// fills both glide and contact fields whatever the Skating property says.
        /// </summary>
        public List<IReportDataContainer> GenerateAnalysisAvgDataList()
        {
            List<IReportDataContainer> output = new List<IReportDataContainer>();

            var allSpeedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => !r.Basic && !r.IntervalResult && r.IsSelected).ToList();
            var speedTestResultsLeft = allSpeedTestResults.Where(r => r.Side == TestSide.Left).ToList();
            var speedTestResultsRight = allSpeedTestResults.Where(r => r.Side == TestSide.Right).ToList();
            SystemOfMeasurement som = IoC.Get<ISystemSettings>().SystemOfMeasurement;

            // The local function captures output, som and the converters. Average throws on an
            // empty list, hence the Any guard.
            void CreateDataContainer(List<SpeedTestResult> speedTestResults, TestSide side)
            {
                if (speedTestResults.Any())
                {
                    // Integer fields cast the average with (int), which truncates toward zero, so
                    // an average of 123.9 gives 123. Velocity and lengths pass through the
                    // converters in the global unit system.
                    SpeedTestDataContainer data = new SpeedTestDataContainer
                    {
                        Side = side.ToString(),
                        VelocityAvg = (float)(double)_velConverter.Convert(speedTestResults.Average(r => r.Velocity), null, $"decimals*2|ownSom*{som}", null),
                        ForceAvg = speedTestResults.Average(r => r.AvgForceNPrKgBw),
                        PowerAvg = (float)speedTestResults.Average(r => r.AvgPowerPrKgBw),
                        GlideTimeAvg = (int)speedTestResults.Average(r => r.GlideTime),
                        DoubleSupportTimeAvg = (int)speedTestResults.Average(r => r.DoubleSupportTime),
                        AngVelTcAvg = (int)speedTestResults.Average(r => r.AngVelTc),
                        AngVelTfAvg = (int)speedTestResults.Average(r => r.AngVelTf),
                        GlideLengthAvg = (float)_lengthConverter.Convert(speedTestResults.Average(r => r.GlideLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null),
                        DoubleSupportLengthAvg = (float)_lengthConverter.Convert(speedTestResults.Average(r => r.DoubleSupportLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null),
                        SlAvg = (float)_lengthConverter.Convert(speedTestResults.Average(r => r.StepLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null),
                        SfAvg = (float)speedTestResults.Average(r => r.StepFreq),
                        ImbalanceAvg = (float)speedTestResults.Average(r => r.Imbalance),
                        TcAvg = (int)speedTestResults.Average(r => r.ContactTime),
                        TfAvg = (int)speedTestResults.Average(r => r.FlightTime),
                        ClAvg = (float)_lengthConverter.Convert(speedTestResults.Average(r => r.ContactLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null),
                        FlAvg = (float)_lengthConverter.Convert(speedTestResults.Average(r => r.FlightLength), null, $"customconversion*mtoinch|withSomCheck|decimals*2|ownSom*{som}", null)
                    };
                    output.Add(data);
                }
            }

            // TestSide.Both labels the group that holds every selected result, whatever its side.
            CreateDataContainer(allSpeedTestResults, TestSide.Both);
            CreateDataContainer(speedTestResultsLeft, TestSide.Left);
            CreateDataContainer(speedTestResultsRight, TestSide.Right);

            return output;
        }

        /// <summary>
        /// Builds power and smoothed velocity against distance for Ada and Cod tests, from raw
        /// samples at or after TimestampOffset. The primary smoothed-velocity unit is preferred,
        /// with the primary Control unit as the fallback. Other conditions return an empty list.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerVelocityData()
        {
            List<SpeedTestDataContainer> powVelDataList = new List<SpeedTestDataContainer>();

            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            if (_condition == TestConditionCode.Ada)
            {
                // The property pattern matches only a non-null TemplateUnit that is primary and
                // carries the smoothed-velocity id.
                var velData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit is { IsPrimary: true, UnitTypeMseId: (int)MseId.VelocitySmoothed });
                if (velData != null)
                {
                    var allData = velData.RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(
                                                        t => t.Value)
                                                    .ToList();
                    // Ada smoothed-velocity rows take column 0 as timestamp, column 1 divided by
                    // 1000f as distance, column 5 as power and column 2 as velocity. None of these
                    // values is converted.
                    powVelDataList.AddRange(allData.OrderBy(t => (int) t[1])
                                                   .Select(data => new SpeedTestDataContainer
                                                   {
                                                       Timestamp = (int) data[0],
                                                       Distance = (int) data[1]/1000f,
                                                       CalculatedPower = (float) data[5],
                                                       DynaSmoothedVelocity = (float) data[2]
                                                   }));
                }
                else
                {
                    // In the Control fallback the rows are ordered by column 3, which becomes the
                    // distance. Ada takes power from column 7 and velocity from column 8, all
                    // unconverted.
                    velData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit is { IsPrimary: true, UnitTypeMseId: (int)MseId.Control });

                    var allData = velData.RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(
                                                t => t.Value)
                                            .ToList();
                    powVelDataList.AddRange(allData.OrderBy(t => (float) t[3])
                                                   .Select(data => new SpeedTestDataContainer
                                                   {
                                                       Timestamp = (int) data[0],
                                                       Distance = (float) data[3],
                                                       CalculatedPower = (float) data[7],
                                                       DynaSmoothedVelocity = (float) data[8]
                                                   }));

                }
            }
            else if (_condition == TestConditionCode.Cod)
            {
                var velData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit is { IsPrimary: true, UnitTypeMseId: (int)MseId.VelocitySmoothed });
                if (velData != null)
                {
                    var allData = velData.RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(
                                                        t => t.Value)
                                                    .ToList();
                    // Cod converts distance and velocity to display units, while power stays as
                    // stored.
                    powVelDataList.AddRange(allData.OrderBy(t => (int) t[1])
                                                   .Select(data => new SpeedTestDataContainer
                                                   {
                                                       Timestamp = (int) data[0],
                                                       Distance = (float) _distConverter.Convert((int)data[1]/1000f, null, null, null),
                                                       CalculatedPower = (float) data[5],
                                                       DynaSmoothedVelocity = (float)(double)_velConverter.Convert(data[2], null, null, null)
                                                   }));
                }
                else
                {
                    // Cod falls back to the primary Control unit, matched here with plain member
                    // access rather than a property pattern.
                    velData = _speedTest.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)MseId.Control);

                    var allData = velData.RawData.OrderBy(t => t.Key).Where(t => t.Key >= _speedTest.TimestampOffset).Select(
                                                t => t.Value)
                                            .ToList();
                    // The Cod Control fallback takes power from column 6, one column before Ada's,
                    // and velocity from column 8, with distance and velocity converted.
                    powVelDataList.AddRange(allData.OrderBy(t => (float) t[3])
                                                   .Select(data => new SpeedTestDataContainer
                                                   {
                                                       Timestamp = (int) data[0],
                                                       Distance = (float)_distConverter.Convert(data[3], null, null, null),
                                                       CalculatedPower = (float) data[6],
                                                       DynaSmoothedVelocity = (float)(double)_velConverter.Convert(data[8], null, null, null)
                                                   }));

                }
            }

            return powVelDataList;
        }

        /// <summary>
        /// With tableData true, returns table rows with values truncated to fixed decimals; with
        /// false, returns two chart points for Ada. Ada uses only the first Basic result, Cod gives
        /// one row per Basic result, and Cod in chart mode or any other condition gives an empty
        /// list.
        /// </summary>
        [Obsolete]
        public List<SpeedTestDataContainer> GenerateAccDecPowerData(bool tableData)
        {
            List<SpeedTestDataContainer> accDecPowerData = new List<SpeedTestDataContainer>();

            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            {
                if (speedTestResults != null)
                {
                    if (speedTestResults.Any(r => r.Basic))
                    {
                        if (_condition == TestConditionCode.Ada)
                        {
                            var journalSpeedTest = speedTestResults.FirstOrDefault(r => r.Basic);

                            {
                                if (tableData)
                                {
                                    // External load is truncated to one decimal place and the
                                    // other figures to two. Peak velocity is not converted for
                                    // Ada.
                                    accDecPowerData.Add(new SpeedTestDataContainer
                                    {
                                        ExternalLoad = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.ExternalLoad, 1),
                                        AccPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.AccPowerPrKgBw, 2),
                                        DecPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecPowerPrKgBw, 2),
                                        DecAccPowerIndex = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecAccIndex, 2),
                                        PeakVelocity = (float)ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.PeakVelocity,2),
                                        DecForcePrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecForcePrKgBw, 2),
                                        DecImpulsePrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecImpulsePrKgBw, 2),
                                        AvgDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.AvgDeceleration, 2),
                                        EarlyDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.EarlyDeceleration, 2),
                                        LateDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.LateDeceleration, 2),
                                        DecelerationRatio = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecelerationRatio, 2),
                                        DecelAccelRatio = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecelAccelRatio, 2),
                                        DistanceToStop = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DistanceToStop, 2),
                                        TimeToStop = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.TimeToStop, 2),
                                    });
                                }
                                else
                                {
                                    //acceleration and decceleration curves
                                    accDecPowerData.Add(new SpeedTestDataContainer
                                    {
                                        Distance = 1,
                                        AccPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.AccPowerPrKgBw, 2),
                                    });

                                    // Distance 1 carries acceleration power and Distance 2 carries
                                    // deceleration power. Each point leaves the other power field
                                    // at its default.
                                    accDecPowerData.Add(new SpeedTestDataContainer
                                    {
                                        Distance = 2,
                                        DecPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecPowerPrKgBw, 2),
                                    });
                                }
                            }
                        }
                        else if (_condition == TestConditionCode.Cod)
                        {
                            foreach (var journalSpeedTest in speedTestResults)
                            {
                                if (tableData)
                                {
                                    // Cod converts peak velocity and distance to stop to display
                                    // units. Time to stop and sprint time are truncated to three
                                    // decimals.
                                    accDecPowerData.Add(new SpeedTestDataContainer
                                    {
                                        TestNumber = journalSpeedTest.TestNumber,
                                        ExternalLoad = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.ExternalLoad, 1),
                                        AccPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.AccPowerPrKgBw, 2),
                                        DecPowerPrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecPowerPrKgBw, 2),
                                        DecAccPowerIndex = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecAccIndex, 2),
                                        PeakVelocity = (float)(double)_velConverter.Convert(journalSpeedTest.PeakVelocity, null, "decimals*2", null),
                                        DecForcePrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecForcePrKgBw, 2),
                                        DecImpulsePrKgBw = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecImpulsePrKgBw, 2),
                                        AvgDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.AvgDeceleration, 2),
                                        EarlyDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.EarlyDeceleration, 2),
                                        LateDeceleration = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.LateDeceleration, 2),
                                        DecelerationRatio = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecelerationRatio, 2),
                                        DecelAccelRatio = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.DecelAccelRatio, 2),
                                        DistanceToStop = (decimal)(float)_distConverter.Convert(journalSpeedTest.DistanceToStop, null, "decimals*2", null),
                                        TimeToStop = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.TimeToStop,3),
                                        SprintTime = ExtensionMethods.TruncateDecimal((decimal)journalSpeedTest.RunTime, 3),
                                        ContactTime = (int)journalSpeedTest.ContactTime
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return accDecPowerData;
        }

        /// <summary>
        /// Returns acceleration and deceleration table rows without truncation: one row from the
        /// first Basic result for Ada, and one row per Basic result for Cod. Other conditions, or
        /// no Basic results, give an empty list.
        /// </summary>
        public List<IReportDataContainer> GenerateCodAccDecData()
        {
            List<IReportDataContainer> output = new List<IReportDataContainer>();

            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            {
                if (speedTestResults != null)
                {
                    if (speedTestResults.Any(r => r.Basic))
                    {
                        if (_condition == TestConditionCode.Ada)
                        {
                            var journalSpeedTest = speedTestResults.FirstOrDefault(r => r.Basic);

                            if (journalSpeedTest != null)
                            {
                                // Each value is cast to decimal, which throws OverflowException
                                // for NaN, infinity or a value outside decimal's range.
                                output.Add(new SpeedTestDataContainer
                                {
                                    ExternalLoad = (decimal)journalSpeedTest.ExternalLoad,
                                    AccPowerPrKgBw = (decimal)journalSpeedTest.AccPowerPrKgBw,
                                    DecPowerPrKgBw = (decimal)journalSpeedTest.DecPowerPrKgBw,
                                    DecAccPowerIndex = (decimal)journalSpeedTest.DecAccIndex,
                                    PeakVelocity = (float)(float)(decimal)journalSpeedTest.PeakVelocity,
                                    DecForcePrKgBw = (decimal)journalSpeedTest.DecForcePrKgBw,
                                    DecImpulsePrKgBw = (decimal)journalSpeedTest.DecImpulsePrKgBw,
                                    AvgDeceleration = (decimal)journalSpeedTest.AvgDeceleration,
                                    EarlyDeceleration = (decimal)journalSpeedTest.EarlyDeceleration,
                                    LateDeceleration = (decimal)journalSpeedTest.LateDeceleration,
                                    DecelerationRatio = (decimal)journalSpeedTest.DecelerationRatio,
                                    DecelAccelRatio = (decimal)journalSpeedTest.DecelAccelRatio,
                                    DistanceToStop = (decimal)journalSpeedTest.DistanceToStop,
                                    TimeToStop = (decimal)journalSpeedTest.TimeToStop,
                                });
                            }
                        }
                        else if (_condition == TestConditionCode.Cod)
                        {
                            foreach (var journalSpeedTest in speedTestResults)
                            {
                                // Cod rows also carry the test number, run time and contact time.
                                // Peak velocity and distance to stop are converted to display
                                // units.
                                output.Add(new SpeedTestDataContainer
                                {
                                    TestNumber = journalSpeedTest.TestNumber,
                                    ExternalLoad = (decimal)journalSpeedTest.ExternalLoad,
                                    AccPowerPrKgBw = (decimal)journalSpeedTest.AccPowerPrKgBw,
                                    DecPowerPrKgBw = (decimal)journalSpeedTest.DecPowerPrKgBw,
                                    DecAccPowerIndex = (decimal)journalSpeedTest.DecAccIndex,
                                    PeakVelocity = (float)(double)_velConverter.Convert(journalSpeedTest.PeakVelocity, null, "decimals*2", null),
                                    DecForcePrKgBw = (decimal)journalSpeedTest.DecForcePrKgBw,
                                    DecImpulsePrKgBw = (decimal)journalSpeedTest.DecImpulsePrKgBw,
                                    AvgDeceleration = (decimal)journalSpeedTest.AvgDeceleration,
                                    EarlyDeceleration = (decimal)journalSpeedTest.EarlyDeceleration,
                                    LateDeceleration = (decimal)journalSpeedTest.LateDeceleration,
                                    DecelerationRatio = (decimal)journalSpeedTest.DecelerationRatio,
                                    DecelAccelRatio = (decimal)journalSpeedTest.DecelAccelRatio,
                                    DistanceToStop = (decimal)(float)_distConverter.Convert(journalSpeedTest.DistanceToStop, null, "decimals*2", null),
                                    TimeToStop = (decimal)journalSpeedTest.TimeToStop,
                                    Time = journalSpeedTest.RunTime,
                                    ContactTime = (int)journalSpeedTest.ContactTime
                                });
                            }
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Returns two chart points from the first Basic result, whatever the condition: Distance 1
        /// with acceleration power and Distance 2 with deceleration power. The list is empty when
        /// there is no Basic result.
        /// </summary>
        public List<SpeedTestDataContainer> GeneratePowerDataAccDec()
        {
            List<SpeedTestDataContainer> accDecPowerData = new List<SpeedTestDataContainer>();

            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();

            if (speedTestResults != null)
            {
                if (speedTestResults.Any(r => r.Basic))
                {
                    var journalSpeedTest = speedTestResults.FirstOrDefault(r => r.Basic);
                    //acceleration and decceleration curves
                    accDecPowerData.Add(new SpeedTestDataContainer
                    {
                        Distance = 1,
                        AccPowerPrKgBw = (decimal)journalSpeedTest.AccPowerPrKgBw,
                    });

                    accDecPowerData.Add(new SpeedTestDataContainer
                    {
                        Distance = 2,
                        DecPowerPrKgBw = (decimal)journalSpeedTest.DecPowerPrKgBw,
                    });
                }
            }

            return accDecPowerData;
        }

        /// <summary>
        /// Reports, from the constructor's settings alone, whether a force-velocity profile can be
        /// computed. Lfv, Res and Ovr need a total distance of at least 30. Sst needs a five- or
        /// six-gate start mode with at least that many gates, so Flying6 with 5 gates gives false
        /// and Flying5 with 6 gives true.
        /// </summary>
        public bool CanCalculate()
        {
            bool canCalculate = false;

            if (_condition == TestConditionCode.Lfv || _condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                if (_totalDistance >= 30)
                {
                    canCalculate = true;
                }
            }
            else if (_condition == TestConditionCode.Sst)
            {
                // Start modes not listed fall through the switch and leave the result false,
                // whatever the gate count.
                switch (_startMode)
                {
                    case StartModes.Flying6:
                    case StartModes.Synchronized6:
                        if (_gates >= 6)
                        {
                            canCalculate = true;
                        }
                        break;
                    case StartModes.Flying5:
                    case StartModes.Synchronized5:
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
        /// Refreshes the shared point-list fields from the test's data and reports whether a
        /// force-velocity calculation may proceed. canCalculate is false only when the test does
        /// not support force-velocity, and then the fields are left as they were.
        /// </summary>
        private void GetDataList(ref bool canCalculate)
        {
            if (!_speedTest.CanForceVelocity())
            {
                canCalculate = false;
                return;
            }
            else
            {
                canCalculate = true;
            }

            // This Basic list is replaced for Sst and not read by the other branches.
            var speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList();
            if (_condition == TestConditionCode.Lfv)
            {
                // Lfv points use the raw integer columns: time from column 0 and distance from
                // column 1, without dividing by 1000. Velocity comes from column 2, and _maxVel is
                // the largest column 2 value. Max throws on an empty sample list.
                List<object[]> velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int) MseId.VelocitySmoothed && t.TemplateUnit.IsPrimary).RawData
                                                   .OrderBy(t => t.Key).Select(t => t.Value).ToList();
                _timeDistList = velData.Select(i => new Point((int)i[0], (int)i[1])).ToList();
                _timeVelList = velData.Select(i => new Point((int) i[0], (float) i[2])).ToList();
                _maxVel = velData.Max(t => (float)t[2]);
            }
            else if (_condition == TestConditionCode.Res || _condition == TestConditionCode.Ovr)
            {
                // Res and Ovr turn column 0 into seconds by dividing by 1000f, so 2500 becomes 2.5. Each
                // time is paired with distance from column 3 and with velocity from column 1.
                List<object[]> velData = _speedTest.Data.First(t => t.TemplateUnit.UnitTypeMseId == (int)MseId.Control && t.TemplateUnit.IsPrimary).RawData
                                                   .OrderBy(t => t.Key).Select(t => t.Value).ToList();
                _timeDistList = velData.Select(i => new Point((int) i[0] / 1000f, (float) i[3])).ToList();
                _timeVelList = velData.Select(i => new Point((int) i[0] / 1000f, (float) i[1])).ToList();
                // The maximum is taken from column 8 first. Only when that maximum is exactly 0
                // does column 1 supply it instead.
                _maxVel = velData.Max(t => (float) t[8]);
                if (_maxVel == 0)
                    _maxVel = velData.Max(t => (float) t[1]);
            }
            else if (_condition == TestConditionCode.Sst)
            {
                speedTestResults = _speedTest.Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
                if (canCalculate)
                {
                    // Sst points are ordered by RunTime and pair each interval's run time with
                    // its distance. These are the gate splits that ForceVelocitySprint receives
                    // together with the total distance.
                    _timeDistList = speedTestResults.OrderBy(t => t.RunTime).Select(t => new Point(t.RunTime, t.Distance)).ToList();
                }
            }
        }
    }
}
