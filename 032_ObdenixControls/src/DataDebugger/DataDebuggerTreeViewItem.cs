/*
 * Tree item that produces containers of its own type, so every nesting level runs the override
 * below. That override flags containers holding a DataDebuggerTreeViewRootNodeItem with
 * IgnoreIsSelectedFlag before base preparation.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Controls.DataDebugger
{
    internal class DataDebuggerTreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataDebuggerTreeViewItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is TreeViewItem treeViewItem && item is DataDebuggerTreeViewRootNodeItem)
            {
                DataDebuggerTreeViewProperties.SetIgnoreIsSelectedFlag(treeViewItem, value: true);
            }

            base.PrepareContainerForItemOverride(element, item);
        }
    }
}
