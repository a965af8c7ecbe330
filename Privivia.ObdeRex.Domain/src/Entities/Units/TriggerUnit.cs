/*
 * Adds trigger control on top of TriggerBase. Before data is requested, the unit sends its sensor
 * a pull suited to the transmit mode. ChangeTransmitMode writes a one-field configuration packet
 * straight to the socket and records the requested mode on every unit that shares this port and
 * address.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents general stimulation unit.
    /// </summary>
    [Serializable]
    public class TriggerUnit : TriggerBase
    {
        public TriggerUnit()
            : base()
        {
        }

        public TriggerUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
        }

        protected override void BeforeRequestData(TransmitMode transmitMode, WirelessMode wirelessMode,
            TransferRate transmissionRate, Recording recording,
            RequestDataOptions[] requestDataoptions = null)
        {
            var s = Sensors[0] as TriggerSensor;

            // Passing IgnorePullRequest in the options suppresses both pulls. Transmit modes other
            // than PullRequest and AutoSend send nothing, and so does a first sensor that is not a
            // TriggerSensor.
            var ignorePullCommand = requestDataoptions != null &&
                                    requestDataoptions.Any(r => r == RequestDataOptions.IgnorePullRequest);

            if (s != null)
            {
                switch (transmitMode)
                {
                    case TransmitMode.PullRequest:
                        if (!ignorePullCommand)
                        {
                            // In pull-request mode the pull carries PulseMode.Stop and the
                            // sensor's current PulseLevel.
                            s.Pull(PulseMode.Stop, s.PulseLevel, 0, 0);
                        }

                        break;

                    case TransmitMode.AutoSend:
                        if (!ignorePullCommand)
                        {
                            s.Pull();
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Change trigger transmit mode
        /// </summary>
        public virtual void ChangeTransmitMode(TransmitMode transmitMode)
        {
            var data = new byte[11];

            // reset
            for (var i = 0; i < 11; i++)
            {
                data[i] = 0;
            }

            // Transmission mode
            data[3] = (byte) transmitMode;

            // The jump level is offset by Port, and the incremented Sequence is truncated to a
            // byte, so 256 becomes 0.
            var dataPacket = new DataPacket
            {
                JumpLevel = (byte) (JumpLevel + Port),
                Address = Address,
                Sequence = (byte) ++Sequence
            };

            var block = new DataBlock((int)Command.SetRecording)
            {
                Data = data,
                Channel = Channel,
                MseId = Constants.MSE_BASIC,
                Timestamp = DateTime.Now
            };

            dataPacket.DataBlocks.Add(block);

            // Nothing is sent and no unit is updated unless MlSocket is an MlNet socket.
            if (MlSocket is Net.MlNet.MlSocket mlSocket)
            {
                // Every unit on the same port and address records the requested mode before the
                // packet is written; this one is included when it is a Unit.
                var units = MlSocket.Units
                    .Where(t => t.Value.Port == Port)
                    .Where(t => t.Value.Address == Address)
                    .Select(t => t.Value);

                foreach (var unit in units)
                {
                    if (unit is Unit u)
                    {
                        u.RequestedTransmitMode = transmitMode;
                    }
                }

                mlSocket.Write(dataPacket);
            }
        }
    }
}
