/*
 * Holds the shared pieces of the sprint and jump calculations. CalcParameters carries input arrays
 * and settings, and CalcBase is the serializable result object with per-sample arrays, summary
 * values, interval tables and fly-segment values for derived calculations to fill in, plus error
 * state that outside code can only read. CalcDataContainer carries one test's raw motion samples,
 * the lists of processed values and the settings behind them. ConvertMotionData splits
 * MotionDataList into the timestamp, distance, velocity and force lists that TruncateCodData then
 * relies on to locate a time window, and Clone gives an independent copy through a JSON round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Newtonsoft.Json;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    //! A class containing calc parameters.
    public class CalcParameters
    {
        /// <summary> Gets or sets the time.
        /// </summary>
        /// <value> The time.
        /// </value>
        public int[] Time { get; set; }

        /// <summary> Gets or sets the trigger start.
        /// </summary>
        /// <value> The trigger start.
        /// </value>
        public int TriggerStart { get; set; }

        /// <summary> Gets or sets the distance.
        /// </summary>
        /// <value> The distance.
        /// </value>
        public float[] Distance { get; set; }

        /// <summary> Gets or sets the velocity.
        /// </summary>
        /// <value> The velocity.
        /// </value>
        public float[] Velocity { get; set; }

        /// <summary> Gets or sets a dynamic force.
        /// </summary>
        /// <value> The dynamic force.
        /// </value>
        public float[] DynaForce { get; set; }

        /// <summary> Gets or sets the body weight.
        /// </summary>
        /// <value> The body weight.
        /// </value>
        public float BodyWeight { get; set; }

        /// <summary> Gets or sets height.
        /// </summary>
        /// <value> The height.
        /// </value>
        public float Height { get; set; }

        /// <summary> Gets or sets the sprint start threshold.
        /// </summary>
        /// <value> The sprint start threshold.
        /// </value>
        public float SprintStartThreshold { get; set; }

        /// <summary> Gets or sets the maximum velocity on 20 meters.
        /// </summary>
        /// <value> The velocity on 20 meters.
        /// </value>
        public double maxVelOn20M { get; set; } = 0;

        /// <summary> Skip end check.
        /// </summary>
        /// <value> Skip end check.
        /// </value>
        public bool skipEndCheck { get; set; } = false;

        /// <summary>
        /// Unlike maxVelOn20M and skipEndCheck, Condition has no initializer, so it holds the
        /// enum's default value until a caller sets it.
        /// </summary>
        public TestConditionCode Condition { get; set; }
    }


    //! Base class for all calculation objects.
    [Serializable]
    public abstract class CalcBase : IMlCalc
    {
        /// <summary> The maximum distance.
        /// </summary>
        protected float _maxDistance;

        /// <summary> true to calculate error.
        /// </summary>
        protected bool _calcError;

        /// <summary> The sprint start threshold.
        /// </summary>
        protected float _sprintStartThreshold;

        /// <summary> Gets or sets the time stamp array.
        /// </summary>
        /// <value> The time stamp array.
        /// </value>
        public virtual int[] TimeStampAry { get; set; }

        /// <summary> Gets or sets the distance array.
        /// </summary>
        /// <value> The distance array.
        /// </value>
        public virtual int[] DistanceAry { get; set; }

        /// <summary> Gets or sets a the distance in double array.
        /// </summary>
        /// <value> Array with the distance in double.
        /// </value>
        public virtual double[] DistanceAryD { get; set; }

        /// <summary> Acceleration as a double array.
        /// </summary>
        /// <value> Array with the acceleration.
        /// </value>
        public virtual double[] AccelerationAry { get; set; }

        /// <summary> Gets or sets the velocity un-filtered array.
        /// </summary>
        /// <value> The velocity un-filtered array.
        /// </value>
        public virtual float[] VelocityUnFilteredAry { get; set; }

        /// <summary> Gets or sets the velocity filtered array.
        /// </summary>
        /// <value> The velocity filtered array.
        /// </value>
        public virtual float[] VelocityFilteredAry { get; set; }

        /// <summary> Gets or sets the force-velocity filtered velocity array.
        /// </summary>
        /// <value> The force-velocity filtered velocity array.
        /// </value>
        public virtual float[] VelocityFVFilteredAry { get; set; }

        /// <summary> Gets or sets the force pr kg body weight array.
        /// </summary>
        /// <value> The force pr kg body weight array.
        /// </value>
        public virtual float[] ForcePrKgBwAry { get; set; }

        /// <summary> Gets or sets the power pr kg body weight array.
        /// </summary>
        /// <value> The power pr kg body weight array.
        /// </value>
        public virtual float[] PowerPrKgBwAry { get; set; }

        /// <summary> Gets or sets the power dyna array.
        /// </summary>
        /// <value> The power dyna array.
        /// </value>
        public virtual float[] PowerDynaAry { get; set; }

        /// <summary> The total power pr kg body weight array.
        /// </summary>
        /// <value> The force pr kg body weight array.
        /// </value>
        public virtual float[] TotalPowerPrKgBwAry { get; set; }

        /// <summary> Dynamic force expressed in kg array.
        /// </summary>
        /// <value> The dynamic force expressed in kg array.
        /// </value>
        public virtual float[] ForceDynaExpressedInKgAry { get; set; }

        /// <summary> Gets or sets the sprint time.
        /// </summary>
        /// <value> The sprint time.
        /// </value>
        public double SprintTime { get; set; }

        /// <summary> Gets or sets the peak velocity.
        /// </summary>
        /// <value> The peak velocity.
        /// </value>
        public virtual float PeakVelocity { get; set; }

        /// <summary> Gets or sets the time to peakvelocity.
        /// </summary>
        /// <value> The time to peakvelocity.
        /// </value>
        public virtual float TimeToPeakvelocity { get; set; }

        /// <summary> Gets or sets the distance to peakvelocity.
        /// </summary>
        /// <value> The distance to peakvelocity.
        /// </value>
        public virtual float DistanceToPeakvelocity { get; set; }

        /// <summary> Gets or sets the peak force pr kg body weight.
        /// </summary>
        /// <value> The peak force pr kg body weight.
        /// </value>
        public virtual float PeakForcePrKgBw { get; set; }

        /// <summary> Gets or sets the peak power pr kg body weight.
        /// </summary>
        /// <value> The peak power pr kg body weight.
        /// </value>
        public virtual float PeakPowerPrKgBw { get; set; }

        /// <summary> Gets or sets the average power pr kg body weight.
        /// </summary>
        /// <value> The average power pr kg body weight.
        /// </value>
        public virtual float AveragePowerPrKgBw { get; set; }

        /// <summary> Gets or sets the velocity at force drop.
        /// </summary>
        /// <value> The velocity at force drop.
        /// </value>
        public virtual float VelocityAtForceDrop { get; set; }

        /// <summary> Gets or sets the percent assistance at maximum velocity.
        /// </summary>
        /// <value> The percent assistance at maximum velocity.
        /// </value>
        public virtual float PercentAssistanceAtMaxVel { get; set; }

        /// <summary> Gets or sets the velocity at take off.
        /// </summary>
        /// <value> The velocity at take off.
        /// </value>
        public virtual float VelocityAtTakeOff { get; set; }

        /// <summary> Gets or sets the velocity at minus 5m in m/s.
        /// </summary>
        /// <value> The velocity at minus 5m.
        /// </value>
        public virtual float VelocityAtMinus5M { get; set; }

        /// <summary> Gets or sets the velocity at minus 10m in m/s.
        /// </summary>
        /// <value> The velocity at minus 10m.
        /// </value>
        public virtual float VelocityAtMinus10M { get; set; }

        /// <summary> Gets or sets the velocity at minus 15m in m/s.
        /// </summary>
        /// <value> The velocity at minus 15m.
        /// </value>
        public virtual float VelocityAtMinus15M { get; set; }

        /// <summary> Gets or sets the velocity scale high value in m/s.
        /// </summary>
        /// <value> The velocity scale high value.
        /// </value>
        public virtual float VelScaleHiVal { get; set; }

        /// <summary> Gets or sets the velocity scale low value in m/s.
        /// </summary>
        /// <value> The velocity scale low value.
        /// </value>
        public virtual float VelScaleLoVal { get; set; }

        /// <summary> Gets or sets the intervals in meter.
        /// </summary>
        /// <value> The intervals meter.
        /// </value>
        public virtual int[] IntervalsMeter { get; set; }

        /// <summary> Gets or sets the intervals in yard.
        /// </summary>
        /// <value> The intervals yard.
        /// </value>
        public virtual int[] IntervalsYard { get; set; }

        /// <summary> Gets or sets the velocity at 5 m intervals array.
        /// </summary>
        /// <value> The velocity at 5 m intervals array.
        /// </value>
        public virtual float[] VelocityAt5mIntervals { get; set; }

        /// <summary> Gets or sets the time in 5 meter intervals array.
        /// </summary>
        /// <value> The time at 5 m intervals array.
        /// </value>
        public virtual float[] TimeAt5mIntervals { get; set; }

        /// <summary>  Gets or sets the energy in 5 meter intervals array.
        /// </summary>
        /// <value> The Energy in 5m intervals array.
        /// </value>
        public virtual float[] EnergyAt5mIntervals { get; set; }

        /// <summary>  Gets or sets the Energy Bw in 5 meter intervals array.
        /// </summary>
        /// <value> The EnergyBw in 5m intervals array.
        /// </value>
        public virtual float[] EnergyBwAt5mIntervals { get; set; }

        /// <summary> Gets or sets the velocity at 5 yard intervals array.
        /// </summary>
        /// <value> The velocity at 5 yard intervals array.
        /// </value>
        public virtual float[] VelocityAt5YdIntervals { get; set; }

        /// <summary> Gets or sets the time in 5 yard intervals array.
        /// </summary>
        /// <value> The time at 5 yard intervals array.
        /// </value>
        public virtual float[] TimeAt5YdIntervals { get; set; }

        /// <summary>  Gets or sets the energy in 5 yard intervals array.
        /// </summary>
        /// <value> The Energy in 5m yard array.
        /// </value>
        public virtual float[] EnergyAt5YdIntervals { get; set; }

        /// <summary>  Gets or sets the Energy Bw in 5 yard intervals array.
        /// </summary>
        /// <value> The EnergyBw in 5yd intervals array.
        /// </value>
        public virtual float[] EnergyBwAt5YdIntervals { get; set; }

        /// <summary> Gets or sets the velocity at 1 m intervals array.
        /// </summary>
        /// <value> The velocity at 1 m intervals array.
        /// </value>
        public virtual float[] VelocityAt1mIntervals { get; set; }

        /// <summary> Gets or sets the time in 1 meter intervals array.
        /// </summary>
        /// <value> The time at 1 m intervals array.
        /// </value>
        public virtual float[] TimeAt1mIntervals { get; set; }
    
        /// <summary> Gets or sets the time stamp at start fly 10m.
        /// </summary>
        /// <value> The time stamp at start fly 10m.
        /// </value>
        public virtual int TimeStampAtStartFly10m { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 10m.
        /// </summary>
        /// <value> The time stamp at end fly 10m.
        /// </value>
        public virtual int TimeStampAtEndFly10m { get; set; }

        /// <summary> Gets or sets the fly 10 m time.
        /// </summary>
        /// <value> The fly 10 m time.
        /// </value>
        public virtual float Fly10mTime { get; set; }

        /// <summary> Gets or sets the fly 10m velocity.
        /// </summary>
        /// <value> The fly 10m velocity.
        /// </value>
        public virtual float Fly10mVel { get; set; }

        /// <summary> Gets or sets the time stamp at start fly 20m.
        /// </summary>
        /// <value> The time stamp at start fly 20m.
        /// </value>
        public virtual int TimeStampAtStartFly20m { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 20m.
        /// </summary>
        /// <value> The time stamp at end fly 20m.
        /// </value>
        public virtual int TimeStampAtEndFly20m { get; set; }

        /// <summary> Gets or sets the fly 20 m time.
        /// </summary>
        /// <value> The fly 20 m time.
        /// </value>
        public virtual float Fly20mTime { get; set; }

        /// <summary> Gets or sets the fly 20m velocity.
        /// </summary>
        /// <value> The fly 20m velocity.
        /// </value>
        public virtual float Fly20mVel { get; set; }

        /// <summary> Gets or sets the fly 20 m step frequency.
        /// </summary>
        /// <value> The fly 20 m step frequency.
        /// </value>
        public virtual float Fly20mStepFrequency { get; set; }

        /// <summary> Gets or sets the fly 20 m step length.
        /// </summary>
        /// <value> The fly 20 m step length.
        /// </value>
        public virtual float Fly20mStepLength { get; set; }

        /// <summary> Gets or sets the time stamp at start fly 30m.
        /// </summary>
        /// <value> The time stamp at start fly 30m.
        /// </value>
        public virtual int TimeStampAtStartFly30m { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 30m.
        /// </summary>
        /// <value> The time stamp at end fly 30m.
        /// </value>
        public virtual int TimeStampAtEndFly30m { get; set; }

        /// <summary> Gets or sets the fly 30 m time.
        /// </summary>
        /// <value> The fly 30 m time.
        /// </value>
        public virtual float Fly30mTime { get; set; }

        /// <summary> Gets or sets the fly 30m velocity.
        /// </summary>
        /// <value> The fly 30m velocity.
        /// </value>
        public virtual float Fly30mVel { get; set; }

        /// <summary> Gets or sets the fly 30 m step frequency.
        /// </summary>
        /// <value> The fly 30 m step frequency.
        /// </value>
        public virtual float Fly30mStepFrequency { get; set; }

        /// <summary> Gets or sets the fly 30 m step length.
        /// </summary>
        /// <value> The fly 30 m step length.
        /// </value>
        public virtual float Fly30mStepLength { get; set; }

        /// <summary> Gets or sets the time stamp at start fly 10Yd.
        /// </summary>
        /// <value> The time stamp at start fly 10Yd.
        /// </value>
        public virtual int TimeStampAtStartFly10Yd { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 10Yd.
        /// </summary>
        /// <value> The time stamp at end fly 10Yd.
        /// </value>
        public virtual int TimeStampAtEndFly10Yd { get; set; }

        /// <summary> Gets or sets the fly 10 Yd time.
        /// </summary>
        /// <value> The fly 10 Yd time.
        /// </value>
        public virtual float Fly10YdTime { get; set; }

        /// <summary> Gets or sets the fly 10Yd velocity.
        /// </summary>
        /// <value> The fly 10Yd velocity.
        /// </value>
        public virtual float Fly10YdVel { get; set; }

        /// <summary> Gets or sets the time stamp at start fly 20Yd.
        /// </summary>
        /// <value> The time stamp at start fly 20Yd.
        /// </value>
        public virtual int TimeStampAtStartFly20Yd { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 20Yd.
        /// </summary>
        /// <value> The time stamp at end fly 20Yd.
        /// </value>
        public virtual int TimeStampAtEndFly20Yd { get; set; }

        /// <summary> Gets or sets the fly 20 Yd time.
        /// </summary>
        /// <value> The fly 20 Yd time.
        /// </value>
        public virtual float Fly20YdTime { get; set; }

        /// <summary> Gets or sets the fly 20Yd velocity.
        /// </summary>
        /// <value> The fly 20Yd velocity.
        /// </value>
        public virtual float Fly20YdVel { get; set; }

        /// <summary> Gets or sets the time stamp at start fly 30Yd.
        /// </summary>
        /// <value> The time stamp at start fly 30Yd.
        /// </value>
        public virtual int TimeStampAtStartFly30Yd { get; set; }

        /// <summary> Gets or sets the time stamp at end fly 30Yd.
        /// </summary>
        /// <value> The time stamp at end fly 30Yd.
        /// </value>
        public virtual int TimeStampAtEndFly30Yd { get; set; }

        /// <summary> Gets or sets the fly 30 Yd time.
        /// </summary>
        /// <value> The fly 30 Yd time.
        /// </value>
        public virtual float Fly30YdTime { get; set; }

        /// <summary> Gets or sets the fly 30Yd velocity.
        /// </summary>
        /// <value> The fly 30Yd velocity.
        /// </value>
        public virtual float Fly30YdVel { get; set; }
    
        /// <summary> Gets or sets the time stamp at start.
        /// </summary>
        /// <value> The time stamp at start.
        /// </value>
        public virtual int TimeStampAtStart { get; set; }

        /// <summary> Gets or sets a value indicating whether to use max distance.
        /// </summary>
        /// <value> True if use maximum distance, false if not.
        /// </value>
        public virtual bool UseMaxDistance { get; set; }

        /// <summary> Gets or sets the acceleration power in W/kg body weight.
        /// </summary>
        /// <value> The acceleration power.
        /// </value>
        public virtual float AccPowerPrKgBw { get; set; }

        /// <summary> Gets or sets the deceleration power in W/kg body weight.
        /// </summary>
        /// <value> The deceleration power.
        /// </value>
        public virtual float DecPowerPrKgBw { get; set; }

        /// <summary> Gets or sets the Deceleration/acceleration power index.
        /// <para> This is the the Deceleration/acceleration index i.e.
        /// <c> DecPowerPrKgBw / AccPowerPrKgBw </c>.
        /// </para>
        /// </summary>
        /// <value> The deceleration/acceleration power index.
        /// </value>
        public virtual float DecAccPowerIndex { get; set; }

        /// <summary> Gets or sets the deceleration moment impulse in unit Ns/kg body weight.
        /// <para> The decelleration momemt impulse is the deceleration force multiplied by
        /// the sample time (2.5 ms) - summed for all data points in the deceleration phase. </para>
        /// </summary>
        /// <value> The deceleration moment impulse.
        /// </value>
        public virtual float DecMomentImpulsePrKgBw { get; set; }

        /// <summary> Gets or sets the deceleration force pr kg body weight.
        /// </summary>
        /// <value> The deceleration force.
        /// </value>
        public virtual float DecForcePrKgBw { get; set; }

        /// <summary> Gets or sets the averave deceleration in m/s2.
        /// </summary>
        /// <value> The average deceleration.
        /// </value>
        public virtual float AvgDeceleration { get; set; }
      
        /// <summary> Gets or sets the early deceleration in m/s2.
        /// </summary>
        /// <value> The early deceleration.
        /// </value>
        public virtual float EarlyDeceleration { get; set; }

        /// <summary> Gets or sets the late deceleration in m/s2.
        /// </summary>
        /// <value> The late deceleration.
        /// </value>
        public virtual float LateDeceleration { get; set; }

        /// <summary> Deceleration ratio (Early/Late)= ratio telling how much early deceleration (first 1 meter)
        /// compared to latter deceleration.</summary>
        /// <value> The deceleration ratio.
        /// </value>
        public virtual float DecelerationRatio { get; set; }

        /// <summary> Deceleration/acceleration ratio (Deceleration/acceleration)= ratio telling how much deceleration per meter
        /// compared to acceleration.</summary>
        /// <value> The DecelAccelRatio .
        /// </value>
        public virtual float DecelAccelRatio { get; set; }

        /// <summary> Gets or sets the distance to stop in m.
        /// </summary>
        /// <value> The distance to stop.
        /// </value>
        public virtual float DistanceToStop { get; set; }

        /// <summary> Gets or sets the time to stop in s.
        /// </summary>
        /// <value> The time to stop.
        /// </value>
        public virtual float TimeToStop { get; set; }

        /// <summary> Gets or sets the maximum distance.
        /// </summary>
        /// <value> The maximum distance.
        /// </value>
        public virtual float MaxDistance
        {
            // MaxDistance only wraps the protected _maxDistance, so a derived class that writes
            // the field directly is seen through this property too.
            get
            {
                return _maxDistance;
            }

            set 
            {
                // No range check is made here, so zero or negative distances are stored as given.
                _maxDistance = value;
            }
        }

        /// <summary> true if the calc error.
        /// </summary>
        /// <value> Return true if calc error otherwise false.
        /// </value>
        public bool CalcError 
        {
            // CalcError has no setter; it changes only when a derived class writes _calcError, and
            // ErrorMessage likewise has a protected setter, so outside code can read the error
            // state but never set it.
            get 
            {
                return _calcError;
            }
        }


        /// <summary> Gets the error message.
        /// </summary>
        /// <value> The error message.
        /// </value>
        public string ErrorMessage { get; protected set; }

        /// <summary> Gets or sets the position of fly 10 meter start
        /// </summary>
        /// <value> Position at start 10 meter fly.
        /// </value>
        public virtual float Fly10mStartPos { get; set; }

        /// <summary> Gets or sets the position of fly 20 meter start
        /// </summary>
        /// <value> Position at start 20 meter fly.
        /// </value>
        public virtual float Fly20mStartPos { get; set; }

        /// <summary> Gets or sets the position of fly 30 meter start
        /// </summary>
        /// <value> Position at start 30 meter fly.
        /// </value>
        public virtual float Fly30mStartPos { get; set; }

        /// <summary> Gets or sets the position of fly 10 yard start
        /// </summary>
        /// <value> Position at start 10 yard fly.
        /// </value>
        public virtual float Fly10YdStartPos { get; set; }

        /// <summary> Gets or sets the position of fly 20 yard start
        /// </summary>
        /// <value> Position at start 20 yard fly.
        /// </value>
        public virtual float Fly20YdStartPos { get; set; }

        /// <summary> Gets or sets the position of fly 30 yard start
        /// </summary>
        /// <value> Position at start 30 yard fly.
        /// </value>
        public virtual float Fly30YdStartPos { get; set; }

        /// <summary>
        /// HaveImpactProfile is get-only with no initializer, so on CalcBase it always reads false;
        /// being virtual, a derived class can override it to return true.
        /// </summary>
        public virtual bool HaveImpactProfile { get; }
        public virtual double ImpactMaxValue { get; set; }
        /// <summary>
        /// None of these list properties has an initializer, so each stays null until assigned and
        /// readers must check for null before iterating.
        /// </summary>
        public virtual List<Point> ImpactProfile { get; set; }
        public virtual List<Point> ImpactProfileTot { get; set; }
        public virtual List<Point> ImpactProfileUpper10 { get; set; }
        public virtual int StartDistanceOffset { get; set; }
        public virtual List<Point> TimeDist { get; set; }
        public virtual List<Point> TimeVel { get; set; }

        /// <summary>
        /// The field: target puts NonSerialized on the auto-property's backing field, because the
        /// attribute may only be applied to fields.
        /// </summary>
        [field: NonSerialized]
        // don't serialize, difficult structure. recalculated each time
        public virtual List<(int contactTime, int flightTime)> ContactTimeFlightTime { get; set; }

        /// <summary>
        /// Unlike its neighbours, AngVeltcAngVeltr has no NonSerialized attribute, so its pairs are
        /// written whenever a CalcBase is serialized through its Serializable marking.
        /// </summary>
        public virtual List<(int angVeltc, int angVeltr)> AngVeltcAngVeltr { get; set; }

        [field: NonSerialized]
        // don't serialize, difficult structure. recalculated each time
        public virtual List<(int stepIndex, double impulse)> LegExtensionBrakeImpulse { get; set; }

        /// <summary>
        /// Get result values for all intervals in meters
        /// List of result values. One per interval. f.ex. 20 or 40 m sprint returns 4 or 8 intervals.
        /// The returned data is a Tuple data structure:
        /// (intervalDistance, intervalTime, raceTime, meanVelocity, meanEnergyBw)
        /// </summary>
        public virtual List<(double, double, double, double, double)> GetIntervalsDataInM()
        {
            // The base returns an empty list rather than null, so callers can always iterate the
            // result; rows appear only when a derived class overrides this method.
            return new();
        }

        /// <summary>
        /// Get result values for all intervals in yards
        /// List of result values. One per interval. f.ex. 20 or 40 m sprint returns 4 or 8 intervals.
        /// The returned data is a Tuple data structure:
        /// (intervalDistance, intervalTime, raceTime, meanVelocity, meanEnergyBw)
        /// </summary>
        public virtual List<(double, double, double, double, double)> GetIntervalsDataInYd()
        {
            // As with the metric version, the base yields an empty list, and callers should read
            // an empty result as no yard intervals being available.
            return new();
        }

    }

    /// <summary>
    /// Groups one test's input samples with every list derived from them and the settings used, so
    /// the whole calculation state can be passed around, copied with Clone or cut to a window with
    /// TruncateCodData. The lists are public fields initialized to empty lists, so none is null
    /// unless a caller assigns null.
    /// </summary>
    public class CalcDataContainer
    {
        /// <summary>
        /// TimestampList, DistanceList, VelocityList and ForceList stay index-aligned:
        /// ConvertMotionData fills all four from the same ordered samples, and TruncateCodData cuts
        /// all four with the same start index and length.
        /// </summary>
        public List<int> TimestampList = new();
        public List<double> DistanceList = new();
        public List<double> VelocityList = new();
        public List<double> ForceList = new();

        /// <summary>
        /// Each entry's key fixes the sample order and its value array holds, by position, the
        /// timestamp as a boxed int, then distance, velocity and force, each converted to double;
        /// an array with fewer than four items makes ConvertMotionData return false.
        /// </summary>
        public List<KeyValuePair<int, object[]>> MotionDataList = new();

        /// <summary>
        /// TimestampListCleaned, DistanceListCleaned, VelocityListCleaned and
        /// VelocityUnFilteredList are not touched by TruncateCodData, so after a cut they still
        /// cover the whole test while the other lists cover only the window.
        /// </summary>
        public List<int> TimestampListCleaned = new();
        /// <summary>
        /// TruncateCodData indexes DistanceUpSampledList, VelocityFilteredList, ForcePrKgBwList,
        /// PowerPrKgBwList and AccelerationList with the positions it finds in
        /// TimeStampUpSampledList, so each must reach at least the window's end position there or
        /// GetRange throws.
        /// </summary>
        public List<int> TimeStampUpSampledList = new();
        public List<double> DistanceListCleaned = new();
        public List<double> DistanceUpSampledList = new();
        public List<double> VelocityListCleaned = new();
        public List<double> ForcePrKgBwList = new();
        public List<double> PowerPrKgBwList = new();
        public List<double> VelocityFilteredList = new();
        public List<double> VelocityUnFilteredList = new();
        public List<double> AccelerationList = new();
        public List<double> ForceInKgList = new();
        public List<double> TotalPowerPrKgBwList = new();
        public TestConditionCode TestCondition { get; set; }
        public SensorTechnology SensorTechnology { get; set; }
        public bool UseMaxDistance { get; set; }
        public bool SingleCycleCodTest { get; set; }
        public bool AbsoluteVelocity { get; set; }
        public int TriggerStart { get; set; }
        public int SampleInterval { get; set; }
        public double PersonBodyWeight { get; set; }
        public double PersonHeight { get; set; }
        public double MaxVelOn20M { get; set; }
        public double MaxDistance { get; set; }
        public double AfCoefficient { get; set; }
        public double ExternalForce { get; set; }
        /// <summary>
        /// The names leftBound, rightBound and direction exist only in source; JSON writing, as
        /// used by Clone, stores value tuples as Item1, Item2 and Item3 and reads them back by
        /// position.
        /// </summary>
        public (int leftBound, int rightBound, Telerik.Windows.Controls.Direction direction) CodTestSegment { get; set; }
        public string ErrorMessage { get; set; }
        public double SprintTime { get; set; }

        /// <summary>
        /// Gets or sets the running distance during test.
        /// </summary>
        /// <value> The speed sprint distance.
        /// </value>
        public double RunDistance { get; set; }

        /// <summary>
        /// Returns false without touching any list when MotionDataList is empty; otherwise it
        /// replaces all four lists, whatever they held. Example: entries with keys 2 and 1 and
        /// values {20, 0.5f, 1.1f, 30} and {10, 0.0f, 0.9f, 28} give TimestampList {10, 20} and
        /// DistanceList {0.0, 0.5}, because every projection sorts by key first.
        /// </summary>
        public bool ConvertMotionData()
        {
            if (!MotionDataList.Any())
                return false;

            try
            {
                // The (int) cast unboxes, so position 0 must hold a boxed int exactly, and a boxed
                // long or double throws InvalidCastException, caught below; the (double)(dynamic)
                // casts resolve the conversion at run time, so a boxed int, float or double all
                // become double.
                TimestampList = MotionDataList.OrderBy(a => a.Key).Select(a => (int)a.Value[0]).ToList();
                DistanceList = MotionDataList.OrderBy(a => a.Key).Select(a => (double)(dynamic)a.Value[1]).ToList();
                VelocityList = MotionDataList.OrderBy(a => a.Key).Select(a => (double)(dynamic)a.Value[2]).ToList();
                ForceList = MotionDataList.OrderBy(a => a.Key).Select(a => (double)(dynamic)a.Value[3]).ToList();
            }
            catch (Exception e)
            {
                // IoC.Get is Caliburn.Micro's service locator and the exception is only logged as
                // a warning. The lists are assigned one at a time, so any list assigned before the
                // failing one keeps its new values when false is returned.
                IoC.Get<Castle.Core.Logging.ILogger>().Warn(e.Message);
                return false;
            }

            return true;
        }
        
        public CalcDataContainer Clone()
        {
            // Newtonsoft.Json writes every public field and public read/write property, so the
            // lists, settings and error text all take part in the copy.
            string serializedContainer = JsonConvert.SerializeObject(this);
            // Reading creates new List instances, so changing the clone's lists leaves the
            // original unchanged; items typed as object, such as the MotionDataList value arrays,
            // come back with the types JSON reading gives them, for example whole numbers as long.
            return JsonConvert.DeserializeObject<CalcDataContainer>(serializedContainer);
        }

        /// <summary>
        /// Cuts the lists to the window from the first timestamp, inclusive, to the second,
        /// exclusive, and multiplies the distance, velocity, force-per-kg, power-per-kg and
        /// acceleration values by the third element, while ForceList, ForceInKgList and
        /// TotalPowerPrKgBwList are cut but not scaled. Example: TimestampList {0,10,20,30,40} with
        /// segment (10,30,-1) gives startIndex 1 and length 2, so TimestampList becomes {10,20} and
        /// a DistanceList of {0,1,2,3,4} becomes {-1,-2}. If either timestamp is missing, IndexOf
        /// returns -1 and GetRange throws.
        /// </summary>
        public void TruncateCodData((int,int, int) dataSegment)
        {
            int startIndex = TimestampList.IndexOf(dataSegment.Item1);
            int length = TimestampList.IndexOf(dataSegment.Item2) - startIndex;
            // This check has to come before TimestampList is replaced by the shorter window, or
            // the counts would differ even for data that was never up-sampled. With 400 raw and
            // 400 up-sampled timestamps the raw index range is reused for the processed lists.
            bool isUpSampled = TimestampList.Count != TimeStampUpSampledList.Count;

            TimestampList = new(TimestampList.GetRange(startIndex, length));
            // Select applies the factor to every value before the copy, so a factor of 1 keeps the
            // values and -1 flips their sign.
            DistanceList = new (DistanceList.GetRange(startIndex, length).Select(a => a*dataSegment.Item3));
            VelocityList = new (VelocityList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));
            ForceList = new (ForceList.GetRange(startIndex, length));

            // When the counts differ, the window is found again by timestamp: with up-sampled
            // timestamps {0,5,10,15,20,25,30} and segment (10,30), the new indexes are 2 and 6,
            // giving length 4 instead of the raw length.
            if (isUpSampled)
            {
                (int newStartIndex, int newEndIndex) = GetNewIndexes((dataSegment.Item1, dataSegment.Item2));
                startIndex = newStartIndex;
                length = newEndIndex - startIndex;
            }
            
            // Each cut list is copied into a new List, so the truncated lists share no storage
            // with the previous ones.
            TimeStampUpSampledList = new(TimeStampUpSampledList.GetRange(startIndex, length));
            DistanceUpSampledList = new(DistanceUpSampledList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));
            VelocityFilteredList = new(VelocityFilteredList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));
            ForcePrKgBwList = new(ForcePrKgBwList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));
            PowerPrKgBwList = new(PowerPrKgBwList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));
            AccelerationList = new(AccelerationList.GetRange(startIndex, length).Select(a => a * dataSegment.Item3));

            // ForceInKgList and TotalPowerPrKgBwList are cut only when non-empty, so a test that
            // never produced them keeps empty lists instead of making GetRange throw; the lists
            // above have no such check and must be filled.
            if (ForceInKgList.Any())
            {
                ForceInKgList = new(ForceInKgList.GetRange(startIndex, length));
            }

            if (TotalPowerPrKgBwList.Any())
            {
                TotalPowerPrKgBwList = new(TotalPowerPrKgBwList.GetRange(startIndex, length));
            }
        }

        /// <summary>
        /// Looks up both window timestamps in TimeStampUpSampledList; a missing start falls back to
        /// index 0, so the window then begins at the first up-sampled sample, while a missing end
        /// stays -1, which makes the caller's length negative and GetRange throw.
        /// </summary>
        private (int, int) GetNewIndexes((int, int) dataSegment)
        {
            int start = TimeStampUpSampledList.IndexOf(dataSegment.Item1);
            int end = TimeStampUpSampledList.IndexOf(dataSegment.Item2);

            if (start < 0)
                start = 0;

            return (start, end);
        }
    }
}
