/*
 * A TreeViewNodeItem subclass with no members of its own, so it can be told apart by type alone.
 */
using System.Diagnostics;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    public class TreeViewHiddenRootNodeItem : TreeViewNodeItem
    {
        public TreeViewHiddenRootNodeItem(string name, TreeViewNodeItemTypes type)
            : base(name, type)
        { }
    }
}
