/*
 * Splits one packet into ten 16-bit muscle-signal samples. Each sample is stamped from the
 * packet's 32-bit start time plus one sample period per step. Each sample is raised to subscribers
 * on its own, then all ten are forwarded together as one batch on the communication channel.
 */
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Units;
using System;

// ReSharper disable IdentifierTypo

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class EmgSensor : Sensor
    {
        internal EmgSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            // Milliseconds per sample: at 1000 samples per second this is 1, so the ten samples
            // land at t, t+1 … t+9.
            var rate = 1000 / Unit.SampleRate;
            var timestamp = BitConverter.ToInt32(data, 0);

            var dataFramesBatch = new List<DataReceivedEventArgs>();

            // Indices 4, 6 … 22 read ten two-byte values covering bytes 4 to 23, after the 4-byte
            // timestamp.
            for (var i = 4; i < 23; i += 2)
            {
                var eventArgs = new DataReceivedEventArgs
                {
                    Data = new object[] { timestamp, BitConverter.ToInt16(data, i) },
                    Sensor = this
                };
                timestamp += rate;

                // Plotting follows the unit's wireless mode, while saving is requested for every
                // sample.
                eventArgs.ShouldPlot = Unit.WirelessMode == WirelessMode.Start || Unit.WirelessMode == WirelessMode.BufferSize;

                eventArgs.ShouldSave = true;

                OnDataReceived(eventArgs);

                dataFramesBatch.Add(eventArgs);
            }

            if (_comChannel != null && dataFramesBatch.Any())
            {
                var route = new RoutingDataContainer
                {
                    RawDataList = dataFramesBatch.ToList()
                };

                // The returned task is discarded, so processing does not wait for the batch to be
                // written.
                _ = _comChannel.Writer.WriteAsync(route);
            }
        }
    }
}
