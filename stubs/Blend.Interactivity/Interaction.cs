// Stand-in for Blend's System.Windows.Interactivity and Microsoft.Expression.Interactions (the "i:"/"ei:" XAML triggers): Interaction.Triggers, a DataTrigger that compares a bound value and a GoToStateAction.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's triggers, made on first use; each trigger added is attached to the element.</summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : Collection<TriggerBase>
    {
        private readonly DependencyObject _owner;

        public TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TriggerBase item)
        {
            base.InsertItem(index, item);
            // Removing a trigger does not detach it here. The Blend library's trigger collection
            // detaches removed triggers.
            item.Attach(_owner);
        }
    }

    public abstract class TriggerAction : DependencyObject
    {
        public abstract void Invoke(DependencyObject associatedObject, object parameter);
    }

    [ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : DependencyObject
    {
        public Collection<TriggerAction> Actions { get; } = new Collection<TriggerAction>();

        protected DependencyObject AssociatedObject { get; private set; }

        public virtual void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.Invoke(AssociatedObject, parameter);
            }
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows.Interactivity;

    /// <summary>Runs its actions whenever the bound value (read from the associated element's DataContext) becomes equal to Value.</summary>
    public class DataTrigger : TriggerBase
    {
        private static readonly DependencyProperty BoundValueProperty = DependencyProperty.Register(
            "BoundValue", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, OnBoundValueChanged));

        public BindingBase Binding { get; set; }

        public object Value { get; set; }

        public override void Attach(DependencyObject associatedObject)
        {
            base.Attach(associatedObject);
            if (Binding is Binding binding)
            {
                // Only a Binding's Path is used, and it is read from the associated element's
                // DataContext. The binding's Source, ElementName, RelativeSource and Converter are
                // ignored, and so is any MultiBinding. The library's DataTrigger evaluates the
                // binding as given.
                BindingOperations.SetBinding(this, BoundValueProperty, new Binding("DataContext." + binding.Path.Path) { Source = associatedObject });
            }
        }

        private static void OnBoundValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (DataTrigger)d;
            // The only test is equality of the two values as invariant-culture strings. The
            // library's DataTrigger also has a Comparison setting for other tests.
            if (string.Equals(System.Convert.ToString(e.NewValue, CultureInfo.InvariantCulture), System.Convert.ToString(trigger.Value, CultureInfo.InvariantCulture)))
            {
                trigger.InvokeActions(e.NewValue);
            }
        }
    }

    /// <summary>Moves the nearest element (the associated one or an ancestor) that declares visual state groups to StateName.</summary>
    public class GoToStateAction : TriggerAction
    {
        public string StateName { get; set; }

        public bool UseTransitions { get; set; } = true;

        public override void Invoke(DependencyObject associatedObject, object parameter)
        {
            for (var element = associatedObject as FrameworkElement; element != null; element = (element.Parent ?? VisualTreeHelper.GetParent(element)) as FrameworkElement)
            {
                if (VisualStateManager.GetVisualStateGroups(element)?.Count > 0)
                {
                    VisualStateManager.GoToElementState(element, StateName, UseTransitions);
                    return;
                }
            }
        }
    }
}
