/*
 * Extension methods that walk the designer tree of node and leaf items. They clear highlights,
 * enumerate descendants filtered by node or leaf type, climb parents to the enclosing screen, and
 * normalise resource folder paths. Nearly all queries are recursive depth-first iterators built
 * with yield, so they run only when enumerated and read Children as it is at that time. Most of
 * them give an empty sequence for a null node instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

using Obdenix.Designer.Core;

namespace Obdenix.Designer;

internal static class TreeViewItemExtensions
{
    public static void Unhighlight(this TreeViewBaseItem item)
    {
        // Returns here for a null item, and also for a child that is not a TreeViewBaseItem,
        // because the cast below passes null.
        if (item == null)
        {
            return;
        }

        // Selection is cleared only on items that were highlighted, so a plain selection with no
        // highlight is kept.
        if (item.IsHighlighted)
        {
            item.IsSelected = false;
            item.IsHighlighted = false;
        }

        // Recursion continues whether or not this item was highlighted, so highlighted items deep
        // under an unhighlighted parent are still cleared.
        if (item is TreeViewNodeItem n)
        {
            foreach (var c in n.Children)
            {
                (c as TreeViewBaseItem).Unhighlight();
            }
        }
    }

    public static void IterateSubNodes(this TreeViewNodeItem node, System.Action<TreeViewNodeItem, int> action)
    {
        // Direct children are reported at level 1; for root → A → B the calls are action(A, 1)
        // then action(B, 2).
        node.IterateSubNodes(action, 1);
    }

    public static void IterateSubNodes(this TreeViewNodeItem node, System.Action<TreeViewNodeItem, int> action, int level)
    {
        if (node == null || action == null)
        {
            return;
        }

        foreach (var c in node.Children)
        {
            // Only node children are visited, pre-order, and leaves are skipped; the start node
            // itself is never passed to action.
            if (c is TreeViewNodeItem childNode)
            {
                action(childNode, level);
                childNode.IterateSubNodes(action, level + 1);
            }
        }
    }

    public static IEnumerable<TreeViewNodeItem> GetQueryNodes(this TreeViewNodeItem node)
    {
        // Unlike the neighbouring queries, this gives null rather than an empty sequence when node
        // is null.
        return node?.GetNodeDescendants().Where(n => n.Type == TreeViewNodeItemTypes.QueryNode);
    }

    public static IEnumerable<TreeViewBaseItem> GetDataItems(this TreeViewNodeItem node)
    {
        return node?.GetSpecialItems(TreeViewNodeItemTypes.Data, TreeViewLeafItemTypes.Data) ?? Enumerable.Empty<TreeViewBaseItem>();
    }

    public static IEnumerable<TreeViewBaseItem> GetVariableItems(this TreeViewNodeItem node)
    {
        return node?.GetSpecialItems(TreeViewNodeItemTypes.VariableNode, TreeViewLeafItemTypes.Variable) ?? Enumerable.Empty<TreeViewBaseItem>();
    }

    public static IEnumerable<TreeViewBaseItem> GetHubflowItems(this TreeViewNodeItem node)
    {
        return node?.GetSpecialItems(TreeViewNodeItemTypes.HubflowRoot, TreeViewLeafItemTypes.Hubflow) ?? Enumerable.Empty<TreeViewBaseItem>();
    }

    public static IEnumerable<TreeViewLeafItem> GetScriptItems(this TreeViewNodeItem node)
    {
        // Leaves of any of these six script kinds are returned together, in tree order rather than
        // grouped by kind.
        var types = new[]
        {
            TreeViewLeafItemTypes.RefreshedScript,
            TreeViewLeafItemTypes.TimerScript,
            TreeViewLeafItemTypes.FunctionScript,
            TreeViewLeafItemTypes.GlobalEventScript,
            TreeViewLeafItemTypes.ControlScript,
            TreeViewLeafItemTypes.ActivationScript,
        };

        return node?.GetSpecialItems(types) ?? Enumerable.Empty<TreeViewLeafItem>();
    }

    public static IEnumerable<TreeViewLeafItem> GetGlobalFunctionItems(this TreeViewNodeItem node)
    {
        return node?.GetSpecialItems(TreeViewLeafItemTypes.FunctionScript) ?? Enumerable.Empty<TreeViewLeafItem>();
    }

    public static IEnumerable<TreeViewLeafItem> GetResourceItems(this TreeViewNodeItem node)
    {
        return node?.GetSpecialItems(TreeViewLeafItemTypes.Resource) ?? Enumerable.Empty<TreeViewLeafItem>();
    }

    /// <summary>
    /// Returns matching leaves from the whole subtree, recursing through every child node; nodes
    /// themselves are never returned.
    /// </summary>
    public static IEnumerable<TreeViewLeafItem> GetSpecialItems(this TreeViewNodeItem node, TreeViewLeafItemTypes type)
    {
        if (node == null)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                if (leaf.Type == type)
                {
                    yield return leaf;
                }
            }
            else if (c is TreeViewNodeItem childNode)
            {
                foreach (var item in childNode.GetSpecialItems(type))
                {
                    yield return item;
                }
            }
        }
    }

    public static IEnumerable<TreeViewLeafItem> GetSpecialItems(this TreeViewNodeItem node, params TreeViewLeafItemTypes[] types)
    {
        if (node == null || types == null)
        {
            yield break;
        }

        // An empty type list yields nothing rather than every leaf.
        if (types.Length == 0)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                // Contains does a linear scan of the small types array for each leaf.
                if (types.Contains(leaf.Type))
                {
                    yield return leaf;
                }
            }
            else if (c is TreeViewNodeItem childNode)
            {
                foreach (var item in childNode.GetSpecialItems(types))
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// Returns both nodes of nodeType and leaves of leafType anywhere below, the start node
    /// included, each node coming before its contents.
    /// </summary>
    public static IEnumerable<TreeViewBaseItem> GetSpecialItems(this TreeViewNodeItem node, TreeViewNodeItemTypes nodeType, TreeViewLeafItemTypes leafType)
    {
        if (node == null)
        {
            yield break;
        }

        // The start node is tested too, so calling this on a Data node returns that node first.
        if (node.Type == nodeType)
        {
            yield return node;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                if (leaf.Type == leafType)
                {
                    yield return leaf;
                }
            }
            else if (c is TreeViewNodeItem childNode)
            {
                foreach (var item in childNode.GetSpecialItems(nodeType, leafType))
                {
                    yield return item;
                }
            }
        }
    }

    public static IEnumerable<TreeViewNodeItem> GetGroupNodes(this TreeViewNodeItem node)
    {
        // Only Screen and ControlGroup nodes have their groups listed; other types and null yield
        // nothing.
        if (node is not ({ Type: TreeViewNodeItemTypes.Screen } or { Type: TreeViewNodeItemTypes.ControlGroup }))
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewNodeItem nodeItem)
            {
                // ControlGroup nodes are left out of the results, but their descendants are still
                // walked below, so nodes nested inside a group are still returned.
                if (nodeItem.Type != TreeViewNodeItemTypes.ControlGroup)
                {
                    yield return nodeItem;
                }

                foreach (var d in nodeItem.GetNodeDescendants())
                {
                    if (d.Type != TreeViewNodeItemTypes.ControlGroup)
                    {
                        yield return d;
                    }
                }
            }
        }
    }

    public static IEnumerable<TreeViewNodeItem> GetNodeDescendants(this TreeViewNodeItem node)
    {
        if (node == null)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewNodeItem nodeItem)
            {
                yield return nodeItem;

                foreach (var d in nodeItem.GetNodeDescendants())
                {
                    yield return d;
                }
            }
        }
    }

    /// <summary>
    /// The item itself is excluded; parents are returned nearest first up to the top-level node.
    /// </summary>
    public static IEnumerable<TreeViewNodeItem> GetAncestors(this TreeViewBaseItem node)
    {
        var current = node.Parent;
        while (current != null)
        {
            yield return current;
            current = current.Parent;
        }
    }

    public static IEnumerable<TreeViewLeafItem> GetLeafDescendants(this TreeViewNodeItem node)
    {
        if (node == null)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                yield return leaf;
            }
            else if (c is TreeViewNodeItem childNode)
            {
                foreach (var d in childNode.GetLeafDescendants())
                {
                    yield return d;
                }
            }
        }
    }

    /// <summary>
    /// Pre-order over every item: each node is returned before its own subtree and leaves come
    /// where they stand.
    /// </summary>
    public static IEnumerable<TreeViewBaseItem> GetDescendants(this TreeViewNodeItem node)
    {
        if (node == null)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                yield return leaf;
            }
            else if (c is TreeViewRootNodeItem nodeItemRoot)
            {
                yield return nodeItemRoot;

                foreach (var d in nodeItemRoot.GetDescendants())
                {
                    yield return d;
                }
            }
            else if (c is TreeViewNodeItem nodeItem)
            {
                yield return nodeItem;

                foreach (var d in nodeItem.GetDescendants())
                {
                    yield return d;
                }
            }
        }
    }

    /// <summary>
    /// Post-order for nodes: each node is returned after all of its descendants, while leaves still
    /// come in place.
    /// </summary>
    public static IEnumerable<TreeViewBaseItem> GetDescendantsWithChildrenFirst(this TreeViewNodeItem node)
    {
        if (node == null)
        {
            yield break;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewLeafItem leaf)
            {
                yield return leaf;
            }
            else if (c is TreeViewNodeItem nodeItem)
            {
                foreach (var d in nodeItem.GetDescendantsWithChildrenFirst())
                {
                    yield return d;
                }

                yield return nodeItem;
            }
        }
    }

    public static IEnumerable<TreeViewNodeItem> GetDataFolderNodes(this TreeViewNodeItem node)
    {
        return node?.GetSpecialNodes(TreeViewNodeItemTypes.DataFolder) ?? Enumerable.Empty<TreeViewNodeItem>();
    }

    public static IEnumerable<TreeViewNodeItem> GetVariableFolderNodes(this TreeViewNodeItem node)
    {
        return node?.GetSpecialNodes(TreeViewNodeItemTypes.VariableFolder) ?? Enumerable.Empty<TreeViewNodeItem>();
    }

    public static IEnumerable<TreeViewNodeItem> GetScreenNodes(this TreeViewNodeItem node)
    {
        return node?.GetSpecialNodes(TreeViewNodeItemTypes.Screen) ?? Enumerable.Empty<TreeViewNodeItem>();
    }

    public static IEnumerable<TreeViewNodeItem> GetResourceFolderNodes(this TreeViewNodeItem node)
    {
        return node?.GetSpecialNodes(TreeViewNodeItemTypes.ResourceFolder) ?? Enumerable.Empty<TreeViewNodeItem>();
    }

    public static IEnumerable<TreeViewNodeItem> GetScriptFolderNodes(this TreeViewNodeItem node)
    {
        if (node == null)
        {
            return Enumerable.Empty<TreeViewNodeItem>();
        }

        // Built eagerly into a list, ordered by folder kind and then tree order within each kind,
        // so the result does not follow tree order overall; it takes six full passes over the
        // tree.
        var ret = new List<TreeViewNodeItem>();
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.TimerScriptFolder));
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.ActivationScriptFolder));
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.GlobalFunctionsScriptFolder));
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.GlobalEventsScriptFolder));
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.RefreshedScriptFolder));
        ret.AddRange(node.GetSpecialNodes(TreeViewNodeItemTypes.ControlScriptFolder));
        return ret;
    }

    /// <summary>
    /// Includes the start node when it matches, and keeps searching inside matching nodes, so
    /// nested nodes of the same type are returned as well.
    /// </summary>
    public static IEnumerable<TreeViewNodeItem> GetSpecialNodes(this TreeViewNodeItem node, TreeViewNodeItemTypes type)
    {
        if (node == null)
        {
            yield break;
        }

        if (node.Type == type)
        {
            yield return node;
        }

        foreach (var c in node.Children)
        {
            if (c is TreeViewNodeItem n)
            {
                foreach (var d in n.GetSpecialNodes(type))
                {
                    yield return d;
                }
            }
        }
    }

    public static TreeViewNodeItem GetParentScreenNode(this TreeViewBaseItem item)
    {
        // Sends the item to the leaf or node overload by its concrete class; any other item gives
        // null.
        if (item is TreeViewLeafItem leaf)
        {
            return leaf.GetParentScreenNode();
        }

        if (item is TreeViewNodeItem node)
        {
            return node.GetParentScreenNode();
        }

        return null;
    }

    public static TreeViewNodeItem GetParentScreenNode(this TreeViewLeafItem leaf)
    {
        if (leaf == null)
        {
            return null;
        }

        // Starts from the leaf's parent node; a leaf with no parent gets null from the node
        // overload.
        return leaf.Parent.GetParentScreenNode();
    }

    public static TreeViewNodeItem GetParentScreenNode(this TreeViewNodeItem node)
    {
        if (node != null)
        {
            // A Screen node is its own screen; otherwise the nearest Screen ancestor is returned,
            // and Template nodes are passed over.
            if (node.Type == TreeViewNodeItemTypes.Screen)
            {
                return node;
            }

            for (var p = node.Parent; p != null; p = p.Parent)
            {
                if (p.Type == TreeViewNodeItemTypes.Screen)
                {
                    return p;
                }
            }
        }

        return null;
    }

    public static string GetResourcePath(this TreeViewNodeItem node)
    {
        // Only resource root and folder nodes have a path; every other node type, and null, gives
        // an empty string.
        if (node == null || node.Type != TreeViewNodeItemTypes.ResourceRoot && node.Type != TreeViewNodeItemTypes.ResourceFolder)
        {
            return string.Empty;
        }

        // Backslashes become forward slashes and leading slashes are removed, so "\\Images\\Icons"
        // becomes "Images/Icons"; null Data gives an empty string.
        return node.Data?.Replace('\\', '/').TrimStart('/') ?? string.Empty;
    }
}
