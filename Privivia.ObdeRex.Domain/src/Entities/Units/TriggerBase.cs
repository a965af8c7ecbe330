/*
 * Shared base for stimulation units: each instance owns one TriggerSensor on channel 0 and records
 * at 1000 samples per second. ProcessData sets SampleRate back to 1000 on every packet and hands
 * every block, id byte included, to that sensor. It always returns true.
 */
using System;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents general stimulation unit.
    /// </summary>
    [Serializable]
    public abstract class TriggerBase : Ml6
    {
        protected TriggerBase()
            : base()
        {
            Sensors.Add(new TriggerSensor(this, 0));
        }

        protected TriggerBase(Net.MlNet.MlSocket mlSocket)
            : base(mlSocket)
        {
            Sensors.Add(new TriggerSensor(this, 0));
        }

        public override int RecordingSampleRate => 1000;

        protected internal override Task<bool> Interpret(int command, byte[] data, bool raw)
        {
            return base.Interpret(command, data, raw);
        }

        protected override bool ProcessData(byte[] data)
        {
            SampleRate = 1000;
            var buffer = GetBlocksFromData(data);

            foreach (var block in buffer)
            {
                Sensors[0].ProcessData(block, 0);
            }

            return true;
        }
    }
}
