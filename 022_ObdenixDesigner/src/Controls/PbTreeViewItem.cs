/*
 * Creates the nested tree containers, flags some of them with IgnoreIsSelectedFlag and gives each
 * prepared container an AutomationId of the form Explorer_<Type>_<Name>. A static
 * ConditionalWeakTable maps each model item to a weak reference to its container. A static
 * PropertyChanged handler uses that table to rebuild the id when the item's Name changes.
 * Preparing a container subscribes the handler and clearing it unsubscribes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

internal class PbTreeViewItem : TreeViewItem
{
    /// <summary>
    /// Keys are held weakly, so an entry goes away with its model item, and the container is held
    /// by a WeakReference, so the table does not keep it alive; AddOrUpdate replaces the entry when
    /// an item gets a new container.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Core.TreeViewBaseItem, System.WeakReference<TreeViewItem>> _itemToContainerMap =
        new System.Runtime.CompilerServices.ConditionalWeakTable<Core.TreeViewBaseItem, System.WeakReference<TreeViewItem>>();

    protected override DependencyObject GetContainerForItemOverride() => new PbTreeViewItem();

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        if (element is TreeViewItem treeViewItem)
        {
            // Control leaves, root nodes and control group nodes get the flag; the flag is not
            // touched for other items, including component instances.
            if (item is Core.TreeViewLeafItem leafItem && leafItem.Type == Core.TreeViewLeafItemTypes.Control)
            {
                PbTreeViewProperties.SetIgnoreIsSelectedFlag(treeViewItem, true);
            }
            else if (item is Core.TreeViewRootNodeItem rootNode)
            {
                PbTreeViewProperties.SetIgnoreIsSelectedFlag(treeViewItem, true);
            }
            else if (item is Core.TreeViewNodeItem treeViewNodeItem)
            {
                if (treeViewNodeItem.Type == Core.TreeViewNodeItemTypes.ControlGroup)
                {
                    PbTreeViewProperties.SetIgnoreIsSelectedFlag(treeViewItem, true);
                }
            }

            SetTreeViewItemAutomationId(treeViewItem, item);
        }

        base.PrepareContainerForItemOverride(element, item);
    }

    protected override void ClearContainerForItemOverride(System.Windows.DependencyObject element, object item)
    {
        if (item is Core.TreeViewBaseItem baseItem)
        {
            // Stops rename updates for an item whose container is released; its table entry
            // expires with the item.
            baseItem.PropertyChanged -= OnTreeViewBaseItemPropertyChanged;
         }
        base.ClearContainerForItemOverride(element, item);
    }

    // Build a stable ID for UI automation per tree element.
    // Format: Explorer_<Type>_<Name>
    private static void SetTreeViewItemAutomationId(TreeViewItem tvi, object item)
    {
        if (item is Core.TreeViewBaseItem baseItem)
        {
            var id = BuildAutomationId(baseItem);
            AutomationProperties.SetAutomationId(tvi, id);

            // Keep a weak reference from model item to container for update on Name change.
            _itemToContainerMap.AddOrUpdate(baseItem, new System.WeakReference<TreeViewItem>(tvi));

            // Removing before adding keeps a single subscription of the static handler even when
            // the item is prepared more than once.
            baseItem.PropertyChanged -= OnTreeViewBaseItemPropertyChanged;
            baseItem.PropertyChanged += OnTreeViewBaseItemPropertyChanged;
        }
    }

     // Keep AutomationId in sync when item Name changes (e.g. screen rename).
    private static void OnTreeViewBaseItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Core.TreeViewBaseItem.Name))
        {
            return;
        }

        // Nothing happens when the item has no entry or its container has already been collected.
        if (sender is not Core.TreeViewBaseItem item || !_itemToContainerMap.TryGetValue(item, out var weakRef) || !weakRef.TryGetTarget(out var tvi))
        {
            return;
        }

        var newId = BuildAutomationId(item);
        AutomationProperties.SetAutomationId(tvi, newId);
    }

    /// <summary>
    /// Builds the same AutomationId format used in container preparation; used by PbTreeView.
    /// </summary>
    internal static string BuildAutomationIdForItem(Core.TreeViewBaseItem baseItem)
    {
        return BuildAutomationId(baseItem);
    }

    private static string BuildAutomationId(Core.TreeViewBaseItem baseItem)
    {
        var rawName = baseItem.Name;
        var safeName = SanitizeForAutomationId(rawName);

        // Example: a leaf of Type Control named "Start Button" gives
        // Explorer_Control_Start_Button; items that are neither a leaf nor a node use the Item
        // prefix.
        if (baseItem is Core.TreeViewLeafItem leafItem)
        {
            // Example: Explorer_ControlTypes_ControlName
            return $"Explorer_{leafItem.Type}_{safeName}";
        }
        if (baseItem is Core.TreeViewNodeItem nodeItem)
        {
            // Example: Explorer_ControlGroups_GroupName
            return $"Explorer_{nodeItem.Type}_{safeName}";
        }
        return "Explorer_Item_" + safeName;
    }

    private static string SanitizeForAutomationId(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return "Unknown";
        }
        // Remove/replace non-alphanumeric characters to keep the ID XPath-friendly.
        var sanitized = Regex.Replace(name, @"[^a-zA-Z0-9_]", "_");
        return sanitized;
    }
}
