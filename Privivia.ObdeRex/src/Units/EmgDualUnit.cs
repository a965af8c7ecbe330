/*
 * Decodes frames from a two-channel muscle-signal unit and passes each channel's samples to its
 * own sensor. ProcessData reads the frame header first: byte 2 gives the live sample rate, and
 * byte 6 carries the cable status. It then walks the 25-byte packages that follow. CheckStatus
 * keeps the last status byte in _status, so it runs again only when that byte changes.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "5")]
    [Serializable]
    public sealed class EmgDualUnit : Ml6
    {
        public override int RecordingSampleRate
        {
            get { return 1000; }
        }

        /// <summary>
        /// One package's 24 data bytes, without its channel byte. The same array is reused for
        /// every package.
        /// </summary>
        private readonly byte[] _channelData = new byte[24];

        /// <summary>
        /// Adds only the two sensors. The socket constructor also sets SampleRate and Synced.
        /// </summary>
        public EmgDualUnit()
        {
            Sensors.Add(new EmgSensor(this, 0));
            Sensors.Add(new EmgSensor(this, 1));
        }

        public EmgDualUnit(MlSocket mlSocket) : base(mlSocket)
        {
            SampleRate = 1000;
            Sensors.Add(new EmgSensor(this, 0));
            Sensors.Add(new EmgSensor(this, 1));
			Synced = false;
        }

        protected override bool ProcessData(byte[] data)
        {
            // Frame byte 2 is a divisor of 10000, so a value of 10 gives 1000. A zero byte keeps
            // the previous rate rather than dividing by zero.
            if (data[2] != 0)
            {
                SampleRate = 10000/data[2];
            }

            if (_status != data[6])
            {
                CheckStatus(data[6]);
            }

            // Go through the packages in this frame
            for (int i = 8; i < data[7] * 25; i += 25)
            {
                switch (data[i])
                {
                    case 0x00:
                    case 0x01:

                        // Counts down one buffered package per data package and never goes below
                        // zero.
                        if (BufferSize > 0 && BufferSize != null)
                        {
                            BufferSize = BufferSize - 1;
                        }

                        Buffer.BlockCopy(data, i + 1, _channelData, 0, 24);

                        // The channel byte, 0 or 1, is used directly as the index into Sensors.
                        Sensors[data[i]].ProcessData(_channelData);

                        break;
                    case 0x03:
                        {
                            SetWirelessMode(data, i);
                            break;
                        }
                }
            }
            return true;
        }

        protected override void CheckStatus(byte status)
        {
            base.CheckStatus(status);
            // Bit 4 means connected. Bit 8 (legal) is read only while connected, so otherwise the
            // old CableLegal value stays. The type is None only when the cable is connected, legal
            // and bit 16 is clear; every other case ends as Cable16.
            CableConnected = (status & 4) != 0;
            if (CableConnected)
            {
                CableLegal = (status & 8) != 0;
            }
            if (CableLegal)
            {
                CableType = (status & 16) != 0 ? CableType.Cable16 : CableType.None;
            }
            if (!CableConnected || !CableLegal)
            {
                CableType = CableType.Cable16;
            }
            _status = status; 
        }

        private void AlterSensors()
        {
            switch (CableType)
            {
                case CableType.None:
                    {
                        if (Sensors.Count <= 1)
                        {
                            break;
                        }
                        var s1 = Sensors.Where(t => t.Channel > 0).ToList();
                        if (!s1.Any())
                        {
                            break;
                        }
                        foreach (var s in s1)
                        {
                            s.Unit = null;
                            Sensors.Remove(s);
                        }

                        break;
                    }
                case CableType.Cable16:
                {
                    if (Sensors.Count == 1)
                    {
                        Sensors.Add(new EmgSensor(this, 1));
                    }
                    break;
                }
            }
            NotifyPropertyChanged("Sensors");
        }
    }
}
