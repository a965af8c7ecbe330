/*
 * Drives a laser unit with one LaserSensor. It switches the unit's service mode around
 * registration and data requests, and turns a SendCommand acknowledgement into a property-change
 * notification. The sample rate is fixed at 20 for every frame, and the whole frame goes to the
 * sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    [ActiveRecord(DiscriminatorValue = "12")]
    public sealed class LaserUnit : Ml6
    {
        public override event PropertyChangedEventHandler PropertyChanged;

        public override int RecordingSampleRate
        {
            get { return 100; }
        }

        public LaserUnit()
        {
            Sensors.Add(new LaserSensor(this, 0));
        }

        public LaserUnit(MlSocket mlSocket) : base(mlSocket)
        {
            Sensors.Add(new LaserSensor(this, 0));
        }

        internal override bool Register(byte[] data)
        {
            // The base result is ignored, so this always returns true. Service mode {2,0} and then
            // {1,1} are sent after the base registration.
            base.Register(data);
            Send((byte)MessageActions.SetServiceMode, new byte[] { 0x02, 0x00 });
            Send((byte) MessageActions.SetServiceMode, new byte[] {0x01, 0x01});
            return true;
        }

        /// <summary>
        /// Whatever the caller passes for wireless mode, transfer rate and recording is replaced by
        /// default values, and seekMode is replaced by zero. Transmit modes other than Live,
        /// DataSet and AllSets send nothing.
        /// </summary>
        public override void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode,
            TransferRate transmissionRate, Recording recording, DataPackageMode packageMode = DataPackageMode.Bulk, RequestedDataType dataType = RequestedDataType.RawData,
            FileActionCommand fileActionCommand = FileActionCommand.None, int fromTimestamp = 0, int toTimestamp = 0, byte seekMode = 0x00)
        {
            switch (transmitMode)
            {
                case TransmitMode.Live:
                    // For live data, service mode {1,0} is sent before the request.
                    Send((byte)MessageActions.SetServiceMode, new byte[] { 0x01, 0x00 });
                    base.RequestData(transmitMode,
                        default(WirelessMode),
                        default(TransferRate),
                        default(Recording),
                        packageMode,
                        dataType,
                        fileActionCommand,
                        fromTimestamp,
                        toTimestamp,
                        0x00);
                    break;
                case TransmitMode.DataSet:
                case TransmitMode.AllSets:
                    base.RequestData(transmitMode,
                    default(WirelessMode),
                    default(TransferRate),
                    default(Recording),
                    packageMode,
                    dataType,
                    fileActionCommand,
                    fromTimestamp,
                    toTimestamp,
                    0x00);
                    // For stored sets, service mode {1,1} is sent after the request, in the
                    // reverse order from live mode.
                    Send((byte)MessageActions.SetServiceMode, new byte[] { 0x01, 0x01 });
                    break;
            }
        }

        /// <summary>
        /// Only the sensor is reset here; base.Reset is not called.
        /// </summary>
        public override void Reset()
        {
            (Sensors[0] as LaserSensor).Reset();
        }

        protected override bool ProcessData(byte[] data)
        {
            SampleRate = 20;
            Sensors[0].ProcessData(data);

            return true;
        }

        protected override bool Acknowledge(IList<byte> data)
        {
            // Byte 2 names the acknowledged message and byte 3 its subtype.
            var requestedmsg = data[2];
            var requestedtype = data[3];
            switch (requestedmsg)
            {
                case (int) MessageActions.SetServiceMode:
                    {
                        switch (requestedtype)
                        {
                            case (int) MessageActions.SendCommand:
                                NotifyPropertyChanged("SendCommand");
                                break;
                        }
                        break;
                    }
            }
            // The base acknowledgement runs in every case, after any notification.
            return base.Acknowledge(data);
        }

        /// <summary>
        /// Raises this class's overriding PropertyChanged event. CallerMemberName fills in the
        /// caller's name when no name is passed.
        /// </summary>
        protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
