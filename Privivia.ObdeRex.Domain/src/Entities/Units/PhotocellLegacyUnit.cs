/*
 * Legacy light gate unit that turns its status byte into a colour for the connection and gate
 * monitor. Colours are packed integers with red in the low byte and green in the next byte, so
 * yellow sets both. ConnectColor starts yellow until the first DevStatus write, after which it
 * shows green or red.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    using global::System;

    using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

    using JetBrains.Annotations;

    /// <summary>
    /// Class describing a Photocell Unit
    /// </summary>
    [Serializable]
    public sealed class PhotocellLegacyUnit : TriggerBase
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

        #endregion --- Constants ---

        #region --- Public properties ---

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
                // Shifting by 7 leaves only the top bit: 0x80 gives 1 and green, while 0x7F gives
                // 0 and red. A null status gives null, which also counts as red.
                var gateStatus = this._devStatus >> 7;
                // ConnectColor raises its own change notification before DevStatus raises one.
                this.ConnectColor = gateStatus == 1 ? ColorGreen : ColorRed;
                this.NotifyOnPropertyChanged("DevStatus");
            }
        }

        /// <summary>
        /// Gets or sets the gate status monitor
        /// </summary>
        public int ConnectColor
        {
            get { return this._connectColor; }
            set
            {
                this._connectColor = value;
                this.NotifyOnPropertyChanged("ConnectColor");
            }
        }

        /// <summary>
        /// Initialisation of the gate status monitor
        /// </summary>
        private int _connectColor = ColorYellow;
        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Empty constructor not used
        /// </summary>
        public PhotocellLegacyUnit() { }

        /// <summary>
        /// Creating a photocell type unit object
        /// </summary>
        /// <param name="mlSocket">A specific ObdeRex socket</param>
        public PhotocellLegacyUnit([NotNull] MlSocket mlSocket)
            : base(mlSocket) { }

        #endregion --- Constructors ---
    }
}
