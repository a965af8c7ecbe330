/*
 * Serves as the base for all sensors: subclasses decode packets in ProcessData and publish samples
 * through OnDataReceived, while this class holds identity (unit, channel, derived id and display
 * name), the notification events and an optional routing channel. The sensor owns that channel:
 * AddComChannel completes any previous channel before storing the new one, and RemoveComChannel
 * completes and drops it. A one-shot five-second timer pushes a TerminateCommunication command
 * into whichever channel is attached when it elapses. Dispose releases the timer, completes the
 * channel and detaches the unit and the data event subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Timers;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    /// <summary>
    ///     Reprentation of measuring sensors
    /// </summary>
    [Serializable]
    public abstract class Sensor : ISensor, INotifyPropertyChanged, IDisposable
    {

        #region Public members

        /// <summary>
        /// Event fields are excluded from serialization, so subscribers are never written out with
        /// the sensor.
        /// </summary>
        [field: NonSerialized]
        public event DataReceivedEventHandler DataReceived;
        [field: NonSerialized]
        public event CalcDataReceivedEventHandler CalcDataReceived;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Create an instance of Sensor class 
        /// </summary>
        protected Sensor()
        {
            // Creates only the list; the timeout handler is not attached, and identity, unit,
            // channel and side are not set.
            CalculatedDataObjects = new List<object>();
        }

        /// <summary>
        /// Create an instance of Sensor class 
        /// </summary>
        /// <param name="unit">The unit that sensor belongs to</param>
        protected Sensor(IUnit unit, int channel)
        {
            // A fresh identity for every instance built through this constructor.
            CreationId = Guid.NewGuid();
            Unit = unit;
            Channel = channel;
            _actionsAvailable = true;
            CalculatedDataObjects = new List<object>();
            Side = BodySide.Na;
            // The handler writes only if a channel is attached when the timer fires; with no
            // channel attached, the timeout has no effect.
            ComChannelTimeout.Elapsed += async (sender, args) =>
            {
                var channel = _comChannel;
                if (channel != null)
                {
                    var data = new RoutingDataContainer();
                    data.LogicalCommands.Add(RdCommand.TerminateCommunication, true);
                    try
                    {
                        await channel.Writer.WriteAsync(data);
                    }
                    catch (ChannelClosedException)
                    {
                        IoC.Get<ILogger>().Warn("Communication channel of " + Name + " was already completed");
                    }
                }
            };
        }
        public Guid CreationId { get; }
        /// <summary>
        /// Unit id sits above the low eight bits, which hold the channel; for example, unit 3
        /// channel 1 gives 769. Returns 0 when there is no unit.
        /// </summary>
        public int SensorId => Unit != null ? (Unit.UnitId << 8) + Channel : 0;
        public int Channel { get; set; }
        public int Color { get; set; }
        public IUnit Unit { get; set; }

        public string Name
        {
            get
            {
                string name = "";
                // The channel suffix is one-based and appears only when the unit has several
                // sensors, so channel 0 of a two-sensor unit reads "<unit name> ch. 1"; the name
                // is empty when there is no unit.
                if (Unit!=null)
                    name = Unit.Sensors.Count > 1 ? $"{Unit.Name} ch. {Channel + 1}" : Unit.Name;
                return name;
            }
        }

        /// <summary>
        /// Write-only hook whose value the base ignores.
        /// </summary>
        public virtual string Properties
        {
            set { }
        }

        // F: Getter for flag indicating if sensor supports measure, start measure, stop measure and transfer actions
        public bool ActionsAvailable => _actionsAvailable;

        // F: Container of data object array to be passed to xTimeSeries charts
        public List<object> CalculatedDataObjects { get; protected set; }

        // F: Moving average value of vertical force 
        public float MovAvgForce { get; protected set; }

        // F: Depreceted: should be removed after different plotting for Get and Go test
        public float MovAvgTimestamp { get; protected set; }

        // F: Offset that is aplied to SoftSensor datastream
        public float SoftSensorOffset { get; set; }

        // F: Getter for internal com channel
        public Channel<RoutingDataContainer> ComChannel => _comChannel;

        // F: Depreceted
        public int MseId { get; internal set; }
        public virtual Privivia.ObdeRex.Domain.Interfaces.Common.IMuscle Muscle { get; set; }

        // F: Index in array of ObdeRexEye sensor-units
        public int TuLinkId { get; set; }

        // F: Side of the sensor-unit (left/right), used by MUSCLE algorithm
        public BodySide Side { get; protected set; }

        /// <summary>
        /// Backing field for Offset, protected so subclasses can assign it directly.
        /// </summary>
        protected int _offset;

        // F: Offset of sensor in DataCollectionObject array
        public int Offset
        {
            get => _offset;
            protected set => _offset = value;
        }

        // F: Same as internal DataActiveSide, cannot remove notation for legacy file reading
        public TestSide DataActiveSide { get; set; }
        public bool TransferTimerActivated { get; set; }

        #endregion

        #region Protected members

        protected bool _actionsAvailable;

        [NonSerialized] protected Channel<RoutingDataContainer> _comChannel;
        /// <summary>
        /// Because AutoReset is off, it fires once, 5000 ms after each Start.
        /// </summary>
        [NonSerialized] protected global::System.Timers.Timer ComChannelTimeout = new global::System.Timers.Timer(5000) { AutoReset = false };

        /// <summary>
        /// Triggers event DataReceived with specified argumnets
        /// </summary>
        /// <param name="dataReceivedEventArgs"></param>
        protected void OnDataReceived(DataReceivedEventArgs dataReceivedEventArgs)
        {
            // Copying to a local means a handler removed on another thread between the null check
            // and the call cannot cause a null reference.
            DataReceivedEventHandler handler = DataReceived;
            if (handler != null)
                handler(dataReceivedEventArgs);
        }

        /// <summary>
        /// Triggers event CalcDataReceived with specified argumnets
        /// </summary>
        /// <param name="datareceivedeventargs"></param>
        protected virtual void OnCalcDataReceived(DataReceivedEventArgs datareceivedeventargs)
        {
            CalcDataReceived?.Invoke(datareceivedeventargs);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Each subclass decodes its own packet layout here and raises OnDataReceived for every
        /// sample it wants plotted or saved.
        /// </summary>
        public abstract void ProcessData(byte[] data, int blockSize = 0);

        /// <summary>
        /// Aggregates sensors
        /// </summary>
        /// <param name="sensors"></param>
        public void AddSensor(IEnumerable<(ISensor, CalculationIds)> sensors)
        {
        }

        /// <summary>
        /// Used for extending data sample after each measurmenet, the function is virtual because it should only be implemented for PVM sensors<
        /// for reconstruction of data comming from IMU orientation reconstruction and/or two or three sensors in series for jump height calculation
        /// </summary>
        public virtual void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
        }

        /// <summary>
        /// Resets a sensor
        /// </summary>
        /// <param name="resetTypes"></param>
        public virtual void Reset(IList<SensorResetTypes> resetTypes)
        {
        }

        public virtual void SoftSensorZeroSet(float offset)
        {
        }

        public virtual void ZeroSet()
        {
        }
        /// <summary>
        /// Used to aggregate or add method calculated sensor with this sensor
        /// </summary>
        /// <param name="sensors"></param>
        public virtual void AddRemoveSensors(IEnumerable<(ISensor, CalculationIds)> sensors)
        {
        }
#region MUSCLE&BALANCE

        /// <summary>
        /// Adds internal communication channel used for cummuncating with ObdeRexEye and transfering data from its sensor memory.
        /// </summary>
        /// <param name="channel">Internal communication channel used for cummuncating with ObdeRexEye and transfering data from its sensor memory.</param>
        public void AddComChannel(Channel<RoutingDataContainer> channel)
        {
            IoC.Get<ILogger>().Info("Adding communication channel to " + Name);
           
            // Replacing a channel completes the old one first, so its readers are told that no
            // more data will come.
            if (_comChannel != null)
            {
                RemoveComChannel();
            }
            _comChannel = channel;
        }

        /// <summary>
        /// Removes sensor's internal communication channel
        /// </summary>
        public void RemoveComChannel()
        {
            IoC.Get<ILogger>().Info("Removing communication channel from " + Name);
            // Does nothing when no channel is attached; afterwards the timeout handler finds null
            // and skips writing.
            _comChannel?.Writer.Complete();
            _comChannel = null;
        }


        /// <summary>
        /// Drops the routing channel, then clears TransferTimerActivated, so a transfer starts with
        /// no channel and is marked not completed.
        /// </summary>
        public void PrepareDataTransfer()
        {
            //Remove Com Channel
            RemoveComChannel();

            //Indicate that transfer hasnt been completed
            TransferTimerActivated = false;
        }

#endregion

        /// <summary>
        /// Remove all event handlers from this sensor
        /// </summary>
        public void UnsubscribeAllHandlers()
        {
            // Assigning null is allowed because the events are declared in this class;
            // PropertyChanged subscribers are kept.
            DataReceived = null;
            CalcDataReceived = null;
        }

        /// <summary>
        /// Propagate the PropertyChanged event from name-changing from external objects
        /// </summary>
        public void NotifyNameChange()
        {
            NotifyOnPropertyChanged("Name");
        }

        #region MUSCLE&BALANCE
        /// <summary>
        /// Afterwards SensorId returns 0 and Name is empty.
        /// </summary>
        public virtual void Dispose()
        {
            ComChannelTimeout?.Dispose();
            RemoveComChannel();
            Unit = null;
            UnsubscribeAllHandlers();            
        }
        #endregion
    }
}
