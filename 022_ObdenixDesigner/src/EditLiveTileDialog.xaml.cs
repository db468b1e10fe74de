/*
 * Code-behind for a modal dialog that edits one live tile. It keeps a design surface (Designer), a
 * tile explorer tree and a property grid in step through event handlers. The constructor opens an
 * undo scope, creates the view model and wires its command events plus the routed Undo, Redo, Copy
 * and Paste commands. OnLoaded loads the tile into the designer and OnUnloaded ends the undo
 * scope. Designer events (control added, removed, renamed, selection changed) update the tree's
 * leaf items and the grid, while tree clicks, context menus and toolbox double-clicks or drags
 * drive the designer. During multi-selection, edits made in the grid are pushed to the selected
 * controls and gathered into one undo action.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;

using Path = System.IO.Path;

namespace Obdenix.Designer
{
    public partial class EditLiveTileDialog : ObdenixWindow
    {
        #region Variables.

        /// <summary>
        /// Tile size handed in by the caller. SetDesignerTileSize uses it as the designer's screen
        /// size, and OnAddTemplateButtonClick rejects templates when either side is below 100.
        /// </summary>
        private double _tileWidth;
        private double _tileHeight;

        /// <summary>
        /// Window-relative point where a toolbox press began. NaN in X means no drag is pending;
        /// the constructor sets NaN, and so does OnControlMouseMove once a drag starts.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Cursor loaded for the current toolbox drag. When it is null, OnGiveDragDropFeedback
        /// leaves the default drag cursors in place.
        /// </summary>
        private Cursor _dragDropCursor;

        /// <summary>
        /// Model shown in the grid while several controls are selected. Its PropertyChanged
        /// subscription is moved to each replacement, so edits are fanned out only from the latest
        /// model.
        /// </summary>
        private DesignPropertyInfo _multipleSelectionModel;

        #endregion

        #region Properties.

        /// <summary>
        /// Set to the most recently constructed dialog; nothing here clears it.
        /// </summary>
        internal static EditLiveTileDialog Current { get; private set; }

        /// <summary>
        /// Undo scope opened in the constructor and closed in OnUnloaded. Its CanUndo and CanRedo
        /// decide whether the Undo and Redo commands are enabled.
        /// </summary>
        internal UndoBlock UndoBlock { get; private set; }

        /// <summary>
        /// Typed view of DataContext. It is null until the constructor assigns the view model, and
        /// the cast throws if DataContext is later replaced by another type.
        /// </summary>
        internal EditLiveTileDialogViewModel ViewModel => (EditLiveTileDialogViewModel)DataContext;

        #endregion

        #region Constructors and Destructors.

        /// <summary>
        /// Opens the dialog on a new, empty LiveTileInfo.
        /// </summary>
        internal EditLiveTileDialog(double tileWidth, double tileHeight)
            : this(tileWidth, tileHeight, new LiveTileInfo())
        {
        }

        /// <summary>
        /// Order matters here. The undo scope is begun before anything can record undo actions, and
        /// DataContext must be assigned before any ViewModel access, because ViewModel only casts
        /// DataContext.
        /// </summary>
        internal EditLiveTileDialog(double tileWidth, double tileHeight, LiveTileInfo tile)
        {
            this.TryRun(() =>
            {
                this.InitializeComponent();

                Current = this;
                _tileWidth = tileWidth;
                _tileHeight = tileHeight;

                // Starts with no pending drag, so OnControlMouseMove returns early until a press
                // records a real point.
                _dragStartPoint = new Point(double.NaN, double.NaN);

                this.UndoBlock = App.UndoManager.BeginScope(this);

                // The view model receives the same size as the fields, so the tile it builds
                // matches the designer's screen size.
                this.DataContext = new EditLiveTileDialogViewModel(tileWidth, tileHeight, tile);
                this.ViewModel.UndoCommandExecuted += this.OnUndoCommandExecuted;
                this.ViewModel.RedoCommandExecuted += this.OnRedoCommandExecuted;
                this.ViewModel.DeleteControlCommandExecuted += this.OnDeleteControlCommandExecuted;
                this.ViewModel.ShowHideControlCommandExecuted += this.OnShowHideControlCommandExecuted;
                this.ViewModel.LockUnlockControlCommandExecuted += this.OnLockUnlockControlCommandExecuted;
                this.ViewModel.BringControlToFrontCommandExecuted += this.OnBringControlToFrontCommandExecuted;
                this.ViewModel.SendControlToBackCommandExecuted += this.OnSendControlToBackCommandExecuted;

                // Keyboard Undo and Redo raise the same view model events as the toolbar commands,
                // so both paths end in OnUndoCommandExecuted and OnRedoCommandExecuted.
                // Availability follows this dialog's undo block rather than any wider history.
                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
                                   (s, e) => { this.ViewModel.UndoCommandExecuted?.Invoke(this, EventArgs.Empty); },
                                   (s, e) => { e.CanExecute = this.UndoBlock.CanUndo; }));
                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
                                   (s, e) => { this.ViewModel.RedoCommandExecuted?.Invoke(this, EventArgs.Empty); },
                                   (s, e) => { e.CanExecute = this.UndoBlock.CanRedo; }));

                // Copy has no CanExecute handler, so WPF treats it as available whenever this
                // binding is reached. The designer decides what is actually copied.
                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy,
                                            this.OnCopyCommandExecuted));
                // Paste is enabled only while the designer reports clipboard content it can paste.
                this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste,
                                   this.OnPasteCommandExecuted,
                                   this.OnPasteCommandCanExecute));
            });
        }
        #endregion

        #region Methods.

        /// <summary>
        /// The tile is loaded only once the window is loaded, because SetDesignerTile sizes the
        /// Designer control, fills it and zooms it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.SetDesignerTile();
            });
        }

        /// <summary>
        /// Ends the scope begun in the constructor, pairing BeginScope with EndScope for this
        /// dialog's lifetime.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                App.UndoManager.EndScope();
            });
        }

        /// <summary>
        /// Runs through App.UndoManager, which the constructor scoped to this dialog through
        /// BeginScope.
        /// </summary>
        private void OnUndoCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                App.UndoManager.Undo();
            });
        }

        private void OnRedoCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                App.UndoManager.Redo();
            });
        }

        private void OnCopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.Designer.CopySelectedControlsToClipboard();
            });
        }

        /// <summary>
        /// The second delegate is the alternative action given to TryRun and forces CanExecute to
        /// false, so Paste stays disabled when the clipboard check does not complete.
        /// </summary>
        private void OnPasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            (this as object).TryRun(
                    () =>
                    {
                        e.CanExecute = this.Designer.CanPasteSelectedControlsFromClipboard();
                    },
                    () =>
                    {
                        e.CanExecute = false;
                    });
        }

        private void OnPasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // These thirteen model types are handed to the designer's paste, covering text,
                // image, shape, path, gauge, signal block and chart controls.
                Type[] types =
                {
                    typeof(TextBlockInfo),
                    typeof(ImageInfo),
                    typeof(RectangleInfo),
                    typeof(LineInfo),
                    typeof(EllipseInfo),
                    typeof(HexagonPathInfo),
                    typeof(PentagonPathInfo),
                    typeof(OctagonPathInfo),
                    typeof(TrianglePathInfo),
                    typeof(LinearGaugeInfo),
                    typeof(CircularGaugeInfo),
                    typeof(SignalBlockInfo),
                    typeof(SfChartInfo)
                };
                this.Designer.PasteSelectedControlsFromClipboard(types);
            });
        }

        /// <summary>
        /// Routes a key by the part that raised it. Keys from the property editor are left alone,
        /// the design surface gets selection and move shortcuts, and the tree only handles Delete
        /// on control leaves. Focus goes back to the part that raised the key.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.TryRun(() =>
            {
                // Any source other than the property editor or the tree counts as the design
                // surface.
                DesignerFocusableParts designerFocusablePart = DesignerFocusableParts.DesignSurface;
                if (e.Source == this.ControlProperties)
                {
                    designerFocusablePart = DesignerFocusableParts.PbControlEditor;
                }
                else if (e.Source == this.TileExplorerTreeView)
                {
                    designerFocusablePart = DesignerFocusableParts.TileExplorer;
                }

                if (designerFocusablePart == DesignerFocusableParts.DesignSurface)
                {
                    // Escape, Delete and Back are not marked handled, so they keep routing. Arrow
                    // keys are marked handled only when the designer reports that it moved
                    // something.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        if (e.Key == Key.Escape)
                        {
                            this.Designer.DeselectAll();
                        }
                        else if (e.Key == Key.Delete || e.Key == Key.Back)
                        {
                            this.Designer.RemoveSelectedItems();
                        }
                        else if (e.Key == Key.Left)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Left))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Right)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Right))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Up))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Down)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Down))
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (e.Key == Key.A)
                        {
                            this.Designer.SelectAll();

                            e.Handled = true;
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        if (e.Key == Key.Left)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Left))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Right)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Right))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Up)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Up))
                            {
                                e.Handled = true;
                            }
                        }
                        else if (e.Key == Key.Down)
                        {
                            if (this.Designer.MoveSelectedItemsTo(Directions.Down))
                            {
                                e.Handled = true;
                            }
                        }
                    }

                    // Focus returns to the designer after every key from the surface, including
                    // keys that were not handled.
                    this.Designer.Focus();
                }
                else if (designerFocusablePart == DesignerFocusableParts.TileExplorer)
                {
                    // Delete on a tree item goes through the view model command so its CanExecute
                    // is honoured. Node items such as the tile root are ignored.
                    if (Keyboard.Modifiers == ModifierKeys.None &&
                        e.Key == Key.Delete)
                    {
                        TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                        if (tvi != null)
                        {
                            TreeViewLeafItem leafItem = tvi.Header as TreeViewLeafItem;
                            if (leafItem != null &&
                                leafItem.Type == TreeViewLeafItemTypes.Control &&
                                this.ViewModel.DeleteControlCommand.CanExecute(leafItem))
                            {
                                this.ViewModel.DeleteControlCommand.Execute(leafItem);
                            }
                        }
                    }

                    // Keeps keyboard focus on the tree after its keys are processed.
                    this.TileExplorerTreeView.Focus();
                }
            });
        }

        /// <summary>
        /// Selects the tile root and registers the context-menu factory for control leaves.
        /// </summary>
        private void OnTileExplorerTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A missing or differently typed resource throws here, before the root is selected
                // or the menu factory is registered.
                TreeViewItemToContextMenuConverter converter = this.Resources["TreeViewItemToContextMenuConv"] as TreeViewItemToContextMenuConverter;
                if (converter == null)
                {
                    throw new InvalidCastException("The resource key did not yield the expected value.");
                }

                if (this.TileExplorerTreeView.Items.Count > 0)
                {
                    // Selecting the root raises SelectedItemChanged, which reaches
                    // OnTileExplorerTreeViewTileSelected and shows the tile model in the property
                    // grid.
                    TreeViewNodeItem root = this.TileExplorerTreeView.Items[0] as TreeViewNodeItem;
                    if (root != null)
                    {
                        root.IsSelected = true;
                    }
                }

                // The factory is keyed "Leaf-Control" and builds a fresh menu for each request.
                // Every item targets the dialog and passes the clicked leaf value as its command
                // parameter.
                converter.ContextMenus.Add($"Leaf-{TreeViewLeafItemTypes.Control}", delegate (object value, PackageInfo package)
                {
                    ContextMenu menu = new ContextMenu();

                    MenuItem mi = new MenuItem();
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(mi, MenuItem.HeaderProperty), "_General_Delete");
                    mi.Icon = "pb_icon_bin";
                    mi.Command = this.ViewModel.DeleteControlCommand;
                    mi.CommandTarget = this;
                    mi.CommandParameter = value;
                    menu.Items.Add(mi);

                    // The separator groups deletion apart from the two z-order items.
                    menu.Items.Add(new Separator());

                    mi = new MenuItem();
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(mi, MenuItem.HeaderProperty), "_General_BringToFront");
                    mi.Icon = "pb_icon_to_front";
                    mi.Command = this.ViewModel.BringControlToFrontCommand;
                    mi.CommandTarget = this;
                    mi.CommandParameter = value;
                    menu.Items.Add(mi);

                    mi = new MenuItem();
                    // This item uses the "_General_BringToBack" resource text and is bound to
                    // SendControlToBackCommand.
                    LocalizationManager.SetResourceValue(LocalizationManager.Property(mi, MenuItem.HeaderProperty), "_General_BringToBack");
                    mi.Icon = "pb_icon_to_back";
                    mi.Command = this.ViewModel.SendControlToBackCommand;
                    mi.CommandTarget = this;
                    mi.CommandParameter = value;
                    menu.Items.Add(mi);

                    return menu;
                });
            });
        }

        /// <summary>
        /// Only control leaves and live-tile nodes react here; every other selection is ignored.
        /// </summary>
        private void OnTileExplorerTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewLeafItem leafItem = this.TileExplorerTreeView.SelectedItem as TreeViewLeafItem;
                if (leafItem != null)
                {
                    if (leafItem.Type == TreeViewLeafItemTypes.Control)
                    {
                        this.OnTileExplorerTreeViewControlSelected(leafItem);
                    }
                }
                else
                {
                    TreeViewNodeItem nodeItem = this.TileExplorerTreeView.SelectedItem as TreeViewNodeItem;
                    if (nodeItem != null)
                    {
                        if (nodeItem.Type == TreeViewNodeItemTypes.LiveTile)
                        {
                            this.OnTileExplorerTreeViewTileSelected(nodeItem);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies the container's expanded state into the node model so the bound data matches the
        /// visible tree. The collapsed handler does the same.
        /// </summary>
        private void OnTileExplorerTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewItem item = sender as TreeViewItem;
                TreeViewNodeItem nodeItem = item?.Header as TreeViewNodeItem;
                if (nodeItem != null)
                {
                    nodeItem.IsExpanded = item.IsExpanded;
                }
            });
        }

        private void OnTileExplorerTreeViewItemCollapsed(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewItem item = sender as TreeViewItem;
                TreeViewNodeItem nodeItem = item?.Header as TreeViewNodeItem;
                if (nodeItem != null)
                {
                    nodeItem.IsExpanded = item.IsExpanded;
                }
            });
        }

        /// <summary>
        /// Both z-order handlers ignore the event arguments and act on the designer's current
        /// selection.
        /// </summary>
        private void OnBringControlToFrontCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.BringControlToFront();
            });
        }

        private void OnSendControlToBackCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.SendControlToBack();
            });
        }

        /// <summary>
        /// Walks up from the clicked element to its TreeViewItem so a right-click applies to the
        /// item under the pointer. A control leaf becomes the only highlighted leaf and is passed
        /// to Designer.Select, while the tile node becomes the selected tree item. Handled stops
        /// further routing of the press.
        /// </summary>
        private void OnTileExplorerTreeViewItemPreviewMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                TreeViewItem treeViewItem = (e.OriginalSource as DependencyObject).GetParentOfTypeOrBaseType<TreeViewItem>();
                if (treeViewItem != null)
                {
                    treeViewItem.Run((TreeViewItem item) =>
                    {
                        TreeViewLeafItem leafItem = item?.Header as TreeViewLeafItem;
                        if (leafItem != null)
                        {
                            ControlInfo control = leafItem.Object as ControlInfo;
                            if (control != null)
                            {
                                this.GetTileRoot().Unhighlight();
                                leafItem.IsHighlighted = true;
                                this.Designer.Select(control);
                            }
                        }
                        else
                        {
                            TreeViewNodeItem nodeItem = item?.Header as TreeViewNodeItem;
                            if (nodeItem != null)
                            {
                                if (nodeItem.Type == TreeViewNodeItemTypes.LiveTile)
                                {
                                    item.IsSelected = true;
                                }
                            }
                        }

                        e.Handled = true;
                    });
                }
            });
        }

        /// <summary>
        /// Only the top-level node, whose Parent is null, reacts. It expands, selects and
        /// unhighlights itself, clears the designer selection and shows its model in the grid. The
        /// grid is cleared if that model is not browsable.
        /// </summary>
        private void OnTileExplorerTreeViewTileSelected(TreeViewNodeItem item)
        {
            if (item.Parent == null)
            {
                item.IsExpanded = true;
                item.IsSelected = true;
                item.Unhighlight();

                this.Designer.DeselectAll();

                this.SetPropertyGridObject(item.Object as IPropertyGridBrowsable);
            }
        }

        /// <summary>
        /// Clears highlighting on the siblings through the parent first, so exactly this leaf stays
        /// highlighted. SelectOnly then replaces the designer's selection with this control.
        /// </summary>
        private void OnTileExplorerTreeViewControlSelected(TreeViewLeafItem item)
        {
            item.Parent.Unhighlight();
            item.IsHighlighted = true;

            ControlInfo control = item.Object as ControlInfo;
            if (control != null)
            {
                this.Designer.SelectOnly(control);
            }
        }

        /// <summary>
        /// Deletion acts on the designer's selection. The tree's selection and right-click handlers
        /// are what place the clicked control there.
        /// </summary>
        private void OnDeleteControlCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                this.Designer.RemoveSelectedItems();
            });
        }

        /// <summary>
        /// When the event carries a Visual, the designer that owns it is used; otherwise this
        /// dialog's Designer is used. Locking follows the same rule.
        /// </summary>
        private void OnShowHideControlCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRunWithDispatcher(() =>
            {
                Visual item = args.Item as Visual;
                Controls.Designer designerControl = item != null ? item.GetDesigner() : this.Designer;
                designerControl.HideSelectedControls();
            });
        }

        private void OnLockUnlockControlCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRunWithDispatcher(() =>
            {
                Visual item = args.Item as Visual;
                Controls.Designer designerControl = item != null ? item.GetDesigner() : this.Designer;
                designerControl.FixSelectedControls();
            });
        }

        /// <summary>
        /// Stored in window coordinates, because GetPosition(null) is relative to the window;
        /// OnControlMouseMove measures the drag threshold against this point.
        /// </summary>
        private void OnControlPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                _dragStartPoint = e.GetPosition(null);
            });
        }

        /// <summary>
        /// A double-click adds the control named by the enclosing StackPanel's Tag at (50, 50).
        /// When the sender is not a FrameworkElement, an empty name is passed.
        /// </summary>
        private void OnControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                {
                    string tag = (sender as FrameworkElement)?.GetParent<StackPanel>().Tag.ToString() ?? string.Empty;
                    string toolboxControlName = tag;

                    this.Designer.AddControl(toolboxControlName, new Point(50, 50));
                }
            });
        }

        /// <summary>
        /// A drag begins only when the left button is down and the pointer has moved past the
        /// system minimum in either axis. For example, with a start of (100, 100), a current point
        /// of (103, 100) and a minimum of 4, the difference is (-3, 0) and no drag starts.
        /// </summary>
        private void OnControlMouseMove(object sender, MouseEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_dragStartPoint.X.Equals(double.NaN))
                {
                    return;
                }

                Point currentPos = e.GetPosition(null);

                Vector diff = _dragStartPoint - currentPos;

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        StackPanel control = sender as StackPanel;

                        // The payload is stored under the "Item" format as "Control|" followed by
                        // the toolbox Tag.
                        DataObject dragData = new DataObject("Item", $"{DragDataTypes.Control}|" + control.Tag);

                        // The StackPanel's first child is expected to be the icon. The cursor file
                        // is named after the icon plus ".cur" and read from the toolbox cursor
                        // resources, and any failure to read it leaves the default cursors.
                        ValriMexIcon icon = control.Children[0] as ValriMexIcon;
                        if (icon != null)
                        {
                            icon.GiveFeedback += this.OnGiveDragDropFeedback;

                            string cursorFile = icon.Icon + ".cur";
                            Stream cursorStream = null;
                            try
                            {
                                cursorStream = Application.GetResourceStream(new Uri("/Resources/Images/Toolbox/Cursor/" + cursorFile, UriKind.Relative)).Stream;
                            }
                            catch
                            {
                                // ignore
                            }
                            if (cursorStream != null)
                            {
                                _dragDropCursor = new Cursor(cursorStream);
                            }
                            else
                            {
                                _dragDropCursor = null;
                            }
                        }

                        // Reset before DoDragDrop, which blocks until the drop ends, so later
                        // mouse moves cannot start a second drag until the next press records a
                        // start point.
                        _dragStartPoint = new Point(double.NaN, double.NaN);

                        try
                        {
                            // The icon is the drag source, and the finally block removes the
                            // feedback handler even if the drag fails.
                            DragDrop.DoDragDrop(icon, dragData, DragDropEffects.Move);
                        }
                        finally
                        {
                            if (icon != null)
                            {
                                icon.GiveFeedback -= this.OnGiveDragDropFeedback;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Feedback is marked handled even without a custom cursor; in that case UseDefaultCursors
        /// is left unchanged.
        /// </summary>
        private void OnGiveDragDropFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (_dragDropCursor != null)
            {
                e.UseDefaultCursors = false;

                Mouse.SetCursor(_dragDropCursor);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Adds a highlighted leaf under the tile root for the new control and keeps its model
        /// object for later lookups. An icon of null keeps the leaf's default icon.
        /// </summary>
        private void OnDesignerControlAdded(object sender, ControlAddedEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewNodeItem item = this.GetTileRoot();
                string name = e.Control.GetDisplayName();
                string icon = e.Control.GetDisplayIcon();
                TreeViewLeafItem leafItem = new TreeViewLeafItem(name, TreeViewLeafItemTypes.Control)
                {
                    Parent = item,
                    Object = e.Control.Model
                };
                leafItem.IsHighlighted = true;

                if (icon != null) // if null use Designer default
                {
                    leafItem.IconName = icon;
                }

                // The tree lists controls in reverse of the designer's order. With 3 children,
                // e.Index 1 gives position 2 and e.Index 0 appends at position 3, while any index
                // of 3 or more is clamped to the top.
                int index = item.Children.Count - e.Index;
                if (index <= 0)
                {
                    item.Children.Insert(0, leafItem);
                }
                else
                {
                    item.Children.Insert(index, leafItem);
                }
            });
        }

        /// <summary>
        /// Finds the leaf by reference to the control's model, searching only the root's direct
        /// children.
        /// </summary>
        private void OnDesignerControlRemoved(object sender, ControlRemovedEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewNodeItem item = this.GetTileRoot();

                object control = e.Control.Model;
                TreeViewLeafItem leafItem = item.Children.OfType<TreeViewLeafItem>().FirstOrDefault(c => c.Object == control);
                if (leafItem != null)
                {
                    item.Children.Remove(leafItem);
                }
            });
        }

        /// <summary>
        /// Clears all highlighting, then highlights each leaf whose control ID matches a selected
        /// designer control, searching every leaf descendant. Items with no ID are skipped.
        /// </summary>
        private void OnDesignerSelectionChanged(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewNodeItem tileRoot = this.GetTileRoot();
                tileRoot.Unhighlight();

                TreeViewLeafItem[] leafItems = tileRoot.GetLeafDescendants().ToArray();
                foreach (ISelectable item in this.Designer.SelectedItems)
                {
                    string id = (item as DesignerControl)?.Model is ControlInfo control ? control.ID : null;
                    if (id.IsNotNullOrEmpty())
                    {
                        TreeViewLeafItem leafItem = leafItems.FirstOrDefault(i => (i.Object as ControlInfo)?.ID == id);
                        if (leafItem != null)
                        {
                            leafItem.IsHighlighted = true;
                        }
                    }
                }


                // A single DesignerControl selection is shown in the grid. Otherwise the grid
                // shows the designer's own model, and the cast throws if that model is not
                // browsable.
                if (this.Designer.SelectedItem is DesignerControl designerControl)
                {
                    this.SetPropertyGridObject(designerControl);
                }
                else
                {
                    this.SetPropertyGridObject((IPropertyGridBrowsable)this.Designer.Model);
                }
            });
        }

        /// <summary>
        /// Refreshes the matching leaf's display name, again searching only the root's direct
        /// children by model reference.
        /// </summary>
        private void OnDesignerControlNameChanged(object sender, ControlNameChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewNodeItem item = this.GetTileRoot();

                object control = e.Control.Model;
                TreeViewLeafItem leafItem = item.Children.OfType<TreeViewLeafItem>().FirstOrDefault(c => c.Object == control);
                if (leafItem != null)
                {
                    leafItem.Name = (control as ControlInfo)?.GetDisplayName();
                }
            });
        }

        /// <summary>
        /// Asks before replacing existing controls and refuses tiles smaller than 100 on either
        /// side. The template name comes from the clicked MenuItem's Tag.
        /// </summary>
        private void OnAddTemplateButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (this.ViewModel.Tile.Controls.Count > 0 &&
                    !MessageBoxHelper.Confirm(this, "EditLiveTileDialog_DoYouWantToOverrideTheCurrentTile_".GetValue()))
                {
                    return;
                }

                if (_tileWidth < 100 || _tileHeight < 100)
                {
                    MessageBoxHelper.ShowWarning(this, "EditLiveTileDialog_TheTileIsTooSmallToCreateTheTileControls_".GetValue());
                    return;
                }

                string template = ((sender as MenuItem)?.Tag as string) ?? string.Empty;

                if (template.Equals("NumberCenteredWithDescriptionAtBottom", StringComparison.OrdinalIgnoreCase))
                {
                    this.ViewModel.Tile.Controls.Clear();

                    // The number takes three quarters of the height and the label sits below it.
                    // Math.Round rounds halves to even, so a height of 150 gives 112.5 and then
                    // 112; the label's margin is offset by that 112 and it is 100 tall.
                    double height = Math.Round(_tileHeight * 0.75, 0);
                    TextBlockInfo content1 = new TextBlockInfo
                    {
                        Text = "18 °C",
                        Width = _tileWidth,
                        Height = height,
                        Margin = new ThicknessInfo(0, 0),
                        Font = DefaultFonts.Header1,
                        Align = TextAlignment.Center,
                        VAlign = VerticalAlignment.Center,
                    };
                    this.ViewModel.Tile.Controls.Add(content1);
                    TextBlockInfo content2 = new TextBlockInfo
                    {
                        Text = "EditLiveTileDialog_Temperature".GetValue(),
                        Width = _tileWidth,
                        Height = 100,
                        Margin = new ThicknessInfo(0, height),
                        Font = DefaultFonts.Header2,
                        Align = TextAlignment.Center,
                        VAlign = VerticalAlignment.Center
                    };
                    this.ViewModel.Tile.Controls.Add(content2);

                    this.Designer.UpdateVisualFromModel();
                }

                // Any non-empty tag reloads the designer from the tile model, including names that
                // match no template.
                if (!StringExtensions.IsNullOrEmpty(template))
                {
                    // reload controls in designer
                    this.SetDesignerTile();
                }
            });
        }

        /// <summary>
        /// Setting DialogResult on a dialog shown with ShowDialog closes it and reports the result
        /// to the caller.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }

        /// <summary>
        /// A single unhandled left click on a leaf's pin icon toggles the lock on that leaf's
        /// control. The eye icon below toggles visibility the same way.
        /// </summary>
        private void OnTemplateExplorerTreeViewControlPinImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (!e.Handled && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    ValriMexIcon icon = sender as ValriMexIcon;
                    if (icon != null)
                    {
                        TreeViewLeafItem leafItem = icon.DataContext as TreeViewLeafItem;
                        if (leafItem != null && leafItem.IsControl(out ControlInfo control))
                        {
                            this.Designer.LockOrUnlockControlIfPossible(control, null, false);
                        }
                    }
                }
            });
        }

        private void OnTemplateExplorerTreeViewControlEyeImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                if (!e.Handled && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    ValriMexIcon icon = sender as ValriMexIcon;
                    if (icon != null)
                    {
                        TreeViewLeafItem leafItem = icon.DataContext as TreeViewLeafItem;
                        if (leafItem != null && leafItem.IsControl(out ControlInfo control))
                        {
                            this.Designer.ShowOrHideControlIfPossible(control, null, false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Replaces the designer selection with the control at the given index.
        /// </summary>
        private void SetDesignerTileControl(int index)
        {
            this.Designer.SelectOnly(index);
        }

        /// <summary>
        /// The view model prepares the tile first, then the screen size is set so that loading and
        /// zooming both use the tile's dimensions.
        /// </summary>
        private void SetDesignerTile()
        {
            this.ViewModel.CreateNewTile(this.ViewModel.Tile);

            this.SetDesignerTileSize();
            this.Designer.LoadFromModel(this.ViewModel.Tile);
            this.Designer.AnimatedZoomToFill();
        }

        private void SetDesignerTileSize()
        {
            this.Designer.ScreenWidth = _tileWidth;
            this.Designer.ScreenHeight = _tileHeight;
        }

        /// <summary>
        /// Callers rely on the root being the tree's first item. On an empty tree the indexer
        /// throws, and a first item that is not a node yields null.
        /// </summary>
        private TreeViewNodeItem GetTileRoot()
        {
            return this.TileExplorerTreeView.Items[0] as TreeViewNodeItem;
        }

        /// <summary>
        /// A single selection shows the control together with its model. Multiple selections get a
        /// new MultipleSelectionInfo each time, with the old model unhooked so edits made on it no
        /// longer reach the controls.
        /// </summary>
        private void SetPropertyGridObject(DesignerControl control)
        {
            ObjectExtensions.ThrowIfNull(control, "control");

            if (this.Designer.IsSingleSelection())
            {
                object controlModel = control?.Model;
                this.SetPropertyGridObject(control, controlModel as IPropertyGridBrowsable, false);
            }
            else
            {
                if (_multipleSelectionModel != null)
                {
                    _multipleSelectionModel.PropertyChanged -= this.OnDesignerMultipleSelectionControlModelPropertyChanged;
                }
                _multipleSelectionModel = new MultipleSelectionInfo();
                _multipleSelectionModel.PropertyChanged += this.OnDesignerMultipleSelectionControlModelPropertyChanged;
                this.SetPropertyGridObject(_multipleSelectionModel);
            }
        }

        private void SetPropertyGridObject(IPropertyGridBrowsable model)
        {
            this.SetPropertyGridObject(null, model, false);
        }

        private void OnDesignerMultipleSelectionControlModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.UpdateMultipleSelectionControls(e.PropertyName);
            });
        }

        /// <summary>
        /// Skips "HasChanges" and reads the changed property's new value from the multi-selection
        /// model by reflection. Each selected control first gets a chance to apply the value
        /// itself. Otherwise the property is set by reflection, and an undo action is recorded only
        /// when the value differs.
        /// </summary>
        private void UpdateMultipleSelectionControls(string propertyName)
        {
            if (propertyName != "HasChanges")
            {
                // The screen index comes from the main window and is shown one-based, so index 0
                // produces "screen 1".
                int screenIndex = MainWindow.Current.ViewModel.CurrentScreenIndex;

                Type type = _multipleSelectionModel.GetType();
                System.Reflection.PropertyInfo pi = type.GetProperty(propertyName);
                object value = pi?.GetValue(_multipleSelectionModel);
                ControlInfo[] controls = this.Designer.SelectedControlModels.ToArray<ControlInfo>();

                // The actions collected inside this scope are gathered in the
                // UpdatedMultipleControlPropertyAction read from ObjectContext. That action is
                // added to the undo manager only if it gathered at least one action.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(screenIndex, true))
                {
                    UpdatedMultipleControlPropertyAction updatePropertyAction = ObjectContext.Get(ObjectContextID.UndoCollectCPActions, (UpdatedMultipleControlPropertyAction)null);
                    updatePropertyAction.SetSpecificTitle($"Updated property of selected controls on screen {screenIndex + 1}");
                    foreach (ControlInfo control in controls)
                    {
                        if (control.TryUsePropertyInMultipleSelection(_multipleSelectionModel, propertyName, value))
                        {
                            continue;
                        }
                        else
                        {
                            System.Reflection.PropertyInfo controlProperty = control.GetType().GetProperty(propertyName);
                            object oldValue = controlProperty.GetValue(control);
                            if (oldValue != value)
                            {
                                controlProperty.SetValue(control, value);

                                App.UndoManager.AddPropertyUndoAction(control, propertyName, oldValue, value);
                            }
                        }
                    }

                    // Groups among the selection also receive visibility and fixed changes, each
                    // with its own undo action. The value is cast to bool, so it must be a boolean
                    // for these two properties.
                    if (pi.Name == "Visibility" || pi.Name == "Fixed")
                    {
                        // visibility and fixed is always applied to selected groups as well

                        bool isVisibility = pi.Name == "Visibility";

                        foreach (ControlGroupInfo group in this.Designer.GetSelectedGroupsAndSingleControls(false, out controls))
                        {
                            if (isVisibility)
                            {
                                group.Visibility = (bool)value;
                                App.UndoManager.AddSetGroupVisibilityUndoAction(group);
                            }
                            else
                            {
                                group.Fixed = (bool)value;
                                App.UndoManager.AddSetGroupFixedUndoAction(group);
                            }
                        }
                    }

                    if (updatePropertyAction.ActionCount > 0)
                    {
                        App.UndoManager.Add(updatePropertyAction);
                    }
                }
            }
        }

        /// <summary>
        /// Removes "Fixed" and "Visibility" from the list returned by GetPropertiesForGrid. The
        /// grid shows the control when one is given, otherwise the model, otherwise nothing.
        /// </summary>
        private void SetPropertyGridObject(DesignerControl control, IPropertyGridBrowsable model, bool isDragging)
        {
            this.ControlProperties.IsBeingDragged = isDragging;

            if (model != null)
            {
                var browsableProperties = model.GetPropertiesForGrid(false);
                if (browsableProperties.Contains("Fixed"))
                {
                    browsableProperties.Remove("Fixed");
                }
                if (browsableProperties.Contains("Visibility"))
                {
                    browsableProperties.Remove("Visibility");
                }
            }


            if (control != null)
            {
                this.ControlProperties.SelectedElement = control;
            }
            else if (model != null)
            {
                this.ControlProperties.SelectedElement = model;
            }
            else
            {
                this.ControlProperties.SelectedElement = null;
            }

            // A RootInfo model is given to the undo manager as the root model. Any other model is
            // given as a control model, which is null when the model is not a ControlInfo.
            RootInfo root = model as RootInfo;
            if (root != null)
            {
                App.UndoManager.SetRootModel(root);
            }
            else
            {
                App.UndoManager.SetControlModel(model as ControlInfo);
            }
        }

        #endregion
    }
}
