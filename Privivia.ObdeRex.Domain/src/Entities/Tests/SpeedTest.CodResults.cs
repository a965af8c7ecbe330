/*
 * Turns recorded change-of-direction motion data into SpeedTestResult entries and attaches ground
 * contact times to them. CalculateCodResult handles the buffered data of one run, and
 * CalculateCodResults walks a list of segments, running one calculation per segment. Both pass
 * through UnifyCodData, which builds a timestamp-ordered list, and both hand the numbers to
 * AccelerationDecelerationCalc. Results go to Results in live sessions and to _recalculatedResults when
 * Offline, and the first stored result fixes TimestampOffset so later start and end values are
 * relative to it. Contact times come from trigger entries coded 1 and 0, matched to a result whose
 * End lies within a time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using MoreLinq.Extensions;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class SpeedTest : TestBase
{
    #region COD Calc

    /// <summary>
    /// Calculates one run from the buffered data in _codCalculationData and returns true only when
    /// a result was added.
    /// </summary>
    private bool CalculateCodResult(DynaDirection direction)
    {
        var ret = false;

        // With no arguments, UnifyCodData reuses whatever was last stored in _codCalculationData,
        // so this depends on that field having been filled beforehand.
        this._motionDataBuffer = this.UnifyCodData();
        if (!this._motionDataBuffer.Any()) return false;

        IoC.Get<ILogger>()
            .Info("---- CALCULATING COD ----");

        // Index 1 of each sample is logged as distance and index 2 as velocity; this same layout
        // is what the loggers below print.
        IoC.Get<ILogger>()
            .Info($"Min dist: {_motionDataBuffer.Min(a => (double) a.Value[1])} | " +
                $"Max dist: {_motionDataBuffer.Max(a => (double) a.Value[1])}");

        IoC.Get<ILogger>()
            .Info($"Vel Start: {_motionDataBuffer.First().Value[2]} | " +
                $"Vel Last: {_motionDataBuffer.Last().Value[2]}");

        // calculate accDec

        var externalForce = 0d;

        // Outwards runs use the resistance force as it is and Towards runs use the negated
        // assistance force; any other direction leaves the external force at 0.
        if (direction == DynaDirection.Outwards)
            externalForce = this._resistanceForce;
        else if (direction == DynaDirection.Towards) externalForce = this._assistanceForce * -1;

        var calc = new AccelerationDecelerationCalc();
        var mod = new CalcDataContainer
        {
            MotionDataList = this._motionDataBuffer.ToList(),
            SensorTechnology = this._laserIsPrimary ? SensorTechnology.Laser : SensorTechnology.Camera,
            TestCondition = this._conditionId,
            PersonBodyWeight = UsedWeight,
            PersonHeight = UsedHeight,
            MaxVelOn20M = PersonVelOn20M,
            ExternalForce = externalForce,
            SingleCycleCodTest = this._singleCodCycle
        };

        // A false return from CalculateAda leads into the result branch, and a true return goes to
        // the else branch, which logs calc.ErrorMessage.
        if (!calc.CalculateAda(mod))
        {
            // Define TimestampOffset

            if (!Offline)
            {
                // The first result of a session sets the offset from the calculator's start
                // timestamp and starts at 0; for example, with an offset of 12000 and samples from
                // 15500 to 17300, a later run gets Start 3500 and End 5300.
                if (!this.Results.Any())
                {
                    this.TimestampOffset = calc.TimeStampAtStart;
                    this._start = 0;
                }
                else
                {
                    this._start = this._motionDataBuffer.First().Key -
                                  this.TimestampOffset;
                }
            }
            else
            {
                if (!this._recalculatedResults.Any())
                {
                    // The offset assignment is wrapped in CanChangeOffset true then false, so the
                    // flag is raised only for this one assignment.
                    this.CanChangeOffset = true;
                    this.TimestampOffset = calc.TimeStampAtStart;
                    this.CanChangeOffset = false;
                    this._start = 0;
                }
                else
                {
                    this._start = this._motionDataBuffer.First().Key -
                                  this.TimestampOffset;
                }
            }

            // End always uses the last buffered timestamp, so it is relative to the same offset as
            // Start.
            this._end = this._motionDataBuffer.Last().Key - this.TimestampOffset;

            IoC.Get<ILogger>()
                .Info("------ Timestamp -----------");
            // Every timestamp, distance and velocity is written to the log, one line per sample
            // per list.
            foreach (var key in this._motionDataBuffer)
                IoC.Get<ILogger>()
                    .Info($"{key.Key}");

            IoC.Get<ILogger>()
                .Info("------ Distance -----------");
            foreach (var dist in this._motionDataBuffer)
                IoC.Get<ILogger>()
                    .Info($"{dist.Value[1]}");

            IoC.Get<ILogger>()
                .Info("------ Velocity -----------");
            foreach (var vel in this._motionDataBuffer)
                IoC.Get<ILogger>()
                    .Info($"{vel.Value[2]}");

            // The stored load converts the Newton property to kilograms by dividing by standard
            // gravity, so 98.0665 N becomes 10 kg, and it is negative for Towards runs.
            var forceKg = 0f;

            if (direction == DynaDirection.Outwards)
            {
                if (double.TryParse(GetProperty("OutwardsForce"), out var newtonForce))
                    forceKg = (float) (newtonForce / 9.806650161743164);
            }
            else if (direction == DynaDirection.Towards)
            {
                if (double.TryParse(GetProperty("TowardsForce"), out var newtonForce))
                    forceKg = (float) (newtonForce / 9.806650161743164) * -1;
            }

            // Every NaN metric from the calculator is stored as 0, while RunTime is copied without
            // that check.
            this._result = new SpeedTestResult(this)
            {
                Start = this._start,
                End = this._end,
                Basic = true,
                IntervalResult = true,
                Distance = mod.RunDistance.ToSingle(),
                TimestampOffset = TimestampOffset,
                ExternalLoad = forceKg,
                AccPowerPrKgBw = float.IsNaN(calc.AccPowerPrKgBw)
                    ? 0
                    : calc.AccPowerPrKgBw,
                DecPowerPrKgBw = float.IsNaN(calc.DecPowerPrKgBw)
                    ? 0
                    : calc.DecPowerPrKgBw,
                DecAccIndex = float.IsNaN(calc.DecAccPowerIndex)
                    ? 0
                    : calc.DecAccPowerIndex,
                PeakVelocity = float.IsNaN(calc.PeakVelocity)
                    ? 0
                    : calc.PeakVelocity,
                DecForcePrKgBw = float.IsNaN(calc.DecForcePrKgBw)
                    ? 0
                    : calc.DecForcePrKgBw,
                DecImpulsePrKgBw = float.IsNaN(calc.DecMomentImpulsePrKgBw)
                    ? 0
                    : calc.DecMomentImpulsePrKgBw,
                AvgDeceleration = float.IsNaN(calc.AvgDeceleration)
                    ? 0
                    : calc.AvgDeceleration,
                EarlyDeceleration = float.IsNaN(calc.EarlyDeceleration)
                    ? 0
                    : calc.EarlyDeceleration,
                LateDeceleration = float.IsNaN(calc.LateDeceleration)
                    ? 0
                    : calc.LateDeceleration,
                DecelerationRatio = float.IsNaN(calc.DecelerationRatio)
                    ? 0
                    : calc.DecelerationRatio,
                DecelAccelRatio = float.IsNaN(calc.DecelAccelRatio)
                    ? 0
                    : calc.DecelAccelRatio,
                DistanceToStop = float.IsNaN(calc.DistanceToStop)
                    ? 0
                    : calc.DistanceToStop,
                TimeToStop = float.IsNaN(calc.TimeToStop)
                    ? 0
                    : calc.TimeToStop,
                RunTime = calc.SprintTime
            };

            if (!Offline)
            {
                // TestNumber is the list count after adding, so numbering starts at 1 for each
                // list.
                this.Results.Add(this._result);
                this._result.TestNumber = this.Results.Count;
            }
            else
            {
                this._recalculatedResults.Add(this._result);
                this._result.TestNumber = this._recalculatedResults.Count;
            }

            // Applies a contact time that CalculateCodTc parked in _codTcRecord before this result
            // existed.
            this.CheckCodResultsTc(this._result);
            ret = true;

            IoC.Get<ILogger>()
                .Info("COD Result calculated successfully.");
        }
        else
        {
            IoC.Get<ILogger>()
                .Info("COD Result calculation skipped.");

            IoC.Get<ILogger>()
                .Info("COD Calc Error: " + calc.ErrorMessage);
        }

        return ret;
    }

    /// <summary>
    /// Calculates one result per entry in _codSegmentsCollection and returns true if at least one
    /// segment produced a result.
    /// </summary>
    private bool CalculateCodResults()
    {
        var ret = false;

        if (this._codSegmentsCollection is null || !this._codSegmentsCollection.Any()) return false;

        if (this._codAllDataCollection is null || !this._codAllDataCollection.Any()) return false;

        // Samples earlier than the first segment's start are dropped, and UnifyCodData also writes
        // this trimmed data back to _codCalculationData.
        this._motionDataBuffer = this.UnifyCodData(this._codAllDataCollection,
            this._codSegmentsCollection[0].start);

        // Unlike the single-run path, ExternalForce is not set here.
        var generalCalc = new CalcDataContainer
        {
            MotionDataList = this._motionDataBuffer.ToList(),
            SensorTechnology = this._laserIsPrimary ? SensorTechnology.Laser : SensorTechnology.Camera,
            TestCondition = this._conditionId,
            PersonBodyWeight = UsedWeight,
            PersonHeight = UsedHeight,
            MaxVelOn20M = PersonVelOn20M,
            SingleCycleCodTest = this._singleCodCycle
        };
        var calc = new AccelerationDecelerationCalc();
        // As with CalculateAda, a false return from PrepareCodCalculationData is the path that
        // goes on to calculate.
        if (!calc.PrepareCodCalculationData(generalCalc))
        {
            // calculate accDec

            foreach (var segment in this._codSegmentsCollection)
            {
                // Each segment works on a clone of the prepared container, so truncating one
                // segment leaves the others' data intact; the third value is -1 for Towards and 1
                // otherwise.
                var mod = generalCalc.Clone();
                mod.TruncateCodData((segment.start, segment.end,
                    segment.direction == DynaDirection.Towards ? -1 : 1));

                // A fresh calculator per segment keeps the values of the previous segment out of
                // this result.
                calc = new AccelerationDecelerationCalc();
                if (!calc.CalculateCodResult(mod))
                {
                    // Define TimestampOffset

                    if (!Offline)
                    {
                        if (!Results.Any())
                        {
                            this.TimestampOffset = calc.TimeStampAtStart;
                            this._start = 0;
                        }
                        else
                        {
                            // Start and end come from the truncated segment's own timestamps
                            // rather than the unified buffer.
                            this._start = mod.TimestampList.Min() - this.TimestampOffset;
                        }
                    }
                    else
                    {
                        if (!this._recalculatedResults.Any())
                        {
                            this.CanChangeOffset = true;
                            this.TimestampOffset = calc.TimeStampAtStart;
                            this.CanChangeOffset = false;
                            this._start = 0;
                        }
                        else
                        {
                            this._start = mod.TimestampList.Min() - this.TimestampOffset;
                        }
                    }

                    this._end = mod.TimestampList.Max() - this.TimestampOffset;

                    // The load is converted from Newtons to kilograms in the same way as in
                    // CalculateCodResult; a direction other than the two cases keeps 0.
                    var forceKg = 0f;

                    switch (segment.direction)
                    {
                        case DynaDirection.Outwards:
                        {
                            if (double.TryParse(GetProperty("OutwardsForce"), out var newtonForce))
                                forceKg = (float)(newtonForce / 9.806650161743164);
                            break;
                        }
                        case DynaDirection.Towards:
                        {
                            if (double.TryParse(GetProperty("TowardsForce"), out var newtonForce))
                                forceKg = (float)(newtonForce / 9.806650161743164) * -1;
                            break;
                        }
                    }

                    this._result = new SpeedTestResult(this)
                    {
                        Start = this._start,
                        End = this._end,
                        Basic = true,
                        IntervalResult = true,
                        Distance = mod.RunDistance.ToSingle(),
                        TimestampOffset = TimestampOffset,
                        ExternalLoad = forceKg,
                        AccPowerPrKgBw = float.IsNaN(calc.AccPowerPrKgBw)
                            ? 0
                            : calc.AccPowerPrKgBw,
                        DecPowerPrKgBw = float.IsNaN(calc.DecPowerPrKgBw)
                            ? 0
                            : calc.DecPowerPrKgBw,
                        DecAccIndex = float.IsNaN(calc.DecAccPowerIndex)
                            ? 0
                            : calc.DecAccPowerIndex,
                        PeakVelocity = float.IsNaN(calc.PeakVelocity)
                            ? 0
                            : calc.PeakVelocity,
                        DecForcePrKgBw = float.IsNaN(calc.DecForcePrKgBw)
                            ? 0
                            : calc.DecForcePrKgBw,
                        DecImpulsePrKgBw = float.IsNaN(calc.DecMomentImpulsePrKgBw)
                            ? 0
                            : calc.DecMomentImpulsePrKgBw,
                        AvgDeceleration = float.IsNaN(calc.AvgDeceleration)
                            ? 0
                            : calc.AvgDeceleration,
                        EarlyDeceleration = float.IsNaN(calc.EarlyDeceleration)
                            ? 0
                            : calc.EarlyDeceleration,
                        LateDeceleration = float.IsNaN(calc.LateDeceleration)
                            ? 0
                            : calc.LateDeceleration,
                        DecelerationRatio = float.IsNaN(calc.DecelerationRatio)
                            ? 0
                            : calc.DecelerationRatio,
                        DecelAccelRatio = float.IsNaN(calc.DecelAccelRatio)
                            ? 0
                            : calc.DecelAccelRatio,
                        DistanceToStop = float.IsNaN(calc.DistanceToStop)
                            ? 0
                            : calc.DistanceToStop,
                        TimeToStop = float.IsNaN(calc.TimeToStop)
                            ? 0
                            : calc.TimeToStop,
                        RunTime = calc.SprintTime
                    };

                    // Pending contact-time records are not checked on this path.
                    if (!Offline)
                    {
                        this.Results.Add(this._result);
                        this._result.TestNumber = this.Results.Count;
                    }
                    else
                    {
                        this._recalculatedResults.Add(this._result);
                        this._result.TestNumber = this._recalculatedResults.Count;
                    }

                    ret = true;

                    IoC.Get<ILogger>()
                        .Info("COD Result calculated successfully.");
                }
                else
                {
                    IoC.Get<ILogger>()
                        .Info("COD Result calculation skipped.");

                    IoC.Get<ILogger>()
                        .Info("COD Calc Error: " + calc.ErrorMessage);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Gives result the parked contact time when the record's relative time is within 1000 of
    /// result.End; for example, record time 16200 with offset 12000 gives 4200, and an End of 5000
    /// differs by 800, so it matches.
    /// </summary>
    private void CheckCodResultsTc(SpeedTestResult result)
    {
        if (this._codTcRecord.IsDefault()) return;

        if (result is null) return;

        if (Math.Abs(this._codTcRecord.time - this.TimestampOffset - result.End) < 1000)
            result.ContactTime = this._codTcRecord.tc;

        // The record is cleared whether it matched or not, so a parked contact time is offered to
        // only one result.
        this._codTcRecord = default;
    }

    /// <summary>
    /// Derives a contact time from the trigger list and assigns it to the latest result, or parks
    /// it in _codTcRecord for CheckCodResultsTc.
    /// </summary>
    private bool CalculateCodTc()
    {
        var ret = false;

        if (!this._codTriggerDataList.Any() || this._codTriggerDataList.Count < 2) return ret;
        if (!this._codTriggerDataList.Any(a => a.code == 1) || !this._codTriggerDataList.Any(a => a.code == 0)) return ret;

        // The contact runs from the earliest code 1 entry to the latest code 0 entry; for example,
        // 16000 and 16250 give 250.
        var first = this._codTriggerDataList.Where(a => a.code == 1).Min(a =>
            a.time);
        var last = this._codTriggerDataList.Where(a => a.code == 0).Max(a =>
            a.time);
        var tc = last - first;

        // Spans of 100 or less are rejected and the triggers are kept for a later call.
        if (tc <= 100) return ret;

        SpeedTestResult speedResult = null;
        if (!Offline)
        {
            if (this.Results.Any()) speedResult = this.Results.Cast<SpeedTestResult>().LastOrDefault();
        }
        else
        {
            if (this._recalculatedResults.Any()) speedResult = this._recalculatedResults.Cast<SpeedTestResult>().LastOrDefault();
        }

        // check if the last result time is nearly equal to the first contact time

        var clearCollection = true;
        var newCollection = new List<(int time, byte code)>();
        if (speedResult != null)
        {
            // the time should be nearly equal

            if (Math.Abs(first - this.TimestampOffset - speedResult.End) < 1000)
            {
                speedResult.ContactTime = tc;
                ret = true;
            }
            else
            {
                // When no match is found, the triggers within 1000 of the last result's absolute
                // end are kept and the rest are dropped.
                this._codTcRecord = (first, tc); // remember record until result is send
                clearCollection = false;
                newCollection = this._codTriggerDataList
                    .Where(a => Math.Abs(a.time - (speedResult.End + this.TimestampOffset)) < 1000).ToList();
            }
        }

        // Without a previous result, clearCollection stays true, so every trigger is discarded.
        this._codTriggerDataList.Clear();
        if (newCollection.Any()) this._codTriggerDataList.AddRange(newCollection);

        // The result-available event is raised only in live sessions and only when the trigger
        // list was fully cleared.
        if (!this.Offline & clearCollection)
        {
            OnResultDataAvailable();
        }

        return ret;
    }

    /// <summary>
    /// Reassigns contact times to every stored result from the current trigger list, without
    /// clearing the list.
    /// </summary>
    private void AddTcToResults()
    {
        if (!this._codTriggerDataList.Any() || this._codTriggerDataList.Count < 2) return;

        var tempScrList = new List<SpeedTestResult>();

        if (!this.Offline)
        {
            if (!this.Results.Any()) return;

            tempScrList.AddRange(this.Results.Cast<SpeedTestResult>());
        }

        if (this.Offline)
        {
            if (!this._recalculatedResults.Any()) return;

            tempScrList.AddRange(this._recalculatedResults.Cast<SpeedTestResult>());
        }

        foreach (var sprintResult in tempScrList)
        {
            var timestampOffset = TimestampOffset;
            // Result ends are relative to TimestampOffset while trigger times are absolute, so the
            // offset is added back before comparing.
            var rEnd = sprintResult.End + timestampOffset;

            // look for 1 value preceding rEnd where code is 1
            var startingValue = this._codTriggerDataList
                .Where(a => a.time <= rEnd && a.code == 1 && rEnd - a.time < 1000)
                .Minima(a => a.time).FirstOrDefault();

            // look for 1 value following rEnd where code is 0
            var endingValue = this._codTriggerDataList
                .Where(a => a.code == 0 && a.time > rEnd && a.time - rEnd < 500)
                .Maxima(a => a.time).FirstOrDefault();

            // A result is updated only when both a start and an end trigger were found and the
            // span is at least 100.
            if (!startingValue.IsDefault() && !endingValue.IsDefault())
            {
                var tc = endingValue.time - startingValue.time;
                if (tc >= 100) sprintResult.ContactTime = tc;
            }
        }
    }

    /// <summary>
    /// Builds a timestamp-ordered list from raw rows whose index 0 holds an int timestamp,
    /// optionally limited to the inclusive range from rangeStart to rangeEnd.
    /// </summary>
    private List<KeyValuePair<int, object[]>> UnifyCodData(IEnumerable<object[]> dataCollection = null,
        int? rangeStart = null,
        int? rangeEnd = null)
    {
        var ret = new List<KeyValuePair<int, object[]>>();

        // A null or empty argument falls back to the stored _codCalculationData, and an empty
        // store yields an empty list; a non-empty argument replaces the store.
        if (dataCollection is null || !dataCollection.Any())
        {
            if (!this._codCalculationData.Any()) return ret;
        }
        else
        {
            this._codCalculationData = dataCollection.ToList();
        }

        // Both range filters overwrite _codCalculationData, so later calls without arguments see
        // only the trimmed rows.
        if (rangeStart.HasValue)
            this._codCalculationData =
                new List<object[]>(this._codCalculationData.Where(a => (int)a[0] >= rangeStart.GetValueOrDefault()));

        if (rangeEnd.HasValue)
            this._codCalculationData =
                new List<object[]>(this._codCalculationData.Where(a => (int)a[0] <= rangeEnd.GetValueOrDefault()));

        // align results for creation of a motionDataList
        ret.AddRange(this._codCalculationData.OrderBy(a => (int)a[0]).Select(a => new KeyValuePair<int, object[]>(
            (int)a[0],
            new[] { a[0], a[1], a[2], a[3] })));

        return ret;
    }

    #endregion
}
