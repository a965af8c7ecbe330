/*
 * Models a data-sync unit that turns status reports (command 0x88) into battery, charge,
 * low-battery, timestamp and Wi-Fi state, and sends status requests (command 0x08). GetStatus with
 * sendStatus clears the timestamp flags and arms capture of a test end timestamp. The next report
 * fills that timestamp and sets the flag, and reading TestEndTimestamp clears the flag to null. An
 * OK acknowledgement of 0x08 marks the unit synced, while other commands and acknowledgements go
 * to Basic.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class Dsu : Basic
    {
        #region inner types

        /// <summary>
        /// SetStatus handles only General, and Winc has no branch there.
        /// </summary>
        private enum StatusTypes
        {
            General,
            Winc = 1,
        }

        #endregion

        // ReSharper disable InconsistentNaming

        #region properties

        private bool _timestampUpdated;
        /// <summary>
        /// Three states: null means no capture is pending, false means GetStatus armed it, and true
        /// means the next status report has stored the test end timestamp.
        /// </summary>
        private bool? _endTimestampUpdated = null;
        protected int _lastPortNumber;

        public bool TimestampUpdated
        {
            get { return _timestampUpdated; }
            private set
            {
                if (_timestampUpdated == value) return;
                _timestampUpdated = value;
                NotifyOnPropertyChanged(nameof(TimestampUpdated));
            }
        }

        public bool? EndTimestampUpdated => _endTimestampUpdated;

        public override int Timestamp => _timestamp;

        public override int TestEndTimestamp
        {
            get
            {
                // Reading the value disarms capture, so later status reports leave
                // _testEndTimestamp alone until GetStatus arms it again.
                _endTimestampUpdated = null;
                return _testEndTimestamp;
            }
        }

        public int LastPortNumber { get { return _lastPortNumber; } }

        #endregion

        // ReSharper restore InconsistentNaming

        public Dsu()
        {
            _lastPortNumber = 10;
            Children = null;
        }



        public Dsu(IMlSocket? mlSocket)
            : base(mlSocket)
        {
            _lastPortNumber = 10;
            Children = null;
        }

        #region overrides

        protected internal override async Task<bool> Interpret(int command, byte[]? data, bool raw)
        {
            switch (command)
            {
                case Constants.CMD_REP_DSUSTATUS:
                    return SetStatus(data!, StatusTypes.General);

                default:
                    return await base.Interpret(command, data, raw);
            }
        }

        #endregion
        //--
        private bool SetStatus(byte[] data, StatusTypes statusType)
        {
            switch (statusType)
            {
                case StatusTypes.General:
                    if (!Status.HasFlag(UnitStatus.Online))
                        Status.SetFlag(UnitStatus.Online);

                    if (this is not Sdi)
                        // SDI battery voltage is ignored
                        Battery = BitConverter.ToInt16(data, 2) / 1000f;

                    LastSeen = DateTime.Now;
                    _timestamp = BitConverter.ToInt32(data, 16);
                    TimestampUpdated = true;

                    if (_endTimestampUpdated != null && !_endTimestampUpdated.Value)
                    {
                        _endTimestampUpdated = true;
                        _testEndTimestamp = _timestamp;
                    }

                    // Byte 15 holds flag bits: 0x01 charging, 0x02 low battery and 0x80 Wi-Fi
                    // present. A value of 0x81 shows charging and Wi-Fi but not low battery.
                    if ((data[15] & 0x01) == 0x01) Status.SetFlag(UnitStatus.Charging);
                    else Status.ClearFlag(UnitStatus.Charging);

                    if ((data[15] & 0x02) == 0x02) Status.SetFlag(UnitStatus.LowBattery);
                    else Status.ClearFlag(UnitStatus.LowBattery);

                    WifiPresent = (data[15] & 0x80) == 0x80;
                    break;
            }

            return true;
        }

        public void GetStatus(bool sendStatus, bool resetTimeStamp)
        {
            if (sendStatus)
            {
                // The fields are set directly, so clearing TimestampUpdated here raises no change
                // event; only the next report's set to true does.
                _timestampUpdated = false;
                _endTimestampUpdated = false;
            }
            // Payload byte 0 asks the unit to reset its timestamp and byte 1 asks it to send
            // status; each byte is 1 or 0.
            Send((int)Command.Align, new[] { (byte)(resetTimeStamp ? 0x01 : 0x00), (byte)(sendStatus ? 0x01 : 0x00) });
        }

        //--

        protected override bool Acknowledge(global::System.Collections.Generic.IList<byte> data)
        {
            // Byte 2 is the command being acknowledged and byte 3 is its result, where zero means
            // OK.
            var dataElement2 = data[2];
            var dataElement3 = data[3];

            if (dataElement3 == 0x00) // if Ack OK
            {
                switch (dataElement2)
                {
                    case (int)Command.Align:
                        IsSynced = true;
                        break;

                    default:
                        return base.Acknowledge(data);
                }
            }
            else
            {
                return base.Acknowledge(data);
            }

            return true;
        }
    }
}
