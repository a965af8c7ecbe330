/*
 * Sprint figures from a laser distance recording (LFV sprints and RUS run-ups). Distances come in
 * mm and times in ms. Velocity is the central difference of distance, smoothed by a centred moving
 * average over 0.1 s of samples (at least 3). The run starts at the trigger mark when one is
 * given, else at the last sample before velocity first exceeds the start threshold (0.2 m/s when
 * none is set); distance and time count from there, and with UseMaxDistance the run ends at
 * MaxDistance (m). RUS runs keep
 * the approach velocity at 0 m (take-off) and at 5, 10 and 15 m before it. Splits follow
 * DynaSpeedCalc: each metre up to 10 m, then every 5 m, likewise in yards, and the fastest flying
 * 10/20/30 m and yd. Force and power per kg come from the smoothed acceleration until
 * RecalculateSprint replaces them with the fitted sprint model from the fitted start. A run with
 * too few samples, no start or no forward movement sets CalcError; CalculateLaserData and
 * RecalculateSprint return that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Services.Calc;

[Serializable]
public class LaserCalc : CalcBase
{
    /// <summary>
    /// Fewer samples than this, or time and distance arrays that are missing or of different
    /// length, stop the calculation with CalcError before any array is filled.
    /// </summary>
    private const int MinSamples = 20;
    /// <summary>
    /// Sample times in seconds and distances in metres, converted from the ms and mm of the input;
    /// every derivative, split and flying segment below works in these units.
    /// </summary>
    private double[] _time = Array.Empty<double>();
    private double[] _dist = Array.Empty<double>();
    /// <summary>
    /// Used only for the kinetic energy of the splits, so RecalculateSprint uses the weight given
    /// to the last CalculateLaserData.
    /// </summary>
    private float _bodyWeight;

    /// <summary>
    /// Evaluate replaces both with new lists: (ms stamp, metres from start) and (ms stamp, smoothed
    /// m/s).
    /// </summary>
    public override List<Point> TimeDist { get; set; } = new();
    public override List<Point> TimeVel { get; set; } = new();

    public bool CalculateLaserData(CalcParameters parameters)
    {
        // Cleared on each call so an error from an earlier recording does not carry over; every
        // exit after this returns true on failure and false on success.
        _calcError = false;
        ErrorMessage = null;
        _bodyWeight = parameters.BodyWeight;
        if (parameters.Time == null || parameters.Distance == null ||
            parameters.Time.Length != parameters.Distance.Length || parameters.Time.Length < MinSamples)
            return Fail("Too few laser samples");

        // TimeStampAry keeps the raw ms stamps and DistanceAry the mm rounded to whole numbers,
        // while the second and metre copies below feed the calculations.
        TimeStampAry = parameters.Time.ToArray();
        DistanceAry = parameters.Distance.Select(d => (int)Math.Round(d)).ToArray();
        _time = TimeStampAry.Select(t => t / 1000.0).ToArray();
        _dist = parameters.Distance.Select(d => d / 1000.0).ToArray();
        DistanceAryD = _dist.ToArray();

        var n = _time.Length;
        var raw = new double[n];
        // Central difference over the two neighbours, one-sided at both ends; two samples with the
        // same time give 0 instead of a division by zero.
        for (var i = 0; i < n; i++)
        {
            int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, n - 1);
            raw[i] = _time[b] > _time[a] ? (_dist[b] - _dist[a]) / (_time[b] - _time[a]) : 0;
        }
        VelocityUnFilteredAry = raw.Select(v => (float)v).ToArray();
        // The window is the number of samples in 0.1 s: 1001 samples over 2 s give 0.1 × 1000 / 2
        // = 50; anything below 3 is raised to 3.
        var smooth = Smooth(raw, Math.Max(3, (int)Math.Round(0.1 * (n - 1) / (_time[n - 1] - _time[0]))));
        VelocityFilteredAry = smooth.Select(v => (float)v).ToArray();
        AccelerationAry = new double[n];
        for (var i = 0; i < n; i++)
        {
            int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, n - 1);
            // The same central difference taken on the smoothed velocity, so acceleration carries
            // that smoothing too.
            AccelerationAry[i] = _time[b] > _time[a] ? (smooth[b] - smooth[a]) / (_time[b] - _time[a]) : 0;
        }

        var startIndex = -1;
        // A trigger mark wins: the start is the first sample at or after it, and when no sample
        // reaches the mark the threshold search below runs instead.
        if (parameters.TriggerStart > 0)
            startIndex = Array.FindIndex(TimeStampAry, t => t >= parameters.TriggerStart);
        if (startIndex < 0)
        {
            var threshold = parameters.SprintStartThreshold > 0 ? parameters.SprintStartThreshold : 0.2;
            var moving = Array.FindIndex(smooth, v => v > threshold);
            // Steps back one sample so the run starts just before movement: smoothed velocities
            // 0.05, 0.1, 0.3 with threshold 0.2 give moving 2 and start 1; movement from the first
            // sample starts at 0, and velocity that never passes the threshold fails.
            startIndex = moving > 0 ? moving - 1 : moving;
        }
        if (startIndex < 0)
            return Fail("No sprint start found");

        // RUS keeps the velocity where the approach passes 0 and 5, 10 and 15 m before it.
        VelocityAtTakeOff = VelocityAtDistance(0);
        VelocityAtMinus5M = VelocityAtDistance(-5);
        VelocityAtMinus10M = VelocityAtDistance(-10);
        VelocityAtMinus15M = VelocityAtDistance(-15);

        // The measured path: force per kg is the smoothed acceleration and velocity is the
        // smoothed velocity.
        return Evaluate(startIndex, i => (float)AccelerationAry[i], i => (float)smooth[i]);
    }

    /// <summary>
    /// Works on the arrays of the last CalculateLaserData, so that call must come first; the
    /// returned flag is true on failure, as it is there.
    /// </summary>
    public bool RecalculateSprint(int timeStampAtStart, float maxV, float tau)
    {
        if (TimeStampAry == null || !TimeStampAry.Any() || maxV <= 0 || tau <= 0)
            return Fail("No sprint model to recalculate with");
        var startIndex = Array.FindIndex(TimeStampAry, t => t >= timeStampAtStart);
        if (startIndex < 0)
            return Fail("Fitted start lies after the recording");
        _calcError = false;
        TimeStampAtStart = timeStampAtStart;
        // Model time in seconds from the fitted start; Evaluate asks only for samples from the
        // start on, so it is never negative.
        double ModelT(int i) => (TimeStampAry[i] - timeStampAtStart) / 1000.0;
        // Sprint model v = maxV(1 − e^(−t/τ)) and its derivative a = maxV/τ · e^(−t/τ): with maxV
        // 10 m/s and τ 1 s, at t = 1 s v ≈ 6.32 m/s and a ≈ 3.68 m/s².
        return Evaluate(startIndex,
            i => (float)(maxV / tau * Math.Exp(-ModelT(i) / tau)),
            i => (float)(maxV * (1 - Math.Exp(-ModelT(i) / tau))));
    }

    /// <summary> (timestamp, distance in mm) of every sample from the start on. </summary>
    public List<(int, float)> GetResultCollection()
    {
        // Falls back to the first sample when no stamp reaches TimeStampAtStart, and yields an
        // empty list when no recording is set.
        var start = Math.Max(Array.FindIndex(TimeStampAry ?? Array.Empty<int>(), t => t >= TimeStampAtStart), 0);
        var list = new List<(int, float)>();
        for (var i = start; i < (TimeStampAry?.Length ?? 0); i++)
            list.Add((TimeStampAry[i], DistanceAry[i]));
        return list;
    }

    /// <summary>
    /// Each tuple holds the mark, split time (s), velocity (m/s), kinetic energy (J) and energy per
    /// kg; before any calculation the arrays are null and the base result is returned.
    /// </summary>
    public override List<(double, double, double, double, double)> GetIntervalsDataInM() =>
        IntervalsMeter?.Select((m, i) => ((double)m, (double)TimeAt5mIntervals[i], (double)VelocityAt5mIntervals[i],
            (double)EnergyAt5mIntervals[i], (double)EnergyBwAt5mIntervals[i])).ToList() ?? base.GetIntervalsDataInM();

    public override List<(double, double, double, double, double)> GetIntervalsDataInYd() =>
        IntervalsYard?.Select((y, i) => ((double)y, (double)TimeAt5YdIntervals[i], (double)VelocityAt5YdIntervals[i],
            (double)EnergyAt5YdIntervals[i], (double)EnergyBwAt5YdIntervals[i])).ToList() ?? base.GetIntervalsDataInYd();

    /// <summary>
    /// Fills everything measured from the start: arrays of force, power and model velocity, the
    /// time-distance and time-velocity points, peaks, splits and flying segments.
    /// </summary>
    private bool Evaluate(int startIndex, Func<int, float> acceleration, Func<int, float> velocity)
    {
        TimeStampAtStart = TimeStampAry[startIndex];
        var endIndex = _time.Length - 1;
        var startDist = _dist[startIndex];
        if (UseMaxDistance && MaxDistance > 0)
        {
            // The end is the first sample whose distance from the start reaches MaxDistance; when
            // none does, the run ends at the last sample.
            var end = Array.FindIndex(_dist, startIndex, d => d - startDist >= MaxDistance);
            if (end > 0)
                endIndex = end;
        }
        // At least three samples and a gain in distance are needed for the peak, split and flying
        // figures.
        if (endIndex - startIndex < 2 || _dist[endIndex] <= startDist)
            return Fail("No forward movement after the start");

        // The force, power and model velocity arrays run from the start to the end of the
        // recording, index 0 being the start sample, while the points and the figures below stop
        // at endIndex.
        var count = _time.Length - startIndex;
        ForcePrKgBwAry = new float[count];
        PowerPrKgBwAry = new float[count];
        VelocityFVFilteredAry = new float[count];
        TimeDist = new List<Point>();
        TimeVel = new List<Point>();
        for (var i = startIndex; i < _time.Length; i++)
        {
            var v = velocity(i);
            ForcePrKgBwAry[i - startIndex] = acceleration(i);
            PowerPrKgBwAry[i - startIndex] = acceleration(i) * v;
            VelocityFVFilteredAry[i - startIndex] = v;
            if (i <= endIndex)
            {
                TimeDist.Add(new Point(TimeStampAry[i], _dist[i] - startDist));
                // The plotted velocity stays the measured smoothed one even after
                // RecalculateSprint; only the three per-sample arrays above take the model.
                TimeVel.Add(new Point(TimeStampAry[i], VelocityFilteredAry[i]));
            }
        }

        var run = Enumerable.Range(startIndex, endIndex - startIndex + 1).ToList();
        // OrderByDescending is stable, so equal peak velocities resolve to the earliest sample.
        var peak = run.OrderByDescending(i => VelocityFilteredAry[i]).First();
        PeakVelocity = VelocityFilteredAry[peak];
        TimeToPeakvelocity = (float)(_time[peak] - _time[startIndex]);
        DistanceToPeakvelocity = (float)(_dist[peak] - startDist);
        // Indices are shifted by startIndex because the per-sample arrays begin at the start
        // sample.
        PeakForcePrKgBw = run.Max(i => ForcePrKgBwAry[i - startIndex]);
        PeakPowerPrKgBw = run.Max(i => PowerPrKgBwAry[i - startIndex]);
        AveragePowerPrKgBw = run.Average(i => PowerPrKgBwAry[i - startIndex]);
        SprintTime = _time[endIndex] - _time[startIndex];

        (IntervalsMeter, TimeAt5mIntervals, VelocityAt5mIntervals, EnergyAt5mIntervals, EnergyBwAt5mIntervals) =
            Splits(startIndex, endIndex, 1.0, 1.0);
        (IntervalsYard, TimeAt5YdIntervals, VelocityAt5YdIntervals, EnergyAt5YdIntervals, EnergyBwAt5YdIntervals) =
            Splits(startIndex, endIndex, 0.9144, 1 / 0.9144);
        // One mark per whole metre of the run: a run of 23.4 m gives marks 1 to 23, each timed at
        // the first sample at or past it.
        var metres = Enumerable.Range(1, (int)Math.Floor(_dist[endIndex] - startDist)).ToArray();
        TimeAt1mIntervals = metres.Select(m => (float)(_time[IndexAt(startIndex, endIndex, startDist + m)] - _time[startIndex])).ToArray();
        VelocityAt1mIntervals = metres.Select(m => VelocityFilteredAry[IndexAt(startIndex, endIndex, startDist + m)]).ToArray();

        (Fly10mTime, Fly10mVel, TimeStampAtStartFly10m, TimeStampAtEndFly10m, Fly10mStartPos) = Fly(startIndex, endIndex, 10);
        (Fly20mTime, Fly20mVel, TimeStampAtStartFly20m, TimeStampAtEndFly20m, Fly20mStartPos) = Fly(startIndex, endIndex, 20);
        (Fly30mTime, Fly30mVel, TimeStampAtStartFly30m, TimeStampAtEndFly30m, Fly30mStartPos) = Fly(startIndex, endIndex, 30);
        (Fly10YdTime, Fly10YdVel, TimeStampAtStartFly10Yd, TimeStampAtEndFly10Yd, Fly10YdStartPos) = Fly(startIndex, endIndex, 9.144);
        (Fly20YdTime, Fly20YdVel, TimeStampAtStartFly20Yd, TimeStampAtEndFly20Yd, Fly20YdStartPos) = Fly(startIndex, endIndex, 18.288);
        (Fly30YdTime, Fly30YdVel, TimeStampAtStartFly30Yd, TimeStampAtEndFly30Yd, Fly30YdStartPos) = Fly(startIndex, endIndex, 27.432);
        return _calcError;
    }

    private (int[], float[], float[], float[], float[]) Splits(int startIndex, int endIndex, double unit, double perMetre)
    {
        var marks = new List<int>();
        // Steps of 1 up to 10, then 5: a 23.4 m run gives metre marks 1–10, 15, 20 and, as 25.6
        // yd, yard marks 1–10, 15, 20, 25; the 1e-9 lets a mark landing exactly on the end count.
        for (var mark = 1; mark * unit <= _dist[endIndex] - _dist[startIndex] + 1e-9; mark += mark < 10 ? 1 : 5)
            marks.Add(mark);
        var idx = marks.Select(m => IndexAt(startIndex, endIndex, _dist[startIndex] + m * unit)).ToArray();
        var vel = idx.Select(i => VelocityFilteredAry[i]).ToArray();
        return (marks.ToArray(),
            idx.Select(i => (float)(_time[i] - _time[startIndex])).ToArray(),
            vel,
            vel.Select(v => 0.5f * _bodyWeight * v * v).ToArray(),
            vel.Select(v => 0.5f * v * v).ToArray());
    }

    private (float, float, int, int, float) Fly(int startIndex, int endIndex, double length)
    {
        (float time, float vel, int from, int to, float pos) best = (0f, 0f, 0, 0, 0f);
        // j is kept from one start to the next, so the scan is linear; this holds while distance
        // does not fall, as a later start then needs an end no earlier.
        var j = startIndex;
        for (var i = startIndex; i <= endIndex; i++)
        {
            while (j <= endIndex && _dist[j] - _dist[i] < length)
                j++;
            // Once no sample lies a full length ahead of this start, no later start can find one,
            // so the search stops.
            if (j > endIndex)
                break;
            var time = (float)(_time[j] - _time[i]);
            // A time of 0 means nothing has been found yet; a run shorter than the length returns
            // all zeros.
            if (best.time == 0f || time < best.time)
                best = (time, (float)(length / time), TimeStampAry[i], TimeStampAry[j], (float)(_dist[i] - _dist[startIndex]));
        }
        return best;
    }

    private int IndexAt(int startIndex, int endIndex, double distance)
    {
        // Searches only within the run; a distance that is not reached falls back to the end
        // sample.
        var i = Array.FindIndex(_dist, startIndex, endIndex - startIndex + 1, d => d >= distance);
        return i < 0 ? endIndex : i;
    }

    private float VelocityAtDistance(double metres)
    {
        var i = Array.FindIndex(_dist, d => d >= metres);
        return i < 0 ? 0f : VelocityFilteredAry[i];
    }

    private static double[] Smooth(double[] values, int window)
    {
        var result = new double[values.Length];
        for (var i = 0; i < values.Length; i++)
        {
            // Takes window/2 samples on each side, so an even window of 50 averages 101 samples,
            // and the span shrinks at the ends to the samples that exist.
            int a = Math.Max(i - window / 2, 0), b = Math.Min(i + window / 2, values.Length - 1);
            var sum = 0.0;
            for (var k = a; k <= b; k++)
                sum += values[k];
            result[i] = sum / (b - a + 1);
        }
        return result;
    }

    /// <summary>
    /// Sets the error flag and message and returns true, so callers can pass the flag straight
    /// back.
    /// </summary>
    private bool Fail(string message)
    {
        _calcError = true;
        ErrorMessage = message;
        return true;
    }
}
