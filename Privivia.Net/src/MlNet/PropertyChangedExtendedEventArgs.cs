/*
 * Extends the standard property-change notice with an old value, a new value and an extra
 * parameter, all of the same type T and fixed once the object is constructed.
 */
namespace Privivia.Net.MlNet
{
    using System.ComponentModel;

    public class PropertyChangedExtendedEventArgs<T>: PropertyChangedEventArgs
    {
        public virtual T OldValue
        {
            get; private set;
        }

        public virtual T NewValue
        {
            get; private set;
        }

        public virtual T Parameter
        {
            get; private set;
        }

        /// <summary>
        /// Values are stored as given and never compared.
        /// </summary>
        public PropertyChangedExtendedEventArgs(string propertyName, T oldValue, T newValue, T parameter) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Parameter = parameter;
        }            
    }
}
