/*
 * Data kinds for the FV graph: Force at 0, then Power and Result.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum FVGraphDataType
    {
        Force,
        Power,
        Result
    }
}
