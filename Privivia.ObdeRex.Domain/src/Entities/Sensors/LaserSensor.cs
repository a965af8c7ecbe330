/*
 * Decodes laser packets in two layouts into samples of timestamp, offset-corrected distance and
 * velocity. Each sample is raised through OnDataReceived, and each packet's samples are also
 * batched onto the communication channel. The fields _timestamp, _zeroDistance and _inFront carry
 * state from one sample to the next, so velocity is always measured against the previously emitted
 * sample, even across packets. Beam and power switching sends fixed byte commands to the unit,
 * with a different command and layout for wireless and wired units. After a run is recorded,
 * ExtendCollection rewrites each row to seven columns through a change-of-direction path, a sprint
 * path that may apply a force-velocity sprint model, or a zero-padded fallback when calculation
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Shared;
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{

    /// <summary>
    /// Sensor: LaserSensor, part of: DC2 Laser-rotary encoder
    /// </summary>
    [Serializable]
    public class LaserSensor : Sensor
    {
        #region Fields
        private const int SingleMeasurementSize = 8;

        private const int DistanceMeasurementSize = 4;
        
        /// <summary>
        /// Timestamp of the last emitted sample; it is the time base for the next velocity, and
        /// Reset leaves it untouched.
        /// </summary>
        private int _timestamp;
        
        /// <summary>
        /// Last raw reading before sign flip and offset, which SetOffset() adopts as the new
        /// offset.
        /// </summary>
        private int _distance;
        
        /// <summary>
        /// Offset-corrected distance of the previous sample, the base for the next velocity; Reset
        /// with SensorData or None sets it back to zero.
        /// </summary>
        private int _zeroDistance;
        
        /// <summary>
        /// When true, ProcessData negates both the reading and the offset before subtracting, which
        /// exactly reverses the sign of every corrected distance and therefore of every velocity.
        /// </summary>
        private bool _inFront;

        #endregion
        #region Properties        
        /// <summary>
        /// Recomputed from _inFront and translated on every read, so it never needs its own field.
        /// </summary>
        public string LaserPosition
        {
            get
            {
                if(!_inFront)
                    return Translation.TranslateString("LaserBehind");
                else
                    return Translation.TranslateString("LaserInFront");
            }
        }
        public bool InFront
        {
            get => _inFront;
            set
            {
                // Only a real change acts, so setting the same value sends no beam command and
                // raises no notifications; LaserPosition is notified too because it is derived
                // from _inFront.
                if (_inFront != value)
                {
                    _inFront = value;
                    if (_inFront)
                        BeamOff(); // since sensor might detect it self.
                    NotifyOnPropertyChanged(nameof(InFront));
                    NotifyOnPropertyChanged(nameof(LaserPosition));

                }
            }
        }        
        #endregion
        #region Constructors
        public LaserSensor()
        { }

        public LaserSensor(Unit unit, int channel)
            : base(unit, channel)
        { }
        #endregion
        #region Methods
        /// <summary>
        /// Assign an offset value to the sensor.
        /// </summary>
        /// <param name="offset"> Distancevalue measured from</param>
        public void SetOffset(int offset)
        {
            Offset = offset;
        }
        
        /// <summary>
        /// Captures the most recent raw reading as the offset and returns it; before any packet is
        /// processed that reading is zero. The stored value is unnegated, matching how ProcessData
        /// negates reading and offset together, so a raw 800 captured here corrects a later raw 800
        /// to zero in either position.
        /// </summary>
        public int SetOffset()
        {
            Offset = _distance;
            return Offset;
        }

        #region ProcessData
        /// <summary>
        /// Every decoded sample is raised at once through OnDataReceived and also collected, so
        /// subscribers see samples one by one while the channel receives each packet as one batch.
        /// </summary>
        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var dataArgsList = new List<DataReceivedEventArgs>();
            //DEVELOPER_NOTE: Check for older firmware sending raw data and parse accordingly
            if (data.Length == 10)
            {
                // A ten-byte packet holds a four-byte start timestamp at byte 0, a pair count at
                // byte 5 and the distance from byte 6; byte 4 is not read. Only one four-byte
                // distance fits after byte 6, so a pair count above one would read past dataArr
                // and throw.
                var timestamp = BitConverter.ToInt32(data, 0);
                // Integer division: with SampleRate 100 each further sample is stamped 20 ms
                // later, and a SampleRate of zero throws DivideByZeroException.
                var timeIncrement = 2000 / Unit.SampleRate; //2000 is equal to 1/2 second in ms (because SampleRate is 2x the actual data that is returned), each data pair is returned
                var dataPairs = data[5];
                var dataArr = new byte[data.Length - 6];
                Buffer.BlockCopy(data, 6, dataArr, 0, data.Length - 6);

                for (var i = 0; i < dataPairs; i++)
                {
                    var locationByteIndex = i * 4;
                    _distance = BitConverter.ToInt32(dataArr, locationByteIndex);

                    var rawDistance = _distance;
                    var offset = Offset;

                    // Example with Offset 500 and raw 800: behind gives 800 - 500 = 300, in front
                    // gives -800 - (-500) = -300, so the position only flips the sign.
                    if (_inFront)
                    {
                        rawDistance = _distance * -1;
                        offset = Offset * -1;
                    }

                    rawDistance -= offset; // Apply offset to distance measurements
                    // Distance change over the time gap in ms, e.g. 300 then 320 ten ms later
                    // gives 2.0 per ms. The float cast keeps the division from truncating, and a
                    // zero gap yields infinity or NaN instead of an exception.
                    var velocity = (float)(rawDistance - _zeroDistance) / (timestamp - _timestamp);

                    object[] arr = { timestamp, rawDistance, velocity };
                    var eventArgs = new DataReceivedEventArgs
                    {
                        Data = arr,
                        Sensor = this
                    };
                    // State advances only after the velocity is computed, so the next sample
                    // differences against this one.
                    _timestamp = timestamp;
                    _zeroDistance = rawDistance;
                    timestamp += timeIncrement;
                    eventArgs.ShouldPlot = true;
                    eventArgs.ShouldSave = true;
                    OnDataReceived(eventArgs);
                    dataArgsList.Add(eventArgs);
                }
            }
            else
            {
                // Newer layout: a count byte, then count records of eight bytes each, a four-byte
                // timestamp followed by a four-byte distance, so every sample carries its own
                // timestamp.
                var count = data[0];

                var dataArr = new byte[data.Length - 1];
                Buffer.BlockCopy(data, 1, dataArr, 0, data.Length - 1);

                for (var i = 0; i < count; i++)
                {
                    var locationByteIndex = i * 8;
                    int timestamp = BitConverter.ToInt32(dataArr, locationByteIndex);
                    _distance = BitConverter.ToInt32(dataArr, locationByteIndex + 4);

                    // Calculate sample rate of sensor, first sample rate will be 0
                    if (_timestamp != 0 && Unit.SampleRate == 0)
                    {
                        // Derived once, from the first gap with a nonzero previous timestamp: a 10
                        // ms gap gives 1000 / 10 = 100, while a zero gap would throw
                        // DivideByZeroException.
                        var dt = timestamp - _timestamp;
                        Unit.SampleRate = 1000 / dt;
                    }

                    var rawDistance = _distance;
                    var offset = Offset;

                    if (_inFront)
                    {
                        rawDistance = _distance * -1;
                        offset = Offset * -1;
                    }

                    rawDistance -= offset; // Apply offset to distance measurements
                    var velocity = (float)(rawDistance - _zeroDistance) / (timestamp - _timestamp);

                    object[] arr = { timestamp, rawDistance, velocity };
                    var eventArgs = new DataReceivedEventArgs
                    {
                        Data = arr,
                        Sensor = this
                    };
                    _timestamp = timestamp;
                    _zeroDistance = rawDistance;
                    eventArgs.ShouldPlot = true;
                    eventArgs.ShouldSave = true;
                    OnDataReceived(eventArgs);
                    dataArgsList.Add(eventArgs);
                }

            }                    

            // Distribute raw data async, since we inherit from IChangedEvent, the SensorHandler will take care of it
            if (_comChannel != null && dataArgsList.Any())
            {
                // The list is copied into the container and WriteAsync is not awaited, so the
                // batch is queued without blocking packet processing.
                var container = new RoutingDataContainer { RawDataList = dataArgsList.ToList() };
                _ = _comChannel.Writer.WriteAsync(container);
            }
        }
        #endregion

        /// <summary>
        /// Wireless units take a six-byte settings block under command 7, wired units a two-byte
        /// command under 60; unlike the power methods, no online check is made.
        /// </summary>
        public void BeamOn()
        {
            if (Unit.IsWireless)
            {
                //Enable Encoder Input
                byte[] data = {
                    0, // Dist MSB
                    0, // Dist LSB
                    5, // Velocity
                    5, // Power
                    0, // Enable Power
                    1  // Enable Laser                                 
                };
                Unit.Send(7, data);

            }
            else
                Unit.Send(Constants.CMD_SND_COMMAND, new byte[] { 0x02, 0x01 });
        }

        /// <summary>
        /// Uses the same layout as BeamOn with the laser flag cleared; the InFront setter also
        /// calls it whenever the laser is moved in front.
        /// </summary>
        public void BeamOff()
        {
            if (Unit.IsWireless)
            {
                //Enable Encoder Input
                byte[] data = {
                    0, // Dist MSB
                    50, // Dist LSB
                    5, // Velocity
                    5, // Power
                    0, // Enable Power
                    0  // Disable Laser                                 
                };
                Unit.Send(7, data);

            }
            else
            Unit.Send(Constants.CMD_SND_COMMAND, new byte[] { 0x02, 0x00 });
        }

        /// <summary>
        /// Sends only while the unit status has the Online flag; otherwise nothing is sent on
        /// either unit type.
        /// </summary>
        public void PowerOn()
        {
            if (Unit.IsWireless)
            {
                if (Unit.Status.HasFlag(UnitStatus.Online))
                {
                    //Enable Encoder Input
                    byte[] data = {
                        0, // Dist MSB
                        50, // Dist LSB
                        5, // Velocity
                        5, // Power
                        1, // Enable Power
                        0  // Disable Laser                                 
                    };
                    Unit.Send(7, data);
                }
            }
            else if (Unit.Status.HasFlag(UnitStatus.Online))
            {
                Unit.Send(Constants.CMD_SND_COMMAND, new byte[] { 0x04, 0x00 });
            }

        }

        /// <summary>
        /// Like PowerOn, sends nothing unless the unit status has the Online flag.
        /// </summary>
        public void PowerOff()
        {
            if (Unit.IsWireless)
            {
                if (Unit.Status.HasFlag(UnitStatus.Online))
                {
                    //Enable Encoder Input
                    byte[] data = {
                        0, // Dist MSB
                        50, // Dist LSB
                        5, // Velocity
                        5, // Power
                        1, // Enable Power
                        1  // Enable Laser                                 
                    };
                    Unit.Send(7, data);
                }
            }
            else if (Unit.Status.HasFlag(UnitStatus.Online))
            {               
                Unit.Send(Constants.CMD_SND_COMMAND, new byte[] { 0x04, 0x01 });
            }

        }
        
        /// <summary>
        /// Wired units only; for a wireless unit nothing is sent.
        /// </summary>
        public void SendData()
        {
            if (!Unit.IsWireless)
                Unit.Send(Constants.CMD_SND_COMMAND, new byte[] { 0x01, 0x01 });
        }

        /// <summary>
        /// None clears both the velocity base and the offset. Duplicates in the list just repeat
        /// the clearing, and an empty list changes nothing.
        /// </summary>
        public override void Reset(IList<SensorResetTypes> resetTypes)
        {
            foreach (var type in resetTypes)
            {
                if (type == SensorResetTypes.None || type == SensorResetTypes.SensorData)
                    _zeroDistance = 0;
                if (type == SensorResetTypes.None || type == SensorResetTypes.SensorOffset)                
                    Offset = 0;                                
            }
        }

        /// <summary>
        /// Reads test settings from args, then rewrites the rows of collection in place and sets
        /// IsExtended whatever path ran.
        /// </summary>
        public override void ExtendCollection(ref ObjectArrayDictionary2 collection,
            params KeyValuePair<string, object>[] args)
        {
            float totalDistance = 0;
            float personBodyWeight = 0;
            float personHeight = 0;
            var triggerStart = 0;
            float maxVelOn20M = 0f;
            var condition = TestConditionCode.None;
            var startThreshold = 0f;
            LaserCalc Calc = null;
            ForceVelocitySprint sprintCalc = null;
            bool singleCODCycle = false;

            // Each setting is looked up by key and the first match wins. A missing key leaves the
            // default, while a value boxed as another type, such as a double for weight, throws
            // InvalidCastException on the unboxing cast.
            var weightKv = args.FirstOrDefault(a => a.Key == "weight");
            if (!weightKv.IsDefault())
                personBodyWeight = (float)weightKv.Value;

            var heightKv = args.FirstOrDefault(a => a.Key == "height");
            if (!heightKv.IsDefault())
                personHeight = (float)heightKv.Value;

            var conditionKv = args.FirstOrDefault(a => a.Key == "condition");
            if (!conditionKv.IsDefault())
                condition = (TestConditionCode)conditionKv.Value;

            var totalDistanceKv = args.FirstOrDefault(a => a.Key == "totalDistance");
            if (!totalDistanceKv.IsDefault())
                totalDistance = (float)totalDistanceKv.Value + 1; // n+1 as workaround 

            var triggerStartKv = args.FirstOrDefault(a => a.Key == "triggerStart");
            if (!triggerStartKv.IsDefault())
                triggerStart = (int)triggerStartKv.Value;

            var startThresholdKv = args.FirstOrDefault(a => a.Key == "startThreshold");
            if (!startThresholdKv.IsDefault())
                startThreshold = (float)startThresholdKv.Value;

            var velocityOn20MKv = args.FirstOrDefault(a => a.Key == "personVelOn20m");
            if (!velocityOn20MKv.IsDefault())
                maxVelOn20M = (float)velocityOn20MKv.Value;

            var isSingleCODCycleKv = args.FirstOrDefault(a => a.Key == "singleCodCycle");
            if (!isSingleCODCycleKv.IsDefault())
                singleCODCycle = (bool)isSingleCODCycleKv.Value;

            // Change-of-direction runs go to AccelerationDecelerationCalc; every other condition
            // uses LaserCalc.
            if (condition == TestConditionCode.Cod)
            {

                // Rows are sorted by timestamp key and cut to their first three columns plus a
                // trailing zero.
                var listMotion = collection
                    .OrderBy(kvp => kvp.Key)
                    .Select(a => new KeyValuePair<int, object[]>(a.Key, new object[] { a.Value[0], a.Value[1], a.Value[2], 0}))
                    .ToList();

                var codCalcData = new CalcDataContainer
                {
                    MotionDataList = listMotion,
                    SensorTechnology = SensorTechnology.Laser,
                    TestCondition = condition,
                    PersonBodyWeight = personBodyWeight,
                    PersonHeight = personHeight,
                    MaxVelOn20M = maxVelOn20M,
                    SingleCycleCodTest = singleCODCycle
                };

                var accelerationDecelerationCalc = new AccelerationDecelerationCalc();

                var calcStatus = accelerationDecelerationCalc.PrepareCodCalculationData(codCalcData);

                // The collection is rebuilt only when PrepareCodCalculationData returns false; on
                // true the rows stay as they were, though IsExtended is still set.
                if (!calcStatus)
                {
                    collection.Clear();

                    for (var i = 0; i < codCalcData.TimeStampUpSampledList.Count; i++)
                    {
                        // Velocities are divided by 1000, so 2500 becomes 2.5, and the trailing
                        // zero keeps the seven-column row shape.
                        var value = new object[] {
                            codCalcData.TimeStampUpSampledList[i],
                            (int) codCalcData.DistanceUpSampledList[i],
                            (float) codCalcData.VelocityFilteredList[i] / 1000,
                            (float) codCalcData.VelocityUnFilteredList[i] / 1000,
                            (float) codCalcData.ForcePrKgBwList[i],
                            (float) codCalcData.PowerPrKgBwList[i],
                            0f
                        };
                        collection.Add(codCalcData.TimeStampUpSampledList[i], value);
                    }
                }
            }
            else 
            { 
            // Extend object array with calculated columns velocity and acceleration                       
                var distances = Array.ConvertAll(collection
                    .OrderBy(x => x.Key)
                    .Select(x => (int)x.Value[1])
                    .ToArray(), element => (float)element);
                // Times and distances are both ordered by key, so index i in each refers to the
                // same row.
                var time = collection.OrderBy(x => x.Key).Select(x => (int)x.Value[0]).ToArray();
                var useMaxDist = true;
                if (Calc == null)
                {   
                    Calc = new LaserCalc();
                    if (totalDistance > 0)
                    {
                        Calc.MaxDistance = totalDistance;
                        Calc.UseMaxDistance = true;
                    }
                    // Any exception from the calculation is logged as a warning and leaves
                    // useMaxDist true, which sends the run to the zero-padded path below.
                    try
                    {
                        var calcParameters = new CalcParameters
                        {
                            Time = time,
                            Distance = distances,
                            BodyWeight = personBodyWeight,
                            Height = personHeight,
                            Condition = condition,
                            TriggerStart = triggerStart,
                            SprintStartThreshold = startThreshold
                        };
                        useMaxDist = Calc.CalculateLaserData(calcParameters);
                    }
                    catch (Exception e)
                    {
                        IoC.Get<Castle.Core.Logging.ILogger>().Warn(e.Message);
                    }                    

                    // Calc is kept in CalculatedDataObjects only when CalculateLaserData returned
                    // false.
                    if (!useMaxDist)
                    {
                        CalculatedDataObjects.Add(Calc);
                    }
                }                
                else
                {
                    if (Calc != null)
                    {
                        useMaxDist = Calc.CalcError;
                    }
                }

                if (!useMaxDist)
                {
                    var tOffset = 0;
                    // For force-velocity sprint tests the sprint model supplies a start timestamp,
                    // and rows before it get no force or power.
                    if (condition == TestConditionCode.Lfv)
                    {
                        var recalculate = true;
                        if (sprintCalc == null)
                        {
                            sprintCalc = new ForceVelocitySprint(Calc.TimeDist, Calc.TimeVel, Calc.PeakVelocity,
                                personBodyWeight, personHeight);
                        }
                        else
                        {
                            recalculate = false;
                        }

                        // On a model error tOffset stays zero, so every row receives force and
                        // power values.
                        if (!sprintCalc.CalcError)
                        {
                            tOffset = sprintCalc.TimeStampAtStart;
                            CalculatedDataObjects.Add(sprintCalc);
                            if(recalculate)
                                useMaxDist = Calc.RecalculateSprint(sprintCalc.TimeStampAtStart, sprintCalc.MaxV, sprintCalc.Tau);
                        }
                    }
                    // Rows are rebuilt from Calc's arrays, so the output has as many rows as
                    // Calc.TimeStampAry rather than as the input.
                    collection.Clear();
                    // Stays -1 when the FV array is null or empty, so the bounds check below
                    // writes 0 for every row.
                    var fvAryLen = -1;
                    if (Calc.VelocityFVFilteredAry != null &&
                        Enumerable.Any(Calc.VelocityFVFilteredAry))
                        fvAryLen = Calc.VelocityFVFilteredAry.Length;

                    // Counts only rows at or after tOffset, because the force, power and FV arrays
                    // start at the sprint start rather than at the first row.
                    var idx = 0;

                    for (var i = 0; i < Calc.TimeStampAry.Length; i++)
                    {
                        var value = new object[] { 
                            Calc.TimeStampAry[i],
                            Calc.DistanceAry[i],
                            Calc.VelocityFilteredAry[i],
                            Calc.VelocityUnFilteredAry[i],
                            null, // 4 Force
                            null, // 5 Power
                            null  // 6 FV velocity
                        };
                        // Example with tOffset 300 and rows at 0, 100, 200, 300 and 400: the first
                        // three keep nulls, the row at 300 reads index 0 and the row at 400 reads
                        // index 1.
                        if (Calc.TimeStampAry[i] >= tOffset)
                        {
                            value[4] = Calc.ForcePrKgBwAry[idx]; //4 Force
                            value[5] = Calc.PowerPrKgBwAry[idx]; //5 Power                            
                            if (Calc.VelocityFVFilteredAry != null)
                            {
                                value[6] = idx < fvAryLen ? Calc.VelocityFVFilteredAry[idx] : 0f; //6 FV velocity
                            }
                            else
                            {
                                value[6] = 0f;
                            }
                            idx++;
                        }
                        
                        collection.Add(Calc.TimeStampAry[i], value);
                    }                    
                } else
                {
                    // Walks a key-sorted snapshot, so replacing values by key does not alter the
                    // sequence being iterated.
                    var collectionList = collection.ToList().OrderBy(x => x.Key);
                    foreach (var element in collectionList)
                    {
                        // Keeps the first three columns and pads four zeros, giving the same
                        // seven-column shape as the calculated rows.
                        var value = new object[]
                        {
                            element.Value[0],
                            element.Value[1],
                            element.Value[2], 
                            0f,
                            0f,
                            0f,
                            0f
                        };
                               collection[element.Key] = value;
                    }
                }
            }

            // Set on every path, including a change-of-direction run whose rows were left
            // unchanged.
            collection.IsExtended = true;
        }

        #endregion
    }
}
