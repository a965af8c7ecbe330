/*
 * A mutable key/value pair that raises PropertyChanged with the property name on every assignment
 * to Key or Value, even when the new value equals the old one.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.System.Collections.Generic
{
    [Serializable]
    public class Pair<TKey, TValue> : INotifyPropertyChanged
    {
        private TKey _key;

        private TValue _value;

        public TKey Key
        {
            get => _key;
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        public TValue Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public Pair(TKey key, TValue value)
        {
            // Assigns through the setters, so notifications fire before anyone can have
            // subscribed.
            Key = key;
            Value = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
