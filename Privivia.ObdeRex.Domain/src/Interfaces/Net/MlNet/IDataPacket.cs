/*
 * Read-only contract for a packet: its data blocks and three header bytes for jump level, sequence
 * and target address.
 */
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Interfaces.Net.MlNet
{
    /// <summary>
    /// Every member is get-only, so a packet cannot be changed through this interface, though the
    /// IList returned by DataBlocks may itself allow changes to its blocks.
    /// </summary>
    public interface IDataPacket
    {
        /// <summary>
        ///     Holds all Data elements of a packet
        /// </summary>
        IList<IDataBlock> DataBlocks { get; }

        /// <summary>
        ///     Holds the current length of the packet
        /// </summary>
        byte JumpLevel { get; }

        /// <summary>
        ///     Holds the sequence number of the last packet version..
        ///     Used for acknowledge .
        /// </summary>
        byte Sequence { get; }

        /// <summary>
        ///     Target unit addressed in the range 0 .. 255
        /// </summary>
        byte Address { get; }
    }
}
