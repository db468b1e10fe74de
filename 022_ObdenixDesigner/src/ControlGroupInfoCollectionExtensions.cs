using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Common.Helpers;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides a collection of extension methods in order to simplify code snippets.
    /// </summary>
    internal static class ControlGroupInfoCollectionExtensions
    {
        /// <summary>
        /// Gets the group specified by the identifier from a collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        /// <param name="id">The group identifier.</param>
        public static ControlGroupInfo Get(this ControlGroupInfoCollection value, int id)
        {
            // This search is depth-first through every level, so the first match wins if an ID
            // appears more than once.
            return GetAll(value).FirstOrDefault(g => g.ID == id);
        }

        /// <summary>
        /// Gets the group specified by name from a collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        public static ControlGroupInfo Get(this ControlGroupInfoCollection value, string name)
        {
            // Names are compared ordinally and case-sensitively here, unlike the case-insensitive
            // check in CreateUniqueNameIfAssigned.
            return GetAll(value).FirstOrDefault(g => g.Name == name);
        }

        /// <summary>
        /// Gets all groups in the group collection including all descendant groups in all hierarchies.
        /// </summary>
        public static IEnumerable<ControlGroupInfo> GetAll(this ControlGroupInfoCollection value)
        {
            // Each top-level group comes before all of its descendants, in depth-first order. A
            // null collection yields nothing.
            if (value != null)
            {
                foreach (var group in value)
                {
                    yield return group;

                    foreach (var c in group.GetDescendantGroups())
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the root group of the current group specified by the group identifier from the collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        /// <param name="id">The group identifier.</param>
        public static ControlGroupInfo GetRoot(this ControlGroupInfoCollection value, int id)
        {
            return GetRoot(value, Get(value, id));
        }

        /// <summary>
        /// Gets the root group of the specified group from the collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        /// <param name="group">The group to find the root for.</param>
        public static ControlGroupInfo GetRoot(this ControlGroupInfoCollection value, ControlGroupInfo group)
        {
            // Any ParentID of 0 or below marks a root. If a ParentID points at a group that does
            // not exist, GetParent returns null and the next check fails.
            if (group != null)
            {
                // Get root group
                while (group.ParentID > 0)
                {
                    group = value.GetParent(group);
                }
            }
            return group;
        }

        /// <summary>
        /// Gets the parent of the current group specified by the group identifier from the collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        public static ControlGroupInfo GetParent(this ControlGroupInfoCollection value, int id)
        {
            return GetParent(value, Get(value, id));
        }

        /// <summary>
        /// Gets the parent of the specified group from the collection of groups or <c>null</c> if the group cannot be found.
        /// </summary>
        public static ControlGroupInfo GetParent(this ControlGroupInfoCollection value, ControlGroupInfo group)
        {
            if (group != null)
            {
                // A root group has ParentID 0, and no group with that ID is expected, so a root
                // usually gives null here.
                group = value.Get(group.ParentID);
            }
            return group;
        }

        /// <summary>
        /// Gets all parent groups of the current group specified by the group identifier from the collection of groups.
        /// </summary>
        public static IList<ControlGroupInfo> GetParents(this ControlGroupInfoCollection value, int id, bool includeBaseGroup = false)
        {
            return GetParents(value, Get(value, id), includeBaseGroup);
        }

        /// <summary>
        /// Gets all parent groups of the specified group from the collection of groups.
        /// </summary>
        public static IList<ControlGroupInfo> GetParents(this ControlGroupInfoCollection value, ControlGroupInfo group, bool includeBaseGroup = false)
        {
            // The list runs from the nearest parent up to the root, with the base group first when
            // it is included. An unknown group gives an empty list.
            var groups = new List<ControlGroupInfo>();
            if (group != null)
            {
                if (includeBaseGroup)
                {
                    groups.Add(group);
                }

                while (group.ParentID > 0)
                {
                    group = value.Get(group.ParentID);
                    // If a parent ID does not resolve, null is added and the loop then fails on
                    // the next check.
                    groups.Add(group);
                }
            }
            return groups;
        }

        /// <summary>
        /// Gets identifiers of all parent groups of the specified group from the collection of groups.
        /// </summary>
        public static IList<int> GetParentIDs(this ControlGroupInfoCollection value, int id)
        {
            return GetParentIDs(value, Get(value, id));
        }

        /// <summary>
        /// Gets identifiers of all parent groups of the specified group from the collection of groups.
        /// </summary>
        public static IList<int> GetParentIDs(this ControlGroupInfoCollection value, ControlGroupInfo group)
        {
            // The IDs run from the nearest parent up to the root. For a chain 5→3→1 starting at 5,
            // the result is [3, 1].
            var list = new List<int>();
            if (group != null)
            {
                while (group.ParentID > 0)
                {
                    group = value.Get(group.ParentID);
                    list.Add(group.ID);
                }
            }
            return list;
        }

        /// <summary>
        /// Determines if the group specified by identifier <paramref name="parentID"/> is a parent of the sub-group specified
        /// by identifier <paramref name="id"/>. This method is group parent transitive but it does not compare the two groups accused to themselves.
        /// </summary>
        public static bool IsParentOf(this ControlGroupInfoCollection value, int parentID, int id)
        {
            // If the ID is unknown, a null subgroup is passed on and the overload fails when it
            // reads subgroup.ID.
            return IsParentOf(value, parentID, Get(value, id));
        }

        /// <summary>
        /// Determines if the group specified by identifier <paramref name="parentID"/> is a parent of the specified sub-group.
        /// This method is group parent transitive but it does not compare the two groups accused to themselves.
        /// </summary>
        public static bool IsParentOf(this ControlGroupInfoCollection value, int parentID, ControlGroupInfo subgroup)
        {
            // same object or same parent node
            if (parentID == subgroup.ID || parentID == subgroup.ParentID)
            {
                return true;
            }

            // transitive
            ControlGroupInfo group = Get(value, subgroup.ParentID);
            // The direct parent was already checked above, so this loop starts one level up by
            // testing the grandparent link.
            if (group != null)
            {
                do
                {
                    if (group.ID == parentID || group.ParentID == parentID)
                    {
                        return true;
                    }

                    // next level
                    group = group.ParentID > 0 ? Get(value, group.ParentID) : null;
                }
                while (group != null);
            }
            return false;
        }

        /// <summary>
        /// Runs the specified <see cref="Action{T1, T2}" /> in all groups of the collection.
        /// </summary>
        public static void RunOnEach(this ControlGroupInfoCollection value, Action<int, ControlGroupInfo> operation)
        {
            if (value != null && operation != null)
            {
                int level = 0;
                // Top-level groups run at level 0, their children at 1, and so on.
                RunOnEach(value, level, operation);
            }
        }

        /// <summary>
        /// Runs the specified <see cref="Action{T1, T2}"/> in all groups of the control group info collection recursively.
        /// </summary>
        private static void RunOnEach(this ControlGroupInfoCollection value, int level, Action<int, ControlGroupInfo> operation)
        {
            foreach (var group in value)
            {
                // Each parent is visited before its children, in pre-order.
                operation(level, group);

                if (group.Groups.Count > 0)
                {
                    // The level is raised and restored around the recursion, so sibling groups
                    // keep the same level.
                    level++;
                    RunOnEach(group.Groups, level, operation);
                    level--;
                }
            }
        }

        /// <summary>
        /// Removes the group with the specified identifier from the <see cref="ControlGroupInfoCollection"/>.
        /// </summary>
        public static void Remove(this ControlGroupInfoCollection value, int id)
        {
            var group = value.Get(id);
            if (group != null)
            {
                // Root groups sit in this collection directly, while nested groups sit only in
                // their parent's Groups list.
                if (group.ParentID == 0)
                {
                    value.Remove(group);
                }
                else
                {
                    var parent = value.GetParent(id);
                    if (parent != null)
                    {
                        parent.Groups.Remove(group);
                    }
                }
            }
        }
        /// <summary>
        /// The new ID is one more than the highest ID at any depth, and at least 1. For IDs {1, 4,
        /// 2}, the result is 5.
        /// </summary>
        public static int CreateNewID(this ControlGroupInfoCollection value)
        {
            int id = 1;

            if (value != null)
            {
                // Get max group number
                foreach (var g in value.GetAll())
                {
                    id = Math.Max(g.ID + 1, id);
                }
            }
            return id;
        }
        public static string[] GetAllGroupNames(this ControlGroupInfoCollection value)
        {
            if (value != null && value.Count > 0)
            {
                return value.GetAll().Select(g => g.Name).ToArray();
            }
            return Array.Empty<string>();
        }

        public static string CreateUniqueName(this ControlGroupInfoCollection value)
        {
            // The default base name comes from the resources, so it follows the UI language.
            return CreateUniqueName(value, ResourcesHelper.GetValue("ControlInfoCollectionExtensions_DefaultGroupName"));
        }

        public static string CreateUniqueName(this ControlGroupInfoCollection value, string baseName)
        {
            // An empty collection gives the base name followed by 1.
            var name = baseName + "1";  // start with default name and a number (second)

            if (value != null && value.Count > 0)
            {
                // Get all group names in the collection
                var names = value.GetAllGroupNames();

                // This will work because we start the search with the first number
                name = Obdenix.Common.Helpers.NameHelper.CreateUniqueName(baseName + $"{names.Length + 1}", names, 0);
            }
            return name;
        }

        public static string CreateUniqueNameIfAssigned(this ControlGroupInfoCollection value, string name)
        {
            // A blank name is replaced by the default name, which is then also checked for a
            // duplicate below.
            if (name.IsNullOrWhiteSpace())
              name = ResourcesHelper.GetValue("ControlInfoCollectionExtensions_DefaultGroupName");

            if (value != null && value.Count > 0)
            {
                // Check is name has already been taken
                if (value.GetAllGroupNames().Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    // Take a new valid name
                    name = value.CreateUniqueName();
                }
            }

            return name;
        }

        public static ControlGroupInfo CreateNewGroup(this ControlGroupInfoCollection value)
        {
            return value.CreateNewGroup(value.CreateUniqueName());
        }

        public static ControlGroupInfo CreateNewGroup(this ControlGroupInfoCollection value, string name, int parentID = 0, int id = -1)
        {
            // This throws before any ID is assigned, so a blank name never creates a group.
            name.ThrowIfNullOrWhiteSpace(nameof(name));

            if (value != null)
            {
                // An id of -1 or any negative value means a fresh ID is generated. An explicit 0
                // gives no group.
                int gid = id < 0 ? CreateNewID(value) : id;

                // A null result is possible here, so callers check it before adding.
                if (gid > 0)
                {
                    // Create new group
                    return new ControlGroupInfo
                    {
                        ID = gid,
                        ParentID = Math.Max(0, parentID),
                        Name = name,
                    };
                }
            }
            return null;
        }

        public static ControlGroupInfo AddNew(this ControlGroupInfoCollection value, int parentID, int id = -1)
        {
            return value.AddNew(value.CreateUniqueName(), parentID, id);
        }

        public static ControlGroupInfo AddNew(this ControlGroupInfoCollection value, string name, int parentID, int id = -1)
        {
            // An explicit ID that is already in use at any depth gives null, and nothing is added.
            if (value != null && (id == -1 || value.Get(id) == null))
            {
                var group = CreateNewGroup(value, name, parentID, id);
                if (group == null)
                    return null;

                if (parentID == 0)
                {
                    value.Add(group);
                    return group;
                }

                // If the parent is unknown, the group is created but never added, and null is
                // returned.
                var parent = value.Get(parentID);
                if (parent != null)
                {
                    parent.Groups.Add(group);
                    return group;
                }
            }
            return null;
        }
    }
}
