/*
 * Describes one dictionary change by its change type, key, new value and previous value; all of
 * them can be set freely, and no constructor enforces them.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventArgs
{
    public class DictionaryChangedEventArgs<TKey, TValue> : global::System.EventArgs
    {
        public DictionaryChangeType Type { get; set; }

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public TValue OldValue { get; set; }
    }
}
