/*
 * Holds an infrared mat unit's status, a connection colour derived from that status, and a range
 * setting. It also asks the unit for production data blocks or sends them, each tagged with a
 * ProductionBlockIdentifier byte.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{

    [Serializable]
    public sealed class IrMatUnit : TriggerBase, IHandle<MessageLensesRange>
    {
        /// <summary>
        /// Starts at the yellow value and turns green or red on the first DevStatus assignment.
        /// </summary>
        private int _connectColor = 0xFFFF;
        private const int ColorRed = 0xFF;
        private const int ColorYellow = 0xFFFF;
        private const int ColorGreen = 0xFF00;
        private byte? _devStatus;
        private byte _range;

        public override byte? DevStatus
        {
            get { return _devStatus; }
            set
            {
                _devStatus = value;
                // Only a status of 0x80 or above, with the top bit set, gives green; null or
                // anything lower gives red. The colour is reset on every assignment, even an
                // unchanged one.
                ConnectColor = _devStatus.HasValue && _devStatus.Value >= 0x80 ? ColorGreen : ColorRed;
                NotifyOnPropertyChanged("DevStatus");
            }
        }

        public int ConnectColor
        {
            get { return _connectColor; }
            set
            {
                _connectColor = value;
                NotifyOnPropertyChanged("ConnectColor");
            }
        }

        public byte Range
        {
            get { return _range; }
            set
            {
                // Values other than 0, 1 or 2 are coerced to 2, so assigning 5 stores 2.
                if (value != 0 && value != 1 && value != 2)
                {
                    value = 2;
                }
                _range = value;
                NotifyOnPropertyChanged("Range");
            }
        }

        public override int RecordingSampleRate => 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="IrMatUnit"/> class.
        /// </summary>
        public IrMatUnit()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IrMatUnit"/> class.
        /// </summary>
        /// <param name="mlSocket">The ml socket.</param>
        [NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        public IrMatUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            // Only socket-bound units receive MessageLensesRange messages.
            _eventAggregator.SubscribeOnPublishedThread(this);
        }

        public Task HandleAsync(MessageLensesRange message, CancellationToken cancellationToken)
        {
            // The first message parameter must be a Unit. Messages meant for a unit on another
            // port are ignored; the sensitivity is the unit's Mode1, coerced by Range.
            var unit = (Unit)message.Parameters[0];
            if (Port == unit.Port && message.Action == MessageActions.SetIRMatSensitivity)
            {
                Range = unit.Mode1;
            }

            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            _eventAggregator.Unsubscribe(this);
            base.Dispose();
        }

        public void RequestProductionData(ProductionBlockIdentifier identifier)
        {
            // Command 0x1a carries only the identifier byte.
            Send(Constants.CMD_REQ_PROD_DATA, new byte[] { (byte)identifier });
        }

        public void SendProductionData(ProductionBlockIdentifier productionBlockIdentifier, byte[] productionBlockData)
        {
            // The payload is the identifier followed by the block data, so 4 data bytes become a
            // 5-byte packet under command 0x19.
            var data = new byte[productionBlockData.Length + 1];
            data[0] = (byte)productionBlockIdentifier;

            Buffer.BlockCopy(productionBlockData, 0, data, 1, productionBlockData.Length);
            Send(Constants.CMD_SND_PROD_DATA, data);
        }
    }
}
