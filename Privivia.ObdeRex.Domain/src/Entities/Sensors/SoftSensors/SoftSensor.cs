/*
 * Base for virtual sensors that combine the samples of several subsensors. The constructor stores
 * the subsensors and how many are needed, and gives the instance a random numeric id. Attach
 * subscribes to each subsensor's DataReceived event, and SensorDataReceived repacks every event
 * into a {payload, sender} array for ProcessSensorData, which derived classes override.
 * AddRemoveSensors replaces the subsensor list after disposing the old one, while Detach and
 * Dispose end the subscriptions. UpdateSensorsDataStructure writes a comma-separated layout of
 * subsensor ids and indexes that GetDataStructure parses back. PartialSensorDataContainer is a
 * per-subsensor sample store that flags when new samples arrive.
 */
using Caliburn.Micro;
using Castle.Core.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Numerics;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors
{
    [Serializable]
    public class SoftSensor : Sensor
    {
        /// <summary>
        /// The unit type (from dictionary configuration) that indicates which sensors are necessary to process combined data.
        /// </summary>
        private ICombinedUnitType _unitType;

        /// <summary>
        /// Number of sensors required for processing combined data. Equals Sensors.Count when all sensors are attached.
        /// </summary>
        protected int sensorsNumber;

        /// <summary>
        /// Operating modes which decide about the way how the soft sensor should be detected.
        /// </summary>
        public enum SensorDetectionMode
        {
            None = 0,
            Check = 1,
            JumpTestMode = 2,
            IsometricTestMode = 3,
        }

        /// <summary>
        /// Indicates the detection mode of the sensor.
        /// </summary>
        protected SensorDetectionMode _detectionMode;

        /// <summary>
        /// Indicates whether the sensor are attached to subsensors.
        /// </summary>
        protected bool _sensorsAttached;

        /// <summary>
        /// To assure that each subsensor will have an unique instance for each soft sensor measurement attached.
        /// </summary>
        public BigInteger SoftSensorId { get; private set; }

        /// <summary>
        /// Stores information about the sample rate of the sensor.
        /// </summary>
        public int SampleRate { get; protected set; }

        /// <summary>
        /// Stores a list of IDs of data-containers.
        /// </summary>
        public ObConDictionary<Guid, ISensor> DataActiveSensors { get; protected set; }

        /// <summary>
        /// Indicates whether the sensor can start processing data. When it has a 'false' value, the sensor waits for more subsensors or for subsensors in a good condition.
        /// </summary>
        public bool SensorsReady => (Sensors != null && Sensors.Count == sensorsNumber) &&
                                    Sensors.All(s => s.Unit != null && s.Unit.Status.HasFlag(UnitStatus.Online));

        /// <summary>
        /// Stores the indexes of all subsensors. Example: 256_1_2,513_2_3 
        /// </summary>
        public string SensorsDataStructure { get; protected set; }

        /// <summary>
        /// Stores the indexes of all subsensors. Example: {256, 1}, {513, 2} 
        /// </summary>
        public Dictionary<int, int> SensorDataStrucDictionary { get; protected set; }

        /// <summary>
        /// Holds an array of actually active sensors.
        /// </summary>
        internal List<ISensor> Sensors = new List<ISensor>();

        /// <summary> The combined template unit whose sensor this is; set when the unit takes it. </summary>
        public Privivia.ObdeRex.Domain.Interfaces.Template.ITemplateUnit TemplateUnit { get; set; }

        /// <summary>
        /// Only the field initializer runs here, so Sensors is an empty list while
        /// DataActiveSensors, SensorDataStrucDictionary and SensorsDataStructure stay null; Dispose
        /// uses null-conditional calls for that reason.
        /// </summary>
        public SoftSensor()
        {
        }

        public SoftSensor(IEnumerable<ISensor> sensors, ICombinedUnitType unitType)
            : base(null, 0)
        {
            _unitType = unitType;
            DataActiveSensors = new ObConDictionary<Guid, ISensor>();
            SensorDataStrucDictionary = new Dictionary<int, int>();

            // With a null list, Sensors stays empty and sensorsNumber stays 0. In that case
            // SensorsReady is true, because the count 0 matches and All over an empty list returns
            // true.
            if (sensors != null)
            {
                Sensors = sensors.ToList();
                sensorsNumber = Sensors.Count;
            }

            // The 32 hex digits of a new GUID are parsed as one BigInteger. With
            // AllowHexSpecifier, a leading digit of 8 or higher gives a negative value, so the id
            // can be negative.
            var guid = Guid.NewGuid();
            var guidNoDashes = guid.ToString().Replace("-", "");
            SoftSensorId = BigInteger.Parse(guidNoDashes, global::System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Soft sensors receive samples through subsensor events rather than raw bytes, so this
        /// override does nothing.
        /// </summary>
        public override void ProcessData(byte[] data, int blockSize = 0)
        {
        }

        /// <summary>
        /// Attaches the soft sensor to the data events of its subsensors and assigns their data containers.
        /// </summary>
        public virtual void Attach()
        {
            // Repeated calls are no-ops until Detach or Dispose resets the flag.
            if (_sensorsAttached)
            {
                return;
            }

            foreach (var s in Sensors)
            {
                var iLog = IoC.Get<ILogger>();
                iLog.Info($" + + + Attached {s.Name} {s.CreationId} to soft sensor");
                s.DataReceived -= SensorDataReceived; // To avoid double subscribtion. When higher soft sensor attaches subsensor and the subsensor is stopped prior the higher soft sensor stopped, subsensor is detached from the higher one and two events are subscribed.
                s.DataReceived += SensorDataReceived;
                // The base implementation returns false, and the result is not used here.
                AssignDataContainer(s);
            }
            // Cleared after the subscriptions are made, so active-sensor tracking starts empty for
            // each attach.
            DataActiveSensors?.Clear();

            // An empty list leaves the flag false, so a later Attach will try again.
            if (Sensors.Any())
            {
                _sensorsAttached = true;
            }
        }

        /// <summary>
        /// Disable (detaches from the event handler) the soft sensor.
        /// </summary>
        public virtual void Detach()
        {
            if (Sensors == null)
            {
                _sensorsAttached = false;
                return;
            }

            foreach (var s in Sensors)
            {
                var iLog = IoC.Get<ILogger>();
                iLog.Info($" - - - Detached {s.Name} {s.CreationId} to soft sensor");
                // Subsensors whose unit is in use stay subscribed. The unsubscribe before
                // subscribing in Attach keeps them from receiving a second handler when attached
                // again. A subsensor without a unit is unsubscribed as well.
                if (s.Unit == null || !s.Unit.InUse)
                {
                    s.DataReceived -= SensorDataReceived;
                }
            }
            DataActiveSensors?.Clear();
            _sensorsAttached = false;
        }

        public override void AddRemoveSensors(IEnumerable<(ISensor, CalculationIds)> sensors)
        {
            if (sensors != null)
            {
                // Dispose detaches and clears the old list first, so the given sensors replace the
                // current ones rather than being appended. The data structure string is emptied as
                // well.
                Dispose();
                Sensors.AddRange(sensors.Select(a => a.Item1));
                sensorsNumber = Sensors.Count;
                UnifySensorsSampleRate();
            }
            else
            {
                Dispose();
            }

            // Raised in both branches, because the count and the membership that SensorsReady
            // checks have changed.
            NotifyOnPropertyChanged(nameof(SensorsReady));
        }
        public override void Dispose()
        {
            Detach();
            if (Sensors != null)
            {
                foreach (var s in Sensors)
                {
                    s.DataReceived -= SensorDataReceived;
                }
            }
            Sensors?.Clear();
            DataActiveSensors?.Clear();
            SensorDataStrucDictionary?.Clear();
            SensorsDataStructure = string.Empty;
        }

        public virtual void ResetDataActiveSensors()
        {
            DataActiveSensors.Clear();
        }

        /// <summary>
        /// Changes the sensor detection mode. If new mode equal 'Check', value will not changed.
        /// </summary>
        /// <param name="newMode">New detection mode value. </param>
        public virtual SensorDetectionMode SetDetectionMode(SensorDetectionMode newMode)
        {
            // Passing Check queries the current mode without changing it.
            if(newMode == SensorDetectionMode.Check)
            {
                return _detectionMode;
            }

            _detectionMode = newMode;

            return _detectionMode;
        }

        /// <summary>
        /// Gets the subsensors' structure of the soft sensor. Extracts subsensors' indexes from the string  'subsensors structure' and return the data as a list of tuples. 
        /// </summary>
        /// <returns>Returns list of Tuples with sensor's ID and byte indexes. List is ordered by byte index. Null when there are no valid indexes.</returns>
        public virtual List<(int sID, int idx)> GetDataStructure()
        {
            var returnValue = new List<(int sID, int idx)>();

            // Example: "256_2_1,513_3_2" gives (256, 2) and (513, 3); the third field (the kind)
            // is not read. A field that fails to parse becomes 0.
            foreach (var token in SensorsDataStructure.Split(','))
            {
                if (!token.IsNullOrEmpty())
                {
                    var sensor = token.Split('_');
                    int.TryParse(sensor[0], out var sID);
                    int.TryParse(sensor[1], out var idx);
                    returnValue.Add((sID, idx));
                }
            }

            if (returnValue.Any())
            {
                // Sorted by index so that callers get the subsensors in payload order.
                returnValue = returnValue.OrderBy(t => t.idx).ToList();
            }

            // Returns null rather than an empty list when no token was found.
            return returnValue.Count != 0 ? returnValue : null;
        }

        /// <summary>
        /// Sends the start flag to all subsensors' motherboards that the measurement is started.
        /// </summary>
        public virtual void StartDataSendingAllSensors()
        {
            foreach (var s in Sensors) //all active sensors
            {
                // Only wired units are sent the start request; wireless units are skipped.
                if (!s.Unit.IsWireless)
                {
                    s.Unit.RequestData(TransmitMode.AutoSend,
                        WirelessMode.Skip, s.Unit.DefaultTransferRate, Recording.Off, DataPackageMode.Standard,
                        RequestedDataType.CalcData, FileActionCommand.UseStandardFileName, CommandToUnit.NotUsed);
                }
            }
        }

        /// <summary>
        /// Base hook that does nothing. data[0] is the subsensor's payload and data[1] is the
        /// sending sensor, as packed by SensorDataReceived.
        /// </summary>
        internal virtual void ProcessSensorData(object[] data)
        {
        }

        /// <summary>
        /// Dispatcher between sensors and ProcessSensorData function. Acts as routing.
        /// </summary>
        /// <param name="dataReceivedEventArgs">Original event argument. </param>
        private void SensorDataReceived(DataReceivedEventArgs dataReceivedEventArgs)
        {
            var sensor = dataReceivedEventArgs.Sensor;
            var receivedData = dataReceivedEventArgs.Data;

            ProcessSensorData(new object[] { receivedData, sensor });
        }

        private void UnifySensorsSampleRate()
        {
            if (Sensors.Count > 1)
            {
                var iLog = IoC.Get<ILogger>();
                iLog.Info("[SoftSensor] - Unifying sample rate");
                // When the subsensors report different rates, every unit at the lowest rate is
                // marked with DoNotUpdateSampleRate and toggled. Example: with rates 1000 and
                // 2000, only the units at 1000 are changed. Cast<Ml6> throws if such a unit is not
                // an Ml6.
                var minSr = Sensors.Min(a => a.Unit.SampleRate);
                var maxSr = Sensors.Max(a => a.Unit.SampleRate);
                if (minSr != maxSr)
                {
                    var ul = Sensors.Select(a => a.Unit).Where(a => a.SampleRate == minSr).Cast<Ml6>();
                    foreach (var u in ul)
                    {
                        u.DoNotUpdateSampleRate = true;
                        if (u is ForceUnit force)
                        {
                            force.ToggleSampleRate();
                        }
                        else if (u is ForcePlateUnit plate)
                        {
                            plate.ToggleSampleRate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the sensors' data array using default values set in the configuration file.
        /// </summary>
        protected void UpdateSensorsDataStructure(IEnumerable<(ISensor sensor, CalculationIds kind)> sensors)
        {
            // A null list returns early and leaves the previous structure in place.
            if (sensors == null)
            {
                return;
            }

            var sensorsDataStructure = "";
            // Indexes start at 2 and increase by one per sensor, in the order given.
            var index = 2;

            SensorDataStrucDictionary.Clear();
            foreach (var sensor in sensors)
            {
                // A comma goes before every token except the first.
                if (!sensorsDataStructure.IsNullOrEmpty())
                {
                    sensorsDataStructure += ",";
                }

                // Example: TuLinkIds 256 and 513 with kinds 1 and 2 give "256_2_1,513_3_2" and the
                // dictionary {256: 2, 513: 3}. For a duplicate TuLinkId, TryAdd keeps the first
                // index, but the string still gets both tokens.
                sensorsDataStructure += $"{sensor.Item1.TuLinkId}_{index}_{(int)sensor.kind}";
                SensorDataStrucDictionary.TryAdd(sensor.sensor.TuLinkId, index);
                index++;
            }

            SensorsDataStructure = sensorsDataStructure;
        }

        /// <summary>
        /// Assigns a container (object to stored ) for a subsensor when is needed. In this class dummy. Implement in derived ones.
        /// </summary>
        /// <param name="sensor">Subsensor.</param>
        /// <returns>Returns true if sensor has been assigned and started. </returns>
        protected virtual bool AssignDataContainer(ISensor sensor) => false;

        /// <summary>
        /// Projected to store subsensors' data.
        /// </summary>
        [Serializable]
        protected class PartialSensorDataContainer : IDisposable
        {
            /// <summary>
            /// Becomes false when a sample is added, and true again only when ResetContainer runs.
            /// </summary>
            private bool _noNewDataAvailable;
            private ObConDictionary<int, object[]> _data;
            private ISensor _sensor;

            /// <summary>
            /// Returns true if the data structure has any data.
            /// </summary>
            public bool Empty => !Data.Any();

            /// <summary>
            /// Returns information whether if the object has been used since last data update.
            /// </summary>
            public bool NoNewDataAvailable
            {
                get => _noNewDataAvailable;
                protected set => _noNewDataAvailable = value;
            }

            /// <summary>
            /// Contains subsensors' samples.
            /// Dictionary with key as "timestamp" and value as samples.
            /// </summary>
            public ObConDictionary<int, object[]> Data
            {
                get => _data;
                set => _data = value;
            }

            /// <summary>
            /// Contains the subsensor.
            /// </summary>
            public ISensor Sensor
            {
                get => _sensor;
                set => _sensor = value;
            }

            /// <summary>
            /// Returns -1 when no sensor is assigned; TuLinkId below follows the same rule.
            /// </summary>
            public int SensorId => Sensor?.SensorId ?? -1;

            public int TuLinkId => Sensor?.TuLinkId ?? -1;

            /// <summary>
            /// Default constructor.
            /// </summary>
            public PartialSensorDataContainer()
            {
                Data = new ObConDictionary<int, object[]>();
                NoNewDataAvailable = true;
                // Only Add notifications clear the flag; removing or clearing items leaves it
                // unchanged.
                Data.CollectionChanged += (sender, args) =>
                {
                    if (args.Action == NotifyCollectionChangedAction.Add)
                    {
                        NoNewDataAvailable = false;
                    }
                };
            }

            /// <summary>
            /// Clears all data and resets the 'new data' flag. Use carefully because the subsensor will not push any samples since new analysis in soft sensor starts. 
            /// </summary>
            public void ResetContainer(bool clearData = false, bool removeSensor = false)
            {
                if (clearData)
                {
                    Data?.Clear();
                }

                if (removeSensor)
                {
                    Sensor = null;
                }

                // The flag is reset on every call, whether or not data or the sensor is cleared.
                NoNewDataAvailable = true;
            }

            public void Dispose()
            {
                // Drops the sensor reference and the samples; the CollectionChanged handler stays
                // attached to Data.
                Sensor = null;
                Data?.Clear();
            }
        }
    }
}
