/*
 * Extends PropertyChangedEventArgs with an old value, a new value and an extra parameter, all of
 * type T and fixed once the constructor has set them.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventArgs
{
	public class PropertyChangedExtendedEventArgs<T> : PropertyChangedEventArgs
	{
		public virtual T OldValue { get; private set; }
		public virtual T NewValue { get; private set; }
		public virtual T Parameter { get; private set; }

        public PropertyChangedExtendedEventArgs(string propertyName, T oldValue, T newValue, T parameter) : base(propertyName)
		{
            OldValue = oldValue;
            NewValue = newValue;
            Parameter = parameter;
		}
	}
}
