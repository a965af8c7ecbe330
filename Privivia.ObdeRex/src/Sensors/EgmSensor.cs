/*
 * Turns each angle-sensor packet into two timed angle samples. After a test it smooths the angles
 * and adds angular speed. ProcessData keeps the latest raw reading so that ZeroSet can move Offset
 * and make the current position read as the entered angle.
 */
using System;
using System.Linq;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.Collections.Generic;
using Privivia.Net;
using Privivia.Net.MlNet;
using MoreLinq;
using Unit = Privivia.Net.MlNet.Unit;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class EgmSensor : Sensor
    {
        private short _angle;
        
        public short Offset { get; set; }

        public EgmSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        public void ZeroSet(string angle)
        {
            short a;
            if (Int16.TryParse(angle, out a))
            {
                // Readings are hundredths of a degree: a raw 4500 zeroed to "90" gives Offset
                // -4500, so it then reads (4500+4500)/100 = 90. Text that isn't a whole number
                // leaves Offset unchanged.
                Offset = (short)(_angle - a*100);
            }
        }

        public override void ProcessData(Byte[] data)
        {
            Int32 timestamp = BitConverter.ToInt32(data, 0);
            Int16 a1 = BitConverter.ToInt16(data, 4);
            Int16 a2 = BitConverter.ToInt16(data, 6);
            // After the int32 timestamp come two Int16 readings, the second stamped 5 later; the
            // Int16 cast wraps the difference to 16 bits. Samples are only plotted in the wireless
            // modes.
            var e = new DataReceivedEventArgs
            {
                Data = new object[] { timestamp, (Int16)(a1 - Offset) / 100f },
                Sensor = this,
                ShouldPlot = (Unit.WirelessMode == WirelessMode.WIRELESS_INDOOR) || (Unit.WirelessMode == WirelessMode.WIRELESS_OUTDOOR),
                ShouldSave = true
            };
            _angle = a1;
            OnDataReceived(e);

            // The same event object is raised again with its Data replaced.
            e.Data = new object[] {timestamp + 5, ((Int16) (a2 - Offset))/100f};
            _angle = a2;
            OnDataReceived(e);
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            var previousSample = new object[] { 0, 0f };

            var sorted = collection.OrderBy(t => t.Key).ToList();

            // Smooth data //
            var h = new Matrix();
            var G = new Matrix();
            // A 151-point, second-order Savitzky-Golay smoothing of the angle column; sorted
            // shares the value arrays, so writing slot 1 also changes the collection.
            SignalUtils.SavGolayImpulse(h, G, 151, 2);

            var x = (Vector)sorted
                .Select(kvp => (float)kvp.Value[1]).ToArray();

            SignalUtils.SavGolayFilter(x, h);

            var i = 0;
            foreach (var kvp in sorted)
            {
                kvp.Value[1] = (float)x.CValues.Values[i];
                i++;
            }

            for (int i1 = 0; i1 < sorted.Count; i1++)
            {
                var kvp = sorted.ElementAt(i1);
                var ts = kvp.Key;

                System.Object[] item = sorted.ElementAt(i1).Value;
                object[] arr = new object[3];

                for (var j = 0; j < item.Length; j++)
                {
                    arr[j] = item[j];
                }
                // Speed is the angle change over the timestamp change, times 1000; 0.5 over 5
                // gives 100. The first sample is compared with a zero sample.
                Single distance = (Single)item[1] - (Single)previousSample[1];
                Single speed = (distance / ((Int32)item[0] - (Int32)previousSample[0])) * 1000;
                arr[2] = speed;
                previousSample = arr;
                collection[ts] = arr;
            }
            collection.IsExtended = true;
        }
    }
}
