/*
 * Code-behind that only loads the control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Privivia.ObdeRex.Controls;

public partial class DynaLoadControl : UserControl
{
    public DynaLoadControl()
    {
        InitializeComponent();
    }
}
