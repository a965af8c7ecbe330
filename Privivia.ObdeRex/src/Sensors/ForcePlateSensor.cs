/*
 * Decodes force plate packets into four zero-corrected channel values per sample and passes each
 * one on through OnDataReceived. Every sample is marked for saving, but only every Nth is marked
 * for plotting. ZeroSet makes the most recent raw readings the new zero, so it only has an effect
 * after a packet has been processed. After recording, ExtendCollection rewrites each stored sample
 * as a nine-field entry holding the channel total and a balance centre computed from the channels.
 * When more than 400 samples exist, it then replaces the centre values with low-pass filtered
 * ones.
 */
using System;
using System.Linq;
using Dew.Math;
using Dew.Signal;
using Dew.Signal.Units;
using Privivia.Collections.Generic;
using Privivia.ObdeRex.Messages;
using Privivia.Net;
using Privivia.Net.MlNet;
using Privivia.Plotting;
using Privivia.Plotting.ObdeRex.Units;
using Privivia.SignalProcessing;

using Matrix2 = Dew.Math.Matrix;
using Vector2 = Dew.Math.Vector;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class ForcePlateSensor : Sensor
    {
        private int _sampleCount;
        private float _offset0, _offset1, _offset2, _offset3;

        public float Offset0 { get; set; }
        public float Offset1 { get; set; }
        public float Offset2 { get; set; }
        public float Offset3 { get; set; }

        public ForcePlateSensor(Unit unit, int channel) : base(unit, channel)
        {
        }

        public void ZeroSet()
        {
            Offset0 = _offset0;
            Offset1 = _offset1;
            Offset2 = _offset2;
            Offset3 = _offset3;
        }

        /// <summary>
        /// Packet layout read here: int32 start timestamp at byte 2, time step at byte 6, sample
        /// count at byte 7, then 16 bytes per sample holding four int32 channel values.
        /// </summary>
        public override void ProcessData(byte[] data)
        {
            int timestamp = BitConverter.ToInt32(data, 2);

            for (int i = 0; i < data[7]; i++)
            {
                _sampleCount++;

                int v0 = BitConverter.ToInt32(data, 8 + i * 16);
                int v1 = BitConverter.ToInt32(data, 12 + i * 16);
                int v2 = BitConverter.ToInt32(data, 16 + i * 16);
                int v3 = BitConverter.ToInt32(data, 20 + i * 16);

                _offset0 = v0;
                _offset1 = v1;
                _offset2 = v2;
                _offset3 = v3;

                float f0, f1, f2, f3;

                // In OnlyData mode raw counts pass unscaled and without offset; otherwise each
                // channel is offset-corrected and divided by 10000.
                if (Unit.TransmitMode != TransmitMode.OnlyData)
                {
                    f0 = (v0 - Offset0) / 10000.0f;
                    f1 = (v1 - Offset1) / 10000.0f;
                    f2 = (v2 - Offset2) / 10000.0f;
                    f3 = (v3 - Offset3) / 10000.0f;
                }
                else
                {
                    f0 = v0;
                    f1 = v1;
                    f2 = v2;
                    f3 = v3;
                }

                var saveArg = new object[] { timestamp, f0, f1, f2, f3 };
                var eventArg = new DataReceivedEventArgs { Data = saveArg, Sensor = this };

                // Integer division, so a step byte of 50 adds 5 per sample and values below 10 add
                // nothing; the array above already holds the boxed value, so the current sample
                // keeps its time.
                timestamp += data[6] / 10;

                // With SampleRate 1000 and PlotRate 50 every 20th sample is plotted; a PlotRate of
                // 0 gives an infinite threshold and nothing is plotted.
                if (_sampleCount >= Math.Floor((float)Unit.SampleRate / Unit.PlotRate))
                {
                    eventArg.ShouldPlot = true;
                    eventArg.ShouldSave = true;
                    OnDataReceived(eventArg);

                    _sampleCount = 0;
                }
                else
                {
                    eventArg.ShouldPlot = false;
                    eventArg.ShouldSave = true;
                    OnDataReceived(eventArg);
                }
            }
        }

        public override void ExtendCollection(ref ObjectArrayDictionary2 collection, params object[] args)
        {
            float lastCop0 = 0;
            float lastCop1 = 0;
            float lastCop = 0;

            // OrderBy buffers the entries before yielding, so replacing values inside the loop
            // does not disturb the iteration.
            foreach (var data in collection.OrderBy(t => t.Key))
            {
                var newEntry = new object[9];

                float f0 = (float)data.Value[1];
                float f1 = (float)data.Value[2];
                float f2 = (float)data.Value[3];
                float f3 = (float)data.Value[4];

                float f = f0 + f1 + f2 + f3;
                // Example: all channels at 100 give f = 400, cop0 = 200*694/400 = 347, cop1 =
                // 200*520/400 = 260 and cop ≈ 433.6.
                float cop0 = (f0 + f3) * 694 / f;
                float cop1 = (f0 + f1) * 520 / f;
                float cop = (float)Math.Sqrt(cop0 * cop0 + cop1 * cop1);

                newEntry[0] = data.Key;
                newEntry[1] = f0;
                newEntry[2] = f1;
                newEntry[3] = f2;
                newEntry[4] = f3;
                newEntry[5] = f;

                // At a total of 100 or less, including zero where the division yields NaN or
                // infinity, the previous centre is repeated, or 0 before any sample passed.
                if (f > 100)
                {
                    newEntry[6] = cop0;
                    newEntry[7] = cop1;
                    newEntry[8] = cop;

                    lastCop0 = cop0;
                    lastCop1 = cop1;
                    lastCop = cop;
                }
                else
                {
                    newEntry[6] = lastCop0;
                    newEntry[7] = lastCop1;
                    newEntry[8] = lastCop;
                }

                collection[data.Key] = newEntry;
            }

            var btb0 = new Vector2(0);
            var atb0 = new Vector2(0);
            var ss0 = new TIirState();

            var btb1 = new Vector2(0);
            var atb1 = new Vector2(0);

            var fs = 200;

            // Design filter for cop0 and cop1
            var w0 = 10 / (fs / 2.0);
            // With fs fixed at 200 the cutoff is w0 = 10/100 = 0.1 of Nyquist; btb0 and atb0
            // receive the low-pass Butterworth design that IirInit turns into state ss0.
            IIRFilters.ButterFilter(10, new[] { w0 }, Dew.Signal.TFilterType.ftLowpass, false, btb0, atb0, Dew.Signal.TIirFrequencyTransform.ftStateSpaceAnalog);
            SignalUtils.IirInit(btb0, atb0, ref ss0, false);

            // Extract correct cop0 & 1 from collection and push them through filter
            var dcops0 = (Vector2)collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[6]).ToArray();
            // btb1 and atb1 become output buffers sized by these copies, ending up with the
            // filtered cop0 and cop1 series in key order.
            btb1.Copy(dcops0);
            SignalUtils.IirFilter(dcops0, btb1, ref ss0);

            // Extract correct cop0 & 1 from collection and push them through filter
            var dcops1 = (Vector2)collection.OrderBy(t => t.Key).Select(kvp => (float)kvp.Value[7]).ToArray();
            atb1.Copy(dcops1);
            SignalUtils.IirFilter(dcops1, atb1, ref ss0);

            SignalUtils.IirFree(ref ss0);

            float fcop0, fcop1;

            if (collection.Count() > 400)
            {
                int i = 0;

                foreach (var data in collection.OrderBy(t => t.Key))
                {
                    fcop0 = 0.0f;
                    fcop1 = 0.0f;

                    // The first 200 outputs are read mirrored from filtered samples 400 down to
                    // 201 (i = 0 reads 400, i = 199 reads 201) instead of the filter's first
                    // outputs.
                    if (i < 200)
                    {
                        fcop0 = (float)btb1.CValues.Values[400 - i];
                        fcop1 = (float)atb1.CValues.Values[400 - i];
                    }
                    else
                    {
                        fcop0 = (float)btb1.CValues.Values[i];
                        fcop1 = (float)atb1.CValues.Values[i];
                    }

                    // data.Value is the array stored in the first pass, so these writes update the
                    // collection in place; with 400 or fewer samples the unfiltered centres stay.
                    data.Value[6] = fcop0;
                    data.Value[7] = fcop1;
                    data.Value[8] = (float)Math.Sqrt(fcop0 * fcop0 + fcop1 * fcop1);
                    i++;
                }
            }

            collection.IsExtended = true;
            return;
        }
    }
}
