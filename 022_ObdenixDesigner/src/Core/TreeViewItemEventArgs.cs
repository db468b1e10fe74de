using System;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Handles a command raised on an entry of the project tree.
    /// </summary>
    public delegate void TreeViewItemEventHandler(object sender, TreeViewItemEventArgs e);

    /// <summary>
    /// Carries the project tree entry a command was raised on.
    /// </summary>
    public class TreeViewItemEventArgs : EventArgs
    {
        public TreeViewItemEventArgs(TreeViewBaseItem item)
        {
            Item = item;
        }

        public TreeViewBaseItem Item { get; }
    }
}
