// Stand-in for Telerik's RadTileViewItem (Telerik.Windows.Controls): a plain tile with a header and content, no rendering.
namespace Telerik.Windows.Controls
{
    public class RadTileViewItem
    {
        public object Header { get; set; }

        public object Content { get; set; }
    }
}
