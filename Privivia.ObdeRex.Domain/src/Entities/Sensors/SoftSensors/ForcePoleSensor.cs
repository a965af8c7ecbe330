/*
 * Merges samples from a force sensor and an IMU into one published stream keyed by timestamp.
 * Every incoming sample arrives through ProcessSensorData as a {payload, sender} array. IMU
 * payloads are first widened by ExtendImuCollection, which runs an orientation filter to add tilt
 * angles, and each payload is then stored in the slot for its timestamp in _sourceDataCollection.
 * On every second change of sender, complete slots and stale slots are moved to
 * _copyDataCollection, and ProcessContainersData raises one DataReceived event per complete slot.
 * Initialize must run before IMU data arrives, because the filter is created there and is not
 * serialized.
 */
using Caliburn.Micro;
using System;
using Convert = System.Convert;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors
{

    [Serializable]
    public class ForcePoleSensor : SoftSensor
    {
        /// <summary>
        /// Created only by Initialize and excluded from serialization, so it is null after
        /// construction or deserialization until Initialize runs.
        /// </summary>
        [NonSerialized]
        private ImuOrientation _imuFilter;

        /// <summary>
        /// One timestamp slot, holding the force payload and the extended IMU payload that share
        /// that timestamp. Both start as empty arrays, so Full stays false until each sensor has
        /// written its half.
        /// </summary>
        [Serializable]
        private class DataStruct
        {
            public object[] FcwData;
            public object[] ImuData;

            public bool Full => FcwData.Any() && ImuData.Any();

            public DataStruct()
            {
                FcwData = new object[] { };
                ImuData = new object[] { };
            }
        }

        public bool FirstSample { get; set; }
        private bool _firstSample;

        /// <summary>
        /// Pending slots keyed by timestamp; the ascending key order lets the flush find the
        /// earliest complete slot first.
        /// </summary>
        private SortedDictionary<int, DataStruct> _sourceDataCollection;
        /// <summary>
        /// Slots taken out for publishing; ProcessContainersData empties it at the end of every
        /// run.
        /// </summary>
        private SortedDictionary<int, DataStruct> _copyDataCollection;

        /// <summary>
        /// The sensor that sent the previous sample; a change of sender is what advances _counter.
        /// </summary>
        private Sensor _sensor;
        /// <summary>
        /// Counts sender changes since the last flush; it reaches 2 on every second change and is
        /// then reset to 0.
        /// </summary>
        private int _counter;

        public ForcePoleSensor()
        {
        }

        public ForcePoleSensor(IEnumerable<ISensor> sensors, ICombinedUnitType unitType)
            : base(sensors, unitType)
        {
            // With no sensors both collections stay null; AddRemoveSensors creates them later.
            if (sensors == null)
            {
                return;
            }

            _sourceDataCollection = new SortedDictionary<int, DataStruct>();
            _copyDataCollection = new SortedDictionary<int, DataStruct>();
        }

        internal override void ProcessSensorData(object[] data)
        {
            // data has the {payload, sender} shape built by SensorDataReceived and by the public
            // overload; payload[0] must be a boxed int timestamp.
            var sensor = (Sensor)data[1];
            if (sensor == null) return;
            var receivedData = (object[])data[0];
            var timestamp = (int)receivedData[0];

            /* No sensors" (first) data processed */
            if (_sensor == null)
            {   /*Got first data from first sensor.*/
                // The very first sample only records its sender and opens a slot; no sender change
                // is counted.
                _sensor = sensor;
                var tempData = new DataStruct();
                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref receivedData);
                    tempData.ImuData = receivedData;
                }
                else if (sensor is ForceSensor)
                {
                    tempData.FcwData = receivedData;
                }
                _sourceDataCollection.Add(timestamp, tempData);
                return;
            }

            /* Same sensor - next data (all except first) */
            if (_sensor == sensor)
            {   //Same sensor sending data.
                DataStruct rawDataContainer;
                // A missing key yields the default pair, which leads to a new slot. An existing
                // slot has this sensor's half overwritten, so a repeated timestamp from the same
                // sensor keeps only the latest payload.
                var rawDataPair =
                    _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);
                if (!rawDataPair.IsDefault())
                {
                    rawDataContainer = rawDataPair.Value;
                }
                else
                {
                    rawDataContainer = new DataStruct();
                }

                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref receivedData);
                    rawDataContainer.ImuData = receivedData;
                }
                else if (sensor is ForceSensor)
                {
                    rawDataContainer.FcwData = receivedData;
                }

                if (!rawDataPair.IsDefault())
                {
                    _sourceDataCollection[timestamp] = rawDataContainer;
                }
                else
                {
                    _sourceDataCollection.Add(timestamp, rawDataContainer);
                }
                return;
            }

            /* Other sensor */
            if (_sensor == sensor) return; //double check if the same sensor - just in case
            // Example sequence force, force, IMU (counter 1), IMU, force (counter 2: flush, then
            // reset to 0). A flush therefore happens on every second switch of sender.
            _counter++;
            _sensor = sensor;
            if (_counter == 1)
            {
                DataStruct rawDataContainer;
                var rawDataPair =
                    _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);
                if (!rawDataPair.IsDefault())
                {
                    rawDataContainer = rawDataPair.Value;
                }
                else
                {
                    rawDataContainer = new DataStruct();
                }

                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref receivedData);
                    rawDataContainer.ImuData = receivedData;
                }
                else if (sensor is ForceSensor)
                {
                    rawDataContainer.FcwData = receivedData;
                }

                if (!rawDataPair.IsDefault())
                {
                    _sourceDataCollection[timestamp] = rawDataContainer;
                }
                else
                {
                    _sourceDataCollection.Add(timestamp, rawDataContainer);
                }
            }
            else if (_counter == 2)
            {   //Another sensor - other data.

                // Complete slots are published, and slots more than 100 timestamp units older than
                // the earliest complete one are dropped. Example: with the first full slot at 500,
                // a force-only slot at 350 is removed unpublished, while one at 450 stays to wait
                // for its IMU half.
                if (_sourceDataCollection.Any(t => t.Value.Full))
                {
                    var firstFull = _sourceDataCollection.FirstOrDefault(t => t.Value.Full).Key;
                    foreach (var entry in _sourceDataCollection.Where(t => t.Value.Full || t.Key < firstFull - 100))
                    {
                        _copyDataCollection.Add(entry.Key, entry.Value);
                    }
                    // Removal runs in a second loop because the source dictionary cannot be
                    // modified while the Where query over it is being enumerated.
                    foreach (var entry in _copyDataCollection)
                    {
                        _sourceDataCollection.Remove(entry.Key);
                    }

                    ProcessContainersData();
                }

                // The current sample is stored after the flush, so it can only be published in a
                // later pass.
                _counter = 0;
                DataStruct rawDataContainer;
                var rawDataPair =
                    _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);
                if (!rawDataPair.IsDefault())
                {
                    rawDataContainer = rawDataPair.Value;
                }
                else
                {
                    rawDataContainer = new DataStruct();
                }

                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref receivedData);
                    rawDataContainer.ImuData = receivedData;
                }
                else if (sensor is ForceSensor)
                {
                    rawDataContainer.FcwData = receivedData;
                }

                if (!rawDataPair.IsDefault())
                {
                    _sourceDataCollection[timestamp] = rawDataContainer;
                }
                else
                {
                    _sourceDataCollection.Add(timestamp, rawDataContainer);
                }
            }
        }

        public override void AddRemoveSensors(IEnumerable<(ISensor, CalculationIds)> sensors)
        {
            // Needed when the object came from a constructor that did not create the collections.
            _sourceDataCollection ??= new SortedDictionary<int, DataStruct>();
            _copyDataCollection ??= new SortedDictionary<int, DataStruct>();

            base.AddRemoveSensors(sensors);
        }

        private void ProcessContainersData()
        {
            // Only complete slots are published; the stale incomplete ones are discarded by the
            // Clear below.
            foreach (var entry in _copyDataCollection.Where(t => t.Value.Full))
            {
                // FcwData[1] must be a boxed float, and ImuData[11] must be the float tilt in
                // degrees written by ExtendImuCollection; any other type makes the unboxing casts
                // throw.
                var fz = (float)entry.Value.FcwData[1];
                // The tilt in degrees is converted to radians (0.0174532925 is π/180) before
                // Math.Cos. Example: fz 100 with a tilt of 60° gives fh 50.
                var fh = (float)Math.Cos((float)entry.Value.ImuData[11] * Constants.Deg2Rad) * fz;
                // When fz is 0, fh is also 0, so the guarded division yields 0 instead of the NaN
                // that 0/0 would produce.
                var fhToMBalance = fz == 0 ? fh / 0.000001f : fh / fz;
                // Published sample layout: timestamp, fz, fh, and the fh/fz ratio.
                var arg = new object[] { entry.Key, fz, fh, fhToMBalance };
                var dataReceivedEventArgs = new DataReceivedEventArgs
                {
                    Data = arg,
                    Sensor = this,
                    ShouldPlot = true,
                    ShouldSave = true
                };

                OnDataReceived(dataReceivedEventArgs);
            }

            _copyDataCollection.Clear();
        }

        private void ExtendImuCollection(ref object[] recievedData)
        {
            // Slots 0 to 9 keep the incoming values and slots 10 to 14 receive derived values.
            // Array.Copy needs the incoming payload to have at most 15 elements.
            object[] newImuData = new object[15];
            global::System.Array.Copy(recievedData, newImuData, recievedData.Length);
            var ax = Convert.ToDouble(newImuData[1]);
            var ay = Convert.ToDouble(newImuData[2]);
            var az = Convert.ToDouble(newImuData[3]);
            var gx = Convert.ToDouble(newImuData[4]);
            var gy = Convert.ToDouble(newImuData[5]);
            var gz = Convert.ToDouble(newImuData[6]);

            if (_firstSample)
            {
                // On the first sample the filter is fed the same accelerometer reading 8000 times
                // with zero rotation rate, so it settles on the tilt given by gravity before real
                // gyro data is used.
                for (int z = 0; z < 8000; z++)
                {
                    _imuFilter.UpdateIMU(0, 0, 0, ax, ay, az);
                }

                _firstSample = false;
            }
            else
            {
                // Gyro rates are converted from degrees to radians per unit time before being
                // passed to the filter.
                _imuFilter.UpdateIMU(gx * Constants.Deg2Rad, gy * Constants.Deg2Rad, gz * Constants.Deg2Rad, ax, ay, az);
            }

            // 57.29577958 is 180/π; it turns the filter's radian tilts back into degrees.
            newImuData[10] = (float)(_imuFilter.tiltX * Constants.Rad2Deg);
            newImuData[11] = (float)(_imuFilter.tiltY * Constants.Rad2Deg);
            newImuData[12] = (float)(_imuFilter.tiltZ * Constants.Rad2Deg);
            newImuData[13] = _imuFilter.VerticalAcc;
            // Magnitude of the acceleration vector; example: (0, 0, 1) gives 1.
            newImuData[14] = (float)Math.Sqrt(ax * ax + ay * ay + az * az);

            // Replaces the caller's array through ref, so the caller stores the widened copy.
            recievedData = newImuData;
        }

        /// <summary>
        /// Must be called before the first IMU sample; calling it again restarts the filter and
        /// repeats the settling step.
        /// </summary>
        public void Initialize()
        {
            _firstSample = true;
            _imuFilter = new ImuOrientation();
        }

        public void UpdateUnitParameters(Entities.Units.Recording resording, Entities.Units.TransferRate transferRate)
        {
            // Sets each attached unit's defaults to the given recording and transfer rate; entries
            // without a unit are skipped.
            if (Sensors == null || !Sensors.Any()) return;
            foreach (var entry in Sensors)
            {
                if (entry.Unit == null) continue;
                entry.Unit.DefaultRecording = resording;
                entry.Unit.DefaultTransferRate = transferRate;
            }
        }

        /// <summary>
        /// Lets callers inject a sample directly, wrapped in the same two-element shape that the
        /// event route produces.
        /// </summary>
        public void ProcessSensorData(object[] data, Sensor sensor)
        {
            var arg = new object[] { data, sensor };
            ProcessSensorData(arg);
        }
    }
}
