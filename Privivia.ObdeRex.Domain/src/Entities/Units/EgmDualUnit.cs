/*
 * Drives a two-channel EGM unit over an MlSocket connection. It decodes each incoming packet and
 * sends its payload to two EgmSensor instances. ProcessData reads the sample rate and status bytes
 * from the packet header and calls CheckStatus only when the status byte differs from the last one
 * seen. It then walks the blocks returned by GetBlocksFromData. The DevStatus setter decodes a
 * separate device status byte into SD card and magnetometer flags.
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
    /// Represents a dual EGM unit.
    /// </summary>
    [Serializable]
    public sealed class EgmDualUnit : Ml6
    {
        #region Properties
        /// <summary>
        /// Fixed rate reported for recordings, whereas SampleRate is updated from every packet.
        /// </summary>
        public override int RecordingSampleRate => 200;
        private const int SensorMseId = 6;
        #endregion Properties
        #region Constructors

        /// <summary>
        /// Used when there is no socket; SampleRate keeps its base default until packets arrive.
        /// </summary>
        public EgmDualUnit()
            : base()
        {
            Sensors.Add(new EgmSensor(this, 0) {MseId = SensorMseId});
            Sensors.Add(new EgmSensor(this, 1) {MseId = SensorMseId});
            _hasSdCard = true;
        }

        public EgmDualUnit(MlSocket mlSocket) : base(mlSocket)
        {
            SampleRate = 200;
            Sensors.Add(new EgmSensor(this, 0) { MseId = SensorMseId });
            Sensors.Add(new EgmSensor(this, 1) { MseId = SensorMseId });
            _hasSdCard = true;
        }

        #endregion Constructors

        #region Methods
        public override byte? DevStatus
        {
            get => adc;
            set
            {
                // Returns early only when both the presence and the value match, so going from
                // null to 0 still counts as a change and notifies.
                if (adc.GetValueOrDefault() == value.GetValueOrDefault() && adc.HasValue == value.HasValue)
                    return;

                adc = value;
                NotifyOnPropertyChanged();

                // Clearing to null notifies but leaves the SD card and magnetometer flags at their
                // last decoded values.
                if (!adc.HasValue) return;

                // Bit 0 is SD mounted, bit 1 SD ready and bit 2 magnetometer; for example 0x03
                // marks the card mounted and ready with the magnetometer off.
                var magnetometerIsOn = adc.Value.IsBitSet(2);
                MagnetometerIsOn = magnetometerIsOn;
                _sdCardMounted = adc.Value.IsBitSet(0);
                NotifyOnPropertyChanged(nameof(SdCardMounted));
                _sdCardReady = adc.Value.IsBitSet(1);
                NotifyOnPropertyChanged(nameof(SdCardReady));
            }
        }

        /// <summary>
        /// Set the current values as the zero values. These will be set in the sensors.
        /// </summary>
        public void ZeroSet()
        {
            // Each entry is hard-cast to EgmSensor, which holds because both constructors add only
            // EgmSensor instances.
            foreach (var s in Sensors)
            {
                ((EgmSensor) s).ZeroSet("");
            }
        }
        #endregion Methods

        /// <summary>
        /// Process the data received from the MlSocket
        /// </summary>
        /// <param name="data"></param>
        protected override bool ProcessData(byte[] data)
        {
            try
            {
                // The rate is 10000 divided by header byte 2, so 50 gives 200; a zero byte throws
                // DivideByZeroException, which is caught, so SampleRate keeps its previous value.
                SampleRate = 10000 / data[2];
            }
            catch (Exception e)
            {
                //Zero sample rate
            }
            // _status caches the last status byte, so cable state is re-evaluated only when it
            // changes.
            if (_status != data[6])
                CheckStatus(data[6]);

            var blocks = GetBlocksFromData(data);
            foreach (var block in blocks)
            {
                var mId = block[0];
                switch (mId)
                {
                    case 0: //We have new data.
                        // Counts down once per data block and never goes below zero.
                        if (BufferSize > 0) BufferSize--;

                        // Drops the id byte; both sensors then receive this same payload and are
                        // told apart only by the index each was constructed with.
                        var subData = block.SubArray(1, block.Length - 1);

                        var sensorData = new byte[8];
                        Buffer.BlockCopy(subData, 0, sensorData, 0, 4);
                        Buffer.BlockCopy(subData, 4, sensorData, 4, 4);

                        Sensors[0].ProcessData(subData);

                        Buffer.BlockCopy(subData, 9, sensorData, 4, 4);

                        Sensors[1].ProcessData(subData);

                        break;
                    // Block id 3 carries wireless settings and is passed whole, id byte included.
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

            // Bit 2 (value 4) means cable connected and bit 3 (8) means legal; legality is re-read
            // only while connected, so a disconnect keeps the old CableLegal value.
            CableConnected = (status & 4) != 0;
            if (CableConnected)
                CableLegal = (status & 8) != 0;

            // If bit 4 (16) is clear the type is Single, and if set it is Double, but the next
            // check forces Double whenever the cable is absent or illegal; for example 0x0C gives
            // Single, 0x1C gives Double and 0x08 gives Double.
            if (CableLegal)
                CableType = (status & 16) == 0 ? CableType.Single : CableType.Double;

            if (!CableConnected || !CableLegal)
                CableType = CableType.Double;

            IoC.Get<ILogger>().Info($"Egm cable connected: {CableConnected}, is legal: {CableLegal}, new type is: {CableType}");
            // Stored last, so ProcessData skips this method until the byte changes again.
            _status = status;
        }
    }
}
