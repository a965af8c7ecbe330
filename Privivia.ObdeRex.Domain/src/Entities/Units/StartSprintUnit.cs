/*
 * Sprint starter unit (MseId 15): one StartSprintSensor gets its 6-byte start records (starter
 * event, edge, timestamp). SendSetup sends the starter mode, volume and OYM repeat time as one
 * setup command and keeps the mode as CurrentMode.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class StartSprintUnit : Ml6
    {
        public StartSprintUnit()
            : base()
        {
            Sensors.Add(new StartSprintSensor(this, 0));
        }

        public StartSprintUnit(Net.MlNet.MlSocket mlSocket)
            : base(mlSocket)
        {
            Sensors.Add(new StartSprintSensor(this, 0));
        }

        public override int RecordingSampleRate => 1000;

        public virtual double Volume { get; set; }

        /// <summary> The starter's sound option, restored from the template unit (stored value × 10). </summary>
        public virtual int SoundOption { get; set; }

        public virtual SprintStarterMode Mode { get; set; }

        public virtual SprintStarterMode CurrentMode { get; protected set; }

        public virtual int OymRepeatTime { get; set; } = (int)Constants.OymRepeatTime;

        public virtual void SendSetup(SprintStarterMode mode)
        {
            CurrentMode = mode;

            var data = new byte[6];
            data[0] = (byte)mode;
            data[1] = (byte)Volume;
            Buffer.BlockCopy(BitConverter.GetBytes(OymRepeatTime), 0, data, 2, 4);
            Send(Constants.CMD_SND_SETUP, data);
        }

        protected override bool ProcessData(byte[] data)
        {
            SampleRate = 1000;

            foreach (var block in GetBlocksFromData(data))
            {
                Sensors[0].ProcessData(block, 0);
            }

            return true;
        }
    }
}
