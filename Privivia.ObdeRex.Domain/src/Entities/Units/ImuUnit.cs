/*
 * Drives an IMU unit with an SD card. It decodes status bits into magnetometer and SD-card flags,
 * sends nine calibration offsets and three gains as five CAN packets, and switches the unit in and
 * out of raw-data mode. Incoming blocks are dispatched by their type byte. Calibration and
 * raw-data switching set a Calibrating state through StartStopCalibration. Raw-data switching then
 * resends, at most three times, until that state changes, which these methods never do
 * themselves. Recording is fixed to On in both constructors and cannot be changed through
 * DefaultRecording.
 */
using ArmDot.Client;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public sealed class ImuUnit : Ml6
    {
        private const int SensorMseId = 4;
        /// <summary>
        /// Overwritten by every block in ProcessData, so it holds the type of the last block seen.
        /// </summary>
        private TypesOfData _typeOfData;
        private byte[] _channelData;
        public override int RecordingSampleRate => 200;
        public override Recording DefaultRecording
        {
            get { return _defaultRecording; }
            // Assignments are ignored, so the value set in the constructors stays.
            set { }
        }

        public override byte? DevStatus
        {
            get => adc;
            set
            {
                // An unchanged value returns without raising any notification.
                if (adc == value)
                {
                    return;
                }
                adc = value;
                NotifyOnPropertyChanged(nameof(DevStatus));

                // A null status is stored and announced, but the magnetometer and SD-card flags
                // keep their previous values.
                if (!adc.HasValue)
                {
                    return;
                }

                // Bit 2 drives MagnetometerIsOn, bit 0 SD card mounted and bit 1 SD card ready.
                // For example, 0x05 means magnetometer on and card mounted but not ready.
                var isSet = adc.Value.IsBitSet(2);
                MagnetometerIsOn = isSet;

                _sdCardMounted = adc.Value.IsBitSet(0);
                NotifyOnPropertyChanged(nameof(SdCardMounted));

                _sdCardReady = adc.Value.IsBitSet(1);
                NotifyOnPropertyChanged(nameof(SdCardReady));
            }
        }

        public bool LogGyroData { get; set; }

        public ImuUnit()
        {
            Sensors.Add(new ImuSensor(this, 0) { MseId = SensorMseId });
            _defaultRecording = Recording.On;
            _hasSdCard = true;
        }

        public ImuUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            Sensors.Add(new ImuSensor(this, 0) { MseId = SensorMseId });
            _hasSdCard = true;
            _defaultRecording = Recording.On;
        }

        protected internal override bool Register(byte[] data)
        {
            bool success = base.Register(data);

            Unit.FindOrAdd(this, "Calibration", true);

            return success;
        }

        protected internal override bool RegisterAddOn()
        {
            bool success = base.RegisterAddOn();

            Unit.FindOrAdd(this, "Calibration", true);
            return success;
        }

        internal override bool ProcessUnitLevelData(byte[] data, int index)
        {
            // A block starting with 3 is handled here as a wireless-mode message and reported as
            // handled; every other type falls through to the base class.
            var firstByte = data[index];
            if (firstByte == 3)
            {
                SetWirelessMode(data, index);
                return true;
            }
            return base.ProcessUnitLevelData(data, index);
        }

        /// <summary>
        /// offsets must hold at least nine values and gains at least three. Offsets 0..2 each go
        /// out with their gain in their own packet, then offsets 3..5 and 6..8 go out in two more
        /// packets. With five 250 ms pauses, the call blocks its thread for at least 1.25 seconds.
        /// </summary>
        public override void Calibrate(short[] offsets, int[] gains)
        {
            byte[] data = new byte[13];

            for (var i = 0; i < 3; i++) {
                var offset = BitConverter.GetBytes(offsets[i]);
                var gain = BitConverter.GetBytes(gains[i]);
                // The packet is four zero bytes, 0x05, 40, the index i, the 2-byte offset and the
                // 4-byte gain, 13 bytes in all.
                Send((int)Command.SetRecording, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x05, 40, (byte)i, offset[0], offset[1], gain[0], gain[1], gain[2], gain[3]});
                
                // Pause briefly to ensure calibration setting gets by CAN bus.
                Thread.Sleep(250);
            }


            // Acc Offsets
            data[0] = 0x00;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            data[4] = 0x05;
            data[5] = 41;
            data[6] = 0x00;
            // Seven header bytes plus three 2-byte offsets fill the 13-byte array exactly, ending
            // at index 12.
            var offsetIndex = 7;
            // copy calibration Acc offsets into Calibrate array
            for (var i = 3; i < 6; i++)
            {
                Array.Copy(BitConverter.GetBytes(offsets[i]), 0, data, offsetIndex, 2);
                offsetIndex += 2;
            }
            Send((int)Command.SetRecording, data);

            // Pause briefly to ensure calibration setting gets by CAN bus.
            Thread.Sleep(250);


            // clear array and now do gyro and mag
            Array.Clear(data, 0, data.Length);
            data[0] = 0x00;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            data[4] = 0x05;
            data[5] = 41 + 4;   // 45 = mag, gyro
            data[6] = 0x00;

            offsetIndex = 7;
            for (var i = 6; i < 9; i++)
            {
                Array.Copy(BitConverter.GetBytes(offsets[i]), 0, data, offsetIndex, 2);
                offsetIndex += 2;
            }
            StartStopCalibration(Calibrating.AwaitingAckForSentCalData);
            Send((int)Command.SetRecording, data);
            // Pause briefly to ensure calibration setting gets by CAN bus.
            Thread.Sleep(250);
        }

        /// <summary>
        /// Being async void, the method hands control back to the caller at the first await, and
        /// the caller cannot await its completion. Each request runs on a worker task, so the
        /// Thread.Sleep pauses do not block the caller.
        /// </summary>
        public async void ToggleRawData(bool enable, bool logging)
        {
            LogGyroData = logging;
            if (enable)
            {
                // Up to three raw-data requests are sent 350 ms apart, stopping early once
                // Calibrating leaves AwaitingAckForOn. Nothing in this method changes that state,
                // so if the acknowledgement never arrives, all three are sent.
                StartStopCalibration(Calibrating.AwaitingAckForOn);

                await Task.Factory.StartNew(() =>
              {
                  for (var i = 0; i < 3 && Calibrating == Calibrating.AwaitingAckForOn; i++)
                  {
                      IoC.Get<ILogger>().InfoFormat("Sending SENDRAW to imu i={0}", i);
                      RequestData(TransmitMode.AutoSendRaw, WirelessMode.SendSetup, TransferRate.Full, Recording.Off,
                          DataPackageMode.Standard, RequestedDataType.RawData, FileActionCommand.UseStandardFileName,
                          CommandToUnit.NotUsed, 0, 0, 0);
                      Thread.Sleep(350);
                  }
              });
                // Once the requests end, raw data is started at 200 Hz in the enhanced package mode.
                await Task.Factory.StartNew(() =>
                {
                    RequestData(TransmitMode.AutoSendRaw, WirelessMode.Start, TransferRate.Slow200Hz, Recording.Off,
                        DataPackageMode.Enhanced, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName,
                        CommandToUnit.NotUsed, 0, 0, 0);
                    Thread.Sleep(250);
                });
            }
            else
            {
                StartStopCalibration(Calibrating.AwaitingAckForOff);

                // Turning off sends up to three requests 250 ms apart, stopping early once
                // Calibrating leaves AwaitingAckForOff; if the state never changes, all three are
                // sent. Normal auto-send is then started at DefaultTransferRate.
                await Task.Factory.StartNew(() =>
                {
                    for (var i = 0; i < 3 && Calibrating == Calibrating.AwaitingAckForOff; i++)
                    {
                        IoC.Get<ILogger>().InfoFormat("Sending AUTOSEND to imu i={0}", i);
                        RequestData(TransmitMode.AutoSendRaw, WirelessMode.SendSetup, TransferRate.Full, Recording.Off,
                            DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName,
                            CommandToUnit.NotUsed, 0, 0, 0);
                        Thread.Sleep(250);
                    }
                });
                await Task.Factory.StartNew(() =>
                {
                    RequestData(TransmitMode.AutoSend, WirelessMode.Start, DefaultTransferRate, Recording.Off,
                        DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName,
                        CommandToUnit.NotUsed, 0, 0, 0);
                    Thread.Sleep(250);
                });
            }
        }

        protected override bool ProcessData(byte[] data)
        {
            // Byte 2 is the rate divisor of 10000, so 50 gives 200; a zero leaves SampleRate
            // unchanged instead of being divided by.
            if (data[2] != 0)
            {
                SampleRate = 10000 / data[2];
            }
            // Byte 6 is the status byte, and CheckStatus runs only when it differs from the stored
            // one.
            if (_status != data[6])
            {
                CheckStatus((data[6]));
            }
            foreach (var block in GetBlocksFromData(data))
            {
                _typeOfData = (TypesOfData)block[0];
                switch (_typeOfData)
                {
                    case TypesOfData.AccGyro:
                    case TypesOfData.SystemMagnetometer:
                    case TypesOfData.AccOnly:
                    case TypesOfData.Gps:
                        // BufferSize counts down once per data block and stops at zero.
                        if (BufferSize > 0)
                        {
                            BufferSize--;
                        }
                        Sensors[0].ProcessData(block, 0);
                        break;
                    // Acknowledgement blocks go to SetWirelessMode, the same handler
                    // ProcessUnitLevelData uses for type 3; unknown types are dropped.
                    case TypesOfData.AckFromWireless:
                        SetWirelessMode(block, 0);
                        break;
                    default:
                        break;
                }
            }
            ((ImuSensor)Sensors[0]).SendReceivedData();
            return true;
        }

    }
}
