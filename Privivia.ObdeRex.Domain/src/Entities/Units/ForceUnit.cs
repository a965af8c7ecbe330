/*
 * Drives a single-channel force unit. It builds the 11-byte calibration and factory-reset payloads
 * for one ForceSensor, switches between 200 and 1000 Hz, and resets its sensors before the base
 * reset runs. Each block of an incoming packet goes to that one sensor. The sample rate is read
 * from every packet, so SampleRate follows what the unit reports rather than what was requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ArmDot.Client;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class ForceUnit : Ml6
    {
        /// <summary>
        /// This id is given to the one ForceSensor that either constructor creates.
        /// </summary>
        private const int SensorMseId = 2;
        [NonSerialized]
        public Stopwatch _stopwatch = new Stopwatch();

        public override int RecordingSampleRate => 200;

        public ForceUnit()
        {
            Sensors.Add(new ForceSensor(this, 0) { MseId = SensorMseId });
        }

        public ForceUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            Sensors.Add(new ForceSensor(this, 0) { MseId = SensorMseId });
        }

        public void RestoreFactoryDefaults()
        {
            // A single 11-byte block with only its first byte set, to 0x0a, sent under the same
            // command 0x38 that carries calibration data.
            var data = new byte[1 * 11];
            data[0] = 0x0a;
            Send((int)Command.Calibrate, data);
        }

        public bool Calibrate(short[] offsets, float[] gains, bool dm)
        {
            var data = new byte[1 * 11];

            var epoch = new DateTime(2000, 1, 1);
            var now = DateTime.Now;

            var timeNow = (short)Math.Floor(now.Subtract(epoch).TotalDays);
            var timeToday = (short)Math.Floor(now.Subtract(DateTime.Today).TotalMinutes);


            // Only element 0 of each array is read. The gain is scaled by 10000 and its magnitude
            // must be 1000 to 100000: 2.5 becomes 25000 and passes, while 12.0 becomes 120000 and
            // makes the method return false before anything is built or sent.
            var gain = (int)(gains[0] * 10000);
            var check = Math.Abs(gain);
            var offset = offsets[0];

            if (check < 1000 || check > 100000)
            {
                return false;
            }

            // Uses the same 11-byte layout as each force plate block: the dm flag, 4-byte gain,
            // 2-byte offset, minutes since midnight, then days since 1 January 2000.
            data[0] = (byte)(dm ? 0x01 : 0x00);
            Array.Copy(BitConverter.GetBytes(gain), 0, data, 1, 4);
            Array.Copy(BitConverter.GetBytes(offset), 0, data, 5, 2);


            Array.Copy(BitConverter.GetBytes(timeToday), 0, data, 7, 2);
            Array.Copy(BitConverter.GetBytes(timeNow), 0, data, 9, 2);

            Send((int)Command.Calibrate, data);
            IoC.Get<ILogger>().InfoFormat("Calibration data sent to {0}", Name);
            return true;
        }

        /// <summary>
        /// The calibration entry is added even if base registration failed, and the base result is
        /// returned as is.
        /// </summary>
        protected internal override bool Register(byte[] data)
        {
            var success = base.Register(data);

            Unit.FindOrAdd(this, "Calibration", true);

            return success;
        }

        protected internal override bool RegisterAddOn()
        {
            var success = base.RegisterAddOn();

            Unit.FindOrAdd(this, "Calibration", true);
            return success;
        }

        public override void Reset()
        {
            // Sensors that are not ForceSensor are skipped by the as-cast. Each remaining sensor
            // is cleared with the All reset type before the unit-level reset runs.
            foreach (var sensor in Sensors)
            {
                (sensor as ForceSensor)?.Reset(new List<SensorResetTypes> { SensorResetTypes.All });
            }
            base.Reset();
        }

        public void ToggleSampleRate()
        {
            // Sends the payload for the other rate; rates other than 200 and 1000 send nothing.
            if (SampleRate == 200)
            {
                Send(Constants.CMD_SND_COMMAND, new byte[] { 0x00, 0x01 });
            }
            else if (SampleRate == 1000)
            {
                Send(Constants.CMD_SND_COMMAND, new byte[] { 0x00, 0x00 });
            }
        }

        public override void SetSampleRate(int newSampleRate)
        {
            // One pending request is dropped and the flag cleared; otherwise only 200 and 1000 are
            // sent.
            if (DoNotUpdateSampleRate)
            {
                DoNotUpdateSampleRate = false;
                return;
            }
            switch (newSampleRate)
            {
                case 200:
                case 1000:
                    if (newSampleRate == 200)
                    {
                        Send(Constants.CMD_SND_COMMAND, new byte[] { 0x00, 0x00 });
                    }
                    else if (newSampleRate == 1000)
                    {
                        Send(Constants.CMD_SND_COMMAND, new byte[] { 0x00, 0x01 });
                    }
                    break;
            }
        }

        protected override bool ProcessData(byte[] data)
        {
            // Byte 6 divides 10000, so 50 gives 200 and 10 gives 1000; a zero leaves the rate as it was.
            if (data[6] != 0)
                SampleRate = 10000 / data[6];

            foreach (var block in GetBlocksFromData(data))
            {
                Sensors[0].ProcessData(block, 0);
                var milliseconds = _stopwatch.ElapsedMilliseconds;
            }
            return true;
        }
    }
}
