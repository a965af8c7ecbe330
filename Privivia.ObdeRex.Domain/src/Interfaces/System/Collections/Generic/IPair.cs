/*
 * A key and value pair, generic over both types, with both members settable.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.System.Collections.Generic
{
    public interface IPair<TKey, TValue>
    {
        TKey Key { get; set; }
        TValue Value { get; set; }
    }
}
