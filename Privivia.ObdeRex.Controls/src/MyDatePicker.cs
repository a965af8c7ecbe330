using System.Windows;
using System.Windows.Controls;

namespace Privivia.ObdeRex.Controls
{
    public class MyDatePicker : DatePicker
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This hides the template's text box and leaves the calendar button. Hidden keeps its
            // layout space.
            UIElement element = Template.FindName("PART_TextBox", this) as UIElement;
            if (element != null)
            {
                element.Visibility = Visibility.Hidden;
            }
        }

    }
}
