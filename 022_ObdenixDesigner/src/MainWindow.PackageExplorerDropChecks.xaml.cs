/*
 * Decides whether a drag over the package explorer tree may be dropped on the item under the
 * cursor, and stops that tree from scrolling selected items into view on its own. Each drag
 * payload string is parsed by DragData into a Type plus Value1 and Value2. Each check first
 * matches the Type against the target node's TreeViewNodeItemTypes, then rejects drops that would
 * change nothing, such as onto the source itself or onto its current parent. Folder checks also
 * run ValidateFolderName with the target's child names put into an ObjectContext scope. Control
 * and group checks accept a drop only when the dragged item's screen is the screen currently shown
 * in the designer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class MainWindow : ObdenixWindow
{
    /// <summary>
    /// Runs when a tree item asks to be scrolled into view. The request is always cancelled. Focus
    /// moves to the designer only when the tree's selected or highlighted controls or groups are
    /// the same set as the designer's selection.
    /// </summary>
    private void OnPackageExplorerTreeViewItemRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
        // Marking the event handled stops the scroll on every path through the method, including
        // the early returns below.
        e.Handled = true;
        // The return value holds the selected groups, and selectedControls receives the controls
        // that are selected on their own.
        var selectedControlGroups = Designer.GetSelectedGroupsAndSingleControls(false, out var selectedControls);
        var packageExplorerItems = ViewModel.PackageExplorerItems[0].GetDescendants();
        // Materialised once because the sequence is filtered twice below.
        var packageExplorerItemsArray = packageExplorerItems as TreeViewBaseItem[] ?? packageExplorerItems.ToArray();
        var listItems = packageExplorerItemsArray.Where(i => (i.Object is ControlInfo || i.Object is ControlGroupInfo) && (i.IsSelected || i.IsHighlighted)).ToList();
        // A selected or highlighted item of any other kind, such as a script or resource node,
        // ends the method without moving focus. Screens and the two named root nodes do not count
        // against the check.
        if (packageExplorerItemsArray.Where(i => !(i.Object is ControlInfo) && !(i.Object is ControlGroupInfo) && !(i.Object is ScreenInfo)
                                                 && i.Name != "Screens" && i.Name != "PackageExplorer"
                                                 && (i.IsSelected || i.IsHighlighted)).ToList().Any())
        {
            return;
        }
        var selectedControlGroupsPackageExplorer =
            listItems.Where(i => i.Object is ControlGroupInfo)
                .Select(p => p.Object as ControlGroupInfo)
                .ToArray();
        var selectedControlsPackageExplorer = listItems
            .Where(i => i.Object is ControlInfo)
            .Select(p => p.Object as ControlInfo)
            .ToArray();

        // Groups are compared first. When they match, focus moves and the control sets are never
        // compared.
        if (selectedControlGroups.Length > 0)
        {
            // Both sides are ordered by hash code before SequenceEqual, so the order of selection
            // does not matter. For example, designer groups {A, B} and tree groups {B, A} sort to
            // the same sequence and match.
            if (selectedControlGroups
                .OrderBy(obj => obj.GetHashCode())
                .SequenceEqual(
                    selectedControlGroupsPackageExplorer.OrderBy(obj => obj.GetHashCode())))
            {
                Designer.Focus();
                return;
            }
        }
        // Reached when no groups are selected or when the two group sets differ.
        if (selectedControls.Length > 0)
        {
            if (selectedControls
                .OrderBy(obj => obj.GetHashCode())
                .SequenceEqual(
                    selectedControlsPackageExplorer.OrderBy(obj => obj.GetHashCode())))
            {
                Designer.Focus();
                return;
            }
        }
    }

    private void AppMenu_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// A node is judged by itself, while a leaf is judged by its parent node, so a resource file
    /// counts through its folder. A null item reaches IsResourceNode with null and yields false.
    /// </summary>
    private static bool IsResourceTreeViewItem(TreeViewBaseItem item)
    {
        return item is TreeViewNodeItem node ? IsResourceNode(node) : IsResourceNode(item?.Parent);
    }

    /// <summary>
    /// Walks up the parent chain until it finds a ResourceRoot node. Running off the top of the
    /// tree gives false.
    /// </summary>
    private static bool IsResourceNode(TreeViewNodeItem node)
    {
        while (node != null)
        {
            if (node.Type == TreeViewNodeItemTypes.ResourceRoot)
            {
                return true;
            }
            node = node.Parent;
        }
        return false;
    }

    /// <summary>
    /// Checks a drop of a single item (data, variable, resource or script) onto a folder-like node.
    /// Any target that fails a rule returns false. Kinds that no rule covers fall through to true.
    /// </summary>
    private bool CanDropItemOnPackageExplorerTreeView(TreeView treeView, TreeViewItem treeViewItem, string data)
    {
        if (treeView == null || treeViewItem == null || data.IsNullOrEmpty())
        {
            return false;
        }

        var dragData = new DragData(data);
        // Leaves never accept item drops; only nodes can.
        if (treeViewItem.DataContext is TreeViewLeafItem)
        {
            return false;
        }
        // Allowed target types for each kind: Data goes to DataFolder or DataRoot, Variable to
        // VariableNode, VariableFolder or VariableRoot, and Resource to ResourceFolder or
        // ResourceRoot. Each script kind goes only to its own script folder type, and Query is
        // refused everywhere.
        if (!(treeViewItem.DataContext is TreeViewNodeItem packageExplorerNode) ||
            (dragData.Type == DragDataTypes.Data && packageExplorerNode.Type != TreeViewNodeItemTypes.DataFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.DataRoot) ||
            (dragData.Type == DragDataTypes.Variable && packageExplorerNode.Type != TreeViewNodeItemTypes.VariableNode && packageExplorerNode.Type != TreeViewNodeItemTypes.VariableFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.VariableRoot) ||
            dragData.Type == DragDataTypes.Query ||
            (dragData.Type == DragDataTypes.Resource && packageExplorerNode.Type != TreeViewNodeItemTypes.ResourceFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.ResourceRoot) ||
            (dragData.Type == DragDataTypes.TimerScript && packageExplorerNode.Type != TreeViewNodeItemTypes.TimerScriptFolder) ||
            (dragData.Type == DragDataTypes.ActivationScript && packageExplorerNode.Type != TreeViewNodeItemTypes.ActivationScriptFolder) ||
            (dragData.Type == DragDataTypes.FunctionScript && packageExplorerNode.Type != TreeViewNodeItemTypes.GlobalFunctionsScriptFolder) ||
            (dragData.Type == DragDataTypes.GlobalEventScript && packageExplorerNode.Type != TreeViewNodeItemTypes.GlobalEventsScriptFolder) ||
            (dragData.Type == DragDataTypes.RefreshedScript && packageExplorerNode.Type != TreeViewNodeItemTypes.RefreshedScriptFolder) ||
            (dragData.Type == DragDataTypes.ControlScript && packageExplorerNode.Type != TreeViewNodeItemTypes.ControlScriptFolder)
            )
        {
            return false;
        }
        if (dragData.Type == DragDataTypes.Data)
        {
            // Value1 identifies the dragged data item. When it cannot be found, none of the checks
            // below apply and the drop is allowed.
            var sourceDataItem = GetDataItem(dragData.Value1);
            if (sourceDataItem != null)
            {
                if (sourceDataItem == packageExplorerNode)
                {
                    return false;
                }
                if (packageExplorerNode.Type == TreeViewNodeItemTypes.Data)
                {
                    return false;
                }
                // Equal Data paths mean the target is already the source's parent, so the move
                // would be a no-op. Null is treated as empty on both sides, so an item already at
                // the root cannot be dropped on the root either.
                if ((packageExplorerNode.Data ?? string.Empty).Equals(sourceDataItem.Parent.Data ?? string.Empty))
                {
                    return false;
                }
            }
        }
        else if (dragData.Type == DragDataTypes.Variable)
        {
            // Variables follow the same three rules as data items: not onto itself, not onto a
            // variable node, and not onto its current parent.
            var sourceVariableItem = GetVariableItem(dragData.Value1);
            if (sourceVariableItem != null)
            {
                if (sourceVariableItem == packageExplorerNode)
                {
                    return false;
                }
                if (packageExplorerNode.Type == TreeViewNodeItemTypes.VariableNode)
                {
                    return false;
                }
                if ((packageExplorerNode.Data ?? string.Empty).Equals(sourceVariableItem.Parent.Data ?? string.Empty))
                {
                    return false;
                }
            }
        }
        else if (dragData.Type == DragDataTypes.TimerScript
                 || dragData.Type == DragDataTypes.ActivationScript
                 || dragData.Type == DragDataTypes.FunctionScript
                 || dragData.Type == DragDataTypes.GlobalEventScript
                 || dragData.Type == DragDataTypes.RefreshedScript
                 || dragData.Type == DragDataTypes.ControlScript
                 )
        {
            // Control scripts are looked up inside a screen, using Value2 as the screen name. All
            // other script kinds are found by Value1 alone.
            var sourceDataItem = dragData.Type == DragDataTypes.ControlScript
                ? GetControlScriptLeafInScreen(dragData.Value1, dragData.Value2)
                : GetScriptItem(dragData.Value1);
            if (sourceDataItem != null)
            {
                if (sourceDataItem == packageExplorerNode)
                {
                    return false;
                }
                // Script folders are compared by Name rather than Data. Any target whose name
                // equals the name of the source's current parent is refused.
                if ((packageExplorerNode.Name ?? string.Empty).Equals(sourceDataItem.Parent.Name ?? string.Empty))
                {
                    return false;
                }
                if (dragData.Type == DragDataTypes.ControlScript)
                {
                    // A control script may move only within the folder tree of its own screen. The
                    // screen name from Value2 must match the enclosing screen folder, ignoring
                    // case.
                    var screenFolder = GetControlScriptScreenFolder(packageExplorerNode);
                    var screenName = dragData.Value2;
                    if (screenFolder == null || screenName.IsNullOrEmpty() || !string.Equals(screenName, screenFolder.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
        }
        else if (dragData.Type == DragDataTypes.Resource)
        {
            // Normalises the resource path to forward slashes without a leading slash, then takes
            // its directory. For example, "/img\icons/a.png" becomes "img/icons/a.png", and its
            // directory is "img\icons" on Windows.
            var sourceDataItem = Path.GetDirectoryName(ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(dragData.Value1).Path?.Replace('\\', '/').TrimStart('/') ?? string.Empty);
            // A target whose Data equals that directory already holds the resource, so the drop is
            // refused.
            if ((packageExplorerNode.Data ?? string.Empty).Equals(sourceDataItem))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks a drop of a whole folder. It follows the same pattern as the item check, and adds
    /// guards against moving a folder into itself and against name clashes among the target's
    /// children.
    /// </summary>
    private bool CanDropFolderOnPackageExplorerTreeView(TreeView treeView, TreeViewItem treeViewItem, string data)
    {
        if (treeView == null || treeViewItem == null || data.IsNullOrEmpty())
        {
            return false;
        }

        var dragData = new DragData(data);
        var dataContext = treeViewItem?.DataContext;
        // Data and variable folders may go to their own folder or root types, and resource folders
        // to ResourceFolder or ResourceRoot. Each script kind goes only to its own script folder
        // type.
        if (!(dataContext is TreeViewNodeItem packageExplorerNode) ||
            (dragData.Type == DragDataTypes.DataFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.DataFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.DataRoot) ||
            (dragData.Type == DragDataTypes.VariableFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.VariableFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.VariableRoot) ||
            (dragData.Type == DragDataTypes.TimerScript && packageExplorerNode.Type != TreeViewNodeItemTypes.TimerScriptFolder) ||
            (dragData.Type == DragDataTypes.ActivationScript && packageExplorerNode.Type != TreeViewNodeItemTypes.ActivationScriptFolder) ||
            (dragData.Type == DragDataTypes.FunctionScript && packageExplorerNode.Type != TreeViewNodeItemTypes.GlobalFunctionsScriptFolder) ||
            (dragData.Type == DragDataTypes.GlobalEventScript && packageExplorerNode.Type != TreeViewNodeItemTypes.GlobalEventsScriptFolder) ||
            (dragData.Type == DragDataTypes.RefreshedScript && packageExplorerNode.Type != TreeViewNodeItemTypes.RefreshedScriptFolder) ||
            (dragData.Type == DragDataTypes.ControlScript && packageExplorerNode.Type != TreeViewNodeItemTypes.ControlScriptFolder) ||
            (dragData.Type == DragDataTypes.ResourceFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.ResourceFolder && packageExplorerNode.Type != TreeViewNodeItemTypes.ResourceRoot)
            )
        {
            return false;
        }

        // A target whose path starts with the dragged folder's path is the folder itself or lies
        // inside it; moving there would make the folder its own ancestor. The prefix must end at
        // a path separator.
        if (packageExplorerNode?.Data != null && (packageExplorerNode.Data == dragData.Value1 || packageExplorerNode.Data.StartsWith(dragData.Value1 + "/") || packageExplorerNode.Data.StartsWith(dragData.Value1 + "\\")))
        {
            return false;
        }

        TreeViewNodeItem sourceDataItem;
        if (dragData.Type == DragDataTypes.DataFolder || dragData.Type == DragDataTypes.VariableFolder)
        {
            sourceDataItem = dragData.Type == DragDataTypes.DataFolder
                ? GetDataFolderNode(dragData.Value1)
                : GetVariableFolderNode(dragData.Value1);
            if (sourceDataItem != null)
            {
                // Builds the path the folder would have after the move. For example, dropping
                // folder "b" (Data "a/b") on target "a" gives "a/b", which equals the current
                // path, so the drop is refused. A root target with null Data gives "/b", trimmed
                // to "b".
                var sourceFolder = (packageExplorerNode.Data + "/" + sourceDataItem.Name).TrimStart('/');
                if (sourceFolder == sourceDataItem.Data)
                {
                    return false;
                }

                // The target's child names and a false ShowErrorMessage flag are set in
                // ObjectContext for ValidateFolderName, so a clash with an existing child name
                // returns false without showing a message.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set("Names", packageExplorerNode.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray());
                    ObjectContext.Set("ShowErrorMessage", false);
                    if (!ValidateFolderName(sourceDataItem.Name))
                    {
                        return false;
                    }
                }
            }
        }
        else if (dragData.Type == DragDataTypes.TimerScript
                 || dragData.Type == DragDataTypes.ActivationScript
                 || dragData.Type == DragDataTypes.FunctionScript
                 || dragData.Type == DragDataTypes.GlobalEventScript
                 || dragData.Type == DragDataTypes.RefreshedScript
                 || dragData.Type == DragDataTypes.ControlScript
                 )
        {
            // Same lookup split as for script items: control script folders are found per screen
            // through Value2.
            sourceDataItem = dragData.Type == DragDataTypes.ControlScript
                ? GetControlScriptFolderInScreen(dragData.Value1, dragData.Value2)
                : GetScriptFolderNode(dragData.Value1);
            if (sourceDataItem != null)
            {
                if (sourceDataItem == packageExplorerNode)
                {
                    return false;
                }
                if ((packageExplorerNode.Name ?? string.Empty).Equals(sourceDataItem.Parent.Name ?? string.Empty))
                {
                    return false;
                }
                // The target's ancestors are checked for the dragged folder, which catches drops
                // into its own descendants, because script folders do not use path prefixes.
                for (var ancestor = packageExplorerNode.Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (ancestor == sourceDataItem)
                    {
                        return false;
                    }
                }
                if (dragData.Type == DragDataTypes.ControlScript)
                {
                    var screenFolder = GetControlScriptScreenFolder(packageExplorerNode);
                    var screenName = dragData.Value2;
                    // Besides requiring the same screen, this also refuses dragging the screen's
                    // own folder, which is recognised because its name equals the screen name.
                    if (screenFolder == null || screenName.IsNullOrEmpty() || !string.Equals(screenName, screenFolder.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(sourceDataItem.Name, screenName, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set("Names", packageExplorerNode.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray());
                    ObjectContext.Set("ShowErrorMessage", false);
                    if (!ValidateFolderName(sourceDataItem.Name))
                    {
                        return false;
                    }
                }
            }
        }
        else if (dragData.Type == DragDataTypes.ResourceFolder)
        {
            sourceDataItem = GetResourceFolderNode(dragData.Value1);
            if (sourceDataItem != null)
            {
                // Resource folder paths use backslashes, unlike data and variable folders.
                // Dropping folder "icons" (Data "img\icons") on target "img" gives "img\icons", so
                // the drop is refused.
                var sourceFolder = (packageExplorerNode.Data + "\\" + sourceDataItem.Name).TrimStart('\\');
                if (sourceFolder == sourceDataItem.Data)
                {
                    return false;
                }
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set("Names", packageExplorerNode.Children.Cast<TreeViewBaseItem>().Select(i => i.Name).ToArray());
                    ObjectContext.Set("ShowErrorMessage", false);
                    if (!ValidateFolderName(sourceDataItem.Name))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Checks dropping a control, where Value1 is the screen index and Value2 the control ID. The
    /// drop is allowed only within the designer's current screen. The ref flag is set to false
    /// whenever the target's object is the last child of its parent node.
    /// </summary>
    private bool CanDropControlOnPackageExplorerTreeView(TreeView treeView, TreeViewItem treeViewItem, string data, ref bool changeDropPositionFromBelowToOn)
    {
        if (treeView != null && treeViewItem != null && data.IsNotNullOrEmpty())
        {
            var dragData = new DragData(data);
            var screenIndex = Convert.ToInt32(dragData.Value1);
            var controlId = dragData.Value2;
            var parentTreeViewNode = treeViewItem?.DataContext as TreeViewNodeItem;
            var parentTreeViewLeaf = treeViewItem?.DataContext as TreeViewLeafItem;
            TreeViewNodeItem parentNode = null;

            // A group node is accepted when its screen is the dragged control's screen and is also
            // the current screen. The control ID is not compared here.
            if (parentTreeViewNode?.Object is ControlGroupInfo controlGroup)
            {
                if (parentTreeViewNode?.Parent.IsItemObjectLastChild(controlGroup) ?? false)
                {
                    changeDropPositionFromBelowToOn = false;
                }
                
                parentNode = parentTreeViewNode.GetParentScreenNode();
                if (parentNode != null)
                {
                    if (parentNode.Object is ScreenInfo screenInfo2)
                    {
                        if (GetScreenIndex(screenInfo2) == screenIndex)
                        {
                            if (screenIndex == ViewModel.CurrentScreenIndex)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else
            if (parentTreeViewLeaf?.Object is ControlInfo controlInfo)
            {
                // Target is a control leaf. Its parent node decides the last-child flag and,
                // through GetParentScreenNode, the owning screen.
                var leafParentNode = parentTreeViewLeaf?.Parent;
                if (leafParentNode.IsItemObjectLastChild(controlInfo))
                {
                    changeDropPositionFromBelowToOn = false;
                }
                    
                parentNode ??= leafParentNode.GetParentScreenNode();
                if (parentNode != null)
                {
                    if (parentNode.Object is ScreenInfo screenInfo)
                    {
                        // Besides requiring the same current screen, dropping a control onto its
                        // own leaf is refused by comparing IDs.
                        if (GetScreenIndex(screenInfo) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex && (controlInfo.ID != controlId))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            if (parentTreeViewLeaf?.Parent?.Object is ControlInfo controlInfo1)
            {
                // Target is a leaf under a control node, and it is treated like a drop onto that
                // control.
                var leafParentNode = parentTreeViewLeaf?.Parent;
                if (leafParentNode.IsItemObjectLastChild(controlInfo1))
                {
                    changeDropPositionFromBelowToOn = false;
                }
                
                parentNode ??= leafParentNode.GetParentScreenNode();
                if (parentNode != null)
                {
                    if (parentNode.Object is ScreenInfo screenInfo)
                    {
                        if (GetScreenIndex(screenInfo) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex && (controlInfo1.ID != controlId))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            if (parentTreeViewNode?.Object is ScreenInfo screenInfo1 && GetScreenIndex(screenInfo1) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex)
            {
                // A screen node is accepted when it is the drag's screen and the current screen.
                return true;
            }
            else
            if (parentTreeViewLeaf?.Parent?.Object is ScreenInfo screenInfo2)
            {
                // A leaf directly under a screen node is judged by that screen in the same way.
                if (GetScreenIndex(screenInfo2) == screenIndex && screenIndex == ViewModel.CurrentScreenIndex)
                {
                    return true;
                }
            }
        }

        // Reached when no branch accepts the target, or when an input is null or empty.
        return false;
    }

    /// <summary>
    /// Returns true when the target is a group or a control inside a component instance, and the
    /// dragged group on the current screen is itself a component instance; nesting one component
    /// instance inside another is not allowed.
    /// </summary>
    private bool IsComponentInstanceDropOnGroupBlocked(TreeViewItem treeViewItem, DragEventArgs e, string data)
    {
        bool targetIsGroupOrChildControl = false;
        if (treeViewItem?.Header is TreeViewNodeItem treeViewNodeItem && treeViewNodeItem.Object is ControlGroupInfo targetGroup && (Designer?.Model as ScreenInfo)?.GetComponentInstanceForGroup(targetGroup.ID) != null)
        {
            // Only On and BelowNode count as going into the component instance group. Dropping
            // above the group node does not block the drop.
            var dropPosition = GetDropPosition(treeViewItem, e);
            targetIsGroupOrChildControl = (dropPosition == DropPosition.On || dropPosition == DropPosition.BelowNode);
        }
        else if (treeViewItem?.Header is TreeViewLeafItem treeViewLeafItem && treeViewLeafItem.Object is ControlInfo targetControl)
        {
            // Only controls with a positive GroupNumber are looked up as members of a component
            // instance group.
            if (targetControl.GroupNumber > 0)
            {
                var targetScreen = Designer?.Model as ScreenInfo;
                if (targetScreen != null)
                {
                    targetIsGroupOrChildControl = targetScreen.GetComponentInstanceForGroup(targetControl.GroupNumber) != null;
                }
            }
        }

        if (!targetIsGroupOrChildControl)
        {
            return false;
        }
        var dragData = new DragData(data);
        // Here Value2 is read as the dragged group's number, and Value1 as its screen index.
        var groupNumber = Convert.ToInt32(dragData.Value2);
        var screenIndex = Convert.ToInt32(dragData.Value1);

        var screen = Designer?.Model as ScreenInfo;
        // The dragged group is looked up only when the designer shows the drag's screen. Otherwise
        // the drop is not blocked.
        if (screen != null && ViewModel.CurrentScreenIndex == screenIndex)
        {
            if (screen.Groups.Get(groupNumber)?.ComponentInstanceId != null)
            {
                return true;
            }
        }
        
        return false;
    }
}
