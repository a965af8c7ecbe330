/*
 * Wireless light gate unit that decodes gate data and shows link quality and gate state as
 * colours. The socket constructor subscribes to the event aggregator and Dispose unsubscribes;
 * while subscribed, RSSI level messages from an RfHost set the floor used by Rssi. Writes to
 * DevStat1 or DevStat2 announce a change to Rssi, and reading Rssi recomputes the percentage and
 * sets RssiColor as a side effect. DevStatus sets GateColor from its top bit, and ProcessData
 * passes data records to the first sensor or switches the wireless mode.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    using global::System;
    using global::System.ComponentModel;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    using Caliburn.Micro;

    using Privivia.ObdeRex.Domain.Entities.Messages;
    using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

    using JetBrains.Annotations;

    /// <summary>
    /// Class describing a Photocell Unit
    /// </summary>
    [Serializable]
    public sealed class PhotocellUnit : TriggerBase, INotifyPropertyChanged, IHandle<MessageRssiLevel>
    {
        #region --- Constants ---

        /// <summary>
        /// Colour for connection and gate status monitor
        /// </summary>
        private const int ColorRed = 0xFF;

        /// <summary>
        /// Colour for RSSI
        /// </summary>
        private const int ColorYellow = 0xFF00 + ColorRed;

        /// <summary>
        /// Colour for gate status monitor
        /// </summary>
        private const int ColorGreen = 0xFF00;

        /// <summary>
        /// Top valid RSSI reading
        /// If change: change tooltip
        /// </summary>
        private const byte YellowLevel = 20;

        #endregion

        #region --- Public properties ---

        private readonly byte[] _channelData = new byte[14];

        [NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// RSSI floor set by Handle, and zero until a message arrives. Readings at or below it
        /// count as 0%.
        /// </summary>
        private byte _rssiLevel;

        public int Index { get; set; }

        /// <summary>
        /// Calculate percentage from RSSI values
        /// If RSSI value under minimum limit, set 0% and colour to red
        /// If RSSI value between minimum and yellow limit, set colour to yellow
        /// </summary>
        public byte? Rssi
        {
            get
            {
                byte? devStat1 = (byte?)this.DevStat1;
                byte? devStat2 = (byte?)this.DevStat2;

                // Missing or below-floor readings are raised to the floor, so they give 0%.
                if (devStat1 == null || devStat1 < this._rssiLevel)
                {
                    devStat1 = this._rssiLevel;
                }
                if (devStat2 == null || devStat2 < this._rssiLevel)
                {
                    devStat2 = this._rssiLevel;
                }
                // The weaker of the two readings decides the level.
                var rssi = devStat1 > devStat2 ? devStat2 : devStat1;
                // Scales a reading between the floor and 69 to the range 0 to 100. For example,
                // floor 10 with readings 50 and 40 gives (40 - 10) * 100 / 59 = 50.
                var level = rssi - this._rssiLevel;
                level *= 100;
                level = this._rssiLevel < 69 ? level / (69 - this._rssiLevel) : (level > 0 ? 100 : 0);
                byte? rssiLevel = (byte)Math.Min(level.Value, 100);

                if (rssiLevel == null)
                {
                    this.RssiColor = ColorRed;
                }
                else if (rssiLevel <= YellowLevel)
                {
                    // At or below 20%, green rises from 0 while red stays full. For example, 10%
                    // gives green 255 * 10 / 20 = 127.
                    var colour = ColorRed * rssiLevel.Value / YellowLevel;
                    this.RssiColor = (colour << 8) + ColorRed;  // add full red => red -> yellow
                }
                else
                {
                    // Above 20%, green is full and red falls as the level rises. For example, 50%
                    // adds 255 * 50 / 80 = 159 red, and 100% is pure green.
                    this.RssiColor = ColorGreen + ColorRed * (100 - rssiLevel.Value) / 80;  // green -> yellow
                }

                return rssiLevel;
            }
        }

        /// <summary>
        /// Device Status1
        /// </summary>
        private int? _devStat1;
        public override int? DevStat1
        {
            get
            {
                return this._devStat1;
            }
            set
            {
                this._devStat1 = value;
                this.NotifyPropertyChanged("DevStat1");
                // Rssi has no setter, so its change is announced here to make bound views read it
                // again, which also refreshes RssiColor.
                this.NotifyPropertyChanged("Rssi");
            }
        }

        /// <summary>
        /// Device Status2
        /// </summary>
        private int? _devStat2;
        public override int? DevStat2
        {
            get
            {
                return this._devStat2;
            }
            set
            {
                this._devStat2 = value;
                this.NotifyPropertyChanged("DevStat2");
                this.NotifyPropertyChanged("Rssi");
            }
        }

        /// <summary>
        /// Gets or sets the RSSI monitor
        /// </summary>
        public int RssiColor
        {
            get { return this._rssiColor; }
            set
            {
                this._rssiColor = value;
                this.NotifyPropertyChanged("RssiColor");
            }
        }

        /// <summary>
        /// Initialisation of the RSSI monitor
        /// </summary>
        private int _rssiColor = ColorGreen;

        private byte? _devStatus;
        public override byte? DevStatus
        {
            get
            {
                return this._devStatus;
            }
            set
            {
                this._devStatus = value;
                // The top bit of the status byte is the gate state: set gives green, while clear
                // or null gives red.
                var gateStatus = this._devStatus >> 7;
                this.GateColor = gateStatus == 1 ? ColorGreen : ColorRed;
                this.NotifyPropertyChanged("DevStatus");
            }
        }

        /// <summary>
        /// Gets or sets the gate status monitor
        /// </summary>
        public int GateColor
        {
            get { return this._gateColor; }
            set
            {
                this._gateColor = value;
                this.NotifyPropertyChanged("GateColor");
            }
        }

        /// <summary>
        /// Initialisation of the gate status monitor
		/// </summary>
		/// <value>
		/// The color of the gate.
		/// </value>
        private int _gateColor = ColorGreen;

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Empty constructor not used
        /// </summary>
        public PhotocellUnit() { }

        /// <summary>
        /// Creating a photocell type unit object
        /// </summary>
        /// <param name="mlSocket">A specific ObdeRex socket</param>
        public PhotocellUnit([NotNull] MlSocket mlSocket)
            : base(mlSocket)
        {
            // Only the socket constructor subscribes, so objects built with the parameterless
            // constructor receive no RSSI levels.
            this._eventAggregator.SubscribeOnPublishedThread(this);
        }

        #endregion

        /// <summary>
        /// Data received from counters when in test
        /// </summary>
        /// <param name="data">Counter data</param>
        /// <returns>Pass/Fail</returns>
        protected override bool ProcessData([NotNull] byte[] data)
        {
            // Byte 8 is the record type: 0 or 1 is data, 3 is a wireless mode reply, and other
            // types are ignored.
            switch (data[8])
            {
                case 0:
                case 1: // DATA
                    // CheckStatus runs only when the status byte at position 6 differs from the
                    // stored one.
                    if (this._status != data[6])
                    {
                        this.CheckStatus(data[6]);
                    }
                    // The sensor gets everything from byte 7 onward, so its buffer includes the
                    // type byte at index 1.
                    var buffer = new byte[data.Length - 7];
                    Buffer.BlockCopy(data, 7, buffer, 0, data.Length - 7);
                    this.Sensors[0].ProcessData(buffer);
                    break;
                case 3: // WIRELESS
                    this.SetWirelessMode(data, 8);
                    break;
            }
            return true;
        }

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Receives RSSI level messages
        /// </summary>
        /// <param name="message">RssiLevelMessage</param>
        public Task HandleAsync(MessageRssiLevel message, CancellationToken cancellationToken)
        {
            switch (message.Action)
            {
                case Common.MessageActions.RssiLevel:
                    // Only levels sent with an RfHost as the first parameter are taken. The second
                    // parameter must be a boxed byte, or the unboxing cast throws.
                    if (!(message.Parameters[0] is RfHost)) return Task.CompletedTask;
                    this._rssiLevel = (byte)message.Parameters[1];
                    break;
            }

            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            // Unsubscribing stops RSSI messages from reaching the disposed unit.
            this._eventAggregator.Unsubscribe(this);
            base.Dispose();
        }
    }
}
