/*
 * Serializable packet that carries an ordered list of data blocks; JumpLevel and Address can be
 * set only inside this assembly, while Sequence can be set from anywhere.
 */
using System;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    [Serializable]
    public class DataPacket : IDataPacket
    {
        public byte JumpLevel { get; internal set; }
        public byte Address { get; internal set; }
        public byte Sequence { get; set; }

        public IList<IDataBlock> DataBlocks
        {
            get;
            private set;
        }

        /// <summary>
        /// The list is created here and cannot be replaced from outside, so callers add blocks to
        /// it.
        /// </summary>
        public DataPacket()
        {
            DataBlocks = new List<IDataBlock>();
        }
    }
}
