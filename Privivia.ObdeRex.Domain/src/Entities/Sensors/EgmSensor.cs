/*
 * Decodes angle packets into two timestamped readings each, corrected by a zero offset and scaled
 * down from hundredths. After recording, it smooths the positions and adds an angular velocity to
 * every row. The raw value of the latest reading is kept so ZeroSet can make it read as any chosen
 * angle, and Reset clears that offset. Readings are raised one by one, then forwarded together on
 * the routing channel when one is attached.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Dew.Math;
using Dew.Signal.Units;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    [Serializable]
    public class EgmSensor : Sensor
    {
        public EgmSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        /// <summary>
        /// Raw units (hundredths) subtracted from every reading.
        /// </summary>
        public short Offset { get; set; }

        /// <summary>
        /// Raw value of the most recent reading, which is the second one of the last packet.
        /// </summary>
        private short _angle;

        /// <summary>
        /// Example: last raw 4530 and input "10" give Offset 4530 − 1000 = 3530, so the same raw
        /// value now reads 10.00. Text that does not parse leaves Offset as it is.
        /// </summary>
        public void ZeroSet(string angle)
        {
            if (short.TryParse(angle, out var value))
            {
                Offset = (short)(_angle - value * 100);
            }
        }

        public override void ProcessData(byte[] data, int blockSize = 0)
        {
            var list = new List<DataReceivedEventArgs>();

            // Layout: bytes 0–3 timestamp, then bytes 4–5 and 6–7 hold two signed 16-bit angles.
            // The second angle is stamped 5 later.
            var nextTimestamp = BitConverter.ToInt32(data, 0);
            var angle1 = BitConverter.ToInt16(data, 4);
            var angle2 = BitConverter.ToInt16(data, 6);

            // The difference is cast back to short before dividing, so it wraps to 16 bits.
            // Readings are only plotted in the Start and BufferSize wireless modes.
            var e = new DataReceivedEventArgs
            {
                Data = [nextTimestamp, (short)(angle1 - Offset) / 100f],
                Sensor = this,
                ShouldPlot = Unit.WirelessMode == WirelessMode.Start || Unit.WirelessMode == WirelessMode.BufferSize,
                ShouldSave = true
            };

            _angle = angle1;

            OnDataReceived(e);
            list.Add(e);

            e = new DataReceivedEventArgs
            {
                Data = [nextTimestamp + 5, (short)(angle2 - Offset) / 100f],
                Sensor = this,
                ShouldPlot = Unit.WirelessMode == WirelessMode.Start || Unit.WirelessMode == WirelessMode.BufferSize,
                ShouldSave = true
            };
            _angle = angle2;

            OnDataReceived(e);
            list.Add(e);

            // Both events go out in one container, so the routing side gets the packet's readings
            // together.
            if (_comChannel != null && list.Any())
            {
                var rdc = new RoutingDataContainer { RawDataList = list.ToList() };
                _comChannel.Writer.WriteAsync(rdc);

            }
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args)
        {
            var lastVal = new object[] { 0, 0.0f };
            // The list's pairs hold the same arrays as the collection, so writing item.Value[1]
            // below changes the collection's rows.
            var sortedList = collection.OrderBy(t => t.Key).ToList();
            //Prep for velocity smoothing
            var inputMatrix = new Matrix(0, 0);
            var outputMatrix = new Matrix(0, 0);
            // Builds Savitzky–Golay coefficients for an odd frame of up to 151 points, no longer than
            // the data, with a second-order fit; the next filter call applies them to the positions.
            var frameSize = Math.Min(151, sortedList.Count % 2 == 0 ? sortedList.Count - 1 : sortedList.Count);
            if (frameSize > 2)
                SignalUtils.SavGolayImpulse(inputMatrix, outputMatrix, frameSize, 2, null);
            //Smoothing of the displacement data first
            Vector posVector = sortedList.Select(kvp => (float)kvp.Value[1]).ToArray();
            if (frameSize > 2)
                SignalUtils.SavGolayFilter(posVector, inputMatrix);
            //Setting the filtered height values in the collection for presentation
            var count = 0;
            foreach (var item in sortedList)
            {
                item.Value[1] = (float)posVector[count];
                count++;
            }
            //Calc velocity values
            for (var i = 0; i < sortedList.Count; i++)
            {
                var key = sortedList.ElementAt(i).Key;
                var val = sortedList.ElementAt(i).Value;
                var newData = new object[3];
                //Populating from first to last
                for (var ix = 0; ix < val.Length; ix++)
                {
                    newData[ix] = val[ix];
                }

                // Backward difference of the filtered positions, scaled by 1000 per time unit.
                // Example: 10.00 to 10.05 over 5 gives 10. The first row is compared with time 0
                // and position 0, and a zero time step gives an infinite or NaN velocity.
                var time = (int)val[0] - (int)lastVal[0];
                var velocity = ((float)val[1] - (float)lastVal[1]) / time * 1000.0f;
                newData[2] = velocity;
                lastVal = newData;
                collection[key] = newData;
            }



            collection.IsExtended = true;
        }

        public override void Reset(IList<Enums.SensorResetTypes> resetTypes)
        {
            // Every reset type clears only the offset.
            Offset = 0;
        }
    }
}
