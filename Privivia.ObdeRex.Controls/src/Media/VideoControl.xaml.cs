/*
 * Code-behind for a user control with an empty grid; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Privivia.ObdeRex.Controls.Media
{
    /// <summary>
    /// Interaction logic for VideoControl.xaml
    /// </summary>
    public partial class VideoControl : UserControl
    {
        public VideoControl()
        {
            InitializeComponent();
        }
    }
}
