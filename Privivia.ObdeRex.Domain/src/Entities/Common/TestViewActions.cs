/*
 * Holds one action, OnPause, set explicitly to 1, so 0 has no named member.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum TestViewActions
    {
        OnPause = 1,
    }
}
