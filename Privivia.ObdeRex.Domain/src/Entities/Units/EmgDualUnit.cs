/*
 * Drives a two-channel EMG unit. Each packet from the MlSocket updates the sample rate and, when
 * the status byte changes, the cable status. Its data blocks are then routed to one of two
 * EmgSensor instances by the block's id byte. The DevStatus setter decodes the device status byte
 * into SD card and magnetometer flags. Calibrate and RegisterAddOn cover the outgoing side: a
 * calibrate command request and an extra registration step after the base one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents a dual Electromyography (EMG) unit.
    /// </summary>
    [Serializable]
    public sealed class EmgDualUnit : Ml6
    {
        private readonly byte[] _channelData = new byte[24]; //Channels * bytes per channel
        #region Properties
        /// <summary>
        /// Fixed recording rate; SampleRate follows the packet header instead.
        /// </summary>
        public override int RecordingSampleRate => 1000;
        private const int SensorMseId = 5;
        #endregion Properties
        #region Constructors

        public EmgDualUnit()
            : base()
        {
            Sensors.Add(new EmgSensor(this, 0) { MseId = SensorMseId });
            Sensors.Add(new EmgSensor(this, 1) { MseId = SensorMseId });
            _hasSdCard = true;
        }

        public EmgDualUnit(MlSocket mlSocket) : base(mlSocket)
        {
            // Initial rate, replaced by the first packet whose byte 2 is non-zero.
            SampleRate = 1000;
            Sensors.Add(new EmgSensor(this, 0) { MseId = SensorMseId });
            Sensors.Add(new EmgSensor(this, 1) { MseId = SensorMseId });
            _hasSdCard = true;
        }

        #endregion Constructors

        #region Methods

        public override byte? DevStatus
        {
            get => adc;
            set
            {
                // Skips only when both presence and value match, so null and 0 count as different.
                if (adc.GetValueOrDefault() == value.GetValueOrDefault() && adc.HasValue == value.HasValue)
                    return;

                adc = value;
                NotifyOnPropertyChanged();

                if (!adc.HasValue) return;

                // Bit 0 is SD mounted, bit 1 SD ready and bit 2 magnetometer; for example 0x05
                // means mounted, not ready, magnetometer on.
                var magnetometerIsOn = adc.Value.IsBitSet(2);
                MagnetometerIsOn = magnetometerIsOn;
                _sdCardMounted = adc.Value.IsBitSet(0);
                NotifyOnPropertyChanged(nameof(SdCardMounted));
                _sdCardReady = adc.Value.IsBitSet(1);
                NotifyOnPropertyChanged(nameof(SdCardReady));
            }
        }


        /// <summary>
        /// Process the data received from the MlSocket
        /// </summary>
        /// <param name="data"></param>
        protected override bool ProcessData(byte[] data)
        {
            // A zero byte leaves SampleRate unchanged instead of dividing; a byte of 20 gives
            // 10000 / 20 = 500.
            if (data[2] != 0)
            {
                SampleRate = 10000 / data[2];
            }
            if (_status != data[6])
                CheckStatus(data[6]);

            var blocks = GetBlocksFromData(data);
            foreach (var block in blocks)
            {
                var blockMseId = block[0];
                switch (blockMseId)
                {
                    // Ids 0 and 1 double as sensor indices, so a block with id 1 goes to
                    // Sensors[1] with its id byte stripped; the order of the Sensors.Add calls
                    // must match these ids.
                    case 0: //We have new data. 
                    case 1:

                        // One buffered package is consumed per data block, and the count never
                        // drops below zero.
                        if (BufferSize > 0) BufferSize--;
                        Sensors[blockMseId].ProcessData(block.SubArray(1, block.Length - 1));

                        break;
                    // Id 3 carries wireless settings and is passed with its id byte; other ids are
                    // ignored.
                    case 3:
                        // New Wifi Settings
                        SetWirelessMode(block, 0);
                        break;

                }

            }
            return true;
        }

        protected override void CheckStatus(byte status)
        {
            base.CheckStatus(status);

            var newStatus = status.IsBitSet(0); //Not in use, should mean battery saving

            // Bit 2 means connected and bit 3 legal, which is read only while connected; bit 4
            // picks Single or Double, and Double is forced when the cable is absent or illegal, so
            // 0x0C gives Single.
            CableConnected = (status & 4) != 0;
            if (CableConnected)
                CableLegal = (status & 8) != 0;

            if (CableLegal)
                CableType = (status & 16) == 0 ? CableType.Single : CableType.Double;

            if (!CableConnected || !CableLegal)
                CableType = CableType.Double;

            IoC.Get<ILogger>().Info($"Emg cable connected: {CableConnected}, is legal: {CableLegal}, new type is: {CableType}");
            // Cached, so ProcessData calls this method only when the status byte changes.
            _status = status;
        }

        public override void Calibrate(short[] offsets, int[] gains)
        {
            // Sends a CommandToUnit.Calibrate request at the slow transfer rate with recording
            // off, built only from enum settings.
            RequestData(TransmitMode.DoNotChange, WirelessMode.CommandToUnit,
                TransferRate.Slow50Hz, Recording.Off, DataPackageMode.Standard, RequestedDataType.CalcData,
                FileActionCommand.UseStandardFileName, CommandToUnit.Calibrate);
        }

        protected internal override bool RegisterAddOn()
        {
            // Base registration runs first, and its result is returned unchanged after the
            // FindOrAdd call.
            var baseResult = base.RegisterAddOn();

            Unit.FindOrAdd(this, "Calibration", true); //Workaround......
            return baseResult;
        }
        #endregion Methods
    }
}
