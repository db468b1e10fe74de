/*
 * Turns mouse presses on a tree into a multi-selection of control leaves, control groups and
 * component instances, where Ctrl toggles an item and Shift selects a range. A press runs
 * UpdateSelection, which asks IsSelectionAllowed, gathers changes in a PbTreeViewSelectionContext
 * and raises SelectedItemsChanged with the added and removed lists. The selection state is read
 * from each model item's IsHighlighted flag, while the methods here only record changes in the
 * context. LastItemSelected is the Shift anchor and persists across clicks, and
 * _pendingSelectionCollapseItem carries a press over to the matching left button up.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;


namespace Obdenix.Designer.Controls;

internal class PbTreeView : TreeView
{
    public static readonly RoutedEvent SelectedItemsChangedEvent =
     EventManager.RegisterRoutedEvent(nameof(SelectedItemsChanged), RoutingStrategy.Bubble,
         typeof(SelectedItemsChangedEventHandler), typeof(PbTreeView));

    public event SelectedItemsChangedEventHandler SelectedItemsChanged
    {
        add => AddHandler(SelectedItemsChangedEvent, value);
        remove => RemoveHandler(SelectedItemsChangedEvent, value);
    }

    /// <summary>
    /// Builds the bubbling SelectedItemsChanged args from the lists gathered in a selection
    /// context; UpdateSelection calls it only when at least one list is non-empty.
    /// </summary>
    protected void RaiseSelectedItemsChanged(SelectionModes selectionMode, List<TreeViewBaseItem> addedItems,
     List<TreeViewBaseItem> removedItems)
    {
        var eventArgs = new SelectedItemsChangedEventArgs(SelectedItemsChangedEvent, this, selectionMode, addedItems, removedItems);
        OnSelectedItemsChanged(eventArgs);
    }
    protected virtual void OnSelectedItemsChanged(SelectedItemsChangedEventArgs e) => RaiseEvent(e);

    public static readonly RoutedEvent SelectingItemEvent =
        EventManager.RegisterRoutedEvent(nameof(SelectingItem), RoutingStrategy.Bubble,
            typeof(SelectingItemEventHandler), typeof(PbTreeView));

    public event SelectingItemEventHandler SelectingItem
    {
        add => AddHandler(SelectingItemEvent, value);
        remove => RemoveHandler(SelectingItemEvent, value);
    }

    /// <summary>
    /// Returns the same args it raised so the caller can read the Continue value a handler may have
    /// set; IsSelectionAllowed refuses the item when Continue is false.
    /// </summary>
    protected SelectingItemEventArgs RaiseSelectingItem(TreeViewItem treeViewItem)
    {
        var eventArgs = new SelectingItemEventArgs(SelectingItemEvent, this, treeViewItem);
        OnSelectingItem(eventArgs);
        return eventArgs;
    }
    protected virtual void OnSelectingItem(SelectingItemEventArgs e) => RaiseEvent(e);

    /// <summary>
    /// Only root containers the generator has already created are expanded, and ExpandSubtree then
    /// expands every descendant of each.
    /// </summary>
    public void ExpandAll()
    {
        foreach (var rootTreeViewItem in Items)
        {
            var rootTreeViewItemContainer = ItemContainerGenerator.ContainerFromItem(rootTreeViewItem) as TreeViewItem;
            if (rootTreeViewItemContainer != null)
            {
                ExpandSubtree(rootTreeViewItemContainer);
            }
        }
    }

    /// <summary>
    /// Returns null when there are no items, when the first container is not generated yet, or when
    /// its header is not a System node.
    /// </summary>
    public TreeViewNodeItem GetRootItem()
    {
        if (Items != null && Items.Count > 0)
        {
            var rootTreeViewItem = ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (rootTreeViewItem != null)
            {
                if (rootTreeViewItem.Header is TreeViewNodeItem root && root.Type == TreeViewNodeItemTypes.System)
                {
                    return root;
                }
            }
        }
        return null;
    }

    public void ResetLastItemSelected()
    {
        LastItemSelected = null;
    }

    /// <summary>
    /// Shift anchor: set when a plain or Ctrl click selects an item, kept across range selections,
    /// and dropped by UpdateSelection once the item is no longer highlighted.
    /// </summary>
    public TreeViewBaseItem LastItemSelected { get; protected set; }

    /// <summary>
    /// PbTreeViewItem also returns PbTreeViewItem for its children, so every level uses the same
    /// container type.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride() => new PbTreeViewItem();

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        if (element is TreeViewItem treeViewItem && item is TreeViewBaseItem baseItem)
        {
            // Set AutomationId for WinAppDriver XPath selection: //TreeViewItem[@AutomationId='Explorer_ControlTypes_ControlName']
            AutomationProperties.SetAutomationId(treeViewItem, PbTreeViewItem.BuildAutomationIdForItem(baseItem));
        }
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);

        // A press whose original source is a shape, grid or border leaves the selection unchanged.
        if (e.OriginalSource is System.Windows.Shapes.Shape
            || e.OriginalSource is Grid
            || e.OriginalSource is Border)
        {
            return;
        }

        if (e.LeftButton == MouseButtonState.Pressed
            && e.OriginalSource is DependencyObject originalSource)
        {
            var treeViewItem = originalSource.GetParentOfType<TreeViewItem>();
            if (treeViewItem != null)
            {
                if (!KeyboardHelper.IsCtrlPressed() && !KeyboardHelper.IsShiftPressed())
                {
                    // A plain press on an already highlighted control leaf while two or more
                    // control leaves are selected does not shrink the selection yet; the item is
                    // stored and UpdateSelection runs on left button up instead, which then
                    // records all the others as removed.
                    if (treeViewItem.Header is TreeViewLeafItem item && item.Type == TreeViewLeafItemTypes.Control && item.IsHighlighted)
                    {
                        if (GetSelectedItems().Count(i => i is TreeViewLeafItem { Type: TreeViewLeafItemTypes.Control }) >= 2)
                        {
                            _pendingSelectionCollapseItem = treeViewItem;
                            return;
                        }
                    }
                }

                // Any other press drops a deferred item, so a later button up does not apply a
                // stale selection.
                _pendingSelectionCollapseItem = null;

                UpdateSelection(treeViewItem);
            }
        }    
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);

        if (_pendingSelectionCollapseItem != null)
        {
            var treeViewItem = _pendingSelectionCollapseItem;
            // The field is cleared before UpdateSelection, so a deferred press is applied once.
            _pendingSelectionCollapseItem = null;

            UpdateSelection(treeViewItem);
        }
    }

    /// <summary>
    /// Container of a press deferred to left button up, or null when nothing is pending.
    /// </summary>
    private TreeViewItem _pendingSelectionCollapseItem;

    /// <summary>
    /// Ctrl and Shift are read at call time, so a deferred call uses the modifier state at release.
    /// </summary>
    protected void UpdateSelection(TreeViewItem treeViewItem)
    {
        if (treeViewItem.Header is TreeViewBaseItem baseItem)
        {
            var selectionMode = SelectionModes.Invalid;
            var selectionContext = new PbTreeViewSelectionContext();

            if (IsSelectionAllowed(treeViewItem, selectionContext))
            {
                // Without Ctrl the whole current selection is first recorded as removed;
                // re-selecting one of those items below moves it from RemovedItems to AddedItems.
                if (!KeyboardHelper.IsCtrlPressed())
                {
                    DeselectAll(selectionContext);
                }

                // An anchor that is no longer highlighted is dropped, so Shift then falls through
                // to a single selection.
                if (LastItemSelected != null && !LastItemSelected.IsHighlighted)
                {
                       LastItemSelected = null;
                }

                if (KeyboardHelper.IsShiftPressed() && LastItemSelected != null)
                {
                    // Selects every selectable item from the anchor to the clicked item inclusive,
                    // in tree order; LastItemSelected stays unchanged so further Shift clicks
                    // reuse the same anchor.
                    var selectedItemRange = GetSelectedItemRange(LastItemSelected, baseItem);
                    if (selectedItemRange.Count > 0)
                    {
                        foreach (var item in selectedItemRange)
                        {
                            // Passing false keeps items that DeselectAll recorded as removed in
                            // RemovedItems, so a previously selected item inside the range appears
                            // in both lists.
                            Select(item, selectionContext, false);
                        }

                        selectionMode = SelectionModes.Range;
                    }
                }
                else
                {
                    // Ctrl on a highlighted item toggles it off; otherwise the item is selected
                    // and becomes the new anchor, and with Ctrl the rest of the selection is kept.
                    if (KeyboardHelper.IsCtrlPressed() && baseItem.IsHighlighted)
                    {
                        Deselect(baseItem, selectionContext);
                    }
                    else
                    {
                        Select(baseItem, selectionContext);

                        LastItemSelected = baseItem;
                    }

                    selectionMode = SelectionModes.Single;
                }
            }

            // The event also fires when only removals were recorded, for example when
            // IsSelectionAllowed cleared the selection or the range was empty; in those cases the
            // mode is still Invalid.
            if (selectionContext.AddedItems.Count > 0 || selectionContext.RemovedItems.Count > 0)
            {
                RaiseSelectedItemsChanged(selectionMode, selectionContext.AddedItems, selectionContext.RemovedItems);
            }
        }
    }

    /// <summary>
    /// Clicking any item that is not one of the three selectable kinds records the whole selection
    /// as removed and returns false.
    /// </summary>
    protected bool IsSelectionAllowed(TreeViewItem treeViewItem, PbTreeViewSelectionContext context)
    {
        if (treeViewItem?.Header is TreeViewBaseItem baseItem)
        {
            var processItem = false;
            if (baseItem is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control)
            {
                // Embedded controls may always be selected regardless from which screen they come and regardless from which root node they're added.
                processItem = true;
            }

            if (baseItem is TreeViewNodeItem nodeItem)
            {
                if (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup || nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)
                {
                    processItem = true;
                }
            }

            if (processItem)
            {
                // An item on a screen other than the current one clears the existing selection and
                // is allowed without raising SelectingItem; an item on the current screen is
                // offered to SelectingItem handlers, which can refuse it.
                var screenInfo = Obdenix.Designer.TreeViewItemExtensions.GetParentScreenNode(baseItem).Object as ScreenInfo;
                if (ObdenixProject.Package.Screens.IndexOf(screenInfo) != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    DeselectAll(context);
                }
                else
                {
                    var eventArgs = RaiseSelectingItem(treeViewItem);
                    if (eventArgs == null || !eventArgs.Continue)
                    {
                        return false;
                    }
                }
                return true;
            }

            DeselectAll(context);
        }
        return false;
    }

    protected void SelectOrDeselect(TreeViewBaseItem item, PbTreeViewSelectionContext context)
    {
        if (item.IsHighlighted)
        {
            Deselect(item, context, true);
        }
        else
        {
            Select(item, context, true);
        }
    }

    /// <summary>
    /// Only records the change in the context; updateRemovedItems decides whether the item is also
    /// taken out of RemovedItems.
    /// </summary>
    protected void Select(TreeViewBaseItem item, PbTreeViewSelectionContext context, bool updateRemovedItems = true)
    {
        context.SetAddedItem(item, updateRemovedItems);
    }

    protected void Deselect(TreeViewBaseItem item, PbTreeViewSelectionContext context, bool updateAddedItems = true)
    {
        context.SetRemovedItem(item, updateAddedItems);
    }

    protected void DeselectAll(PbTreeViewSelectionContext context)
    {
        foreach (var item in GetSelectedItems())
        {
            Deselect(item, context);
        }
    }

    /// <summary>
    /// Collects highlighted items of the three selectable kinds in the order GetDescendants yields
    /// them below the System root.
    /// </summary>
    public List<TreeViewBaseItem> GetSelectedItems()
    {
        var result = GetRootItem()
            .GetDescendants()
            .Where(i =>
            {
                if (i.IsHighlighted)
                {
                    if ((i is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control) ||
                        (i is TreeViewNodeItem nodeItem && (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup || nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)))
                    {
                        return true;
                    }
                }
                return false;
            })
            .ToList();

        return result;
    }

    /// <summary>
    /// Returns the selectable items between start and end in descendant order, whether they are
    /// highlighted or not.
    /// </summary>
    protected List<TreeViewBaseItem> GetSelectedItemRange(TreeViewBaseItem start, TreeViewBaseItem end)
    {
        var items = GetRootItem()
            .GetDescendants()
            .Where(i =>
            {
                if ((i is TreeViewLeafItem leafItem && leafItem.Type == TreeViewLeafItemTypes.Control) ||
                    (i is TreeViewNodeItem nodeItem && (nodeItem.Type == TreeViewNodeItemTypes.ControlGroup || nodeItem.Type == TreeViewNodeItemTypes.ComponentInstance)))
                {
                    return true;
                }
                return false;
            })
            .ToList();

        var startIndex = items.IndexOf(start);
        var endIndex = items.IndexOf(end);

        // Takes the smaller position that was found. Example: start at 5 and end at 2 gives index
        // 2 and count 4, which is items 2 to 5; start at 4 with end not found gives index 4, and
        // count is then forced to 1.
        var index = (startIndex > endIndex && endIndex != -1) || startIndex == -1 ? endIndex : startIndex;
        var count = (startIndex > endIndex ? startIndex - endIndex : endIndex - startIndex) + 1;

        // With neither item found the result is empty; with only one found, just that item is
        // returned.
        if (startIndex == -1 && endIndex == -1)
        {
            count = 0;
        }
        else if (startIndex == -1 || endIndex == -1)
        {
            count = 1;
        }

        if (count <= 0)
        {
            return new List<TreeViewBaseItem>();
        }

        return items.GetRange(index, count);
    }
}
