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
        /// <summary>
        /// The item is the tree entry the command was raised on, or the command's own parameter
        /// (a control, a visual, a tuple of entry and connection ...).
        /// </summary>
        public TreeViewItemEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        /// <summary>The key of the entry (e.g. the name of the function or screen it stands for).</summary>
        public string Data => (Item as TreeViewBaseItem)?.Data;

        /// <summary>Whether the entry is a node (a folder of the tree) rather than a leaf.</summary>
        public bool IsNode => Item is TreeViewNodeItem;
    }
}
