/*
 * How an injury happened: Overuse (0) or AcuteInjury (1).
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum HowInjured
    {
        Overuse,
        AcuteInjury
    }
}
