/*
 * Turns packets from a linear speed/force sensor into timestamped rows. After a recording, it adds
 * calculated force, power and velocity values to those rows. ProcessData decodes each packet,
 * applies the gear scaling and the mode offset, and raises one event per point. It also keeps the
 * latest raw position so a later ZeroSet can adopt it as the new offset. SetTableParameters picks
 * the operating mode, which fixes the offset and decides whether distance and velocity are
 * inverted. ExtendCollection hands the stored rows to either the change-of-direction calculation
 * or the sprint calculation, then widens every row to twelve slots with the results.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Caliburn.Micro;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class DynaSpeedSensor : Sensor
    {
        /// <summary>
        /// Position subtracted from each raw distance. It is set to the fixed value of the
        /// operating mode, or through ZeroSet to the latest raw position.
        /// </summary>
        public float Offset { get; private set; }

        /// <summary>
        /// Latest raw scaled distance seen by ProcessData, after any 2-gear halving. ZeroSet()
        /// passes it on as the new offset.
        /// </summary>
        private float _tempOffset;

        /// <summary>
        /// 0 selects the 1.7 offset and normal direction; 1 selects the 6.0 offset and makes
        /// ProcessData reverse distance and velocity.
        /// </summary>
        public int OpMode { get; private set; }

        public float SafetyDistance { get; private set; }

        /// <summary>
        /// When true, ProcessData raises no point, so no data from a packet reaches listeners.
        /// </summary>
        public bool SkipDataSending { get; set; }

        /// <summary>
        /// Raw scaled distance of the last decoded point, with no offset applied.
        /// </summary>
        public float AbsDistance { get; private set; }

        private float _pullInSpeed;

        public float PullInSpeed
        {
            get => _pullInSpeed;
            set
            {
                _pullInSpeed = value;
                NotifyOnPropertyChanged();
            }
        }

        private bool _disableOffsetUpdate;

        /// <summary>
        /// Blocks ZeroSet from changing Offset; SetTableParameters still sets it.
        /// </summary>
        public bool DisableOffsetUpdate
        {
            get => _disableOffsetUpdate;
            set
            {
                if (value == _disableOffsetUpdate)
                {
                    return;
                }

                _disableOffsetUpdate = value;
            }
        }

        // Needed because with the extra 2 gear in the monitor device the force is represented
        // at half value in force/velocity graphs. The normal 1 gear setup has no such issue.
        internal bool Dyna2Gear { get; set; }

        public DynaSpeedSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        /// <summary>
        /// Stores the offset, announces it to the test view through the event aggregator on the UI
        /// thread, and logs it. Does nothing while DisableOffsetUpdate is set.
        /// </summary>
        private void ZeroSet(float offset)
        {
            if (!DisableOffsetUpdate)
            {
                Offset = offset;
                var message = new MessageForTestView(MessageActions.DynaOffsetUpdated, Offset);
                IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);
                IoC.Get<Castle.Core.Logging.ILogger>().Info($"Dyna Offset applied. Offset is {Offset}");
            }
        }

        /// <summary>
        /// Writes distances into slot 3 of the rows in key order, pairing the n-th row with
        /// distances[n]. Rows past the end of the array keep their old distance.
        /// </summary>
        private  void UpdateDistance(ObjectArrayDictionary2 collection, float[] distances)
        {
            var i = 0;
            foreach (var item in collection.OrderBy(a => a.Key))
            {
                var val = item.Value;
                if (i >= distances.Length)
                {
                    return;
                }
                val[3] = distances[i];
                i++;
            }
            return;
        }

        /// <summary>
        /// An argument at -1 or below is ignored. Example: SetTableParameters(opMode: 1) sets
        /// OpMode 1 and Offset 6.0 and keeps SafetyDistance as it was.
        /// </summary>
        public void SetTableParameters(int opMode = -1, float safetyDistance = -1f, float offset = -1f)
        {
            // A supplied offset re-applies the fixed value of the mode that is current before
            // opMode is handled; the passed number is not used as the offset.
            if (offset > -1f)
            {
                if (OpMode == 0) // Mode  1.7
                {
                    Offset = 1.7f;
                }
                else if (OpMode == 1) // Mode  6.0
                {
                    Offset = 6.0f;
                }
            }

            // Runs after the offset branch, so when both arguments are given the new mode's value
            // is the one kept.
            if (opMode > -1)
            {
                OpMode = opMode;
                if (opMode == 0) // Mode  1.7
                {
                    Offset = 1.7f;
                }
                else if (opMode == 1) // Mode  6.0
                {
                    Offset = 6.0f;
                }
            }

            if (safetyDistance > -1f)
            {
                SafetyDistance = safetyDistance;
            }
        }

        /// <summary>
        /// Takes the latest raw position seen by ProcessData as the new zero.
        /// </summary>
        public override void ZeroSet()
        {
            ZeroSet(_tempOffset);
        }

        /// <summary>
        /// Packet layout: bytes 0–3 hold the first point's timestamp, byte 4 the step between
        /// points (divided by 10), byte 5 the point count. Then come 12 bytes per point with
        /// velocity, distance and force as floats. Example: point 2 starts at byte 6 + 2 × 12 = 30.
        /// </summary>
        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var nextTimestamp = BitConverter.ToInt32(data, 0);
            var numOfPoints = data[5];

            for (var i = 0; i < numOfPoints; i++)
            {
                var rawVelocity = BitConverter.ToSingle(data, 6 + (i * 12));
                var rawScaledDistance = BitConverter.ToSingle(data, 10 + (i * 12));
                var rawScaledForce = BitConverter.ToSingle(data, 14 + (i * 12));

                // A local copy, so the 2-gear halving never changes the stored Offset.
                var tempOffset = Offset;
                // 2-gear setup: velocity, distance and offset are halved and force doubled, so the
                // force/velocity graphs show force at full value.
                if (Dyna2Gear)
                {
                    rawVelocity /= 2;
                    rawScaledDistance /= 2;
                    tempOffset /= 2;
                    rawScaledForce *= 2;
                }

                // Example: raw 2.5 with Offset 1.7 gives distance 0.8. In mode 1 with Offset 6.0,
                // raw 5.2 gives 0.8 and the velocity sign flips.
                var distance = rawScaledDistance - tempOffset;
                _tempOffset = rawScaledDistance;
                AbsDistance = rawScaledDistance;

                if (OpMode == 1) // CMJ setup
                {
                    distance = tempOffset - rawScaledDistance;
                    rawVelocity = -rawVelocity;
                }

                // Row layout used by ExtendCollection: 0 timestamp, 1 velocity, 2 raw distance, 3
                // offset distance, 4 force.
                var data1 = new object[]
                {
                    nextTimestamp,
                    rawVelocity,
                    rawScaledDistance,
                    distance,
                    rawScaledForce
                };

                var e = new DataReceivedEventArgs { Data = data1, Sensor = this };

                // Integer division: a step byte of 50 moves the next point on by 5. The event
                // built above already holds the current timestamp.
                nextTimestamp += data[4] / 10;
                e.ShouldPlot = true;
                e.ShouldSave = true;
                // Skips raising this point, yet its raw distance is already stored for ZeroSet().
                if (SkipDataSending)
                {
                    continue;
                }

                OnDataReceived(e);
            }
        }

        /// <summary>
        /// Arguments are optional and matched by key. A present value is unboxed, so it must be
        /// boxed as exactly the type cast here (float, int, double, bool or the enum), or the cast
        /// throws. After either branch the collection is marked extended, even when a calculation
        /// reported an error.
        /// </summary>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            var bodyWeight = 0.0f;
            var height = 0.0f;
            var condition = TestConditionCode.None;
            var triggerStart = 0;
            var forcePulling = 0d;
            var startThreshold = 0.0f;
            var maxVelOn20M = 0.0f;
            var singleCodCycle = false;

            var kvp = args.FirstOrDefault(a => a.Key == ArgKeys.weight);
            if (!kvp.IsDefault())
            {
                bodyWeight = (float)kvp.Value;
            }

            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.height);
            if (!kvp.IsDefault())
            {
                height = (float)kvp.Value;
            }

            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.condition);
            if (!kvp.IsDefault())
            {
                condition = (TestConditionCode) kvp.Value;
            }

            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.triggerStart);
            if (!kvp.IsDefault())
            {
                triggerStart = (int)kvp.Value;
            }

            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.pullingForce);
            if (!kvp.IsDefault())
            {
                forcePulling = (double)kvp.Value;
            }

            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.startThreshold);
            if (!kvp.IsDefault())
            {
                startThreshold = (float)kvp.Value;
            }
            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.personVelOn20m);
            if (!kvp.IsDefault())
            {
                maxVelOn20M = (float)kvp.Value;
            }
            kvp = args.FirstOrDefault(a => a.Key == ArgKeys.singleCodCycle);
            if (!kvp.IsDefault())
            {
                singleCodCycle = (bool)kvp.Value;
            }

            //Special handling for Acceleration Deceleration if the Dyna is in "simulated" mode
            if (condition == TestConditionCode.Cod)
            {
                //DPEoRBK-207 Reset list order
                var sortedList = collection.OrderBy(a => a.Key).Select(a => new KeyValuePair<int, object[]>(a.Key, [a.Value[0], a.Value[3], a.Value[1], a.Value[4]])).ToList();
                // The list built above reorders each row to time, distance, velocity, force. The
                // container also carries body weight and height for the per-kilogram values.
                var container = new CalcDataContainer
                {
                    MotionDataList = sortedList,
                    SensorTechnology = SensorTechnology.dynaSpeed,
                    TestCondition = condition,
                    PersonBodyWeight = bodyWeight,
                    PersonHeight = height,
                    MaxVelOn20M = maxVelOn20M,
                    SingleCycleCodTest = singleCodCycle
                };
                var calc = new AccelerationDecelerationCalc();
                //Calculating the "simulated" dyna data used for the graphs
                var error = calc.PrepareCodCalculationData(container);
                // A false return means success. Result lists are read by position, so row i in key
                // order takes element i of each list. On an error the rows are left untouched.
                if (!error)
                {
                    var i = 0;
                    // OrderBy buffers the entries when enumeration starts, so replacing values
                    // inside the loop does not disturb it.
                    foreach (var item in collection.OrderBy(t => t.Key))
                    {
                        // Widened to twelve slots: 5 force per kg body weight, 6 power per kg, 7
                        // total power per kg, 8 filtered velocity, 9 force in kg, and 10–11 the
                        // sprint velocity/force pair, which stays zero for this test.
                        var val = new object[12];
                        for (var j = 0; j < item.Value.Length; j++)
                        {
                            val[j] = item.Value[j];
                        }
                        if (!error)
                        {
                            val[5] = (float)container.ForcePrKgBwList[i];
                            val[6] = (float)container.PowerPrKgBwList[i];
                            val[7] = (float)container.TotalPowerPrKgBwList[i];
                            val[8] = (float)container.VelocityFilteredList[i];
                            val[9] = (float)container.ForceInKgList[i];
                            val[10] = 0.0f;
                            val[11] = 0.0f;
                        }
                        else
                        {
                            val[5] = 0.0f;
                            val[6] = 0.0f;
                            val[7] = 0.0f;
                            val[8] = 0.0f;
                            val[9] = 0.0f;
                            val[10] = 0.0f;
                        }
                        collection[item.Key] = val;
                        i++;
                    }
                }
            }
            else
            {
                //Setting up global variables
                float lastDistance;
                // Holds the last row, whose offset distance is compared with the fifth row from
                // the end. At least five rows are needed, or ElementAt throws. Example: 2.45
                // against 2.10 differs by 0.35, more than 0.2, so the last five rows are removed.
                var first = collection.OrderBy(t => t.Key).Last();
                lastDistance = (float)first.Value[3];
                first = collection.OrderBy(t => t.Key).ElementAt(collection.Count - 5);
                var firstDistance = (float)first.Value[3];
                if (Math.Abs(lastDistance - firstDistance) > 0.2)
                {
                    //Remove distance from last 5 objects in the line to prevent setting the active jump without the line spending any time at all on the motion point
                    foreach (var item in MoreEnumerable.TakeLast(collection.OrderBy(t => t.Key), 5).ToList())
                    {
                        collection.Remove(item.Key);
                    }
                }

                // Four parallel arrays in key order, where index n in each belongs to the same
                // row. The filling loop below relies on that pairing.
                var timeCollectionDist = collection.OrderBy(t => t.Key).Select(kvp => (int)kvp.Value[0]).ToArray();
                var distCollection = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[3]).ToArray();
                var velCollection = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
                var forceCollection = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[4]).ToArray();

                //Sprint measure calculation part
                var dyn = new DynaSpeedCalc();

                var param = new CalcParameters()
                {
                    Time = timeCollectionDist,
                    Distance = distCollection,
                    Velocity = velCollection,
                    DynaForce = forceCollection,
                    BodyWeight = bodyWeight,
                    Height = height,
                    Condition = condition,
                    TriggerStart = triggerStart,
                    SprintStartThreshold = startThreshold
                };

                // Returns true on failure.
                var calcError = dyn.CalculateSprint(param);

                bool sprintCalc = false;
                var timeOffset = 0;
                Dictionary<int, (float velocity, float force)> sprintTime = new Dictionary<int, (float, float)>();
                KeyValuePair<int, (float velocity, float force)> lastSprintTimeStamp = new KeyValuePair<int, (float velocity, float force)>();
                ForceVelocitySprint sprint = null;
                if (!calcError)
                {
                    // Copies param.Distance back into slot 3 of the rows, row by row in key order.
                    UpdateDistance(collection, param.Distance);
                    CalculatedDataObjects.Add(dyn);
                    //aliasing values to reuse against existing code
                    sprint = new ForceVelocitySprint(dyn.TimeDist, dyn.TimeVel, bodyWeight, height, forcePulling, condition);
                    if (!sprint.CalcError)
                    {
                        CalculatedDataObjects.Add(sprint);
                        //Calculate force and velocity
                        sprintCalc = true;
                        // Key where the sprint starts; rows with smaller keys get a zero
                        // velocity/force pair below.
                        timeOffset = sprint.TimeStampAtStart;
                        // Starts below any real time, so the first point never counts as a
                        // duplicate.
                        var currentTime = -10000.0;
                        //Generate time stamp values for the force and displacement collection values
                        for (var i = 0; i < sprint.VelTime.Count; i++)
                        {
                            //Round the millisecond time value in the collection and use that for timestamp creation rather than raw value
                            var velocityTime = Math.Round(sprint.VelTime[i].Y, 3);
                            //Correct for possible duplicate time value leading to duplicate time stamp
                            while (velocityTime == currentTime)
                            {
                                // Only the previous point is checked. Example: 1.2344 and 1.2341
                                // both round to 1.234, so the second becomes 1.235 and the keys
                                // differ by one.
                                velocityTime += 0.001;
                            }

                            // The key is the rounded time times 1000 plus timeOffset. Example:
                            // 1.234 with timeOffset 500 gives key 1734.
                            currentTime = velocityTime;
                            //Set the timestamp for kvp
                            var ts = (int)Math.Round(velocityTime * 1000.0) + timeOffset;
                            //Get the full point from VelForce, which holds the velocity and force values
                            var pt = sprint.VelForce[i];
                            // Each VelForce point pairs with the VelTime point of the same index;
                            // X is the velocity and Y the force.
                            var vel = (float)pt.X;
                            var force = (float)pt.Y;
                            // TryAdd keeps the first pair when a key collides with an earlier,
                            // non-adjacent one.
                            sprintTime.TryAdd(ts, (vel, force));
                        }

                        //We want the (x,y) value pair that deals with the given timestamp
                        lastSprintTimeStamp = sprintTime.Last();
                    }
                }


                // Position in the dyn result arrays, advanced once per row in key order so it
                // matches the arrays built above. temp carries the last matched sprint pair.
                var i2 = 0;
                (float velocity, float force) temp = new(0,0);

                foreach (var item in collection.OrderBy(t => t.Key))
                {
                    var val = new object[12];
                    for (var i = 0; i < item.Value.Length; i++)
                    {
                        val[i] = item.Value[i];
                    }

                    if (!calcError)
                    {
                        // Same slot meanings as the change-of-direction branch: force per kg,
                        // power, total power per kg, filtered velocity and force in kg.
                        val[5] = dyn.ForcePrKgBwAry[i2];
                        val[6] = dyn.PowerDynaAry[i2];
                        val[7] = dyn.TotalPowerPrKgBwAry[i2];
                        val[8] = dyn.VelocityFilteredAry[i2];
                        val[9] = dyn.ForceDynaExpressedInKgAry[i2];
                        if (sprintCalc)
                        {
                            //Find the correct row in the sprint time, but only for Sprint/Jump as COD should not require this
                            //Sprint has timestamp < TimeOffset
                            if (item.Key >= timeOffset)
                            {
                                //Filling after the endpoint with the last available pair of values
                                if (item.Key > lastSprintTimeStamp.Key)
                                {
                                    // Rows after the final sprint key repeat the last matched
                                    // pair. Example: sprint keys end at 3200, so a row keyed 3210
                                    // repeats that pair.
                                    val[10] = temp.velocity;
                                    val[11] = temp.force;
                                }
                                //Main filling loop
                                else
                                {
                                    // Only rows whose key equals a generated sprint key get
                                    // values; other rows in range get null in both slots.
                                    if (sprintTime.TryGetValue(item.Key, out var sv))
                                    {
                                        val[10] = sv.velocity;
                                        val[11] = sv.force;
                                        //update the last known good value for possible out-of-range needs. Without this, end result will be 0.0,0.0 for the out of range
                                        temp = sv;
                                    }
                                    else
                                    {
                                        val[10] = null;
                                        val[11] = null;
                                    }
                                }
                            }
                            else
                            {
                                // Rows before the sprint start.
                                val[10] = 0.0f;
                                val[11] = 0.0f;
                            }

                        }
                        else
                        {
                            // The base calculation succeeded but the sprint step did not.
                            val[10] = 0.0f;
                            val[11] = 0.0f;
                        }
                    }
                    else
                    {
                        // The base calculation failed, so the calculated slots are zeroed.
                        val[5] = 0.0f;
                        val[6] = 0.0f;
                        val[7] = 0.0f;
                        val[8] = 0.0f;
                        val[9] = 0.0f;
                        val[10] = 0.0f;
                        val[11] = 0.0f;
                    }
                    collection[item.Key] = val;
                    i2++;
                }
            }

            collection.IsExtended = true;
        }
    }
}
