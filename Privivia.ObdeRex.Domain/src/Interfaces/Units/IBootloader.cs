/*
 * Declares device bootloader operations: erase and program flash, send or request production data,
 * and poll device status. Read-only flags report erase, flash, pairing and acknowledgement.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Units
{
    public interface IBootloader
    {
        bool Erased { get; }
        bool Flashed { get; }
        bool Paired { get; }
        bool ReqProdDataAck { get; }
        uint DevicePairingAddress { get; }
        byte MainBoardId { get; }
        bool StopRequestingStatus { get; set; }
        bool DevicePairingAddressReceived { get; set; }
        void EraseFlash();
        void ProgramFlash(byte[] data);
        void SendProductionData(byte[] data);
        void RequestProductionData(ProductionBlockIdentifier productionBlockIdentifier);
        /// <summary>
        /// StartPoolingStatus and StopPoolingStatus are a pair; StopRequestingStatus is a separate
        /// settable flag.
        /// </summary>
        void StartPoolingStatus();
        void StopPoolingStatus();
    }
}
