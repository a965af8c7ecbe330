/*
 * Names the four application sections People, Protocols, Tests and TestsRaw.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum AppSections
    {
        People,
        Protocols,
        Tests,
        TestsRaw
    }
}
