/*
 * Turns raw sprint recordings into deceleration, acceleration and stopping figures. Laser data
 * first goes through CleanUpLaserData, which drops backward and out-of-range positions.
 * ProcessLaserData then upsamples it to 1 ms steps and derives velocity, acceleration, force and
 * power per kilogram, using Savitzky-Golay filtering on mirror-extended arrays. Speed-sensor data
 * instead goes through ProcessDynaSpeedData, which smooths the sensor's own velocity and force.
 * Both paths append their results to lists on the shared CalcDataContainer; CopyContainerData
 * loads those lists into the base-class arrays, and CalcDeceleration finds the start, peak and
 * stop indexes and fills the result properties. Because the container lists are appended to, each
 * container is processed only once.
 */
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Services.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    /// <summary>
    /// Errors are reported through _calcError and ErrorMessage. The public entry points return
    /// CalcError after the steps below have set _calcError, and CalcDeceleration returns true when
    /// it fails.
    /// </summary>
    public class AccelerationDecelerationCalc : CalcBase
    {
        #region fields
        /// <summary>
        /// Offset added to each index when CalcAcceleration copies values back out of the
        /// mirror-extended acceleration array.
        /// </summary>
        private int _velZeroIdx;
        #endregion

        #region public methods
        
        /// <summary>
        /// Prepare Cod Sprint data
        /// </summary>
        public bool PrepareCodCalculationData(CalcDataContainer container)
        {
            // This method only prepares a change-of-direction test: it fills the container's
            // velocity, force, power and upsampled lists but computes no results.
            // CalculateCodResult must be called afterwards with the same container to read those
            // lists back and run the deceleration analysis.
            if (!CheckData(container))
            {
                ErrorMessage = Translation.TranslateString("NoDataAvailable");
                return CalcError;
            }

            // The drag coefficient comes from body weight and from height divided by 100. It is
            // used later as AfCoefficient times velocity squared, divided by body weight, and
            // added to the per-kilogram force.
            container.AfCoefficient = GenericCalc.AerodynamicFrictionCoefficient((float)container.PersonBodyWeight, (float)container.PersonHeight / 100, 20f, 760f);
            // Makes CalcDeceleration work on absolute velocities, so movement in either direction
            // along the sensor counts as speed.
            container.AbsoluteVelocity = true;

            // More than ten timestamps and distances are needed. With fewer, or with an unknown
            // sensor technology, _calcError is set without an error message.
            if (container.TimestampList.Count > 10 && container.DistanceList.Count > 10)
            {
                if (container.SensorTechnology == SensorTechnology.Laser)
                {
                    // Laser data must be cleaned first, since ProcessLaserData reads the cleaned
                    // timestamp, distance and velocity lists.
                    if (CleanUpLaserData(ref container))
                    {
                        if (!ProcessLaserData(ref container))
                        {
                            ErrorMessage = container.ErrorMessage;
                            _calcError = true;
                        }
                    }
                    else
                    {
                        ErrorMessage = container.ErrorMessage;
                        _calcError = true;
                    }
                }
                else if (container.SensorTechnology == SensorTechnology.dynaSpeed)
                {
                    if (!ProcessDynaSpeedData(ref container))
                    {
                        ErrorMessage = container.ErrorMessage;
                        _calcError = true;
                    }
                }
                else
                {
                    _calcError = true;
                }
            }
            else
            {
                _calcError = true;
            }
            
            return CalcError;
        }

        /// <summary>
        /// Second step of the change-of-direction flow: loads the lists filled by
        /// PrepareCodCalculationData and runs CalcDeceleration, whose true result marks an error.
        /// With ten or fewer samples nothing is computed, and _calcError keeps its earlier value.
        /// </summary>
        public bool CalculateCodResult(CalcDataContainer container)
        {
            if (!CheckData(container))
            {
                ErrorMessage = Translation.TranslateString("NoDataAvailable");
                return CalcError;
            }
            if (container.TimestampList.Count > 10 && container.DistanceList.Count > 10)
            {
                CopyContainerData(container);
                _calcError = CalcDeceleration(container);
            }
            return CalcError;
        }
        /// <summary>
        /// Full single-call flow for acceleration-deceleration tests. It computes the drag
        /// coefficient, processes the data for the sensor type, loads the results and runs
        /// CalcDeceleration, then rejects non-COD runs whose top speed is too low.
        /// </summary>
        public bool CalculateAda(CalcDataContainer container)
        {
            if (!CheckData(container))
            {
                ErrorMessage = Translation.TranslateString("NoDataAvailable");
                return CalcError;
            }

            // AbsoluteVelocity is not set here, so velocities keep their sign unless the container
            // already has the flag set.
            container.AfCoefficient = GenericCalc.AerodynamicFrictionCoefficient((float)container.PersonBodyWeight, (float)container.PersonHeight / 100, 20f, 760f);

            if (container.TimestampList.Count > 10 && container.DistanceList.Count > 10)
            {
                if (container.SensorTechnology == SensorTechnology.Laser)
                {
                    if (CleanUpLaserData(ref container))
                    {
                        if (ProcessLaserData(ref container))
                        {
                            CopyContainerData(container);
                            _calcError = CalcDeceleration(container);
                        }
                        else
                        {
                            ErrorMessage = container.ErrorMessage;
                            _calcError = true;
                        }
                    }
                    else
                    {
                        ErrorMessage = container.ErrorMessage;
                        _calcError = true;
                    }
                }
                else if (container.SensorTechnology == SensorTechnology.dynaSpeed)
                {
                    if (ProcessDynaSpeedData(ref container))
                    {
                        CopyContainerData(container);
                        _calcError = CalcDeceleration(container);
                    }
                    else
                    {
                        ErrorMessage = container.ErrorMessage;
                        _calcError = true;
                    }
                }
                else
                {
                    _calcError = true;
                }
            }
            else
            {
                _calcError = true;
            }

            // A run must reach at least 95% of the container's MaxVelOn20M; with MaxVelOn20M at
            // 9.0 the peak velocity must be at least 8.55, otherwise the run is flagged with
            // TopSpeedTooLow. Change-of-direction tests skip this check.
            if (_calcError == false && container.TestCondition != TestConditionCode.Cod)
            {
                if (PeakVelocity < container.MaxVelOn20M * 0.95)
                {
                    _calcError = true;
                    ErrorMessage = Translation.TranslateString("TopSpeedTooLow");
                }
            }


            return CalcError;
        }
        
        #endregion

        #region private methods
        /// <summary>
        /// Marks the calculation as failed through _calcError when the container is null, or when
        /// it has no motion data and also lacks timestamps or distances. When motion data is
        /// present, ConvertMotionData is run on the container instead, and a failure there also
        /// sets _calcError.
        /// </summary>
        private bool CheckData(CalcDataContainer container)
        {
            if (container is null)
            {
                _calcError = true;
                return false;
            }
            if (!container.MotionDataList.Any())
            {

                if (!container.TimestampList.Any() || !container.DistanceList.Any())
                {
                    _calcError = true;
                    return false;
                }
            }
            else if (container.MotionDataList.Any())
            {
                if (!container.ConvertMotionData())
                {
                    _calcError = true;
                    return false;
                }
            }

            return true;
        }

       
        /// <summary>
        /// Derives acceleration from VelocityFilteredAry as differences between neighbouring
        /// samples, with millisecond timestamps turned into seconds; a change of 0.05 over 10 ms
        /// gives 5. The acceleration is then mirror-extended by 150 samples and smoothed with a
        /// 201-point second-order Savitzky-Golay filter.
        /// </summary>
        private bool CalcAcceleration()
        {
            var matCoeffSm = new Dew.Math.Matrix(0, 0);
            var matCoeffImp = new Dew.Math.Matrix(0, 0);
            var accelerationAry = new float[TimeStampAry.Length];

            for (var a = 0; a < TimeStampAry.Length - 1; a++)
            {
                var velocityDiff = VelocityFilteredAry[a + 1] - VelocityFilteredAry[a];
                var timeDiff = (TimeStampAry[a + 1] - TimeStampAry[a]) / 1000f; // accelerationAry value is now in seconds
                accelerationAry[a] = (velocityDiff / timeDiff); // calc acceleration
            }

            // extend signal to avoid edge effects, interpolate derivatives with mirror extension
            var extendCount = 150;
            var filteredAccelerationAry = (Dew.Math.Vector)GenericCalc.ExtendAndMirror(accelerationAry, extendCount, false);
            SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 201, 2);
            SignalUtils.SavGolayFilter(filteredAccelerationAry, matCoeffSm); // smooth acceleration

            // remove extended array points
            ForcePrKgBwAry = new float[TimeStampAry.Length];
            PowerPrKgBwAry = new float[TimeStampAry.Length];
            // Force per kilogram is the smoothed acceleration, and power per kilogram is velocity
            // times that value. The last ten entries stay zero.
            for (var i = 0; i < TimeStampAry.Length - 10; i++)
            {
                ForcePrKgBwAry[i] = (float)filteredAccelerationAry[i + _velZeroIdx];
                PowerPrKgBwAry[i] = VelocityFilteredAry[i] * ForcePrKgBwAry[i];
            }


            // Power is extended the same way and smoothed with a narrower 51-point window, then
            // copied back while skipping the 150 extension samples.
            var filteredPowerArray = (Dew.Math.Vector)GenericCalc.ExtendAndMirror(PowerPrKgBwAry, extendCount, false);
            SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 51, 2);
            SignalUtils.SavGolayFilter(filteredPowerArray, matCoeffSm); // smooth power

            // remove extended array points
            for (var i = 0; i < PowerPrKgBwAry.Length - 1; i++)
            {
                PowerPrKgBwAry[i] = (float)filteredPowerArray[i + extendCount];
            }

            return false;
        }

        /// <summary>
        /// Finds where the run starts, peaks and stops in the velocity signal, and derives the
        /// result figures from the base-class arrays filled by CopyContainerData. Returns true only
        /// when a laser run has no valid start. Otherwise it returns false, with
        /// VelocityFilteredAry replaced by the trimmed copy and SprintTime set.
        /// </summary>
        private bool CalcDeceleration(CalcDataContainer container)
        {
            float[] velocityArray;


            if (container.SensorTechnology == SensorTechnology.Laser)
            {
                velocityArray = VelocityFilteredAry.ToArray();
            }
            else
            {
                //velocity is already smoothed
                velocityArray = VelocityFilteredAry.ToArray();
            }

            if (container.AbsoluteVelocity)
            {

                // Absolute values make a run in the negative direction produce positive speeds for
                // the peak and threshold searches below.
                List<float> absList = new List<float>(velocityArray.Select(a => (float)Math.Abs(a)));
                velocityArray = absList.ToArray();
            }


            // 0.01 is the standing-still threshold for the start and stop searches.
            var velZero = 0.01f;
            var maxVelIdx = 0;
            float maxVelVal = 0;
            var velZeroIdx = 0;

            var velHalfIdx = 0;
            float velHalf = 0;
            var endIdx = velocityArray.Length - 1;
            var validRun = false;
            // For straight-line runs the peak is searched only after the first standstill sample,
            // so any motion recorded before the athlete came to rest is skipped.
            if (container.TestCondition != TestConditionCode.Cod)
            {
                var highVelIdx = 0;

                for (int i = 0; i < endIdx; i++)
                {
                    if (velocityArray[i].TruncateFloat(2) >= 0 && velocityArray[i].TruncateFloat(2) < velZero)
                    {
                        highVelIdx = i;
                        break;
                    }
                }

                // A standstill found after two-thirds of the recording is taken as the stop rather
                // than the start, so the peak search restarts from index 0; for 3000 samples the
                // limit is index 2000.
                if (highVelIdx > velocityArray.Length / 1.5)
                {
                    highVelIdx = 0;
                }

                for (int i = highVelIdx; i < endIdx; i++)
                {
                    if (velocityArray[i] > maxVelVal)
                    {
                        maxVelVal = velocityArray[i];
                        maxVelIdx = i;
                    }
                }

                // Find index of velHalf
                for (int i = maxVelIdx; i < endIdx; i++)
                {
                    if (velocityArray[i] <= maxVelVal / 2)
                    {
                        // velHalf is the first speed after the peak that is at or below half the
                        // peak; a peak of 8.0 gives the first value at or below 4.0. If none is
                        // found, velHalf and velHalfIdx stay 0.
                        velHalf = velocityArray[i];
                        velHalfIdx = i;
                        break;
                    }
                }

                if (container.SensorTechnology == SensorTechnology.Laser)
                {
                    
                    // The start is the sample after the last standstill value before the peak. If
                    // velocity never drops below the threshold before the peak, velZeroIdx stays 0
                    // and the laser run is rejected as InvalidStart.
                    for (int i = maxVelIdx; i > 0; i--)
                    {
                        if (velocityArray[i].TruncateFloat(2) < velZero)
                        {
                            velZeroIdx = i + 1;
                            break;
                        }
                    }

                    if (velZeroIdx == 0)
                    {
                        ErrorMessage = Translation.TranslateString("InvalidStart");
                        return true;
                    }

                    // Remove noice at the end of the array.
                    for (int i = maxVelIdx; i < endIdx; i++)
                    {
                        // The stop is the first sample after the peak that is below 0.01; if there
                        // is none, endIdx stays at the last index.
                        if (velocityArray[i] < velZero)
                        {
                            endIdx = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Speed-sensor data uses the same start and stop search but accepts a start at
                    // index 0.
                    for (int i = maxVelIdx; i > 0; i--)
                    {
                        if (velocityArray[i].TruncateFloat(2) < velZero)
                        {
                            velZeroIdx = i + 1;
                            break;
                        }
                    }

                    // Remove noice at the end of the array.
                    for (int i = maxVelIdx; i < endIdx; i++)
                    {
                        if (velocityArray[i] < velZero)
                        {
                            endIdx = i;
                            break;
                        }
                    }
                }
            }
            else
            {

                // Find index of maxVel
                for (int i = velZeroIdx; i < endIdx; i++)
                {
                    // In change-of-direction tests velZeroIdx is still 0 here, so the peak is
                    // searched over the whole recording.
                    if (velocityArray[i] > maxVelVal)
                    {
                        maxVelVal = velocityArray[i];
                        maxVelIdx = i;
                    }
                }

                // Find index of velHalf
                for (int i = maxVelIdx; i < endIdx; i++)
                {
                    if (velocityArray[i] <= maxVelVal / 2)
                    {
                        velHalf = velocityArray[i];
                        velHalfIdx = i;
                        break;
                    }
                }

                // The start is found by walking back from the peak. Tracking begins at the first
                // value below 1.5 and follows falling values to the local minimum, stopping early
                // once the speed drops below 0.01. Walking back through 1.4, 1.0, 0.6, 0.7 sets
                // velZeroIdx at the 0.6 sample. A negative minimum, possible when velocities are
                // not made absolute, moves the start one sample later.
                var foundZero = false;
                var tempVel = 0f;
                for (var i = maxVelIdx; i >= 0; i--)
                {
                    if (velocityArray[i] < 1.5 && foundZero == false)
                    {
                        foundZero = true;
                        tempVel = velocityArray[i];
                    }

                    if (foundZero)
                    {
                        if (velocityArray[i] <= tempVel)
                        {
                            velZeroIdx = i;
                            tempVel = velocityArray[i];
                            if (tempVel < velZero)
                            {
                                if (tempVel < 0)
                                {
                                    velZeroIdx = i + 1;
                                }

                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The covered distance is the spread of the upsampled distances. A run counts as
                // valid only when that distance lies between 4.9 and 5.5 and the container marks a
                // single-cycle test.
                var distance = DistanceAryD.Max() - DistanceAryD.Min();
                container.RunDistance = distance;
                validRun = distance >= 4.9 && distance <= 5.5 && container.SingleCycleCodTest;

            }

            // Timestamps are in milliseconds, as the divisions by 1000 below show.
            TimeStampAtStart = TimeStampAry[velZeroIdx];

            // Peak force and power are taken between start and stop, excluding the stop sample.
            PeakForcePrKgBw = 0;
            PeakPowerPrKgBw = 0;
            // Calc force and power
            for (var i = velZeroIdx; i < endIdx; i++)
            {
                if (ForcePrKgBwAry[i] > PeakForcePrKgBw)
                {
                    PeakForcePrKgBw = ForcePrKgBwAry[i];
                }

                if (PowerPrKgBwAry[i] > PeakPowerPrKgBw)
                {
                    PeakPowerPrKgBw = PowerPrKgBwAry[i];
                }
            }

            // The deceleration figures are computed only when validRun is false. Outside
            // change-of-direction tests validRun is never set, so they are always computed there;
            // a valid change-of-direction run only gets its peaks, start time and sprint time.
            if (validRun == false)
            {
                // Each speed is divided by elapsed seconds to give a mean deceleration. With a
                // peak of 8.0 at 1000 ms, half speed 4.0 at 1500 ms and the stop at 3000 ms:
                // AvgDeceleration is 8.0 / 2.0 = 4.0, EarlyDeceleration is 4.0 / 0.5 = 8.0,
                // LateDeceleration is 4.0 / 1.5 ≈ 2.67, and DecelerationRatio is 3.0.
                AvgDeceleration = (maxVelVal / ((TimeStampAry[endIdx] - TimeStampAry[maxVelIdx]) / 1000.0f));
                EarlyDeceleration = (velHalf / ((TimeStampAry[velHalfIdx] - TimeStampAry[maxVelIdx]) / 1000.0f));
                LateDeceleration = (velHalf / ((TimeStampAry[endIdx] - TimeStampAry[velHalfIdx]) / 1000.0f));

                // When the early deceleration exceeds 6, every velocity sample is logged at Info
                // level, formatted with the invariant culture.
                if (EarlyDeceleration>6)
                    foreach (float x in velocityArray)
                    {
                        Caliburn.Micro.IoC.Get<Castle.Core.Logging.ILogger>().Info(x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }

                DecelerationRatio = EarlyDeceleration / LateDeceleration;
                // DistanceToStop and TimeToStop both span from the peak to the stop sample.
                DistanceToStop = (float)DistanceAryD[endIdx] - (float)DistanceAryD[maxVelIdx];
                TimeToStop = (TimeStampAry[endIdx] - TimeStampAry[maxVelIdx]) / 1000.0f;

                // For storing data into the Decceleration/Acceleration table
                var numberOfPoints = 0;
                DecMomentImpulsePrKgBw = 0.0f;
                DecPowerPrKgBw = 0.0f;
                DecForcePrKgBw = 0.0f;
                // These are means over the deceleration phase, from the peak up to but excluding
                // the stop. Positive power values are negated, so every power term is at most
                // zero. If the stop falls on the peak sample, numberOfPoints is 0 and the
                // divisions give NaN.
                for (var i = maxVelIdx; i < endIdx; i++)
                {
                    DecMomentImpulsePrKgBw += ((float)AccelerationAry[i]);
                    DecPowerPrKgBw += (PowerPrKgBwAry[i] <= 0.0f) ? PowerPrKgBwAry[i] : (PowerPrKgBwAry[i] * -1.0f);
                    DecForcePrKgBw += ForcePrKgBwAry[i];
                    numberOfPoints++;
                }
                DecMomentImpulsePrKgBw = DecMomentImpulsePrKgBw / numberOfPoints;
                DecPowerPrKgBw = DecPowerPrKgBw / numberOfPoints;
                DecForcePrKgBw = DecForcePrKgBw / numberOfPoints;


                AccPowerPrKgBw = 0.0f;
                // Acceleration power is averaged over a window of the same length starting at the
                // run start, so both phases use equal sample counts. Start 200, peak 1200 and stop
                // 2000 give 800 points and an acceleration window of indexes 200 to 999.
                for (var i = velZeroIdx; i < (velZeroIdx + numberOfPoints); i++)
                {
                    AccPowerPrKgBw += Math.Abs(PowerPrKgBwAry[i]);
                }
                AccPowerPrKgBw = AccPowerPrKgBw / numberOfPoints;

                // Ratio of deceleration power to acceleration power, made positive.
                DecAccPowerIndex = Math.Abs(DecPowerPrKgBw / AccPowerPrKgBw);

                PeakVelocity = maxVelVal;
                // Mean acceleration over that same window: the speed at the window's end divided
                // by the seconds since the start. Reaching 7.0 at 1.4 s after the start gives 5.0,
                // and with AvgDeceleration at 4.0 the ratio is 0.8.
                var velFinalAcceleration = (velocityArray[velZeroIdx + numberOfPoints] / ((TimeStampAry[velZeroIdx + numberOfPoints] - TimeStampAry[velZeroIdx]) / 1000.0f));
                DecelAccelRatio = AvgDeceleration / velFinalAcceleration;

                //Clear content of the arrays before the start and after the stop.
                for (var i = 0; i < velocityArray.Length - 1; i++)
                {
                    // Samples before the start or after the stop are set to zero in the velocity,
                    // acceleration, force and power arrays. The loop stops one short of the end,
                    // so the last sample keeps its value.
                    if (i < velZeroIdx || i > endIdx)
                    {
                        velocityArray[i] = 0.0f;
                        AccelerationAry[i] = 0.0f;
                        ForcePrKgBwAry[i] = 0.0f;
                        PowerPrKgBwAry[i] = 0.0f;
                    }
                }
            }

            // The processed velocity, possibly absolute and trimmed, replaces the filtered
            // velocity for later readers.
            VelocityFilteredAry = velocityArray.ToArray();

            // Sprint time in seconds from start to stop; a start at 200 ms and a stop at 3000 ms
            // give 2.8.
            SprintTime =  (TimeStampAry[endIdx] - TimeStampAry[velZeroIdx])/1000d;

            return false;
        }

        /// <summary>
        /// Loads the container's processed lists into the base-class arrays that CalcDeceleration
        /// reads. The upsampled timestamp and distance lists are indexed together with the velocity
        /// list, so all three must have the same length.
        /// </summary>
        private void CopyContainerData(CalcDataContainer container)
        {
            VelocityFilteredAry = container.VelocityFilteredList.Select(a => (float)a).ToArray();
            VelocityUnFilteredAry = container.VelocityUnFilteredList.Select(a => (float)a).ToArray();
            TimeStampAry = container.TimeStampUpSampledList.ToArray();
            ForcePrKgBwAry = container.ForcePrKgBwList.Select(a => (float)a).ToArray();
            PowerPrKgBwAry = container.PowerPrKgBwList.Select(a => (float)a).ToArray();
            DistanceAryD = container.DistanceUpSampledList.ToArray();
            AccelerationAry = container.AccelerationList.ToArray();

        }

        /// <summary>
        /// Clean up Laser gate raw data.
        /// Remove postion data when running backwards and disregard data after maximum locked distace.
        /// </summary>
        /// <param name="container">CalcDataContainer containing lists of Timestamp and Distance.</param>
        /// <returns>Returns TRUE if cleaned up sucsessfull.</returns>
        public static bool CleanUpLaserData(ref CalcDataContainer container)
        {
            // Samples are collected walking backward from the chosen end index and reversed at the
            // end, so the cleaned lists come out in time order.
            var listTimeStampClean = new List<int>();
            var listDistanceClean = new List<double>();
            var listVelocitroesClean = new List<double>();

            var validResult = false;

            double maxDistanceLoc = 0;
            var idxAtMax = 0;
            // With UseMaxDistance set, distances more than 300 above MaxDistance are ignored when
            // looking for the end of the run.
            bool useMaxDistance = container.UseMaxDistance;
            double maxDistance = container.MaxDistance;
            var timeStampAry = container.TimestampList.ToArray();
            var distAry = container.DistanceList.ToArray();

            // Scans from the last sample back to just above Length / divider for the largest
            // distance, keeping the latest index on ties. For 1000 samples and divider 2 it checks
            // indexes 999 down to 501.
            void FindMaxDist(int divider)
            {
                // Find max distance
                for (int i = distAry.Length - 1; i > distAry.Length / divider; i--)
                {
                    if (distAry[i] > maxDistanceLoc)
                    {
                        if (useMaxDistance)
                        {
                            if (distAry[i] < maxDistance + 300)
                            {
                                maxDistanceLoc = distAry[i];
                                idxAtMax = i;
                            }
                        }
                        else
                        {
                            maxDistanceLoc = distAry[i];
                            idxAtMax = i;
                        }
                    }
                }
            }

            // A distance limit that is enabled but not positive means there is no usable distance,
            // so cleaning fails.
            if (useMaxDistance && maxDistance <= 0)
            {
                //Test aborted or something wrong with distance. Rerurn with error
                return false;
            }
            if (!timeStampAry.Any())
            {
                return false;
            }
            if (!distAry.Any())
            {
                return false;
            }

                // At least two timestamps are needed. The interval between the first two is taken
                // as the sample interval for the whole recording, and it later sets the upsampling
                // input rate.
                container.SampleInterval = (timeStampAry[1] - timeStampAry[0]);
            
            FindMaxDist(2);

            // Without a distance limit the whole recording is used, up to its last sample.
            if (useMaxDistance == false)
            {
                idxAtMax = distAry.Length - 1;
            }
            else
            {
                // For some reason, the idxAtMax stays as 0 on some caluculations
                if (maxDistanceLoc == 0 && idxAtMax == 0)
                {
                    //If the above function did'nt return the correct values,
                    //then try again with new divider
                    FindMaxDist(3);
                }

                // Remove wrong values from max Dist array.
                for (int i = 0; i < distAry.Length; i++)
                {
                    // Distances above the chosen maximum are zeroed so they cannot be taken as
                    // positions further along the run.
                    if (distAry[i] > maxDistanceLoc)
                    {
                        distAry[i] = 0;
                    }
                }
            }

            var tempVel = 0.0;
            var tempIdx = 0;

            // Walks backward from the end index down to index 2, so indexes 1 and 0 are never
            // added. Each step's speed is the distance change divided by the seconds between
            // neighbouring samples.
            for (int i = idxAtMax; i > 0; i--)
            {
                if (i > 1)
                {
                    var distanceDiff = distAry[i] - distAry[i - 1];
                    var timeDiff = (timeStampAry[i] - timeStampAry[i - 1]) / (float)1000; // for seconds
                    var tempVelFloat = distanceDiff / timeDiff;

                    // A sample keeps its own speed while no slow or backward step has been seen,
                    // and always when it lies in the later half of the indexes. The first speed
                    // below 0.01 in the earlier half switches every earlier sample to the other
                    // path.
                    if ((tempVelFloat >= 0.01 && tempIdx == 0) || i > idxAtMax / 2)
                    {
                        listDistanceClean.Add(distAry[i]);
                        listTimeStampClean.Add(timeStampAry[i]);
                        listVelocitroesClean.Add(tempVelFloat);
                    }
                    else
                    {
                        // On the other path, tempIdx starts at the first slow sample and then
                        // moves forward one index per step. The stored speed is the first slow
                        // speed minus the speed at tempIdx, and the walk stops once tempIdx
                        // reaches the second-to-last index.
                        if (tempIdx == 0)
                        {
                            tempIdx = i;
                            tempVel = tempVelFloat;
                        }

                        distanceDiff = distAry[tempIdx] - distAry[tempIdx - 1];
                        timeDiff = (timeStampAry[tempIdx] - timeStampAry[tempIdx - 1]) / (float)1000;
                        tempVelFloat = tempVel - distanceDiff / timeDiff;

                        listDistanceClean.Add(distAry[i]);
                        listTimeStampClean.Add(timeStampAry[i]);
                        listVelocitroesClean.Add(tempVelFloat);
                        tempIdx++;
                        if (tempIdx >= distAry.Length - 1)
                        {
                            break;
                        }
                    }
                }
            }

            // The result counts as valid with more than 40 kept samples, a maximum distance above
            // 1 and an end index above 1. Only a valid result stores the cleaned velocity list;
            // timestamps and distances are stored either way.
            int minElements = 40;
            if (listDistanceClean.Count > minElements && maxDistanceLoc > 1 && idxAtMax > 1)
            {
                validResult = true;
            }

            if (validResult)
            {
                listDistanceClean.Reverse();
                listTimeStampClean.Reverse();
                listVelocitroesClean.Reverse();

                container.TimestampListCleaned = listTimeStampClean.ToList();
                container.DistanceListCleaned = listDistanceClean.ToList();
                container.VelocityListCleaned = listVelocitroesClean.ToList();
            }
            else
            {
                container.TimestampListCleaned = listTimeStampClean.ToList();
                container.DistanceListCleaned = listDistanceClean.ToList();
            }

            return validResult;
        }
        /// <summary>
        /// Turns the cleaned laser lists into 1 ms series of velocity, acceleration, force and
        /// power per kilogram and appends them to the container. Returns false with an error
        /// message when the run is too short, when upsampling gives empty output, or on any
        /// exception.
        /// </summary>
        public static bool ProcessLaserData(ref CalcDataContainer container)
        {
            try
            {
                // The input rate in samples per second comes from the sample interval in
                // milliseconds, so 10 ms gives 100. The output rate of 1000 gives 1 ms steps.
                var newSampleRate = 1000 / container.SampleInterval;
                var upsampleRate = 1000;
                var upSampleInterval = 1000 / upsampleRate;
                var t = new float[0];
                // Reset timestamps
                var firstTimeStamp = container.TimestampList[0];
                // Cleaned timestamps are shifted in place so they count from the first raw
                // timestamp, which is added back when the upsampled timestamps are built. Running
                // this twice on the same container would shift them twice.
                for (var i = 0; i < container.TimestampListCleaned.Count; i++)
                {
                    container.TimestampListCleaned[i] = container.TimestampListCleaned[i] - firstTimeStamp;
                }

                // A largest cleaned distance below 1 is rejected as too short.
                if (container.DistanceListCleaned.Max() < 1)
                {
                    container.ErrorMessage = Translation.TranslateString("RunningDistanceTooShort");
                    return false;
                }

                // Upsample data to match timestamp
                var distanceAry = GenericCalc.Upsample(container.TimestampListCleaned.Select(a => (float)a).ToArray(), container.DistanceListCleaned.Select(a => (float)a).ToArray(), newSampleRate, upsampleRate, ref t, true);

                // Calc velocity (all positive)
                var velocityAry = new float[distanceAry.Length];
                // Unfiltered velocity from 1 ms distance differences, dividing by 0.001 s; the
                // last two entries stay 0.
                for (var i = 0; i < distanceAry.Length - 2; i++)
                {
                    var distanceDiff = distanceAry[i + 1] - distanceAry[i];
                    var timeDiff = (upSampleInterval) / (float)1000;
                    var tempVelAsFloat = distanceDiff / timeDiff;
                    velocityAry[i] = tempVelAsFloat;

                }
                
                // Upsample data to match timestamp
                var velAryUpSample = GenericCalc.Upsample(container.TimestampListCleaned.Select(a => (float)a).ToArray(), container.VelocityListCleaned.Select(a => (float)a).ToArray(), newSampleRate, upsampleRate, ref t, true);

                // The time axis t comes from the Upsample calls through the ref parameter. An
                // empty distance or time array ends processing with a warning.
                if (!distanceAry.Any() || !t.Any())
                {
                    Caliburn.Micro.IoC.Get<Castle.Core.Logging.ILogger>().Warn("Distance or time array is empty after upsampling.");
                    return false;
                }
                // Extend and mirror to get arrays without edge effects.
                var extendCount = 2000;
                // Mirror extension by 2000 samples keeps the wide filters below from distorting
                // the start and end. distanceCount is the extended length and also sizes the
                // velocity, force and power arrays, so the velocity and distance upsampling must
                // give the same number of samples.
                var distanceArrayExtend = GenericCalc.ExtendAndMirror(distanceAry, extendCount, false);
                var timeStampCount = t.Length;
                var distanceCount = distanceArrayExtend.Length;

                var velUnfilteredAry = GenericCalc.ExtendAndMirror(velocityAry, extendCount, false);
                var velFilteredAry = GenericCalc.ExtendAndMirror(velAryUpSample, extendCount, false);

                // Calculate the velocity, force and power
                var matCoeffSm = new Dew.Math.Matrix(0, 0);
                var matCoeffImp = new Dew.Math.Matrix(0, 0);

                var velVector = (Dew.Math.Vector)velFilteredAry;
                // The upsampled sensor velocity is smoothed with a 601-point second-order
                // Savitzky-Golay filter, about 0.6 s at 1 ms steps, and then passed through a
                // 505-point first-order one.
                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 601, 2);
                SignalUtils.SavGolayFilter(velVector, matCoeffSm); // smooth velocity

                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 505, 1); //Differentatiate
                SignalUtils.SavGolayFilter(velVector, matCoeffSm);
                var velAry = new float[distanceCount];

                for (var a = 0; a < distanceCount; a++)
                {
                    velAry[a] = (float)velVector[a];
                }

                var velAryAcc = new float[velVector.Length];
                var upSampleTimeDiff = (upSampleInterval) / (float)1000;
                // Acceleration comes from 1 ms velocity differences and is then smoothed with
                // another 505-point first-order pass; a rise of 0.005 in 1 ms gives 5.
                for (var a = 0; a < distanceCount - 1; a++)
                {
                    var velocityDiff = velAry[a + 1] - velAry[a];
                    velAryAcc[a] = (velocityDiff / upSampleTimeDiff);
                }


                var velVectorAcc = (Dew.Math.Vector)velAryAcc; // acceleration

                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 505, 1); //Differentatiate
                SignalUtils.SavGolayFilter(velVectorAcc, matCoeffSm); // smooth acceleration

                var accAry = new float[distanceCount];
                var forceAry = new float[distanceCount];
                var powerAry = new float[distanceCount];
                var ftorque = new float[distanceCount];

                for (var a = 0; a < distanceCount; a++)
                {
                    // The drag term, AfCoefficient times velocity squared divided by body weight,
                    // is added to the acceleration to give force per kilogram in accAry. forceAry
                    // holds the plain acceleration, and power per kilogram is velocity times
                    // accAry. Acceleration 4.0, drag 20 and body weight 80 give 4.25, and at a
                    // speed of 6.0 the power is 25.5.
                    double af = container.AfCoefficient * velVector[a] * velVector[a];
                    accAry[a] = ((float)velVectorAcc[a] + (float)af / (float)container.PersonBodyWeight);
                    forceAry[a] = ((float)velVectorAcc[a]);
                    powerAry[a] = (float)velVector[a] * accAry[a];
                }

                var velVectorPwr = (Dew.Math.Vector)powerAry;  // power

                // The power is smoothed with a 1005-point second-order window.
                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 1005, 2);
                SignalUtils.SavGolayFilter(velVectorPwr, matCoeffSm); // smooth power

                for (var a = 0; a < distanceCount; a++)
                {
                    ftorque[a] = ((float)velVectorPwr[a]);

                }
                // Remove extended array points

                var velloctiyUpSample = GenericCalc.RemoveExtendAndMirror(velAry, extendCount);
                var velUnfilteredClean = GenericCalc.RemoveExtendAndMirror(velUnfilteredAry, extendCount);
                var distanceCleanUpSampled = GenericCalc.RemoveExtendAndMirror(distanceArrayExtend, extendCount);
                // When the extension is removed, accAry, which includes drag, becomes the
                // force-per-kilogram list, and forceAry, the plain acceleration, becomes the
                // acceleration list. ftorque is reassigned from powerAry.
                var forceCleanUpSampled = GenericCalc.RemoveExtendAndMirror(accAry, extendCount);
                var accCleanUpSampled = GenericCalc.RemoveExtendAndMirror(forceAry, extendCount);
                ftorque = GenericCalc.RemoveExtendAndMirror(powerAry, extendCount);

                // Timestamps are rebuilt from t plus the first raw timestamp, and distances are
                // taken for the same indexes, so the unextended distance array must be at least as
                // long as t.
                var timeStampUpSample = new int[timeStampCount];
                var distanceUpSample = new double[timeStampCount];
                for (var i = 0; i < timeStampCount; i++)
                {
                    timeStampUpSample[i] = (int)t[i] + firstTimeStamp;
                    distanceUpSample[i] = distanceCleanUpSampled[i];
                }

                // Results are appended, so the container's result lists must be empty beforehand.
                container.ForcePrKgBwList.AddRange(Array.ConvertAll(forceCleanUpSampled, System.Convert.ToDouble));
                container.PowerPrKgBwList.AddRange(Array.ConvertAll(ftorque, System.Convert.ToDouble));
                container.AccelerationList.AddRange(Array.ConvertAll(accCleanUpSampled, System.Convert.ToDouble));
                container.TimeStampUpSampledList.AddRange(timeStampUpSample);
                container.DistanceUpSampledList.AddRange(Array.ConvertAll(distanceUpSample, System.Convert.ToDouble));

                container.VelocityFilteredList.AddRange(Array.ConvertAll(velloctiyUpSample, System.Convert.ToDouble));
                container.VelocityUnFilteredList.AddRange(Array.ConvertAll(velUnfilteredClean, System.Convert.ToDouble));

            }
            catch (Exception ex)
            {
                // Any exception is logged as a warning and reported as UnknownError.
                Caliburn.Micro.IoC.Get<Castle.Core.Logging.ILogger>().Warn(ex.Message);
                container.ErrorMessage = Translation.TranslateString("UnknownError");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Processes speed-sensor recordings, where the sensor already supplies velocity and force,
        /// so no cleaning or upsampling is done. The results are appended to the container, and the
        /// raw timestamps and distances are copied into the upsampled lists so that
        /// CopyContainerData reads the same fields for both sensors.
        /// </summary>
        public static bool ProcessDynaSpeedData(ref CalcDataContainer container)
        {

            int cleanIdx;
            // All four input lists must have the same length and more than 250 samples. cleanIdx
            // is that length and sizes every array below.
            if (container.TimestampList.Count == container.DistanceList.Count && container.TimestampList.Count == container.VelocityList.Count && container.TimestampList.Count == container.ForceList.Count && container.TimestampList.Count > 250)
            {
                cleanIdx = container.TimestampList.Count;
            }
            else
            {
                container.ErrorMessage = Translation.TranslateString("NotEnoughData");
                return false;
            }

            var endIdx = cleanIdx;
            var powerDirectionMult = 1;
            // Ovr tests flip the sign of the measured force in the per-kilogram force, and only
            // there.
            if (container.TestCondition == TestConditionCode.Ovr)
            {
                powerDirectionMult = -1;
            }

            Dew.Math.Vector velVector;
            var extendCountVel = 200;

            // Extend and mirror to get arrays without edge effects.
            var matCoeffSm = new Dew.Math.Matrix(0, 0);
            var matCoeffImp = new Dew.Math.Matrix(0, 0);

            double[] smootedVelAry;


            // Test conditions other than Res, Ovr, Ada and Cod get only a short 9-point
            // fourth-order smoothing without extension, which keeps sharp velocity peaks. The four
            // listed conditions get mirror extension by 200, a 201-point second-order pass and a
            // 101-point first-order pass, and values are read back from index 200 onward to skip
            // the mirrored front.
            if (container.TestCondition != TestConditionCode.Res && container.TestCondition != TestConditionCode.Ovr && container.TestCondition != TestConditionCode.Ada && container.TestCondition != TestConditionCode.Cod)
            {


                var matCoeffMavg = new Dew.Math.Matrix(0, 0);
                matCoeffImp = new Dew.Math.Matrix(0, 0);


                Dew.Math.Vector og_v = new Dew.Math.Vector(0);

                // too wide of a window of e.g. 41 points makes it such that the peak value is cut off
                SignalUtils.SavGolayImpulse(matCoeffMavg, matCoeffImp, 9, 4); //Savitzky Golay - smooth velocity
                var mySmoothedVelocity = (Dew.Math.Vector)container.VelocityList.ToArray();
                og_v.Copy(mySmoothedVelocity);
                SignalUtils.SavGolayFilter(mySmoothedVelocity, matCoeffMavg); // smooth velocity                
                smootedVelAry = new double[cleanIdx];

                for (var i = 0; i < cleanIdx; i++)
                {
                    smootedVelAry[i] = (float)mySmoothedVelocity[i];
                }
            }
            else
            {
                velVector = (Dew.Math.Vector)GenericCalc.ExtendAndMirror(container.VelocityList.Select(a => (float)a).ToArray(), extendCountVel, true);
                matCoeffSm = new Dew.Math.Matrix(0, 0);
                matCoeffImp = new Dew.Math.Matrix(0, 0);
                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 201, 2); //Savitzky Golay - smooth velocity
                SignalUtils.SavGolayFilter(velVector, matCoeffSm); // smooth velocity

                SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 101, 1); //Differentatiate
                SignalUtils.SavGolayFilter(velVector, matCoeffSm);
                smootedVelAry = new double[cleanIdx];

                for (var i = 0; i < cleanIdx; i++)
                {
                    smootedVelAry[i] = (float)velVector[i + extendCountVel];
                }
            }

            var accAryDyna = new double[cleanIdx];

            // Acceleration comes from consecutive smoothed velocities over the real timestamp
            // spacing in seconds; going from 5.00 to 5.04 over 10 ms gives 4.0.
            for (var i = 0; i < cleanIdx - 1; i++)
            {
                // Must have the same array size as the smoothed velocity.
                accAryDyna[i] = ((smootedVelAry[i + 1] - smootedVelAry[i]) / ((container.TimestampList[i + 1] - container.TimestampList[i]) / (float)1000));
            }

            // The last element is a copy of the second last element.
            accAryDyna[accAryDyna.Length - 1] = accAryDyna[accAryDyna.Length - 2];

            // The acceleration is mirror-extended and smoothed with a 101-point first-order
            // window. The last element is not copied back, so it keeps its duplicated unsmoothed
            // value.
            velVector = (Dew.Math.Vector)GenericCalc.ExtendAndMirror(accAryDyna.Select(a => (float)a).ToArray(), extendCountVel, false);
            SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 101, 1); //Differentatiate
            SignalUtils.SavGolayFilter(velVector, matCoeffSm); // smooth acceleration

            for (var i = 0; i < cleanIdx - 1; i++)
            {
                accAryDyna[i] = ((float)velVector[i + extendCountVel]);
            }

            var forceInKgAry = new double[cleanIdx];
            var forceAry = new double[cleanIdx];
            var powerAry = new double[cleanIdx];
            var totalPowerAry = new double[cleanIdx];

            // Calc force and power (force from encoder is already corrected for acceleration of belt and things in kg.)
            for (var i = 0; i < cleanIdx; i++)
            {
                // Force per kilogram combines the signed sensor force over body weight, the drag
                // over body weight and the body's own acceleration; total power multiplies this by
                // velocity. powerAry uses only the unsigned sensor force, and forceAry converts
                // the force to kilogram-force by dividing by 9.80665. Force 160, body weight 80,
                // no drag and acceleration 2.0 give 4.0 per kilogram, or 0.0 in an Ovr test.
                double af = container.AfCoefficient * smootedVelAry[i] * smootedVelAry[i];

                forceInKgAry[i] = powerDirectionMult * (float)container.ForceList[i] / (float)container.PersonBodyWeight + (float)af / (float)container.PersonBodyWeight + accAryDyna[i];
                totalPowerAry[i] = forceInKgAry[i] * smootedVelAry[i];
                powerAry[i] = (float)container.ForceList[i] / (float)container.PersonBodyWeight * smootedVelAry[i];
                forceAry[i] = (float)container.ForceList[i] / (float)9.80665;

                if (powerDirectionMult == -1)
                {
                    if (accAryDyna[i] > 1.5f && (float)container.ForceList[i] > 30.0f)
                    {
                        // Avoid the errors that may occur when the person hit the sensor at the finish line.
                        if (cleanIdx == endIdx)
                        {
                            endIdx = i - 10;
                        }
                    }
                }
            }

            // Total power is smoothed with a 201-point second-order window, again leaving the last
            // element unsmoothed.
            velVector = (Dew.Math.Vector)GenericCalc.ExtendAndMirror(totalPowerAry.Select(a => (float)a).ToArray(), extendCountVel, false);
            SignalUtils.SavGolayImpulse(matCoeffSm, matCoeffImp, 201, 2); //Savitzky Golay - smooth total power
            SignalUtils.SavGolayFilter(velVector, matCoeffSm); // smooth total power
            for (var i = 0; i < cleanIdx - 1; i++)
            {
                totalPowerAry[i] = ((float)velVector[i + extendCountVel]);
            }
            container.AccelerationList.AddRange(Array.ConvertAll(accAryDyna, System.Convert.ToDouble));
            container.VelocityFilteredList.AddRange(Array.ConvertAll(smootedVelAry, System.Convert.ToDouble));
            container.ForcePrKgBwList.AddRange(Array.ConvertAll(forceInKgAry, System.Convert.ToDouble));
            container.PowerPrKgBwList.AddRange(Array.ConvertAll(powerAry, System.Convert.ToDouble));
            container.ForceInKgList.AddRange(Array.ConvertAll(forceAry, System.Convert.ToDouble));
            container.TotalPowerPrKgBwList.AddRange(Array.ConvertAll(totalPowerAry, System.Convert.ToDouble));

            // Timestamps and distances keep their original rate but are stored in the upsampled
            // lists that CopyContainerData reads.
            container.DistanceUpSampledList = container.DistanceList.ToList();
            container.TimeStampUpSampledList = container.TimestampList.ToList();

            return true;
        }

        #endregion
    }
}
