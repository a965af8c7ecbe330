/*
 * Reads a force unit whose packets pack several 13-byte records of mixed types. ProcessData
 * updates the sample rate, and when the status byte changes CheckStatus derives cable state.
 * Type-1 records are rebuilt into a 16-byte packet for the single ForceSensor, and type-3 records
 * set the wireless mode.
 */
using System;
using Castle.ActiveRecord;
using Privivia.ObdeRex.Sensors;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "14")]
    [Serializable]
    public sealed class FcwUnit : Ml6
    {
        public override int RecordingSampleRate
        {
            get
            {
                return 200;
            }
        }

        public FcwUnit()
        {
            this.Sensors.Add(new ForceSensor(this, 0));
        }

        public FcwUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            // Starts at 200 until a packet supplies a nonzero rate divisor.
            this.SampleRate = 200;
            this.Sensors.Add(new ForceSensor(this, 0));
        }

        protected override bool ProcessData(byte[] data)
        {
            // A zero divisor byte leaves the previous rate in place; otherwise 50 gives 200.
            if ((int)data[2] > 0)
                this.SampleRate = 10000 / (int)data[2];
            // CheckStatus runs only when byte 6 differs from the last stored status, and it stores
            // the new value itself.
            if ((int)this._status != (int)data[6])
                this.CheckStatus(data[6]);
            // The bound is count times 13 from offset 8, so a count of 2 visits records at 8 and
            // 21.
            for (int index = 8; index < (int)data[7] * 13; index += 13)
            {
                ++this.PacketCount;
                switch (data[index])
                {
                    case 1:
                        if (this.BufferSize > 0)
                        {
                            this.BufferSize = this.BufferSize - 1;
                        }
                        // The rebuilt packet holds the two leading packet bytes, the record's
                        // three 4-byte values, the rate divisor at byte 6 and a fixed 2 at byte 7.
                        byte[] numArray = new byte[16];
                        Buffer.BlockCopy((Array)data, 0, (Array)numArray, 0, 2);
                        Buffer.BlockCopy((Array)data, index + 1, (Array)numArray, 2, 4);
                        numArray[6] = data[2];
                        numArray[7] = (byte)2;
                        Buffer.BlockCopy((Array)data, index + 5, (Array)numArray, 8, 4);
                        Buffer.BlockCopy((Array)data, index + 9, (Array)numArray, 12, 4);
                        this.Sensors[0].ProcessData(numArray);
                        continue;
                    case 3:
                        this.SetWirelessMode(data, index);
                        continue;
                    default:
                        continue;
                }
            }
            return true;
        }

        protected override void CheckStatus(byte status)
        {
            base.CheckStatus(status);
            // Value 4 marks a connected cable, 8 a legal one and 16 a Series rather than Standard
            // cable. CableLegal keeps its old value while no cable is connected, and any
            // unconnected or illegal state forces Series.
            this.CableConnected = ((int)status & 4) != 0;
            if (this.CableConnected)
                this.CableLegal = ((int)status & 8) != 0;
            if (this.CableLegal)
                this.CableType = ((int)status & 16) == 0 ? CableType.Standard : CableType.Series;
            if (!this.CableConnected || !this.CableLegal)
                this.CableType = CableType.Series;
            this._status = status;
        }
    }
}
