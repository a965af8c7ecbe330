/*
 * Abstract base for one channel of a unit. Derived sensors handle raw bytes in ProcessData and
 * notify listeners through OnDataReceived, which invokes every handler attached to DataReceived.
 * SensorId and Name are derived from the owning Unit and the channel, so Unit must be set before
 * either is read.
 */
namespace Privivia.Net.MlNet
{
    using System;
    using Privivia.Collections.Generic;

    /// <summary>
    /// Base class for sensors. 
    /// </summary>
    [Serializable]
    public abstract class Sensor
    {
        /// <summary>
        /// Excluded from serialization, so handlers are not written out with the sensor, and the
        /// field is null after deserialization until handlers are attached again.
        /// </summary>
        [NonSerialized]
        private DataReceivedEventHandler dataReceived;

        /// <summary>
        /// Occurs when data has been received.
        /// </summary>
        public event DataReceivedEventHandler DataReceived
        {
            // Delegate.Combine on a null field yields the new handler alone, and removing the last
            // handler sets the field back to null.
            add { dataReceived = (DataReceivedEventHandler)Delegate.Combine(dataReceived, value); }
            remove { dataReceived = (DataReceivedEventHandler)Delegate.Remove(dataReceived, value); }
        }

        /// <summary>
        /// Gets a unique identifier for this sensor
        /// </summary>
        public int SensorId
        {
            // The unit id goes in the upper bits and the channel in the low eight; for example,
            // UnitId 3 and Channel 1 give 3*256+1 = 769. Ids stay distinct only while Channel is 0
            // to 255.
            get { return ((Unit.UnitId) << 8) + Channel; }
        }

        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        /// <value>The channel.</value>

        public int Channel { get; set; }

        /// <summary>
        /// Gets or sets the color (as an RGB DWORD).
        /// </summary>
        /// <value>The color.</value>
        public int Color { get; set; }

        /// <summary>
        /// Gets or sets the unit. 
        /// </summary>
        /// <value>The unit.</value>
        public Unit Unit { get; set; }

        /// <summary>
        /// Gets the name of a Unit.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // A unit with one sensor, or none, is shown by its name alone; otherwise the
                // zero-based channel is shown one-based, so Channel 0 becomes "ch. 1".
                if (Unit.Sensors.Count <= 1)
                    return Unit.Name;
                return string.Format("{0} ch. {1}", Unit.Name, Channel + 1);
            }
        }

        /// <summary>
        /// The base ignores assigned values; only an override can act on them.
        /// </summary>
        public virtual string Properties{set{}}

        /// <summary>
        /// Gets the calculated data object (CALC1000).
        /// </summary>
        /// <value>The calculated data object.</value>
        public object CalculatedDataObject { get; protected set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected Sensor()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sensor"/> class.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="channel">The channel.</param>
        protected Sensor(Unit unit, int channel)
        {
            Unit = unit;
            Channel = channel;
        }

        /// <summary>
        /// Prcoesses the data.
        /// </summary>
        /// <param name="data">The data.</param>
        public abstract void ProcessData(byte[] data);

        /// <summary>
        /// The base leaves the collection as it is; overrides get it by reference and may add to it
        /// or replace it.
        /// </summary>
        public virtual void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            
        }

        /// <summary>
        /// Called when [data received].
        /// </summary>
        /// <param name="dataReceivedEventArgs">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        protected void OnDataReceived(DataReceivedEventArgs dataReceivedEventArgs)
        {
            // With no subscribers the field is null, so nothing is raised.
            if (dataReceived != null)
                dataReceived(dataReceivedEventArgs);
        }
    }
}
