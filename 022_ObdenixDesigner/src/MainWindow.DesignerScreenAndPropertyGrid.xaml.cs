/*
 * Finds package explorer tree items by name, keeps the designer, the explorer tree and the
 * property grid in step when the user switches screens or selects controls, and builds resource
 * context menu items. The property grid shows a DesignerControl, a plain model, or a shared
 * MultipleSelectionInfo proxy held in _multipleSelectionModel. Edits made to that proxy are copied
 * by UpdateMultipleSelectionControls onto every selected control, and the changes are collected
 * into one undo action. The file also shows a short-lived fading debug message, creates a package
 * from a local template, and runs the edit dialog for global event scripts, which adds, updates or
 * removes the event in the package.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using Syncfusion.Windows.Tools;
using System.Reflection;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Thickness = System.Windows.Thickness;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.Dialogs;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Core;
using Obdenix.Localization;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// Searches for an item in either data or variables or queries
        /// in the root of the tree view for the current project.
        /// </summary>
        /// <param name="data"> Name of the item </param>
        /// <returns> Returns null or the first item that matches in the
        /// tree view for the current project.
        /// </returns>
        internal TreeViewBaseItem GetDataOrVariableOrQueryItem(string data)
        {
            // The categories are searched in a fixed order: data, then variables, then queries. A
            // name that exists in more than one category resolves to the data item, and null comes
            // back only when all three lookups find nothing.
            return GetDataItem(data) ?? GetVariableItem(data) ?? GetQueryItem(data);
        }

        /// <param name="data">
        /// This is NOT the full name of the folder, but only the name of the folder without path or directory separator
        /// The full name can be composed, as for screens or files
        /// </param>
        internal TreeViewNodeItem GetVariableFolderNode(string data)
        {
            // The match is on the short folder name, ignoring case, and the first node in
            // enumeration order wins. Two folders with the same name under different parents
            // therefore resolve to whichever one GetVariableFolderNodes yields first. A null
            // argument matches nothing, so the result is null.
            return TreeViewItemExtensions.GetVariableFolderNodes(GetVariableRoot())
                .FirstOrDefault(n =>
                    n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }

        /// <param name="data">
        /// This is NOT the full name of the element, but only the name of the function without path or directory separator
        /// The full name can be composed, as for screens or files
        /// </param>
        internal TreeViewLeafItem GetGlobalFunctionItem(string data)
        {
            // Matching works like the folder lookups: short name, case ignored, first hit in
            // enumeration order.
            return TreeViewItemExtensions.GetGlobalFunctionItems(GetGlobalFunctionsScriptRoot())
                .FirstOrDefault(n =>
                    n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Searches for a resource in the resource folder of the
        /// current project.
        /// </summary>
        /// <param name="data">
        /// This is NOT the full name of the element, but only the name of the resource without path or directory separator
        /// The full name can be composed, as for screens or files
        /// </param>
        /// <returns>
        /// Returns null or the first resource that matches in the provided
        /// TreeViewResourceItem for the current project.
        /// </returns>
        internal TreeViewLeafItem GetResourceItem(string data)
        {
            // The enumeration starts at the resource root; for an unknown name, FirstOrDefault
            // returns null.
            return TreeViewItemExtensions.GetResourceItems(GetResourceRoot())
                .FirstOrDefault(n =>
                    n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }


        /// <param name="data">
        /// This is NOT the full name of the folder, but only the name of the folder without path or directory separator
        /// The full name can be composed, as for screens or files
        /// </param>
        internal TreeViewNodeItem GetResourceFolderNode(string data)
        {
            // Resource folders use the same rule as variable folders, so two folders with the same
            // name cannot be told apart here.
            return TreeViewItemExtensions.GetResourceFolderNodes(GetResourceRoot())
                .FirstOrDefault(n =>
                    n.Data.Equals(data, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Takes the first screen node in tree order; returns null when the screen root has no
        /// screen nodes.
        /// </summary>
        internal TreeViewNodeItem GetNodeForFirstLogicalScreen()
        {
            return TreeViewItemExtensions.GetScreenNodes(GetScreenRoot()).FirstOrDefault();
        }

        /// <summary>
        /// Same as the first-screen lookup but takes the last node, also null on an empty tree.
        /// </summary>
        internal TreeViewNodeItem GetNodeForLastLogicalScreen()
        {
            return TreeViewItemExtensions.GetScreenNodes(GetScreenRoot()).LastOrDefault();
        }

        /// <summary>
        /// Maps each tree node back to its position in the package's screen list and returns the
        /// first node whose position equals index.
        /// </summary>
        internal TreeViewNodeItem GetNodeForScreenIndex(int index)
        {
            foreach (TreeViewNodeItem node in TreeViewItemExtensions.GetScreenNodes(GetScreenRoot()))
            {
                if (GetScreenIndex(node.Object as ScreenInfo) == index)
                {
                    return node;
                }
            }
            // Reached when no node maps to the index, including when the index is out of range.
            return null;
        }


        #region Delete elements and update references
        /// Gets a message about the scripts using this screen
        private string GetScreenInScriptsUsageMessage(string screenTitle)
        {
            return ScriptHelper.GetScreenInScriptsUsageMessage(ViewModel.Package, screenTitle);
        }

        /// Gets a message about the scripts using this element
        private string GetElementInScriptsUsageMessage(string elementName)
        {
            return ScriptHelper.GetElementInScriptsUsageMessage(ViewModel.Package, elementName);
        }

        /// Gets a message about the scripts using this flow
        private string GetFlowInScriptsUsageMessage(string flowName)
        {
            return ScriptHelper.GetFlowInScriptsUsageMessage(ViewModel.Package, flowName);
        }

        /// <summary>
        /// Like the other helpers in this region, the message is built from every script in the
        /// current package.
        /// </summary>
        private string GetFunctionInScriptsUsageMessage(string functionName)
        {
            return ScriptHelper.GetFunctionInScriptsUsageMessage(ViewModel.Package, functionName);
        }

        /// Gets a message about the scripts using any of the folder's variables
        private string GetFolderVariablesInScriptsUsageMessage(TreeViewNodeItem treeViewNodeItem)
        {
            return ScriptHelper.GetFolderVariablesInScriptsUsageMessage(ViewModel.Package, treeViewNodeItem);
        }

        #endregion

        public void SetDesignerScreen(ScreenInfo screen)
        {
            if (screen != null)
            {
                // IndexOf gives -1 for a screen that is not in the current package, and such a
                // screen is ignored.
                int index = ViewModel.Package.Screens.IndexOf(screen);

                if (index >= 0)
                {
                    // Selecting the screen that is already current does nothing, so the designer
                    // is not reloaded and its zoom and property grid stay as they are.
                    if (index != ViewModel.CurrentScreenIndex)
                    {
                        SetDesignerScreen(index);
                    }
                }
            }
        }

        public void SetDesignerScreen(int index)
        {
            int count = ViewModel.Package.Screens.Count;

            // An out-of-range index, or a package with no screens, makes the call a silent no-op.
            if (count > 0 && index >= 0 && index < count)
            {
                ScreenInfo screen = ViewModel.Package.Screens[index];

                HideZOrderSlider();

                ViewModel.CurrentScreenIndex = index;
                ScreensQuickAccessControl.CurrentScreenIndex = index;
                // The package's screen size is pushed to the designer before the screen model is
                // loaded, and zoom-to-fill runs only after loading, once the new content is in
                // place.
                SetDesignerScreenSize();
                Designer.LoadFromModel(screen);
                Designer.AnimatedZoomToFill();
                // The screen itself becomes the grid object through the model-only overload. No
                // DesignerControl is shown, and the undo manager is pointed at the screen model.
                this.SetPropertyGridObject((IPropertyGridBrowsable)screen);
                // Requests a generation-2 collection after each screen switch; in Optimized mode
                // the runtime may decide the collection is not worth doing and skip it.
                GC.Collect(2, GCCollectionMode.Optimized);
            }
        }

        public void SetDesignerScreenWithSelectionInPackageExplorer(int screenIndex)
        {
            int count = ViewModel.Package.Screens.Count;

            if (count > 0 && screenIndex >= 0 && screenIndex < count)
            {
                // SetDesignerScreen does nothing when screenIndex is already current, but the tree
                // selection below is still brought in line.
                SetDesignerScreen(screenIndex);
                TreeViewNodeItem node = GetNodeForScreenIndex(screenIndex);
                // A node that is already highlighted is left alone. Otherwise every highlight
                // under the screen root is cleared first, so only this node ends up highlighted
                // and selected.
                if (!node.IsHighlighted)
                {
                    GetScreenRoot().Unhighlight();
                    node.IsSelected = true;
                    node.IsHighlighted = true;
                }
                // Focus goes back to the designer canvas after the tree has been updated.
                Designer.Focus();
            }
        }

        private void SetDesignerScreenSize()
        {
            ScreenSizeInfo size = ViewModel.Package.ScreenSize;

            // Each dimension is written only when it differs, so an unchanged size causes no
            // property assignment on the designer.
            if (Designer.ScreenWidth != size.Width)
            {
                Designer.ScreenWidth = size.Width;
            }

            if (Designer.ScreenHeight != size.Height)
            {
                Designer.ScreenHeight = size.Height;
            }
        }

        public void SetDesignerSelectedControl(ControlInfo control)
        {
            ScreenInfoCollection screens = ViewModel.Package.Screens;
            // Finds the screen that owns the control by scanning each screen's Controls. The first
            // owner found is used, and the designer switches to it only when it is not the current
            // screen.
            for (int index = 0; index < screens.Count; index++)
            {
                if (screens[index].Controls.Contains(control))
                {
                    if (index != ViewModel.CurrentScreenIndex)
                    {
                        SetDesignerScreenWithSelectionInPackageExplorer(index);
                    }
                    break;
                }
            }
            // Select runs whether or not any screen was found to contain the control.
            Designer.Select(control);
        }

        private void SetPropertyGridObject(DesignerControl control)
        {
            // ThrowIfNull rejects a null control before any grid state changes.
            control.ThrowIfNull(nameof(control));

            // With one control selected, the grid shows that control and its model. With several
            // selected, a fresh MultipleSelectionInfo proxy is shown instead.
            if (Designer.IsSingleSelection())
            {
                var model = control?.Model;

                SetPropertyGridObject(control, model as IPropertyGridBrowsable, false);
            }
            else
            {
                // Remove event handler of last multiple selection info model
                if (_multipleSelectionModel != null)
                {
                    // The old proxy is unsubscribed before it is replaced, so its changes no
                    // longer reach the handler. Only the current proxy forwards edits.
                    _multipleSelectionModel.PropertyChanged -= OnDesignerMultipleSelectionControlModelPropertyChanged;
                }

                _multipleSelectionModel = new MultipleSelectionInfo();
                _multipleSelectionModel.PropertyChanged += OnDesignerMultipleSelectionControlModelPropertyChanged;
                // The proxy is passed without a control, so the grid browses the proxy object
                // itself.
                SetPropertyGridObject((IPropertyGridBrowsable)_multipleSelectionModel);
            }
        }

        private void SetPropertyGridObject(IPropertyGridBrowsable model)
        {
            SetPropertyGridObject(null, model, false);
        }

        private void SetPropertyGridObject(DesignerControl control, IPropertyGridBrowsable model, bool isDragging)
        {
            ControlProperties.IsBeingDragged = isDragging;

            // The grid is emptied first so the old object is released before the lock flags of the
            // new model are recomputed.
            ControlProperties.SelectedElement = null;

            if (model == null)
            {
                ControlProperties.SelectedElement = null;
            }
            else
            {
                // update property info
                // like fixed, visibility
                UpdatePropertyGridObject(model as DesignPropertyInfo);
            }

            // A control takes priority over its model: when both are given, the grid shows the
            // DesignerControl, and the model is shown only when no control is passed.
            if (control != null)
            {
                // try to use the control itself
                ControlProperties.SelectedElement = control;
            }
            else if (model != null)
            {
                // only use the model
                ControlProperties.SelectedElement = model;
            }

            // This flag is read from the designer's current selection, not from the model that was
            // passed in.
            ControlProperties.IsMultipleSelection = Designer.IsMultipleSelection();

            // update UndoManager with new Object
            switch (model)
            {
                case RootInfo rootInfo:
                    App.UndoManager.SetRootModel(rootInfo);
                    break;
                default:
                    App.UndoManager.SetControlModel(model as ControlInfo);
                    break;
            }
        }

        private void UpdatePropertyGridObject(DesignPropertyInfo dpi)
        {
            // "Item1" - indicates if property "IsFixedLocked" is true
            // "Item2" - indicates if property "IsVisibilityLocked" is true
            switch (dpi)
            {
                // The ControlInfo case applies only while the designer has a single selection; the
                // designer supplies the lock states for this one control.
                case ControlInfo controlInfo when Designer.IsSingleSelection():
                    (bool fixedValue, bool visibilityValue) result = Designer.GetFixedAndVisibilityInfoForControl(controlInfo);

                    controlInfo.IsFixedLocked = result.fixedValue;
                    controlInfo.IsVisibilityLocked = result.visibilityValue;
                    break;

                // The proxy case applies only during a multiple selection, and the designer
                // supplies both the shared values and the lock states.
                case MultipleSelectionInfo singleInfo when Designer.IsMultipleSelection():
                    (bool fixedValue, bool visibilityValue, bool isFixedLocked, bool isVisibilityLocked) multipleSelectionState = Designer.GetFixedAndVisibilityInfoForMultipleSelection();
                    // Fixed and Visibility are assigned inside BeginScopeToSuppressChangeEvents,
                    // while the lock flags are set after the scope is disposed. Only the
                    // assignments inside the scope fall under the suppression.
                    using (singleInfo.BeginScopeToSuppressChangeEvents())
                    {
                        singleInfo.Fixed = multipleSelectionState.fixedValue;
                        singleInfo.Visibility = multipleSelectionState.visibilityValue;
                    }

                    singleInfo.IsFixedLocked = multipleSelectionState.isFixedLocked;
                    singleInfo.IsVisibilityLocked = multipleSelectionState.isVisibilityLocked;
                    break;
            }
        }

        private void UpdatePropertyGridObject()
        {
            // Setting the grid to null and then back to the same object, between BeginInit and
            // EndInit, makes the grid take it up again and re-read its current property values.
            var selected = ControlProperties.SelectedElement;
            ControlProperties.BeginInit();
            ControlProperties.SelectedElement = null;
            ControlProperties.SelectedElement = selected;
            ControlProperties.EndInit();
        }

        /// <summary>
        /// Needed when changes for one property needs an update of another.
        /// </summary>
        public void RefreshAdornersIfMultipleSelection()
        {
            if (Designer.IsMultipleSelection())
            {
                Designer.RefreshGroupAdorner();
            }
        }

        public void RefreshPropertyGridObjectIfMultipleSelection()
        {
            // Only a MultipleSelectionInfo shown in the grid is refreshed: its values and locks
            // are recomputed from the designer and the grid is rebound. A null or single-object
            // selection is left as it is.
            switch (ControlProperties.SelectedElement)
            {
                case null:
                    return;
                case MultipleSelectionInfo multipleSelectionInfo:
                    UpdatePropertyGridObject(multipleSelectionInfo);
                    UpdatePropertyGridObject();
                    break;
            }
        }

        private void ResetMultipleSelectionData()
        {
            // When no proxy exists, only the null assignment happens.
            if (_multipleSelectionModel != null)
            {
                _multipleSelectionModel.PropertyChanged -= OnDesignerMultipleSelectionControlModelPropertyChanged;
            }

            _multipleSelectionModel = null;
        }

        private void UpdateMultipleSelectionControls(string propertyName)
        {
            // A change to HasChanges on the proxy is never copied to the controls.
            if (propertyName == "HasChanges")
            {
                return;
            }

            int currentScreenIndex = Current.ViewModel.CurrentScreenIndex;
            // The proxy property is found by name through reflection. A name with no matching
            // property gives a null value through the ?. operator.
            PropertyInfo modifiedProperty =
                _multipleSelectionModel.GetType().GetProperty(propertyName);
            object value = modifiedProperty?.GetValue(_multipleSelectionModel, null);
            // The selection is copied into an array before any control is modified, so the loop
            // works on a fixed snapshot.
            var selectedControlModels = Designer.SelectedControlModels.ToArray();
            // Every write below goes into one undo scope for the current screen. The
            // UpdatedMultipleControlPropertyAction taken from ObjectContext gathers the
            // per-control entries.
            using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(currentScreenIndex, true))
            {
                var undoAction = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions, null);
                // The title shows a 1-based screen number: CurrentScreenIndex 0 appears as "screen
                // 1".
                undoAction.SetSpecificTitle($"Updated property of selected controls on screen {currentScreenIndex+1}");
                foreach (ControlInfo selectedControlModel in selectedControlModels)
                {
                    // not all "multiple selection" properties are not part of ControlInfo, and
                    // all "ControlInfo" are not "multiple selection properties, so there is an extra method
                    if (!selectedControlModel.TryUsePropertyInMultipleSelection(_multipleSelectionModel, propertyName, value))
                    {
                        PropertyInfo affectedProperty = selectedControlModel.GetType().GetProperty(propertyName);

                        object oldValue = affectedProperty.GetValue(selectedControlModel, null);
                        // The comparison uses != on two object references. When it reports a
                        // difference, the value is written and an undo entry records both the old
                        // and the new value.
                        if (oldValue != value)
                        {
                            affectedProperty.SetValue(selectedControlModel, value);
                            App.UndoManager.AddPropertyUndoAction(selectedControlModel, propertyName, oldValue,
                                value);
                        }
                    }
                }

                // Visibility and Fixed also apply to the selected groups: each group gets the
                // value and its own group undo entry. The value is unboxed as bool.
                if (modifiedProperty.Name == "Visibility" || modifiedProperty.Name == "Fixed")
                {
                    bool isVisibility = modifiedProperty.Name == "Visibility";
                    // The out argument reuses selectedControlModels, replacing the snapshot after
                    // the control loop has finished with it.
                    foreach (ControlGroupInfo controlGroupInfo in Designer.GetSelectedGroupsAndSingleControls(false, out selectedControlModels))
                    {
                        if (isVisibility)
                        {
                            controlGroupInfo.Visibility = (bool)value;
                            App.UndoManager.AddSetGroupVisibilityUndoAction(controlGroupInfo);
                        }
                        else
                        {
                            controlGroupInfo.Fixed = (bool)value;
                            App.UndoManager.AddSetGroupFixedUndoAction(controlGroupInfo);
                        }
                    }
                }

                // The collected action is registered only when it holds at least one entry, so a
                // change that touched nothing leaves no empty undo step.
                if (undoAction.ActionCount > 0)
                {
                    App.UndoManager.Add(undoAction, false);
                }
            }
        }

        /// <param name="value"> item can be TreeView or TreeViewResourceItem or TreeViewResourceFolderItem </param>
        private IList<object> CreateResourceMenuItems<TMenuItem, TSeparator>(
            object value = null, PackageInfo package = null, bool addFolderMenuItem = true)
            where TMenuItem : MenuItem, new()
            where TSeparator : Separator, new()
        {
            var items = new List<object>();

            if (value == null)
            {
                // With no target given, the items act on the resource root; if that is also null,
                // an empty list is returned.
                value = GetResourceRoot();
            }

            if (value != null)
            {
                TMenuItem item = new TMenuItem();

                // Each item carries an automation id, a localized or literal header, an icon, and
                // a command targeting this window with value as its parameter.
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddLocalResource");
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), "_General_AddLocalResource");
                item.Icon = "pb_icon_screen";
                item.Command = ViewModel.AddResourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;

                items.Add(item);

                item = new TMenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddHubResource");
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), "MainWindow_AddHubResource");
                item.Icon = "pb_icon_product_hub";
                item.Command = ViewModel.AddHubResourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;

                items.Add(item);

                TMenuItem item1 = new TMenuItem();

                item1.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddCloudResource");
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item1, HeaderedItemsControl.HeaderProperty), "MainWindow_AddCloudResource");
                item1.Icon = "pb_icon_cloud";

                var cloudSubMenuItemDropbox = new TMenuItem
                {
                    Header = "Dropbox"
                };

                cloudSubMenuItemDropbox.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddCloudResource_Dropbox");
                cloudSubMenuItemDropbox.Icon = "pb_icon_dropbox";
                cloudSubMenuItemDropbox.Command = ViewModel.AddDropboxResourceCommand;
                cloudSubMenuItemDropbox.CommandTarget = this;
                cloudSubMenuItemDropbox.CommandParameter = value;
                item1.Items.Add(cloudSubMenuItemDropbox);

                var cloudSubMenuItemGoogleDrive = new TMenuItem
                {
                    Header = "Google Drive"
                };

                cloudSubMenuItemGoogleDrive.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddCloudResource_GoogleDrive");
                cloudSubMenuItemGoogleDrive.Icon = "pb_icon_google_drive";
                cloudSubMenuItemGoogleDrive.Command = ViewModel.AddGoogleDriveResourceCommand;
                cloudSubMenuItemGoogleDrive.CommandTarget = this;
                cloudSubMenuItemGoogleDrive.CommandParameter = value;
                item1.Items.Add(cloudSubMenuItemGoogleDrive);

                // Only the Office 365 header is looked up through ResourcesHelper; the Dropbox and
                // Google Drive headers are fixed strings.
                var cloudSubMenuItemOffice365 = new TMenuItem
                {
                    Header = ResourcesHelper.GetValue("General_Office_365")
                };

                cloudSubMenuItemOffice365.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddCloudResource_Office365");
                cloudSubMenuItemOffice365.Icon = "pb_icon_microsoft_365";
                cloudSubMenuItemOffice365.Command = ViewModel.AddOffice365ResourceCommand;
                cloudSubMenuItemOffice365.CommandTarget = this;
                cloudSubMenuItemOffice365.CommandParameter = value;
                item1.Items.Add(cloudSubMenuItemOffice365);

                // The field is overwritten on every call, so it always refers to the
                // reuse-connection item of the menu built last. Its Tag keeps the target value.
                _reuseCloudResourceConnectionsMenuItem = new TMenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_ReuseConnection"),
                    Icon = "pb_icon_connection"
                };

                _reuseCloudResourceConnectionsMenuItem.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddCloudResource_ReuseConnection");
                _reuseCloudResourceConnectionsMenuItem.Tag = value;
                // The reuse list is filled once from the package argument, which may be null. It
                // is filled again from ObdenixProject.Package each time the cloud submenu opens,
                // so it reflects the connections present at opening time.
                RefreshSharedCloudResourceConnectionsContextMenu(package, null);
                item1.Items.Add(_reuseCloudResourceConnectionsMenuItem);

                item1.SubmenuOpened += (s, e) =>
                {
                    RefreshSharedCloudResourceConnectionsContextMenu(ObdenixProject.Package, null);
                };

                item = new TMenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddNetworkShareResource");
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), "_General_AddNetworkShareResource");
                item.Icon = "pb_datasource_domain";
                item.Command = ViewModel.AddNetworkShareFileDirectResourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;

                items.Add(item);

                item = new TMenuItem();
                item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddWebResource");
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), "_General_AddWebResource");
                item.Icon = "pb_icon_web";
                item.Command = ViewModel.AddUrlResourceCommand;
                item.CommandTarget = this;
                item.CommandParameter = value;

                items.Add(item);
                // The cloud submenu is built earlier but added here, after the web item. The final
                // order is local, hub, network share, web, cloud, then optionally a separator and
                // the folder item.
                items.Add(item1);

                if (addFolderMenuItem)
                {
                    items.Add(new TSeparator());

                    item = new TMenuItem();
                    item.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_Resources_AddFolder");
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), "_General_AddFolder");
                    item.Icon = "pb_icon_folder";
                    item.Command = ViewModel.AddResourceFolderCommand;
                    item.CommandTarget = this;
                    item.CommandParameter = value;

                    items.Add(item);
                }
            }

            return items;
        }

        void ShowDebugMessage(string message)
        {
            // Any running fade is stopped so an earlier message's animation does not carry on over
            // the new one.
            _debugPanelStoryboard?.Stop();

            // An empty or whitespace message hides the panel at once, without animating.
            if (message.IsNullOrWhiteSpace())
            {
                DebugPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                this.DebugMessage.Text = message;
                this.DebugPanel.Opacity = 0.9;
                this.DebugPanel.Visibility = Visibility.Visible;

                Duration duration = new Duration(TimeSpan.FromSeconds(0.8));
                // The panel stays at 0.9 opacity for 2.5 s and then fades to 0 over 0.8 s,
                // finishing 3.3 s after Begin. FillBehavior.Stop returns the opacity to 0.9 when
                // the fade ends, which is why the panel is hidden in Completed.
                DoubleAnimation animation = new DoubleAnimation()
                {
                    From = 0.9,
                    To = 0,
                    FillBehavior = FillBehavior.Stop,
                    BeginTime = TimeSpan.FromSeconds(2.5),
                    Duration = duration
                };

                Storyboard.SetTarget(animation, DebugPanel);
                Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

                _debugPanelStoryboard = new Storyboard();
                _debugPanelStoryboard.Children.Add(animation);
                _debugPanelStoryboard.Completed += (a, b) => DebugPanel.Visibility = Visibility.Hidden;
                _debugPanelStoryboard.Begin();
            }
        }

        private async Task CreateNewPackageFromTemplateAsync(ObdenixTemplate template)
        {
            // A null template is ignored and no package is created.
            if (template == null)
            {
                return;
            }

            // Only local samples available
            string localizedTemplatePath = TemplatesHelper.ResolveLocalizedSamplePath(template.Name, "pbmx");

            // The path is built from the template name with the "pbmx" extension. If that file
            // does not exist, a warning is shown and the current package is left untouched.
            if (!File.Exists(localizedTemplatePath))
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_TheSelectedVisualizationWasn_tFound_"));

                return;
            }

            MainWindowViewModel viewModel = ViewModel;

            try
            {
                // ConfigureAwait(true) resumes on the UI thread, where the message box and the
                // view model are accessed after the await.
                await viewModel.CreateNewPackageAsync(localizedTemplatePath, null, false, null, false).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // A failed creation is reported in a dialog, and the method continues.
                MessageBoxHelper.ShowError(this, e);
            }

            // PackageFolderPath is cleared whether creation succeeded or failed.
            ViewModel.PackageFolderPath = null;
        }

        private void EditGlobalEventScriptDialog(string globalEventName, TreeViewNodeItem parent)
        {
            // The existing entry is reused only if it is a GlobalEventScriptInfo. In any other
            // case a new, unregistered object is built, and its tree path is set either way.
            var eventScriptInfo = ViewModel.Package.Events[globalEventName];
            var globalEvent = eventScriptInfo as GlobalEventScriptInfo;

            if (globalEvent == null)
            {
                // The new event is not added to the package here; it is added only when the dialog
                // reports a non-empty script for it.
                globalEvent = new GlobalEventScriptInfo
                { Name = globalEventName, Path = parent.GetFullPathFromNode(GetGlobalEventsScriptRoot()) };
            }
            else
            {
                globalEvent.Path = parent.GetFullPathFromNode(GetGlobalEventsScriptRoot());
            }

            var dlg = new EditScriptDataDialog(globalEvent, null, null, true, false, null) { Owner = this };
            dlg.ScriptEditorControl.UpdatedOrAddedScript += (scriptEditorControl, eventArgs) =>
            {
                // A non-empty script is added to or updated in Events, but only when the reported
                // script is this event. An empty script on an existing event removes it from the
                // package.
                if (!string.IsNullOrWhiteSpace(eventArgs.Script.Script))
                {
                    if (eventArgs.Script.Equals(globalEvent))
                        ViewModel.Package.Events.AddOrUpdate(globalEvent);

                    if (eventArgs.IsAdded)
                    {
                        // A newly added event also gets a selected leaf under parent. The leaf's
                        // Object holds a pair of null and the script.
                        parent.Children.Add(new TreeViewLeafItem(globalEventName, TreeViewLeafItemTypes.GlobalEventScript, globalEventName) { Parent = parent, IconName = "pb_icon_bin", IsSelected = true, Object = ((object)null, (ScriptInfo)globalEvent), Name = globalEventName });
                    }
                }
                else
                {
                    if (!eventArgs.IsAdded)
                        ViewModel.Package.Events.Remove(globalEvent);
                }
            };
            // The dialog is modal, so the callback above runs while ShowDialog is still open.
            dlg.ShowDialog();
        }


    }
}
