/*
 * Header control whose Title property reads and writes the text of its _title element directly,
 * keeping no copy of its own.
 */
using System.Windows.Controls;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for TestHeader.xaml
    /// </summary>
    public partial class TestHeader : UserControl
    {
        public TestHeader()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }
    }
}
