/*
 * Accumulates the items added to and removed from a selection during one UpdateSelection pass,
 * with no duplicates in either list and null items ignored. By default, recording an item in one
 * list takes it out of the other, so the last call wins; passing false leaves it in both lists.
 * Example: removing A and then adding A leaves A only in AddedItems.
 */
using Obdenix.Designer.Core;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Holds added and removed TreeView items during a selection operation.
/// </summary>
[DebuggerDisplay("Added={AddedItems.Count,nq}, Removed={RemovedItems.Count,nq}")]
internal class PbTreeViewSelectionContext
{
    public List<TreeViewBaseItem> AddedItems { get; } = new List<TreeViewBaseItem>();
    public List<TreeViewBaseItem> RemovedItems { get; } = new List<TreeViewBaseItem>();

    public void SetAddedItem(TreeViewBaseItem item, bool updateRemovedItems = true)
    {
        if (item != null)
        {
            if (!AddedItems.Contains(item))
            {
                AddedItems.Add(item);
            }

            if (updateRemovedItems && RemovedItems.Contains(item))
            {
                RemovedItems.Remove(item);
            }
        }
    }

    public void SetRemovedItem(TreeViewBaseItem item, bool updateAddedItems = true)
    {
        if (item != null)
        {
            if (!RemovedItems.Contains(item))
            {
                RemovedItems.Add(item);
            }

            if (updateAddedItems && AddedItems.Contains(item))
            {
                AddedItems.Remove(item);
            }
        }
    }
}
