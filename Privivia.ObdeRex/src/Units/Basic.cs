/*
 * Base for several unit types that publishes event-aggregator messages when the device status and
 * mode values change. The DevStat1 setter notifies bindings and then publishes an RSSI-level
 * message carrying the unit and the new value. The Mode1 setter does the same with a lenses-range
 * message.
 */
using System;
using Castle.ActiveRecord;
using Caliburn.Micro;
using Privivia.ObdeRex.Messages;
using Privivia.Common;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    [ActiveRecord(DiscriminatorValue = "253")]
    public class Basic : Ml6
    {
        [NonSerialized]
        private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        private byte? _bDevStat1;

        private byte _bMode1;

        public Basic()
        {
        }

        public Basic(MlSocket mlSocket)
            : base(mlSocket)
        {
        }

        public override byte? DevStat1
        {
            get
            {
                return this._bDevStat1;
            }
            set
            {
                this._bDevStat1 = value;
                this.NotifyPropertyChanged("DevStat1");
                // Any exception thrown while building or publishing the message is swallowed, so
                // it never escapes the setter; Mode1 has no such guard.
                try
                {
                    MessageRssiLevel action = new MessageRssiLevel(MessageActions.RssiLevel, new object[2] { this, this._bDevStat1 });
                    this._eventAggregator.Publish(action);
                }
                catch (Exception)
                {
                }
            }
        }

        public override byte Mode1
        {
            get
            {
                return this._bMode1;
            }
            set
            {
                this._bMode1 = value;
                this.NotifyPropertyChanged("Mode1");
                MessageLensesRange action = new MessageLensesRange(MessageActions.LensesRangeRemote, new object[1] { this });
                this._eventAggregator.Publish(action);
            }
        }

        public override void Reboot()
        {
            // Reboot sends command code 21 with no payload.
            this.Send(21, (byte[])null);
        }
    }
}
