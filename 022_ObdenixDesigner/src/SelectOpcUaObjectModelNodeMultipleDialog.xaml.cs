/*
 * Modal window that shows an OPC UA server's address space as a tree rooted at the Objects and
 * Views folders, lets the user check nodes in single or multiple mode, and returns the checked
 * ones as SelectedNodeData. All handlers share _context, which carries the client, the caller's
 * tree cache, the visited-node map and the already-selected ids, and is passed to every
 * OpcUaHelper call. The constructor builds the context and marks already-selected nodes in the
 * cached tree, OnLoaded adds the roots through Initialize, and expanding an item browses its
 * children. Selecting an item loads that node's properties into the single _propertyObject shown
 * in the grid, with older loads cancelled and loads run one at a time. Closing unmarks the whole
 * cached tree and disposes the context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.OPCUA;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class SelectOpcUaObjectModelNodeMultipleDialog : System.Windows.Window
    {
        /// <summary>
        /// Created in the constructor and disposed in OnClosed; handlers that run in between all
        /// read it.
        /// </summary>
        private OpcUaContext _context;
        /// <summary>
        /// One object stays bound as PropertyGrid.SelectedObject; each selection replaces its
        /// properties instead of replacing the object.
        /// </summary>
        private OpcUANodeObject _propertyObject;
        private SelectionMode _selectionMode;

        /// <summary>
        /// Belongs to the most recent selection; a new selection cancels and replaces it, so an
        /// older load can see its token cancelled and stop.
        /// </summary>
        private CancellationTokenSource _currentNodeLoadCts;
        /// <summary>
        /// Count 1 means only one property load touches _propertyObject at a time; a later
        /// selection waits here, and if it is itself superseded while waiting, WaitAsync throws
        /// OperationCanceledException, which is caught below.
        /// </summary>
        private readonly SemaphoreSlim _nodeLoadSemaphore = new SemaphoreSlim(1, 1);


        /// <summary>
        /// Single makes checking one box clear every other mark under the first top-level item;
        /// Multiple leaves other marks as they are.
        /// </summary>
        public enum SelectionMode
        {
            Single,
            Multiple
        }

        /// <summary>
        /// The caller's treeCache and selected list go into the context, and SelectLoaded marks the
        /// matching cached nodes before the window is shown.
        /// </summary>
        public SelectOpcUaObjectModelNodeMultipleDialog(
            OpcUaDataClient client, SelectOpcUaObjectModelNodeDialogBrowseType browseType,
            ObservableCollection<TreeViewObjectNode> treeCache,
            List<NodeId> selected, SelectionMode selectionMode = SelectionMode.Multiple)
        {
            this.TryRun(() =>
            {
                InitializeComponent();
                _selectionMode = selectionMode;

                Browser browser = new Browser(client.ClientSession.GetOrThrowIfNull(nameof(client.ClientSession)));
                //BrowserDirection.Inverse would show which types refer to a node
                browser.BrowseDirection = BrowseDirection.Forward;
                browser.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                browser.IncludeSubtypes = true;
                browser.ContinueUntilDone = false;
                var visitedNodes = new Dictionary<NodeId, OpcUANodeObject>();
                _propertyObject = new OpcUANodeObject();
                _context = OpcUaContext.Create(this, client, browseType, treeCache, visitedNodes, selected);
                SelectLoaded();
            });
        }

        /// <summary>
        /// Same as calling the main constructor with SelectionMode.Multiple.
        /// </summary>
        public SelectOpcUaObjectModelNodeMultipleDialog(
            OpcUaDataClient client, SelectOpcUaObjectModelNodeDialogBrowseType browseType,
            ObservableCollection<TreeViewObjectNode> treeCache,
            List<NodeId> selected)
            : this(client, browseType, treeCache, selected, SelectionMode.Multiple)
        {
        }

        /// <summary>
        /// Null when the context or client is null, so callers use Session?. where null is
        /// possible.
        /// </summary>
        private Session Session => _context?.Client?.ClientSession;

        /// <summary>
        /// failed starts true, so if the lambda never reaches its assignment the window closes
        /// rather than staying open empty; ConfigureAwait(true) keeps Close and the button update
        /// on the UI thread.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var failed = true;
            await this.TryRunAsync(async () =>
            {
                var result = await Initialize(Opc.Ua.ObjectIds.ObjectsFolder).ConfigureAwait(false);
                failed = !result;
            }).ConfigureAwait(true);
            if (failed)
            {
                Close();
                return;
            }

            // With ids preselected, Select is enabled straight away so the caller's existing
            // choice can be confirmed without checking a box again.
            if (_context.AlreadySelected.Any())
            {
                SelectButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The tree cache belongs to the caller, so marks are cleared on close to keep them from
        /// staying in that collection.
        /// </summary>
        private void OnClosed(object sender, EventArgs args)
        {
            this.TryRun(() =>
            {
                UnselectAll(_context.TreeCache);
                _context.Dispose();
            });
        }

        /// <summary>
        /// Placeholder items only show the loading text; real items start a property load that
        /// cancels the previous one.
        /// </summary>
        private async void OnNodesTreeViewTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (NodesTreeView.SelectedItem is TreeViewObjectNode node)
                {
                    if (node.Type == TreeViewObjectNodeTypes.Placeholder)
                    {
                        PropertyGrid.PropertyDefinitions.Clear();
                        PropertyGrid.SelectedObjectTypeName = "_General_Loading_".GetValue();
                    }
                    else if (node.Reference is { } reference)
                    {
                        // Cancelling before replacing the source lets an older load that is
                        // waiting on the semaphore, or between steps, drop its result.
                        _currentNodeLoadCts?.Cancel();
                        _currentNodeLoadCts?.Dispose();
                        _currentNodeLoadCts = new CancellationTokenSource();
                        var cancellationToken = _currentNodeLoadCts.Token;


                        PropertyGrid.PropertyDefinitions.Clear();
                        PropertyGrid.SelectedObjectTypeName = "_General_Loading_".GetValue();
                        // The tree holds expanded ids; they are turned into a NodeId using the
                        // session's namespace table before the lookup.
                        var nodeId = OpcUaHelper.ConvertExpandedNodeIdToNodeId(reference.NodeId, Session?.NamespaceUris);
                        try
                        {
                            await _nodeLoadSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                            try
                            {
                                // This continues off the UI thread because of
                                // ConfigureAwait(false) above, so the grid is touched only later
                                // through the dispatcher.
                                var nodeObject = await OpcUaHelper.GetNodeObjectAsync(_context, nodeId).ConfigureAwait(false);

                                // Checked after every await: a newer selection may have cancelled
                                // this load meanwhile, and returning still releases the semaphore
                                // through finally.
                                if (cancellationToken.IsCancellationRequested)
                                    return;

                                // Copies the node's descriptors onto the shared _propertyObject on
                                // a pool thread; the semaphore keeps two loads from mixing their
                                // properties.
                                await Task.Run(() =>
                                {
                                    _propertyObject.ClearProperties();
                                    if (nodeObject != null)
                                    {
                                        foreach (System.ComponentModel.PropertyDescriptor property in nodeObject.GetProperties())
                                        {
                                            _propertyObject.AddProperty(property);
                                        }
                                    }
                                }, cancellationToken).ConfigureAwait(false);

                                if (cancellationToken.IsCancellationRequested)
                                    return;

                                // The grid is a UI object, so the update is sent to the dispatcher
                                // at Background priority rather than done on this pool thread.
                                await this.TryRunWithDispatcherAsync(async () =>
                                {
                                    // Checked again on the UI thread: if the user moved to another
                                    // item meanwhile, the grid keeps the loading text set by the
                                    // newer selection.
                                    if (IsCurrentSelectedNode(nodeId) && !cancellationToken.IsCancellationRequested)
                                    {
                                        if (nodeObject != null)
                                        {
                                            PropertyGrid.PropertyDefinitions.Clear();
                                            // The definitions are limited to the names nodeObject
                                            // reports, so the grid lists this node's properties on
                                            // the shared object.
                                            PropertyGrid.PropertyDefinitions.Add(new Xceed.Wpf.Toolkit.PropertyGrid.PropertyDefinition
                                            {
                                                TargetProperties = nodeObject.GetNodeObjectPropertyNames()
                                            });

                                            // Tag keeps the reference whose properties are now
                                            // shown.
                                            PropertyGrid.Tag = reference;

                                            // Header is the node name, plus a suffix when
                                            // nodeObject says its values came from a cached read.
                                            PropertyGrid.SelectedObjectTypeName = reference.GetName() +
                                                (nodeObject.CachedRead ?
                                                    "SelectOpcUAObjectModelNodeMultipleDialog__Cached_".GetValue() :
                                                    "");
                                        }
                                        else
                                        {
                                            // A null nodeObject leaves the grid empty with the
                                            // loading-failed text.
                                            PropertyGrid.PropertyDefinitions.Clear();
                                            PropertyGrid.SelectedObjectTypeName =
                                                "SelectOpcUAObjectModelNodeMultipleDialog_LoadingFailed".GetValue();
                                        }
                                    }
                                }, System.Windows.Threading.DispatcherPriority.Background).ConfigureAwait(false);
                            }
                            finally
                            {
                                // Released in finally so a return or an exception never blocks
                                // later selections.
                                _nodeLoadSemaphore.Release();
                            }
                        }
                        catch (OperationCanceledException) { }
                    }
                }

                e.Handled = true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// True only while the tree's selected item is a node whose reference id equals nodeId once
        /// it is turned into an ExpandedNodeId; false when nothing is selected or either id is
        /// null.
        /// </summary>
        private bool IsCurrentSelectedNode(NodeId nodeId)
        {
            if (NodesTreeView.SelectedItem is TreeViewObjectNode node && node.Reference is { } reference)
            {
                return reference.NodeId != null && nodeId != null &&
                    reference.NodeId.Equals((ExpandedNodeId)nodeId);
            }
            return false;
        }

        /// <summary>
        /// Starts browsing the expanded node's children without awaiting, so the handler returns at
        /// once while the children load.
        /// </summary>
        private void OnNodesTreeViewTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is TreeViewItem item)
                {
                    if (item.Header is TreeViewObjectNode node)
                    {
                        if (node.Reference != null)
                        {
                            OpcUaHelper.BrowseAsync(_context, node);
                        }
                    }
                }

                // Marking the event handled keeps ancestor items from receiving this Expanded
                // event as well.
                e.Handled = true;
            });
        }

        /// <summary>
        /// In Single mode, checking B after A walks the tree from the first top-level item and sets
        /// A.IsMarked to false, leaving only B marked.
        /// </summary>
        private void OnNodesTreeViewTreeViewItemCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (_selectionMode == SelectionMode.Single)
                {
                    if (sender is CheckBox checkBox)
                    {
                        if (checkBox.DataContext is TreeViewObjectNode node)
                        {
                            UncheckAllExcept(NodesTreeView.Items[0] as TreeViewObjectNode, node);
                        }
                    }
                }
                SelectButton.IsEnabled = true;
            });
        }

        /// <summary>
        /// Recursive depth-first walk; it writes IsMarked only on nodes that are marked, so
        /// unmarked nodes get no extra writes.
        /// </summary>
        private void UncheckAllExcept(TreeViewObjectNode root, TreeViewObjectNode exception)
        {
            if (root == null)
            {
                return;
            }

            if (root != exception)
            {
                if (root.IsMarked)
                {
                    root.IsMarked = false;
                }
            }
            foreach (var child in root.Children)
            {
                UncheckAllExcept(child, exception);
            }
        }

        /// <summary>
        /// After an uncheck, Select stays enabled only if OpcUaHelper still finds a checked item
        /// under the first top-level item.
        /// </summary>
        private void OnNodesTreeViewTreeViewItemCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                SelectButton.IsEnabled = OpcUaHelper.IsItemSelected(NodesTreeView.Items[0] as TreeViewObjectNode);
            });
        }

        /// <summary>
        /// Clearing the cache, which is also the caller's collection, makes Initialize add both
        /// root folders again as if the dialog were new.
        /// </summary>
        private async void OnReloadButtonClick(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                _context.TreeCache.Clear();
                await Initialize(Opc.Ua.ObjectIds.ObjectsFolder).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// If validation fails the dialog stays open and SelectedNodeData is unchanged.
        /// </summary>
        private void OnSelectButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (NodesTreeView.Items[0] is TreeViewObjectNode node)
                {
                    if (!OpcUaHelper.ValidateSelectedItems(_context, node))
                    {
                        return;
                    }

                    SelectedNodeData = OpcUaHelper.GetSelectedItems(_context, node).ToArray();

                    DialogResult = true;
                }
            });
        }

        /// <summary>
        /// Null unless Select succeeded; read by the caller after a true DialogResult.
        /// </summary>
        internal OpcUaNodeData[] SelectedNodeData { get; private set; }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        /// <summary>
        /// Returns whether the tree has anything to show: true if the cache already held nodes or a
        /// root was added. A lost connection only shows an error; with an empty cache it returns
        /// false and OnLoaded closes the window, while a filled cache still gives true.
        /// </summary>
        private async Task<bool> Initialize(NodeId selected)
        {
            bool enabled = false;

            bool success = true;
            if (!_context.Client.IsConnected)
            {
                MessageBoxHelper.ShowError(_context.Window, "_General_UnableToReconnectToOPCServer_YouMayRetryLaterAgain_".GetValue());
                success = false;
            }

            var root = _context.TreeCache;
            NodesTreeView.ItemsSource = root;

            // The grid is bound to _propertyObject only once; later calls, such as Reload, keep
            // the same binding.
            if (PropertyGrid.SelectedObject == null)
            {
                PropertyGrid.SelectedObject = _propertyObject;
            }

            enabled = root.Any();

            if (success)
            {
                // The two roots are looked up in the session's node cache by their standard ids.
                var nodes = new List<INode>
                {
                    Session.NodeCache.Find(Opc.Ua.ObjectIds.ObjectsFolder),
                    Session.NodeCache.Find(Opc.Ua.ObjectIds.ViewsFolder)
                };
                foreach (var node in nodes)
                {
                    // A root already in the reused cache is skipped, so reopening or reloading
                    // never duplicates the Objects or Views folder.
                    if (root.FirstOrDefault(rnode => rnode.Reference.NodeId != null && rnode.Reference.NodeId.Equals(node.NodeId)) == null)
                    {
                        // Roots have no parent to browse from, so a reference description is built
                        // from the cached node to give them the same shape as browsed children.
                        var newNode = new ReferenceDescription
                        {
                            ReferenceTypeId = Opc.Ua.ReferenceTypeIds.References,
                            IsForward = true,
                            NodeId = node.NodeId,
                            NodeClass = node.NodeClass,
                            BrowseName = node.BrowseName,
                            DisplayName = node.DisplayName,
                            TypeDefinition = null
                        };

                        var treeNode = TreeViewObjectNode.Create(null, newNode, _context);

                        // The root whose id equals selected starts selected and expanded; OnLoaded
                        // and Reload pass ObjectsFolder, so the Objects root opens expanded and
                        // Views stays collapsed.
                        if (selected != null && node.NodeId == selected)
                        {
                            treeNode.IsSelected = true;
                            treeNode.IsExpanded = true;
                        }
                        else
                        {
                            treeNode.IsSelected = false;
                            treeNode.IsExpanded = false;
                        }

                        // A placeholder child makes the item show an expander before its real
                        // children are browsed; selecting it shows the loading text.
                        treeNode.Children.Add(TreeViewObjectNode.CreatePlaceholder(treeNode));

                        root.Add(treeNode);
                        // ConfigureAwait(true) brings the loop back to the UI thread, since root
                        // is the collection bound to NodesTreeView and is added to again in the
                        // next pass.
                        await OpcUaHelper.BrowseAsync(_context, treeNode).ConfigureAwait(true);

                        enabled = true;
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// Clears IsMarked on every node, children before their parent.
        /// </summary>
        private void UnselectAll(ObservableCollection<TreeViewObjectNode> nodeCollection)
        {
            foreach (var node in nodeCollection)
            {
                if (node.Children != null)
                {
                    this.UnselectAll(node.Children);
                }
                node.IsMarked = false;
            }
        }

        /// <summary>
        /// Applies the already-selected ids to every top-level node of the cached tree and, through
        /// the overload, to their descendants.
        /// </summary>
        private void SelectLoaded()
        {
            foreach (var treeNode in _context.TreeCache)
            {
                SelectLoaded(treeNode);
            }
        }

        /// <summary>
        /// A node is marked when an already-selected id has the same namespace index and an equal
        /// identifier. byte[] identifiers are compared by content, because two separate arrays
        /// holding {1, 2} are not equal under Equals but are under SequenceEqual. Nodes without a
        /// reference are not marked and their children are not visited.
        /// </summary>
        private void SelectLoaded(TreeViewObjectNode node)
        {
            if (node.Reference is { } reference)
            {
                var refNodeId = reference.NodeId;
                node.IsMarked = _context.AlreadySelected.Any(
                    i => (i.Identifier is byte[] id1 && refNodeId.Identifier is byte[] id2 && id1.SequenceEqual(id2)
                            || i.Identifier.Equals(refNodeId.Identifier))
                    && i.NamespaceIndex.Equals(refNodeId.NamespaceIndex));
                foreach (var subnode in node.Children)
                {
                    SelectLoaded(subnode);
                }
            }
        }
    }
}
