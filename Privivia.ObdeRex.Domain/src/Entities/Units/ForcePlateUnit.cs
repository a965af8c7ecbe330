/*
 * Drives a force plate unit that reports at 200 or 1000 Hz. It picks plate dimensions and sensor
 * count from the serial number, builds 44-byte calibration and factory-reset payloads for four
 * channels, and switches sample rate. It routes incoming packets to one or two ForcePlateSensor
 * instances. Setting SerialNumber is what turns on the two-sensor split, so it must happen before
 * packets arrive. SampleRate is read back from each packet rather than taken from the commands
 * sent, so it follows what the unit actually reports.
 */
using ArmDot.Client;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class ForcePlateUnit : Ml6
    {
        /// <summary>
        /// Set only by the SerialNumber setter and never cleared here; once true, ProcessData gives
        /// each of two sensors its own copy of every packet.
        /// </summary>
        private bool _dualSensorForcePlate;

        public override int RecordingSampleRate => 200;

        public int Width { get; set; }
        public int Length { get; set; }
        public int WidthOffset { get; set; }

        public int LengthOffset { get; set; }

        /// <summary>
        /// The value is stored in a signed int field, so it is cast in both directions.
        /// </summary>
        public override uint SerialNumber
        {
            get { return (uint)_serialNumber; }
            set
            {
                if (_serialNumber != (int)value)
                {
                    _serialNumber = (int)value;
                }

                // Dimensions are looked up only while Width or Length is still zero, so a later
                // serial change keeps the dimensions found the first time.
                if (Width == 0 || Length == 0)
                {
                    UpdateDimentions();
                }

                // A serial whose decimal form begins with 1139, such as 11390042, rebuilds the
                // sensor list as exactly two ForcePlateSensors with indices 0 and 1. This repeats
                // on every such assignment and discards the previous sensor objects each time.
                if (_serialNumber.ToString().StartsWith("1139"))
                {
                    Sensors.Clear();
                    AddSensor();
                    AddSensor();
                    _dualSensorForcePlate = true;
                }
            }
        }

        public ForcePlateUnit()
        {
            Sensors.Add(new ForcePlateSensor(this, 0));
        }


        public ForcePlateUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            SampleRate = 200;
            Sensors.Add(new ForcePlateSensor(this, 0));
        }

        /// <summary>
        /// Each new sensor's index is the count before adding, so indices run 0, 1, 2 in insertion
        /// order.
        /// </summary>
        public override void AddSensor()
        {
            var s = Sensors.Count;
            Sensors.Add(new ForcePlateSensor(this, s));
        }

        protected internal override bool Register(byte[] data)
        {
            var success = base.Register(data);

            // Runs even when base registration failed; the base result is passed through
            // unchanged.
            Unit.FindOrAdd(this, "Calibration", true);

            return success;
        }

        protected internal override bool RegisterAddOn()
        {
            var success = base.RegisterAddOn();

            Unit.FindOrAdd(this, "Calibration", true);
            return success;
        }

        public void RestoreFactoryDefaults()
        {
            // Uses four 11-byte blocks in the layout Calibrate fills, but only the first byte of
            // each is set, to 0x0a where Calibrate puts 0 or 1, and every other byte stays zero.
            // Both payloads go out under command 0x38.
            var data = new byte[11 * 4];
            for (var i = 0; i < 4; i++)
            {
                data[i * 11] = 0x0a;
            }

            Send((int)Command.Calibrate, data);
        }

        public (bool, List<(int index, int value)>) Calibrate(ushort[] offsets, float[] gains, bool dm)
        {
            var data = new byte[11 * 4];

            // Each block carries whole days since 1 January 2000 and minutes since local midnight
            // (0 to 1439), both narrowed to short; for example, 10:30 gives 630 minutes.
            var epoch = new DateTime(2000, 1, 1);
            var now = DateTime.Now;

            var timeNow = (short)Math.Floor(now.Subtract(epoch).TotalDays);
            var timeToday = (short)Math.Floor(now.Subtract(DateTime.Today).TotalMinutes);

            var error = false;


            var errors = new List<(int index, int value)>();

            // Block i holds channel i. Byte 0 is the dm flag, bytes 1-4 the gain as an int, 5-6
            // the offset, 7-8 the minutes and 9-10 the days, each in host byte order via
            // BitConverter. All four blocks are filled even when a gain fails the check.
            for (var i = 0; i < 4; i++)
            {
                var forOfIn = i * 11;
                data[i * 11] = (byte)(dm ? 0x01 : 0x00);
                // The gain is scaled by 10000 and truncated, and its magnitude must lie in
                // 1000..100000, a float between 0.1 and 10 of either sign. For example, 1.25
                // becomes 12500 and passes, while 0.05 becomes 500 and is recorded with its
                // channel index.
                var gain = (int)(gains[i] * 10000);
                var check = Math.Abs(gain);
                if (check < 1000 || check > 100000)
                {
                    error = true;
                    errors.Add((i, gain));
                }
                var offset = offsets[i];
                Array.Copy(BitConverter.GetBytes(gain), 0, data, 1 + forOfIn, 4);
                Array.Copy(BitConverter.GetBytes(offset), 0, data, 5 + forOfIn, 2);
                Array.Copy(BitConverter.GetBytes(timeToday), 0, data, 7 + forOfIn, 2);
                Array.Copy(BitConverter.GetBytes(timeNow), 0, data, 9 + forOfIn, 2);
            }
            // Nothing is sent unless all four gains pass. On success the error list is null rather
            // than empty, so callers must check the bool first.
            if (!error)
            {
                Calibrated = false;
                Send((int)Command.Calibrate, data);
                IoC.Get<ILogger>().InfoFormat("Calibration data sent!");
                return (true, null);
            }
            else
            {
                return (false, errors);
            }
        }

        /// <summary>
        /// Sends the opposite of the current rate using the same two-byte payloads as
        /// SetSampleRate, and any rate other than 200 or 1000 sends nothing. SampleRate itself
        /// changes only when later packets report the new divisor.
        /// </summary>
        public void ToggleSampleRate()
        {
            IoC.Get<ILogger>().Info($"----------------- Toggling | Current sample Rate is {this.SampleRate}");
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
            // A set flag swallows exactly one request and is then cleared, so the next call goes
            // through.
            if (DoNotUpdateSampleRate)
            {
                DoNotUpdateSampleRate = false;
                return;
            }
            // Only 200 and 1000 are accepted; any other value is ignored without sending.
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
            try
            {
                // Byte 6 is a divisor of 10000, so 50 gives 200 and 10 gives 1000; a zero leaves
                // the rate as it was.
                if (data[6] != 0)
                    SampleRate = 10000 / data[6];

                if (_dualSensorForcePlate)
                {
                    // Each sensor gets its own full copy of the packet, so zeroing for one does
                    // not touch the other.
                    var arrFirstSensor = data.ToArray();
                    var arrSecondSensor = data.ToArray();
                    // Byte 7 is the number of 16-byte samples, each starting at 8 + i*16. At rates
                    // other than 1000, bytes 16-23 of each sample's slot are cleared in both
                    // copies. The first copy keeps bytes 8-11 and the second keeps bytes 12-15. At
                    // 1000 both copies pass through unaltered.
                    for (var i = 0; i < data[7]; i++)
                    {
                        if (SampleRate != 1000)
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                arrFirstSensor[12 + j + i * 16] = 0x00;     //Force plate 1
                                arrFirstSensor[16 + j + i * 16] = 0x00;      //Force plate 1
                                arrFirstSensor[20 + j + i * 16] = 0x00;      //Force plate 1
                                arrSecondSensor[8 + j + i * 16] = 0x00;    //Force plate 2
                                arrSecondSensor[16 + j + i * 16] = 0x00;  //Force plate 2
                                arrSecondSensor[20 + j + i * 16] = 0x00;  //Force plate 2
                            }
                        }
                    }
                    // The whole packet goes to each sensor at offset 0, not split into blocks as
                    // in the single-plate path.
                    Sensors[0].ProcessData(arrFirstSensor, 0);   //Force plate 1
                    Sensors[1].ProcessData(arrSecondSensor, 0); //Force plate 2
                }
                else
                {
                    // Single-plate packets are split into blocks by the base class, and each block
                    // is fed to the first sensor.
                    foreach (var block in GetBlocksFromData(data))
                    {
                        Sensors[0].ProcessData(block, 0);    //Force plate 1
                    }
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogger>().Error("Force plate packet processing failed", ex);
            }
            return true;
        }

        /// <summary>
        /// Uses the first four decimal digits of the absolute serial number as the lookup key. For
        /// example, 11391234 has 8 digits, so it is divided by 10^4 and truncated to 1139. The
        /// matching entry's four values become Width, Length, WidthOffset and LengthOffset in that
        /// order.
        /// </summary>
        private void UpdateDimentions()
        {
            int fpNumber;
            if (_serialNumber != 0)
            {
                var absNumber = Math.Abs(_serialNumber);
                if (absNumber != 0)
                {
                    var digitsCount = (int)Math.Floor(Math.Log10(absNumber) + 1);
                    if (digitsCount >= 4)
                    {
                        fpNumber = (int)Math.Truncate(absNumber / Math.Pow(10, (digitsCount - 4)));
                        var fp = Constants.ForcePlatesDimentions.FirstOrDefault(t => t.Key == fpNumber);
                        if (!fp.IsDefault())
                        {
                            Width = fp.Value.Item1;
                            Length = fp.Value.Item2;
                            WidthOffset = fp.Value.Item3;
                            LengthOffset = fp.Value.Item4;
                            return;
                        }
                    }
                }
            }
            // Reached for a zero serial, one with fewer than four digits, or a key with no entry.
            // Key 1130 is then used, and if it is missing too the dimensions stay unchanged.
            fpNumber = 1130;
            var defaultFp = Constants.ForcePlatesDimentions.FirstOrDefault(t => t.Key == fpNumber);
            if (!defaultFp.IsDefault())
            {
                Width = defaultFp.Value.Item1;
                Length = defaultFp.Value.Item2;
                WidthOffset = defaultFp.Value.Item3;
                LengthOffset = defaultFp.Value.Item4;
            }
        }
    }
}
