/*
 * Drives a single-sensor encoder unit, passing every block of each incoming packet, id byte
 * included, to one EncoderSensor. Unlike the other units it reads the sample rate from header byte
 * 6 and does no status, cable or buffer tracking.
 */
using System;
using Castle.Core.Logging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using System.Diagnostics;
using System.Runtime;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents an encoder unit.
    /// </summary>
    [Serializable]
    public sealed class EncoderUnit : Ml6
    {
        public override int RecordingSampleRate => 200;

        #region Constructors
        public EncoderUnit()
            : base()
        {
            var sf = new StackTrace();

            Sensors.Add(new EncoderSensor(this, 0) );
        }

        public EncoderUnit(MlSocket mlSocket) : base(mlSocket)
        {
            IoC.Get<ILogger>().Info("ENCODER UNIT CONSTRUCTOR -2-");
            var st = new StackTrace();
            IoC.Get<ILogger>().Info("Calling method is " + st.GetFrame(1).GetMethod().Name);
            Sensors.Add(new EncoderSensor(this, 0));
        }
        #endregion Constructors

        /// <summary>
        /// Resets the sensor's own state before the base reset; the as-cast skips this step if slot
        /// 0 holds another type.
        /// </summary>
        public override void Reset()
        {
            (Sensors[0] as EncoderSensor)?.Reset();

            base.Reset();
        }

        protected  override bool ProcessData(byte[] data)
        {
                // The rate is 10000 divided by byte 6; for example 50 gives 200.
                if (data[6] != 0)
                    SampleRate = 10000 / data[6];
        
            var blocks = GetBlocksFromData(data);
            foreach (var block in blocks)
            {
                Sensors[0].ProcessData(block);
            }
            return true;
        }
    }
}
