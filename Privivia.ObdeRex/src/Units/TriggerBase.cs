/*
 * Base for trigger-style units. It always holds exactly one TriggerSensor and passes whole frames
 * to it. ProcessData fixes SampleRate at 1000 and does not read it from the frame.
 */
using System;
using Privivia.ObdeRex.Sensors;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex.Units
{
    [Serializable]
    public abstract class TriggerBase : Ml6
    {

        public override int RecordingSampleRate
        {
            get { return 1000; }
        }

        protected TriggerBase()
        {
            Sensors.Add(new TriggerSensor(this, 0));
        }

        protected TriggerBase(MlSocket mlSocket) : base(mlSocket)
        {
            Sensors.Add(new TriggerSensor(this, 0));
        }

        protected override bool ProcessData(byte[] data)
        {
            SampleRate = 1000;
            Sensors[0].ProcessData(data);

            return true;
        }
    }

}
