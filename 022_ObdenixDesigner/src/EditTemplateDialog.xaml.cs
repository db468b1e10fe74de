/*
 * Hosts the template editor: a designer surface, a Template Explorer tree and a property grid,
 * kept in step with each other. The constructor resolves the template size, opens an undo scope,
 * creates the view model, and hooks the view model's command events and the Undo, Redo, Copy and
 * Paste routed commands. Designer events (control or group added, removed, renamed, selection
 * changed) rebuild or re-highlight the explorer tree. Explorer input (selection, right-click, menu
 * button, eye and pin icons, drag and drop) drives the designer in turn. Every reordering or
 * grouping runs inside one composite undo action and is followed by ResetZIndexes and a fresh
 * selection. Shared state is the static Current, the drag start points, the drop adorner fields
 * and the multiple-selection model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
    /// <summary>
    ///     Interaktionslogik für EditTemplateDialog.xaml
    /// </summary>
    public partial class EditTemplateDialog : ObdenixWindow
    {
        #region Fields & Properties

        /// <summary>
        /// Width the surface shows. It is the template's own width when that is set, otherwise the
        /// caller's width kept in _templateWidthControl as the fallback.
        /// </summary>
        private double _templateWidth;
        private double _templateWidthControl;
        /// <summary>
        /// Same pair for height: _templateHeightControl is the caller's height, used again whenever
        /// the template height is reset to zero.
        /// </summary>
        private double _templateHeight;
        private double _templateHeightControl;

        /// <summary>
        /// Start point of a toolbox drag in window coordinates. NaN means no drag is armed; it is
        /// set on preview mouse down and reset to NaN before DoDragDrop starts.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Cursor loaded from a per-icon .cur resource for the toolbox drag. When it is null,
        /// OnGiveDragDropFeedback leaves the default drag cursors in place.
        /// </summary>
        private System.Windows.Input.Cursor _dragDropCursor;
        /// <summary>
        /// Set by the first handler call of a double-click so the nested TreeViewItems the event
        /// bubbles through do not add the control again. It is cleared when the event reaches the
        /// root item.
        /// </summary>
        private bool _treeViewItemDoubleClickHandled;
        /// <summary>
        /// Property grid object shown while several controls are selected. A new instance replaces
        /// it on each such selection, and its PropertyChanged handler is moved with it.
        /// </summary>
        private DesignPropertyInfo _multipleSelectionModel;

        /// <summary>
        /// Last constructed dialog. The zoom button handlers reach the designer through it rather
        /// than through this.
        /// </summary>
        internal static EditTemplateDialog Current { get; private set; }

        /// <summary>
        /// Undo scope opened in the constructor and ended in OnUnloaded. The Undo and Redo
        /// CanExecute handlers read CanUndo and CanRedo from it.
        /// </summary>
        internal UndoBlock UndoBlock { get; private set; }

        /// <summary>
        /// Reads the DataContext. It is null until the constructor assigns the view model, so it
        /// must not be used before that assignment.
        /// </summary>
        internal EditTemplateDialogViewModel ViewModel => (EditTemplateDialogViewModel) this.DataContext;

        #endregion Fields & Properties

        #region Construtor

        /// <summary>
        /// Uses a fresh TemplateInfo, so the template's size falls back to the given width and
        /// height unless the new template already has positive sizes.
        /// </summary>
        internal EditTemplateDialog(double templateWidth, double templateHeight) : this(templateWidth, templateHeight, new TemplateInfo())
        {
        }

        #endregion Construtor

        #region Initialize

        /// <summary>
        /// A template size above zero wins over the caller's size; otherwise the caller's size is
        /// used. Example: template.Width 1024 and templateWidth 800 give _templateWidth 1024 and
        /// _templateWidthControl 800; template.Width 0 gives 800 for both.
        /// </summary>
        internal EditTemplateDialog(double templateWidth, double templateHeight, TemplateInfo template) => WindowExtensions.TryRun(this, () =>
        {
            this.InitializeComponent();

            Current = this;

            _templateWidth = template.Width > 0 ? template.Width : templateWidth;
            _templateWidthControl = templateWidth;

            _templateHeight = template.Height > 0 ? template.Height : templateHeight;
            _templateHeightControl = templateHeight;

            // NaN marks that no toolbox drag is armed yet; OnControlMouseMove returns early until
            // a preview mouse down sets a real point.
            _dragStartPoint = new Point(double.NaN, double.NaN);

            // The scope opened here belongs to this window and is closed by EndScope when the
            // window unloads.
            this.UndoBlock = App.UndoManager.BeginScope(this);

            // The view model receives the caller's size, not the resolved _templateWidth and
            // _templateHeight.
            this.DataContext = new EditTemplateDialogViewModel(templateWidth, templateHeight, template);

            // Width or Height edits on the template resize the surface through
            // OnTemplatePropertyChanged.
            this.ViewModel.Template.PropertyChanged += this.OnTemplatePropertyChanged;

            // The view model only raises these events; the handlers below do the actual work on
            // the designer and the explorer tree.
            this.ViewModel.UndoCommandExecuted += this.OnUndoCommandExecuted;
            this.ViewModel.RedoCommandExecuted += this.OnRedoCommandExecuted;
            this.ViewModel.DeleteControlCommandExecuted += this.OnDeleteControlCommandExecuted;
            this.ViewModel.ShowHideControlCommandExecuted += this.OnShowHideControlCommandExecuted;
            this.ViewModel.LockUnlockControlCommandExecuted += this.OnLockUnlockControlCommandExecuted;
            this.ViewModel.BringControlToFrontCommandExecuted += this.OnBringControlToFrontCommandExecuted;
            this.ViewModel.SendControlToBackCommandExecuted += this.OnSendControlToBackCommandExecuted;
            this.ViewModel.BringControlForwardCommandExecuted += this.OnBringControlForwardCommandExecuted;
            this.ViewModel.SendControlBackwardCommandExecuted += this.OnSendControlBackwardCommandExecuted;
            this.ViewModel.GroupSelectionCommandExecuted += this.OnGroupSelectionCommandExecuted;
            this.ViewModel.UngroupSelectionCommandExecuted += this.OnUngroupSelectionCommandExecuted;

            // Undo and Redo raise the view model's events directly, so keyboard shortcuts and view
            // model commands end in the same handlers. CanExecute follows the undo scope.
            this.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Undo,
                (s, e) => { this.ViewModel.UndoCommandExecuted?.Invoke(this, EventArgs.Empty); },
                (s, e) => { e.CanExecute = this.UndoBlock.CanUndo; }));

            this.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Redo,
                (s, e) => { this.ViewModel.RedoCommandExecuted?.Invoke(this, EventArgs.Empty); },
                (s, e) => { e.CanExecute = this.UndoBlock.CanRedo; }));

            // Copy binds only an Executed handler. Paste also asks the designer whether the
            // clipboard holds something it can paste.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, this.OnCopyCommandExecuted));

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, this.OnPasteCommandExecuted, this.OnPasteCommandCanExecute));
        });

        #endregion Initialize

        #region Methods

        /// <summary>
        /// Runs after the XAML is loaded: the template is built first, then the zoom slider is
        /// bound to the zoom control of the designer that now holds it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // set window and template control to the correct screen size
            this.SetDesignerTemplate();

            // zoom level of the designer by changing the value of the slider. 
            Binding zoomSlider = new("ContentScale")
            {
                Source = this.Designer.ZoomAndPanControl,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            // Two-way with PropertyChanged: dragging the slider changes ContentScale at once, and
            // zoom changes made in code, such as AnimatedZoomToFill, move the slider.
            BindingOperations.SetBinding(this.ZoomSlider, Slider.ValueProperty, zoomSlider);
        });

        /// <summary>
        /// Closes the undo scope opened in the constructor.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () => App.UndoManager.EndScope());

        /// <summary>
        /// Undo and Redo go to the application-wide UndoManager, not to UndoBlock; UndoBlock is
        /// read only for CanExecute.
        /// </summary>
        private void OnUndoCommandExecuted(object? sender, EventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => App.UndoManager.Undo());

        private void OnRedoCommandExecuted(object? sender, EventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => App.UndoManager.Redo());

        private void OnCopyCommandExecuted(object? sender, ExecutedRoutedEventArgs e) => WindowExtensions.TryRun(this, () => this.Designer.CopySelectedControlsOrGroupsToClipboard());

        /// <summary>
        /// If asking the designer throws, the fallback sets CanExecute to false, so Paste stays
        /// disabled.
        /// </summary>
        private void OnPasteCommandCanExecute(object? sender, CanExecuteRoutedEventArgs e) => ObjectExtensions.TryRun(this, () => { e.CanExecute = this.Designer.CanPasteSelectedControlsFromClipboard(); }, () => e.CanExecute = false);

        /// <summary>
        /// The list of control model types is handed to the designer's paste. A control model type
        /// that is not in this list is not passed along.
        /// </summary>
        private void OnPasteCommandExecuted(object? sender, ExecutedRoutedEventArgs e) => WindowExtensions.TryRun(this,
            () => this.Designer.PasteControlsOrGroupFromClipboard(typeof(TextBlockInfo), typeof(ImageInfo), typeof(PDFViewerInfo), typeof(IconViewInfo), typeof(RectangleInfo), typeof(LineInfo), typeof(EllipseInfo), typeof(HexagonPathInfo),
                typeof(PentagonPathInfo), typeof(OctagonPathInfo), typeof(TrianglePathInfo), typeof(SfLinearGaugeInfo), typeof(SfCircularGaugeInfo), typeof(SignalBlockInfo), typeof(ButtonInfo), typeof(TextBoxInfo), typeof(ToggleSwitchInfo), typeof(CheckBoxInfo), typeof(RadioButtonInfo), typeof(SliderInfo), typeof(QRCodeInfo), typeof(TextTickerInfo)));

        /// <summary>
        /// Grouping shortcuts are checked first for every focused part. The focused part then comes
        /// from e.Source: the property grid, the explorer tree, or the designer surface for
        /// anything else. The surface branch switches on the exact modifier combination, the
        /// explorer branch handles Delete, and no keys are handled for the property grid part.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // Ctrl+Shift+G
            if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.G)
            {
                // The shortcut is marked handled even when the command cannot run, so Ctrl+Shift+G
                // never reaches the surface branch below.
                if (this.ViewModel.UngroupSelectionCommand.CanExecute(null))
                {
                    this.ViewModel.UngroupSelectionCommand.Execute(null);
                }

                e.Handled = true;
                return;
            }

            // Ctrl+G
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.G)
            {
                if (this.ViewModel.GroupSelectionCommand.CanExecute(null))
                {
                    this.ViewModel.GroupSelectionCommand.Execute(null);
                }

                e.Handled = true;
                return;
            }

            // Any source other than the property grid or the explorer tree counts as the designer
            // surface.
            DesignerFocusableParts focusedPart = DesignerFocusableParts.DesignSurface;
            if (e.Source == this.ControlProperties)
            {
                focusedPart = DesignerFocusableParts.PbControlEditor;
            }
            else if (e.Source == this.TemplateExplorerTreeView)
            {
                focusedPart = DesignerFocusableParts.TemplateExplorer;
            }

            // designer surface
            if (focusedPart == DesignerFocusableParts.DesignSurface)
            {
                // DESELECT ALL
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // Escape, Delete and Back are not marked handled, so they keep routing after
                    // the designer acts.
                    if (e.Key == Key.Escape)
                    {
                        this.Designer.DeselectAll();
                    }

                    // DELETE DESIGNER CONTROLS
                    else if (e.Key == Key.Delete || e.Key == Key.Back)
                    {
                        this.Designer.RemoveSelectedItems();
                    }

                    // MOVE SELECTED CONTROLS LEFT
                    else if (e.Key == Key.Left)
                    {
                        // Arrow keys are handled only when the designer reports a move. With
                        // nothing moved, the key keeps routing.
                        if (this.Designer.MoveSelectedItemsTo(Directions.Left))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS RIGHT
                    else if (e.Key == Key.Right)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Right))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS UP
                    else if (e.Key == Key.Up)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Up))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS DOWN
                    else if (e.Key == Key.Down)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Down))
                        {
                            e.Handled = true;
                        }
                    }

                    // SHOW GRID LINES
                    else if (e.Key == Key.G)
                    {
                        // Holding G shows the grid lines; OnPreviewKeyUp collapses them again when
                        // G is released.
                        this.Designer.GetSurface().CurrentGridLineSurface.Visibility = Visibility.Visible;

                        e.Handled = true;
                    }
                }

                // IF CTRL WAS PRESSED
                // CTRL+A
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // These are separate ifs, not else-ifs; one key event carries one key, so at
                    // most one of them runs. Ctrl+0 zooms to fill, Ctrl+1 to 100 %, Ctrl+2 to the
                    // selected control.
                    if (e.Key == Key.A)
                    {
                        this.Designer.SelectAll();
                        e.Handled = true;
                    }

                    if (e.Key == Key.D0)
                    {
                        this.Designer.AnimatedZoomToFill();
                        e.Handled = true;
                    }

                    if (e.Key == Key.D1)
                    {
                        this.Designer.AnimatedZoomTo(1);
                        e.Handled = true;
                    }

                    if (e.Key == Key.D2)
                    {
                        this.Designer.ZoomToSelectedControl();
                        e.Handled = true;
                    }
                }

                // IF SHIFT WAS PRESSED
                // MOVE SELECTED CONTROLS LEFT
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Shift with an arrow key calls the same MoveSelectedItemsTo as the plain
                    // arrow keys.
                    if (e.Key == Key.Left)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Left))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS RIGHT
                    else if (e.Key == Key.Right)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Right))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS UP
                    else if (e.Key == Key.Up)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Up))
                        {
                            e.Handled = true;
                        }
                    }

                    // MOVE SELECTED CONTROLS DOWN
                    else if (e.Key == Key.Down)
                    {
                        if (this.Designer.MoveSelectedItemsTo(Directions.Down))
                        {
                            e.Handled = true;
                        }
                    }
                }

                // IF SHIFT WAS PRESSED together with ALT
                else if (Keyboard.Modifiers == (ModifierKeys.Shift | ModifierKeys.Alt))
                {
                    // BRING TO FRONT
                    if (e.Key == Key.System && (e.SystemKey == Key.F || e.SystemKey == Key.Up))
                    {
                        // With Alt held, WPF reports Key.System and puts the real key in
                        // SystemKey, which is why both are tested. F or Up brings the control to
                        // the front, B or Down sends it to the back.
                        this.Designer.BringControlToFront();
                        e.Handled = true;
                    }
                    // SEND TO BACK
                    else if (e.Key == Key.System && (e.SystemKey == Key.B || e.SystemKey == Key.Down))
                    {
                        this.Designer.SendControlToBack();
                        e.Handled = true;
                    }
                }

                // IF CTRL+SHIFT WAS PRESSED
                // OPEN CONDITIONAL FORMATTING DIALOG
                else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.F)
                {
                    // Conditional formatting opens only when at most one item is selected and that
                    // item is a DesignerControl with a ControlInfo model. The key is marked
                    // handled in every case.
                    if (this.Designer.SelectedItems.Count <= 1)
                    {
                        if ((this.Designer.SelectedItem as DesignerControl)?.Model is ControlInfo c)
                        {
                            this.Designer.OpenConditionalFormattingDialog(c);
                        }
                    }

                    e.Handled = true;
                }

                // focus designer surface
                this.Designer.Focus();
            }

            // template explorer
            else if (focusedPart == DesignerFocusableParts.TemplateExplorer)
            {
                // DELETE CONTROL
                if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Delete)
                {
                    // Only a control leaf as the original source is deleted. Template and group
                    // nodes ignore Delete here, as does a leaf the command refuses.
                    if (((KeyEventArgs) e).OriginalSource is TreeViewItem treeViewItem && treeViewItem.Header is TreeViewLeafItem leaf && leaf.Type == TreeViewLeafItemTypes.Control && this.ViewModel.DeleteControlCommand.CanExecute(leaf))
                    {
                        this.ViewModel.DeleteControlCommand.Execute(leaf);
                    }
                }

                // focus template explorer
                this.TemplateExplorerTreeView.Focus();
            }
        });

        /// <summary>
        /// G is checked on key up regardless of modifiers or focus, so the grid always hides when G
        /// is released.
        /// </summary>
        private void OnPreviewKeyUp(object? sender, KeyEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // HIDE GRID LINES
            if (e.Key == Key.G)
            {
                this.Designer.GetSurface().CurrentGridLineSurface.Visibility = Visibility.Collapsed;
            }
        });

        /// <summary>
        /// The context-menu converter must exist in the window resources; without it an exception
        /// is thrown before any menu is registered. After registration the first tree item is
        /// selected, which runs the selection handler for the template root.
        /// </summary>
        private void OnTemplateExplorerTreeViewLoaded(object? sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // This resource key is also read in the menu button handler; both places depend on it.
            TreeViewItemToContextMenuConverter? contextMenuConverter = this.Resources["TreeViewItemToContextMenuConv"] as TreeViewItemToContextMenuConverter;
            if (contextMenuConverter == null)
            {
                throw new InvalidCastException("The resource key did not yield the expected value.");
            }

            this.RegisterExplorerContextMenus(contextMenuConverter);

            // select the first item in the Template Explorer - if available
            if (this.TemplateExplorerTreeView.Items.Count > 0 && this.TemplateExplorerTreeView.Items[0] is TreeViewNodeItem node)
            {
                // Selecting the root node runs OnTemplateExplorerTreeViewSelectedItemChanged and
                // through it the template-selected path.
                node.IsSelected = true;
            }
        });

        /// <summary>
        /// Dispatches on the selected item: a control leaf selects the control, the template node
        /// shows the template, a control group node selects its members. Any other leaf or node
        /// type is ignored.
        /// </summary>
        private void OnTemplateExplorerTreeViewSelectedItemChanged(object? sender, RoutedPropertyChangedEventArgs<object> e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            if (this.TemplateExplorerTreeView.SelectedItem is TreeViewLeafItem leaf)
            {
                // of type control
                if (leaf.Type == TreeViewLeafItemTypes.Control)
                {
                    this.OnTemplateExplorerTreeViewControlSelected(leaf);
                }
            }
            else if (this.TemplateExplorerTreeView.SelectedItem is TreeViewNodeItem node)
            {
                // of type template
                if (node.Type == TreeViewNodeItemTypes.Template)
                {
                    this.OnTemplateExplorerTreeViewTemplateSelected(node);
                }
                else if (node.Type == TreeViewNodeItemTypes.ControlGroup)
                {
                    this.OnTemplateExplorerTreeViewGroupSelected(node);
                }
            }
        });

        /// <summary>
        /// Copies the UI expansion state back into the node model so it is kept when the tree is
        /// refreshed. The collapsed handler below has the same body.
        /// </summary>
        private void OnTemplateExplorerTreeViewItemExpanded(object sender, RoutedEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            if (sender is TreeViewItem item && item.Header is TreeViewNodeItem node)
            {
                node.IsExpanded = item.IsExpanded;
            }
        });

        private void OnTemplateExplorerTreeViewItemCollapsed(object sender, RoutedEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            if (sender is TreeViewItem item && item.Header is TreeViewNodeItem node)
            {
                node.IsExpanded = item.IsExpanded;
            }
        });

        #region Z-ORDER

        /// <summary>
        /// Slot 0 is the front of the sibling list: Forward lowers the slot index by one, Backward
        /// raises it, ToBack goes to the last slot.
        /// </summary>
        private enum ZOrderChanges
        {
            ToFront = 0,
            Forward = 1,
            Backward = 2,
            ToBack = 3
        }

        private void OnBringControlToFrontCommandExecuted(object sender, TreeViewItemEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => this.ChangeZOrderOfSelectedControl(ZOrderChanges.ToFront));

        private void OnSendControlToBackCommandExecuted(object sender, TreeViewItemEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => this.ChangeZOrderOfSelectedControl(ZOrderChanges.ToBack));

        private void OnBringControlForwardCommandExecuted(object sender, TreeViewItemEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => this.ChangeZOrderOfSelectedControl(ZOrderChanges.Forward));

        private void OnSendControlBackwardCommandExecuted(object sender, TreeViewItemEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => this.ChangeZOrderOfSelectedControl(ZOrderChanges.Backward));

        /// <summary>
        /// Moves the selection one step or to an end of its sibling list. Example with 4 sibling
        /// slots and the control at slot 2: ToFront gives 0, ToBack 3, Forward 1, Backward 3. At
        /// slot 0, Forward gives -1, which is out of range, so nothing happens.
        /// </summary>
        private void ChangeZOrderOfSelectedControl(ZOrderChanges change)
        {
            // When exactly one group and no loose controls are selected, the whole group is moved
            // instead of a single control.
            ControlGroupInfo?[] selectedGroups = this.Designer.GetSelectedGroupsAndSingleControls(true, out ControlInfo[] selectedControls);

            if (selectedGroups.Length == 1 && selectedControls.Length == 0)
            {
                // move selected group
                this.ChangeZOrderOfGroup(selectedGroups[0]!, change);
                return;
            }

            // Otherwise only the primary SelectedItem is moved; other selected items are not
            // touched.
            if (this.Designer.SelectedItem is not DesignerControl dc || dc.Model is not ControlInfo controlInfo)
            {
                return;
            }

            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            // The index is counted among the siblings under the control's own group, which can be
            // controls or groups. With fewer than two slots there is nothing to reorder.
            int currentIndex = surface.CalculateGroupIndexForControl(controlInfo);
            int slotCount = Helpers.ControlGroupingHelper.GetSiblingSlotCount(surface, controlInfo.GroupNumber);

            if (currentIndex < 0 || slotCount < 2)
            {
                return;
            }

            // Only ToFront, ToBack, Forward and Backward exist, so the default arm leaves the
            // index unchanged and leads to the early return.
            int targetIndex = change switch
            {
                ZOrderChanges.ToFront => 0,
                ZOrderChanges.ToBack => slotCount - 1,
                ZOrderChanges.Forward => currentIndex - 1,
                ZOrderChanges.Backward => currentIndex + 1,
                _ => currentIndex
            };

            if (targetIndex < 0 || targetIndex >= slotCount || targetIndex == currentIndex)
            {
                return;
            }

            // determine whether to move the item in front of or behind the other item
            // currentIndex is CURRENT index of _SOURCE_!
            if (!surface.TryGetControlOrGroup(controlInfo.GroupNumber, targetIndex, out ControlInfo? target, out ControlGroupInfo? targetGroup))
            {
                return;
            }

            // The target slot may hold a control or a group. Moving toward slot 0 places the
            // source in front of the target's occupant; moving toward the end places it behind.
            // Example: from slot 2 to slot 0 places it in front of the control or group now at
            // slot 0.
            bool placeInFront = targetIndex < currentIndex;

            if (target is not null)
            {
                this.MoveControlRelativeTo(controlInfo, target, placeInFront);
            }
            else if (targetGroup is not null)
            {
                this.MoveControlRelativeToGroup(controlInfo, targetGroup, placeInFront);
            }
        }

        /// <summary>
        /// Uses the same slot math as the control path, but counted among the siblings under the
        /// group's parent. The move itself is done by the helper, which returns the group as it
        /// exists after the move, and that group's members are then selected.
        /// </summary>
        private void ChangeZOrderOfGroup(ControlGroupInfo group, ZOrderChanges change)
        {
            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            int currentIndex = surface.CalculateGroupIndexForGroup(group.ID);
            int slotCount = Helpers.ControlGroupingHelper.GetSiblingSlotCount(surface, group.ParentID);

            if (currentIndex < 0 || slotCount < 2)
            {
                return;
            }

            int targetIndex = change switch
            {
                ZOrderChanges.ToFront => 0,
                ZOrderChanges.ToBack => slotCount - 1,
                ZOrderChanges.Forward => currentIndex - 1,
                ZOrderChanges.Backward => currentIndex + 1,
                _ => currentIndex
            };

            if (targetIndex < 0 || targetIndex >= slotCount || targetIndex == currentIndex)
            {
                return;
            }

            ControlGroupInfo? movedGroup;
            // All model changes of the move become one undo step, labelled for the current screen.
            // The selection change happens after the scope is disposed.
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#")))
            {
                movedGroup = Helpers.ControlGroupingHelper.MoveGroupToSlot(this.Designer, surface, group, targetIndex);
            }

            if (movedGroup != null)
            {
                this.SelectGroupMembers(movedGroup.ID);
            }
        }

        #endregion Z-ORDER

        #region CONTEXTMENU

        /// <summary>
        /// Right-click selects before the menu opens: a control leaf clears all highlights, becomes
        /// highlighted and selected, selects its control in the designer and opens that control's
        /// menu. The template node is only selected. A group node is selected and its members are
        /// selected in the designer.
        /// </summary>
        private void OnTemplateExplorerTreeViewItemPreviewMouseRightButtonDown(object sender, MouseEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            // determine the originally clicked (non-virtualized) TreeViewItem
            TreeViewItem? treeViewItem = (((RoutedEventArgs) e).OriginalSource as DependencyObject)?.GetParentOfTypeOrBaseType<TreeViewItem>();

            // no matching TreeViewItem found
            if (treeViewItem == null)
            {
                return;
            }

            // show contextmenu depending on the original TreeViewItem
            treeViewItem.Run(tvi =>
            {
                // get TreeViewLeafItem and PropertyGridObject
                if (tvi.Header is TreeViewLeafItem leaf && leaf.Object is ControlInfo controlModel)
                {
                    // The template root is assumed to exist here; the whole tree loses its
                    // highlights before the clicked leaf is highlighted.
                    this.GetTemplateRoot()!.Unhighlight();

                    leaf.IsHighlighted = true;
                    leaf.IsSelected = true;
                    this.SelectControlOnlyFromExplorer(controlModel);

                    // open the controls context menu explicitly
                    controlModel.GetContextMenu(this.Designer).IsOpen = true;
                }

                else if (tvi.Header is TreeViewNodeItem node)
                {
                    // Template
                    if (node.Type == TreeViewNodeItemTypes.Template)
                    {
                        // Selecting the template node runs the tree's selection-changed handler,
                        // which shows the template in the property grid.
                        tvi.IsSelected = true;
                    }

                    // ControlGroup
                    else if (node.Type == TreeViewNodeItemTypes.ControlGroup)
                    {
                        if (node.Object is ControlGroupInfo groupModel)
                        {
                            this.GetTemplateRoot()!.Unhighlight();

                            tvi.IsSelected = true;
                            this.SelectGroupMembers(groupModel.ID);
                        }
                    }
                }
            });

            // make sure the routed event reaches its target so that the context menu is opened (first open)
            e.Handled = true;
        });

        /// <summary>
        /// Opens the same menus as a right-click, placed below the clicked button. Control leaves
        /// get the control's own menu. Group and template nodes get their menu from the explorer
        /// converter, so only node types registered there show one.
        /// </summary>
        private void OnTemplateExplorerTreeViewItemMenuButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            if (!(sender is FrameworkElement fe))
            {
                return;
            }

            ContextMenu? menu = null;
            // IsControl also returns the model, so the non-null assertions below rely on it
            // returning true only with a model.
            if (fe.DataContext is TreeViewLeafItem leaf && leaf.IsControl(out ControlInfo? controlModel))
            {
                this.GetTemplateRoot()!.Unhighlight();

                leaf.IsHighlighted = true;
                leaf.IsSelected = true;
                this.SelectControlOnlyFromExplorer(controlModel!);
                menu = controlModel!.GetContextMenu(this.Designer);
            }
            else if (fe.DataContext is TreeViewNodeItem node)
            {
                // highlight control group in designer
                if (node.Type == TreeViewNodeItemTypes.ControlGroup)
                {
                    if (node.Object is ControlGroupInfo groupModel)
                    {
                        this.GetTemplateRoot()!.Unhighlight();

                        node.IsSelected = true;
                        this.SelectGroupMembers(groupModel.ID);
                    }
                }

                // use converter, because its easier to get the context menu
                if (this.Resources["TreeViewItemToContextMenuConv"] is TreeViewItemToContextMenuConverter converter)
                {
                    // The converter looks up the factory registered in
                    // RegisterExplorerContextMenus; for a group node that factory builds
                    // CreateControlGroupContextMenu.
                    menu = converter.Convert(node, typeof(ContextMenu), null!, CultureInfo.CurrentCulture) as ContextMenu;
                }
            }

            if (menu != null)
            {
                // Placement is set before IsOpen so the menu opens directly below the button.
                menu.PlacementTarget = fe;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }

            e.Handled = true;
        });

        #endregion CONTEXTMENU

        #region double-click to add control from package to designer

        /// <summary>
        /// Double-clicking a control leaf adds that control to the designer. The flag stops the
        /// nested item handlers from adding it again while the event bubbles, and the check at the
        /// end clears it once the event reaches the root item.
        /// </summary>
        private void OnPackageExplorerTreeViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // ATTENTION, two problems are fixed by this logic
            // 1. the event appears two times for a double-click, so only handle first
            if (!this._treeViewItemDoubleClickHandled)
            {
                // The flag is set before the header check, so any double-click, not only one on a
                // control leaf, blocks further handling until the root item clears it.
                this._treeViewItemDoubleClickHandled = true;

                // determine whether a controls has been clicked
                if ((sender as TreeViewItem)?.Header is TreeViewLeafItem leaf && (leaf.Type == TreeViewLeafItemTypes.Control && leaf.IsControl(out ControlInfo? controlModel)))
                {
                    // add control to dessigner
                    this.Designer.InvokeAction(controlModel);

                    // finally, handle event, so that the item does not "collapse" itself
                    e.Handled = true;
                }
            }

            // 2. the event bubbles up to the root item, where the flag is reset
            TreeViewItem eventSource = (TreeViewItem) ((RoutedEventArgs) e).Source;

            // reset
            if (eventSource.Header == this.TemplateExplorerTreeView.Items[0])
            {
                // The root is identified as the first item of TemplateExplorerTreeView.
                this._treeViewItemDoubleClickHandled = false;
            }
        });

        #endregion double-click to add control from package to designer

        #region ZOOM

        /// <summary>
        /// Zooms to 100 % first, then scrolls the surface so its center is in view.
        /// </summary>
        private void OneHundredPercentButtonClick(object sender, RoutedEventArgs e)
        {
            // zoom to one hundred percent
            Current.Designer.AnimatedZoomTo(1);

            // scroll to the controls in the center of the surface
            Current.Designer.ScrollToCenter();
        }

        private void FillButtonClick(object sender, RoutedEventArgs e) => Current.Designer.AnimatedZoomToFill();

        #endregion ZOOM

        #endregion Methods

        #region Template Explorer and Designer binding

        #region Template, Control & Group selection changed in surface or explorer

        /// <summary>
        /// Acts only for the root node, the one without a parent: it expands and selects the node,
        /// clears highlights, deselects all designer controls and shows the template object in the
        /// property grid.
        /// </summary>
        private void OnTemplateExplorerTreeViewTemplateSelected(TreeViewNodeItem item)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                // Nested nodes have a parent and are ignored here.
                if (item.Parent == null)
                {
                    // select the TreeViewItem
                    item.IsExpanded = true;
                    item.IsSelected = true;
                    item.Unhighlight();

                    // deselect all controls
                    this.Designer.DeselectAll();

                    // show the template screen properties in the grid
                    this.SetPropertyGridObject(item.Object as IPropertyGridBrowsable);
                }
            });
        }

        /// <summary>
        /// Clears highlights only under the leaf's parent node, then highlights the leaf and
        /// selects its control in the designer.
        /// </summary>
        private void OnTemplateExplorerTreeViewControlSelected(TreeViewLeafItem item)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                item.Parent.Unhighlight();

                // select the TreeViewItem
                item.IsHighlighted = true;

                if (item.Object is ControlInfo model)
                {
                    this.SelectControlOnlyFromExplorer(model);
                }
            });
        }

        /// <summary>
        /// Makes the given control the single designer selection. When the control sits in a group,
        /// the group number is added to the designer's selection layer first. The flag is set only
        /// inside the using block, so it covers just the SelectOnly call.
        /// </summary>
        private void SelectControlOnlyFromExplorer(ControlInfo model)
        {
            if (model == null)
            {
                return;
            }

            // if control belongs to a group, register the group in the selection layer
            if (model.GroupNumber > 0)
            {
                this.Designer.SelectionLayer.Add(model.GroupNumber);
            }

            // select exactly this control and nothing else
            using (ObjectContext.BeginScope(true))
            {
                // Tells the selection code that this selection comes from the explorer; the flag
                // ends when the scope is disposed.
                ObjectContext.Set(ObjectContextID.ExplorerControlSelection, true);

                this.Designer.SelectOnly(model);
            }
        }

        #endregion Template, Control & Group selection changed in surface or explorer

        #region Commands executed because of push buttons in Explorer

        /// <summary>
        /// Removes the current designer selection, not necessarily the item named in the event
        /// arguments.
        /// </summary>
        private void OnDeleteControlCommandExecuted(object sender, TreeViewItemEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () => this.Designer.RemoveSelectedItems());

        /// <summary>
        /// If the event item is a Visual, the designer that owns it is used; otherwise this
        /// dialog's designer. The lock handler below chooses its designer the same way.
        /// </summary>
        private void OnShowHideControlCommandExecuted(object sender, TreeViewItemEventArgs args) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            Visual? v = args.Item as Visual;
            (v != null ? v.GetDesigner() : this.Designer).HideSelectedControls();
        });

        private void OnLockUnlockControlCommandExecuted(object sender, TreeViewItemEventArgs args) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            Visual? v = args.Item as Visual;
            (v != null ? v.GetDesigner() : this.Designer).FixSelectedControls();
        });

        #endregion Commands executed because of push buttons in Explorer

        #region Drag control from explorer and drop it on designer

        /// <summary>
        /// Arms a toolbox drag; the point is in window coordinates so OnControlMouseMove can
        /// compare it with later positions.
        /// </summary>
        private void OnControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRun(this, () => { this._dragStartPoint = e.GetPosition(null); });

        /// <summary>
        /// Double-clicking a toolbox entry adds its control at (50, 50) on the surface.
        /// </summary>
        private void OnControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                // The control type is the Tag of the enclosing DockPanel; without one, an empty
                // string is passed to AddControl.
                string controlType = ((sender as FrameworkElement)?.GetParent<System.Windows.Controls.DockPanel>()?.Tag ?? string.Empty).ToString()!;

                this.Designer.AddControl(controlType, new Point(50, 50), null);
            }
        });

        /// <summary>
        /// Starts a toolbox drag once the left button is held and the pointer has moved beyond the
        /// system drag distance on either axis. The payload is a string "Control|tag" under the
        /// "Item" format.
        /// </summary>
        private void OnControlMouseMove(object sender, MouseEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // NaN means nothing is armed or a drag has already started from this press.
            if (this._dragStartPoint.X.Equals(double.NaN))
            {
                return;
            }

            Point pos = e.GetPosition(null);
            Vector diff = this._dragStartPoint - pos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // get the dragged control
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // The handler expects its sender to be the DockPanel holding the toolbox
                    // entry; its Tag is the control type.
                    System.Windows.Controls.DockPanel dockPanel = sender as System.Windows.Controls.DockPanel;

                    // Initialize the drag & drop operation
                    DataObject dragData =
                        new("Item", $"{DragDataTypes.Control}|{dockPanel!.Tag}");

                    // change cursor for drag-drag from toolbox to designer surface
                    ValriMexIcon? icon = dockPanel.Children[0] as ValriMexIcon;
                    // The first child of the panel supplies both the drag source and the cursor.
                    // Without an icon no cursor is built and the previous _dragDropCursor stays.
                    if (icon is not null)
                    {
                        icon.GiveFeedback += this.OnGiveDragDropFeedback;

                        // build cursor for drag and drop effect
                        string resourceCursorFileName = icon.Icon + ".cur";
                        Stream? resourceCursorStream = null;
                        try
                        {
                            // Cursor file name is the icon name plus ".cur". A missing resource
                            // makes this throw, which is swallowed so the drag falls back to the
                            // default cursors.
                            resourceCursorStream = Application.GetResourceStream(new Uri("/Resources/Images/Toolbox/Cursor/" + resourceCursorFileName, UriKind.Relative)).Stream;
                        }
                        catch
                        {
                            // ignored
                        }

                        if (resourceCursorStream is not null)
                        {
                            // The cursor is kept in a field because OnGiveDragDropFeedback sets it
                            // on every feedback event during the drag.
                            this._dragDropCursor = new System.Windows.Input.Cursor(resourceCursorStream);
                        }
                        else
                        {
                            this._dragDropCursor = null;
                        }
                    }

                    // to prevent double calling of this code - if control was dragged and dropped
                    this._dragStartPoint = new Point(double.NaN, double.NaN);

                    // DoDragDrop blocks until the drop ends. The finally block detaches the
                    // feedback handler, so repeated drags do not stack handlers on the icon.
                    try
                    {
                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(icon, dragData, DragDropEffects.Move);
                    }
                    finally
                    {
                        if (icon is not null)
                        {
                            icon.GiveFeedback -= this.OnGiveDragDropFeedback;
                        }
                    }
                }
            }
        });

        /// <summary>
        /// With a custom cursor, the default cursors are turned off and the custom one is set on
        /// each feedback event. Without one, UseDefaultCursors is left as it is.
        /// </summary>
        private void OnGiveDragDropFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (this._dragDropCursor != null)
            {
                e.UseDefaultCursors = false;
                Mouse.SetCursor(this._dragDropCursor);
            }

            e.Handled = true;
        }

        #endregion Drag control from explorer and drop it on designer

        #region Control added, removed or renamed in surface

        /// <summary>
        /// Adds a leaf for a new designer control. Its parent is the group node for e.GroupID, or
        /// the root when the group is zero, negative or not found in the tree. The new leaf starts
        /// highlighted.
        /// </summary>
        private void OnDesignerControlAdded(object? sender, ControlAddedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            TreeViewNodeItem rootItem = this.GetTemplateRoot()!;
            string displayName = e.Control.GetDisplayName();
            string? displayIcon = e.Control.GetDisplayIcon();

            // Negative group IDs are clamped to 0, the root level.
            int groupId = Math.Max(0, e.GroupID);
            TreeViewNodeItem parentForLeaf = groupId == 0
                ? rootItem
                : rootItem.GetGroupNode(groupId) ?? rootItem;

            // create a new TreeViewItem
            TreeViewLeafItem leaf = new(displayName, TreeViewLeafItemTypes.Control)
            {
                Parent = parentForLeaf,
                Object = e.Control.Model
            };
            leaf.IsHighlighted = true;

            if (displayIcon is not null)
            {
                leaf.IconName = displayIcon;
            }

            // indices count from screen start; UI lists use the reverse order
            if (e.GroupID < 0 && e.GroupIndex < 0)
            {
                // insert control at corresponding position
                int uiIndex = rootItem.Children.Count - e.Index;
                // Without group placement the control is placed by its screen index, counted from
                // the opposite end of the list. Example: 5 children and e.Index 2 give position 3;
                // e.Index 0 gives 5, the end. The result is clamped to 0..Count.
                rootItem.Children.Insert(Math.Max(0, Math.Min(rootItem.Children.Count, uiIndex)), leaf);
            }
            else
            {
                // With group placement the root finds the group node for groupId and inserts the
                // leaf at e.GroupIndex inside it.
                rootItem.AddControlAt(groupId, e.GroupIndex, leaf);
            }

            // expand root item
            rootItem.IsExpanded = true;
        });

        /// <summary>
        /// Finds the leaf anywhere in the tree by reference to the control model and removes it
        /// from its own parent, so leaves inside groups are found too. Nothing happens when no leaf
        /// matches.
        /// </summary>
        private void OnDesignerControlRemoved(object? sender, ControlRemovedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            TreeViewNodeItem rootItem = this.GetTemplateRoot()!;

            // find the correct item and remove it from the root
            object controlModel = e.Control.Model;

            TreeViewLeafItem? leaf = rootItem.GetLeafDescendants().FirstOrDefault(c => c.Object == controlModel);

            // remove the TreeViewItem from the root item
            if (leaf?.Parent != null)
            {
                leaf.Parent.Children.Remove(leaf);
            }
        });

        /// <summary>
        /// The group model must already exist in the designer's Groups list when this event fires.
        /// The new node starts expanded and is inserted under e.ParentGroupID at
        /// e.ParentGroupIndex.
        /// </summary>
        private void OnDesignerControlGroupAdded(object? sender, ControlGroupAddedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            TreeViewNodeItem rootItem = this.GetTemplateRoot()!;
            ControlGroupInfo group = this.Designer.Model.Groups.Get(e.GroupID)!;

            TreeViewNodeItem groupNode = new(e.GroupName, TreeViewNodeItemTypes.ControlGroup)
            {
                Object = group,
                IsExpanded = true
            };

            rootItem.AddGroupAt(e.ParentGroupID, e.ParentGroupIndex, groupNode);
        });

        /// <summary>
        /// The node is removed by its position under the parent group, not by the group's ID.
        /// </summary>
        private void OnDesignerControlGroupRemoved(object? sender, ControlGroupRemovedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            this.GetTemplateRoot()!.RemoveControlGroupAt(e.ParentGroupID, e.ParentGroupIndex);
        });

        #endregion Control added, removed or renamed in surface

        #region Highlight Controls in Explorer tree if selected in designer

        private void OnDesignerControlOrGroupSelectionChanged(object sender, ControlOrGroupSelectionChangedEventArgs e) => this.OnDesignerSelectionChanged(sender, e);

        private void OnDesignerControlOrGroupSelectionCleared(object sender, ControlOrGroupSelectionClearedEventArgs e) => this.OnDesignerSelectionChanged(sender, e);

        /// <summary>
        /// Rebuilds explorer highlights from the designer selection: all highlights are cleared,
        /// then each leaf whose ControlInfo.ID matches a selected control is highlighted. The
        /// property grid then shows the primary selected control, or the template model when no
        /// control is primary.
        /// </summary>
        private void OnDesignerSelectionChanged(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            TreeViewNodeItem rootItem = this.GetTemplateRoot()!;
            rootItem.Unhighlight();

            // highlight also the control within explorer tree
            TreeViewLeafItem[] treeViewItems = rootItem.GetLeafDescendants().ToArray();

            // Leaves are read once into an array, so each selected item searches a snapshot
            // instead of walking the tree again.
            foreach (ISelectable selectedItem in this.Designer.SelectedItems)
            {
                string? id = ((selectedItem as DesignerControl)?.Model as ControlInfo)?.ID;

                if (id.IsNotNullOrEmpty())
                {
                    TreeViewLeafItem? tvItem = treeViewItems.FirstOrDefault(i => (i.Object as ControlInfo)?.ID == id);
                    if (tvItem is not null)
                    {
                        tvItem.IsHighlighted = true;
                    }
                }
            }

            // SetPropertyGridObject(DesignerControl) picks between the single control and the
            // multiple-selection model.
            if (this.Designer.SelectedItem is DesignerControl control)
            {
                this.SetPropertyGridObject(control);
            }
            else
            {
                this.SetPropertyGridObject((IPropertyGridBrowsable) this.Designer.Model);
            }
        });

        /// <summary>
        /// Looks the leaf up anywhere in the tree by model reference and sets its name to the
        /// control's display name.
        /// </summary>
        private void OnDesignerControlNameChanged(object sender, ControlNameChangedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // find the correct leaf and rename it
            object controlModel = e.Control.Model;

            // The whole tree is searched, so controls inside groups are renamed too.
            TreeViewLeafItem? leaf = this.GetTemplateRoot()!.GetLeafDescendants().FirstOrDefault(c => c.Object == controlModel);
            if (leaf != null)
            {
                leaf.Name = (controlModel as ControlInfo)?.GetDisplayName(true, false, true);
            }
        });

        #endregion Highlight Controls in Explorer tree if selected in designer

        #endregion Template Explorer and Designer binding

        #region OK/CANCEL

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog returns
        /// the value.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            this.DialogResult = true;
        });

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            this.DialogResult = false;
        });

        #endregion OK/CANCEL

        #region Template Width/Height Changed in PropertyGrid

        #region Properties changed

        /// <summary>
        /// Width or Height edits on the template resize the surface and zoom it to fill. A value of
        /// exactly zero falls back to the caller's size: with Width set to 0 and a caller width of
        /// 800, the surface becomes 800 wide. Unlike the constructor, only zero falls back here,
        /// not other values at or below zero.
        /// </summary>
        private void OnTemplatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // update screen width
            if (e.PropertyName == nameof(this.ViewModel.Template.Width))
            {
                this._templateWidth = this.ViewModel.Template.Width == 0 ? this._templateWidthControl : this.ViewModel.Template.Width;
                this.SetDesignerTemplateSize();
                this.Designer.AnimatedZoomToFill();
            }

            // update screen height
            else if (e.PropertyName == nameof(this.ViewModel.Template.Height))
            {
                this._templateHeight = this.ViewModel.Template.Height == 0 ? this._templateHeightControl : this.ViewModel.Template.Height;
                this.SetDesignerTemplateSize();
                this.Designer.AnimatedZoomToFill();
            }
        }

        #endregion Properties changed

        #region Visiblity changed

        /// <summary>
        /// Only a single left click not already handled toggles the lock: a control leaf locks or
        /// unlocks its control, a group node its group. The designer decides whether the change is
        /// possible.
        /// </summary>
        private void OnTemplateExplorerTreeViewControlPinImageMouseDown(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            // determine, whether the pin has been clicked
            if (e.Handled || e.LeftButton != MouseButtonState.Pressed || e.ClickCount != 1 || !(sender is ValriMexIcon image))
            {
                return;
            }

            if (image.DataContext is TreeViewLeafItem leaf && leaf.IsControl(out ControlInfo controlModel))
            {
                this.Designer.LockOrUnlockControlIfPossible(controlModel!);
            }
            else if (image.DataContext is TreeViewNodeItem node && node.IsGroup(out ControlGroupInfo? groupModel))
            {
                this.Designer.LockOrUnlockControlGroupIfPossible(groupModel!);
            }
        });

        /// <summary>
        /// Same rules as the pin handler, but toggles visibility of the control or group.
        /// </summary>
        private void OnTemplateExplorerTreeViewControlEyeImageMouseDown(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            // determine, whether the eye has been clicked
            if (e.Handled || e.LeftButton != MouseButtonState.Pressed || e.ClickCount != 1 || !(sender is ValriMexIcon image))
            {
                return;
            }

            if (image.DataContext is TreeViewLeafItem leaf && leaf.IsControl(out ControlInfo controlModel))
            {
                this.Designer.ShowOrHideControlIfPossible(controlModel!);
            }
            else if (image.DataContext is TreeViewNodeItem node && node.IsGroup(out ControlGroupInfo? groupModel))
            {
                this.Designer.ShowOrHideControlGroupIfPossible(groupModel!);
            }
        });

        #endregion Visiblity changed

        #region Drag & drop reorder in Template Explorer

        /// <summary>
        /// Drag state for reordering inside the explorer. NaN means no press is recorded. At most
        /// one of _explorerDragLeaf and _explorerDragGroupNode is set on mouse down. The adorner is
        /// stored together with the item it decorates so it can be removed from that item's adorner
        /// layer.
        /// </summary>
        private Point _explorerDragStartPoint = new(double.NaN, double.NaN);
        private TreeViewLeafItem? _explorerDragLeaf;
        private TreeViewNodeItem? _explorerDragGroupNode;
        private TemplateExplorerDropAdorner? _explorerDropAdorner;
        private TreeViewItem? _explorerDropAdornerTarget;
        /// <summary>
        /// Private data formats: a control drag carries the control ID as a string, a group drag
        /// carries the group ID as an int. The drop and drag-over handlers read them back with
        /// these casts.
        /// </summary>
        private const string TemplateReorderDataFormat = "ObdenixTemplateExplorerControlReorder";
        private const string TemplateReorderGroupDataFormat = "ObdenixTemplateExplorerGroupReorder";

        /// <summary>
        /// Records the press point on every left press and arms a drag only for a control leaf or a
        /// control group node. Presses on the template node or empty space leave nothing armed.
        /// </summary>
        private void OnTemplateExplorerTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // reset
            this._explorerDragStartPoint = e.GetPosition(null);

            // Walks up from the clicked element to its TreeViewItem, so clicks on icons or text
            // inside a row still find the row.
            TreeViewItem? treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();

            if (treeViewItem?.DataContext is TreeViewLeafItem leaf && leaf.Type == TreeViewLeafItemTypes.Control && leaf.Object is ControlInfo controlModel)
            {
                // dragging control sourceId
                this._explorerDragLeaf = leaf;
                this._explorerDragGroupNode = null;
            }
            else
            {
                // not dragging a control
                this._explorerDragLeaf = null;
                this._explorerDragGroupNode = null;

                if (treeViewItem?.DataContext is TreeViewNodeItem groupNode && groupNode.Type == TreeViewNodeItemTypes.ControlGroup && groupNode.Object is ControlGroupInfo groupModel)
                {
                    // dragging control group sourceId
                    this._explorerDragGroupNode = groupNode;
                }
            }
        });

        /// <summary>
        /// Starts the reorder drag once an item is armed, the left button is held and the pointer
        /// has left the system drag distance.
        /// </summary>
        private void OnTemplateExplorerTreeViewPreviewMouseMove(object sender, MouseEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // not dragging leaf or leaf missing or drag start was not set or mouse is not pressed
            if ((this._explorerDragLeaf == null && this._explorerDragGroupNode == null) || this._explorerDragStartPoint.X.Equals(double.NaN) || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // mouse has to move a certain distance before drag & drop operation is initialized
            Vector diff = this._explorerDragStartPoint - e.GetPosition(null);

            // Movement within both thresholds keeps waiting; the armed item and the start point
            // stay as they are.
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // A leaf whose object is no longer a ControlInfo, or a node whose object is not a
            // ControlGroupInfo, disarms the drag without starting it.
            DataObject? data = null;
            if (this._explorerDragLeaf is not null)
            {
                ControlInfo? controlModel = this._explorerDragLeaf.Object as ControlInfo;
                if (controlModel is null)
                {
                    this._explorerDragLeaf = null;
                    return;
                }

                // Initialize the drag & drop operation
                data = new DataObject(TemplateReorderDataFormat, controlModel.ID);
            }
            else
            {
                ControlGroupInfo? groupModel = this._explorerDragGroupNode!.Object as ControlGroupInfo;

                if (groupModel is not null)
                {
                    // Initialize the drag & drop operation
                    data = new DataObject(TemplateReorderGroupDataFormat, groupModel.ID);
                }
                else
                {
                    this._explorerDragGroupNode = null;
                    return;
                }
            }

            // State is cleared before the blocking DoDragDrop, so mouse moves during or after the
            // drag cannot start a second one.
            this._explorerDragLeaf = null;
            this._explorerDragGroupNode = null;
            this._explorerDragStartPoint = new Point(double.NaN, double.NaN);

            // Whatever the outcome of the drag, the drop adorner is removed afterwards.
            try
            {
                DragDrop.DoDragDrop(this.TemplateExplorerTreeView, data, DragDropEffects.Move);
            }
            finally
            {
                this.RemoveDropAdorner();
            }
        });

        /// <summary>
        /// Drag-over feedback uses the same target resolution as the drop, so the adorner shows
        /// what the drop will do. The effect stays None unless a valid target is found; if anything
        /// throws, the fallback removes the adorner.
        /// </summary>
        private void OnTemplateExplorerTreeViewDragOver(object sender, DragEventArgs e) => ObjectExtensions.TryRun(this, () =>
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            // Group payloads are checked first; any payload other than the two private formats
            // gets no drop effect.
            bool groupDrag = e.Data.GetDataPresent(TemplateReorderGroupDataFormat);
            if (!groupDrag && !e.Data.GetDataPresent(TemplateReorderDataFormat))
            {
                this.RemoveDropAdorner();
                return;
            }

            // Over empty space below the rows, Move is allowed without an adorner, because the
            // drop appends there.
            TreeViewItem? treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();
            if (treeViewItem is null)
            {
                this.RemoveDropAdorner();
                e.Effects = DragDropEffects.Move;
                return;
            }

            bool placeInFront;
            DropPosition dropPosition;
            // Only placeInFront and dropPosition are needed for the adorner; the resolved targets
            // are discarded.
            if (!(groupDrag
                ? this.TryResolveGroupDropTarget(treeViewItem, e, (int) e.Data.GetData(TemplateReorderGroupDataFormat)!, out _, out _, out placeInFront, out _, out dropPosition)
                : this.TryResolveDropTarget(treeViewItem, e, e.Data.GetData(TemplateReorderDataFormat) as string, out _, out _, out placeInFront, out _, out dropPosition)))
            {
                this.RemoveDropAdorner();
                return;
            }

            e.Effects = DragDropEffects.Move;
            // Above or Below draws a line at the top or bottom edge of the row; On frames the
            // whole row.
            this.ShowDropAdorner(treeViewItem, placeInFront, dropPosition == DropPosition.On);
        },
            () =>
            {
                this.RemoveDropAdorner();
            });

        /// <summary>
        /// DragLeave bubbles from child elements too, so the adorner may disappear briefly while
        /// moving between rows; the next DragOver shows it again.
        /// </summary>
        private void OnTemplateExplorerTreeViewDragLeave(object? sender, DragEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            this.RemoveDropAdorner();
        });

        /// <summary>
        /// Group payloads go to DropGroupOnExplorer. A control payload is looked up by ID in the
        /// designer model; an unknown ID ends the drop. Empty space appends the control at the root
        /// end; otherwise the resolved target decides the action.
        /// </summary>
        private void OnTemplateExplorerTreeViewDrop(object sender, DragEventArgs e) => WindowExtensions.TryRunWithDispatcher(this, () =>
        {
            this.RemoveDropAdorner();

            e.Handled = true;

            TreeViewItem? treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();

            // The group ID is stored as an int and is unboxed with a direct cast.
            if (e.Data.GetDataPresent(TemplateReorderGroupDataFormat))
            {
                this.DropGroupOnExplorer(treeViewItem, e, (int) e.Data.GetData(TemplateReorderGroupDataFormat)!);
                return;
            }

            if (!e.Data.GetDataPresent(TemplateReorderDataFormat))
            {
                return;
            }

            string sourceId = (e.Data.GetData(TemplateReorderDataFormat) as string)!;
            ControlInfo? source = this.Designer.Model.Controls.GetByID(sourceId);

            if (source is null)
            {
                return;
            }

            // Dropped on empty explorer space below rows — append at end.
            if (treeViewItem is null)
            {
                // Empty space moves the control behind the last row of the template root.
                this.MoveControlToTemplateRootEnd(source);
                return;
            }

            // determine the TreeViewLeafItem within the tree that will be the target for the operation
            DropPosition dropPosition = DropPosition.Undefined;

            // determine visual target info
            if (!this.TryResolveDropTarget(treeViewItem, e, sourceId, out ControlInfo? target, out ControlGroupInfo? targetGroup, out bool placeInFront, out bool overGroupNode, out dropPosition))
            {
                return;
            }

            // move next to the group
            if (overGroupNode && dropPosition != DropPosition.On)
            {
                // Branch order: a group node above or below places the control beside the group. A
                // group node with On and no resolved target is an empty group, so the control
                // moves into it. On over a control leaf groups the two controls. Anything else,
                // including On over a non-empty group, which resolves to the group's last control
                // with placeInFront true, is a plain move next to the target.
                this.MoveControlRelativeToGroup(source, targetGroup!, placeInFront);
            }

            // if no control or group is below and the source-item has been dragged to the group-item, move the source-item into this group
            else if (overGroupNode && target is null)
            {
                this.MoveControlIntoGroup(source, targetGroup!);
            }
            else if (dropPosition == DropPosition.On && !overGroupNode)
            {
                // Group source + target as a new group
                this.GroupControlWithControl(source, target!);
            }
            else
            {
                // Normal invidual move of source control
                this.MoveControlRelativeTo(source, target!, placeInFront);
            }
        });

        #endregion Drag & drop reorder in Template Explorer

        #region Context menus

        /// <summary>
        /// Registers two menu factories in the converter, keyed "Leaf-Control" and
        /// "Node-ControlGroup". Each key is added only when missing, so loading the tree again does
        /// not register a second one. The early return skips only the group entry.
        /// </summary>
        private void RegisterExplorerContextMenus(TreeViewItemToContextMenuConverter converter)
        {
            string controlGroupToken = $"Leaf-{TreeViewLeafItemTypes.Control}";
            if (!converter.ContextMenus.ContainsKey(controlGroupToken))
            {
                // A leaf whose object is not a ControlInfo gets an empty menu.
                converter.ContextMenus.Add(controlGroupToken, (value, package) =>
                {
                    if (value is TreeViewLeafItem leafItem && leafItem.Object is ControlInfo controlModel)
                    {
                        return controlModel.GetContextMenu(this.Designer);
                    }

                    return new ContextMenu();
                });
            }

            string groupToken = $"Node-{TreeViewNodeItemTypes.ControlGroup}";
            if (converter.ContextMenus.ContainsKey(groupToken))
            {
                return;
            }

            converter.ContextMenus.Add(groupToken, (value, _) =>
            {
                if (value is TreeViewNodeItem nodeItem && nodeItem.Object is ControlGroupInfo groupModel1)
                {
                    return this.CreateControlGroupContextMenu(groupModel1, value, selectMembersOnOpen: true);
                }

                return new ContextMenu();
            });
        }

        /// <summary>
        /// Builds a new group menu on each call: Copy, Delete, Rename, Show/Hide, Lock/Unlock,
        /// Group, Ungroup and the z-order items. A null group gives an empty menu. The Show/Hide
        /// and Lock/Unlock labels and icons reflect the group's state when the menu is built, not
        /// when it is clicked.
        /// </summary>
        internal ContextMenu CreateControlGroupContextMenu(ControlGroupInfo group, object commandParameter, bool selectMembersOnOpen)
        {
            ContextMenu menu = new();

            if (group is null)
            {
                return menu;
            }

            if (selectMembersOnOpen)
            {
                // Copy, Delete and the z-order handlers act on the designer selection, so
                // selecting the members when the menu opens makes these items act on this group.
                menu.Opened += (_, _) => this.SelectGroupMembers(group.ID);
            }

            MenuItem copyItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(copyItem, HeaderedItemsControl.HeaderProperty), "_General_Copy");
            AutomationProperties.SetAutomationId(copyItem, "ContextMenu_ControlGroup_Copy");
            copyItem.Icon = "pb_icon_copy";
            copyItem.Command = ApplicationCommands.Copy;
            // Copy targets the window so its Copy command binding runs; the other commands target
            // the designer and carry the clicked tree item as parameter.
            copyItem.CommandTarget = this;
            copyItem.InputGestureText = "Ctrl+C";
            menu.Items.Add(copyItem);

            MenuItem deleteItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(deleteItem, HeaderedItemsControl.HeaderProperty), "_General_Delete");
            AutomationProperties.SetAutomationId(deleteItem, "ContextMenu_ControlGroup_Delete");
            deleteItem.Icon = "pb_icon_bin";
            deleteItem.Command = this.ViewModel.DeleteControlCommand;
            deleteItem.CommandTarget = this.Designer;
            deleteItem.CommandParameter = commandParameter;
            deleteItem.InputGestureText = "DEL";
            menu.Items.Add(deleteItem);

            MenuItem renameItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(renameItem, HeaderedItemsControl.HeaderProperty), "_General_Rename");
            AutomationProperties.SetAutomationId(renameItem, "ContextMenu_ControlGroup_Rename");
            renameItem.Icon = "pb_icon_rename";
            renameItem.Click += (_, _) => this.RenameControlGroup(group);
            menu.Items.Add(renameItem);

            menu.Items.Add(new Separator());

            MenuItem showHideItem = new();
            // Hide is offered for a visible group and Show for a hidden one; the click toggles
            // through the designer's ShowOrHideControlGroupIfPossible.
            LocalizationManager.SetResourceValue(LocalizationManager.Property(showHideItem, HeaderedItemsControl.HeaderProperty), group.Visibility ? "_General_Hide" : "_General_Show");
            AutomationProperties.SetAutomationId(showHideItem, "ContextMenu_ControlGroup_ShowHide");
            showHideItem.Icon = group.Visibility ? "pb_icon_hide" : "pb_icon_view";
            showHideItem.Click += (_, _) => WindowExtensions.TryRunWithDispatcher(this, () => this.Designer.ShowOrHideControlGroupIfPossible(group));
            menu.Items.Add(showHideItem);

            MenuItem lockUnlockItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(lockUnlockItem, HeaderedItemsControl.HeaderProperty), group.Fixed ? "_General_Unlock" : "_General_Lock");
            AutomationProperties.SetAutomationId(lockUnlockItem, "ContextMenu_ControlGroup_LockUnlock");
            lockUnlockItem.Icon = group.Fixed ? "pb_icon_unlock" : "pb_icon_lock";
            lockUnlockItem.Click += (_, _) => WindowExtensions.TryRunWithDispatcher(this, () => this.Designer.LockOrUnlockControlGroupIfPossible(group));
            menu.Items.Add(lockUnlockItem);

            menu.Items.Add(new Separator());

            MenuItem groupItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(groupItem, HeaderedItemsControl.HeaderProperty), "_General_Group");
            AutomationProperties.SetAutomationId(groupItem, "ContextMenu_ControlGroup_Group");
            groupItem.Icon = "pb_icon_group";
            groupItem.Command = this.ViewModel.GroupSelectionCommand;
            groupItem.CommandTarget = this.Designer;
            groupItem.CommandParameter = commandParameter;
            groupItem.InputGestureText = "Ctrl+G";
            menu.Items.Add(groupItem);

            MenuItem ungroupItem = new();
            LocalizationManager.SetResourceValue(LocalizationManager.Property(ungroupItem, HeaderedItemsControl.HeaderProperty), "_General_Ungroup");
            AutomationProperties.SetAutomationId(ungroupItem, "ContextMenu_ControlGroup_Ungroup");
            ungroupItem.Icon = "pb_icon_ungroup";
            ungroupItem.Command = this.ViewModel.UngroupSelectionCommand;
            ungroupItem.CommandTarget = this.Designer;
            ungroupItem.CommandParameter = commandParameter;
            ungroupItem.InputGestureText = "Ctrl+Shift+G";
            menu.Items.Add(ungroupItem);

            menu.Items.Add(new Separator());

            // The z-order items follow after a separator.
            this.AddZOrderMenuItems(menu, commandParameter);

            return menu;
        }

        /// <summary>
        /// Adds the four z-order entries in menu order. InputGestureText only shows the gesture in
        /// the menu; it does not bind any key.
        /// </summary>
        private void AddZOrderMenuItems(ContextMenu contextMenu, object commandParameter)
        {
            (string resourceKey, string automationId, string icon, ICommand command, string gesture)[] zOrderItems =
            {
                ("_General_BringToFront", "ContextMenu_ControlGroup_BringToFront", "pb_icon_to_front", this.ViewModel.BringControlToFrontCommand, "Alt+Shift+F"),
                ("_General_BringForward", "ContextMenu_ControlGroup_BringForward", "pb_icon_layer_forwards", this.ViewModel.BringControlForwardCommand, "Alt+Ctrl+F"),
                ("_General_SendBackward", "ContextMenu_ControlGroup_SendBackward", "pb_icon_layer_backwards", this.ViewModel.SendControlBackwardCommand, "Alt+Ctrl+B"),
                ("_General_SendToBack", "ContextMenu_ControlGroup_SendToBack", "pb_icon_to_back", this.ViewModel.SendControlToBackCommand, "Alt+Shift+B")
            };

            foreach ((string resourceKey, string automationId, string icon, ICommand command, string gesture) in zOrderItems)
            {
                MenuItem item = new();
                LocalizationManager.SetResourceValue(LocalizationManager.Property(item, HeaderedItemsControl.HeaderProperty), resourceKey);
                AutomationProperties.SetAutomationId(item, automationId);
                item.Icon = icon;
                item.Command = command;
                item.CommandTarget = this.Designer;
                item.CommandParameter = commandParameter;
                // All four items target the designer and pass the same command parameter as the
                // group commands.
                item.InputGestureText = gesture;
                contextMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Renames a group after checking the new name against the other group names, ignoring
        /// case. Example with groups "Header" and "Footer": renaming "Header" to "footer " is
        /// trimmed and lowered to "footer" and rejected with an error. Renaming it to "HEADER"
        /// passes validation, but the final check treats it as the same name and nothing changes.
        /// </summary>
        private void RenameControlGroup(ControlGroupInfo group)
        {
            TreeViewNodeItem? rootItem = this.GetTemplateRoot();
            TreeViewNodeItem? node = rootItem?.GetGroupNode(group.ID);

            WindowExtensions.TryRun(this, () =>
            {
                // all other group names within the same screen
                List<string> groupNames = this.Designer.Model.Groups.GetAll()
                    .Where(g => g.Name.IsNotNullOrWhiteSpace())
                    .Select(g => g.Name!.ToLowerInvariant())
                    .Distinct()
                    .ToList();

                // exclude name of group to be changed for verification
                string originalGroupName = group.Name?.ToLowerInvariant() ?? string.Empty;

                // The group's own name is removed from the list, so keeping it is not reported as
                // a clash.
                if (originalGroupName.IsNotNullOrEmpty())
                {
                    groupNames.Remove(originalGroupName);
                }

                // The input is lowered and trimmed before comparing; an input equal to the
                // original name skips the uniqueness check.
                GeneralTextInputDialog.Validation validateGroupName = groupName =>
                {
                    // validate
                    groupName = groupName?.ToLowerInvariant()?.Trim() ?? string.Empty;

                    // IsUnique is asked only for a changed name; a clash shows an error and the
                    // validator returns false.
                    if (originalGroupName != groupName)
                    {
                        if (!groupNames.IsUnique(groupName, n => n, StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ThisNameIsAlreadyUsedByAnotherControlGroup"));

                            return false;
                        }
                    }

                    return true;
                };

                GeneralTextInputDialog dlg = new(ResourcesHelper.GetValue("_General_RenameGroup"), group.Name, ResourcesHelper.GetValue("_General_GroupName"), validateGroupName) { Owner = this };
                // The name is applied only when the dialog returns true, the value is not blank
                // and it differs from the original ignoring case. The untrimmed input is what gets
                // stored.
                if (dlg.ShowDialog() == true && dlg.NewValue.IsNotNullOrWhiteSpace() && !dlg.NewValue!.Equals(originalGroupName, StringComparison.InvariantCultureIgnoreCase))
                {
                    group.Name = dlg.NewValue;

                    // immediately update the corresponding group node
                    if (node != null)
                    {
                        node.Name = dlg.NewValue;
                    }

                    // refresh tree to show correct item sorting
                    this.TemplateExplorerTreeView.Items.Refresh();
                    // Refresh re-sorts the tree items by their new names; UpdateLayout applies the
                    // change at once.
                    this.TemplateExplorerTreeView.UpdateLayout();
                }
            });
        }

        /// <summary>
        /// Creates a new group from the two controls inside one undo action, resets z-indexes and
        /// selects the members of the new group. A missing screen node or a null helper result
        /// leaves the selection unchanged.
        /// </summary>
        private void GroupControlWithControl(ControlInfo source, ControlInfo target)
        {
            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            ControlGroupInfo? newGroup;
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_GroupedControlsOrGroupsInHierarchy_0", "#[ONSCREEN]#")))
            {
                newGroup = Helpers.ControlGroupingHelper.GroupControlWithControl(this.Designer, surface, source, target);
            }

            // Z-indexes are reset after the undo scope closes and whether or not a group was
            // created.
            this.Designer.ResetZIndexes(null);
            if (newGroup != null)
            {
                this.SelectGroupMembers(newGroup.ID);
            }
        }

        /// <summary>
        /// Moves a control directly in front of or behind another control, joining the target's
        /// group. Nothing happens for null arguments or the same control.
        /// </summary>
        private void MoveControlRelativeTo(ControlInfo source, ControlInfo target, bool placeInFront)
        {
            if (source is null || target is null || ReferenceEquals(source, target))
            {
                return;
            }

            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            // only indices calculated within the same group must be compared, otherwise the calculation does not work exactly
            if (source.GroupNumber == target.GroupNumber)
            {
                // Adjacency is checked only within one group, because indices of different groups
                // cannot be compared.
                int currIndex = this.Designer.Model.CalculateGroupIndexForControl(source);
                int newIndex = this.Designer.Model.CalculateGroupIndexForControl(target);

                if (currIndex > -1 && newIndex > -1)
                {
                    // if both items are (in their own group) already at the calculated position, stop here
                    if (currIndex == (placeInFront ? newIndex + 1 : newIndex - 1))
                    {
                        // Already in place: in front means the source sits at the target's index
                        // plus one in this order, behind means minus one. Example: target at 3 and
                        // placeInFront with the source at 4 means no move.
                        return;
                    }
                }
            }

            // remove the source-control from its current position and add it at the position of the target-control again
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#")))
            {
                // designer
                this.Designer.RemoveControl(source);
                // The source is removed first. Its old group is then dropped if that left it
                // empty; the target's group number is passed as the second argument.
                this.Designer.RemoveGroupIfEmpty(source.GroupNumber, target.GroupNumber);

                // Indices are read after the removal, so they describe the list without the
                // source. Example: target at surface index 5 and group index 2. In front gives
                // control index 6 and group index 2, taking the target's slot. Behind gives
                // control index 5 and group index 3.
                int index = surface.CalculateControlIndexForSurface(target);
                int groupNumber = target.GroupNumber;

                // add at new index within control model of designer
                int groupIndex = surface.CalculateGroupIndexForControl(target);
                if (placeInFront)
                {
                    index++;
                }
                else
                {
                    groupIndex++;
                }

                // The source takes over the target's group, and its visibility and lock state are
                // adjusted to that group before it is added back.
                source.GroupNumber = groupNumber;
                Helpers.ControlGroupingHelper.AdjustVisibilityAndLockState(this.Designer, source, groupNumber);
                this.Designer.AddControlAtIndex(source, index, groupNumber, groupIndex, true);
            }

            // Z-indexes are rebuilt from the new order, and the moved control becomes the only
            // selection.
            this.Designer.ResetZIndexes(null);

            // select the moved control
            this.Designer.SelectOnly(source);
        }

        /// <summary>
        /// Moves a control directly in front of or behind a group, as a sibling under the group's
        /// parent.
        /// </summary>
        private void MoveControlRelativeToGroup(ControlInfo source, ControlGroupInfo group, bool placeInFront)
        {
            if (source is null || group is null)
            {
                return;
            }

            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            // when the only control of that group has been moved already to the target position, doing nothing
            if (source.GroupNumber == group.ID && this.Designer.Model.Controls.Count(c => c.GroupNumber == group.ID) < 2)
            {
                // The source is the only control of this group and is being placed beside that
                // same group, so nothing changes.
                return;
            }

            // only indices calculated within the same group must be compared, otherwise the calculation does not work exactly
            if (source.GroupNumber == group.ParentID)
            {
                // Adjacency is checked only when the control already sits under the group's
                // parent, where both indices share one sibling list. Here in front means the
                // source sits at the group's index minus one.
                int currIndex = surface.CalculateGroupIndexForControl(source);
                int newIndex = surface.CalculateGroupIndexForGroup(group.ID);

                if (currIndex > -1 && newIndex > -1)
                {
                    // if both items are (in their own group) already at the calculated position, stop here
                    if (currIndex == (placeInFront ? newIndex - 1 : newIndex + 1))
                    {
                        return;
                    }
                }
            }

            // remove the source-control from its current position and add it at the position of the target-control again
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#")))
            {
                // designer
                this.Designer.RemoveControl(source);
                this.Designer.RemoveGroupIfEmpty(source.GroupNumber, group.ID);

                // The control index is taken at the group's boundary on the side chosen by
                // !placeInFront.
                int index = surface.CalculateControlIndexInGroupForSurface(group.ID, !placeInFront);
                int groupNumber = group.ParentID;

                // add at new index within control model of designer
                int groupIndex = surface.CalculateGroupIndexForGroup(group.ID); // index of the groups are used
                // The group's own slot is used; behind adds one so the control lands after the
                // group.
                if (!placeInFront)
                {
                    groupIndex++;
                }

                // The control joins the group's parent, not the group, and takes that parent's
                // visibility and lock state.
                source.GroupNumber = groupNumber;
                Helpers.ControlGroupingHelper.AdjustVisibilityAndLockState(this.Designer, source, groupNumber);
                this.Designer.AddControlAtIndex(source, index, groupNumber, groupIndex, true);
            }

            this.Designer.ResetZIndexes(null);

            // select the moved control
            this.Designer.SelectOnly(source);
        }

        /// <summary>
        /// Resolves a dropped group to a parent and a slot index. Empty space gives the root level
        /// at the last slot. On a group node gives the first slot inside that group. Above or below
        /// a group node gives that group's parent at its slot, or its slot plus one. Above or below
        /// a control gives that control's group at its slot, or its slot plus one.
        /// </summary>
        private void DropGroupOnExplorer(TreeViewItem? treeViewItem, DragEventArgs e, int sourceGroupId)
        {
            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            ControlGroupInfo? sourceGroup = this.Designer.Model.Groups.Get(sourceGroupId);

            if (surface is null || sourceGroup is null)
            {
                return;
            }

            if (treeViewItem is null)
            {
                // Dropped on empty space below rows: move to root template level at the final group index.
                this.MoveGroupToParentSlot(sourceGroup, 0, Helpers.ControlGroupingHelper.GetSiblingSlotCount(surface, 0));
                // Slot index equal to the slot count places the group after every existing root
                // sibling.
                return;
            }

            if (!this.TryResolveGroupDropTarget(treeViewItem, e, sourceGroupId, out ControlInfo? targetControl, out ControlGroupInfo? targetGroup, out bool placeInFront, out bool isGroupNode, out DropPosition dropPosition))
            {
                return;
            }

            // Dropping onto a group nests the source inside it at slot 0.
            if (isGroupNode && dropPosition == DropPosition.On)
            {
                this.MoveGroupToParentSlot(sourceGroup, targetGroup!.ID, 0);
            }
            else if (isGroupNode)
            {
                // Place above/below target group node
                int targetGroupIndex = surface.CalculateGroupIndexForGroup(targetGroup!.ID);
                if (targetGroupIndex < 0)
                {
                    return;
                }

                // A negative index means the target group was not found among its siblings, so the
                // drop is ignored.
                this.MoveGroupToParentSlot(sourceGroup, targetGroup.ParentID, placeInFront ? targetGroupIndex : targetGroupIndex + 1);
            }
            else if (targetControl is not null)
            {
                int targetControlIndex = surface.CalculateGroupIndexForControl(targetControl);
                if (targetControlIndex < 0)
                {
                    return;
                }

                // Same pattern for a control target; the control's group becomes the new parent.
                this.MoveGroupToParentSlot(sourceGroup, targetControl.GroupNumber, placeInFront ? targetControlIndex : targetControlIndex + 1);
            }
        }

        /// <summary>
        /// Moves a group to a slot under a parent group, as one undo step. The helper builds the
        /// group at the new place and returns it; the source group is then removed if it is empty,
        /// and the old parent too when it is a real group other than the new parent. Afterwards
        /// z-indexes are reset and the members of the returned group are selected.
        /// </summary>
        private void MoveGroupToParentSlot(ControlGroupInfo sourceGroup, int parentGroupID, int parentGroupIndex)
        {
            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            TreeViewNodeItem? sourceNode = surface?.GetGroupNode(sourceGroup.ID);
            if (sourceNode == null)
            {
                return;
            }

            int oldParentId = sourceGroup.ParentID;
            int oldGroupIndex = surface!.CalculateGroupIndexForGroup(sourceGroup.ID);
            // Under the same parent, a target of the current slot or the one right after it leaves
            // the order unchanged. Example: current slot 2 with target 2 or 3 is a no-op, target 4
            // moves the group.
            if (oldParentId == parentGroupID)
            {
                if (parentGroupIndex == oldGroupIndex || parentGroupIndex == oldGroupIndex + 1)
                {
                    return;
                }
            }

            ControlGroupInfo? copiedGroup = null;
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#")))
            {
                // The returned group is the one that holds the members after the move, so
                // selection uses its ID, not the source group's.
                copiedGroup = Helpers.ControlGroupingHelper.CopyGroupNodeAtIndex(this.Designer, surface!, sourceNode, parentGroupID, parentGroupIndex);

                this.Designer.RemoveGroupIfEmpty(sourceGroup.ID, -1);

                // Parent ID 0 is the root level, which is never removed.
                if (oldParentId > 0 && oldParentId != parentGroupID)
                {
                    this.Designer.RemoveGroupIfEmpty(oldParentId, -1);
                }
            }

            this.Designer.ResetZIndexes(null);
            if (copiedGroup is not null)
            {
                this.SelectGroupMembers(copiedGroup.ID);
            }
        }

        /// <summary>
        /// Decides whether a dragged group may drop on this row. The source group and its
        /// descendants are excluded as targets, which is what GetDescendantGroupIDs(true) provides.
        /// On a control row only Above and Below are accepted. On a group row Above, On and Below
        /// are accepted.
        /// </summary>
        private bool TryResolveGroupDropTarget(TreeViewItem treeViewItem, DragEventArgs e, int sourceGroupId, out ControlInfo? target, out ControlGroupInfo? targetGroup, out bool placeInFront, out bool isGroupNode,
            out DropPosition dropPosition)
        {
            target = null;
            targetGroup = null;
            placeInFront = false;
            isGroupNode = false;
            dropPosition = DropPosition.Undefined;

            ControlGroupInfo? sourceGroup = sourceGroupId > 0 ? this.Designer.Model.Groups.Get(sourceGroupId) : null;
            if (treeViewItem is null || sourceGroup is null)
            {
                return false;
            }

            // Do not allow dropping a group onto itself or to a nested descendant subtree
            int[] descendants = sourceGroup.GetDescendantGroupIDs(true) ?? Array.Empty<int>();

            // A control inside the dragged group or one of its subgroups cannot be a target, or
            // the group would move into itself.
            if (treeViewItem.DataContext is TreeViewLeafItem leaf && leaf.Type == TreeViewLeafItemTypes.Control && leaf.Object is ControlInfo targetControl)
            {
                if (descendants.Contains(targetControl.GroupNumber))
                {
                    return false;
                }

                // On over a control is refused, because a group is not merged with a single
                // control here.
                dropPosition = GetDropPositionInRow(treeViewItem, e);
                if (dropPosition == DropPosition.On)
                {
                    return false;
                }

                target = targetControl;
                placeInFront = dropPosition == DropPosition.Above;
                return true;
            }

            // The template node and other row types give false.
            if (treeViewItem.DataContext is TreeViewNodeItem node && node.Type == TreeViewNodeItemTypes.ControlGroup && node.Object is ControlGroupInfo targetGroupInfo)
            {
                if (descendants.Contains(targetGroupInfo.ID))
                {
                    return false;
                }

                isGroupNode = true;
                targetGroup = targetGroupInfo;
                dropPosition = GetDropPositionInRow(treeViewItem, e);
                placeInFront = dropPosition == DropPosition.Above;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places the control behind the last row at the root level of the screen node. If that row
        /// is the control itself, nothing happens; if it is a group, the control goes behind the
        /// group.
        /// </summary>
        private void MoveControlToTemplateRootEnd(ControlInfo source)
        {
            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (source is null || surface is null)
            {
                return;
            }

            // Items() lists the rows directly under the screen node; an empty screen gives nothing
            // to move behind.
            TreeViewBaseItem? lastRowItem = surface.Items().LastOrDefault();
            if (lastRowItem is null)
            {
                return;
            }

            if (lastRowItem.IsControl(out ControlInfo? lastControl))
            {
                if (!ReferenceEquals(lastControl, source))
                {
                    this.MoveControlRelativeTo(source, lastControl!, placeInFront: false);
                }

                return;
            }

            if (lastRowItem.IsGroup(out ControlGroupInfo? lastGroup))
            {
                this.MoveControlRelativeToGroup(source, lastGroup!, placeInFront: false);
            }
        }

        /// <summary>
        /// Moves a control into a group as that group's first slot. A control already in this
        /// group, or null arguments, leave things unchanged.
        /// </summary>
        private void MoveControlIntoGroup(ControlInfo source, ControlGroupInfo group)
        {
            if (source is null || group is null || source.GroupNumber == group.ID)
            {
                return;
            }

            TreeViewNodeItem? surface = this.Designer.GetCurrentScreenNode();
            if (surface is null)
            {
                return;
            }

            // remove the control from its current position and add it at the first position of the group
            using (App.UndoManager.BeginScopeWithGeneralCompositeAction(MainWindow.Current.ViewModel.CurrentScreenIndex, ResourcesHelper.GetValue("UndoManager_RearrangedControlInHierarchy_0", "#[ONSCREEN]#")))
            {
                // designer
                this.Designer.RemoveControl(source);
                this.Designer.RemoveGroupIfEmpty(source.GroupNumber, group.ID);

                // When the group has no control position to use, the index is negative and the
                // source's own surface index is used instead.
                int index = surface.CalculateControlIndexInGroupForSurface(group.ID, false);
                if (index < 0)
                {
                    index = surface.CalculateControlIndexForSurface(source);
                }

                source.GroupNumber = group.ID;
                Helpers.ControlGroupingHelper.AdjustVisibilityAndLockState(this.Designer, source, group.ID);
                // Group index 0 is the first slot inside the group; the control also takes the
                // group's visibility and lock state.
                this.Designer.AddControlAtIndex(source, index, group.ID, 0 /* first group index */, true);
            }

            this.Designer.ResetZIndexes(null);

            // select the moved control
            this.Designer.SelectOnly(source);
        }

        /// <summary>
        /// Decides what a dragged control does on this row. A control row other than the source
        /// itself accepts Above, On and Below; On later means grouping the two controls. A group
        /// row with Above or Below places the control beside the group. A group row with On places
        /// it inside the group. Any other row gives false.
        /// </summary>
        private bool TryResolveDropTarget(TreeViewItem treeViewItem, DragEventArgs e, string? sourceId, out ControlInfo? target, out ControlGroupInfo? targetGroup, out bool placeInFront, out bool isGroupNode, out DropPosition dropPosition)
        {
            target = null;
            targetGroup = null;
            placeInFront = false;
            isGroupNode = false;
            dropPosition = DropPosition.Undefined;

            if (treeViewItem is null || sourceId.IsNullOrEmpty())
            {
                return false;
            }

            // A row is matched on its DataContext, so template and group nodes fall through to the
            // node check.
            TreeViewLeafItem? leaf = treeViewItem.DataContext as TreeViewLeafItem;
            if (leaf is not null && leaf.Type == TreeViewLeafItemTypes.Control && leaf.Object is ControlInfo targetControl)
            {
                // ignore self
                if (targetControl.ID == sourceId)
                {
                    return false;
                }

                dropPosition = GetDropPositionInRow(treeViewItem, e);
                target = targetControl;
                placeInFront = dropPosition == DropPosition.Above;
                return true;
            }

            // Non-group nodes, including the template root, are not drop targets for a control.
            TreeViewNodeItem? node = treeViewItem.DataContext as TreeViewNodeItem;
            if (node is not null && node.Type == TreeViewNodeItemTypes.ControlGroup)
            {
                object? targetModel = node.Object;
                ControlGroupInfo? group = targetModel as ControlGroupInfo;

                if (group is not null)
                {
                    isGroupNode = true;
                    targetGroup = group;

                    // Drag & drop logic
                    dropPosition = GetDropPositionInRow(treeViewItem, e);

                    // Group must be over its whole area highlighted for dropping
                    if (dropPosition == DropPosition.On)
                    {
                        // Do not allow dropping a control into a group of which the control already belongs to
                        ControlInfo? controlInTargetGroup = this.Designer.Model.Controls.LastOrDefault(c => c.GroupNumber == group.ID);

                        // Only the group's last control in the model list is compared with the
                        // source; if it is the source, the drop is refused.
                        if (controlInTargetGroup is not null && controlInTargetGroup.ID == sourceId)
                        {
                            return false;
                        }

                        // if group is empty - add source at start of empty group
                        if (controlInTargetGroup is null)
                        {
                            // An empty group resolves with no target, which the drop handler turns
                            // into MoveControlIntoGroup.
                            return true;
                        }

                        // A non-empty group resolves to its last control with placeInFront true,
                        // so the source is placed next to that control inside the group.
                        target = controlInTargetGroup;
                        placeInFront = true;
                        return true;
                    }

                    // Above or Below keeps the group as target, and the drop places the control
                    // beside it.
                    placeInFront = dropPosition == DropPosition.Above;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the row into thirds of its header height. Example: a 24 px header gives Above for
        /// y up to 8, On for y over 8 up to 16, and Below for y over 16. A zero height returns On.
        /// </summary>
        private static DropPosition GetDropPositionInRow(TreeViewItem treeViewItem, DragEventArgs e)
        {
            // PART_Header gives the height of this row alone; the item's ActualHeight, used as
            // fallback, also covers its expanded children.
            double rowHeight = (treeViewItem.Template?.FindName("PART_Header", treeViewItem) as FrameworkElement)?.ActualHeight ?? treeViewItem.ActualHeight;
            if (rowHeight <= 0)
            {
                return DropPosition.On;
            }

            double y = e.GetPosition(treeViewItem).Y;

            if (y <= rowHeight / 3.0)
            {
                return DropPosition.Above;
            }

            return y > (rowHeight * 2.0 / 3.0) ? DropPosition.Below : DropPosition.On;
        }

        /// <summary>
        /// Keeps one adorner. It is updated in place while over the same row, and recreated when
        /// the row changes. Without an adorner layer nothing is shown, and both fields stay cleared
        /// from the RemoveDropAdorner call.
        /// </summary>
        private void ShowDropAdorner(TreeViewItem treeViewItem, bool atTop, bool frameWholeRow)
        {
            // Reusing the adorner avoids removing and adding it on every DragOver event within one
            // row.
            if (ReferenceEquals(this._explorerDropAdornerTarget, treeViewItem) && this._explorerDropAdorner != null)
            {
                this._explorerDropAdorner.Update(atTop, frameWholeRow);
                return;
            }

            this.RemoveDropAdorner();

            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(treeViewItem);
            if (layer is null)
            {
                return;
            }

            this._explorerDropAdorner = new TemplateExplorerDropAdorner(treeViewItem);
            this._explorerDropAdorner.Update(atTop, frameWholeRow);
            layer.Add(this._explorerDropAdorner);
            this._explorerDropAdornerTarget = treeViewItem;
        }

        /// <summary>
        /// Can be called any number of times; both fields are cleared even when no adorner layer is
        /// found.
        /// </summary>
        private void RemoveDropAdorner()
        {
            if (this._explorerDropAdorner is not null && this._explorerDropAdornerTarget is not null)
            {
                AdornerLayer.GetAdornerLayer(this._explorerDropAdornerTarget)?.Remove(this._explorerDropAdorner);
            }

            this._explorerDropAdorner = null;
            this._explorerDropAdornerTarget = null;
        }

        /// <summary>
        /// Ctrl+G, the context menu and the view model command all end here through the view
        /// model's event; Ungroup works the same way.
        /// </summary>
        private void OnGroupSelectionCommandExecuted(object? sender, EventArgs e) => WindowExtensions.TryRunWithDispatcher(this, this.GroupSelectedControls);

        private void OnUngroupSelectionCommandExecuted(object? sender, EventArgs e) => WindowExtensions.TryRunWithDispatcher(this, this.UngroupSelection);

        /// <summary>
        /// The helper builds a group from the current designer selection for the current screen.
        /// Z-indexes are reset after that, and the members of the new group are selected when one
        /// was created.
        /// </summary>
        private void GroupSelectedControls()
        {
            ControlGroupInfo? newGroup = Helpers.ControlGroupingHelper.CreateNewGroupFromSelection(this.Designer, MainWindow.Current.ViewModel.CurrentScreenIndex, true, out _);
            this.Designer.ResetZIndexes(null);
            if (newGroup != null)
            {
                this.SelectGroupMembers(newGroup.ID);
            }
        }

        /// <summary>
        /// Ungrouping changes sibling order, so z-indexes are rebuilt right after it.
        /// </summary>
        private void UngroupSelection()
        {
            Helpers.ControlGroupingHelper.UngroupSelection(this.Designer, MainWindow.Current.ViewModel.CurrentScreenIndex);
            this.Designer.ResetZIndexes(null);
        }

        #endregion Context menus

        #endregion TemplateExplorer Drag & Drop Reordering

        #region Group Selection

        /// <summary>
        /// Highlights a single leaf matched by control ID. Existing highlights are cleared only
        /// when a match is found, so an unknown control leaves the tree as it was.
        /// </summary>
        private void HighlightControlInTree(ControlInfo model)
        {
            if (model is null)
            {
                return;
            }

            TreeViewNodeItem? root = this.GetTemplateRoot();
            TreeViewLeafItem? leaf = root?.GetLeafDescendants().FirstOrDefault(l => (l.Object as ControlInfo)?.ID == model.ID);

            if (leaf is not null)
            {
                root!.Unhighlight();
                leaf.IsHighlighted = true;
            }
        }

        private void OnTemplateExplorerTreeViewGroupSelected(TreeViewNodeItem groupNode)
        {
            WindowExtensions.TryRunWithDispatcher(this, () =>
            {
                if (groupNode.Object is ControlGroupInfo group)
                {
                    this.SelectGroupMembers(group.ID);
                }
            });
        }

        /// <summary>
        /// Replaces the designer selection with the controls the designer returns for this group
        /// ID.
        /// </summary>
        private void SelectGroupMembers(int groupId)
        {
            this.Designer.DeselectAll();

            foreach (ControlInfo model in this.Designer.GetControlModelsForGroup(groupId))
            {
                this.Designer.Select(model);
            }
        }

        #endregion Group Selection

        #region Helpers

        /// <summary>
        /// Selects only the control at the given index in the designer.
        /// </summary>
        private void SetDesignerTemplateControl(int index) => this.Designer.SelectOnly(index);

        /// <summary>
        /// Builds the template in the view model, sizes the surface, loads its controls and zooms
        /// to fill, so the zoom runs after both the size and the content are in place.
        /// </summary>
        private void SetDesignerTemplate()
        {
            this.ViewModel.CreateNewTemplate(this.ViewModel.Template);

            // set properties
            this.SetDesignerTemplateSize();

            // add controls
            this.Designer.LoadFromModel(this.ViewModel.Template);

            // zoom to fill
            this.Designer.AnimatedZoomToFill();
        }

        /// <summary>
        /// Copies the resolved size into the surface. Callers zoom afterwards so the view follows
        /// the new size.
        /// </summary>
        private void SetDesignerTemplateSize()
        {
            this.Designer.ScreenWidth = this._templateWidth;
            this.Designer.ScreenHeight = this._templateHeight;
        }

        /// <summary>
        /// The template root is the first item of the tree. The result is null when the tree is
        /// empty or that item is not a node; most callers assert non-null.
        /// </summary>
        private TreeViewNodeItem? GetTemplateRoot() => this.TemplateExplorerTreeView.Items[0] as TreeViewNodeItem;

        /// <summary>
        /// A single selection shows the control with its model. Several selected controls show a
        /// new MultipleSelectionInfo each time, and edits to it are applied to all selected
        /// controls through UpdateMultipleSelectionControls.
        /// </summary>
        private void SetPropertyGridObject(DesignerControl control)
        {
            control.ThrowIfNull(nameof(control));

            // add data context for property grid
            if (this.Designer.IsSingleSelection())
            {
                // set the designer control as selected element to ensure the conditional formatting button is working on the whole control, not only the model
                this.SetPropertyGridObject(control, control!.Model as IPropertyGridBrowsable, false);
            }
            else
            {
                // set model too ensure the visibility, fixed and z-order properties are located on the model, not the wrapper
                if (this._multipleSelectionModel is not null)
                {
                    this._multipleSelectionModel.PropertyChanged -= this.OnDesignerMultipleSelectionControlModelPropertyChanged;
                }

                // The handler is moved from the previous model first, so edits on an outdated
                // model are no longer applied.
                this._multipleSelectionModel = new MultipleSelectionInfo();
                this._multipleSelectionModel.PropertyChanged += this.OnDesignerMultipleSelectionControlModelPropertyChanged;

                this.SetPropertyGridObject((IPropertyGridBrowsable) this._multipleSelectionModel);
            }
        }

        /// <summary>
        /// Template and other models go through the core overload without a DesignerControl and
        /// with dragging off.
        /// </summary>
        private void SetPropertyGridObject(IPropertyGridBrowsable? model) => this.SetPropertyGridObject(null, model, false);

        private void OnDesignerMultipleSelectionControlModelPropertyChanged(object? sender, PropertyChangedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            this.UpdateMultipleSelectionControls(e.PropertyName);
        });

        /// <summary>
        /// Applies one edited property of the multiple-selection model to every selected control,
        /// collected as one undo action for the current screen.
        /// </summary>
        private void UpdateMultipleSelectionControls(string propertyName)
        {
            // HasChanges is change-tracking state, not a control property, and is skipped.
            if (propertyName == "HasChanges")
            {
                return;
            }

            // The property is read by name through reflection from the multiple-selection model,
            // and its new value is applied to each selected control.
            int currrentScreenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;
            PropertyInfo? propertyInfo = this._multipleSelectionModel.GetType().GetProperty(propertyName);
            object? newPropertyValue = propertyInfo?.GetValue(this._multipleSelectionModel);
            ControlInfo[] selectedControls = this.Designer.SelectedControlModels.ToArray();

            using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(currrentScreenIndex))
            {
                // The scope above places the collecting undo action in the object context; it is
                // read back here so the changes below become part of it.
                UpdatedMultipleControlPropertyAction undoAction = ObjectContext.Get(ObjectContextID.UndoCollectCPActions, (UpdatedMultipleControlPropertyAction)null);

                // The title shows the screen index plus one; index 0 appears as "screen 1".
                undoAction.SetSpecificTitle($"Updated property of selected controls on screen {currrentScreenIndex + 1}");

                // Each control may handle the property itself through
                // TryUsePropertyInMultipleSelection. Otherwise its type must expose a property of
                // that name, which is then set through reflection.
                foreach (ControlInfo control in selectedControls)
                {
                    // lookup for different handling of properties
                    if (!control.TryUsePropertyInMultipleSelection(this._multipleSelectionModel, propertyName, newPropertyValue))
                    {
                        // add new undo action to undo session
                        PropertyInfo prop = control.GetType().GetProperty(propertyName)!;

                        object? oldValue = prop.GetValue(control);
                        // Sets and records only real changes. Old 5 and new 5 are skipped. Old
                        // null and new null give false and are skipped. Old null and new "x" give
                        // true and are set.
                        if (!oldValue?.Equals(newPropertyValue) ?? newPropertyValue is not null)
                        {
                            prop.SetValue(control, newPropertyValue);

                            App.UndoManager.AddPropertyUndoAction(control, propertyName, oldValue, newPropertyValue);
                        }
                    }
                }

                // Visibility and Fixed also belong to groups, so each selected group gets the new
                // value and its own undo action.
                if (propertyInfo.Name == nameof(ControlInfo.Visibility) || propertyInfo.Name == nameof(ControlInfo.Fixed))
                {
                    bool isVisibility = propertyInfo.Name == nameof(ControlInfo.Visibility);

                    ControlGroupInfo?[] selectedGroups =
                        this.Designer.GetSelectedGroupsAndSingleControls(false, out selectedControls);
                    
                    foreach (ControlGroupInfo? selectedGroup in selectedGroups)
                    {
                        if (isVisibility)
                        {
                            // The new value of Visibility and Fixed is unboxed directly as a bool.
                            selectedGroup.Visibility = (bool)newPropertyValue;
                            App.UndoManager.AddSetGroupVisibilityUndoAction(selectedGroup);
                        }
                        else
                        {
                            selectedGroup.Fixed = (bool)newPropertyValue;
                            App.UndoManager.AddSetGroupFixedUndoAction(selectedGroup);
                        }
                    }
                }

                // The composite undo action is added only when at least one control or group
                // changed, so an edit without effect leaves no empty undo step.
                if (undoAction.ActionCount > 0)
                {
                    App.UndoManager.Add(undoAction, false);
                }
            }
        }

        /// <summary>
        /// Sets what the property grid shows and which model the undo manager tracks. A
        /// DesignerControl wins over the model for display. A RootInfo becomes the undo root model;
        /// any other model goes through a ControlInfo cast, so a model of another type is
        /// registered as null.
        /// </summary>
        private void SetPropertyGridObject(DesignerControl? control, IPropertyGridBrowsable? model, bool isDragging)
        {
            // set the drag status of control so that the property-changed event does not fire during continous moving of controls
            this.ControlProperties.IsBeingDragged = isDragging;

            // set selected element for property grid
            if (control is not null)
            {
                this.ControlProperties.SelectedElement = control;
            }
            else if (model is not null)
            {
                this.ControlProperties.SelectedElement = model;
            }
            else
            {
                this.ControlProperties.SelectedElement = null;
            }

            // register model for undo/redo functionality
            if (model is RootInfo templateModel)
            {
                App.UndoManager.SetRootModel(templateModel);
            }
            else
            {
                App.UndoManager.SetControlModel(model as ControlInfo);
            }
        }

        #endregion Helpers
    }
}
