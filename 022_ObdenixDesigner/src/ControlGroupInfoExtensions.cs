/*
 * Walks a group's nested Groups depth first, yielding each child before that child's own
 * descendants, and collects the identifiers of that walk into an array. A null group yields
 * nothing, or an empty array.
 */
using System;
using System.Collections.Generic;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    internal static class ControlGroupInfoExtensions
    {
        /// <summary>
        /// Iterates through all descendant groups of the specified group.
        /// </summary>
        public static IEnumerable<ControlGroupInfo> GetDescendantGroups(this ControlGroupInfo value, bool includeParent = false)
        {
            if (value != null)
            {
                if (includeParent)
                {
                    yield return value;
                }

                foreach (var group in value.Groups)
                {
                    yield return group;

                    // The recursive call leaves includeParent false because the child itself was
                    // already yielded just above.
                    foreach (var c in group.GetDescendantGroups())
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Get all descendant group identifier of the specified group.
        /// </summary>
        public static int[] GetDescendantGroupIDs(this ControlGroupInfo value, bool includeParent = false)
        {
            if (value != null)
            {
                var list = new List<int>();

                if (includeParent)
                {
                    // The parent ID goes first, ahead of the walk: group 1 with child 2 and
                    // grandchild 3 gives [1, 2, 3].
                    list.Add(value.ID);
                }

                foreach (var g in value.GetDescendantGroups())
                {
                    list.Add(g.ID);
                }
                return list.ToArray();
            }
            return Array.Empty<int>();
        }
    }
}
