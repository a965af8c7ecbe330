/*
 * Names identifiers for production data, serial number, pairing addresses and data blocks,
 * temperature offset, modes, pin and other device values.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum ProductionBlockIdentifier
    {
        ProductionData,
        SerialNumber,
        GazellHostPairingAddress,
        GazellDevicePairingAddress,
        LemurHostPairingAddress,
        LemurDevicePairingAddress,
        TemperatureOffset,
        ScrapRegister,
        GazelPairingDataBlock,
        MrfPairingDataBlock,
        MyDeviceData,
        Mode1,
        Mode2,
        Pin,
        /// <summary>
        /// PullinSpeed is 14, counting from ProductionData at 0; appending after it keeps existing
        /// numbers.
        /// </summary>
        PullinSpeed,
        UnitParameters,
        BaseRfGroup,
        GazelTable,
        MrfTable,
        ImplantId,
        NextFreeImplant,
    }
}
