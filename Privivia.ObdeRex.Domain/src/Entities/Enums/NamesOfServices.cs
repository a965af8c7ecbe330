/*
 * Service names; MustUpdateSprintResults is the only member, with value 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum NamesOfServices
    {
        MustUpdateSprintResults
    }
}
