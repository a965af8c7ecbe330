/*
 * Groups data blocks under one packet header made of a jump level, an address and a sequence byte.
 */
namespace Privivia.Net.MlNet
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// JumpLevel and Address can be set only from within this assembly, while any caller can set
    /// Sequence.
    /// </summary>
    [Serializable]
    public class DataPacket : IDataPacket
    {
        /// <summary>
        /// Gets or sets the jump level.
        /// </summary>
        /// <value>The jump level.</value>
        public byte JumpLevel { get; internal set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public byte Address { get; internal set; }

        /// <summary>
        /// Gets or sets the sequence.
        /// </summary>
        /// <value>The sequence.</value>
        public byte Sequence { get; set; }

        /// <summary>
        /// Gets or sets the data blocks.
        /// </summary>
        /// <value>The data blocks.</value>
        public IList<IDataBlock> DataBlocks { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPacket"/> class.
        /// </summary>
        public DataPacket()
        {
            // The list is created here and its setter is private, so DataBlocks is never null, and
            // callers add blocks to this same list instead of replacing it.
            DataBlocks = new List<IDataBlock>();
        }
    }
}
