/*
 * A group box whose IsEnabled metadata is overridden with a coercion that returns the value
 * unchanged. An overriding coercion callback replaces the inherited one, so a disabled ancestor no
 * longer forces this box to be disabled.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Controls.Primitives
{
    public class CanEnableGroupBox : GroupBox
    {
        static CanEnableGroupBox()
        {
            IsEnabledProperty.OverrideMetadata(typeof(CanEnableGroupBox),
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
