/*
 * A virtual sensor with no unit of its own listens to a list of real sensors and hands every row
 * they raise to ProcessSensorData, which derived classes override to combine the rows.
 * Construction fixes the sensor list and a random numeric id. Attach and Detach add and remove
 * that one handler on each sensor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Privivia.Net;
using Privivia.Net.MlNet;

// ReSharper disable once CheckNamespace
namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class SoftSensor : Sensor
    {
        #region Private Fields

        private CombinedUnitType _unitType;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Built from a new GUID's 32 hex digits. With AllowHexSpecifier, BigInteger treats a first
        /// digit of 8 or above as the sign, so the id can be negative.
        /// </summary>
        public BigInteger SoftSensorId { get; private set; }

        #endregion Public Properties

        /// <summary>
        /// Leaves Sensors null and the id 0, so Attach and Detach throw on an instance built this
        /// way.
        /// </summary>
        public SoftSensor()
        {
        }

        public SoftSensor(IEnumerable<Sensor> sensors, CombinedUnitType unitType)
            : base(null, 0)
        {
            _unitType = unitType;

            if (sensors != null)
                Sensors = sensors.ToList();

            var guid = Guid.NewGuid();
            var justNumbers = guid.ToString().Replace("-", "");
            SoftSensorId = BigInteger.Parse(justNumbers, NumberStyles.AllowHexSpecifier);
        }

        #region Public Methods

        /// <summary>
        /// Receives nothing directly; all input arrives through SensorDataReceived.
        /// </summary>
        public override void ProcessData(byte[] data)
        {
        }

        internal readonly List<Sensor> Sensors;

        /// <summary>
        /// Each call adds another subscription, so calling it twice processes every row twice; each
        /// Detach call removes one subscription.
        /// </summary>
        public void Attach()
        {
            foreach (var sensor in Sensors)
            {
                sensor.DataReceived += SensorDataReceived;
            }
        }

        public void Detach()
        {
            foreach (var sensor in Sensors)
            {
                sensor.DataReceived -= SensorDataReceived;
            }
        }

        #endregion Public Methods

        #region Private Methods

        internal virtual void ProcessSensorData(object[] data)
        {
        }

        private void SensorDataReceived(DataReceivedEventArgs dataReceivedEventArgs)
        {
            var sensor = dataReceivedEventArgs.Sensor;
            var data = dataReceivedEventArgs.Data;

            // Packs the row and its sender as {data, sensor}, the shape that ForcePoleSensor
            // unpacks.
            ProcessSensorData(new object[] { data, sensor });
        }

        #endregion Private Methods
    }
}
