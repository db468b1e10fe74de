/*
 * Builds the designer's context menus, decides which menu a right-click shows, and works out
 * whether selected controls or their parent groups are locked or hidden. It also handles wheel
 * zoom and scroll and background clicks, looks up controls, takes screenshots, highlights controls
 * through adorners, and rebuilds the visuals from the bound RootInfo model. UpdateVisual clears
 * Surface and recreates one control per entry in Model.Controls, while UpdateVisualOnModelChanged
 * sends single property changes to narrower updates. Surface, Model and the cached
 * CurrentScreenRootNode/CurrentScreenNodeIndex pair are the state these methods share.
 * UpdateBackgroundImage is async void and is never awaited, so the background can finish loading
 * after the controls are already on the surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer.Controls
{
    internal abstract partial class Designer : DataBoundControl<RootInfo>
    {
        #region MenuItems

        /// <summary>
        /// Turns a fixed item name into a configured MenuItem, and any other name throws
        /// ArgumentOutOfRangeException. The header comes from a localization resource key rather
        /// than a literal string. Most items bind a view-model command and pass this designer as
        /// CommandParameter. Copy routes ApplicationCommands.Copy to this control as its target.
        /// Delete binds no command and relies on a Click handler instead. InputGestureText only
        /// sets the shortcut text shown in the menu; it does not register the key binding.
        /// </summary>
        protected virtual MenuItem CreateGroupContextMenuItem(string name, bool isEnabled = true)
        {
            var contextMenuItem = new MenuItem { Name = name, IsEnabled = isEnabled };

            switch (name)
            {
                case "Copy":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Copy");
                    contextMenuItem.Icon = "pb_icon_copy";
                    contextMenuItem.Command = ApplicationCommands.Copy;
                    contextMenuItem.CommandTarget = this;
                    return contextMenuItem;
                case "Delete":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Delete");
                    contextMenuItem.Icon = "pb_icon_bin";
                    // The handler finds this item by its Name, so the "Delete" name and the check
                    // in OnGroupContextMenuItemClick must stay in step.
                    contextMenuItem.Click += OnGroupContextMenuItemClick;
                    contextMenuItem.InputGestureText = "DEL";
                    return contextMenuItem;
                case "Frame":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Frame");
                    contextMenuItem.Icon = "pb_icon_frame";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.FrameControlOrGroupCommand;
                    return contextMenuItem;
                case "Show":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Show");
                    contextMenuItem.Icon = "pb_icon_view";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.ShowControlGroupCommand;
                    return contextMenuItem;
                case "Hide":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Hide");
                    contextMenuItem.Icon = "pb_icon_hide";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.HideControlGroupCommand;
                    return contextMenuItem;
                case "Lock":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Lock");
                    contextMenuItem.Icon = "pb_icon_lock";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.LockControlGroupCommand;
                    return contextMenuItem;
                case "Unlock":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Unlock");
                    contextMenuItem.Icon = "pb_icon_unlock";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.LockControlGroupCommand;
                    return contextMenuItem;
                case "Group":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Group");
                    contextMenuItem.Icon = "pb_icon_group";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.GroupSelectionCommand;
                    contextMenuItem.InputGestureText = "Ctrl+G";
                    return contextMenuItem;
                case "Ungroup":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_Ungroup");
                    contextMenuItem.Icon = "pb_icon_ungroup";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.UngroupSelectionCommand;
                    contextMenuItem.InputGestureText = "Ctrl+Shift+G";
                    return contextMenuItem;
                case "CreateComponentFromSelection":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_CreateComponent");
                    contextMenuItem.Icon = "pb_icon_component_master";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.CreateComponentFromSelectionCommand;
                    contextMenuItem.InputGestureText = "Ctrl+Q";
                    return contextMenuItem;
                case "PasteStyle":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_PasteStyleToSelection");
                    // Only PasteStyle gets an automation id, which lets UI automation locate this
                    // entry in the selection menu.
                    System.Windows.Automation.AutomationProperties.SetAutomationId(contextMenuItem, "ContextMenu_Selection_PasteStyle");
                    contextMenuItem.Icon = "pb_icon_paste";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.PasteStyleCommand;
                    contextMenuItem.InputGestureText = "Ctrl+Shift+V";
                    return contextMenuItem;
                case "BringToFront":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_BringToFront");
                    contextMenuItem.Icon = "pb_icon_to_front";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.BringControlToFrontCommand;
                    contextMenuItem.InputGestureText = "Alt+Shift+F";
                    return contextMenuItem;
                case "BringForward":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_BringForward");
                    contextMenuItem.Icon = "pb_icon_layer_forwards";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.BringControlForwardCommand;
                    contextMenuItem.InputGestureText = "Alt+Ctrl+F";
                    return contextMenuItem;
                case "SendBackward":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_SendBackward");
                    contextMenuItem.Icon = "pb_icon_layer_backwards";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.SendControlBackwardCommand;
                    contextMenuItem.InputGestureText = "Alt+Ctrl+B";
                    return contextMenuItem;
                case "SendToBack":
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(contextMenuItem, HeaderedItemsControl.HeaderProperty), "_General_SendToBack");
                    contextMenuItem.Icon = "pb_icon_to_back";
                    contextMenuItem.CommandParameter = this;
                    contextMenuItem.Command = MainWindow.Current.ViewModel.SendControlToBackCommand;
                    contextMenuItem.InputGestureText = "Alt+Shift+B";
                    return contextMenuItem;
                default:
                    throw new ArgumentOutOfRangeException(nameof(name));
            }
        }

        protected virtual void OnGroupContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            // A sender that is not a MenuItem yields a null name and returns here as well, so only
            // the Delete item ever removes the selection.
            if (!((sender as MenuItem)?.Name == "Delete"))
                return;

            RemoveSelectedItems();
        }

        /// <summary>
        /// In the main designer this only assigns the ContextMenu property and leaves the event
        /// unhandled. Outside the main designer it opens the selected control's own menu directly.
        /// </summary>
        protected virtual void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMainDesigner)
            {
                // Be sure not to mess with the selection if already a single control is selected and the user
                // right-clicks on this same control.
                if (IsSingleSelection() && SelectedItem is DesignerControl designerControl)
                {
                    // Both the bounds and the mouse point are taken in Surface coordinates so they
                    // can be compared. Returning here leaves whatever ContextMenu was assigned
                    // earlier in place.
                    var controlBounds = designerControl.GetBoundsRelativeTo(Surface);
                    var mousePoint = e.GetPosition(Surface);
                    if (controlBounds.Contains(mousePoint))
                        return;
                }
                
                var useGroupMenu = false;

                // A multiple selection switches to the group menu only when the click lands inside
                // the rectangle computed for all selected controls. A click outside that
                // rectangle, an empty selection, or a single selection clicked elsewhere all get
                // the main menu.
                if (IsMultipleSelection())
                {
                    var controlsRect = ControlHelper.GetControlsRect(SelectedItems.Cast<DesignerControl>().ToArray(), Surface);
                    var mousePoint = e.GetPosition(Surface);
                    useGroupMenu = controlsRect.Contains(mousePoint);
                }

                ContextMenu = useGroupMenu ? CreateOrUpdateGroupContextMenu() : CreateOrUpdateMainContextMenu();
            }
            else
            {
                // Templates, tiles etc. still have the old single context menu.
                if (SelectedItem is DesignerControl designerControl)
                {
                    (designerControl.Model as ControlInfo).GetContextMenu(this).IsOpen = true;
                    // Marking the event handled after opening the control's menu by hand is what
                    // separates this path from the main-designer path, which leaves the event
                    // open.
                    e.Handled = true;
                }
                else
                {
                    // With no selected DesignerControl, the non-main designer falls back to the
                    // main menu.
                    ContextMenu = CreateOrUpdateMainContextMenu();
                }
            }
        }

        /// <summary>
        /// Only the control's parent groups are examined, found through its GroupNumber; the
        /// control's own Fixed and Visibility flags are ignored. The walk stops at the first group
        /// that is either fixed or hidden, and for each group Fixed is tested before Visibility. At
        /// most one flag can therefore come back true. For parents [A visible and unlocked, B
        /// hidden, C locked], the result is (false, true), because C is never reached. A null
        /// parent list gives (false, false).
        /// </summary>
        public (bool fixedItem, bool hidden) GetFixedAndVisibilityInfoForControl(ControlInfo model)
        {
            model.ThrowIfNull(nameof(model));

            var fixedItem = false;
            var hidden = false;

            var parentGroups = Model.Groups.GetParents(model.GroupNumber, true);
            
            if (parentGroups != null)
            {
                foreach (var parentGroup in parentGroups)
                {
                    // Stop checking if one of the parent groups is locked.
                    if (parentGroup.Fixed)
                    {
                        fixedItem = true;
                        break;
                    }

                    // Stop checking if one of the parent groups is hidden.
                    if (!parentGroup.Visibility)
                    {
                        hidden = true;
                        break;
                    }
                }
            }

            return (fixedItem, hidden);
        }

        /// <summary>
        /// Fills the result in three passes. The first pass reads each selected control's own Fixed
        /// and Visibility flags. The second walks the parent groups of each top-level selected
        /// group or single control. The third walks the parents of controls reached through
        /// selected groups. The visible element is the negation of "any selected control hidden",
        /// so it is true only when no selected control is hidden.
        /// </summary>
        public (bool fixedItem, bool visible, bool fixedGroup, bool hiddenGroup) GetFixedAndVisibilityInfoForMultipleSelection()
        {
            // Check first if there are locked or hidden controls in a multiple selection.
            var selectedControlModels = this.SelectedControlModels.ToArray();

            var hasLockedControls = false;
            var hasHiddenControls = false;

            foreach (var selectedControlModel in selectedControlModels)
            {
                if (selectedControlModel.Fixed)
                    hasLockedControls = true;

                if (!selectedControlModel.Visibility)
                    hasHiddenControls = true;
            }


            // Go over all groups and single controls and check if any of them or their parent groups are locked and/or hidden.
            var lockedGroups = false;
            var hiddenGroups = false;

            var selectedGroupsAndSingleControls = GetSelectedGroupsAndSingleControls(true, out var allSelectedControlsFromGroups);
            foreach (var selectedControlOrGroup in selectedGroupsAndSingleControls)
            {
                // Items whose ParentID is zero or negative are skipped entirely. Each break below
                // leaves only the inner loop, so different items can set lockedGroups and
                // hiddenGroups separately and both can end up true.
                if (selectedControlOrGroup.ParentID > 0)
                {
                    var parentGroups = Model.Groups.GetParents(selectedControlOrGroup.ID, false);
                    if (parentGroups != null)
                    {
                        foreach (var parentGroup in parentGroups)
                        {
                            // Stop checking if one of the parent groups is locked.
                            if (parentGroup.Fixed)
                            {
                                lockedGroups = true;
                                break;
                            }

                            // Stop checking if one of the parent groups is hidden.
                            if (!parentGroup.Visibility)
                            {
                                hiddenGroups = true;
                                break;
                            }
                        }
                    }
                }
            }

            // This pass is skipped only when both group flags are already set. Its outer loop
            // stops at the first control that sets either flag.
            if (!(lockedGroups && hiddenGroups))
            {
                // Check if one of the selected single controls with the same parent group is locked or hidden.
                foreach (var controlInGroup in allSelectedControlsFromGroups)
                {
                    var parentGroups = Model.Groups.GetParents(controlInGroup.GroupNumber, true);
                    if (parentGroups != null)
                    {
                        foreach (var parentGroup in parentGroups)
                        {
                            // Stop checking if one of the parent groups is locked.
                            if (parentGroup.Fixed)
                            {
                                lockedGroups = true;
                                break;
                            }

                            // Stop checking if one of the parent groups is hidden.
                            if (!parentGroup.Visibility)
                            {
                                hiddenGroups = true;
                                break;
                            }
                        }
                    }

                    // Stop checking if no more information can be determined.
                    if (lockedGroups || hiddenGroups)
                        break;
                }
            }

            // The tuple maps in order to fixedItem = any selected control locked, visible = no
            // selected control hidden, fixedGroup, and hiddenGroup.
            return (hasLockedControls, !hasHiddenControls, lockedGroups, hiddenGroups);
        }

        #endregion

        #region UI event handling

        /// <summary>
        /// Returns to 1.0 zoom with an animation and recenters. Marking the event handled keeps the
        /// click from reaching parent elements.
        /// </summary>
        private void OnOneHundredPercentButtonClick(object sender, RoutedEventArgs e)
        {
            AnimatedZoomTo(1.0);
            ScrollToCenter();
            e.Handled = true;
        }

        /// <summary>
        /// While a control drag is in progress, the wheel is swallowed without effect. Shift+wheel
        /// scrolls horizontally by 30 pixels per event, whatever the size of Delta. When touchpad
        /// optimization is off, Ctrl+wheel scrolls vertically and a plain wheel zooms. When it is
        /// on, the roles swap: a plain wheel scrolls by 50 pixels and Ctrl+wheel zooms. A Delta of
        /// zero changes nothing.
        /// </summary>
        private void OnScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsControlDragInProgress)
            {
                e.Handled = true;
                return;
            }

            // The position is taken relative to Surface so that ZoomIn and ZoomOut can keep the
            // point under the cursor as their anchor.
            var mousePosition = e.GetPosition(Surface);

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (e.Delta > 0)
                {
                    ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - 30);
                }
                else if (e.Delta < 0)
                {
                    ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + 30);
                }
            }
            else if ((!SettingsHelper.ReadTouchpadOptmized() && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) ||
                     (SettingsHelper.ReadTouchpadOptmized() && !(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))))
            {
                // With touchpad optimization on, a plain wheel scrolls vertically in 50-pixel
                // steps instead of 30.
                var scrollSpeed = SettingsHelper.ReadTouchpadOptmized() ? 50 : 30;

                if (e.Delta > 0)
                {
                    ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - scrollSpeed);
                }
                else if (e.Delta < 0)
                {
                    ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + scrollSpeed);
                }
            }
            else
            {
                if (e.Delta > 0)
                {
                    ZoomIn(mousePosition);
                }
                else if (e.Delta < 0)
                {
                    ZoomOut(mousePosition);
                }
            }

            // Always marking the event handled stops the ScrollViewer's own wheel scrolling from
            // running on top of these actions.
            e.Handled = true;
        }

        /// <summary>
        /// Events already handled by a control below are ignored. Only a Grid whose Background is a
        /// SolidColorBrush counts as a background hit; a grid with any other brush type or no brush
        /// does not match.
        /// </summary>
        private void OnScrollViewerPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
                return;
            
            if (e.OriginalSource is Grid { Background: SolidColorBrush } backgroundGrid)
            {
                // Select all if the user holds ctrl or shift while the background is clicked.
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Modifiers must be exactly Control or exactly Shift. Ctrl+Shift together does
                    // not match, so that click deselects everything instead.
                    SelectAll();
                }
                else
                    DeselectAll();
            }
        }

        #endregion

        #region Public methods

        public DesignerSurface GetSurface()
        {
            return Surface;
        }

        public IEnumerable<DesignerControl> GetControls()
        {
            return this.Surface.Controls;
        }

        /// <summary>
        /// Does a linear search of the surface controls and returns the first match, or null when
        /// no control matches. Controls whose Model is not a ControlInfo are never matched.
        /// </summary>
        public DesignerControl GetControlByID(string id)
        {
            return GetControls().FirstOrDefault(c => c.Model is ControlInfo controlInfo && controlInfo.ID == id);
        }

        public ControlInfo GetControlModelByID(string id)
        {
            // Returns null when no control has the id or when the match's Model is not a
            // ControlInfo.
            return (GetControlByID(id))?.Model as ControlInfo;
        }

        public int GetControlCount()
        {
            return Surface.ControlCount;
        }

        /// <summary>
        /// Renders BackgroundGrid through a VisualBrush into an 800x480 Pbgra32 bitmap at 96 DPI
        /// and returns it as a single-frame PNG encoder. The caller must save it to a stream. The
        /// content is first drawn at Surface size and then scaled to fit. For a 1600x960 surface
        /// the scale is (0.5, 0.5). Each axis is scaled on its own, so the aspect ratio is not
        /// kept: a 1000x1000 surface becomes (0.8, 0.48).
        /// </summary>
        public PngBitmapEncoder TakeScreenshot()
        {
            var renderTargetBitmap = new RenderTargetBitmap(800, 480, 96, 96, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                var visual = new VisualBrush(BackgroundGrid);

                drawingContext.DrawRectangle(visual, null, new Rect(new Point(), new Size(Surface.Width, Surface.Height)));
            }

            // The transform is set on the visual before Render, so the bitmap receives the content
            // already scaled.
            drawingVisual.Transform = new ScaleTransform(800 / Surface.Width, 480 / Surface.Height);

            renderTargetBitmap.Render(drawingVisual);

            var result = new PngBitmapEncoder();
            result.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            return result;
        }

        /// <summary>
        /// Raises a routed event with this designer as source, so ancestors in the element tree can
        /// react to the rename.
        /// </summary>
        public void RaiseControlNameChangedEvent(DesignerControl control, int index, string name)
        {
            RaiseEvent(new ControlNameChangedEventArgs(ControlNameChangedEvent, this, control, index, name));
        }

        public void RaiseDisplayNameChangedEvent(DesignerControl control)
        {
            RaiseEvent(new DisplayNameChangedEventArgs(DisplayNameChangedEvent, this, control));
        }
        /// <summary>
        /// In the main designer, the node is cached and recomputed only when the cache is empty or
        /// the view model's current screen index has changed. The screens node is taken as the
        /// child at index 4 of the first item in the package explorer tree. If that node is missing
        /// or the index is out of range, the cache resets to -1/null and the method returns null. A
        /// cached node is not checked again while the index stays the same.
        /// </summary>
        public TreeViewNodeItem GetCurrentScreenNode()
        {
            if (this.IsMainDesigner)
            {
                if (CurrentScreenRootNode == null || CurrentScreenNodeIndex != MainWindow.Current.ViewModel.CurrentScreenIndex)
                {
                    CurrentScreenNodeIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                    var projectRootNode = MainWindow.Current.PackageExplorerTreeView.Items.Count > 0
                        ? MainWindow.Current.PackageExplorerTreeView.Items[0] as TreeViewNodeItem
                        : null;

                    // When projectRootNode is null, the lifted comparison null > 4 is false, so
                    // screensRootNode also becomes null without an exception.
                    var screensRootNode = projectRootNode?.Children.Count > 4 ? projectRootNode.Children[4] as TreeViewNodeItem : null;

                    if (screensRootNode == null || CurrentScreenNodeIndex < 0 || CurrentScreenNodeIndex >= screensRootNode.Children.Count)
                    {
                        CurrentScreenNodeIndex = -1;
                        CurrentScreenRootNode = null;
                        return null;
                    }
                    
                    CurrentScreenRootNode = screensRootNode.Children[CurrentScreenNodeIndex] as TreeViewNodeItem;
                }
                
                return CurrentScreenRootNode;
            }
            else
            {
                // Outside the main designer, the first item of the containing dialog's template or
                // tile explorer tree is cached once, with index 0. Any other containing window
                // leaves the cache null.
                if (CurrentScreenRootNode == null)
                {
                    var window = ContainingWindow as EditTemplateDialog;
                    if (window != null)
                    {
                        if (CurrentScreenRootNode == null)
                        {
                            CurrentScreenNodeIndex = 0;
                            CurrentScreenRootNode = window.TemplateExplorerTreeView.Items[0] as TreeViewNodeItem;
                        }

                        return CurrentScreenRootNode;
                    }

                    var tileWindow = ContainingWindow as EditLiveTileDialog;
                    if (tileWindow != null)
                    {
                        if (CurrentScreenRootNode == null)
                        {
                            CurrentScreenNodeIndex = 0;
                            CurrentScreenRootNode = tileWindow.TileExplorerTreeView.Items[0] as TreeViewNodeItem;
                        }

                        return CurrentScreenRootNode;
                    }
                }

                return CurrentScreenRootNode;
            }
        }
        #endregion

        #region Control highlighting

        /// <summary>
        /// Returns without highlighting when the model is already in the control list produced by
        /// GetSelectedGroupsAndSingleControls, so hover highlighting does not stack on those
        /// controls. The matching control is found by reference equality on its model among the
        /// selectable controls.
        /// </summary>
        public void HighlightControl(ControlInfo controlModel)
        {
            GetSelectedGroupsAndSingleControls(false, out var selectedControlModels);
            if (selectedControlModels != null && selectedControlModels.Contains(controlModel))
                return;

            var control = Surface.SelectableControls.FirstOrDefault(c => c is DesignerControl { Model: ControlInfo model } && model == controlModel);
            if (control != null)
            {
                HighlightControl(control);
            }
        }

        public void HighlightControl(ISelectable control)
        {
            // A control that is not a DesignerControl becomes a null entry in the one-element
            // array.
            HighlightControls(new[] { control as DesignerControl });
        }

        /// <summary>
        /// The group itself is skipped when it appears among the selected groups and single
        /// controls. Otherwise every control belonging to the group ID is highlighted together.
        /// </summary>
        public void HighlightGroup(ControlGroupInfo groupModel)
        {
            var selectedGroupOrControlModels = GetSelectedGroupsAndSingleControls(true, out _);
            if (selectedGroupOrControlModels != null && selectedGroupOrControlModels.Contains(groupModel))
                return;

            // It would be nice if we could find the main visual parent here, but it's pretty hard to find
            // it because the top level DesignerControl object usually doesn't belong to the top level
            // of the tree, and it may belong to a visual tree branch that also contains visuals of other group members.
            var controls = GetControlsForGroup(groupModel.ID).ToArray();

            HighlightControls(controls);
        }

        /// <summary>
        /// All the given controls go through a single AddOrUpdateHighlightAdorner call instead of
        /// one call per control.
        /// </summary>
        public void HighlightControls(DesignerControl[] controls)
        {
            AddOrUpdateHighlightAdorner(controls);
        }

        public void UnhighlightCurrentControlOrGroup()
        {
            RemoveHighlightAdorner(true);
        }

        #endregion

        #region Source control highlighting

        /// <summary>
        /// This path uses a separate adorner from the hover highlight. A null or empty input
        /// returns early and does not clear an existing source highlight, so clearing needs
        /// UnhighlightCurrentControlsUsingSource. Controls are matched by whether models contains
        /// their Model.
        /// </summary>
        public void HighlightControlsUsingSource(ControlInfo[] models)
        {
            if (models == null || models.Length == 0)
                return;

            var controls = Surface.Controls.Where(c => models.Contains(c.Model)).ToArray();

            HighlightControlsUsingSource(controls);
        }

        /// <summary>
        /// Null or empty arrays are ignored for the same reason as in the overload above; they do
        /// not remove the current source highlight.
        /// </summary>
        public void HighlightControlsUsingSource(DesignerControl[] controls)
        {
            if (controls == null || controls.Length == 0)
                return;

            AddOrUpdateSourceHighlightAdorner(controls);
        }


        public void UnhighlightCurrentControlsUsingSource()
        {
            RemoveSourceHighlightAdorner();
        }

        #endregion

        /// <summary>
        /// With no image path, the background is white when Model.Background is blank, or the
        /// parsed brush otherwise. With an image, the stream is awaited, and the result is dropped
        /// if Model was replaced in the meantime. Fill stretches the image. Every other stretch
        /// value draws it unscaled, anchored at the top left. Any exception falls back to white.
        /// The early returns also skip UpdateEmptyStateVisibility.
        /// </summary>
        protected async void UpdateBackgroundImage()
        {
            var modelWhenStarted = Model;

            if (Model.BackgroundImageResource == null || string.IsNullOrWhiteSpace(Model.BackgroundImageResource.Path))
            {
                if (string.IsNullOrWhiteSpace(Model.Background))
                {
                    BackgroundGrid.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    BackgroundGrid.Background = ColorHelper.StringToGradientBrush(Model.Background, true);
                }
            }
            else
            {
                try
                {
                    BitmapImage image = null;
                    if (Model.BackgroundImageResource is not null)
                        image = ImageHelper.LoadFromStream(await Model.BackgroundImageResource.GetStream());

                    // Because of the await, a newer model may already be bound by this point;
                    // returning here keeps a stale image from overwriting its background.
                    if (Model != modelWhenStarted)
                        return;

                    if (Model.BackgroundImageStretch == BackgroundImageStretches.Fill)
                    {
                        BackgroundGrid.Background = new ImageBrush
                        {
                            ImageSource = image,
                            Stretch = Stretch.Fill,
                            Opacity = Model.BackgroundImageOpacity
                        };
                    }
                    else
                    {
                        BackgroundGrid.Background = new ImageBrush
                        {
                            ImageSource = image,
                            Stretch = Stretch.None,
                            AlignmentX = AlignmentX.Left,
                            AlignmentY = AlignmentY.Top,
                            Opacity = Model.BackgroundImageOpacity
                        };
                    }
                }
                catch
                {
                    // The same stale-model guard applies on failure, so a late error does not
                    // blank the background of a newer model.
                    if (Model != modelWhenStarted)
                        return;

                    BackgroundGrid.Background = new SolidColorBrush(Colors.White);
                }
            }

            this.Surface.UpdateEmptyStateVisibility();
        }

        /// <summary>
        /// Rebuilds everything from the model: background, image, corner radius, then the controls.
        /// The image load continues in the background after this method returns. The existing
        /// controls are cleared and the selection layer reset before the new controls are created.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateBackground();
            UpdateBackgroundImage();
            UpdateCornerRadius();

            if (Surface.ControlCount > 0)
            {
                Surface.Clear();
            }

            SelectionLayer.Reset();

            // Change events from Model are suppressed until the using scope ends, which covers the
            // creation of every control. ApplyTemplate runs right after each Add so the control's
            // template parts exist straight away.
            using (Model.BeginScopeToSuppressChangeEvents())
            {
                foreach (var controlModel in Model.Controls)
                {
                    var control = controlModel.CreateControlFromModel();
                    Surface.Add(control);
                    control.ApplyTemplate();
                }
            }
        }

        /// <summary>
        /// The comparisons only check the property name string. A model of another type that has a
        /// property named CornerRadius or Title therefore takes those branches as well. A Title
        /// change raises ScreenNameChangedEvent from this designer.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(RootInfo.Background))
            {
                UpdateBackground();
            }
            else if (propertyName == nameof(RootInfo.BackgroundImageResource) ||
                     propertyName == nameof(RootInfo.BackgroundImageOpacity) ||
                     propertyName == nameof(RootInfo.BackgroundImageStretch))
            {
                UpdateBackgroundImage();
            }
            else if (propertyName == nameof(TemplateInfo.CornerRadius))
            {
                UpdateCornerRadius();
            }
            else if (propertyName == nameof(ScreenInfo.Title))
            {
                RaiseEvent(new RoutedEventArgs(ScreenNameChangedEvent, this));
            }
        }

        /// <summary>
        /// Acts only when no image path is set and Background is not blank. A blank Background
        /// leaves the current brush in place, unlike UpdateBackgroundImage, which sets white in
        /// that case. While an image is set, changes to Background have no visible effect.
        /// </summary>
        protected void UpdateBackground()
        {
            if (Model.BackgroundImageResource == null || string.IsNullOrWhiteSpace(Model.BackgroundImageResource.Path))
            {
                if (!string.IsNullOrWhiteSpace(Model.Background))
                {
                    BackgroundGrid.Background = ColorHelper.StringToGradientBrush(Model.Background, true);
                    this.Surface.UpdateEmptyStateVisibility();
                }
            }
        }

        /// <summary>
        /// Does nothing while DesignerBorder is null. A TemplateInfo model gets a rounded clip with
        /// its CornerRadius, and any other model has its clip removed, so switching the model away
        /// from a template also clears the rounding.
        /// </summary>
        protected void UpdateCornerRadius()
        {
            if (DesignerBorder == null)
                return;

            if (Model is TemplateInfo template)
            {
                RoundedClipHelper.ApplyRoundedClip(DesignerBorder!, template.CornerRadius);
            }
            else
            {
                DesignerBorder!.Clip = null;
            }
        }
    }
}
