/*
 * Kinds of data that can be requested from a unit, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum RequestedDataType
    {
        RawData,
        CalcData,
        UseMagnetometer,
        PhotocellLed
    }
}
