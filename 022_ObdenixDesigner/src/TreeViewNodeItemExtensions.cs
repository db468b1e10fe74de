/*
 * Extension methods that edit and read a designer tree of screens, nested control groups, controls
 * and script folders. Positional edits take a screen node, a group ID (below 1 means the screen
 * itself) and an index into that container's children. Lookups and dumps go through Items, Flatten
 * and RunOnEach, which walk the tree depth-first with each parent before its children. Script
 * leaves are filed under folder nodes that EnsurePathFolders creates on demand from a
 * slash-separated path. The Dump methods render the hierarchy as indented or flat text.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obdenix.Designer;

internal static class TreeViewNodeItemExtensions
{
    public static void AddLeafSorted(this TreeViewNodeItem node, TreeViewLeafItem item)
    {
        // The index counts every child, nodes included, and stops at the first leaf whose name
        // sorts after the new one. With children [Folder, "b", "d"], inserting "c" gives i=1 after
        // Folder, 2 after "b", then stops at "d" and inserts at 2. A leaf whose name equals an
        // existing one goes after it.
        var i = 0;
        foreach (var child in node.Children)
        {
            if (child is TreeViewLeafItem leaf && string.Compare(leaf.Name, item.Name, StringComparison.InvariantCulture) > 0)
            {
                break;
            }
            i++;
        }

        node.Children.Insert(i, item);
    }

    public static void AddNodeSorted(this TreeViewNodeItem node, TreeViewNodeItem item)
    {
        // Only node children advance i, so the result is the count of nodes that sort at or before
        // the new name, and leaves do not count toward the insert position.
        var i = 0;
        foreach (var child in node.Children)
        {
            if (child is TreeViewNodeItem nodeItem)
            {
                if (string.Compare(nodeItem.Name, item.Name, StringComparison.InvariantCulture) > 0)
                {
                    break;
                }
                i++;
            }
        }

        node.Children.Insert(i, item);
    }

    public static void AddControlAt(this TreeViewNodeItem screenNode, int groupID, int groupIndex, TreeViewLeafItem item)
    {
        // Nothing is added when the target is not a screen or the item is null.
        if (screenNode.IsScreen() && item != null)
        {
            // A group ID below 1 puts the control directly under the screen.
            if (groupID < 1)
            {
                var count = screenNode.Children.Count;

                // An index past the end, or an empty container, appends. A negative index inserts
                // at the front. With 3 children, index 5 appends and index -2 inserts at 0.
                if (count == 0 || groupIndex >= count)
                {
                    screenNode.Children.Add(item);
                }
                else if (groupIndex < 0)
                {
                    screenNode.Children.Insert(0, item);
                }
                else
                {
                    screenNode.Children.Insert(groupIndex, item);
                }
            }
            else
            {
                // Only the first descendant group with a matching ID receives the item. If none
                // matches, the item is not added anywhere.
                foreach (var node in screenNode.GetNodeDescendants())
                {
                    if (node.IsGroup(out ControlGroupInfo group) && group.ID == groupID)
                    {
                        var count = node.Children.Count;

                        if (count == 0 || groupIndex >= count)
                        {
                            node.Children.Add(item);
                        }
                        else if (groupIndex < 0)
                        {
                            node.Children.Insert(0, item);
                        }
                        else
                        {
                            node.Children.Insert(groupIndex, item);
                        }

                        break;
                    }
                }
            }
        }
    }

    public static void RemoveControlAt(this TreeViewNodeItem screenNode, int groupID, int groupIndex)
    {
        if (screenNode.IsScreen())
        {
            if (groupID < 1)
            {
                // The index goes straight to RemoveAt with no range check, and the container is
                // chosen the same way as in AddControlAt.
                screenNode.Children.RemoveAt(groupIndex);
            }
            else
            {
                foreach (var node in screenNode.GetNodeDescendants())
                {
                    if (node.IsGroup(out ControlGroupInfo group) && group.ID == groupID)
                    {
                        node.Children.RemoveAt(groupIndex);

                        break;
                    }
                }
            }
        }
    }

    public static void AddGroupAt(this TreeViewNodeItem screenNode, int parentGroupID, int parentGroupIndex, TreeViewNodeItem groupNode)
    {
        // The node being inserted must itself be a group, and the target must be a screen.
        if (screenNode.IsScreen() && groupNode != null && groupNode.IsGroup())
        {
            if (parentGroupID < 1)
            {
                // Parent is set before insertion so the new group points back to the container it
                // joins.
                groupNode.Parent = screenNode;

                // Unlike AddControlAt, a negative index appends here instead of inserting at the
                // front.
                if (parentGroupIndex < 0 || parentGroupIndex >= screenNode.Children.Count)
                {
                    screenNode.Children.Add(groupNode);
                }
                else
                {
                    screenNode.Children.Insert(parentGroupIndex, groupNode);
                }
            }
            else
            {
                // The loop has no break, so every descendant group with the given ID receives the
                // node and becomes its Parent in turn.
                foreach (var node in screenNode.GetNodeDescendants())
                {
                    if (node.IsGroup(out ControlGroupInfo group) && group.ID == parentGroupID)
                    {
                        groupNode.Parent = node;

                        if (parentGroupIndex < 0 || parentGroupIndex >= node.Children.Count)
                        {
                            node.Children.Add(groupNode);
                        }
                        else
                        {
                            node.Children.Insert(parentGroupIndex, groupNode);
                        }
                    }
                }
            }
        }
    }

    public static void RemoveControlGroupAt(this TreeViewNodeItem screenNode, int parentGroupID, int parentGroupIndex)
    {
        if (screenNode.IsScreen())
        {
            if (parentGroupID < 1)
            {
                // Mirrors RemoveControlAt: the screen's own children are used for parent IDs below
                // 1, and there is no range check.
                screenNode.Children.RemoveAt(parentGroupIndex);
            }
            else
            {
                foreach (var node in screenNode.GetNodeDescendants())
                {
                    if (node.IsGroup(out ControlGroupInfo group) && group.ID == parentGroupID)
                    {
                        node.Children.RemoveAt(parentGroupIndex);

                        break;
                    }
                }
            }
        }
    }

    public static IEnumerable<TreeViewBaseItem> Items(this TreeViewNodeItem node)
    {
        // A null node yields an empty sequence, and children that are not TreeViewBaseItem are
        // skipped.
        return node?.Children.Where(child => child is TreeViewBaseItem).Cast<TreeViewBaseItem>() ?? [];
    }

    public static TreeViewBaseItem First(this TreeViewNodeItem node)
    {
        // Returns null for a null node, an empty child list, or a first child that is not a
        // TreeViewBaseItem.
        return node?.Children.FirstOrDefault() as TreeViewBaseItem;
    }

    public static TreeViewBaseItem Last(this TreeViewNodeItem node)
    {
        return node?.Children.LastOrDefault() as TreeViewBaseItem;
    }

    public static bool IsItemObjectLastChild(this TreeViewNodeItem node, object obj)
    {
        var last = Last(node);

        // Uses reference comparison on object, so a null obj or a last child without an Object
        // always gives false.
        return last != null && last.Object != null && last.Object == obj;
    }

    public static TreeViewNodeItem GetGroupNode(this TreeViewNodeItem node, int id)
    {
        // && binds tighter than ||, so ID 0 matches the first screen node and any other ID matches
        // the first group with that ID. Flatten with groups only yields this node first when it is
        // a screen or group, then nested groups in pre-order.
        return node?.Flatten(true, false).FirstOrDefault(item => id == 0 && item.IsScreen() || item.IsGroup(out ControlGroupInfo group) && group.ID == id) as TreeViewNodeItem;
    }

    public static IEnumerable<TreeViewBaseItem> Flatten(this TreeViewNodeItem node, bool includeGroups = true, bool includeControls = true)
    {
        // With both flags off, nothing is yielded.
        if (node != null && (includeGroups || includeControls))
        {
            // Include ourself
            if (includeGroups && (node.IsGroup() || node.IsScreen()))
            {
                // The start node is yielded only if it is a group or screen, so a screen appears
                // at most once, at the top.
                yield return node;
            }
            foreach (var item in node.Items())
            {
                if (includeControls && item.IsControl())
                {
                    yield return item;
                }
                // Nested groups recurse with both flags on and are then filtered. The recursive
                // call yields the group node itself first, so a group is emitted just before its
                // own contents.
                if (item.IsGroup(out TreeViewNodeItem childNode, out _))
                {
                    foreach (var childItem in childNode.Flatten())
                    {
                        if ((includeGroups && childItem.IsGroup()) || (includeControls && childItem.IsControl()))
                        {
                            yield return childItem;
                        }
                    }
                }
            }
        }
    }

    public static IList<TreeViewBaseItem> FlattenControlsForClipboardRepresentation(this TreeViewNodeItem node)
    {
        // Each control and each group's recursive result is inserted at the front, which reverses
        // the pre-order. Children [A, G{B, C}, D] give [A], then [C, B, A], then [D, C, B, A].
        var flatControls = new List<TreeViewBaseItem>();

        if (node != null)
        {
            foreach (var childItem in node.Items())
            {
                if (childItem.IsControl(out ControlInfo _))
                {
                    // Add the item to the front
                    flatControls.Insert(0, childItem);
                }

                if (childItem.IsGroup(out TreeViewNodeItem childNode, out _))
                {
                    // Solve the child one and add it also to the front
                    flatControls.InsertRange(0, childNode.FlattenControlsForClipboardRepresentation());
                }
            }
        }
        return flatControls;
    }

    public static void RunOnEach(this TreeViewNodeItem node, Action<int, TreeViewBaseItem> operation)
    {
        if (node != null && operation != null)
        {
            // Start with node
            operation(-1, node);

            // Now all childs
            var level = 0;

            // The root is reported at level -1, its direct children at 0, grandchildren at 1, and
            // so on.
            RunOnEach(node, level, operation);
        }
    }

    /// <summary>
    /// level is incremented only for the recursive call and restored afterwards, so later siblings
    /// are reported at the same level as earlier ones.
    /// </summary>
    private static void RunOnEach(this TreeViewNodeItem node, int level, Action<int, TreeViewBaseItem> operation)
    {
        foreach (var item in node.Items())
        {
            // Give this to the caller
            operation(level, item);

            if (item.IsGroup(out TreeViewNodeItem childNode, out _))
            {
                // In a subgroup, next level down
                childNode.RunOnEach(++level, operation);

                // and back up one level for any possible sibling
                level--;
            }
        }
    }

    public static bool TryGetControlOrGroup(this TreeViewNodeItem node, int groupID, int indexInGroup, out ControlInfo control, out ControlGroupInfo group)
    {
        // A negative index or a null node skips the search and returns false with both outputs
        // null.
        if (node is not null && indexInGroup > -1)
        {
            // The item might be in a sub group, so get that group
            var groupNode = groupID == 0 ? node : node.GetGroupNode(groupID);

            if (groupNode != null)
            {
                // Now run through the siblings
                var i = 0;

                // The index counts every item in the container. If the item at that index is
                // neither a control nor a group, the loop runs on without another match and the
                // method returns false.
                foreach (var item in groupNode.Items())
                {
                    if (i == indexInGroup)
                    {
                        if (item.IsControl(out ControlInfo controlItem))
                        {
                            control = controlItem;
                            group = null;
                            return true;
                        }
                        else if (item.IsGroup(out ControlGroupInfo groupItem))
                        {
                            control = null;
                            group = groupItem;
                            return true;
                        }
                    }
                    i++;
                }
            }
        }

        control = null;
        group = null;
        return false;

    }

    public static int CalculateGroupIndexForControl(this TreeViewNodeItem node, ControlInfo control)
    {
        if (node != null && control != null)
        {
            // The item might be in a sub group, so get that group
            var groupNode = control.GroupNumber == 0 ? node : node.GetGroupNode(control.GroupNumber);

            if (groupNode != null)
            {
                // Now run through the siblings
                var i = 0;

                foreach (var item in groupNode.Items())
                {
                    if (item.IsControl(control))
                    {
                        return i;
                    }
                    i++;
                }
            }
        }
        return -1;
    }

    public static int CalculateGroupIndexForGroupNode(this TreeViewNodeItem groupNode, int groupID)
    {
        if (groupNode != null)
        {
            // Sanity check: this node must be a group
            if (!groupNode.IsGroup() || groupID < 1)
            {
                return -1;
            }

            var i = 0;

            // Now find the index of the group in the parent node
            foreach (var item in groupNode.Parent.Items())
            {
                if (item.IsGroup(groupID))
                {
                    return i;
                }
                i++;
            }
        }
        return -1;
    }

    public static int CalculateGroupIndexForGroup(this TreeViewNodeItem node, int groupID)
    {
        if (node != null)
        {
            // The item might be in a sub group, so get that group
            var groupNode = node.GetGroupNode(groupID);

            // ID 0 resolves to the screen, which CalculateGroupIndexForGroupNode rejects. An ID
            // that is not found gives null, which also yields -1.
            return CalculateGroupIndexForGroupNode(groupNode, groupID);
        }
        return -1;
    }

    public static int CalculateControlIndexForSurface(this TreeViewNodeItem node, ControlInfo control)
    {
        // Both surface index methods forward to the RootInfo held in the node's Object and return
        // -1 when the node is null or holds something else.
        return (node?.Object as RootInfo)?.CalculateControlIndexForSurface(control) ?? -1;
    }

    public static int CalculateControlIndexInGroupForSurface(this TreeViewNodeItem node, int groupID, bool firstIndex)
    {
        return (node?.Object as RootInfo)?.CalculateControlIndexInGroupForSurface(groupID, firstIndex) ?? -1;
    }

    /// <summary>
    /// Ensure that the folder structure for the given path exists under the baseNode.
    /// </summary>
    private static TreeViewNodeItem EnsurePathFolders(TreeViewNodeItem baseNode, string path, TreeViewNodeItemTypes type)
    {
        if (string.IsNullOrEmpty(path))
        {
            return baseNode;
        }

        // Leading and trailing slashes and empty segments are dropped, so "/a//b/" gives [a, b].
        var parts = path.Trim('/').Split(['/'], StringSplitOptions.RemoveEmptyEntries);
        var current = baseNode;
        // Each folder's Data is the slash-joined path from the base node's Data. With base Data
        // "Scripts", path "a/b" creates Data "Scripts/a" and then "Scripts/a/b".
        var currentData = baseNode.Data ?? string.Empty;

        foreach (var part in parts)
        {
            currentData = string.IsNullOrEmpty(currentData) ? part : currentData + "/" + part;

            // Folder names match without regard to case, and only node children are considered, so
            // a leaf with the same name does not block a new folder.
            var existing = current.Children
                .OfType<TreeViewNodeItem>()
                .FirstOrDefault(n => string.Equals(n.Name, part, StringComparison.OrdinalIgnoreCase));

            if (existing == null)
            {
                existing = new TreeViewNodeItem(part, type, currentData)
                {
                    Parent = current,
                    ToolTip = part
                };

                current.Children.Add(existing);
            }
            else if (string.IsNullOrEmpty(existing.Data))
            {
                existing.Data = currentData;
            }

            current = existing;
        }

        return current;
    }


    public static void AddScriptToNode(this TreeViewNodeItem baseNode, string path, string name, TreeViewLeafItemTypes type, TreeViewNodeItemTypes nodeType, (object Parent, ScriptInfo Script) tuple)
    {
        // An empty path returns the base node itself, so the leaf goes directly under it.
        var node = EnsurePathFolders(baseNode, path, nodeType);

        // A folder whose Parent is the base node but which is missing from its children is
        // attached there before the leaf is added.
        if (!baseNode.Children.Contains(node) && node.Parent == baseNode)
        {
            baseNode.Children.Add(node);
        }
        
        // The leaf uses the name as both its Name and Data, and carries the tuple as its Object.
        // It is appended without sorting or any duplicate check.
        var leaf = new TreeViewLeafItem(name, type, name)
        {
            Parent = node,
            Object = tuple,
        };

        node.Children.Add(leaf);
    }
    

    /// <summary>
    /// Same as the overload above, with the tuple also carrying the screen.
    /// </summary>
    public static void AddScriptToNode(this TreeViewNodeItem baseNode, string path, string name, TreeViewLeafItemTypes type, TreeViewNodeItemTypes nodeType, (ScreenInfo Surface, object Parent, ScriptInfo Script) tuple)
    {
        var node = EnsurePathFolders(baseNode, path, nodeType);

        if (!baseNode.Children.Contains(node) && node.Parent == baseNode)
        {
            baseNode.Children.Add(node);
        }

        var leaf = new TreeViewLeafItem(name, type, name)
        {
            Parent = node,
            Object = tuple,
        };

        node.Children.Add(leaf);
    }

    /// <summary>
    /// The drag payload of a group node, "screenIndex|groupID": the index of the screen the group
    /// is on and the group's ID, as the group drop reads them.
    /// </summary>
    public static string GetPathIndices(this TreeViewNodeItem node)
    {
        var screen = node?.GetParentScreenNode()?.Object as ScreenInfo;
        // screenIndex is -1 when the node has no parent screen holding a ScreenInfo. groupID is 0
        // when the node does not hold a ControlGroupInfo. A group with ID 5 on the third screen
        // gives "2|5".
        int screenIndex = screen != null ? ObdenixProject.Package.Screens.IndexOf(screen) : -1;
        int groupID = (node?.Object as ControlGroupInfo)?.ID ?? 0;
        return $"{screenIndex}|{groupID}";
    }

    public static string GetFullPathFromNode(this TreeViewNodeItem node, TreeViewNodeItem stopAt = null)
    {
        var parts = new List<string>();
        var current = node;

        // Go up until root or until stopAt is reached
        while (current != null && current != stopAt)
        {
            // Nodes with empty names are skipped, and stopAt itself is excluded. The chain
            // "Scripts" → "a" → "x" gives "/Scripts/a/x". With no named nodes the result is "/".
            if (!string.IsNullOrEmpty(current.Name))
            {
                parts.Insert(0, current.Name); // insert at front → keeps correct order
            }
            current = current.Parent;
        }

        return "/" + string.Join("/", parts);
    }

    public static TreeViewNodeItem GetScriptRootForType(this ScriptInfo script)
    {
        // The first matching type test wins, so the order matters if any of these script types
        // derives from another. A null or unlisted script returns null.
        if (script is TimerScriptInfo)
        {
            return MainWindow.Current.GetTimerScriptRoot();
        }
        else if (script is ActivationScriptInfo)
        {
            return MainWindow.Current.GetActivationScriptRoot();
        }
        else if (script is FunctionScriptInfo)
        {
            return MainWindow.Current.GetGlobalFunctionsScriptRoot();
        }
        else if (script is GlobalEventScriptInfo)
        {
            return MainWindow.Current.GetGlobalEventsScriptRoot();
        }
        else if (script is DataEventScriptInfo)
        {
            return MainWindow.Current.GetRefreshedScriptRoot();
        }
        else if (script is ControlEventScriptInfo)
        {
            return MainWindow.Current.GetControlScriptRoot();
        }
        else
        {
            return null;
        }
    }

    public static string DumpGroupControlHierarchy(this TreeViewNodeItem node, string title = "Root")
    {
        var builder = new StringBuilder();

        node.RunOnEach((level, item) =>
        {
            // The level -1 call is the root, which prints only the title.
            if (level == -1)
            {
                // Start
                builder.AppendLine(title);
                return;
            }

            // Levels are shifted by one so direct children are indented two spaces, with two more
            // for each nesting level. Items that are neither groups nor controls are not printed.
            level++;

            if (item.IsGroup(out ControlGroupInfo group))
            {
                builder.Append(string.Empty.PadLeft(level * 2)).AppendLine($"{group.Name} ({group.ID}, {group.ParentID})");
                return;
            }
            else if (item.IsControl(out ControlInfo control))
            {
                builder.Append(string.Empty.PadLeft(level * 2)).AppendLine($"{control.GetDisplayName(true, false, true)} ({control.GroupNumber})");
                return;
            }
        });

        return builder.ToString();
    }

    /// <summary>
    /// This flattens the item hierarchy as is, without calculating any additional metadata.
    /// </summary>
    public static string DumpGroupControlHierarchyFlat(this TreeViewNodeItem node, bool includeGroups = true, bool includeControls = true, bool showControlID = false, string prefixString = null)
    {
        // This dumps the output in the same way as our normal item collecting one does
        var builder = new StringBuilder();

        if (prefixString == null)
        {
            prefixString = string.Empty;
        }

        foreach (var item in node.Flatten(includeGroups: includeGroups, includeControls: includeControls))
        {
            builder.Append(prefixString);

            // An item without an Object, or any screen, prints as "Group0".
            if (item.Object == null || item.IsScreen())
            {
                builder.AppendLine("Group0");
                continue;
            }
            else if (item.IsGroup(out ControlGroupInfo group))
            {
                builder.AppendLine($"{group.Name} ({group.ID}, {group.ParentID})");
                continue;
            }
            else if (item.IsControl(out ControlInfo control))
            {
                // Control lines read "Name (GroupNumber)", or "Name (GroupNumber, ID)" when
                // showControlID is set.
                builder.Append($"{control.GetDisplayName(true, false, true)} ({control.GroupNumber}");
                if (showControlID)
                {
                    builder.AppendLine($", {control.ID})");
                }
                else
                {
                    builder.AppendLine(")");
                }
                continue;
            }
        }
        return builder.ToString();
    }

    public static string DumpGroupsOnly(this TreeViewNodeItem node)
    {
        var builder = new StringBuilder();

        // Lists only the IDs of groups, including the start node if it is a group, in pre-order.
        foreach (var item in node.Flatten(includeGroups: true, includeControls: false))
        {
            if (item.IsGroup(out ControlGroupInfo group))
            {
                builder.AppendLine($"Group #{group.ID}");
            }
        }
        return builder.ToString();
    }

    public static string DumpControlsOnly(this TreeViewNodeItem node)
    {
        var builder = new StringBuilder();

        // Lists control display names in the same pre-order Flatten uses, one per line.
        foreach (var item in node.Flatten(includeGroups: false, includeControls: true))
        {
            if (item.IsControl(out ControlInfo control))
            {
                builder.AppendLine(control.GetDisplayName(true, false, true));
            }
        }
        return builder.ToString();
    }
}
