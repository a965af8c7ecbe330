/*
 * Codes carried in the second field of a raw data sample.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum RawDataCode : byte
    {
        None,
        StartSampling
    }
}
