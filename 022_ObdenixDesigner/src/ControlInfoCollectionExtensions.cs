/*
 * Fills a screen, template or live-tile node of the designer tree from a control collection. Live
 * tiles get a flat list of control leaves. Screens and templates first get a map from group ID to
 * group node, built recursively from the group hierarchy, and then each control is hung under its
 * group's node. Group nodes are created with a Parent but detached, and are attached only when a
 * control lands in them or in a descendant, so group branches without controls stay out of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    internal static class ControlInfoCollectionExtensions
    {
        /// <summary>
        /// Adds the tree view items (control infos and control groups) to a root tree view node item.
        /// </summary>
        public static void AddTreeViewItems(this ControlInfoCollection value, TreeViewNodeItem root, ControlGroupInfoCollection groups = null)
        {
            // Only these three node types may receive controls, and a null root is rejected the
            // same way.
            if (root == null || (root.Type != TreeViewNodeItemTypes.Screen && root.Type != TreeViewNodeItemTypes.LiveTile && root.Type != TreeViewNodeItemTypes.Template))
            {
                throw new InvalidOperationException($"Invalid tree view node.");
            }

            if (value != null && value.Count > 0)
            {
                // When groups is null, the grouped path adds no items at all, not even ungrouped
                // controls.
                if (root.Type == TreeViewNodeItemTypes.Screen || root.Type == TreeViewNodeItemTypes.Template)
                {
                    // Create elements with grouping
                    CreateItemsWithControlGroups(value, root, groups);
                }
                else
                {
                    // Create simple elements (enough for components which do not support groups)
                    CreateItems(value, root);
                }

            }

            var c = root.Children.Count;
        }

        /// <summary>
        /// Creates the Screen Designer tree view items without control groups.
        /// </summary>
        private static void CreateItems(this ControlInfoCollection value, TreeViewNodeItem root)
        {
            // Each leaf is inserted at index 0, so the order is reversed: controls A, B, C end up
            // as children C, B, A.
            foreach (var control in value)
            {
                var name = control.GetDisplayName(true, false, true);
                var icon = control.GetDisplayIcon();

                var treeViewItemControl = new TreeViewLeafItem(name, TreeViewLeafItemTypes.Control)
                {
                    Parent = root,
                    Object = control
                };

                // The icon is assigned only when one exists, so the leaf otherwise keeps the
                // default IconName set by its constructor.
                if (icon != null)
                {
                    treeViewItemControl.IconName = icon;
                }

                // Control node can't have children
                root.Children.Insert(0, treeViewItemControl);
            }
        }

        /// <summary>
        /// Creates the Screen Designer tree view items with control groups.
        /// </summary>
        private static void CreateItemsWithControlGroups(this ControlInfoCollection value, TreeViewNodeItem root, ControlGroupInfoCollection groups)
        {
            if (groups != null)
            {
                var groupsMap = new Dictionary<int, TreeViewNodeItem>();
                if (groups.Count > 0)
                {
                    CreateControlGroupNodesMap(groupsMap, groups, root);
                }

                // Records which group nodes are already linked into their parent's Children, so
                // two controls in one group do not insert that group node twice.
                var addedGroups = new List<int>();

                foreach (var control in value)
                {
                    var name = control.GetDisplayName(true, false, true);
                    var icon = control.GetDisplayIcon();

                    var treeViewItemControl = new TreeViewLeafItem(name, TreeViewLeafItemTypes.Control)
                    {
                        Object = control
                    };

                    if (icon != null)
                    {
                        treeViewItemControl.IconName = icon;
                    }

                    if (control.GroupNumber > 0)
                    {
                        TreeViewNodeItem tempGroup;

                        // Because a group could be deletet and the group number was not reseted...
                        if (groupsMap.TryGetValue(control.GroupNumber, out tempGroup))
                        {
                            TreeViewNodeItem checkedTempGroup = tempGroup;

                            while (true)
                            {
                                // The climb stops at a node that is not a group node or has no
                                // parent.
                                if (!(checkedTempGroup?.Object is ControlGroupInfo grp) || checkedTempGroup.Parent == null)
                                    break;
                                if (!addedGroups.Contains(grp.ID))
                                {
                                    addedGroups.Add(grp.ID);

                                    // A group node is linked into its parent only the first time a
                                    // control reaches it; later controls pass over it and keep
                                    // climbing.
                                    checkedTempGroup.Parent.Children.Insert(0, checkedTempGroup);
                                }

                                // Reaching a node whose parent is the root ends the climb after
                                // that node has been linked under the root.
                                if (checkedTempGroup.Parent is TreeViewNodeItem parentNodeItem && parentNodeItem == root)
                                    break;

                                checkedTempGroup = checkedTempGroup.Parent;
                            }
                        }


                        // Parent is set before the null check, so an unmatched control's leaf ends
                        // up with a null Parent.
                        treeViewItemControl.Parent = tempGroup;

                        if (tempGroup != null)
                        {
                            tempGroup.Children.Insert(0, treeViewItemControl);
                        }
                        else
                        {
                            // A group number with no node in the map is set to 0 on the control
                            // itself, and its leaf is attached nowhere.
                            control.GroupNumber = 0;
                        }

                    }
                    else
                    {
                        treeViewItemControl.Parent = root;
                        root.Children.Insert(0, treeViewItemControl);
                    }
                }

            }
        }

        /// <summary>
        /// Creates the control group tree view nodes.
        /// </summary>
        private static void CreateControlGroupNodesMap(IDictionary<int, TreeViewNodeItem> groupsMap, ControlGroupInfoCollection groups, TreeViewNodeItem parent)
        {
            if (groups == null)
                return;

            foreach (var grp in groups)
            {
                // A group whose ID is already mapped is skipped together with its whole subtree,
                // so with duplicate IDs the first one found wins.
                if (!groupsMap.TryGetValue(grp.ID, out var parentNode))
                {
                    // A non-null ComponentInstanceId marks a component group, which gets its own
                    // node type and the component's name, icon and color.
                    var type = grp.ComponentInstanceId != null ? TreeViewNodeItemTypes.ComponentGroup : TreeViewNodeItemTypes.ControlGroup;
                    string name = grp.Name;

                    // prepend component name
                    if (grp.ComponentInstanceId != null)
                    {
                        var instance = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(grp.ComponentInstanceId);
                        if (instance != null)
                        {
                            var component = ObdenixProject.Package?.ComponentDefinitions?.GetByComponentId(instance.ComponentId);
                            if (component != null)
                            {
                                // A component named Header holding group G1 is shown as "Header
                                // (G1)"; without a resolvable instance and component, the plain
                                // group name stays.
                                name = component.Name + $" ({grp.Name})";
                            }
                        }
                    }

                    var node = new TreeViewNodeItem(name, type)
                    {
                        Parent = parent,
                        Object = grp
                    };

                    if (grp.ComponentInstanceId != null)
                    {
                        var instance = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(grp.ComponentInstanceId);
                        if (instance != null)
                        {
                            var component = ObdenixProject.Package?.ComponentDefinitions?.GetByComponentId(instance.ComponentId);
                            if (component != null)
                            {
                                // Only the group of the component's master instance gets the
                                // master icon.
                                if (component.MasterInstanceId == instance.InstanceId)
                                    node.IconName = "pb_icon_component_master";

                                if (component.Color.IsNotNullOrEmpty())
                                {
                                    try
                                    {
                                        // A color string that ColorConverter cannot parse is
                                        // ignored, leaving IconBrush unset.
                                        node.IconBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(component.Color));
                                    }
                                    catch { }                                    
                                }
                            }
                        }
                    }    

                    // The node goes into the map before recursion, and each child node takes this
                    // node as its Parent, which is the chain the control loop climbs.
                    groupsMap[grp.ID] = node;

                    CreateControlGroupNodesMap(groupsMap, grp.Groups, node);
                }
            }
        }
    }
}
