// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): plain WPF controls under Telerik's names, built on the framework's own (DataGrid, Expander, ContextMenu, GroupBox).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        /// <summary>
        /// ShowColumnHeaders and ShowColumnFooters are only stored in this stub and change nothing
        /// on screen, unlike Telerik's grid, which shows or hides its header and footer rows by
        /// them.
        /// </summary>
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowColumnFooters { get; set; }
        /// <summary>
        /// This stub hands back the DataGrid's own GroupDescriptions, so it holds WPF group
        /// descriptions, while Telerik's GroupDescriptors holds Telerik group descriptors.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<System.ComponentModel.GroupDescription> GroupDescriptors => Items.GroupDescriptions;
    }

    /// <summary>A grid column bound to a property path of its row item.</summary>
    public class GridViewBoundColumnBase : DataGridTextColumn
    {
        public bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object GetValueForItem(object item)
        {
            var path = (Binding as System.Windows.Data.Binding)?.Path?.Path;
            if (item == null || string.IsNullOrEmpty(path))
                return item;
            if (item is System.Data.DataRowView view)
                return view[path];
            if (item is System.Data.DataRow row)
                return row[path];
            // Only a single property name is looked up by reflection, so a dotted path such as
            // Customer.Name finds no property and gives null here, unlike Telerik's column, which
            // evaluates the whole binding path.
            return item.GetType().GetProperty(path)?.GetValue(item);
        }
    }

    public class RadExpander : Expander
    {
    }

    public class GroupBox : System.Windows.Controls.GroupBox
    {
    }

    /// <summary>Numeric entry: a text box whose Value keeps between Minimum and Maximum, shown with CustomUnit after it.</summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(RadNumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(0.0, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(100.0, OnRangeChanged));

        public static readonly DependencyProperty CustomUnitProperty = DependencyProperty.Register(
            nameof(CustomUnit), typeof(string), typeof(RadNumericUpDown), new PropertyMetadata(null, OnDisplayChanged));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public string CustomUnit { get => (string)GetValue(CustomUnitProperty); set => SetValue(CustomUnitProperty, value); }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (RadNumericUpDown)d;
            return value is double v ? System.Math.Max(control.Minimum, System.Math.Min(control.Maximum, v)) : value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RadNumericUpDown)d;
            control.Text = control.Value.HasValue ? $"{control.Value} {control.CustomUnit}".Trim() : string.Empty;
        }

        /// <summary>
        /// This stub has no spin buttons and does not react to arrow keys or the mouse wheel,
        /// unlike Telerik's RadNumericUpDown, and typed text reaches Value only when the box loses
        /// focus.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            var number = Text.Split(' ')[0];
            Value = double.TryParse(number, out var value) ? value : Value;
            OnDisplayChanged(this, default);
        }
    }

    /// <summary>Context menu that RadContextMenu.ContextMenu attaches to an element; EventName "Click" opens it on the element's left click.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public string EventName { get; set; }

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element || e.NewValue is not RadContextMenu menu)
            {
                return;
            }

            element.ContextMenu = menu;
            // Only buttons get a click handler, and only EventName "Click" opens the menu on them,
            // whereas Telerik's RadContextMenu opens on whichever event EventName names, on any
            // element.
            if (element is ButtonBase button)
            {
                button.Click += (s, a) =>
                {
                    if (menu.EventName == "Click")
                    {
                        menu.PlacementTarget = element;
                        menu.IsOpen = true;
                    }
                };
            }
        }
    }

    /// <summary>Menu entry raising Click (a RadRoutedEventArgs) when clicked.</summary>
    public class RadMenuItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public event RadRoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <summary>
        /// This stub raises Click only on a left mouse button release and has no Command property,
        /// unlike Telerik's RadMenuItem.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEnabled)
            {
                RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
                if (ItemsControl.ItemsControlFromItemContainer(this) is ContextMenu menu || Parent is ContextMenu)
                {
                    (Parent as ContextMenu ?? ItemsControl.ItemsControlFromItemContainer(this) as ContextMenu).IsOpen = false;
                }
            }
        }
    }
}
