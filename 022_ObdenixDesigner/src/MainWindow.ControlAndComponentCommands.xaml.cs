#if PB_X64
using CefSharp;
using MessageBox = System.Windows.MessageBox;
#else
#endif
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.ViewModels;
using Serilog;
using Newtonsoft.Json.Linq;
using Path = System.IO.Path;
using Size = System.Windows.Size;
using Obdenix.Designer.UI.UndoManager;
using System.Security.Cryptography;
using Obdenix.Localization;
using Obdenix.Designer.UI.UndoManager.Actions;
using System.Web;
using System.Drawing;
using Rectangle = Obdenix.Designer.DataModels.RectangleInfo;
using Syncfusion.XlsIO;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        #region Move/Clone screens

        private void OnDuplicateScreenCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewNodeItem screenNode = e.Item as TreeViewNodeItem;
                if (screenNode != null)
                {
                    ScreenInfo screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                    {
                        // Safe original title in context for notifying undo/redo actions about an applied change
                        ObjectContext.Set("OriginalElementTitle", screen.Title);

                        string duplicatedScreenTitle = NameHelper.CreateUniqueName(screen.Title, ViewModel.Package.Screens.Select(n => n.Title).ToArray());

                        var dlg = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_DuplicateScreen"), duplicatedScreenTitle, ResourcesHelper.GetValue("_General_ScreenTitle"), ValidateScreenName, true);
                        dlg.Owner = this;
                        if (dlg.ShowDialog() == true)
                        {
                            GetScreenRoot().Unhighlight();

                            ViewModel.DuplicateScreen(screenNode, screen, dlg.NewValue);
                            SetDesignerScreenWithSelectionInPackageExplorer(ViewModel.Package.Screens.Count - 1);
                        }
                    }
                }
            });
        }

        private void OnDuplicateScreenOnlyFixedControlsCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewNodeItem screenNode = e.Item as TreeViewNodeItem;
                if (screenNode != null)
                {
                    ScreenInfo screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                    {
                        // Safe original title in context for notifying undo/redo actions about an applied change
                        ObjectContext.Set("OriginalElementTitle", screen.Title);

                        string duplicatedScreenTitle = NameHelper.CreateUniqueName(screen.Title, ViewModel.Package.Screens.Select(n => n.Title).ToArray());
                        var dlg = new GeneralTextInputDialog(ResourcesHelper.GetValue("_General_DuplicateScreen"), duplicatedScreenTitle, ResourcesHelper.GetValue("_General_ScreenTitle"), ValidateScreenName, true);
                        dlg.Owner = this;

                        if (dlg.ShowDialog() == true)
                        {
                            GetScreenRoot().Unhighlight();
                            ViewModel.DuplicateScreenOnlyFixedControls(screenNode, screen, dlg.NewValue);
                            SetDesignerScreenWithSelectionInPackageExplorer(ViewModel.Package.Screens.Count - 1);
                        }
                    }
                }
            });
        }

        private void OnMoveScreenUpCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (e.Item is TreeViewNodeItem screenNode)
                {
                    var screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                        ViewModel.MoveScreen(screenNode, screen, true);
                }
            });
        }

        private void OnMoveScreenDownCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewNodeItem screenNode = e.Item as TreeViewNodeItem;
                if (screenNode != null)
                {
                    ScreenInfo screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                    {
                        ViewModel.MoveScreen(screenNode, screen, false);
                    }
                }
            });
        }

        #endregion

        #region Screen Controls

        private void OnShowAllScreenControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var screenNode = e.Item as TreeViewNodeItem;
                if (screenNode != null)
                {
                    var screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                    {
                        foreach (var control in screen.Controls)
                        {
                            this.Designer.ShowOrHideControlIfPossible(control, true, true);
                        }
                    }
                }
            });
        }

        private void OnUnlockAllScreenControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var screenNode = e.Item as TreeViewNodeItem;
                if (screenNode != null)
                {
                    var screen = screenNode.Object as ScreenInfo;
                    if (screen != null)
                    {
                        foreach (var control in screen.Controls)
                        {
                            this.Designer.LockOrUnlockControlIfPossible(control, newFixedState: false, unlockGroup: true);
                        }
                    }
                }
            });
        }

        private void OnDeleteControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.RemoveSelectedItems();
            });
        }

        private void OnDeleteControlGroupCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.RemoveSelectedItems();
            });
        }

        #endregion

        #region Components

        private void OnCreateComponentShortcutCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = this.Designer?.SelectedControlModels?.Any() == true;
            }
            catch
            {
                e.CanExecute = false;
            }
        }

        private void OnCreateComponentShortcutExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var selectedModels = this.Designer.SelectedControlModels.ToArray();
            if (selectedModels.Length == 0)
                return;

            var groups = selectedModels.Select(m => m.GroupNumber).Distinct().ToArray();
            if (groups.Length == 1 && groups[0] > 0 &&
                this.Designer.Model is ScreenInfo screen &&
                screen.Groups.Get(groups[0]) is ControlGroupInfo group && group.ComponentInstanceId == null)
            {
                var componentItem = new TreeViewNodeItem(group.Name, TreeViewNodeItemTypes.ControlGroup)
                {
                    Object = group
                };
                OnCreateComponentCommandExecuted(sender, new TreeViewItemEventArgs(componentItem));
            }
            else
            {
                OnCreateComponentFromSelectionCommandExecuted(sender, EventArgs.Empty);
            }
        }

        private async void OnCreateComponentFromSelectionCommandExecuted(object sender, EventArgs e)
        {
            await this.TryRunWithDispatcherAsync(async () =>
            {
                var selectedControls = this.Designer.SelectedItems.Cast<DesignerControl>().ToArray();
                if (selectedControls.Length == 0)
                    return;

                var newGroup = Helpers.ControlGroupingHelper.CreateNewGroupFromSelection(this.Designer, ViewModel.CurrentScreenIndex, true, out var groupBounds);
                if (newGroup == null)
                    return;

                await Dispatcher.InvokeAsync(
                    () => SelectGroupOnly(newGroup),
                    DispatcherPriority.Normal).Task;

                CreateComponentFromGroup(newGroup);
            });
        }

        private void OnCreateComponentCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var groupNode = e.Item as TreeViewNodeItem;
                if (groupNode != null)
                {
                    var group = groupNode.Object as ControlGroupInfo;
                    if (group != null)
                    {
                        CreateComponentFromGroup(group);
                    }
                }
            });
        }

        private void CreateComponentFromGroup(ControlGroupInfo group)
        {
            var screen = this.Designer.Model as ScreenInfo;
            if (screen == null)
                return;

            var existingNames = ObdenixProject.Package?.ComponentDefinitions?.Select(d => d.Name) ?? Enumerable.Empty<string>();
            var dlg = new CreateComponentDialog(NameHelper.CreateUniqueName("Comp1", existingNames.ToArray()), existingNames.ToArray());
            if (dlg.ShowDialog() != true)
                return;

            // Flatten nested subgroups first, so their controls also become part
            // of the component
            if (group.Groups.Count > 0)
            {
                foreach (var descendant in group.GetDescendantGroups().ToList())
                {
                    foreach (var control in screen.Controls.Where(c => c.GroupNumber == descendant.ID).ToList())
                    {
                        control.GroupNumber = group.ID;
                    }
                }
                group.Groups.Clear();
            }

            var controls = screen.Controls.Where(c =>
            {
                var allGroupIds = new HashSet<int> { group.ID };
                foreach (var d in group.GetDescendantGroups()) allGroupIds.Add(d.ID);
                return allGroupIds.Contains(c.GroupNumber);
            });
            var result = ComponentHelper.CreateComponentFromGroup(screen, group, controls, dlg.ComponentName);

            if (result != null)
            {
                result.Color = dlg.SelectedColorHex;

                // Record for undo
                var instance = ObdenixProject.Package?.ComponentInstances?.GetByComponentId(result.ComponentId)?.FirstOrDefault();
                if (instance != null)
                {
                    int screenIndex = ViewModel.CurrentScreenIndex;
                    App.UndoManager.Add(new Obdenix.Designer.UI.UndoManager.Actions.CreateComponentAction(
                        screenIndex, result, instance, group.ID));
                }

                ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                DesignerControlContainer.RefreshComponentsToolbar();
            }
        }

        private void OnResetComponentToMasterCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var groupNode = e.Item as TreeViewNodeItem;
                if (groupNode?.Object is ControlGroupInfo group)
                {
                    var instance = ComponentHelper.GetInstanceForGroup(group);
                    if (instance != null)
                    {
                        var previousOverrides = new HashSet<string>(instance.OverriddenProperties);
                        var previousRemovedIds = new List<string>(instance.RemovedMasterControlIds);
                        var previousZOrder = instance.HasZOrderOverride;

                        var values = ComponentHelper.ResetToMaster(instance);
                        bool hadRemovedControls = previousRemovedIds.Count > 0;

                        if (values != null || hadRemovedControls || previousZOrder)
                        {
                            App.UndoManager.Add(new Obdenix.Designer.UI.UndoManager.Actions.ResetComponentToMasterAction(
                                instance.InstanceId,
                                values ?? new Dictionary<string, object>(),
                                previousOverrides,
                                previousRemovedIds,
                                previousZOrder));

                            // If master removals or Z-order changes were applied, reload the screen
                            // so restored or reordered controls appear correctly
                            if (hadRemovedControls || previousZOrder)
                            {
                                if (this.Designer.Model is ScreenInfo screen)
                                    this.Designer.LoadFromModel(screen);
                                ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                            }
                        }
                    }
                }
            });
        }

        private void OnDetachComponentCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var groupNode = e.Item as TreeViewNodeItem;
                if (groupNode?.Object is ControlGroupInfo group)
                {
                    var instance = ComponentHelper.GetInstanceForGroup(group);
                    if (instance != null)
                    {
                        App.UndoManager.Add(new Obdenix.Designer.UI.UndoManager.Actions.DetachComponentAction(instance, group.ID));
                        ComponentHelper.DetachInstance(instance);
                        ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                    }
                }
            });
        }

        private void OnSetAsMasterComponentCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var groupNode = e.Item as TreeViewNodeItem;
                if (groupNode?.Object is ControlGroupInfo group)
                {
                    var instance = ComponentHelper.GetInstanceForGroup(group);
                    if (instance != null)
                    {
                        ComponentHelper.SetMasterInstance(instance.ComponentId, instance.InstanceId);
                        ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                    }
                }
            });
        }

        private void OnDeleteComponentCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var definitionNode = e.Item as TreeViewNodeItem;
                if (definitionNode?.Object is ComponentDefinitionInfo definition)
                {
                    // Confirm deletion if instances exist
                    var instances = ComponentHelper.GetInstances(definition.ComponentId).ToList();
                    if (instances.Count > 0)
                    {
                        if (!Helpers.MessageBoxHelper.Confirm(this,
                            ResourcesHelper.GetValue("DeleteComponent_ConfirmDetach_0_", definition.Name)))
                            return;
                    }

                    ComponentHelper.DeleteComponent(definition);
                    ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                    DesignerControlContainer.RefreshComponentsToolbar();
                }
            });
        }

        private void OnShowComponentInstancesCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var definitionNode = e.Item as TreeViewNodeItem;
                if (definitionNode?.Object is ComponentDefinitionInfo definition)
                {
                    var instances = ComponentHelper.GetInstances(definition.ComponentId).ToList();
                    string message = ResourcesHelper.GetValue("ComponentInstances_Message_0_1_", definition.Name, instances.Count);
                    Helpers.MessageBoxHelper.Show(this, message);
                }
            });
        }

        private void OnEditComponentNameCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRun(() =>
            {
                var definitionNode = e.Item as TreeViewNodeItem;
                if (definitionNode?.Object is ComponentDefinitionInfo component)
                {
                    var existingNames = ObdenixProject.Package?.ComponentDefinitions
                        ?.Where(d => d != component).Select(d => d.Name) ?? Enumerable.Empty<string>();
                    var dlg = new GeneralTextInputDialog(ResourcesHelper.GetValue("Component_Rename_Title"),
                        component.Name, ResourcesHelper.GetValue("_General_ComponentName"),
                        newName => !string.IsNullOrWhiteSpace(newName) &&
                            !existingNames.Contains(newName, StringComparer.OrdinalIgnoreCase))
                    {
                        Owner = this
                    };
                    if (dlg.ShowDialog() != true)
                        return;

                    string oldName = component.Name;
                    component.Name = dlg.NewValue;

                    var instances = ComponentHelper.GetInstances(component.ComponentId);
                    ComponentHelper.SyncMasterRenameIfMaster(component);
                    ComponentHelper.SyncAllInstances(instances);

                    // Update all screens referencing this component
                    ViewModel.CreatePackageExplorerItems(ObdenixProject.Package);
                    DesignerControlContainer.RefreshComponentsToolbar();

                    // Record for undo
                    var renameAction = new UI.UndoManager.Actions.RenameComponentAction(component.ComponentId, oldName, component.Name);
                    App.UndoManager.Add(renameAction, true);
                }
            });
        }

        #endregion

        private void OnCopyControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.CopySelectedControlsOrGroupsToClipboard();
            });
        }

        private void OnCopyControlGroupCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.CopySelectedControlsOrGroupsToClipboard();
            });
        }

        private void OnShowOrHideControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (e.Item is ControlInfo control)
                {
                    Designer.ShowOrHideControlIfPossible(control);
                }
                else if (e.Item is TreeViewLeafItem leafItem)
                {
                    if (leafItem.IsControl(out control))
                    {
                        Designer.ShowOrHideControlIfPossible(control);
                    }
                }
            });
        }

        private void OnShowControlGroupCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (ControlProperties.SelectedElement is MultipleSelectionInfo multipleSelection &&
                    !multipleSelection.IsVisibilityLocked)
                {
                    multipleSelection.Visibility = true;
                    this.RefreshPropertyGridObjectIfMultipleSelection();
                }
            });
        }

        private void OnHideControlGroupCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (ControlProperties.SelectedElement is MultipleSelectionInfo multipleSelection &&
                    !multipleSelection.IsVisibilityLocked)
                {
                    multipleSelection.Visibility = false;
                    this.RefreshPropertyGridObjectIfMultipleSelection();
                }
            });
        }

        private void OnFrameControlOrGroupCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                ControlGroupInfo newGroup = null;
                var screenIndex = Current.ViewModel.CurrentScreenIndex;

                using (App.UndoManager.BeginScopeWithGeneralCompositeAction(screenIndex, ResourcesHelper.GetValue("UndoManager_FramedControlGroupInHierarchy_0", "#[ONSCREEN]#"), true))
                {
                    Rect bounds;
                    newGroup = Helpers.ControlGroupingHelper.CreateNewGroupFromSelection(this.Designer, ViewModel.CurrentScreenIndex, true, out bounds);

                    var groupControls = this.Designer.GetControlsForGroup(newGroup.ID).ToArray();

                    // Following implementation moves controls in addition to framing them (enlarging bounds),
                    // if a control is partially located outside of parent's bounds after enlargement.

                    // Restrict enlarged bounds to available screen space and shift controls as far as possible towards where they would need to be optimally
                    var surface = (FrameworkElement)this.Designer.GetSurface();
                    var availableWidth = surface.ActualWidth;
                    var availableHeight = surface.ActualHeight;
                    bounds.Inflate(new Size(20.0, 20.0));

                    var offsetX = 0.0;
                    var offsetY = 0.0;

                    if (bounds.Right > availableWidth)
                    {
                        var delta = bounds.Right - availableWidth;
                        if (bounds.Left - delta < 0.0)
                        {
                            bounds.X = 0.0;
                            bounds.Width = availableWidth;
                        }
                        else
                        {
                            offsetX = -delta;
                            bounds.X -= delta;
                        }
                    }

                    if (bounds.Left < 0.0)
                    {
                        var delta = -bounds.Left;
                        if (bounds.Right + delta > availableWidth)
                        {
                            bounds.X = 0.0;
                            bounds.Width = availableWidth;
                        }
                        else
                        {
                            offsetX = delta;
                            bounds.X += delta;
                        }
                    }

                    if (bounds.Bottom > availableHeight)
                    {
                        var delta = bounds.Bottom - availableHeight;
                        if (bounds.Top - delta < 0.0)
                        {
                            bounds.Y = 0.0;
                            bounds.Height = availableHeight;
                        }
                        else
                        {
                            offsetY = -delta;
                            bounds.Y -= delta;
                        }
                    }

                    if (bounds.Top < 0.0)
                    {
                        var delta = -bounds.Top;
                        if (bounds.Bottom + delta > availableHeight)
                        {
                            bounds.Y = 0.0;
                            bounds.Height = availableHeight;
                        }
                        else
                        {
                            offsetY = delta;
                            bounds.Y += delta;
                        }
                    }

                    if (offsetX != 0.0 || offsetY != 0.0)
                    {
                        foreach (var control in groupControls)
                        {
                            var oldLocation = new System.Windows.Point(control.Margin.Left, control.Margin.Top);
                            var newLocation = new System.Windows.Point(oldLocation.X + offsetX, oldLocation.Y + offsetY);
                            control.UpdateBounds(newLocation, new Size(control.ActualWidth, control.ActualHeight));

                            var undoMovement = new MovedControlAction(screenIndex, control, oldLocation, newLocation);
                            App.UndoManager.Add(undoMovement);
                        }
                    }

                    var controlModel = new RectangleInfo()
                    {
                        Width = bounds.Width,
                        Height = bounds.Height,
                        Margin = new ThicknessInfo(bounds.Left, bounds.Top)
                    };

                    var indexInGroup = this.Designer.GetCurrentScreenNode().CalculateControlIndexInGroupForSurface(newGroup.ID, firstIndex: true);
                    this.Designer.AddControlAtBottom(controlModel, indexInGroup, newGroup.ID);
                }

                if (newGroup != null)
                {
                    Designer.DeselectAll();

                    Dispatcher.InvokeAsync(() =>
                    {
                        this.Designer.SelectGroup(newGroup);
                    }, DispatcherPriority.Normal);
                }
            });
        }

        private void OnGroupControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.GroupOrUngroupSelection();
            });
        }

        private void OnLockControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (e.Item is ControlInfo control)
                {
                    Designer.LockOrUnlockControlIfPossible(control);
                }
                else if (e.Item is TreeViewNodeItem groupNode)
                {
                    if (groupNode.IsGroup(out ControlGroupInfo group))
                    {
                        Designer.LockOrUnlockControlGroupIfPossible(group);
                    }
                }
            });
        }
    }
}
