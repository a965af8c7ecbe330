/*
 * Turns speed dynamometer packets into timed samples and, after a test, adds sprint results to
 * each sample. ProcessData unpacks each packet and subtracts the zero Offset, mirrored in OpMode
 * 1. It remembers the last raw distance so that ZeroSet() can make the current position the new
 * zero and announce it through the event aggregator. SetTableParameters picks the mode and its
 * default Offset. ExtendCollection trims a trailing jump, passes the columns in key order to
 * DynaSpeedCalc and widens every sample to ten values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Castle.Core;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.Collections.Generic;
using Privivia.Common;
using Privivia.ObdeRex.Annotations;
using Privivia.ObdeRex.Calc;
using Privivia.ObdeRex.Common;
using Privivia.ObdeRex.Messages;
using Privivia.Net;
using Privivia.Net.MlNet;
using Privivia.System;
using MoreLinq;
using Unit = Privivia.Net.MlNet.Unit;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class DynaSpeedSensor : Sensor, INotifyPropertyChanged
    {
        /// <summary>
        /// Raw distance of the most recent sample; ZeroSet() copies it into Offset.
        /// </summary>
        private float _tempOffset;
        private float _pullInSpeed;
        public float Offset { get; private set; }

        public int OpMode { get; private set; }

        public float SafetyDistance { get; private set; }

        public bool SkipDataSending { get; set; }

        public float AbsDistance { get; private set; }

        public float PullInSpeed
        {
            get { return _pullInSpeed; }
            set
            {
                _pullInSpeed = value;
                OnPropertyChanged("PullInSpeed");
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public DynaSpeedSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        private void ZeroSet(float offset)
        {
            Offset = offset;
            var e = new MessageForTestView(MessageActions.DynaSpeedCalibrationChange, new object[] { Offset });
            var eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator.Publish(e);
        }

        public void SetTableParameters(int opMode = -1, float safetyDistance = -1, float offset = -1)
        {
            // Any offset argument above -1 only restores the default Offset of the current OpMode:
            // 1.7 for mode 0 and 6 for mode 1. Other modes keep Offset.
            if (offset >-1)
                if (OpMode == 0)
                    Offset = 1.7f;
                else if(OpMode == 1)
                    Offset = 6f;
            // Runs after the offset branch, so a new mode replaces Offset with that mode's
            // default; -1 means leave unchanged.
            if (opMode > -1)
            {
                OpMode = opMode;
                if(opMode == 0)
                    Offset = 1.7f;
                else if(opMode == 1)
                    Offset = 6f;
            }
            if(safetyDistance >-1)
                SafetyDistance = safetyDistance;
        }

        public void ZeroSet()
        {
            ZeroSet(_tempOffset);
        }

        /// <summary>
        /// Packet layout: int32 timestamp at byte 0, step at byte 4, count at byte 5, then 12-byte
        /// records of rpm, distance and load floats from byte 6.
        /// </summary>
        public override void ProcessData(Byte[] data)
        {
            var timestamp = BitConverter.ToInt32(data, 0);
            var sampleCount = data[5];

            for (var i = 0; i < sampleCount; i++)
            {
                var rpm = BitConverter.ToSingle(data, 6 + (i * 12));
                var distance = BitConverter.ToSingle(data, 10 + (i * 12));
                var load = BitConverter.ToSingle(data, 14 + (i * 12));

                // In OpMode 1 travel runs the other way, so the value becomes Offset minus
                // distance and rpm is negated; with Offset 6 and a raw 4.5 that gives 1.5.
                var distanceTemp = distance - Offset;
                _tempOffset = distance;
                AbsDistance = distance;

                if (OpMode == 1)
                {
                    distanceTemp = (Offset - distance);
                    rpm = -rpm;
                }

                // Slots: timestamp, rpm, raw distance, relative distance, load; ExtendCollection
                // reads slots 0, 1, 3 and 4.
                var sample = new object[] {timestamp, rpm, distance, distanceTemp, load};
                var e = new DataReceivedEventArgs {Data = sample, Sensor = this};

                // Integer division: a step byte of 25 advances each later sample by 2.
                timestamp += data[4]/10;

                e.ShouldPlot = true;
                e.ShouldSave = true;

                // Skips sending this sample, yet its distance is already stored for
                // ZeroSet().
                if (SkipDataSending)
                    continue;

                OnDataReceived(e);
            }
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            var powerThreshold = (float)args[0];
            var testDuration = (float)args[1];
            var initDirection = (string) args[2];

            // Needs at least five samples. If the last relative distance differs from the
            // fifth-from-last by more than 0.2 (3.5 against 3.2, say), the last five samples are
            // dropped.
            var length = (float)collection.OrderBy(t => t.Key).Last().Value[3];
            var element = (float)collection.OrderBy(t => t.Key).ElementAt(collection.Count-5).Value[3];
            if (Math.Abs(length - element) > 0.2) //Remove outlyers
            {
                var toBeRemoved = collection.OrderBy(t => t.Key).TakeLast(5).ToList();
                foreach (var keyValuePair in toBeRemoved)
                {
                    collection.Remove(keyValuePair.Key);
                }
            }

            // Every column uses the same key order, so index i below matches calculator results to
            // samples.
            var timestamps = collection.OrderBy(t => t.Key).Select(kvp => (int)kvp.Value[0]).ToArray();
            var distances = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[3]).ToArray();
            var rpms      = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[1]).ToArray();
            var loads     = collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[4]).ToArray();

            var calc = new DynaSpeedCalc();
            var sprintCalculationFailed = calc.CalculateSprint(timestamps, distances, rpms, loads, powerThreshold, testDuration, initDirection);
            CalculatedDataObject = calc;  
            var i = 0;
            foreach (var item in collection.OrderBy(t => t.Key))
            {
                // Slots 5 to 9 hold force per kg body weight, power, total power per kg, filtered
                // velocity and force in kg, or zeros when the calculation failed.
                var arr = new object[10];
                for (var j = 0; j < item.Value.Length; j++)
                {
                    arr[j] = item.Value[j];
                }
                if (sprintCalculationFailed == false)
                {
                    arr[5] = calc.ForcePrKgBwAry[i];
                    arr[6] = calc.PowerDynaAry[i];
                    arr[7] = calc.TotalPowerPrKgBwAry[i];
                    arr[8] = calc.VelocityFilteredAry[i];
                    arr[9] = calc.ForceDynaExpressedInKgAry[i];
                }
                else
                {
                    arr[5] = 0f;
                    arr[6] = 0f;
                    arr[7] = 0f;
                    arr[8] = 0f;
                    arr[9] = 0f;
                }
                collection[item.Key] = arr;
                i++;
            }
            collection.IsExtended = true;
        }
        
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
