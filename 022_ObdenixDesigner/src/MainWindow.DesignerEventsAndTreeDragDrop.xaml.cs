/*
 * Keeps the package explorer tree in step with the designer surface, and runs drag and drop from
 * the toolbox and the tree. Designer events for added, removed or renamed controls and groups edit
 * the node of the current screen, which is found through ViewModel.CurrentScreenIndex. A drag
 * starts in two steps. A left-button press records _dragStartPoint, and a later move past the
 * system drag distance calls DragDrop.DoDragDrop with a "Kind|details" string under a format such
 * as "Item", "Control" or "ControlGroup". The tree's drag-enter and drag-over handlers check each
 * format with its CanDrop method, and the drop handler passes it to the matching Drop method or
 * imports dropped files as resources. The fields _dragStartPoint, _dragTreeViewItem,
 * _dragCompletedEvent and _treeViewItemDoubleClickHandled carry state between these handlers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using TreeView = System.Windows.Controls.TreeView;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow
    {
        #region Drag & Drop

        /// <summary>
        /// Runs when a designer control's Mover thumb starts dragging. When exactly one item is
        /// selected, it attaches a completion handler for this drag only. It then detaches itself
        /// (_dragStartEvent), so it fires once for each time it is subscribed.
        /// </summary>
        private void Mover_DragStarted(object sender, DragStartedEventArgs e)
        {
            var control = sender as DesignerControl;

            if (this.Designer.SelectedItems.Count == 1)
            {
                // The lambda passes the control, not the thumb's own sender, because
                // Mover_DragCompleted casts its sender to DesignerControl. The delegate is kept in
                // _dragCompletedEvent so that the same instance can be removed later.
                _dragCompletedEvent = (a, b) => Mover_DragCompleted(control, null);
                control.Mover.DragCompleted += _dragCompletedEvent;

                var model = control?.Model;
            }

            // This runs whatever the selection count is, so the start handler is detached after
            // every drag start.
            control.Mover.DragStarted -= _dragStartEvent;
        }


        /// <summary>
        /// Completion side of the single-selection drag. It is reached through the lambda stored in
        /// _dragCompletedEvent, with the control as sender and null event args.
        /// </summary>
        private void Mover_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var _control = sender as DesignerControl;

            if (sender is DesignerControl control)
            {
                var model = control.Model;
            }

            // Removing the stored delegate makes the completion handler one-shot, so handlers do
            // not pile up on the Mover across repeated drags.
            _control.Mover.DragCompleted -= _dragCompletedEvent;
        }


        /// <summary>
        /// Passes the name of the changed property to UpdateMultipleSelectionControls, so that only
        /// that property is refreshed across the selected controls.
        /// </summary>
        private void OnDesignerMultipleSelectionControlModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.TryRun(() => UpdateMultipleSelectionControls(e.PropertyName));
        }

        /// <summary>
        /// Mirrors a control newly placed on the designer as a leaf in the tree. The leaf is filed
        /// under the current screen node at the group and position given by the event.
        /// </summary>
        private void OnDesignerControlAdded(object sender, ControlAddedEventArgs e)
        {
            this.TryRun(() =>
            {
                var screenNode = GetNodeForScreenIndex(this.ViewModel.CurrentScreenIndex);

                // Group ID 0 means the control sits directly on the screen. For example, GroupID 0
                // makes the screen node the leaf's parent, while GroupID 7 looks up that group's
                // folder under the same screen node.
                var groupParent = e.GroupID == 0 ? screenNode : screenNode.GetGroupNode(e.GroupID);

                var controlName = e.Control.GetDisplayName();
                var controlIcon = e.Control.GetDisplayIcon();

                // The leaf keeps the control's model in Object. The name-change handlers below
                // find leaves again by comparing the ID of that model.
                var newLeaf = new TreeViewLeafItem(controlName, TreeViewLeafItemTypes.Control)
                {
                    Parent = groupParent,
                    Object = e.Control.Model
                };

                // The leaf's default icon is replaced only when the control reports one.
                if (controlIcon != null)
                {
                    newLeaf.IconName = controlIcon;
                }

                // Insertion is driven by group ID and group index, so the leaf lands at the same
                // position the control holds inside its group. Expanding the screen node makes the
                // new leaf visible.
                screenNode.AddControlAt(e.GroupID, e.GroupIndex, newLeaf);
                screenNode.IsExpanded = true;
            });
        }


        /// <summary>
        /// Removes the leaf at the same group ID and index that the designer reports for the
        /// removed control.
        /// </summary>
        private void OnDesignerControlRemoved(object sender, ControlRemovedEventArgs e)
        {
            this.TryRun(() =>
            {
                var screenNode = GetNodeForScreenIndex(this.ViewModel.CurrentScreenIndex);
                screenNode.RemoveControlAt(e.GroupID, e.GroupIndex);
                // Clears the tree's record of the last selected item, which may have been the
                // removed leaf.
                this.PackageExplorerTreeView.ResetLastItemSelected();
            });
        }


        /// <summary>
        /// Adds a folder node for a new control group under the current screen. The group's info is
        /// looked up by ID in the screen's Groups.
        /// </summary>
        private void OnDesignerControlGroupAdded(object sender, ControlGroupAddedEventArgs e)
        {
            this.TryRun(() =>
            {
                var screenNode = GetNodeForScreenIndex(this.ViewModel.CurrentScreenIndex);

                var controlGroupInfo = (screenNode.Object as ScreenInfo).Groups.Get(e.GroupID);
                // A group that carries a ComponentInstanceId is shown as a component folder, and
                // any other group as a plain group folder.
                var nodeType = controlGroupInfo?.ComponentInstanceId != null ? TreeViewNodeItemTypes.ComponentFolder : TreeViewNodeItemTypes.GroupFolder;

                var groupNode = new TreeViewNodeItem(e.GroupName, nodeType) { Object = controlGroupInfo };

                if (controlGroupInfo?.ComponentInstanceId != null)
                {
                    // For component groups, the instance and then its definition are resolved from
                    // the package. A missing instance or definition leaves the node with the plain
                    // group name and default look.
                    var componentInstanceInfo = ObdenixProject.Package?.ComponentInstances?.GetByInstanceId(controlGroupInfo.ComponentInstanceId);
                    if (componentInstanceInfo != null)
                    {
                        var componentDefinition = ObdenixProject.Package?.ComponentDefinitions?.GetByComponentId(componentInstanceInfo.ComponentId);
                        if (componentDefinition != null)
                        {
                            // The node is titled with the definition name followed by the group
                            // name in brackets, for example "Header (Group 2)".
                            groupNode.Name = $"{componentDefinition.Name} ({controlGroupInfo.Name})";

                            // Only the instance whose ID matches the definition's MasterInstanceId
                            // gets the master icon. Other instances keep the default folder icon.
                            if (componentDefinition.MasterInstanceId == componentInstanceInfo.InstanceId)
                            {
                                groupNode.IconName = "pb_icon_component_master";
                            }

                            if (componentDefinition.Color.IsNotNullOrEmpty())
                            {
                                // The definition's color string goes through ColorConverter. If it
                                // cannot be parsed, the exception is swallowed and the node keeps
                                // its existing brush.
                                try
                                {
                                    groupNode.IconBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentDefinition.Color));
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                // Inserts the folder under its parent group at the parent's index, using the same
                // group-and-index addressing as control leaves.
                screenNode.AddGroupAt(e.ParentGroupID, e.ParentGroupIndex, groupNode);
            });
        }


        /// <summary>
        /// Removes a group folder by its parent group ID and index, then clears the last selected
        /// item, which may have been inside that group.
        /// </summary>
        private void OnDesignerControlGroupRemoved(object sender, ControlGroupRemovedEventArgs e)
        {
            this.TryRun(() =>
            {
                var screenNode = GetNodeForScreenIndex(this.ViewModel.CurrentScreenIndex);
                screenNode.RemoveControlGroupAt(e.ParentGroupID, e.ParentGroupIndex);
                this.PackageExplorerTreeView.ResetLastItemSelected();
            });
        }


        /// <summary>
        /// Renames the tree leaf of a control whose name changed.
        /// </summary>
        private void OnDesignerControlNameChanged(object sender, ControlNameChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Control != null)
                {
                    var controlID = (e.Control.Model as ControlInfo).ID;
                    // Scans every leaf under the current screen node and matches on the ID of the
                    // ControlInfo it holds. The cost grows with the number of controls on the
                    // screen.
                    var changedControl = this.Designer.GetCurrentScreenNode().GetLeafDescendants().ToArray().FirstOrDefault(i => (i.Object as ControlInfo)?.ID == controlID);
                    changedControl.Name = e.Control.GetDisplayName();
                }
            });
        }


        /// <summary>
        /// Same lookup as the name-change handler, but guarded. A control without a model, or with
        /// no leaf on the current screen, is ignored.
        /// </summary>
        private void OnDesignerDisplayNameChanged(object sender, DisplayNameChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Control != null && e.Control.Model != null)
                {
                    var controlID = (e.Control.Model as ControlInfo).ID;
                    var changedControl = this.Designer.GetCurrentScreenNode().GetLeafDescendants().ToArray().FirstOrDefault(i => (i.Object as ControlInfo)?.ID == controlID);
                    if (changedControl != null)
                    {
                        changedControl.Name = e.Control.GetDisplayName();
                    }
                }
            });
        }


        /// <summary>
        /// Rebuilds the screen node's label from its ScreenInfo after the screen was renamed.
        /// </summary>
        private void OnDesignerScreenNameChanged(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var screenNode = GetNodeForScreenIndex(this.ViewModel.CurrentScreenIndex);
                var screenInfo = screenNode.Object as ScreenInfo;

                screenNode.Name = screenInfo.ToTreeViewNodeName();
            });
        }


        /// <summary>
        /// Remembers where the press on a toolbox entry happened, relative to the window root.
        /// OnControlMouseMove measures drag distance from this point.
        /// </summary>
        private void OnControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            this.TryRun(() =>
            {
                _dragStartPoint = e.GetPosition(null);
            });
        }


        /// <summary>
        /// A left double-click on a toolbox entry adds that control to the designer without
        /// dragging.
        /// </summary>
        private void OnControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                {
                    var dockPanel = sender as FrameworkElement;
                    // The control type is read from the Tag of the enclosing DockPanel. An empty
                    // string is used when there is no sender element or no Tag.
                    var controlType = dockPanel?.GetParent<DockPanel>().Tag.ToString() ?? string.Empty;
                    // The new control is placed at a fixed point (40, 40). Controls flagged
                    // UseDefaultActionOnDrag then run their default action at once, as they would
                    // after a drop.
                    var originalControl = this.Designer.AddControl(controlType, new Point(40, 40));

                    if (originalControl.UseDefaultActionOnDrag)
                    {
                        originalControl.DefaultAction();
                    }
                }
            });
        }

        /// <summary>
        /// Starts dragging a toolbox entry once the pointer has moved far enough with the left
        /// button held.
        /// </summary>
        private void OnControlMouseMove(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                // NaN marks "no drag pending" after a drag has started. double.Equals is used
                // because it treats NaN as equal to NaN, whereas == would never match.
                if (_dragStartPoint.X.Equals(double.NaN)) { return; }

                var currentPoint = e.GetPosition(null);
                var difference = _dragStartPoint - currentPoint;

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A drag begins only after the pointer moves beyond the system minimum in
                    // either axis. For example, with a 4-pixel minimum, a 3-pixel wobble does not
                    // start one but a 5-pixel move does.
                    if (Math.Abs(difference.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(difference.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var dockPanel = sender as DockPanel;

                        // The payload goes under the "Item" format as "Control|<Tag>", where Tag
                        // holds the toolbox entry's control type.
                        var data = new DataObject("Item", $"{DragDataTypes.Control}|{dockPanel.Tag}");
                        // The entry's first child is expected to be its icon. If it is not, no
                        // feedback handler or custom cursor is set up, and the icon passed to
                        // DoDragDrop is null.
                        var icon = dockPanel.Children[0] as ValriMexIcon;

                        if (icon != null)
                        {
                            icon.GiveFeedback += OnGiveDragDropFeedback;

                            // The drag cursor file is named after the icon and loaded from the
                            // toolbox cursor resources. A lookup that throws leaves the stream
                            // null.
                            string iconName = icon.Icon + ".cur";
                            Stream iconStream = null;

                            try
                            {
                                iconStream = Application.GetResourceStream(new Uri("/Resources/Images/Toolbox/Cursor/" + iconName, UriKind.Relative)).Stream;
                            }
                            catch
                            {
                            }

                            // A null _dragDropCursor means that no custom cursor was found for
                            // this entry.
                            if (iconStream != null)
                            {
                                _dragDropCursor = new Cursor(iconStream);
                            }
                            else
                            {
                                _dragDropCursor = null;
                            }
                        }

                        // The sentinel is reset before the drag runs, so moves that arrive after
                        // it do not start a second drag until the next button press.
                        _dragStartPoint = new Point(double.NaN, double.NaN);

                        try
                        {
                            // DoDragDrop does not return until the drag ends. The finally block
                            // detaches the feedback handler even if the drag throws.
                            DragDrop.DoDragDrop(icon, data, DragDropEffects.Copy);
                        }
                        finally
                        {
                            if (icon != null)
                            {
                                icon.GiveFeedback -= OnGiveDragDropFeedback;
                            }
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Opens the editor that fits a double-clicked tree item: data, script, resource, control
        /// action, query, component master or screen.
        /// </summary>
        private void OnPackageExplorerTreeViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                // The flag lets only the first item that receives a double-click act on it. Later
                // calls for enclosing items are skipped until the flag is cleared below.
                if (!this._treeViewItemDoubleClickHandled)
                {
                    this._treeViewItemDoubleClickHandled = true;

                    var treeViewItem = sender as TreeViewItem;
                    var leaf = (treeViewItem?.Header as TreeViewLeafItem);

                    if (leaf != null)
                    {
                        // Data and variable leaves open the data editor. The six script leaf types
                        // open the script editor, and resource leaves open the resource viewer.
                        if (leaf.Type == TreeViewLeafItemTypes.Data || leaf.Type == TreeViewLeafItemTypes.Variable)
                        {
                            ExecuteCommand(this.ViewModel?.EditDataCommand, leaf);
                            e.Handled = true;
                        }
                        else if (leaf.Type == TreeViewLeafItemTypes.ControlScript ||
                                 leaf.Type == TreeViewLeafItemTypes.RefreshedScript ||
                                 leaf.Type == TreeViewLeafItemTypes.GlobalEventScript ||
                                 leaf.Type == TreeViewLeafItemTypes.ActivationScript ||
                                 leaf.Type == TreeViewLeafItemTypes.TimerScript ||
                                 leaf.Type == TreeViewLeafItemTypes.FunctionScript)
                        {
                            ExecuteCommand(this.ViewModel?.EditScriptCommand, leaf);
                            e.Handled = true;
                        }
                        else if (leaf.Type == TreeViewLeafItemTypes.Resource)
                        {
                            ExecuteCommand(this.ViewModel?.ViewResourceCommand, leaf);
                            e.Handled = true;
                        }
                        else if (leaf.Type == TreeViewLeafItemTypes.Control && leaf.IsControl(out ControlInfo controlInfo))
                        {
                            this.Designer.InvokeAction(controlInfo);
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        var node = (treeViewItem?.Header as TreeViewNodeItem);

                        if (node != null)
                        {
                            if (node.Type == TreeViewNodeItemTypes.Data || node.Type == TreeViewNodeItemTypes.VariableNode)
                            {
                                ExecuteCommand(this.ViewModel?.EditDataCommand, node);
                                e.Handled = true;
                            }
                            else if (node.Type == TreeViewNodeItemTypes.QueryNode)
                            {
                                ExecuteCommand(this.ViewModel?.EditQueryCommand, node);
                                e.Handled = true;
                            }
                            else if (node.Type == TreeViewNodeItemTypes.ComponentMaster)
                            {
                                // A component master is navigated to first, and then its rename
                                // command is run on the same node.
                                NavigateToComponentMaster(node.Object as ComponentDefinitionInfo);
                                ExecuteCommand(ViewModel?.EditComponentNameCommand, node);
                                e.Handled = true;
                            }
                            else if (node.Type == TreeViewNodeItemTypes.Screen && node.Parent != null)
                            {
                                int index = GetScreenIndex(node.Object as ScreenInfo);
                                SetDesignerScreen(index);

                                if (!node.IsHighlighted)
                                {
                                    GetScreenRoot().Unhighlight();
                                    node.IsHighlighted = true;
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }

                // The flag is cleared once the event comes from the item whose header is the
                // tree's first root item, ready for the next double-click.
                if ((e.Source as TreeViewItem).Header == this.PackageExplorerTreeView.Items[0])
                {
                    _treeViewItemDoubleClickHandled = false;
                }
            });
        }


        /// <summary>
        /// Records the press point and the pressed item for OnPackageExplorerTreeViewMouseMove, and
        /// handles selection side effects of clicking in the tree.
        /// </summary>
        private void OnPackageExplorerTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                _dragStartPoint = e.GetPosition(null);

                var treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
                _dragTreeViewItem = treeViewItem;

                var node = (treeViewItem?.Header as TreeViewNodeItem);
                // Clicking a screen that is already selected clears the designer selection and the
                // selection of the screen's direct children, then shows the screen in the property
                // grid.
                if (node != null && node.Type == TreeViewNodeItemTypes.Screen && node.IsSelected)
                {
                    var screenInfo = node.Object as ScreenInfo;
                    if (screenInfo != null)
                    {
                        Designer.DeselectAll();

                        foreach (TreeViewBaseItem child in node.Children)
                        {
                            child.IsSelected = false;
                        }

                        SetPropertyGridObject(screenInfo);
                    }
                }
                else
                {
                    var leaf = (treeViewItem?.Header as TreeViewLeafItem);
                    // Pressing a Hubflow leaf loads its FlowInfo into the flow editor straight
                    // away, before any click completes.
                    if (leaf != null && leaf.Type == TreeViewLeafItemTypes.Hubflow)
                    {
                        var flowInfo = leaf.Object as FlowInfo;
                        if (flowInfo != null)
                        {
                            SetFlowOnEditor(flowInfo);
                        }
                    }
                }

                // On a root node, a press toggles expansion, but not when the press lands on an
                // icon or a button inside the header. A press on an icon stops here with nothing
                // toggled.
                if ((treeViewItem?.Header as TreeViewRootNodeItem) != null)
                {
                    if ((e.OriginalSource as DependencyObject).GetParentOfType<ValriMexIcon>() != null)
                    {
                        return;
                    }

                    if ((e.OriginalSource as DependencyObject).GetParentOfType<ValriMexButton>() == null)
                    {
                        treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
                    }
                }
            });
        }


        /// <summary>
        /// Starts a drag from the package explorer. The payload depends on the type of the selected
        /// node or leaf.
        /// </summary>
        private void OnPackageExplorerTreeViewMouseMove(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_dragStartPoint.X.Equals(double.NaN)) { return; }

                var currentPoint = e.GetPosition(null);
                var difference = this._dragStartPoint - currentPoint;

                if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(difference.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(difference.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    var treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
                    // A drag starts only if the pointer is still over the item that was pressed.
                    // If it has moved onto another item, that item is recorded instead, so a drag
                    // can start from it on a later move.
                    if (treeViewItem != _dragTreeViewItem)
                    {
                        _dragTreeViewItem = treeViewItem;
                        return;
                    }

                    // The payload is built from the tree's SelectedItem, while the item under the
                    // pointer only serves as the drag source.
                    if ((sender as TreeView)?.SelectedItem is TreeViewNodeItem selectedNode)
                    {
                        switch (selectedNode.Type)
                        {
                            // Data folder types all send the fixed "Item"/"Item" pair, which
                            // carries no folder details.
                            case TreeViewNodeItemTypes.FolderDataFile:
                            case TreeViewNodeItemTypes.FolderDataList:
                            case TreeViewNodeItemTypes.FolderDataNetwork:
                            case TreeViewNodeItemTypes.FolderUserData:
                            case TreeViewNodeItemTypes.FolderDataSync:
                            {
                                var data = new DataObject("Item", "Item");
                                DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                break;
                            }
                            case TreeViewNodeItemTypes.Screen:
                            {
                                var screenInfo = selectedNode.Object as ScreenInfo;
                                if (screenInfo != null)
                                {
                                    // Screens are identified in the payload by their node name, as
                                    // "Screen|<name>".
                                    DataObject data = new DataObject("Item", $"{DragDataTypes.Screen}|{selectedNode.Name}");
                                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                }

                                break;
                            }

                            case TreeViewNodeItemTypes.GroupFolder:
                            {
                                var controlGroupInfo = selectedNode.Object as ControlGroupInfo;
                                if (controlGroupInfo != null)
                                {
                                    // Groups are identified by the index of their screen and
                                    // their ID, as the group drop reads them.
                                    DataObject data = new DataObject("ControlGroup", $"{DragDataTypes.ControlGroup}|{selectedNode.GetPathIndices()}");
                                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                }

                                break;
                            }
                            case TreeViewNodeItemTypes.ComponentFolder:
                            {
                                var controlGroupInfo = selectedNode.Object as ControlGroupInfo;
                                if (controlGroupInfo != null)
                                {
                                    DataObject data = new DataObject("ControlGroup", $"{DragDataTypes.ComponentGroup}|{selectedNode.GetPathIndices()}");
                                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                }

                                break;
                            }
                            case TreeViewNodeItemTypes.VariableNode:
                            {
                                var variableInfo = selectedNode.Object as DataElementInfo;
                                if (variableInfo != null)
                                {
                                    // Variables travel under the "Item" format with their key, as
                                    // the item drop reads them (GetVariableItem).
                                    DataObject data = new DataObject("Item", $"{DragDataTypes.Variable}|{selectedNode.Data}");
                                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                }

                                break;
                            }
                            // These node types use their type name as both format and data. None
                            // of the formats tested by this tree's own drag-enter and drag-over
                            // handlers match, so this tree gives such drags no effect.
                            case TreeViewNodeItemTypes.Data:
                            case TreeViewNodeItemTypes.QueryNode:
                            case TreeViewNodeItemTypes.ComponentMaster:
                            case TreeViewNodeItemTypes.ComponentInstance:
                            {
                                DataObject data = new DataObject(selectedNode.Type.ToString(), selectedNode.Type.ToString());
                                DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                                break;
                            }
                        }
                    }
                    else if ((sender as TreeView)?.SelectedItem is TreeViewLeafItem selectedLeaf)
                    {
                        if (selectedLeaf.Type == TreeViewLeafItemTypes.Control)
                        {
                            ControlInfo controlInfo;
                            // When the leaf does not resolve to a ControlInfo, controlInfo stays
                            // null. The payload then ends with an empty ID, and the drag is
                            // allowed no effects.
                            var canDrag = selectedLeaf.IsControl(out controlInfo);

                            // The payload is "Control|screenIndex|controlID", as the control
                            // drop reads it.
                            var screenIndex = GetScreenIndex(selectedLeaf.GetParentScreenNode()?.Object as ScreenInfo);
                            var data = new DataObject("Control", $"{DragDataTypes.Control}|{screenIndex}|{controlInfo?.ID}");
                            DragDrop.DoDragDrop(treeViewItem, data, canDrag ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None);
                        }
                        else if (selectedLeaf.Type == TreeViewLeafItemTypes.Resource)
                        {
                            // Resource and Hubflow leaves send only their type name under "Item",
                            // with nothing that identifies which resource or flow is dragged.
                            var data = new DataObject("Item", TreeViewLeafItemTypes.Resource.ToString());
                            DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                        }
                        else if (selectedLeaf.Type == TreeViewLeafItemTypes.Hubflow)
                        {
                            var data = new DataObject("Item", TreeViewLeafItemTypes.Hubflow.ToString());
                            DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy | DragDropEffects.Move);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Decides whether the dragged data may be dropped where the pointer enters the tree, and
        /// updates the drop position marker.
        /// </summary>
        private void OnPackageExplorerTreeViewDragEnter(object sender, DragEventArgs e)
        {
            this.TryRun(() =>
            {
                // Only events whose Source is the tree itself are processed here and marked
                // handled.
                if (e.Source == this.PackageExplorerTreeView)
                {
                    // Drops are refused while AreMultipleWindowsOpen reports other windows for
                    // this one.
                    if (Application.Current.AreMultipleWindowsOpen(this))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        bool showMenu = true;
                        var treeViewControl = sender as TreeView;
                        var treeViewItemControl = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();

                        // Formats are tested in a fixed order: Item, Folder, Control,
                        // ControlGroup, MultiControls, then files. The first format present
                        // decides which CanDrop check runs.
                        if (e.Data.GetDataPresent("Item"))
                        {
                            if (!CanDropItemOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Item") as string))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("Folder"))
                        {
                            if (!CanDropFolderOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Folder") as string))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("Control"))
                        {
                            if (!CanDropControlOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Control") as string, ref showMenu))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("ControlGroup"))
                        {
                            var dragData = e.Data.GetData("ControlGroup") as string;

                            // A group drop is refused if the generic group check fails, or if
                            // IsComponentInstanceDropOnGroupBlocked rejects a component instance
                            // on this target.
                            if (!CanDropControlGroupOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, dragData, ref showMenu) || this.IsComponentInstanceDropOnGroupBlocked(treeViewItemControl, e, dragData))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("MultiControls"))
                        {
                            var dragData = e.Data.GetData("MultiControls") as string;
                            if (!CanDropMultiControlsOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, dragData, ref showMenu))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                        {
                            // Dropped files are accepted without a check here, and the feedback
                            // overlay is shown. Drag-leave and drop hide it again.
                            this.PackageExplorerDropFeedbackLayer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }

                        // The CanDrop checks for controls, groups and multiple controls can clear
                        // showMenu through ref before the drop position marker is set.
                        SetDropPosition(treeViewItemControl, e, showMenu);
                    }

                    e.Handled = true;
                }
            });
        }


        /// <summary>
        /// Repeats the drag-enter checks on every move so the effect follows the item under the
        /// pointer. Unlike drag-enter, it does not change the file overlay.
        /// </summary>
        private void OnPackageExplorerTreeViewDragOver(object sender, DragEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.Source == this.PackageExplorerTreeView)
                {
                    if (Application.Current.AreMultipleWindowsOpen(this))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        bool showMenu = true;
                        var treeViewControl = sender as TreeView;
                        var treeViewItemControl = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();

                        if (e.Data.GetDataPresent("Item"))
                        {
                            if (!CanDropItemOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Item") as string))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("Folder"))
                        {
                            if (!CanDropFolderOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Folder") as string))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("Control"))
                        {
                            if (!CanDropControlOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Control") as string, ref showMenu))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("ControlGroup"))
                        {
                            var dragData = e.Data.GetData("ControlGroup") as string;

                            if (!CanDropControlGroupOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, dragData, ref showMenu) || this.IsComponentInstanceDropOnGroupBlocked(treeViewItemControl, e, dragData))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (e.Data.GetDataPresent("MultiControls"))
                        {
                            var dragData = e.Data.GetData("MultiControls") as string;
                            if (!CanDropMultiControlsOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, dragData, ref showMenu))
                            {
                                e.Effects = DragDropEffects.None;
                            }
                        }
                        else if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                        {
                            e.Effects = DragDropEffects.None;
                        }

                        SetDropPosition(treeViewItemControl, e, showMenu);
                    }

                    e.Handled = true;
                }
            });
        }


        /// <summary>
        /// Hides the file overlay and clears the drop position marker when the drag leaves.
        /// </summary>
        private void OnPackageExplorerTreeViewDragLeave(object sender, DragEventArgs e)
        {
            this.TryRun(() =>
            {
                this.PackageExplorerDropFeedbackLayer.Visibility = Visibility.Collapsed;
                ResetDropPosition(e);

                e.Handled = true;
            });
        }

        /// <summary>
        /// Completes a drop on the package explorer: files become resources, and the other formats
        /// go to their Drop methods in the same order the drag checks use.
        /// </summary>
        private async void OnPackageExplorerTreeViewDropAsync(object sender, DragEventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async () =>
            {
                if (sender is TreeView treeViewControl && treeViewControl == this.PackageExplorerTreeView)
                {
                    this.PackageExplorerDropFeedbackLayer.Visibility = Visibility.Collapsed;
                    var treeViewItemControl = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
                    var dropPosition = DropPosition.Undefined;

                    if (treeViewItemControl != null)
                    {
                        // The drop position stored on the target item is read before that item's
                        // marker is reset. Control, group and multi-control drops need it, and it
                        // stays Undefined when no item is under the pointer.
                        dropPosition = (DropPosition)treeViewItemControl.GetValue(DragDropProperties.DropPositionForTargetProperty);
                        ResetDropPosition(treeViewItemControl);
                    }

                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length != 0)
                        {
                            // The fourth child of the first root node is used as the resources
                            // root when the drop target is not itself a resource node.
                            var resourcesRoot = (((ItemsControl)this.PackageExplorerTreeView).Items[0] as TreeViewNodeItem).Children[3] as TreeViewNodeItem;
                            var dropTargetNode = (treeViewItemControl as FrameworkElement)?.DataContext as TreeViewNodeItem;
                            // A non-resource target is discarded, so files dropped on, say, a
                            // screen node go to the resources root.
                            if (dropTargetNode != null && !IsResourceNode(dropTargetNode))
                            {
                                dropTargetNode = null;
                            }

                            // Each file is validated on its own, so invalid files are skipped
                            // while valid ones are still added. Files are added one after another,
                            // each awaited before the next.
                            foreach (string file in files)
                            {
                                if (this.IsResourceFileValid(string.Empty, file, true, false))
                                {
                                    await this.AddOrUpdateResourceAsync(string.Empty, file, dropTargetNode ?? resourcesRoot).ConfigureAwait(true);
                                }
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent("Item"))
                    {
                        // Item and folder drops are passed only the target item, without a drop
                        // position.
                        this.DropItemOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Item") as string);
                    }
                    else if (e.Data.GetDataPresent("Folder"))
                    {
                        this.DropFolderOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Folder") as string);
                    }
                    else if (e.Data.GetDataPresent("Control"))
                    {
                        // Control, group and multi-control drops receive the drop position, so
                        // they can be placed before, after or inside the target item.
                        this.DropControlOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("Control") as string, dropPosition);
                    }
                    else if (e.Data.GetDataPresent("ControlGroup"))
                    {
                        this.DropControlGroupOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("ControlGroup") as string, dropPosition);
                    }
                    else if (e.Data.GetDataPresent("MultiControls"))
                    {
                        this.DropMultipleControlsOnPackageExplorerTreeView(treeViewControl, treeViewItemControl, e.Data.GetData("MultiControls") as string, dropPosition);
                    }

                    e.Handled = true;
                }
            });
        }
        #endregion
    }
}
