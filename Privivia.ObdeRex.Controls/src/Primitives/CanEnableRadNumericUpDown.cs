/*
 * A numeric up-down that uses the same IsEnabled override: its change handler adds nothing, and
 * its coercion keeps the set value. The control can therefore stay enabled inside a disabled
 * container.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Controls.Primitives
{
    public class CanEnableRadNumericUpDown : RadNumericUpDown
    {
        static CanEnableRadNumericUpDown()
        {
            IsEnabledProperty.OverrideMetadata(typeof(CanEnableRadNumericUpDown),
                new UIPropertyMetadata(true, IsEnabledPropertyChanged, CoerceIsEnabled));
        }

        private static void IsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
        }

        private static object CoerceIsEnabled(DependencyObject source, object value)
        {
            return value;
        }
    }
}
