/*
 * Decodes force sensor packets into one offset-corrected, scaled value per sample, sign-flipped by
 * default, and forwards each sample with the same every-Nth-sample plot decimation as the force
 * plate. ZeroSet makes the latest raw reading the zero point.
 */
using System;
using Privivia.Collections.Generic;
using Privivia.Net;
using Privivia.Net.MlNet;
using Privivia.Plotting;           
using Privivia.Plotting.ObdeRex.Units;
using Privivia.SignalProcessing;

namespace Privivia.ObdeRex.Sensors
{
    [Serializable]
    public class ForceSensor : Sensor
    {
        private int _sampleCount;
        private float _offset;
        public float Offset { get; private set; }

        public bool CompressionNegative { get; set; }

        public ForceSensor(Unit unit, int channel) : base(unit, channel)
        {          
            // True by default, so in scaled mode a rising raw count is reported as a falling
            // value.
            CompressionNegative = true;
        }

        public void ZeroSet()
        {
            Offset = _offset;
        }

        public override void ProcessData(byte[] data)
        {
            var timestamp = BitConverter.ToInt32(data, 2);

            for (int i = 0; i < data[7]; i++)
            {
                _sampleCount++;

                // Each sample is a single int32, so samples start at byte 8 with a stride of 4.
                var v0 = BitConverter.ToInt32(data, 8 + i * 4);
                _offset = v0;


                float v;
                if (Unit.TransmitMode != TransmitMode.OnlyData)
                {
                    v = (v0 - Offset)/10000.0f;
                    if (CompressionNegative)
                    {
                        v *= -1.0f;
                    }
                }
                else
                {
                    // Raw counts in OnlyData mode skip both the offset and the sign flip.
                    v = v0;
                }

                var saveArg = new object[] { timestamp, v };
                var eventArg = new DataReceivedEventArgs { Data = saveArg, Sensor = this };

                // The step byte is divided by 10 with integer division, as for the force plate.
                timestamp += data[6] / 10;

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
    }
}
