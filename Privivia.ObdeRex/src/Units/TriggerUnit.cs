/*
 * Trigger unit that adjusts its trigger output just before data is requested.
 */
namespace Privivia.ObdeRex.Units
{
    using System;

    using Privivia.ObdeRex.Sensors;
    using Privivia.Net.MlNet;

    using JetBrains.Annotations;

    using Castle.ActiveRecord;

    /// <summary>
    /// Class describing a Trigger Unit
    /// </summary>
    [Serializable, ActiveRecord(DiscriminatorValue = "9")]
    public sealed class TriggerUnit : TriggerBase
    {
        /// <summary>
        /// Creates an empty Trigger type unit
        /// </summary>
        public TriggerUnit() { }

        /// <summary>
        /// Creates a Trigger type unit object
        /// </summary>
        /// <param name="mlSocket">ObdeRex socket</param>
        public TriggerUnit([NotNull] MlSocket mlSocket)
            : base(mlSocket) { }

        protected override void BeforeRequestData(TransmitMode transmitMode, WirelessMode wirelessMode, TransferRate transmissionRate, Recording recording)
        {
            // Acts only when the first sensor is a TriggerSensor. Off stops pulsing at the current
            // pulse level with zero arguments, Pulse calls Pull with its defaults, and other modes
            // leave the output as it is.
            var triggerSensor = this.Sensors[0] as TriggerSensor;
            if (triggerSensor != null)
            {
                switch (transmitMode)
                {
                    case TransmitMode.Off:
                        triggerSensor.Pull(PulseMode.Stop, triggerSensor.PulseLevel, 0, 0);
                        break;

                    case TransmitMode.Pulse:
                        triggerSensor.Pull();
                        break;
                }
            }
        }
    }
}
