/*
 * Drives a light-mat trigger unit. It shows its connection state as a color, tracks its
 * sensitivity range from event-aggregator messages, and reads or writes production blocks. It
 * raises its own PropertyChanged event, which hides the inherited one. The event aggregator is
 * resolved for every instance, but only the socket constructor subscribes; Dispose unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Caliburn.Micro;
using Privivia.ObdeRex.Messages;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Common;
using Privivia.Net.MlNet;
using Timer = System.Timers.Timer;

namespace Privivia.ObdeRex.Units
{
    [ActiveRecord(DiscriminatorValue = "7")]
    [Serializable]
    public sealed class IrMatUnit : TriggerBase, INotifyPropertyChanged, IHandle<MessageLensesRange>
    {
        /// <summary>
        /// Because the class lists INotifyPropertyChanged again, subscribers through that interface
        /// receive this event. Subscribers through the base type use the base event instead.
        /// </summary>
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        private const int ColorRed = 0x00FF;
        private const int ColorYellow = 0xFFFF;
        private const int ColorGreen = 0xFF00;

        public override byte? DevStatus
        {
            get { return _devStatus; }
            set
            {
                _devStatus = value;
                // Status 128 or higher is green and anything lower is red. A null status compares
                // false and also gives red. Yellow shows only until the first status is set.
                ConnectColor = _devStatus >= 128 ? ColorGreen : ColorRed;
                NotifyPropertyChanged("DevStatus");
            }
        }

        private int _connectColor = ColorYellow;

        public int ConnectColor
        {
            get { return _connectColor; }
            set
            {
                _connectColor = value;
                NotifyPropertyChanged("ConnectColor");
            }
        }

        private byte? _devStatus;

        private byte _range;

        public byte Range
        {
            get { return _range; }
            set
            {
                _range = value;
                NotifyPropertyChanged("Range");
            }
        }

        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        [NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        public IrMatUnit()
        {
        }

        public IrMatUnit(MlSocket mlSocket)
            : base(mlSocket)
        {
            // Only socket-bound units receive MessageLensesRange messages.
            _eventAggregator.Subscribe(this);
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            var handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RequestProductionData(ProductionBlockIdentifier identifier)
        {
            Send((byte)MessageActions.HReadProductionBlock, new[] { (byte)identifier });
        }

        public void SendProductionData(ProductionBlockIdentifier productionBlockIdentifier, byte[] productionBlockData)
        {
            var data = new byte[productionBlockData.Length + 1];
            // The identifier byte goes in front of the block, so a 10-byte block is sent as 11
            // bytes.
            data[0] = (byte)productionBlockIdentifier;
            Buffer.BlockCopy(productionBlockData, 0, data, 1, productionBlockData.Length);
            Send((byte)MessageActions.HWriteProductionBlock, data);
        }

        public void Handle(MessageLensesRange message)
        {
            // The first message parameter must be a Unit. Messages meant for a unit on another
            // port are ignored.
            var unit = (Unit)((object[])message.Parameters)[0];
            if (Port != unit.Port) return;

            if(message.Action == (Privivia.Common.MessageActions)MessageActions.SetIRMatSensitivity)
            {
                var rangeval = unit.Mode1;
                // Mode1 is a byte, so only values above 2 are clamped. For example, 5 becomes 2
                // and 1 stays 1.
                rangeval = rangeval < 0 || rangeval > 2 ? (byte) 2 : rangeval;
                Range = rangeval;
            }
        }
        public override void Dispose()
        {
            _eventAggregator.Unsubscribe(this);
            base.Dispose();
        }
    }
}
