/*
 * Turns position-encoder packets into cumulative distance and speed samples, then after a test
 * derives smoothed speed, force and power. ProcessData keeps the running position and the previous
 * sample across packets, and Reset clears the position. ExtendCollection smooths speed and
 * differentiates it to acceleration. It turns that into force using the weight in args[0], filters
 * the force and recomputes power from the filtered force and the smoothed speed.
 */
using System;
using System.Linq;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.Collections.Generic;
using Privivia.ObdeRex.Calc;
using Privivia.Net;
using Privivia.Net.MlNet;
using MoreLinq;
using Unit = Privivia.Net.MlNet.Unit;
namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class EncoderSensor : Sensor
    {
        private int _previousTimestamp;
        private int _sampleCount;
        private int _currentPosition;
        private int _previousPosition;
        
        public EncoderSensor(Net.MlNet.Unit unit, int channel) : base(unit, channel)
        {
        }

        public override void ProcessData(byte[] data)
        {
            // Packet layout: int32 timestamp at byte 2, step at byte 6, count at byte 7, then
            // int32 position increments from byte 8.
            var timestamp = BitConverter.ToInt32(data, 2);
            Unit.Timestamp = timestamp;
            for (var i = 0; i < data[7]; i++)
            {
                // Increments add up, so the position carries over between packets; 100000 counts
                // are one metre, and the stored slot 1 divides that by 1000 again.
                _currentPosition += BitConverter.ToInt32(data, 8 + (i * 4));

                var distance = _currentPosition / 100000f; //[m]
                var travelMeasure = (_currentPosition - _previousPosition) / 100000f; //[m]
                // The first sample is compared with timestamp 0. A step byte below 10 adds 0, so
                // later samples divide by a zero interval and give infinity or NaN.
                var timeElapsed = (timestamp - _previousTimestamp); //[s]
                var speed = travelMeasure/timeElapsed; //[m/s]
                
                var sample = new object[]{timestamp, distance / 1000, speed};
                var e = new DataReceivedEventArgs {Data = sample, Sensor = this};
                _previousTimestamp = timestamp;
                _previousPosition = _currentPosition;
                timestamp += data[6]/10;

                e.ShouldPlot = true;
                e.ShouldSave = true;

                OnDataReceived(e);
            }
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            var weight = (float)args[0];
            var previousSample = new object[]{0,0f,0f};
            var first = true;

            var filter_v_low_ordernumber = 21;
            var filter_v_low_degree = 3;

            var h = new Matrix();
            var G = new Matrix();
            var F = new Matrix();
            var C = new Matrix();
            var v = new Vector();
            var f = new Vector();
            var p = new Vector();
            var s = new Vector();

            var n = 65;
            var n_radij = 9;
            // With fewer than 65 samples the force window shrinks to the sample count, made odd
            // when even (40 gives 39), and the order drops from 9 to 5.
            if (collection.Count < 65)
            {
                n = collection.Count;
                n_radij = 5;
                var even = System.Math.IEEERemainder(collection.Count, 2);
                if(even == 0)
                    n--;
            }
            
            SignalUtils.SavGolayImpulse(F, G, n, n_radij);
            SignalUtils.SavGolayImpulse(C, G, filter_v_low_ordernumber, filter_v_low_degree);

            var x = (Vector)collection.OrderBy(t => t.Key)
                .Select(kvp => (float) kvp.Value[1]).ToArray();
            v.Copy(x); // Convert to double vector type

            // Smooth data //
            SignalUtils.SavGolayImpulse(h, G, 9, 4);
            // Speed in slot 2 is smoothed with a 9-point, fourth-order filter and written back
            // below.
            var y = (Vector)collection.OrderBy(t => t.Key).Select(kvp => (float) kvp.Value[2]).ToArray();
            f.Copy(y); // Convert to double vector type
            SignalUtils.SavGolayFilter(y, h);
            var i = 0;
            foreach (var kvp in collection.OrderBy(t => t.Key))
            {
                kvp.Value[1] = (float)x.CValues.Values[i];
                kvp.Value[2] = (float)y.CValues.Values[i];
                i++;
            }

            foreach (var item in collection.OrderBy(t => t.Key))
            {
                var arr = new object[5];
                var accl = 0.0;
                var dist = 0.0;
                for (var k = 0; k < item.Value.Length; k++)
                {
                    arr[k] = item.Value[k];
                }

                // Acceleration is the change in smoothed speed over the timestamp change, times
                // 1000; 0.02 over 10 gives 2. The first row keeps 0.
                var diff = (int)item.Value[0] - (int)previousSample[0];
                
                if (first)
                    first = false;
                else
                {
                    dist = (float)item.Value[2] - (float)previousSample[2];
                    accl = (dist / diff)*1000; //[m/s²]
                }

                var f_bw = Derivate.Force(weight, accl);
                // The loop at the end replaces this first-pass power.
                var p_bw = System.Math.Abs(f_bw) * dist;
                arr[3] = f_bw;
                arr[4] = p_bw;
                previousSample = arr;
                collection[item.Key] = arr;
            }

            // Filter force & power calculated
            var j = 0;

            // Force in slot 3 is smoothed with the window chosen above.
            var fi = (Vector)collection.OrderBy(t => t.Key)
                .Select(kvp => (double)kvp.Value[3]).ToArray();
            s.Copy(fi);
            SignalUtils.SavGolayFilter(fi, F);

            var pi = (Vector)collection.OrderBy(t => t.Key)
                .Select(kvp => (double)kvp.Value[4]).ToArray();
            p.Copy(pi);
            SignalUtils.SavGolayFilter(pi, C);

            j = 0;
            foreach (var keyValuePair in collection.OrderBy(t => t.Key))
            {
                keyValuePair.Value[3] = fi.CValues.Values[j];

                // Power is filtered force times smoothed speed. While speed is positive, a
                // negative power is set to 0: force -20 at speed 1.5 gives 0, but force 20 at
                // speed -1 keeps -20.
                var power = fi.CValues.Values[j] * y.CValues.Values[j];

                if(y.CValues.Values[j] > 0 && power < 0)
                    keyValuePair.Value[4] = 0d;
                else
                    keyValuePair.Value[4] = power;

                j++;
            }

            collection.IsExtended = true;
        }

        public void Reset()
        {
            _sampleCount = 0;
            _currentPosition = 0;
            _previousPosition = 0;
            _previousTimestamp = 0;
        }
    }
}
