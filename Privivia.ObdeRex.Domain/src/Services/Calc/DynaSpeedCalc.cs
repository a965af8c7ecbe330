/*
 * Turns one device sprint recording into smoothed velocity, acceleration, force and power per
 * kilogram of body weight. The recording arrives as parallel arrays of time in milliseconds,
 * distance, raw velocity and device force. For Res and Ovr runs it also derives peaks, a sprint
 * start, split tables at metre and yard marks, flying 10/20/30 times and step frequency.
 * CalculateSprint does everything in one pass and overwrites the properties left by the previous
 * call. GetIntervalsDataInM and GetIntervalsDataInYd only repackage the split arrays
 * CalculateSprint filled, so they return real rows only after a successful Res or Ovr calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Castle.Core.Logging;
using Caliburn.Micro;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using MathNet.Numerics.IntegralTransforms;
using Vector = Dew.Math.Vector;
using Complex = System.Numerics.Complex;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    /// <summary>
    /// Holds the results of the most recent CalculateSprint call as settable properties, so a
    /// caller reads them straight after the call.
    /// </summary>
    [System.Serializable]
    public class DynaSpeedCalc : CalcBase
    {
        /// <summary>
        /// When true, CalculateSprint leaves TimeDist and TimeVel empty instead of filling them
        /// from the sprint start onward.
        /// </summary>
        private bool _DynaspeedRecalcFlag = false;
        /// <summary>
        /// Per-sample result arrays, each exactly as long as the input time array. All are
        /// reallocated on every call; the peak and split search later zeroes the velocity, force
        /// and power entries before the start.
        /// </summary>
        public override float[] ForcePrKgBwAry { get; set; }
        public override float[] PowerDynaAry { get; set; }
        public override float[] TotalPowerPrKgBwAry { get; set; }
        public override float[] VelocityFilteredAry { get; set; }
        public override float[] ForceDynaExpressedInKgAry { get; set; }

        /// <summary>
        /// Backed by the base field _maxDistance; CalculateSprint sets it last, from the
        /// start-relative distance array.
        /// </summary>
        public override float MaxDistance
        {
            get => _maxDistance;
            set => _maxDistance = value;
        }

        /// <summary>
        /// These scalars are reset only on the Res and Ovr path, so after any other condition they
        /// keep the values of the previous call.
        /// </summary>
        public override float PeakVelocity { get; set; }
        public override float TimeToPeakvelocity { get; set; }
        public override float DistanceToPeakvelocity { get; set; }
        public override float PeakForcePrKgBw { get; set; }
        public override float PeakPowerPrKgBw { get; set; }
        public override float AveragePowerPrKgBw { get; set; }
        public override float VelocityAtForceDrop { get; set; }
        public override float PercentAssistanceAtMaxVel { get; set; }
        /// <summary>
        /// Same millisecond clock as parameters.Time; all split and peak times are measured from
        /// this value.
        /// </summary>
        public override int TimeStampAtStart { get; set; }
        public override int StartDistanceOffset { get; set; }
       
        /// <summary>
        /// Points of (time in ms, distance from start) and (time in ms, smoothed velocity), taken
        /// from the start sample to the end of the recording.
        /// </summary>
        public override List<Point> TimeDist { get; set; }
        public override List<Point> TimeVel { get; set; }

        //Return true if error
        public bool CalculateSprint(CalcParameters parameters)
        {
            try
            {
                // Stored in the base field because both the pre-start zeroing and the start search
                // compare raw velocity against it.
                _sprintStartThreshold = parameters.SprintStartThreshold;

                int endIndex;
                // Later steps read fixed offsets such as endIndex - 100 and smooth with windows up
                // to 201 samples. Short or mismatched recordings are refused here, before any
                // array is touched.
                if (
                    parameters.Time.Length == parameters.Distance.Length &&
                    parameters.Time.Length == parameters.Velocity.Length &&
                    parameters.Time.Length == parameters.DynaForce.Length &&
                    parameters.Time.Length > 500)
                {
                    endIndex = parameters.Time.Length;
                }
                else
                {
                    _calcError = true;
                    return true;
                }

                TimeDist = new List<Point>();
                TimeVel = new List<Point>();
                // Height arrives in centimetres and is converted to metres. The coefficient
                // multiplies the squared velocity to give an air-resistance force that is added to
                // the device force below.
                var cB = GenericCalc.AerodynamicFrictionCoefficient(
                    parameters.BodyWeight, parameters.Height / 100f);
                // Cut-off index for the peak, split and flying-time scans; it stays at endIndex
                // unless the Ovr deceleration check below moves it earlier.
                int endIndexOverlapFixed = endIndex;
                // Sign applied to the device force in the force balance: added as measured for
                // every condition except Ovr, where it is negated.
                int forceDir = 1;
                if (parameters.Condition == TestConditionCode.Ovr)
                    forceDir = -1;

                //Filtrer velocity

                Vector firstPointFilteredVelocity;
                Matrix filterMatrix;
                Matrix startMatrix;

                // Each array is mirrored by 200 samples on both sides before filtering, so a
                // 201-sample window centred on the first or last real sample still sees full data.
                // Results are read back at offset 200.
                const int extensionPointsDynaVelocity = 200;

                filterMatrix = new Matrix(0, 0);
                startMatrix = new Matrix(0, 0);

                // Conditions other than Res, Ovr and Ada get only a light smooth: a 9-sample
                // Savitzky-Golay frame with a polynomial of order 4, applied in place to the
                // velocity vector.
                if (parameters.Condition != TestConditionCode.Res &&
                    parameters.Condition != TestConditionCode.Ovr &&
                    parameters.Condition != TestConditionCode.Ada)
                {
                    var filterCoefficient = new Matrix(0, 0);
                    var filterCoefficient2 = new Matrix(0, 0);
                    var savGolayBasis = new Vector(0);
                    SignalUtils.SavGolayImpulse(filterCoefficient, filterCoefficient2, 9, 4, null);

                    // SavGolayFilter writes its result into this vector, which is then copied out
                    // element by element as floats.
                    Vector velocity = (Vector) parameters.Velocity;

                    savGolayBasis.Copy(velocity);
                    SignalUtils.SavGolayFilter(velocity, filterCoefficient);

                    VelocityFilteredAry = new float[endIndex];

                    for (int i = 0; i < endIndex; i++)
                    {
                        VelocityFilteredAry[i] = (float) velocity[i];
                    }
                }
                else
                {
                    //Set velocity before start to 0
                    var velocity = parameters.Velocity;
                    float firstPoint = 0f;
                    int index = 0;
                    //Go backwards along array until above start trigger level
                    for (int i = parameters.Velocity.Length / 2; i > 0; i--)
                    {
                        if (
                            parameters.Velocity[i] <= _sprintStartThreshold
                        )
                        {
                            if (index == 0)
                            {
                                index = i;
                                firstPoint = parameters.Velocity[i];
                            }

                            velocity[i] = firstPoint - parameters.Velocity[index];

                            index++;

                            // Stops the walk before the advancing index could run past the end of
                            // the velocity array.
                            if (index >= parameters.Velocity.Length - 1)
                            {
                                break;
                            }
                        }
                    }

                    filterMatrix = new Matrix(0, 0);
                    startMatrix = new Matrix(0, 0);

                    // Two smoothing passes on the mirrored velocity: a 201-sample quadratic fit,
                    // then a 101-sample linear fit on the already smoothed result.
                    firstPointFilteredVelocity =
                        (Vector) GenericCalc.ExtendAndMirror(velocity, extensionPointsDynaVelocity);
                    // Savgolay filter the velocity

                    SignalUtils.SavGolayImpulse(filterMatrix, startMatrix, 201, 2, null);
                    SignalUtils.SavGolayFilter(firstPointFilteredVelocity, filterMatrix);

                    SignalUtils.SavGolayImpulse(filterMatrix, startMatrix, 101, 1, null);
                    SignalUtils.SavGolayFilter(firstPointFilteredVelocity, filterMatrix);

                    VelocityFilteredAry = new float[endIndex];

                    for (int i = 0; i < endIndex; i++)
                    {
                        // Skips the 200 leading mirror samples so index i lines up with the
                        // original recording again.
                        VelocityFilteredAry[i] = (float) firstPointFilteredVelocity[i + extensionPointsDynaVelocity];
                    }
                }

                //Calculate acceleration
                float[] firstPointAccelerationAry = new float[endIndex];

                // Forward difference of smoothed velocity divided by the time step converted from
                // milliseconds to seconds. Example: 5.00 to 5.02 m/s over 5 ms gives 0.02 / 0.005
                // = 4 m/s².
                for (int i = 0; i < (endIndex - 1); i++)
                {
                    firstPointAccelerationAry[i] = (VelocityFilteredAry[i + 1] - VelocityFilteredAry[i]) /
                                              ((parameters.Time[i + 1] - parameters.Time[i]) / 1000f);
                }

                // The last sample has no forward neighbour, so it repeats the previous
                // acceleration.
                firstPointAccelerationAry[firstPointAccelerationAry.Length - 1] =
                    firstPointAccelerationAry[firstPointAccelerationAry.Length - 2];

                // The same vector variable is reused to hold the mirrored acceleration, which is
                // smoothed with a 101-sample linear fit to damp the noise the difference step
                // amplifies.
                firstPointFilteredVelocity =
                    (Vector) GenericCalc.ExtendAndMirror(firstPointAccelerationAry,
                        extensionPointsDynaVelocity);

                SignalUtils.SavGolayImpulse(filterMatrix, startMatrix, 101, 1, null);
                SignalUtils.SavGolayFilter(firstPointFilteredVelocity, filterMatrix);

                // Copies back every sample except the last, which keeps the repeated unsmoothed
                // value set above.
                for (int i = 0; i < (endIndex - 1); i++)
                {
                    firstPointAccelerationAry[i] =
                        (float) firstPointFilteredVelocity[i + extensionPointsDynaVelocity];
                }

                ForcePrKgBwAry = new float[endIndex];
                PowerDynaAry = new float[endIndex];
                TotalPowerPrKgBwAry = new float[endIndex];
                ForceDynaExpressedInKgAry = new float[endIndex];
                for (int i = 0; i < endIndex; i++)
                {
                    // Force per kg = device force / body weight + drag / body weight +
                    // acceleration. Example for Res: cB 0.2, v 8 m/s gives drag 12.8; with device
                    // force 100, body weight 80 and acceleration 2, the result is 1.25 + 0.16 + 2
                    // = 3.41. Total power is then 3.41 × 8 = 27.28 W/kg.
                    float tmpForce = cB * VelocityFilteredAry[i] * VelocityFilteredAry[i];
                    ForcePrKgBwAry[i] = (forceDir * parameters.DynaForce[i] / parameters.BodyWeight) +
                                        (tmpForce / parameters.BodyWeight) + firstPointAccelerationAry[i];
                    TotalPowerPrKgBwAry[i] = ForcePrKgBwAry[i] * VelocityFilteredAry[i];
                    // Uses the device force alone, without forceDir, drag or acceleration, so it
                    // stays positive in Ovr runs too.
                    PowerDynaAry[i] = parameters.DynaForce[i] / parameters.BodyWeight * VelocityFilteredAry[i];
                    // Dividing by standard gravity expresses the device force in kilograms-force.
                    ForceDynaExpressedInKgAry[i] = (parameters.DynaForce[i] / 9.80665f);

                    //Finding index at stop before sprint decay
                    if (forceDir == -1 && (firstPointAccelerationAry[i] > 1.5 && parameters.Distance[i] > 30f) &&
                        endIndexOverlapFixed == endIndex)
                    {
                        endIndexOverlapFixed = i - 10;
                    }
                }

                // Total power is smoothed with a 201-sample quadratic fit. As with acceleration,
                // the last sample keeps its unsmoothed value.
                firstPointFilteredVelocity = (Vector) GenericCalc.ExtendAndMirror(TotalPowerPrKgBwAry,
                    extensionPointsDynaVelocity);

                SignalUtils.SavGolayImpulse(filterMatrix, startMatrix, 201, 2, null);
                SignalUtils.SavGolayFilter(firstPointFilteredVelocity, filterMatrix);

                for (int i = 0; i < (endIndex - 1); i++)
                {
                    TotalPowerPrKgBwAry[i] =
                        (float) firstPointFilteredVelocity[i + extensionPointsDynaVelocity];
                }

                // Every condition gets the per-sample arrays. Only Res and Ovr continue to peaks,
                // start detection, splits and flying times; Ada returns here despite sharing their
                // heavier filter.
                if (parameters.Condition != TestConditionCode.Res && parameters.Condition != TestConditionCode.Ovr)
                {
                    return false;
                }

                //Res and Ovr only from here
                PeakVelocity = 0;
                TimeToPeakvelocity = 0;
                DistanceToPeakvelocity = 0;
                PeakForcePrKgBw = 0;
                PeakPowerPrKgBw = 0;
                AveragePowerPrKgBw = 0;
                int peakVelocityTime = 0;
                float peakVelocityDistance = 0;
                int indexOfPeakPower = 0;
                int indexPeakVelocity = 0;

                float maxDistance = parameters.Distance[endIndex - 100];
                float dynaVelOfLastMeter = 0;
                float dynaTimeOfLastMeter = 0;
                float dynaVelOfLastYard = 0;
                float dynaTimeOfLastYard = 0;
                DistanceToPeakvelocity = 0;
                PeakVelocity = 0;

                // The peak scan excludes the last 100 samples and stops at the cut-off. Strict
                // comparisons keep the earliest sample when a maximum repeats, and peaks start at
                // 0, so an all-negative force or power trace reports 0.
                for (int i = 0; i < (endIndex - 100); i++)
                {
                    if (i >= endIndexOverlapFixed)
                    {
                        break;
                    }

                    if (VelocityFilteredAry[i] > PeakVelocity)
                    {
                        PeakVelocity = VelocityFilteredAry[i];
                        peakVelocityTime = parameters.Time[i];
                        peakVelocityDistance = parameters.Distance[i];
                        indexPeakVelocity = i;
                    }

                    if (ForcePrKgBwAry[i] > PeakForcePrKgBw)
                    {
                        PeakForcePrKgBw = ForcePrKgBwAry[i];
                    }

                    if (TotalPowerPrKgBwAry[i] > PeakPowerPrKgBw)
                    {
                        PeakPowerPrKgBw = TotalPowerPrKgBwAry[i];
                        indexOfPeakPower = i;
                    }
                }

                //Find start of sprint
                int startIndex = 0;
                // With a trigger timestamp, an exact match in the time array is used. Otherwise
                // the nearest time is taken: for times 1000, 1005 and 1010, a trigger of 1007
                // picks 1005. Differences are computed as long to avoid int overflow, and a
                // nearest time of 0 is reported as an error.
                TimeStampAtStart = parameters.Time[0];
                float startDistance = 0f;
                if (parameters.TriggerStart > 0)
                {
                    TimeStampAtStart = parameters.TriggerStart;
                    startIndex = Array.IndexOf(parameters.Time, TimeStampAtStart);
                    if (startIndex == -1)
                    {
                        var closest =
                            parameters.Time.MinBy(
                                x => Math.Abs((long) x - TimeStampAtStart));
                        if (closest == 0)
                        {
                            _calcError = true;
                            return true;
                        }

                        TimeStampAtStart = closest;
                        startIndex = Array.IndexOf(parameters.Time, closest);
                    }

                    startDistance = parameters.Distance[startIndex];
                }
                else
                {
                    // Without a trigger, the start is the last raw sample at or below the
                    // threshold before peak velocity. If none is found before index 1, startIndex
                    // and startDistance stay 0.
                    for (int i = indexPeakVelocity; i > 0; i--)
                    {
                        if (
                            parameters.Velocity[i] <= _sprintStartThreshold
                        )
                        {
                            startIndex = i;
                            TimeStampAtStart = parameters.Time[i];
                            startDistance = parameters.Distance[i];
                            break;
                        }
                    }
                }

                // Shifts the whole distance array in place so the start sample reads 0 m; all
                // later distance checks and the caller's array use these start-relative values.
                for (int i = 0; i < parameters.Distance.Length; i++)
                {
                    parameters.Distance[i] -= startDistance;
                }

                if (!_DynaspeedRecalcFlag)
                {
                    for (int i = startIndex; i < VelocityFilteredAry.Length; i++)
                    {
                        TimeDist.Add(
                            new Point(parameters.Time[i], parameters.Distance[i]));
                        TimeVel.Add(
                            new Point(parameters.Time[i], VelocityFilteredAry[i]));
                    }
                }

                // Walking back from peak velocity, the first negative smoothed velocity latches
                // the flag. From then on that sample and every earlier one has velocity, force and
                // power zeroed, so pre-start noise cannot count in averages.
                bool velocityAboveZero = false;
                for (int i = indexPeakVelocity; i >= 0; i--)
                {
                    if (VelocityFilteredAry[i] < 0 || velocityAboveZero)
                    {
                        VelocityFilteredAry[i] = 0;
                        TotalPowerPrKgBwAry[i] = 0;
                        ForcePrKgBwAry[i] = 0;

                        velocityAboveZero = true;
                    }
                }

                // Defaults to the last sample when power never falls to zero or below after its
                // peak; in that case VelocityAtForceDrop keeps its previous value.
                int velForcePowerDrop = endIndex - 1;
                for (int i = indexOfPeakPower; i < endIndex; i++)
                {
                    if (TotalPowerPrKgBwAry[i] <= 0)
                    {
                        velForcePowerDrop = i;
                        VelocityAtForceDrop = VelocityFilteredAry[i];
                        break;
                    }
                }

                List<int> intervalsYard = new List<int>();
                List<float> velocityAt5YdIntervals = new List<float>();
                List<float> timeAt5YdIntervals = new List<float>();
                List<float> energyAt5YdIntervals = new List<float>();
                List<float> energyBwAt5YdIntervals = new List<float>();

                List<int> intervalsMeter = new List<int>();
                List<float> velocityAt5mIntervals = new List<float>();
                List<float> timeAt5mIntervals = new List<float>();
                List<float> energyAt5mIntervals = new List<float>();
                List<float> energyBwAt5mIntervals = new List<float>();
                // Metre marks advance by 1 m until the 10 m mark is recorded, then by 5 m, giving
                // 1, 2, …, 10, 15, 20. Yard marks work the same way in metres: 0.9144 m steps
                // until the mark reaches 9.144 m, then 4.572 m steps.
                float nextInterval5m = 1f;
                float nextInterval5yd = 0.9144f;
                float currentIntervalMeter = nextInterval5m;
                float currentIntervalYard = nextInterval5yd;
                int countIntervals = 0;
                // Large sentinel so the first sample examined for a mark always becomes its best
                // match.
                float bestDistanceMatchMeter = 100000000f;
                float bestDistanceMatchYard = 100000000f;
                bool found10mFly = false, found20mFly = false, found30mFly = false;
                bool found10YdFly = false, found20YdFly = false, found30YdFly = false;
                // Flying times start at a 10000 s sentinel so any real split replaces them; a
                // distance never covered leaves the sentinel and a start position of 0.
                Fly10mTime = 10000f;
                Fly20mTime = 10000f;
                Fly30mTime = 10000f;
                Fly10YdTime = 10000f;
                Fly20YdTime = 10000f;
                Fly30YdTime = 10000f;
                Fly10mStartPos = 0f;
                Fly20mStartPos = 0f;
                Fly30mStartPos = 0f;
                Fly10YdStartPos = 0f;
                Fly20YdStartPos = 0f;
                Fly30YdStartPos = 0f;
                float deltaTime = 10000f;
                int startForm30Fly = 0;
                int endForm30Fly = 0;
                int startForm20Fly = 0;
                int endForm20Fly = 0;
                // For each sample from the start up to the cut-off, the split step keeps the
                // sample whose distance is nearest the current mark. Once the gap starts growing
                // and the mark has been passed, it records that nearest sample's velocity and time
                // since start, then moves to the next mark.
                for (int startIndexIndex = startIndex; startIndexIndex < endIndexOverlapFixed; startIndexIndex++)
                {
                    if (startIndexIndex >= endIndexOverlapFixed)
                    {
                        break;
                    }

                    float distance = parameters.Distance[startIndexIndex];
                    var fitDistanceMatchMeter = Math.Abs(distance - currentIntervalMeter);
                    var fitDistanceMatchYard = Math.Abs(distance - currentIntervalYard);

                    if (fitDistanceMatchMeter <= bestDistanceMatchMeter)
                    {
                        bestDistanceMatchMeter = fitDistanceMatchMeter;
                        dynaVelOfLastMeter = VelocityFilteredAry[startIndexIndex];
                        dynaTimeOfLastMeter = (parameters.Time[startIndexIndex] - parameters.Time[startIndex]) / 1000f;
                    }
                    else if (distance >= currentIntervalMeter)
                    {
                        // The metre label is the mark truncated to an int. Energy is ½·m·v² and,
                        // per kg, ½·v²: 8 m/s with body weight 80 gives 2560 and 32.
                        intervalsMeter.Add((int)currentIntervalMeter);
                        velocityAt5mIntervals.Add(dynaVelOfLastMeter);
                        timeAt5mIntervals.Add(dynaTimeOfLastMeter);
                        energyAt5mIntervals.Add(0.5f * parameters.BodyWeight * dynaVelOfLastMeter *
                                                dynaVelOfLastMeter);
                        energyBwAt5mIntervals.Add(0.5f * dynaVelOfLastMeter * dynaVelOfLastMeter);

                        if (currentIntervalMeter >= 10.0f)
                        {
                            nextInterval5m = 5.0f;
                            //Next interval at 5m instead of 1m
                        }

                        currentIntervalMeter += nextInterval5m;
                        bestDistanceMatchMeter = 100000000f;
                        countIntervals++;
                    }

                    if (fitDistanceMatchYard <= bestDistanceMatchYard)
                    {
                        bestDistanceMatchYard = fitDistanceMatchYard;
                        dynaVelOfLastYard = VelocityFilteredAry[startIndexIndex];
                        dynaTimeOfLastYard = (parameters.Time[startIndexIndex] - parameters.Time[startIndex]) / 1000f;
                    }
                    else if (distance >= currentIntervalYard)
                    {
                        // Converts the mark back from metres to a whole yard count for the label,
                        // e.g. 4.572 / 0.9144 = 5.
                        intervalsYard.Add((int)Math.Round(currentIntervalYard / 0.9144));
                        velocityAt5YdIntervals.Add(dynaVelOfLastYard);
                        timeAt5YdIntervals.Add(dynaTimeOfLastYard);
                        energyAt5YdIntervals.Add(0.5f * parameters.BodyWeight * dynaVelOfLastYard *
                                                dynaVelOfLastYard);
                        energyBwAt5YdIntervals.Add(0.5f * dynaVelOfLastYard * dynaVelOfLastYard);

                        if (currentIntervalYard >= 9.144f)
                        {
                            nextInterval5yd = 4.572f;
                            //Next interval at 5yd instead of 1yd
                        }

                        currentIntervalYard += nextInterval5yd;
                        bestDistanceMatchYard = 100000000f;
                        countIntervals++;
                    }

                    // Flags are cleared for each candidate start, so every start sample
                    // contributes its own first crossing of each distance.
                    found10mFly = false;
                    found20mFly = false;
                    found30mFly = false;
                    found10YdFly = false;
                    found20YdFly = false;
                    found30YdFly = false;

                    //Flying times
                    for (int innerIndex = startIndexIndex; innerIndex < endIndexOverlapFixed; innerIndex++)
                    {
                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >= 10f &&
                            !found10mFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly10mTime)
                            {
                                TimeStampAtStartFly10m = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly10m = parameters.Time[innerIndex];
                                Fly10mStartPos = parameters.Distance[startIndexIndex];
                                Fly10mVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, (innerIndex - startIndexIndex)).Average();
                                Fly10mTime = deltaTime;
                                found10mFly = true;
                            }
                        }

                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >= 20f &&
                            !found20mFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly20mTime)
                            {
                                TimeStampAtStartFly20m = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly20m = parameters.Time[innerIndex];
                                Fly20mStartPos = parameters.Distance[startIndexIndex];
                                startForm20Fly = startIndexIndex;
                                endForm20Fly = innerIndex;
                                Fly20mVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, innerIndex - startIndexIndex).Average();
                                Fly20mTime = deltaTime;
                                found20mFly = true;
                            }
                        }

                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >= 30f &&
                            !found30mFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly30mTime)
                            {
                                TimeStampAtStartFly30m = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly30m = parameters.Time[innerIndex];
                                Fly30mStartPos = parameters.Distance[startIndexIndex];
                                startForm30Fly = startIndexIndex;
                                endForm30Fly = innerIndex;

                                Fly30mVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, innerIndex - startIndexIndex).Average();
                                Fly30mTime = deltaTime;
                                found30mFly = true;
                            }
                        }

                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >=
                            9.144 && !found10YdFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly10YdTime)
                            {
                                TimeStampAtStartFly10Yd = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly10Yd = parameters.Time[innerIndex];
                                Fly10YdStartPos = parameters.Distance[startIndexIndex];
                                Fly10YdVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, innerIndex - startIndexIndex).Average();
                                Fly10YdTime = deltaTime;
                                found10YdFly = true;
                            }
                        }

                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >=
                            18.288 && !found20YdFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly20YdTime)
                            {
                                TimeStampAtStartFly20Yd = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly20Yd = parameters.Time[innerIndex];
                                Fly20YdStartPos = parameters.Distance[startIndexIndex];
                                Fly20YdVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, innerIndex - startIndexIndex).Average();
                                Fly20YdTime = deltaTime;
                                found20YdFly = true;
                            }
                        }

                        if (parameters.Distance[innerIndex] - parameters.Distance[startIndexIndex] >=
                            27.432 && !found30YdFly)
                        {
                            deltaTime = (parameters.Time[innerIndex] - parameters.Time[startIndexIndex]) /
                                        1000f;
                            if (deltaTime < Fly30YdTime)
                            {
                                TimeStampAtStartFly30Yd = parameters.Time[startIndexIndex];
                                TimeStampAtEndFly30Yd = parameters.Time[innerIndex];
                                Fly30YdStartPos = parameters.Distance[startIndexIndex];
                                Fly30YdVel = VelocityFilteredAry
                                    .SubArray(startIndexIndex, innerIndex - startIndexIndex).Average();
                                Fly30YdTime = deltaTime;
                                found30YdFly = true;
                            }
                        }
                    }
                }

                //Step frequency, Fly 30m
                if (startForm30Fly > 0)
                {
                    var simpleFft = new GenericCalc.SimpleFft();
                    List<double> residualDoubleFFT = new List<double>();
                    for (int i = startForm30Fly; i < endForm30Fly; i++)
                    {
                        residualDoubleFFT.Add(parameters.Velocity[i] - VelocityFilteredAry[i]);
                    }

                    var result = simpleFft.CalfFFt(residualDoubleFFT, 200, true, false);
                    int maxIndex = 0;
                    double maxPower = 0d;
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i][0] > 3d && result[i][0] < 6d && result[i][1] > maxPower)
                        {
                            maxIndex = i;
                            maxPower = result[i][1];
                        }
                    }

                    // Refines the peak as a power-weighted mean of the bin and its two neighbours.
                    // Example: 3.8 Hz (2), 4.0 Hz (6) and 4.2 Hz (2) give (7.6 + 24 + 8.4) / 10 =
                    // 4.0 Hz. Step length is mean velocity over frequency, e.g. 9 / 4 = 2.25 m.
                    // Without a usable peak, both values keep those of the previous call.
                    if (maxIndex > 1)
                    {
                        var sumPower = result[maxIndex - 1][1] + result[maxIndex][1] + result[maxIndex + 1][1];
                        Fly30mStepFrequency = (float)(((result[maxIndex - 1][0] * result[maxIndex - 1][1]) / sumPower)
                                                      + (result[maxIndex][0] * result[maxIndex][1] / sumPower) +
                                                      ((result[maxIndex + 1][0] * result[maxIndex + 1][1]) /
                                                       sumPower));
                        Fly30mStepLength = (float)(Fly30mVel / Fly30mStepFrequency);
                    }
                }
                else
                {
                    Fly30mStepLength = 0f;
                    Fly30mStepFrequency = 0f;
                }

                //Step frequency, Fly 20m using fft
                if (startForm20Fly > 0)
                {
                    var simpleFft = new GenericCalc.SimpleFft();
                    List<double> residualDoubleFFT = new List<double>();
                    for (int i = startForm20Fly; i < endForm20Fly; i++)
                    {
                        residualDoubleFFT.Add(parameters.Velocity[i] - VelocityFilteredAry[i]);
                    }

                    const double step = 200; //sample freq
                    double maxPower = 0d;
                    Complex[] iqSignal = new Complex[residualDoubleFFT.Count];
                    for (int i = 0; i < residualDoubleFFT.Count; i++)
                    {
                        iqSignal[i] = new Complex(residualDoubleFFT[i], 0);
                    }

                    Fourier.Forward(iqSignal, FourierOptions.Matlab);
                    List<(double freq, double power)> majorFrequencies = new();
                    for (int bin = 0; bin < iqSignal.Length / 2; bin++)
                    {
                        double freq = GenericCalc.BinToFrequency(bin, iqSignal.Length, step);
                        double power = iqSignal[bin].Magnitude;

                        majorFrequencies.Add((freq, power));
                        if (freq > 3d && freq < 5d && power > maxPower)
                        {
                            Fly20mStepFrequency = (float)freq;
                            Fly20mStepLength = (float)(Fly20mVel / Fly20mStepFrequency);
                            maxPower = power;
                        }
                    }
                }
                else
                {
                    Fly20mStepLength = 0f;
                    Fly20mStepFrequency = 0f;
                }

                // Copies the split lists into the array properties that GetIntervalsDataInM and
                // GetIntervalsDataInYd read; index i of each array belongs to the same mark.
                IntervalsMeter = intervalsMeter.ToArray();
                VelocityAt5mIntervals = velocityAt5mIntervals.ToArray();
                TimeAt5mIntervals = timeAt5mIntervals.ToArray();
                EnergyAt5mIntervals = energyAt5mIntervals.ToArray();
                EnergyBwAt5mIntervals = energyBwAt5mIntervals.ToArray();

                IntervalsYard = intervalsYard.ToArray();
                VelocityAt5YdIntervals = velocityAt5YdIntervals.ToArray();
                TimeAt5YdIntervals = timeAt5YdIntervals.ToArray();
                EnergyAt5YdIntervals = energyAt5YdIntervals.ToArray();
                EnergyBwAt5YdIntervals = energyBwAt5YdIntervals.ToArray();

                // Share of peak velocity lost by the time power first dropped to zero: a drop
                // velocity of 6 against a peak of 8 gives 100 − 75 = 25. With a peak of 0 the
                // float division yields NaN or infinity rather than an exception.
                PercentAssistanceAtMaxVel = 100f - (100f * VelocityAtForceDrop / PeakVelocity);
                // Mean smoothed total power from the start sample up to, but not including, the
                // drop sample; the sum starts from the 0 set before the peak scan.
                if (velForcePowerDrop - startIndex > 0)
                {
                    for (int i = startIndex; i < velForcePowerDrop; i++)
                    {
                        AveragePowerPrKgBw = AveragePowerPrKgBw + TotalPowerPrKgBwAry[i];
                    }

                    AveragePowerPrKgBw = AveragePowerPrKgBw / (velForcePowerDrop - startIndex);
                }

                // Times are converted from milliseconds to seconds. The start distance is
                // subtracted here because peakVelocityDistance was read before the distance array
                // was shifted.
                TimeToPeakvelocity = (peakVelocityTime - TimeStampAtStart) / 1000.0f;
                DistanceToPeakvelocity = peakVelocityDistance - startDistance;
                // Takes the maximum over the whole shifted array, including samples after the
                // cut-off.
                MaxDistance = parameters.Distance.Max();

                _calcError = false;
            }
            catch (System.Exception e)
            {
                // Any exception is logged through the logger resolved from the IoC container, and
                // the call reports failure in the same way as the length check.
                IoC.Get<ILogger>().Error("[DynaSpeedCalc] > Exception in Calculate", e);
                _calcError = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Zips the parallel metre arrays into one tuple per mark. When no marks exist, or the
        /// arrays differ in length and indexing throws, the base implementation's result is
        /// returned instead.
        /// </summary>
        public override List<(double, double, double, double, double)> GetIntervalsDataInM()
        {
            List<(double Meters, double Time, double Velocity, double Energy, double EnergyBw)> intervalData = new
                List<(double Meters, double Time, double Velocity, double Energy, double EnergyBw)>();
            if (IntervalsMeter == null || !IntervalsMeter.Any())
            {
                return base.GetIntervalsDataInM();
            }

            try
            {
                for (int i = 0; i < IntervalsMeter.Length; i++)
                {
                    int meters = IntervalsMeter[i];
                    float time = TimeAt5mIntervals[i];
                    float speed = VelocityAt5mIntervals[i];
                    float energy = EnergyAt5mIntervals[i];
                    float energyBw = EnergyBwAt5mIntervals[i];
                    intervalData.Add((meters, time, speed, energy, energyBw));
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogger>().Warn("[DynaSpeedCalc] > Exception in GetIntervalsDataInM", e);
                return base.GetIntervalsDataInM();
            }

            return intervalData;
        }

        /// <summary>
        /// Same zipping as the metre version; the first tuple field holds the whole yard count from
        /// IntervalsYard, and tuple element names do not affect the conversion between the two list
        /// types.
        /// </summary>
        public override List<(double, double, double, double, double)>
            GetIntervalsDataInYd()
        {
            List<(double Yards, double Time, double Velocity, double Energy, double EnergyBw)> intervalData = new
                List<(double Meters, double Time, double Velocity, double Energy, double EnergyBw)>();
            if (IntervalsYard == null || !IntervalsYard.Any())
            {
                return base.GetIntervalsDataInYd();
            }

            try
            {
                for (int i = 0; i < IntervalsYard.Length; i++)
                {
                    int meters = IntervalsYard[i];
                    float time = TimeAt5YdIntervals[i];
                    float speed = VelocityAt5YdIntervals[i];
                    float energy = EnergyAt5YdIntervals[i];
                    float energyBw = EnergyBwAt5YdIntervals[i];
                    intervalData.Add((meters, time, speed, energy, energyBw));
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogger>().Warn("[DynaSpeedCalc] > Exception in GetIntervalsDataInYd", e);
                return base.GetIntervalsDataInM();
            }

            return intervalData;
        }
    }
}
