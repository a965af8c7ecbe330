/*
 * Groups IDataBlock entries into one packet carrying jump level, sequence and address bytes.
 */
using System.Collections.Generic;

namespace Privivia.Net.MlNet
{
    public interface IDataPacket
    {
        IList<IDataBlock> DataBlocks { get; }
        byte JumpLevel { get; }
        byte Sequence { get; }
        byte Address { get; }
    }
}
