using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public delegate void SelectingItemEventHandler(object sender, SelectingItemEventArgs e);

    public delegate void DataSourceSelectorPopupClosedHandler(object sender, DataSourceSelectorPopupClosedEventArgs e);

    /// <summary>
    /// Raised before a tree item is selected; a handler that sets <see cref="Continue"/> to false
    /// keeps the item from being selected.
    /// </summary>
    public class SelectingItemEventArgs : RoutedEventArgs
    {
        public SelectingItemEventArgs(RoutedEvent routedEvent, object source, TreeViewItem treeViewItem)
            : base(routedEvent, source)
        {
            TreeViewItem = treeViewItem;
        }

        public TreeViewItem TreeViewItem { get; }

        public bool Continue { get; set; } = true;
    }

    /// <summary>
    /// Raised when the data source selector closes; <see cref="UpdateValues"/> tells whether the
    /// chosen values are to be taken over.
    /// </summary>
    public class DataSourceSelectorPopupClosedEventArgs : RoutedEventArgs
    {
        public DataSourceSelectorPopupClosedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public bool UpdateValues { get; set; }
    }

    internal delegate void SelectedItemsChangedEventHandler(object sender, SelectedItemsChangedEventArgs e);

    /// <summary>
    /// How a click changed the tree's selection: one item, or a range with Shift.
    /// </summary>
    internal enum SelectionModes
    {
        Invalid,
        Single,
        Range
    }

    /// <summary>
    /// Raised once per click with all tree items that became selected or stopped being selected.
    /// </summary>
    internal class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangedEventArgs(RoutedEvent routedEvent, object source, SelectionModes selectionMode, List<TreeViewBaseItem> addedItems, List<TreeViewBaseItem> removedItems)
            : base(routedEvent, source)
        {
            SelectionMode = selectionMode;
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public SelectionModes SelectionMode { get; }

        public List<TreeViewBaseItem> AddedItems { get; }

        public List<TreeViewBaseItem> RemovedItems { get; }
    }
}

