using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for a <see cref="TreeView"/>.
    /// </summary>
    internal static class TreeViewExtensions
    {
        /// <summary>
        /// Deselects the selected entry, so the tree has no selection; a TreeView offers no setter
        /// for its selected item, so the entry's container is deselected.
        /// </summary>
        public static void ClearSelectedItems(this TreeView treeView)
        {
            object selectedItem = treeView?.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }

            TreeViewItem container = selectedItem as TreeViewItem ?? FindContainer(treeView, selectedItem);
            if (container != null)
            {
                container.IsSelected = false;
            }
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
            {
                return container;
            }

            foreach (object child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer)
                {
                    TreeViewItem found = FindContainer(childContainer, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }
}
