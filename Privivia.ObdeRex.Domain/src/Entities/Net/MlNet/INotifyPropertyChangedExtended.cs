/*
 * Generic property-changed contract whose event passes PropertyChangedExtendedEventArgs<T>; since
 * its event is also named PropertyChanged, a class implementing INotifyPropertyChanged too must
 * implement one of them explicitly.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    public delegate void PropertyChangedExtendedEventHandler<T>(object sender, PropertyChangedExtendedEventArgs<T> e);
    public interface INotifyPropertyChangedExtended<T>
    {
        event PropertyChangedExtendedEventHandler<T> PropertyChanged;
    }
}
