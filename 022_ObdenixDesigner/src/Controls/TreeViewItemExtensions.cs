/*
 * Works out how deep a TreeViewItem sits by counting the TreeViewItem ancestors in the visual
 * tree, stopping at the TreeView that owns it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// The loop body returns straight away, so it acts as an if: a top-level item gives 0, its
        /// child 1 and a grandchild 2.
        /// </summary>
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = item.GetParent()) != null)
            {
                return parent.GetDepth() + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(this TreeViewItem item)
        {
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(item);

            // The item must be inside a TreeView. The climb skips the visuals in between, and
            // reaching the TreeView gives null.
            while (!(parent is TreeViewItem || parent is TreeView))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }
    }
}
