/*
 * Drives an encoder unit with one EncoderSensor. The sample rate comes from frame byte 6, and
 * whole frames go to the sensor.
 */
using System;
using Privivia.ObdeRex.Sensors;
using Castle.ActiveRecord;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    [ActiveRecord(DiscriminatorValue = "1")]
    public sealed class EncoderUnit : Ml6
    {

        public override int RecordingSampleRate
        {
            get { return 200; }
        }

        public EncoderUnit()
        {
            Sensors.Add(new EncoderSensor(this, 0));
        }

        public EncoderUnit(MlSocket mlSocket) : base(mlSocket)
        {
            Sensors.Add(new EncoderSensor(this, 0));
        }

        public override void Reset()
        {
            (Sensors[0] as EncoderSensor).Reset();
            // The sensor is reset first, then the base state.
            base.Reset();

        }

        protected override bool ProcessData(byte[] data)
        {
            // 10000 divided by byte 6, so 50 gives 200; a zero leaves the rate as it was.
            if (data[6] != 0)
                SampleRate = 10000/data[6];
            Sensors[0].ProcessData(data);

            return true;
        }
    }
}
