/*
 * Base-station unit that reads and writes production data blocks. RequestProductionData clears
 * both table flags and sends command 26. The reply arrives as command 154 through Interpret, which
 * passes it to ParseProductionData. That method fills the pairing address, pipe, RF number and the
 * two channel tables, then sets the matching flag. SendProductionData writes a block back with
 * command 25, and all other commands fall through to the base class.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;

    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

    using JetBrains.Annotations;

    [Serializable]
    public class RfHost : Basic
    {
        public const int MrfChannelOffset = 6;

        private uint _pairingAddress;

        public uint PairingAddress
        {
            get { return this._pairingAddress; }
            set
            {
                this._pairingAddress = value;
                this.NotifyOnPropertyChanged("PairingAddress");
            }
        }

        public byte Pipe { get; set; }

        /// <summary>
        /// Filled with six entries keyed 1 to 6 from a GazelTable block; like MrfTable it is
        /// created only by the socket constructor.
        /// </summary>
        public Dictionary<int, uint> GazelRfTable { get; set; }

        /// <summary>
        /// Filled with eight entries keyed 1 to 8 from an MrfTable block.
        /// </summary>
        public Dictionary<int, uint> MrfTable { get; set; }

        public int RfNumber { get; set; }

        /// <summary>
        /// Cleared by RequestProductionData and set once the matching table block has been parsed,
        /// so callers can wait for the reply.
        /// </summary>
        public bool GazelTableReceived { get; set; }

        public bool MrfTableReceived { get; set; }

        public RfHost() { }

        public RfHost([NotNull] MlSocket mlSocket)
            : base(mlSocket)
        {
            this.GazelRfTable = new Dictionary<int, uint>();
            this.MrfTable = new Dictionary<int, uint>();
        }

        public void RequestProductionData(ProductionBlockIdentifier productionBlockIdentifier)
        {
            // Cleared before sending so the flags only turn true for a table parsed after this
            // request.
            this.GazelTableReceived = false;
            this.MrfTableReceived = false;
            this.Send(Constants.CMD_REQ_PROD_DATA, new[] { (byte)productionBlockIdentifier });
        }

        public void SendProductionData(ProductionBlockIdentifier productionBlockIdentifier, byte[] productionBlockData)
        {
            // The packet is the identifier byte followed by the payload, so a 4-byte payload
            // becomes a 5-byte packet.
            var data = new byte[productionBlockData.Length + 1];
            data[0] = (byte)productionBlockIdentifier;
            Buffer.BlockCopy(productionBlockData, 0, data, 1, productionBlockData.Length);
            this.Send(Constants.CMD_SND_PROD_DATA, data);
        }

        protected internal override async Task<bool> Interpret(int command, byte[] data, bool raw)
        {
            switch (command)
            {
                case (int)Command.ProductionData:
                    return this.ParseProductionData(data);
                default:
                    return await base.Interpret(command, data, raw);
            }
        }

        private bool ParseProductionData(byte[] data)
        {
            // Byte 2 holds the block identifier and byte 3 its first field. ImplantId,
            // NextFreeImplant and identifiers with no case change nothing.
            switch ((ProductionBlockIdentifier)data[2])
            {
                case ProductionBlockIdentifier.BaseRfGroup:
                    // The address is read from bytes 4 to 7 in the machine's byte order.
                    this.PairingAddress = BitConverter.ToUInt32(data, 4);
                    this.Pipe = data[3];
                    break;
                case ProductionBlockIdentifier.GazelTable:
                    var buffer = new byte[4];
                    var start = 7;
                    this.RfNumber = data[3];
                    // Clearing is required because Dictionary.Add throws on a key that is already
                    // present.
                    if (this.GazelRfTable.Count != 0)
                    {
                        this.GazelRfTable.Clear();
                    }
                    // Six 32-bit values start at byte 7, so the block must be at least 31 bytes
                    // long. For example, entry 3 is read from bytes 15 to 18.
                    for (var index = 1; index < 7; index++)
                    {
                        Buffer.BlockCopy(data, start, buffer, 0, 4);
                        this.GazelRfTable.Add(index, BitConverter.ToUInt32(buffer, 0));
                        start += 4;
                    }
                    this.GazelTableReceived = true;
                    break;
                case ProductionBlockIdentifier.MrfTable:
                    var mrfbuffer = new byte[4];
                    var mrfstart = 7;
                    this.RfNumber = data[3];
                    if (this.MrfTable.Count != 0)
                    {
                        this.MrfTable.Clear();
                    }
                    // Eight values starting at byte 7 need a block of at least 39 bytes.
                    for (var index = 1; index < 9; index++)
                    {
                        Buffer.BlockCopy(data, mrfstart, mrfbuffer, 0, 4);
                        this.MrfTable.Add(index, BitConverter.ToUInt32(mrfbuffer, 0));
                        mrfstart += 4;
                    }
                    this.MrfTableReceived = true;
                    break;
                case ProductionBlockIdentifier.ImplantId:
                    break;
                case ProductionBlockIdentifier.NextFreeImplant:
                    break;
            }
            // Always reports the message as handled, whatever the identifier.
            return true;
        }
    }
}
