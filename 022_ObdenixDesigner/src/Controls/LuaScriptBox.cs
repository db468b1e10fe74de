/*
 * Hosts a tree of code snippets and building blocks next to a Lua script editor and a blocks
 * editor, and lets the user filter it, expand or collapse it, and insert items by double-click or
 * by dragging onto the blocks workspace. SetTreeViewSettings gets the snippet collection (cached,
 * rebuilt or reused), sets each node's visibility for the active mode, indexes nodes by localized
 * name into SnippetsDictionary, and hooks the tree's mouse handlers. Text typed in the filter box
 * reaches CurrentFilter through a delayed binding, and OnFilterChanged marks the matching nodes
 * through that dictionary. A drag starts with a recorded press, turns into a captured drag past
 * the system threshold, shows an adorner outside the workspace and a half-opaque live block inside
 * it, and ends in ResetBlockDrag. Variable add, remove and rename update the block variables,
 * redraw the tree and reapply the filter.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Obdenix.BuildingBlocks;
using Obdenix.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Block = Obdenix.BuildingBlocks.Block;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// UpdateVisual does nothing until Editor is set, and the handlers dereference EditorControl,
    /// BlocksEditor and Snippets, so the owner must assign these before the control is used.
    /// </summary>
    internal class LuaScriptBox : TemplateControl, INotifyPropertyChanged
    {
        public ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor Editor { get; set; }
        internal SnippetsCollection Snippets { get; set; }
        internal IScriptEditorControl EditorControl { get; set; }
        internal BlocksEditor BlocksEditor { get; set; }
        protected TreeView CodeSnippetsTreeView { get; set; }
        protected ValriMexButton ExpandAllButton { get; set; }
        protected ValriMexButton CollapseAllButton { get; set; }
        protected SfTextBoxExt FilterTextBox { get; set; }
        protected Button FilterClearButton { get; set; }
        protected Border TreeViewBusy { get; set; }
        protected Border BlockModeInfoPanel { get; set; }
        protected Border ScriptModeInfoPanel { get; set; }

        /// <summary>
        /// Maps a node's LocalizedName to every node carrying that name, across all depths;
        /// FormSnippetDictionary only adds to it and nothing in this class removes entries.
        /// </summary>
        internal Dictionary<string, List<SnippetNodeItem>> SnippetsDictionary = new Dictionary<string, List<SnippetNodeItem>>();

        /// <summary>
        /// Drag state shared by the mouse handlers: the press handler fills the item, start point
        /// and block info, the move handler fills the rest, and ResetBlockDrag clears it; a
        /// non-null _dragStartPoint means a press on a draggable block is pending or dragging.
        /// </summary>
        private TreeViewItem _dragTreeViewItem = null;
        private Point? _dragStartPoint = null;
        /// <summary>
        /// Window position of the last move that was passed to the live block, so each DragDelta
        /// carries only the distance since the previous delivered move.
        /// </summary>
        private Point _dragLastPoint;
        /// <summary>
        /// Screen position of the last delivered move; a move at the same screen point raises no
        /// DragDelta.
        /// </summary>
        private Point _dragLastScreenPosition;
        private bool _dragInProgress = false;
        private Block _dragBlock = null;
        private BlockInfo _dragBlockInfo = null;
        /// <summary>
        /// Workspace bounds in screen coordinates, fixed when the drag starts, used to decide
        /// whether the cursor is over the workspace or outside it.
        /// </summary>
        private Rect _dragWorkspaceScreenRect;
        /// <summary>
        /// Set after the live block is added to the workspace so that the next move raises
        /// DragStarted on it exactly once before any DragDelta.
        /// </summary>
        private bool _dragBlockTriggerStartedEvent = false;
        /// <summary>
        /// Block created on the first move after a press and kept hidden in the workspace; its
        /// visual feeds the adorner brush and its variables are passed to the live block.
        /// </summary>
        private Block _dragBlockOutside = null;
        private VisualBrush _dragBlockBrush = null;
        private DragAdorner _dragAdorner = null;
        private AdornerLayer _dragAdornerLayer = null;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _currentFilter = string.Empty;
        /// <summary>
        /// Two-way bound to FilterTextBox; an unchanged value returns early, so no filter pass runs
        /// twice for the same text.
        /// </summary>
        public string CurrentFilter
        {
            get { return this._currentFilter; }
            set
            {
                if (this._currentFilter == value)
                {
                    return;
                }
                this._currentFilter = value;
                OnPropertyChanged(nameof(CurrentFilter));
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Both arguments must be non-null, since ToLowerInvariant runs before the empty check.
        /// Empty criteria matches everything; otherwise the casing checks decide, e.g. source
        /// "PrintValue" with criteria "print" fails the case-sensitive Contains but passes on
        /// "printvalue".Contains("print").
        /// </summary>
        private bool IsCriteriaMatched(string source, string criteria)
        {
            string _criteria = criteria;
            string _source = source;

            string criteriaLower = _criteria.ToLowerInvariant();
            string sourceLower = _source.ToLowerInvariant();

            return
                string.IsNullOrEmpty(criteria) ||
                _source.Contains(_criteria) ||
                sourceLower.Contains(criteriaLower) ||
                _criteria.EndsWith(_source) ||
                sourceLower.EndsWith(criteriaLower) ||
                _source.StartsWith(_criteria) ||
                sourceLower.StartsWith(criteriaLower);
        }

        /// <summary>
        /// An empty filter rebuilds the tree from scratch through Refresh(true); otherwise every
        /// node is first cleared, then each node whose name matches is marked and expanded together
        /// with its whole subtree and all its ancestors, so a match deep in the tree stays
        /// reachable from the root.
        /// </summary>
        private async void OnFilterChanged()
        {
            if (string.IsNullOrEmpty(CurrentFilter))
            {
                Refresh(true);
                return;
            }
            // Gives SetChildrenMatch an empty collection to walk when nothing has been loaded yet.
            if (CodeSnippetsTreeView.ItemsSource == null)
            {
                CodeSnippetsTreeView.ItemsSource = new ObservableCollection<SnippetNodeItem>();
            }
            SetChildrenMatch(CodeSnippetsTreeView.ItemsSource as ObservableCollection<SnippetNodeItem>, false);

            // Filters on the dictionary keys, so all nodes sharing a matching name are marked at
            // once; ToList takes a snapshot before the flags start changing.
            foreach (var snip in SnippetsDictionary.Where(s => IsCriteriaMatched(s.Key, CurrentFilter)).ToList())
            {
                foreach (var node in snip.Value)
                {
                    node.IsMatched = true;
                    node.IsExpanded = true;
                    //Do child nodes
                    if (node.Children.Count > 0)
                    {
                        SetChildrenMatch(node.Children, true);
                    }
                    //Do parent nodes
                    var ancestors = GetAncestors(node, s => s.ParentNode).ToList();
                    if (ancestors.Any())
                    {
                        ancestors.ForEach(c =>
                        {
                            c.IsMatched = true;
                            c.IsExpanded = true;
                        });
                    }
                }
            }

            // Scrolls the first top-level container into view so the user sees the start of the
            // filtered tree.
            if (CodeSnippetsTreeView.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem tvi)
            {
                tvi?.BringIntoView();
            }
        }
        /// <summary>
        /// Lazy iterator that yields the parent, grandparent and so on, excluding source itself,
        /// and stops at the first null; the parent chain must end in null or the loop never ends.
        /// </summary>
        private static IEnumerable<T> GetAncestors<T>(T source, Func<T, T> parentOf)
        {
            var parent = parentOf(source);
            while (parent != null)
            {
                yield return parent;
                parent = parentOf(parent);
            }
        }
        /// <summary>
        /// Sets IsMatched and IsExpanded to the same value down the whole subtree, so false clears
        /// and collapses everything below nodes.
        /// </summary>
        private void SetChildrenMatch(ObservableCollection<SnippetNodeItem> nodes, bool isMatched)
        {
            foreach (var node in nodes)
            {
                node.IsMatched = isMatched;
                node.IsExpanded = isMatched;
                if (node.Children.Count > 0)
                {
                    SetChildrenMatch(node.Children, isMatched);
                }
            }
        }

        /// <summary>
        /// Recursively expands every node, leaves included.
        /// </summary>
        internal static void ExpandAllNodes(ObservableCollection<SnippetNodeItem> nodes)
        {
            foreach (SnippetNodeItem node in nodes)
            {
                node.IsExpanded = true;
                if (node.Children.Count > 0)
                {
                    ExpandAllNodes(node.Children);
                }
            }
        }

        /// <summary>
        /// Collapses everything except BlockFirstLevelSnippetNodeItem nodes, which stay open unless
        /// their Tag is BUILDINGBLOCKS_SAVEDBLOCKS; so first-level block categories remain expanded
        /// while saved blocks close.
        /// </summary>
        internal static void CollapseAllNodes(ObservableCollection<SnippetNodeItem> nodes)
        {
            foreach (SnippetNodeItem node in nodes)
            {
                node.IsExpanded =
                       node is BlockFirstLevelSnippetNodeItem bfsn
                    && bfsn.Tag != "BUILDINGBLOCKS_SAVEDBLOCKS";
                if (node.Children.Count > 0)
                {
                    CollapseAllNodes(node.Children);
                }
            }

        }

        /// <summary>
        /// Points the default style key at this type so the theme style keyed by LuaScriptBox, and
        /// its template, is applied.
        /// </summary>
        static LuaScriptBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LuaScriptBox), new FrameworkPropertyMetadata(typeof(LuaScriptBox)));
        }

        /// <summary>
        /// Looks up the named template parts. The tree view and the expand and collapse buttons are
        /// used without a null check, so the template must supply them; the filter box and clear
        /// button are optional.
        /// </summary>
        protected override void InitializeTemplate()
        {
            this.TryRun(() =>
            {
                base.InitializeTemplate();

                this.CodeSnippetsTreeView = this.GetTemplateChild("CodeSnippetsTreeView") as TreeView;
                this.ExpandAllButton = this.GetTemplateChild("ExpandAllButton") as ValriMexButton;
                this.CollapseAllButton = this.GetTemplateChild("CollapseAllButton") as ValriMexButton;
                this.FilterTextBox = this.GetTemplateChild("FilterTextBox") as SfTextBoxExt;
                this.FilterClearButton = this.GetTemplateChild("FilterClearButton") as Button;
                this.TreeViewBusy = this.GetTemplateChild("TreeViewBusy") as Border;
                this.BlockModeInfoPanel = this.GetTemplateChild("BlockModeInfoPanel") as Border;
                this.ScriptModeInfoPanel = this.GetTemplateChild("ScriptModeInfoPanel") as Border;

                this.ExpandAllButton.Click += OnExpandAllButtonClick;
                this.CollapseAllButton.Click += OnCollapseAllButtonClick;
                if (this.FilterTextBox is not null)
                {
                    // The 500 ms Delay holds back the source update while the user types, so
                    // CurrentFilter, and with it the filter pass, changes only after a pause.
                    this.FilterTextBox.SetBinding(TextBox.TextProperty, (new Binding("CurrentFilter")
                    {
                        Delay = 500,
                        Mode = BindingMode.TwoWay,
                        Source = this,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    }));
                }
                if (this.FilterClearButton is not null)
                {
                    this.FilterClearButton.Click += FilterClearButtonOnClick;
                }
                // The tree's mouse handlers are not hooked here; SetTreeViewSettings attaches them
                // each time it runs.
                this.CodeSnippetsTreeView.ContextMenuOpening += OnCodeSnippetsTreeViewContextMenuOpening;
            });
        }

        /// <summary>
        /// Skips all work until Editor is assigned; afterwards it builds the tree and shows the
        /// info panel for the current mode.
        /// </summary>
        protected override void UpdateVisual()
        {
            this.TryRun(() =>
            {
                base.UpdateVisual();
                if (this.Editor == null)
                {
                    return;
                }
                SetTreeViewSettings();
                ShowBlockModeInfoPanel(EditorControl.IsBlocksEditorActivated);
            });
        }

        /// <summary>
        /// Rebuilds the control's own ContextMenu on every opening: only a right-click inside a
        /// BlockGroupSnippetNodeItem tagged BUILDINGBLOCKS_BLOCKVARIABLES gets the add-variable
        /// entry, and any other spot clears the menu so nothing opens.
        /// </summary>
        private void OnCodeSnippetsTreeViewContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.OriginalSource != null)
                {
                    TreeViewItem tvi = (e.OriginalSource as DependencyObject)?.GetParentIncludingLogicalTree<TreeViewItem>();
                    if (tvi != null && tvi.DataContext is BlockGroupSnippetNodeItem bgsn && bgsn.Tag == "BUILDINGBLOCKS_BLOCKVARIABLES")
                    {
                        ContextMenu contextMenu = new ContextMenu();
                        var menuItem = new MenuItem();

                        menuItem.Header = ResourcesHelper.GetValue("_General_AddVariable");
                        menuItem.Tag = "ADDNEWVARIABLE";
                        menuItem.Click += OnCodeSnippetsTreeViewContextMenuItemClicked;
                        contextMenu.Items.Add(menuItem);

                        this.ContextMenu = contextMenu;
                        return;
                    }
                }
                this.ContextMenu = null;
            });
        }

        /// <summary>
        /// Opens the new-variable dialog with a unique default name; on OK it creates the variable,
        /// rebuilds the variable nodes, redraws from the current ItemsSource and reapplies the
        /// filter so the new node respects it. It differs from the BLOCKVARIABLES button path in
        /// the last argument passed to GetOrCreateVariable.
        /// </summary>
        protected virtual async void OnCodeSnippetsTreeViewContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            this.TryRun(()=>
            {
                if (sender is MenuItem menuItem && menuItem.Tag as string == "ADDNEWVARIABLE")
                {
                    Workspace workspace = BlocksEditor.Workspace;

                    AddNewVariableDialog newVariableDialog = new AddNewVariableDialog(VariableHelper.CreateUniqueName(workspace));
                    newVariableDialog.Owner = this.EditorControl.OwnerWindow;
                    bool? treeViewRefresh = false;
                    if (newVariableDialog.ShowDialog() == true)
                    {
                        VariableHelper.GetOrCreateVariable(workspace, null, newVariableDialog.VariableName, newVariableDialog.VariableType, true);
                        Snippets.UpdateBlockVariables(workspace);
                        treeViewRefresh = true;
                    }
                    if (treeViewRefresh == true)
                    {
                        this.SetTreeViewSettings(true);
                        OnFilterChanged();
                    }
                }
            });
        }

        /// <summary>
        /// Depth-first walk over the realized containers of tvi's items, descending only into
        /// expanded items; count is incremented per container and the one reaching max is returned.
        /// If the subtree holds fewer, the top-level call returns its last direct child and nested
        /// calls return null so the parent keeps counting; any exception also yields null.
        /// </summary>
        private TreeViewItem GetItemUntilMax(int max, TreeViewItem tvi, bool topLevel, ref int count)
        {
            try
            {
                if (tvi.HasItems)
                {
                    foreach (var item in tvi.Items)
                    {
                        // A container not yet generated is retried once after UpdateLayout forces
                        // generation; an item still without a container is skipped and not
                        // counted.
                        var childNode = tvi.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        if (childNode == null)
                        {
                            tvi.UpdateLayout();
                            childNode = tvi.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        }
                        if (childNode != null)
                        {
                            // With max 15 and four expanded children of five leaves each, the
                            // counts run child1=1, its leaves 2 to 6, child2=7, leaves 8 to 12,
                            // child3=13, and the second leaf of child3 reaches 15 and is returned.
                            if (++count >= max)
                            {
                                return childNode;
                            }
                            if (childNode.HasItems && childNode.IsExpanded)
                            {
                                var ret = GetItemUntilMax(max, childNode, false, ref count);
                                if (ret != null)
                                {
                                    return ret;
                                }
                            }
                        }
                    }
                    if (topLevel)
                    {
                        var lastItemTreeViewItem = tvi.ItemContainerGenerator.ContainerFromItem(tvi.Items[tvi.Items.Count - 1]) as TreeViewItem;
                        if (lastItemTreeViewItem == null)
                        {
                            tvi.UpdateLayout();
                            lastItemTreeViewItem = tvi.ItemContainerGenerator.ContainerFromItem(tvi.Items[tvi.Items.Count - 1]) as TreeViewItem;
                        }
                        if (lastItemTreeViewItem != null)
                        {
                            return lastItemTreeViewItem;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Handles a left press in the tree in a fixed order: toggle the clicked item, then the
        /// BLOCKVARIABLES and SAVEDBLOCKS buttons, and finally record a possible drag start. The
        /// button branches depend on the item selection made by the toggle step just before.
        /// </summary>
        private void CodeSnippetsTreeViewOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewItem tvi = (e.OriginalSource as DependencyObject)?.GetParentIncludingLogicalTree<TreeViewItem>();
                Button button = (e.OriginalSource as DependencyObject)?.GetParentIncludingLogicalTree<ValriMexButton>();
                // Always selects the item; only when the press was not on a button does it set
                // expansion on both the data node and the container. When expanding, it finds up
                // to the fifteenth visible descendant and scrolls it into view at Render priority,
                // so the scroll happens after the new children are laid out.
                Action<TreeViewItem, Button, bool> expandAction = (TreeViewItem item, Button itemButton, bool value) =>
                {
                    TreeViewItem childNode = null;
                    item.IsSelected = true;
                    if (item.Header is SnippetNodeItem itemHeader && itemButton == null)
                    {
                        itemHeader.IsExpanded = value;
                        item.IsExpanded = value;
                        if (value && item.HasItems)
                        {
                            int count = 0;
                            childNode = GetItemUntilMax(15, item, true, ref count);
                            if (childNode != null)
                            {
                                childNode.Dispatcher.InvokeAsync(() => childNode.BringIntoView(), System.Windows.Threading.DispatcherPriority.Render);
                            }
                        }
                    }
                };

                //For tree view item clicked.
                if (tvi != null)
                {
                    // Passes the inverse of the current state, so each press toggles the item.
                    tvi.Run(item => expandAction(item, button, !item.IsExpanded));
                }
                //For variable button clicked.
                if (button != null && button.Tag as string == "BLOCKVARIABLES")
                {
                    // SelectedItem is the item just selected by expandAction, i.e. the row whose
                    // button was pressed.
                    object selectedItem = (sender as TreeView)?.SelectedItem;
                    if (selectedItem is BlockMainLocalVariableGroupSnippetNodeItem || selectedItem is BlockLocalVariableGroupSnippetNodeItem)
                    {
                        //Add new variable.
                        Workspace workspace = BlocksEditor.Workspace;

                        AddNewVariableDialog newVariableDialog = new AddNewVariableDialog(VariableHelper.CreateUniqueName(workspace));
                        newVariableDialog.Owner = this.EditorControl.OwnerWindow;
                        bool? treeViewRefresh = false;
                        if (newVariableDialog.ShowDialog() == true)
                        {
                            VariableHelper.GetOrCreateVariable(workspace, null, newVariableDialog.VariableName, newVariableDialog.VariableType, false);
                            Snippets.UpdateBlockVariables(workspace);
                            treeViewRefresh = true;
                        }
                        if (treeViewRefresh == true)
                        {
                            this.SetTreeViewSettings(true);
                            if (tvi != null)
                            {
                                tvi.Run(item => expandAction(item, null, true));
                            }
                        }
                        // Marking the event handled keeps the tree from processing the press any
                        // further.
                        e.Handled = true;
                        return;
                    }
                    if (selectedItem is BlockLocalVariableSnippetNodeItem bsn)
                    {
                        // The remove and rename menu is built on the first press and then kept on
                        // the button; each entry's Tag carries the node's Tag, which the click
                        // handlers read as the variable name.
                        var contextMenu = button.ContextMenu ?? new ContextMenu();
                        if (button.ContextMenu == null)
                        {
                            var removeMenuItem = new MenuItem();
                            removeMenuItem.Header = ResourcesHelper.GetValue("_General_Remove");
                            removeMenuItem.Tag = bsn.Tag;
                            removeMenuItem.Click += OnBlockLocalVariableRemoveMenuItemClick;
                            contextMenu.Items.Add(removeMenuItem);

                            var renameMenuItem = new MenuItem();
                            renameMenuItem.Header = ResourcesHelper.GetValue("_General_Rename");
                            renameMenuItem.Tag = bsn.Tag;
                            renameMenuItem.Click += OnBlockLocalVariableRenameMenuItemClick;
                            contextMenu.Items.Add(renameMenuItem);

                            button.ContextMenu = contextMenu;
                        }
                        contextMenu.PlacementTarget = button;
                        contextMenu.Placement = PlacementMode.Bottom;
                        contextMenu.IsOpen = true;
                        e.Handled = true;
                        return;
                    }
                    return;
                }
                //For saved blocks button clicked.
                if (button != null && button.Tag as string == "SAVEDBLOCKS")
                {
                    // Removes the selected saved block by name and redraws from the current
                    // ItemsSource.
                    if ((sender as TreeView)?.SelectedItem is not BlockSavedBlockSnippetNodeItem bsbsn)
                    {
                        return;
                    }
                    this.Snippets.RemoveFromSavedBlocks(bsbsn.Name);
                    this.SetTreeViewSettings(true);
                    e.Handled = true;
                    return;
                }

                //For drag drop block.
                if (e.ClickCount == 1)
                {
                    TreeViewItem dragItem = GetTreeViewItem(e.OriginalSource);

                    if (dragItem is not null)
                    {
                        SnippetNodeItem snippet = dragItem.Header as SnippetNodeItem;

                        // Nodes without a block, or whose block fails IsValid, cannot be dragged.
                        if (snippet is not null && snippet.Block is not null && snippet.Block.IsValid())
                        {
                            Window window = EditorControl.OwnerWindow;

                            _dragStartPoint = e.GetPosition(window);
                            _dragBlockInfo = snippet.Block;
                            _dragTreeViewItem = dragItem;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// During a drag the container holds capture, and releasing it leads to the
        /// LostMouseCapture handler, which performs the reset; a press that never became a drag is
        /// reset directly here.
        /// </summary>
        private void CodeSnippetsTreeViewOnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(()=>
            {
                if (e.LeftButton == MouseButtonState.Released && _dragTreeViewItem is not null)
                {
                    if (_dragTreeViewItem.IsMouseCaptured)
                    {
                        _dragTreeViewItem.ReleaseMouseCapture();
                    }
                    else
                    {
                        ResetBlockDrag(e);
                    }
                }
            });
        }

        /// <summary>
        /// Ends the drag once capture is lost while the left button is up, whether that comes from
        /// the mouse-up path or elsewhere.
        /// </summary>
        private void CodeSnippetsTreeViewOnLostMouseCapture(object sender, MouseEventArgs e)
        {
            this.TryRun(()=>
            {
                if (_dragInProgress && e.LeftButton == MouseButtonState.Released && _dragTreeViewItem is not null)
                {
                    e.Handled = true;
                    ResetBlockDrag(e);
                }
            });
        }

        /// <summary>
        /// Runs on every move after a recorded press and drives the drag: it creates the hidden
        /// outside block, starts the drag past the threshold, and then moves either the adorner
        /// (outside the workspace) or the live block (inside it).
        /// </summary>
        private void CodeSnippetsTreeViewOnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            this.TryRun(()=>
            {
                if (_dragStartPoint is not null)
                {
                    // Handling every move while a press is pending stops the tree from reacting to
                    // the mouse during a drag.
                    e.Handled = true;

                    if (_dragTreeViewItem is not null && _dragBlockInfo is not null && _dragBlockOutside is null)
                    {
                        // Created once per press and added hidden to the workspace so it gets laid
                        // out and has a RenderSize for the adorner; a null result ends the handler
                        // with a MessageException.
                        _dragBlockOutside = _dragBlockInfo.CreateBlock(BlocksEditor.Workspace, null);
                        if (_dragBlockOutside is null)
                        {
                            throw new MessageException("Unable to create block (outside).");
                        }
                        _dragBlockOutside.Visibility = Visibility.Hidden;
                        BlocksEditor.Workspace.Children.Add(_dragBlockOutside);
                    }

                    Window window = EditorControl.OwnerWindow;
                    Point position = e.GetPosition(window);
                    // Start minus current position, both relative to the owner window.
                    Vector dragVector = _dragStartPoint.Value - position; // window position

                    if (!_dragInProgress && _dragTreeViewItem is not null && _dragBlockInfo is not null && e.LeftButton == MouseButtonState.Pressed)
                    {
                        // The drag begins when either axis exceeds the system minimum; with a
                        // minimum of 4, moving 3 px across and 5 px down starts it because of the
                        // vertical distance.
                        if (Math.Abs(dragVector.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(dragVector.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            _dragInProgress = true;

                            // Capturing the container keeps move and release events coming here
                            // even when the cursor leaves the tree.
                            _dragTreeViewItem.CaptureMouse();
                            if (_dragTreeViewItem.IsMouseCaptured)
                            {
                                if (e.LeftButton != MouseButtonState.Pressed)
                                {
                                    _dragTreeViewItem.ReleaseMouseCapture();
                                    return;
                                }

                                _dragLastPoint = _dragStartPoint.Value;
                                _dragBlockTriggerStartedEvent = false;

                                // Scroll bar sizes are taken off the workspace bounds, so the area
                                // under the scroll bars counts as outside the workspace.
                                Rect workspace = BlocksEditor.GetBoundsRelativeTo(window);
                                workspace.Width -= SystemParameters.VerticalScrollBarWidth;
                                workspace.Height -= SystemParameters.HorizontalScrollBarHeight;
                                Point topLeft = window.PointToScreen(workspace.TopLeft);
                                Point bottumRight = window.PointToScreen(workspace.BottomRight);


                                // Screen coordinates can be negative on a secondary monitor to the
                                // left or above; the corners are used as they are.
                                _dragWorkspaceScreenRect = new Rect(topLeft, bottumRight);

                                SetDraggedTreeViewItemStyle(_dragTreeViewItem, true);
                                SetDragAdorner(true, e, _dragBlockInfo);

                                // Blockx events stay disabled for the whole drag; ResetBlockDrag
                                // re-enables them.
                                if (Blockx.Events.IsEnabled())
                                {
                                    Blockx.Events.Disable();
                                }
                            }
                        }
                    }

                    if (_dragInProgress)
                    {
                        Point mouseScreenPosition = window.PointToScreen(position);

                        if (_dragBlock is not null)
                        {
                            // First move after the live block was added: DragStarted is raised
                            // once with zero offset before any DragDelta.
                            if (_dragBlockTriggerStartedEvent)
                            {
                                _dragBlockTriggerStartedEvent = false;
                                _dragBlock.RaiseDragStarted(0, 0, e);
                            }

                            // Deltas are in workspace units, from the last delivered point to the
                            // current one.
                            double dy = AdjustForZoom(position.Y) - AdjustForZoom(_dragLastPoint.Y);
                            double dx = AdjustForZoom(position.X) - AdjustForZoom(_dragLastPoint.X);

                            if (_dragWorkspaceScreenRect.Contains(mouseScreenPosition))
                            {
                                SetDragAdorner(false, null, null);

                                // DragDelta is raised only when the screen position changed, and
                                // the last point moves with it, so deltas always cover the span
                                // since the previous delivered move.
                                if (mouseScreenPosition != _dragLastScreenPosition)
                                {
                                    _dragLastPoint = position;
                                    _dragLastScreenPosition = mouseScreenPosition;
                                    _dragBlock.RaiseDragDelta(dx, dy, e);
                                }
                            }
                            else // cursor gone outside the workspace while dragging
                            {
                                // Leaving the workspace ends the live block's drag and removes it,
                                // then shows the adorner again, so a drag can go in and out
                                // repeatedly.
                                _dragBlock.RaiseDragCompleted(dx, dy, false, e);
                                BlocksEditor.Workspace.RemoveBlock(_dragBlock, _dragBlock.ParentBlock != null, true, false);
                                _dragBlock = null;

                                SetDragVisualPosition(e, _dragBlockInfo);
                            }
                        }
                        else // before start drag while still outside the workspace
                        {
                            if (_dragWorkspaceScreenRect.Contains(mouseScreenPosition))
                            {
                                SetDragAdorner(false, null, null);

                                _dragLastPoint = position;
                                _dragLastScreenPosition = mouseScreenPosition;

                                // Entering the workspace creates the live block with the outside
                                // block's variables, half opaque until the drop.
                                _dragBlock = _dragBlockInfo.CreateBlock(BlocksEditor.Workspace, _dragBlockOutside.GetVariables());
                                if (_dragBlock is null)
                                {
                                    throw new MessageException("Unable to create block.");
                                }
                                _dragBlock.Opacity = 0.5;

                                Point p = e.GetPosition(BlocksEditor);
                                Point workspaceOffsetPoint = BlocksEditor.Workspace.GetWorkspaceOffsetPoint();

                                // Cursor position relative to the editor, shifted by fixed
                                // offsets, scaled to workspace units and moved by the workspace
                                // offset; at zoom 1 with the cursor at (126, 64) and offset (0, 0)
                                // the block is placed at (100, 50).
                                p.X = AdjustForZoom(p.X + -26) + workspaceOffsetPoint.X;
                                p.Y = AdjustForZoom(p.Y + -14) + workspaceOffsetPoint.Y;

                                BlocksEditor.Workspace.AddBlock(_dragBlock, p.X, p.Y, true, true);
                                // The next move raises DragStarted on the new block.
                                _dragBlockTriggerStartedEvent = true;
                            }
                            else
                            {
                                SetDragVisualPosition(e, _dragBlockInfo);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// A Run is a content element, not a FrameworkElement, so its parent is used to climb to
        /// the TreeViewItem; other non-FrameworkElement sources yield null.
        /// </summary>
        private TreeViewItem GetTreeViewItem(object originalSource)
        {
            if (originalSource is TreeViewItem tvi)
            {
                return tvi;
            }

            FrameworkElement fe = originalSource as FrameworkElement;
            if (fe is null && originalSource is Run run)
            {
                if (run.Parent is FrameworkElement fe2)
                {
                    fe = fe2;
                }
            }
            if (fe is null)
            {
                return null;
            }

            return fe.GetParent<TreeViewItem>();
        }

        /// <summary>
        /// Converts a screen distance to workspace units by dividing by the zoom level and rounding
        /// up; 101 at zoom 2 gives 51.
        /// </summary>
        private double AdjustForZoom(double value)
        {
            return Math.Ceiling(value / BlocksEditor.ZoomLevel);
        }

        /// <summary>
        /// wasDragging is read before the flags are cleared, so Blockx events are re-enabled
        /// exactly when the drag had disabled them. A live block in the workspace gets its final
        /// DragCompleted, full opacity and a BlockAdded event; a press that never became a drag
        /// only clears state.
        /// </summary>
        private void ResetBlockDrag(MouseEventArgs e)
        {
            bool wasDragging = _dragInProgress;
            _dragStartPoint = null;
            _dragInProgress = false;
            _dragBlockTriggerStartedEvent = false;

            if (_dragBlock is not null)
            {
                Window window = EditorControl.OwnerWindow;
                Point position = e.GetPosition(window);

                double dy = AdjustForZoom(position.Y) - AdjustForZoom(_dragLastPoint.Y);
                double dx = AdjustForZoom(position.X) - AdjustForZoom(_dragLastPoint.X);

                _dragBlock.RaiseDragCompleted(dx, dy, false, e);
                _dragBlock.Opacity = 1.0;

                Blockx.Events.Enable();
                Blockx.Events.RaiseBlockAddedEvent(_dragBlock);

                _dragBlock = null;
            }
            else if (wasDragging)
            {
                Blockx.Events.Enable();
            }

            // Discards the outside block and the brush made from it, so the next press builds
            // fresh ones.
            if (_dragBlockOutside is not null)
            {
                BlocksEditor.Workspace.Children.Remove(_dragBlockOutside);
                _dragBlockOutside = null;
                _dragBlockBrush = null;
            }

            SetDraggedTreeViewItemStyle(_dragTreeViewItem, false);
            SetDragAdorner(false, null, null);

            _dragTreeViewItem = null;
            _dragBlockInfo = null;
        }

        /// <summary>
        /// Shows the dragged row in bold while the drag is active and back to normal afterwards.
        /// </summary>
        private void SetDraggedTreeViewItemStyle(TreeViewItem treeViewItem, bool active)
        {
            if (treeViewItem is not null)
            {
                HighlightingTextBlock htb = treeViewItem.GetChild<HighlightingTextBlock>();
                if (htb != null)
                {
                    htb.FontWeight = active ? FontWeights.Bold : FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Activating takes the hidden outside block out of the workspace, makes it visible and
        /// paints it with an unstretched, top-left aligned VisualBrush over the window content,
        /// creating the adorner at the cursor only if none exists. Deactivating removes the adorner
        /// from its layer.
        /// </summary>
        private void SetDragAdorner(bool active, MouseEventArgs e, BlockInfo blockInfo)
        {
            Window window = EditorControl.OwnerWindow;
            if (window is not null)
            {
                FrameworkElement adornedElement = window.Content as FrameworkElement;
                if (adornedElement is not null)
                {
                    if (active)
                    {
                        if (_dragBlockOutside is not null)
                        {
                            BlocksEditor.Workspace.Children.Remove(_dragBlockOutside);
                            _dragBlockOutside.Visibility = Visibility.Visible;
                            _dragBlockBrush = new VisualBrush(_dragBlockOutside);
                            _dragBlockBrush.Stretch = Stretch.None;
                            _dragBlockBrush.AlignmentX = AlignmentX.Left;
                            _dragBlockBrush.AlignmentY = AlignmentY.Top;
                        }

                        if (_dragAdorner is null)
                        {
                            Point p = e.GetPosition(adornedElement);
                            // Needs _dragBlockOutside, so activation only works while a drag holds
                            // the outside block.
                            _dragAdorner = new DragAdorner(adornedElement, _dragBlockBrush, _dragBlockOutside.RenderSize, p);
                            _dragAdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
                            _dragAdornerLayer.Add(_dragAdorner);
                        }
                    }
                    else
                    {
                        if (_dragAdornerLayer is not null)
                        {
                            _dragAdornerLayer.Remove(_dragAdorner);
                            _dragAdornerLayer = null;
                            _dragAdorner = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the adorner to the cursor; when it was removed on entering the workspace, the
        /// first call outside only recreates it at the cursor.
        /// </summary>
        private void SetDragVisualPosition(MouseEventArgs e, BlockInfo blockInfo)
        {
            if (_dragAdorner is null)
            {
                SetDragAdorner(true, e, blockInfo);
                return;
            }

            Window window = EditorControl.OwnerWindow;
            if (window is not null)
            {
                FrameworkElement adornedElement = window.Content as FrameworkElement;
                if (adornedElement is not null)
                {
                    Point p = e.GetPosition(adornedElement);
                    _dragAdorner?.UpdatePosition(p);
                    _dragAdornerLayer?.Update();
                }
            }
        }

        /// <summary>
        /// Looks up the variable named by the menu item's Tag, returns quietly if it is gone, and
        /// refreshes the variable nodes, the tree and the filter only after the removal finishes.
        /// </summary>
        private async void OnBlockLocalVariableRemoveMenuItemClick(object? sender, RoutedEventArgs e)
        {
            this.TryRunAsync(async () =>
            {
                if (sender is not MenuItem mi)
                {
                    return;
                }
                if (mi.Tag is not String name)
                {
                    return;
                }

                Workspace workspace = BlocksEditor.Workspace;
                Variable variable = VariableHelper.GetVariable(workspace, name, null, null);
                if (variable is null)
                {
                    return;
                }
                await VariableHelper.RemoveVariableAsync(workspace, variable);
                Snippets.UpdateBlockVariables(workspace);
                this.SetTreeViewSettings(true);
                OnFilterChanged();
            });
        }

        /// <summary>
        /// The tree and filter are refreshed only when RenameVariable returns true.
        /// </summary>
        private void OnBlockLocalVariableRenameMenuItemClick(object? sender, RoutedEventArgs e)
        {
            this.TryRun(()=>
            {
                if (sender is not MenuItem mi)
                {
                    return;
                }
                if (mi.Tag is not String name)
                {
                    return;
                }

                Workspace workspace = BlocksEditor.Workspace;
                Variable variable = VariableHelper.GetVariable(workspace, name, null, null);
                if (variable is null)
                {
                    return;
                }

                if (VariableHelper.RenameVariable(workspace, variable))
                {
                    Snippets.UpdateBlockVariables(workspace);
                    this.SetTreeViewSettings(true);
                    OnFilterChanged();
                }
            });
        }

        /// <summary>
        /// Only a plain left double-click counts. In blocks mode the selected node's BlockInfo is
        /// added to the workspace; in script mode the node's snippet replaces the editor selection,
        /// except for Lua group and first-level nodes. Focus then returns to the active editor.
        /// </summary>
        private void CodeSnippetsTreeViewOnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                if (e.LeftButton == MouseButtonState.Pressed &&
                    e.RightButton == MouseButtonState.Released &&
                    e.MiddleButton == MouseButtonState.Released &&
                    e.XButton1 == MouseButtonState.Released &&
                    e.XButton2 == MouseButtonState.Released)
                {
                    if ((sender as TreeView)?.SelectedItem is SnippetNodeItem bsn)
                    {
                        if (this.EditorControl.IsBlocksEditorActivated)
                        {
                            BlockInfo bi = bsn.GetBlockInfo();
                            if (bi is not null)
                            {
                                bi.AddBlock(BlocksEditor.Workspace);
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            if (bsn is not LuaGroupSnippetNodeItem
                            && bsn is not LuaFirstLevelSnippetNodeItem)
                            {
                                Editor.ActiveView.ReplaceSelectedText(TextChangeTypes.AutoComplete, bsn.GetLuaScriptBoxSnippet());
                            }
                        }
                    }
                    if (this.EditorControl.IsBlocksEditorActivated)
                    {
                        this.BlocksEditor.Workspace.Focus();
                    }
                    else
                    {
                        this.Editor.Focus();
                    }
                }
            });
        }

        /// <summary>
        /// Depth-first pass that groups nodes by LocalizedName; two nodes named "Print" in
        /// different groups end up in one list under one key and are both marked by the filter.
        /// </summary>
        internal void FormSnippetDictionary(ObservableCollection<SnippetNodeItem> snippets)
        {
            foreach (SnippetNodeItem node in snippets)
            {
                //save subnodes in dictionary
                string key = node.LocalizedName;
                if (!SnippetsDictionary.ContainsKey(key))
                {
                    SnippetsDictionary.Add(key, new List<SnippetNodeItem> { node });
                }
                else
                {
                    SnippetsDictionary[key].Add(node);
                }

                if (node.Children.Count > 0)
                {
                    FormSnippetDictionary(node.Children);
                }
            }
        }
        /// <summary>
        /// onlyUpdate reuses the current ItemsSource and falls back to a fresh collection when
        /// there is none. resetSnippets builds a new collection without storing it in the
        /// EditorControl cache; otherwise the cached collection is used and is created and stored
        /// on first use.
        /// </summary>
        public void SetTreeViewSettings(bool onlyUpdate = false, bool resetSnippets = false)
        {
            //TreeView defaults
            if (this.CodeSnippetsTreeView != null)
            {
                ObservableCollection<SnippetNodeItem> snippets = null;
                if (onlyUpdate)
                {
                    snippets = this.CodeSnippetsTreeView.ItemsSource as ObservableCollection<SnippetNodeItem>;
                }

                if (snippets == null && this.Snippets != null)
                {
                    if (resetSnippets)
                    {
                        snippets = this.Snippets.CreateSnippets();
                    }
                    else
                    {
                        snippets = Snippets.EditorControl.GetCodeSnippetsCollection();
                        if (snippets == null)
                        {
                            snippets = Snippets.CreateSnippets();
                            Snippets.EditorControl.SetCodeSnippetsCollection(snippets);
                        }
                    }
                    // In blocks mode, variable nodes are refreshed only for a collection that was
                    // just fetched or built, not for a reused ItemsSource.
                    if (EditorControl.IsBlocksEditorActivated)
                    {
                        Snippets.UpdateBlockVariables(this.BlocksEditor.Workspace);
                    }
                }

                // Visibility is set before the dictionary is built and the collection is bound.
                UpdateItems(snippets);
                if (snippets != null)
                {
                    FormSnippetDictionary(snippets);
                    this.CodeSnippetsTreeView.ItemsSource = snippets;
                }

                // Removing each handler before adding it keeps exactly one subscription, however
                // often this method runs.
                this.CodeSnippetsTreeView.PreviewMouseDoubleClick -= CodeSnippetsTreeViewOnPreviewMouseDoubleClick;
                this.CodeSnippetsTreeView.PreviewMouseDoubleClick += CodeSnippetsTreeViewOnPreviewMouseDoubleClick;
                this.CodeSnippetsTreeView.PreviewMouseMove -= CodeSnippetsTreeViewOnPreviewMouseMove;
                this.CodeSnippetsTreeView.PreviewMouseMove += CodeSnippetsTreeViewOnPreviewMouseMove;
                this.CodeSnippetsTreeView.PreviewMouseLeftButtonDown -= CodeSnippetsTreeViewOnPreviewMouseLeftButtonDown;
                this.CodeSnippetsTreeView.PreviewMouseLeftButtonDown += CodeSnippetsTreeViewOnPreviewMouseLeftButtonDown;
                this.CodeSnippetsTreeView.PreviewMouseUp -= CodeSnippetsTreeViewOnPreviewMouseUp;
                this.CodeSnippetsTreeView.PreviewMouseUp += CodeSnippetsTreeViewOnPreviewMouseUp;
                this.CodeSnippetsTreeView.LostMouseCapture -= CodeSnippetsTreeViewOnLostMouseCapture;
                this.CodeSnippetsTreeView.LostMouseCapture += CodeSnippetsTreeViewOnLostMouseCapture;
            }
        }

        /// <summary>
        /// StyleEmptyGroups reads the IsVisible values set by StyleItems, so the two run in this
        /// order.
        /// </summary>
        private void UpdateItems(ObservableCollection<SnippetNodeItem> snippets)
        {
            if (snippets != null)
            {
                StyleItems(snippets);
                if (this.EditorControl.IsBlocksEditorActivated)
                {
                    StyleEmptyGroups(snippets);
                }
            }
        }
        /// <summary>
        /// Children are styled before their parent. NewBlockTree nodes become visible except saved
        /// blocks, which keep their state; in blocks mode non-group leaves without a Block are
        /// hidden; BUILDINGBLOCKS_ groups and block nodes show only in blocks mode; the rest show
        /// when their scope is Both or ScriptBox.
        /// </summary>
        private void StyleItems(ObservableCollection<SnippetNodeItem> nodes)
        {
            foreach (SnippetNodeItem ssn in nodes)
            {
                StyleItems(ssn.Children);

                if (ssn.NewBlockTree)
                {
                    if (ssn.Tag != "BUILDINGBLOCKS_SAVEDBLOCKS")
                    {
                        ssn.IsVisible = true;
                    }
                }
                else if (!(ssn is GroupSnippetNodeItem)
                    && this.EditorControl.IsBlocksEditorActivated
                    && ssn.Block == null
                    && ssn.Children.Count == 0)
                {
                    ssn.IsVisible = false;
                }
                else
                {
                    if (ssn is GroupSnippetNodeItem gsn && (gsn.Tag?.StartsWith("BUILDINGBLOCKS_") ?? false))
                    {
                        ssn.IsVisible = this.EditorControl.IsBlocksEditorActivated;
                        continue;
                    }
                    if (ssn is BlockSnippetNodeItem)
                    {
                        ssn.IsVisible = this.EditorControl.IsBlocksEditorActivated;
                        continue;
                    }
                    ssn.IsVisible = ssn.Scope == SnippetScope.Both || ssn.Scope == SnippetScope.ScriptBox;
                }
            }
        }
        /// <summary>
        /// Returns the number of visible leaves below nodes and hides every group with none, unless
        /// it is a NewBlockTree node; BUILDINGBLOCKS_ nodes are counted as leaves and not
        /// descended. A group whose only subgroup has one hidden leaf hides the subgroup, gets 0
        /// and is hidden too; a visible leaf there would give 1 and leave both as they were.
        /// </summary>
        private int StyleEmptyGroups(ObservableCollection<SnippetNodeItem> nodes)
        {
            int count = 0;
            foreach (SnippetNodeItem ssn in nodes)
            {
                if ((ssn is GroupSnippetNodeItem || ssn.Children.Count > 0)
                    && !(ssn.Tag?.StartsWith("BUILDINGBLOCKS_") ?? false))
                {
                    int subcount = StyleEmptyGroups(ssn.Children);
                    if (subcount == 0 && !ssn.NewBlockTree)
                    {
                        ssn.IsVisible = false;
                    }
                    else
                    {
                        count += subcount;
                    }
                    continue;
                }
                if (ssn.IsVisible)
                {
                    ++count;
                }
            }
            return count;
        }
        /// <summary>
        /// Full rebuild from the snippet source; resetSnippets true bypasses the cached collection.
        /// Returns early while the template parts are missing.
        /// </summary>
        public void Refresh(bool resetSnippets = false)
        {
            this.TryRun(()=>
            {
                if (this.CodeSnippetsTreeView == null)
                {
                    return;
                }
                SetTreeViewSettings(false, resetSnippets);
            });
        }

        /// <summary>
        /// The panels come from the template, so nothing changes before it is applied; exactly one
        /// of the two panels is shown.
        /// </summary>
        public void ShowBlockModeInfoPanel(bool value)
        {
            if (base.TemplateApplied)
            {
                this.BlockModeInfoPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.ScriptModeInfoPanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The button is disabled while the tree expands, then hidden in favour of the collapse
        /// button; Items.Refresh regenerates the containers from the updated nodes.
        /// </summary>
        private void OnExpandAllButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                try
                {
                    this.ExpandAllButton.IsEnabled = false;
                    if (this.CodeSnippetsTreeView != null)
                    {
                        ExpandAllNodes(this.CodeSnippetsTreeView.ItemsSource as ObservableCollection<SnippetNodeItem>);
                        this.CodeSnippetsTreeView.Items.Refresh();
                    }
                }
                finally
                {
                    this.ExpandAllButton.IsEnabled = true;
                    this.ExpandAllButton.Visibility = Visibility.Collapsed;
                    this.CollapseAllButton.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Mirror of the expand handler, swapping back to the expand button when done.
        /// </summary>
        private void OnCollapseAllButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => 
            {
                try
                {
                    this.CollapseAllButton.IsEnabled = false;
                    if (this.CodeSnippetsTreeView != null)
                    {
                        CollapseAllNodes(this.CodeSnippetsTreeView.ItemsSource as ObservableCollection<SnippetNodeItem>);
                        this.CodeSnippetsTreeView.Items.Refresh();
                    }

                }
                finally
                {
                    this.CollapseAllButton.IsEnabled = true;
                    this.CollapseAllButton.Visibility = Visibility.Collapsed;
                    this.ExpandAllButton.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Clearing the text empties CurrentFilter through the binding once the delay passes, which
        /// rebuilds the full tree.
        /// </summary>
        private void FilterClearButtonOnClick(object? sender, RoutedEventArgs e)
        {
            this.FilterTextBox?.Clear();
        }

        /// <summary>
        /// Moves keyboard focus to the filter box, which must exist in the template.
        /// </summary>
        public void Focus()
        {
            this.FilterTextBox.Focus();
        }

        /// <summary>
        /// Acts only while the filter box has focus: clears the filter and sends focus to the next
        /// element.
        /// </summary>
        public void Unfocus()
        {
            if (this.FilterTextBox.IsFocused)
            {
                this.FilterTextBox?.Clear();
                this.FilterTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Raised by CurrentFilter so the two-way binding on FilterTextBox stays in step.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
