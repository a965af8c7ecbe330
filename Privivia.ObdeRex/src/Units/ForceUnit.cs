/*
 * Handles a single-channel force unit: each data packet sets the sample rate and is passed whole
 * to its ForceSensor. Calibration and factory reset both send command 56 with an 11-byte payload.
 * Registration also records a Calibration entry through Ml6.FindOrAdd.
 */
using System;
using Castle.ActiveRecord;
using Privivia.ObdeRex.Sensors;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "2")]
    [Serializable]
    public class ForceUnit : Ml6
    {
        public override int RecordingSampleRate
        {
            get
            {
                return 200;
            }
        }

        public ForceUnit()
        {
            this.Sensors.Add(new ForceSensor(this, 0));
        }

        public ForceUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            this.Sensors.Add(new ForceSensor(this, 0));
        }

        /// <summary>Restores factory defaults of offset and sensitivity.</summary>
        public void RestoreFactoryDefaults()
        {
            // Byte 0 is 10 and the remaining ten bytes stay zero.
            byte[] data = new byte[11];
            data[0] = (byte)10;
            this.Send(56, data);
        }

        /// <summary>
        /// Updates offset and sensitivity.
        /// </summary>
        /// <param name="offsets">offset values</param>
        /// <param name="gains">sensitivity values</param>
        /// <param name="dm">save the values to data memory (only allowed for user)</param>
        /// <returns>false if errors while calibrating</returns>
        public bool Calibrate(ushort[] offsets, float[] gains, bool dm)
        {
            byte[] data = new byte[11];
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now.Subtract(new DateTime(2000, 1, 1));
            // num1 counts whole days since a fixed reference date, and num2 counts whole minutes
            // since midnight, for example 14:30 gives 870.
            short num1 = (short)Math.Floor(timeSpan.TotalDays);
            short num2 = (short)Math.Floor(DateTime.Now.Subtract(DateTime.Today).TotalMinutes);
            // Only the first gain and offset are used. The gain is scaled by 10000, so 1.25
            // becomes 12500, and anything outside 1000 to 100000 returns false without sending.
            int num3 = (int)(gains[0] * 10000f);
            ushort num4 = offsets[0];
            if (num3 < 1000 || num3 > 100000)
                return false;
            if (dm)
                data[0] = (byte)1;
            else
                data[0] = (byte)0;
            // Layout: flag at byte 0, scaled gain at bytes 1 to 4, offset at 5 and 6, minutes at 7
            // and 8, and days at 9 and 10.
            Array.Copy((Array)BitConverter.GetBytes(num3), 0, (Array)data, 1, 4);
            Array.Copy((Array)BitConverter.GetBytes(num4), 0, (Array)data, 5, 2);
            Array.Copy((Array)BitConverter.GetBytes(num2), 0, (Array)data, 7, 2);
            Array.Copy((Array)BitConverter.GetBytes(num1), 0, (Array)data, 9, 2);
            this.Send(56, data);
            return true;
        }

        /// <summary>Registers the unit from received data.</summary>
        internal override bool Register(byte[] data)
        {
            // The base result is returned unchanged after the Calibration entry is added.
            bool num = base.Register(data);
            Ml6.FindOrAdd(this, "Calibration", (object)true);
            return num;
        }

        protected override bool ProcessData(byte[] data)
        {
            // Byte 6 is a divisor of 10000; 50 gives 200. A zero byte keeps the previous rate
            // rather than dividing by zero.
            if (data[6] != 0)
            {
                this.SampleRate = 10000 / (int)data[6];
            }
            this.Sensors[0].ProcessData(data);
            return true;
        }
    }
}
