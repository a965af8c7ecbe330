/*
 * Code-behind for a user control that holds one SciChart surface. The constructor loads the markup
 * first, because ChartGraph exists only after that, then attaches mouse-enter and key-down
 * handlers that do nothing.
 */
using System.Windows.Input;

namespace Privivia.ObdeRex.Controls.Charts
{
    /// <summary>
    /// Interaction logic for SciChartGraphControl.xaml
    /// </summary>
    public partial class SciChartGraphControl
    {
        public SciChartGraphControl()
        {
            InitializeComponent();

            ChartGraph.MouseEnter += OnMouseEnter;
            ChartGraph.KeyDown += OnKeyDown;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
