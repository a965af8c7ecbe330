/*
 * Running modes the units compare with INetProxy.RunningMode: Quick is a Dsu that times the
 * units, so every status record carries the update counters the sync check needs.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public static class NetProxyMode
    {
        public const ApplicationRunningMode Quick = ApplicationRunningMode.Dsu;
    }
}
