using System.Collections.Generic;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    /// <summary>
    /// Positions of controls and groups on a screen or template (a <see cref="RootInfo"/>), read
    /// from its controls in surface order and its groups, as the tree's
    /// <see cref="TreeViewNodeItemExtensions"/> and <see cref="HierarchyGroupItemExtensions"/> read them from
    /// their items.
    /// </summary>
    internal static class RootInfoExtensions
    {
        /// <summary>
        /// The name the screen's node shows in the package explorer: its title, as the node is
        /// created with.
        /// </summary>
        public static string ToTreeViewNodeName(this ScreenInfo screen)
        {
            return screen.Title;
        }

        /// <summary>
        /// Position of the control among its group's direct children, where each sub group counts
        /// once, at the place of its first control. -1 if not found.
        /// </summary>
        public static int CalculateGroupIndexForControl(this RootInfo root, ControlInfo control)
        {
            if (root == null || control == null)
            {
                return -1;
            }

            int index = 0;
            var countedGroups = new HashSet<int>();
            foreach (ControlInfo item in root.Controls)
            {
                if (item == control)
                {
                    return index;
                }

                if (item.GroupNumber == control.GroupNumber)
                {
                    index++;
                }
                else
                {
                    int childGroupID = GetChildGroupID(root.Groups, control.GroupNumber, item.GroupNumber);
                    if (childGroupID > 0 && countedGroups.Add(childGroupID))
                    {
                        index++;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Position of the group among its parent's children, counted as in
        /// <see cref="CalculateGroupIndexForControl"/>. Group IDs of 0 or less, and groups that
        /// hold no control, give -1.
        /// </summary>
        public static int CalculateGroupIndexForGroup(this RootInfo root, int groupID)
        {
            ControlGroupInfo group = root != null && groupID > 0 ? root.Groups.Get(groupID) : null;
            if (group == null)
            {
                return -1;
            }

            int index = 0;
            var countedGroups = new HashSet<int>();
            foreach (ControlInfo item in root.Controls)
            {
                if (item.GroupNumber == group.ParentID)
                {
                    index++;
                    continue;
                }

                int childGroupID = GetChildGroupID(root.Groups, group.ParentID, item.GroupNumber);
                if (childGroupID == groupID)
                {
                    return index;
                }

                if (childGroupID > 0 && countedGroups.Add(childGroupID))
                {
                    index++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Index among all controls in surface order; groups are not counted. -1 if not found.
        /// </summary>
        public static int CalculateControlIndexForSurface(this RootInfo root, ControlInfo control)
        {
            if (root == null || control == null)
            {
                return -1;
            }

            return root.Controls.IndexOf(control);
        }

        /// <summary>
        /// With firstIndex, the number of controls before the group's first control; otherwise the
        /// count up to and including the group's controls, those of its sub groups included. -1
        /// when the group holds no control.
        /// </summary>
        public static int CalculateControlIndexInGroupForSurface(this RootInfo root, int groupID, bool firstIndex)
        {
            if (root == null || groupID < 0)
            {
                return -1;
            }

            int first = -1;
            int last = -1;
            for (int i = 0; i < root.Controls.Count; i++)
            {
                if (IsInGroup(root.Groups, groupID, root.Controls[i].GroupNumber))
                {
                    if (first == -1)
                    {
                        first = i;
                    }

                    last = i;
                }
            }

            // The screen itself (group 0) ends after its last control even when it has none.
            if (groupID == 0 && !firstIndex)
            {
                return root.Controls.Count;
            }

            if (first == -1)
            {
                return -1;
            }

            return firstIndex ? first : last + 1;
        }

        /// <summary>
        /// True when group <paramref name="groupNumber"/> is group <paramref name="groupID"/> or
        /// lies (at any depth) inside it; every group lies inside the screen (0).
        /// </summary>
        private static bool IsInGroup(ControlGroupInfoCollection groups, int groupID, int groupNumber)
        {
            if (groupID == 0 || groupNumber == groupID)
            {
                return true;
            }

            return GetChildGroupID(groups, groupID, groupNumber) > 0;
        }

        /// <summary>
        /// The ID of the direct sub group of <paramref name="parentID"/> that holds group
        /// <paramref name="groupNumber"/>, or -1 when that group does not lie inside it.
        /// </summary>
        private static int GetChildGroupID(ControlGroupInfoCollection groups, int parentID, int groupNumber)
        {
            ControlGroupInfo group = groupNumber > 0 ? groups.Get(groupNumber) : null;
            while (group != null)
            {
                if (group.ParentID == parentID)
                {
                    return group.ID;
                }

                group = group.ParentID > 0 ? groups.Get(group.ParentID) : null;
            }

            return -1;
        }
    }
}
