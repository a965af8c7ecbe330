/*
 * Decodes frames from a two-channel unit with EgmSensor sensors, and zero-sets all of them on
 * request. ProcessData takes the rate from byte 2 and re-checks the cable status only when byte 6
 * changes. It then splits each 13-byte package into 8-byte inputs for the two sensors. CheckStatus
 * follows the same bit rules as the other two-channel unit and caches the byte in _status.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "6")]
    [Serializable]
    public sealed class EgmDualUnit : Ml6
    {
        private bool _egmForce;

        public bool EgmForce
        {
            get { return _egmForce; }
        }

        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        public EgmDualUnit()
        {
            Sensors.Add(new EgmSensor(this, 0));
            Sensors.Add(new EgmSensor(this, 1));
        }

        public EgmDualUnit(MlSocket mlSocket) : base(mlSocket)
        {
            SampleRate = 200;
            Sensors.Add(new EgmSensor(this, 0));
            Sensors.Add(new EgmSensor(this, 1));
        }

        public void ZeroSet()
        {
            // The foreach casts each sensor to EgmSensor. The constructors only ever add EgmSensor
            // instances.
            foreach (EgmSensor sensor in Sensors)
            {
                sensor.ZeroSet("");
            }
        }

        protected override bool ProcessData(byte[] data)
        {
            // 10000 divided by byte 2, so 50 gives 200. A zero byte keeps the previous rate
            // rather than dividing by zero.
            if (data[2] != 0)
            {
                SampleRate = 10000 / data[2];
            }

            if (_status != data[6])
            {
                CheckStatus(data[6]);
            }

            // Go through the packages in this frame
            for (int i = 8; i < data[7] * 13; i += 13)
            {
                // Every package is counted, including wireless-mode packages.
                PacketCount++;

                switch (data[i])
                {
                    case 0x00:
                    case 0x01:

                        if (Sensors == null || !Sensors.Any())
                        {
                            // Inside the switch, continue skips to the next package of the for
                            // loop.
                            continue;
                        }

                        if (BufferSize > 0 && BufferSize != null)
                        {
                            BufferSize = BufferSize - 1;
                        }

                        // A package is a channel byte followed by three 4-byte fields. Sensor 0
                        // gets field one and field two. Sensor 1 gets field one and field three,
                        // because only the second half of the shared array is overwritten after
                        // sensor 0 has processed it.
                        var buffer = new byte[8];

                        Buffer.BlockCopy(data, i + 1, buffer, 0, 4);
                        Buffer.BlockCopy(data, i + 5, buffer, 4, 4);

                        Sensors[0].ProcessData(buffer);

                        Buffer.BlockCopy(data, i + 9, buffer, 4, 4);

                        // Both sensors are fed no matter whether the channel byte is 0 or 1. With
                        // one sensor, the third field is dropped.
                        if (Sensors.Count == 1)
                        {
                            continue;
                        }

                        Sensors[1].ProcessData(buffer);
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
            // Connected is bit 4, legal is bit 8 (read only when connected), and bit 16 picks
            // Cable16 over None. A disconnected or illegal cable is forced to Cable16.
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
    }
}
