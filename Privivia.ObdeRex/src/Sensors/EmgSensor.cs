/*
 * Turns a packet of one 32-bit start timestamp followed by ten 16-bit samples into ten data
 * events. Each event is stamped with the start timestamp advanced by one sample interval per
 * sample.
 */
using System;
using Privivia.Net;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Sensors
{
    /// <summary>The emg sensor.</summary>
    [Serializable]
    public class EmgSensor : Sensor
    {
        /// <summary>Initializes a new instance of the <see cref="EmgSensor"/> class.</summary>
        /// <param name="unit">The unit.</param>
        /// <param name="channel">The channel.</param>
        internal EmgSensor(Unit unit, int channel)
            : base(unit, channel)
        {
        }

        /// <summary>The process data.</summary>
        /// <param name="data">The data.</param>
        public override void ProcessData(byte[] data)
        {
            // The interval is 1000 divided by the unit's sample rate in whole numbers, so 200
            // gives 5 and timestamps run start, start+5 and so on. The rate must be nonzero.
            int num1 = 1000 / this.Unit.SampleRate;
            int num2 = BitConverter.ToInt32(data, 0);
            // Offsets 4, 6 and so on up to 22 give ten samples, so data needs at least 24 bytes.
            for (int startIndex = 4; startIndex < 23; startIndex += 2)
            {
                object[] objArray = new object[2] { num2, BitConverter.ToInt16(data, startIndex) };
                DataReceivedEventArgs receivedEventArgs = new DataReceivedEventArgs();
                receivedEventArgs.Data = objArray;
                receivedEventArgs.Sensor = (Sensor)this;
                num2 += num1;
                // Samples are plotted only in the two raw force-only wireless modes, but they are
                // always saved.
                receivedEventArgs.ShouldPlot = this.Unit.WirelessMode == WirelessMode.ModeForceOnly_Raw || this.Unit.WirelessMode == WirelessMode.ModeForceOnly_Raw_noSearch;
                receivedEventArgs.ShouldSave = true;
                this.OnDataReceived(receivedEventArgs);
            }
        }
    }
}
