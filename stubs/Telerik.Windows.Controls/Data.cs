// Stand-in for Telerik UI for WPF data grouping (Telerik.Windows.Data): a group of rows under a key, nested in a parent group.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Windows.Data
{
    public interface IGroup
    {
        object Key { get; }
        IGroup ParentGroup { get; }
    }

    public class QueryableCollectionViewGroup : IGroup
    {
        public object Key { get; set; }
        public IGroup ParentGroup { get; set; }
        public IList Items { get; } = new List<object>();
        public List<IGroup> Subgroups { get; } = new List<IGroup>();
        public bool HasSubgroups => Subgroups.Count > 0;
    }
}
