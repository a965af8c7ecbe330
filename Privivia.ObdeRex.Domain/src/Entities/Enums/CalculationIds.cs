/*
 * Calculation identifiers None, Id1 and Id2, with the values 0, 1 and 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum CalculationIds
    {
        None,
        Id1,
        Id2,
    }
}
