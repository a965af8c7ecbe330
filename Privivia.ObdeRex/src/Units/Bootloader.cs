/*
 * Drives a unit in bootloader mode through flash erase, flash programming and production-data
 * exchange. Each command method clears its matching flag before sending. Acknowledge sets that
 * flag again when an Ok reply for the same command code arrives, so callers poll Erased, Flashed,
 * Paired or ReqProdDataAck to learn the outcome. A one-second timer, started by
 * StartPoolingStatus, keeps requesting status until StopRequestingStatus is set or the socket has
 * no unit list.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Privivia.ObdeRex.Messages;
using Privivia.Common;
using Privivia.System.Extentions;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    public sealed class Bootloader : Ml6
    {
        [NonSerialized]
        private Timer _internalTimer;

        public Bootloader(MlSocket mlSocket, UnitType unitType)
            : base(mlSocket)
        {
            this.UnitType = unitType;
            this.StopRequestingStatus = false;
            // Auto-resetting one-second timer; it is created here but runs only after
            // StartPoolingStatus starts it.
            this._internalTimer = new Timer()
            {
                Interval = 1000.0,
                AutoReset = true
            };
            this._internalTimer.Elapsed += (ElapsedEventHandler)((sender, args) =>
            {
                // A null unit list on the socket ends polling at once without sending a request.
                if (this.MlSocket.Units == null)
                {
                    this._internalTimer.Stop();
                }
                else
                {
                    // Polling ends on the first tick after StopRequestingStatus becomes true, so
                    // at most one more second passes before it stops.
                    if (this.StopRequestingStatus)
                    {
                        this._internalTimer.AutoReset = false;
                        this._internalTimer.Stop();
                    }
                    else
                        this.RequestStatus();
                }
            });
        }

        public bool Erased { get; private set; }

        public bool Flashed { get; private set; }

        public bool Paired { get; private set; }

        public bool ReqProdDataAck { get; private set; }

        public byte MainBoardId { get; internal set; }

        public bool StopRequestingStatus { get; set; }

        public bool DevicePairingAddressReceived { get; set; }

        public void EraseFlash()
        {
            this.Erased = false;
            this.Send(18, (byte[])null);
        }

        public void ProgramFlash(byte[] data)
        {
            // Flashed is cleared before sending, so a true read afterwards can only come from an
            // Ok reply to this command.
            this.Flashed = false;
            this.Send(19, data);
        }

        public void SendProductionData(byte[] data)
        {
            this.Paired = false;
            this.Send(25, data);
        }

        public void RequestProductionData(ProductionBlockIdentifier productionBlockIdentifier)
        {
            this.ReqProdDataAck = false;
            // The payload is a single byte holding the block identifier's numeric value.
            this.Send(26, new byte[1]
            {
        (byte) productionBlockIdentifier
            });
        }

        public void StartPoolingStatus()
        {
            // Calling again while the timer runs does nothing, so repeated calls never restart the
            // one-second cadence.
            if (this._internalTimer.Enabled)
                return;
            this.StopRequestingStatus = false;
            this._internalTimer.AutoReset = true;
            this._internalTimer.Start();
        }

        public override bool NeedFirmwareUpdate(ushort firmwareVersion)
        {
            // Always reports an update as needed, whatever version is passed.
            return true;
        }

        protected override bool Acknowledge(IList<byte> data)
        {
            // Byte 2 echoes the acknowledged command code and byte 3 carries the result; an Ok for
            // any other command code still returns true without changing a flag.
            byte command = data[2];
            Acknowladge acknowladge = (Acknowladge)data[3];
            switch (acknowladge)
            {
                case Acknowladge.Ok:
                    switch (command)
                    {
                        case 18:
                            this.Erased = true;
                            break;
                        case 19:
                            this.Flashed = true;
                            break;
                        case 25:
                            this.Paired = true;
                            break;
                        case 26:
                            this.ReqProdDataAck = true;
                            break;
                    }
                    return true;
                case Acknowladge.Timeout:
                    // Timeout and DataBlockFault results reach the caller as exceptions rather
                    // than a false return; every other result goes to the base class.
                    throw new TimeoutException(string.Format("Timeout waiting for acknowledge for command {0} for {1}", (object)command, (object)this.Name));
                case Acknowladge.DataBlockFault:
                    throw new Exception(string.Format("Command {0} is an unknown command for {1}", (object)command, (object)this.Name));
                default:
                    return base.Acknowledge(data);
            }
        }

        protected override bool ParseProductionData(byte[] data)
        {
            // Blocks the base class handles are left to it. Otherwise block type 3 supplies a
            // 32-bit pairing address from bytes 4 to 7, and any other type is accepted without
            // effect.
            if (base.ParseProductionData(data))
                return true;
            if ((int)data[2] == 3)
            {
                this.DevicePairingAddress = BitConverter.ToUInt32(data, 4);
                this.DevicePairingAddressReceived = true;
            }
            return true;
        }
    }
}
