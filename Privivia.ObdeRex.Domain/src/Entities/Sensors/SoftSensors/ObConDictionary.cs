/*
 * Concurrent dictionary that tells its listeners when an entry is added or replaced and when it is
 * cleared, so a soft sensor sees new samples of its subsensors arrive.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors
{
    public class ObConDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public new bool TryAdd(TKey key, TValue value)
        {
            if (!base.TryAdd(key, value))
            {
                return false;
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public new TValue this[TKey key]
        {
            get => base[key];
            set
            {
                base[key] = value;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }

        public bool Remove(TKey key)
        {
            return TryRemove(key, out _);
        }

        /// <summary>
        /// A copy of the entries as they stand now.
        /// </summary>
        public KeyValuePair<TKey, TValue>[] SnapshotAll()
        {
            return ToArray();
        }

        public new void Clear()
        {
            base.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
