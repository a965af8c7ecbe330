/*
 * Extends the basic unit with status packets carrying battery, charging state and a device
 * timestamp. Interpret routes command 136 to SetStatus and all other commands to the base class.
 * GetStatus asks the device for status and can clear TimestampUpdated, so the next status packet
 * marks a fresh timestamp. An Ok acknowledgement of command 8 sets Synced.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Castle.ActiveRecord;
using Privivia.Common;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "257")]
    [Serializable]
    public class Dsu : Basic
    {
        private bool _timestampUpdated;
        private int _timestamp;

        public Dsu()
        {
        }

        public Dsu(MlSocket mlSocket)
            : base(mlSocket)
        {
        }

        public bool TimestampUpdated
        {
            get
            {
                return this._timestampUpdated;
            }
        }

        public override int Timestamp
        {
            get
            {
                return this._timestamp;
            }
        }

        internal override async Task<bool> Interpret(int command, byte[] data, bool raw)
        {
            if (command == 136)
                return this.SetStatus(data);
            return await base.Interpret(command, data, raw);
        }

        private bool SetStatus(byte[] data)
        {
            this.Status.SetFlag(UnitStatus.Online);
            // Battery is a signed 16-bit value at bytes 2 and 3 divided by 1000, for example 3700
            // gives 3.7. The timestamp is a 32-bit value at bytes 16 to 19, so a packet needs at
            // least 20 bytes.
            this.Battery = new float?((float)BitConverter.ToInt16(data, 2) / 1000f);
            this.LastSeen = new DateTime?(DateTime.Now);
            this._timestamp = BitConverter.ToInt32(data, 16);
            if (!this._timestampUpdated)
                this._timestampUpdated = true;
            // Byte 15 holds flags: bit 0 sets or clears Charging and bit 1 sets or clears
            // LowBattery, so both flags follow every packet.
            if (((int)data[15] & 1) == 1)
                this.Status.SetFlag(UnitStatus.Charging);
            else
                this.Status.ClearFlag(UnitStatus.Charging);
            if (((int)data[15] & 2) == 2)
                this.Status.SetFlag(UnitStatus.LowBattery);
            else
                this.Status.ClearFlag(UnitStatus.LowBattery);
            return true;
        }

        public void GetStatus(bool sendStatus, bool resetTimeStamp)
        {
            // The payload is two bytes: byte 0 is 1 to reset the timestamp and byte 1 is 1 to
            // request status. For example, sendStatus true and resetTimeStamp false gives 0 then
            // 1.
            byte[] numArray = new byte[2];
            int num1 = resetTimeStamp ? 1 : 0;
            numArray[0] = (byte)num1;
            int num2 = sendStatus ? 1 : 0;
            numArray[1] = (byte)num2;
            if (sendStatus)
                this._timestampUpdated = false;
            this.Send(8, numArray);
        }

        protected override bool Acknowledge(IList<byte> data)
        {
            byte num = data[2];
            switch ((Acknowladge)data[3])
            {
                case Acknowladge.Ok:
                    switch (num)
                    {
                        case 8:
                            this.Synced = true;
                            break;
                    }
                    return true;
                default:
                    return base.Acknowledge(data);
            }
        }
    }
}
