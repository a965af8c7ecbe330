/*
 * Drives a force plate with one ForcePlateSensor. The unit reports its rate in frame byte 6 and
 * hands whole frames to the sensor. Calibration and factory reset both send a 44-byte
 * CalibrateWeighingPlatform payload, made of four 11-byte blocks, one per block index 0 to 3.
 */
using System;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    [ActiveRecord(DiscriminatorValue = "3")]
    public class ForcePlateUnit : Ml6
    {
        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        public ForcePlateUnit()
        {
            Sensors.Add(new ForcePlateSensor(this, 0));
        }

        public ForcePlateUnit(MlSocket mlSocket) : base(mlSocket)
        {
            SampleRate = 200;
            Sensors.Add(new ForcePlateSensor(this, 0));
        }

        public void RestoreFactoryDefaults()
        {
            // All four blocks are zero except their first byte, which is set to 10.
            var buffer = new byte[44];

            for (var i = 0; i < 4; i++)
            {
                buffer[i*11] = 10;
            }

            Send((byte)MessageActions.CalibrateWeighingPlatform, buffer);
        }

        /// <summary>
        /// Each 11-byte block is laid out as mode byte, 4-byte gain, 2-byte zero offset, 2-byte
        /// minute and 2-byte day. All values use BitConverter's machine byte order. offsets and
        /// gains must each hold at least four entries.
        /// </summary>
        public bool Calibrate(ushort[] offsets, float[] gains, bool dm)
        {
            var buffer = new byte[44];
            var date = DateTime.Now;
            // dayOfCalibration counts whole days since the fixed epoch in the code.
            // minOfCalibration counts minutes since midnight, so 14:30 gives 870.
            var diff = date.Subtract(new DateTime(2000, 1, 1));
			var dayOfCalibration = (short)Math.Floor(diff.TotalDays);
			var minOfCalibration = (short)Math.Floor(DateTime.Now.Subtract(DateTime.Today).TotalMinutes);

            for (var i = 0; i < 4; i++)
            {
                var offsetStart = i * 11;
                if (dm)
                {
                    buffer[i * 11] = (byte)Mode.Tester;
                }
                else
                {
                    buffer[i*11] = (byte)Mode.Normal;
                }
                // The gain is scaled by 10000, so 1.25 becomes 12500. Only factors from 0.1 to 10
                // pass. A failing gain returns false before anything is sent.
                var gain = (int) (gains[i]*10000f);
                if (gain < 1000 || gain > 100000)
                {
                    return false;
                }
                var zero = offsets[i];
                Array.Copy(BitConverter.GetBytes(gain), 0, buffer, 1 + offsetStart, 4);
                Array.Copy(BitConverter.GetBytes(zero), 0, buffer, 5 + offsetStart, 2);
                Array.Copy(BitConverter.GetBytes(minOfCalibration), 0, buffer, 7 + offsetStart, 2);
                Array.Copy(BitConverter.GetBytes(dayOfCalibration), 0, buffer, 9 + offsetStart, 2);
            }

            Send((byte)MessageActions.CalibrateWeighingPlatform, buffer);
            return true;
        }

        internal override bool Register(byte[] data)
        {
            // Calls FindOrAdd with "Calibration" after the base registration, then returns the
            // base result unchanged.
            var result = base.Register(data);

            FindOrAdd(this, "Calibration", true);

            return result;
        }

        protected override bool ProcessData(byte[] data)
        {
            // Frame byte 6 divides 10000, so 50 gives 200. The whole frame goes to the single
            // sensor.
            if (data[6] != 0)
            {
                SampleRate = 10000 / data[6];
            }
            Sensors[0].ProcessData(data);

            return true;
        }
    }
}
