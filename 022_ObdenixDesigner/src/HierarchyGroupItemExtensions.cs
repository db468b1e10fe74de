/*
 * Computes positions of controls and groups in a tree of HierarchyGroupItem and
 * HierarchyControlItem nodes, and renders the tree as text. The index methods either count
 * siblings inside one group found with GetGroup or count controls in flattened or depth-first
 * order across the whole tree, and all of them return -1 when nothing matches. The Dump methods
 * build indented or flat listings from RunOnEach and Flatten.
 */
using System;
using System.Text;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    public static class HierarchyGroupItemExtensions
    {
        /// <summary>
        /// Looks up the control's group by its GroupNumber and returns the control's position among
        /// that group's direct children, where child groups also take up an index; the item's
        /// Object is compared with the control using ==.
        /// </summary>
        public static int CalculateGroupIndexForControl(this HierarchyGroupItem node, ControlInfo control)
        {
            if (node != null && control != null)
            {
                HierarchyGroupItem groupItem = node.GetGroup(control.GroupNumber);
                if (groupItem != null)
                {
                    int index = 0;
                    foreach (HierarchyItem item in groupItem.Children)
                    {
                        if (item.IsControl(out HierarchyControlItem controlItem) && controlItem.Object == control)
                        {
                            return index;
                        }

                        index++;
                    }
                }
            }
            
            return -1;    // At the end of the group
        }
        
        /// <summary>
        /// Group IDs of 0 or below are rejected; the returned index is the group's position among
        /// its parent's direct children, counting controls as well as groups.
        /// </summary>
        public static int CalculateGroupIndexForGroup(this HierarchyGroupItem node, int groupID)
        {
            if (node != null && groupID > 0)
            {
                HierarchyGroupItem groupItem = node.GetGroup(groupID);
                if (groupItem != null)
                {
                    int index = 0;
                    foreach (HierarchyItem item in groupItem.Parent.Children)
                    {
                        if (item.IsGroup(out HierarchyGroupItem childGroup) && childGroup.Object.ID == groupID)
                        {
                            return index;
                        }

                        index++;
                    }
                }
            }
            
            return -1;    // At the end of the group
        }

        /// <summary>
        /// Index of the control within Flatten with groups excluded, i.e. its position among all
        /// controls of the tree in that flattened order.
        /// </summary>
        public static int CalculateControlIndexForSurface(this HierarchyGroupItem node, ControlInfo control)
        {
            if (node != null && control != null)
            {
                int index = 0;
                foreach (HierarchyItem item in node.Flatten(false, true))
                {
                    if (item.Object == control)
                    {
                        return index;
                    }

                    index++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Unlike CalculateGroupIndexForGroup, a groupID of 0 is accepted here.
        /// </summary>
        public static int CalculateControlIndexInGroupForSurface(this HierarchyGroupItem node, int groupID, bool firstIndex)
        {
            if (node != null && groupID > -1)
            {
                int index = 0;
                if (CalculateControlIndexInGroupForSurface(node, groupID, firstIndex, ref index))
                {
                    return index;
                }
            }
            
            return -1;
        }
        
        /// <summary>
        /// Walks the tree depth-first, counting every control in i before the target group is
        /// reached; i is shared through ref, so controls inside non-matching subgroups are counted
        /// too. With root children A, group 5 holding B and C, then D, firstIndex true stops on
        /// entering group 5 with i = 1, and firstIndex false stops after C with i = 3, the index
        /// where D sits.
        /// </summary>
        private static bool CalculateControlIndexInGroupForSurface(HierarchyGroupItem node, int groupID, bool firstIndex, ref int i)
        {
            if (node != null)
            {
                int nodeGroupID = 0;
                if (node.IsGroup(out HierarchyGroupItem group))
                {
                    nodeGroupID = group.ID;
                }
                
                // Checked before the children, so an empty group reports its first index too.
                if (nodeGroupID == groupID && firstIndex)
                {
                    return true;
                }
                
                foreach (HierarchyItem item in node.Children)
                {
                    if (item.IsControl(out HierarchyControlItem _))
                    {
                        i++;
                    }
                    else if (item.IsGroup(out HierarchyGroupItem groupItem))
                    {
                        if (CalculateControlIndexInGroupForSurface(groupItem, groupID, firstIndex, ref i))
                        {
                            return true;
                        }
                    }
                }
                
                // Reached only after all of this group's descendants have been counted, so i is
                // one past its last control.
                if (nodeGroupID == groupID && !firstIndex)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        public static string DumpGroupControlHierarchy(this HierarchyGroupItem node, string title = "Root", char prefixChar = ' ', int prefixLength = 0, bool showControlID = false)
        {
            StringBuilder text = new StringBuilder();
            string prefix = new string(prefixChar, prefixLength);

            // A level of -1 prints the title line instead of an item; every other level is raised
            // by one and indented two spaces per level after the prefix, so level 0 items get two
            // spaces.
            node.RunOnEach((level, item) =>
            {
                if (level == -1)
                {
                    text.Append(prefix).AppendLine(title);
                }
                else
                {
                    level++;

                    if (item.IsGroup(out HierarchyGroupItem groupItem))
                    {
                        // Groups print as Name [ID, ParentID] and controls as display name
                        // [GroupNumber], or [GroupNumber, ID] when showControlID is set.
                        text.Append(prefix).Append(string.Empty.PadLeft(level * 2))
                            .AppendLine($"{groupItem.Object.Name} [{groupItem.Object.ID}, {groupItem.Object.ParentID}]");
                    }
                    else if (item.IsControl(out HierarchyControlItem control))
                    {
                        text.Append(prefix).Append(string.Empty.PadLeft(level * 2))
                            .Append($"{control.Object.GetDisplayName(true, true, true)} [{control.Object.GroupNumber}");
                        if (showControlID)
                        {
                            text.AppendLine($", {control.Object.ID}]");
                        }
                        else
                        {
                            text.AppendLine("]");
                        }
                    }
                }
            });

            return text.ToString();
        }

        public static string DumpGroupControlHierarchyFlat(this HierarchyGroupItem node, bool includeGroups = true, bool includeControls = true)
        {
            StringBuilder text = new StringBuilder();

            foreach (HierarchyItem item in node.Flatten(includeGroups, includeControls))
            {
                // Items with a null Object are skipped, so only groups and controls with a model
                // are listed, without indentation.
                if (item.Object != null)
                {
                    if (item.IsGroup(out HierarchyGroupItem groupItem))
                    {
                        text.AppendLine($"{groupItem.Object.Name} [{groupItem.Object.ID}, {groupItem.Object.ParentID}]");
                    }
                    else if (item.IsControl(out HierarchyControlItem control))
                    {
                        text.AppendLine($"{control.Object.GetDisplayName(true, true, true)} [{control.Object.GroupNumber}]");
                    }
                }
            }

            return text.ToString();
        }

        public static string DumpGroupsOnly(this HierarchyGroupItem node)
        {
            StringBuilder text = new StringBuilder();

            foreach (HierarchyItem item in node.Flatten(true, false))
            {
                if (item.IsGroup(out HierarchyGroupItem group))
                {
                    // Only group IDs are written, one line per group in Flatten order.
                    text.AppendLine($"Group #{group.ID}");
                }
            }

            return text.ToString();
        }

        public static string DumpControlsOnly(this HierarchyGroupItem node)
        {
            StringBuilder text = new StringBuilder();

            foreach (HierarchyItem item in node.Flatten(false, true))
            {
                if (item.IsControl(out HierarchyControlItem control))
                {
                    // One display name per control in Flatten order, without group numbers.
                    text.AppendLine(control.Object.GetDisplayName(true, false, true));
                }
            }

            return text.ToString();
        }
    }
}
