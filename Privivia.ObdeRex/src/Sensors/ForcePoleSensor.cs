/*
 * Pairs rows from a force sensor and an IMU sensor that share a timestamp, and raises one row per
 * pair with force, moment and lever. ProcessSensorData stores each incoming row in a sorted map
 * keyed by timestamp. Before storage, IMU rows gain tilt, vertical acceleration and magnitude
 * columns from a shared orientation filter. At every second change of the sending sensor, matched
 * entries are moved out and emitted by ProcessContainersData. Initialize must run before the first
 * IMU row so that the filter exists, and the sensor-list constructor must be used so that the maps
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using Privivia.Collections.Generic;
using Privivia.Common;
using Privivia.ObdeRex.Calc;
using Privivia.Net;
using Privivia.Net.MlNet;
using Privivia.Tools;
using Timer = System.Timers.Timer;

// ReSharper disable once CheckNamespace
namespace Privivia.ObdeRex.Sensors
{
    public class ForcePoleSensor : SoftSensor
    {
        #region Private Fields

        private List<KeyValuePair<int, object[]>> _fcwDataContainer;
        private List<KeyValuePair<int, object[]>> _imuDataContainer;

        private List<int> _fcwRemoveList;
        private List<int> _imuRemoveList;

        private Timer _timer;

        private Sensor prevSensor;

        private IMessage _m;

        /// <summary>
        /// Set by Initialize; makes the next IMU row seed the filter.
        /// </summary>
        private bool _firstSample;

        private ImuOrientation _imuFilter;

        private int _lastTimestamp;

        /// <summary>
        /// Pending entries by timestamp, each holding at most one force row and one IMU row.
        /// </summary>
        private SortedDictionary<int, DataStruct> _sourceDataCollection;
        /// <summary>
        /// Batch moved out for emitting; it is empty between flushes.
        /// </summary>
        private SortedDictionary<int, DataStruct> _copyDataCollection;

        /// <summary>
        /// Sender of the previous row; a different sender advances _counter.
        /// </summary>
        private Sensor _sensor;

        /// <summary>
        /// Counts sender changes as 1, then 2, then resets to 0 at the flush.
        /// </summary>
        private int _counter;

        #endregion Private Fields

        #region Properties

        public bool FirstSample { get; set; }

        private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        private static readonly object Lock = new object();

        #endregion Properties

        private object _locker = new object();

        private readonly QueuedLock _ergoLock = new QueuedLock();

        #region Constructors

        public ForcePoleSensor()
        {
        }

        public ForcePoleSensor(IEnumerable<Sensor> sensors, CombinedUnitType unitType)
            : base(sensors, unitType)
        {
            // With no sensors the maps stay null, and ProcessSensorData would throw on them.
            if (sensors == null)
                return;

            _fcwDataContainer = new List<KeyValuePair<int, object[]>>();
            _imuDataContainer = new List<KeyValuePair<int, object[]>>();

            _fcwRemoveList = new List<int>();
            _imuRemoveList = new List<int>();

            _sourceDataCollection = new SortedDictionary<int, DataStruct>();
            _copyDataCollection = new SortedDictionary<int, DataStruct>();
        }

        #endregion Constructors

        /// <summary>
        /// Expects {row, sensor} with row[0] an int timestamp; a null sensor is ignored. Example:
        /// force rows 10 and 11 arrive, then IMU rows 10 and 11 (first change, merged), then force
        /// row 12 (second change). Entries 10 and 11 are now full, so they are emitted before row
        /// 12 is stored.
        /// </summary>
        internal override void ProcessSensorData(object[] data)
        {
            var sensor = (Sensor)data[1];

            if (sensor == null)
                return;

            var incomingData = (object[])data[0];//0->data, 1->sensor
            var timestamp = (int)incomingData[0];

            if (_sensor == null)
            {
                _sensor = sensor;

                var incomingDataStruct = new DataStruct();

                // Only ImuSensor and ForceSensor rows fill the entry; any other sensor type stores
                // an empty one.
                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref incomingData);

                    incomingDataStruct.ImuData = incomingData;
                }
                else if (sensor is ForceSensor)
                {
                    incomingDataStruct.FcwData = incomingData;
                }

                _sourceDataCollection.Add(timestamp, incomingDataStruct);

                return;
            }

            if (_sensor == sensor)
            {
                // Reuses the existing entry so the other sensor's row with the same timestamp is
                // kept. DataStruct is a class, so filling it changes the stored entry.
                var sourceDataElement = _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);

                DataStruct dataElement;
                if (!sourceDataElement.IsDefault())
                    dataElement = sourceDataElement.Value;
                else
                    dataElement = new DataStruct();

                if (sensor is ImuSensor)
                {
                    ExtendImuCollection(ref incomingData);
                    dataElement.ImuData = incomingData;
                }
                else if (sensor is ForceSensor)
                {
                    dataElement.FcwData = incomingData;
                }

                if (!sourceDataElement.IsDefault())
                    _sourceDataCollection[timestamp] = dataElement;
                else
                    _sourceDataCollection.Add(timestamp, dataElement);
            }
            else if (_sensor != sensor)
            {
                _counter++;
                _sensor = sensor;

                // The first change of sender only merges, like the same-sender case.
                if (_counter == 1)
                {
                    var sourceDataElement = _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);

                    DataStruct dataElement;
                    if (!sourceDataElement.IsDefault())
                        dataElement = sourceDataElement.Value;
                    else
                        dataElement = new DataStruct();

                    if (sensor is ImuSensor)
                    {
                        ExtendImuCollection(ref incomingData);
                        dataElement.ImuData = incomingData;
                    }
                    else if (sensor is ForceSensor)
                    {
                        dataElement.FcwData = incomingData;
                    }

                    if (!sourceDataElement.IsDefault())
                        _sourceDataCollection[timestamp] = dataElement;
                    else
                        _sourceDataCollection.Add(timestamp, dataElement);
                }
                else if (_counter == 2)
                {
                    // The second change flushes before storing the current row.
                    if (_sourceDataCollection.Any(t => t.Value.Full))
                    {
                        var firstFull = _sourceDataCollection.FirstOrDefault(t => t.Value.Full).Key;

                        // Entries more than 100 below the first full key are taken as well.
                        // ProcessContainersData emits only full entries, so these unmatched ones
                        // are dropped. Example: with the first full key at 500, an unmatched 399
                        // is dropped and 400 stays.
                        foreach (var pair in _sourceDataCollection.Where(t => t.Value.Full || t.Key < firstFull - 100))
                        {
                            _copyDataCollection.Add(pair.Key, pair.Value);
                        }

                        // Removal runs as a separate pass after the copy, so the source map is not
                        // changed while it is enumerated.
                        foreach (var item in _copyDataCollection)
                        {
                            _sourceDataCollection.Remove(item.Key);
                        }

                        ProcessContainersData();
                    }

                    _counter = 0;

                    var sourceDataElement = _sourceDataCollection.FirstOrDefault(t => t.Key == timestamp);
                    DataStruct dataElement;
                    if (!sourceDataElement.IsDefault())
                        dataElement = sourceDataElement.Value;
                    else
                        dataElement = new DataStruct();

                    if (sensor is ImuSensor)
                    {
                        ExtendImuCollection(ref incomingData);
                        dataElement.ImuData = incomingData;
                    }
                    else if (sensor is ForceSensor)
                    {
                        dataElement.FcwData = incomingData;
                    }

                    if (!sourceDataElement.IsDefault())
                        _sourceDataCollection[timestamp] = dataElement;
                    else
                        _sourceDataCollection.Add(timestamp, dataElement);
                }
            }
        }

        /// <summary>
        /// Emits one row {timestamp, force, moment, lever} for each full entry, in ascending
        /// timestamp order.
        /// </summary>
        private void ProcessContainersData()
        {
            foreach (var item in _copyDataCollection.Where(t => t.Value.Full))
            {
                var force = 0f;
                var moment = 0F;

                // Column 1 of the force row must be a boxed float, or the unboxing cast throws.
                force = (float)item.Value.FcwData[1];

                // IMU column 11 is tilt Y in degrees from ExtendImuCollection, converted to
                // radians; force 100 at 60 degrees gives a moment of 50.
                moment = (float)Math.Cos((float)item.Value.ImuData[11] * 0.0174532925) * force;

                // Lever is cos of the tilt, so 50 / 100 = 0.5. With zero force the moment is also
                // zero, so the tiny divisor yields 0 rather than NaN.
                var lever = force == 0 ? moment / 0.000001F : moment / force;

                var incoming = new object[]
                                   {
                                       item.Key,
                                       force,
                                       moment,
                                       lever
                                   };
                var args = new DataReceivedEventArgs
                               {
                                   Data = incoming,
                                   Sensor = this,
                                   ShouldPlot = true,
                                   ShouldSave = true
                               };
                OnDataReceived(args);
            }

            // Clearing the batch keeps keys from colliding on Add at the next flush.
            _copyDataCollection.Clear();
        }

        /// <summary>
        /// Widens an IMU row to 15 slots and hands it back through ref. Indices 1-6 are read as ax,
        /// ay, az, gx, gy and gz. Slots 10-12 receive tilt X, Y and Z in degrees, 13 the filter's
        /// VerticalAcc, and 14 the accelerometer magnitude. Rows longer than 15 throw during the
        /// copy, and slots neither copied nor filled stay null.
        /// </summary>
        private void ExtendImuCollection(ref object[] recievedData)
        {
            var extendedData = new object[15];

            for (var ind = 0; ind < recievedData.Length; ind++)
            {
                extendedData[ind] = recievedData[ind];
            }

            double ax = Convert.ToDouble(extendedData[1]);
            double ay = Convert.ToDouble(extendedData[2]);
            double az = Convert.ToDouble(extendedData[3]);
            double gx = Convert.ToDouble(extendedData[4]);
            double gy = Convert.ToDouble(extendedData[5]);
            double gz = Convert.ToDouble(extendedData[6]);

            // Seeds the filter the same way as PvmSensor.ExtendCollection: 8000 updates with zero
            // rotation, then gyro values multiplied by pi/180.
            if (_firstSample)
            {
                for (int i = 0; i < 8000; i++)
                    _imuFilter.UpdateIMU(0, 0, 0, ax, ay, az);
                _firstSample = false;
            }
            else
                _imuFilter.UpdateIMU(gx * 0.0174532925, gy * 0.0174532925, gz * 0.0174532925, ax, ay, az);

            extendedData[10] = (float)(_imuFilter.tiltX * 57.29577958);
            extendedData[11] = (float)(_imuFilter.tiltY * 57.29577958);
            extendedData[12] = (float)(_imuFilter.tiltZ * 57.29577958);
            extendedData[13] = _imuFilter.VerticalAcc;
            // Magnitude of the raw accelerometer vector; for example, (3, 4, 0) gives 5.
            extendedData[14] = (float)(Math.Sqrt(ax * ax + ay * ay + az * az));

            recievedData = extendedData;
        }

        /// <summary>
        /// Replaces the filter and re-arms seeding, so the next IMU row starts a fresh orientation.
        /// </summary>
        public void Initialize()
        {
            _firstSample = true;

            _imuFilter = new ImuOrientation();
        }

        /// <summary>
        /// Sets every sensor that has a unit to raw recording at 50 Hz.
        /// </summary>
        public void UpdateUnitParameters(Recording resording, TransferRate transferRate)
        {
            if (Sensors == null || !Sensors.Any())
                return;

            foreach (var sensor in Sensors)
            {
                if (sensor.Unit != null)
                {
                    sensor.Unit.DefaultRecording = Recording.Raw;
                    sensor.Unit.DefaultTransferRate = TransferRate.Rate50Hz;
                }
            }
        }


        /// <summary>
        /// Lets callers feed a row directly, with the same effect as a DataReceived event from that
        /// sensor.
        /// </summary>
        public void ProcessSensorData(object[] data, Sensor sensor)
        {
            var incomingArgs = new object[] { data, sensor };
            // Incoming arguments: data is a array of parameters, sensor is a Privivia.Net.MlNet.Sensor object
            ProcessSensorData(incomingArgs);
        }

        #region DataStruct

        /// <summary>
        /// Empty is recomputed on every change to Data, so it is true exactly when Data holds no
        /// items.
        /// </summary>
        private class SensorDataContainer
        {
            public bool Empty { get; private set; }

            public ObservableCollection<KeyValuePair<int, object[]>> Data { get; set; }

            public Sensor Sensor { get; set; }

            public SensorDataContainer()
            {
                Empty = true;

                Data = new ObservableCollection<KeyValuePair<int, object[]>>();
                Data.CollectionChanged += (sender, args) => Empty = !Data.Any();
            }
        }

        /// <summary>
        /// Holds the force row and the IMU row for one timestamp. Full becomes true once both have
        /// arrived, which works because each starts as an empty array rather than null.
        /// </summary>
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

        #endregion DataStruct
    }
}
