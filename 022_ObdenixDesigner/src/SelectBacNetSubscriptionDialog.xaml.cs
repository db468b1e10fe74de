/*
 * A WPF dialog that finds BACnet/IP devices and lets the user tick the devices and objects to
 * subscribe to. When it loads, it opens a UDP client, broadcasts Who-Is and collects I-Am replies
 * until none has arrived for two seconds. Each replying device becomes a root of the tree bound to
 * NodeCollection. Expanding a device browses its objects over the network, and selecting a node
 * fills the property grid. The caller's _treeCache list is changed in place so that device nodes
 * and their browsed children can be handed back in later. Ticks are restored from the caller's
 * earlier selection, and Select returns every ticked reference in SelectedReferences. The clients
 * are disposed on Select, Cancel or close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.BACnet;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Obdenix.Designer.Core.DataClients.BacNet;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class SelectBacNetSubscriptionDialog : Window
{
    /// <summary>
    /// Created in OnLoaded and set back to null by CleanupClients.
    /// </summary>
    private BacnetClient? _bacnetClient;
    /// <summary>
    /// Length of the quiet period. Discovery ends once this many milliseconds pass without an I-Am
    /// reply.
    /// </summary>
    private const int TimeoutMilliseconds = 2000;
    /// <summary>
    /// Set when Who-Is is sent and again after each I-Am. DiscoverDevicesAsync polls it, so replies
    /// at 0.5 s and 1.8 s end discovery at about 3.8 s.
    /// </summary>
    private DateTime _lastEventTime;

    /// <summary>
    /// Devices already shown in this session. OnIamReceived matches on DeviceId plus Address, so
    /// repeated I-Am replies from one device add nothing.
    /// </summary>
    private readonly List<BacNetDeviceNodeProperties> _foundDevices = [];

    private BacNetDataClient? _dataClient;
    /// <summary>
    /// A single object reused for every non-device node shown in the grid. It is cleared and
    /// refilled under a lock on each selection.
    /// </summary>
    private readonly BacNetPropertyObject _propertyObject = new();
    /// <summary>
    /// Device root nodes from earlier openings, changed in place. It also serves as the lock for
    /// discovery and I-Am handling.
    /// </summary>
    public ObservableCollection<TreeViewBacNetObjectNode>? _treeCache;
    /// <summary>
    /// References that were ticked when the dialog opened. RestoreSelectedItems marks nodes that
    /// match them.
    /// </summary>
    private List<BacNetObjectReference>? _alreadySelected;

    /// <summary>
    /// The root device nodes shown in the tree, wired up as its ItemsSource.
    /// </summary>
    public readonly ObservableCollection<TreeViewBacNetObjectNode> NodeCollection = [];
    /// <summary>
    /// Stays null unless Select is clicked with at least one device in the tree.
    /// </summary>
    internal BacNetObjectReference[]? SelectedReferences { get; private set; }
    /// <summary>
    /// Defaults to 47808, the standard BACnet/IP UDP port.
    /// </summary>
    private int _bacNetPort = 47808;

    public SelectBacNetSubscriptionDialog()
    {
        this.TryRun(() =>
        {
            InitializeComponent();
            NodesTreeView.ItemsSource = NodeCollection;
            _treeCache = [];
            _alreadySelected = [];
        });
    }

    /// <summary>
    /// A null cache or null selection becomes an empty list, so later code can lock and enumerate
    /// either one without checks.
    /// </summary>
    public SelectBacNetSubscriptionDialog(ObservableCollection<TreeViewBacNetObjectNode>? treeCache,
        List<BacNetObjectReference>? selected, int bacNetPort)
    {
        this.TryRun(() =>
        {
            InitializeComponent();
            NodesTreeView.ItemsSource = NodeCollection;
            _treeCache = treeCache ?? [];
            _alreadySelected = selected ?? [];
            _bacNetPort = bacNetPort;
        });
    }

    /// <summary>
    /// The I-Am handler is attached and Start is called before Who-Is is sent, so early replies are
    /// not lost. Because of ConfigureAwait(false) the rest may run off the UI thread, which is why
    /// the button change goes through the dispatcher.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Until a device is picked, the grid title shows a prompt instead of an object name.
        PropertyGrid.SelectedObjectTypeName = ResourcesHelper.GetValue("SelectBacNetSubscriptionDialog_SelectDevice");
        var transport = new BacnetIpUdpProtocolTransport(_bacNetPort);
        _bacnetClient = new BacnetClient(transport);
        _dataClient = new BacNetDataClient(_bacnetClient);
        _bacnetClient.OnIam += OnIamReceived;
        _bacnetClient.Start(); // Listen for responses.
        await DiscoverDevicesAsync().ConfigureAwait(false);
        // With an earlier selection, Select is enabled straight away, so the user can confirm it
        // without changing anything.
        if (_alreadySelected.Any())
        {
            await this.TryRunWithDispatcherAsync(async () => { SelectButton.IsEnabled = true; })
                .ConfigureAwait(false);
        }
    }

    private async Task<bool> DiscoverDevicesAsync()
    {
        var found = true;
        await this.TryRunAsync(async () =>
        {
            // Broadcasts Who-Is, then checks every 100 ms until TimeoutMilliseconds pass with no
            // new I-Am.
            _bacnetClient!.WhoIs();
            _lastEventTime = DateTime.Now; // Start the timer
            while ((DateTime.Now - _lastEventTime).TotalMilliseconds < TimeoutMilliseconds)
            {
                await Task.Delay(100).ConfigureAwait(false); // Check the condition periodically
            }

            // If the cache holds more devices than answered, it is reduced to the nodes that did
            // answer. For example, 3 cached and 2 answering leaves those 2. If the counts are
            // equal or fewer are cached, the cache is left alone.
            lock (_treeCache)
            {
                if (_treeCache.Count > NodeCollection.Count)
                {
                    _treeCache.Clear();
                    foreach (var node in NodeCollection)
                    {
                        _treeCache.Add(node);
                    }
                }
            }
        }).ConfigureAwait(false);

        return found;
    }


    /// <summary>
    /// Runs when an I-Am arrives. Under the _treeCache lock on the dispatcher, a device already in
    /// _foundDevices is ignored. A device found in the cache has its cached node reused, keeping
    /// any browsed children and ticks. Otherwise a new device node is created and added to both the
    /// cache and the tree. Finally the quiet-period timer is reset.
    /// </summary>
    private async void OnIamReceived(BacnetClient sender, BacnetAddress adr, uint deviceid, uint maxapdu,
        BacnetSegmentations segmentation, ushort vendorid)
    {
        var dev = new BacNetDeviceNodeProperties
        {
            Address = adr.ToString(), DeviceId = deviceid, MaxApdu = maxapdu, Segmentation = segmentation,
            VendorId = vendorid
        };
        await this.TryRunWithDispatcherAsync(async () =>
        {
            lock (_treeCache!)
            {
                if (!_foundDevices.Any(d => d.DeviceId == dev.DeviceId && d.Address == dev.Address))
                {
                    if (_treeCache.Any(d => d.BacNetDeviceNodeProperties.DeviceId == dev.DeviceId &&
                                            d.BacNetDeviceNodeProperties.Address == dev.Address))
                    {
                        var cached = _treeCache.FirstOrDefault(d =>
                            d.BacNetDeviceNodeProperties.DeviceId == dev.DeviceId &&
                            d.BacNetDeviceNodeProperties.Address == dev.Address);

                        NodeCollection.Add(cached!);
                        _foundDevices.Add(cached.BacNetDeviceNodeProperties);
                        RestoreSelectedItems();
                    }
                    else
                    {
                        var cached = _treeCache.FirstOrDefault(d =>
                            d.BacNetDeviceNodeProperties.DeviceId == dev.DeviceId &&
                            d.BacNetDeviceNodeProperties.Address == dev.Address);
                        if (cached != null)
                        {
                            NodeCollection.Add(cached);
                            _foundDevices.Add(dev);
                            RestoreSelectedItems();
                        }
                        else
                        {
                            // In the device reference, the device instance is used as both the
                            // device and the object instance.
                            var reference = new BacNetObjectReference(adr.ToString(), dev.DeviceId,
                                BacNetNodeType.Device, dev.DeviceId, dev.Address ?? "", "");
                            var node = TreeViewBacNetObjectNode.Create(null, reference, BacNetNodeType.Device);
                            // For device nodes, IsEnabled false means "children not loaded yet".
                            // The expand handler browses only such nodes and sets IsEnabled to
                            // true after a successful load.
                            node.IsEnabled = false;
                            node.BacNetDeviceNodeProperties = dev;
                            _treeCache.Add(node);
                            NodeCollection.Add(node);
                            _foundDevices.Add(dev);
                            RestoreSelectedItems();
                        }
                    }
                }
            }
        }).ConfigureAwait(false);

        // Each reply pushes back the end of discovery.
        _lastEventTime = DateTime.Now;
    }

    /// <summary>
    /// Runs after each device is added: reapplies ticks over every root and expands the path down
    /// to each ticked node.
    /// </summary>
    private void RestoreSelectedItems()
    {
        foreach (var node in NodeCollection)
        {
            RestoreSelectedItems(node);
            ExpandToSelected(node);
        }
    }

    /// <summary>
    /// Works bottom-up and returns true when any descendant is marked, expanding each such
    /// ancestor. A device whose only marked child is one object gets expanded. A marked leaf does
    /// not expand itself.
    /// </summary>
    private static bool ExpandToSelected(TreeViewBacNetObjectNode node)
    {
        var ret = false;
        foreach (var child in node.Children)
        {
            if (ExpandToSelected(child) || child.IsMarked)
                ret = true;
        }

        if (ret)
            node.IsExpanded = true;
        return ret;
    }

    /// <summary>
    /// A node is marked if it is a marked device or sits directly under one. Otherwise it is marked
    /// only when device instance, object instance, type name and address all match an entry in
    /// _alreadySelected. Objects under a marked device are disabled so they cannot be unticked one
    /// by one. Nodes without a Reference, and their children, are skipped.
    /// </summary>
    private void RestoreSelectedItems(TreeViewBacNetObjectNode node)
    {
        if (node.Reference != null)
        {
            if ((node.Type == BacNetNodeType.Device && node.IsMarked) ||
                (node.Parent != null && node.Parent.Type == BacNetNodeType.Device && node.Parent!.IsMarked))
            {
                node.IsMarked = true;
            }
            else
            {
                node.IsMarked = _alreadySelected.Any(selected =>
                    selected.DeviceInstance == node.Reference.DeviceInstance &&
                    selected.ObjectInstance == node.Reference.ObjectInstance &&
                    selected.TypeName == node.Reference.TypeName && selected.Address == node.Reference.Address);
            }

            if (node.IsMarked && (node.Parent != null && node.Parent.Type == BacNetNodeType.Device &&
                                  node.Parent!.IsMarked))
                node.IsEnabled = false;
            // Iterates over a snapshot of the children.
            foreach (var child in node.Children.ToList())
            {
                RestoreSelectedItems(child);
            }
        }
    }

    /// <summary>
    /// Collects references top-down from the node and all its descendants. Placeholders and
    /// unmarked nodes are left out, so a marked device adds its own reference as well as those of
    /// its marked children.
    /// </summary>
    private List<BacNetObjectReference> GetSelectedItems(TreeViewBacNetObjectNode node)
    {
        var ret = new List<BacNetObjectReference>();
        if (node.IsMarked && node.Reference != null && node.Type != BacNetNodeType.Placeholder)
        {
            ret.Add(node.Reference);
        }

        foreach (var child in node.Children.ToList())
        {
            ret.AddRange(GetSelectedItems(child));
        }

        return ret;
    }

    /// <summary>
    /// Reads the selected item on the dispatcher. For a device it shows a copy of the stored I-Am
    /// data. For any other node it reads live properties over the network.
    /// </summary>
    private async void OnNodesTreeViewTreeViewItemSelected(object sender, RoutedEventArgs e)
    {
        TreeViewBacNetObjectNode? node = null;
        await this.TryRunWithDispatcherAsync(async () => { node = NodesTreeView.SelectedItem as TreeViewBacNetObjectNode; })
            .ConfigureAwait(false);

        if (node?.Reference == null || node.Type == BacNetNodeType.Placeholder)
        {
            return;
        }

        if (node.Type == BacNetNodeType.Device)
        {
            // Matches on DeviceId alone, so if two addresses report the same id, the first one
            // found is shown.
            var dev = _foundDevices.FirstOrDefault(x => x.DeviceId == node.Reference.DeviceInstance);
            if (dev == null)
            {
                return;
            }

            var bacNetDevice = new BacNetDeviceNodeProperties
            {
                DeviceId = dev.DeviceId,
                Segmentation = dev.Segmentation,
                Address = dev.Address.ToString(),
                VendorId = dev.VendorId,
                MaxApdu = dev.MaxApdu
            };
            // TargetProperties limits the grid to the five I-Am fields.
            await this.TryRunWithDispatcherAsync(async () =>
            {
                PropertyGrid.PropertyDefinitions.Clear();
                PropertyGrid.PropertyDefinitions.Add(new()
                {
                    TargetProperties = new[] { "DeviceId", "Segmentation", "Address", "VendorId", "MaxApdu" }
                });
                PropertyGrid.SelectedObject = bacNetDevice;
                PropertyGrid.SelectedObjectTypeName = node.Name;
                e.Handled = true;
            }).ConfigureAwait(false);
        }
        else
        {
            Dictionary<string, object> rawProps;
            try
            {
                // Runs on the thread pool so the network read does not block the UI. Any failure
                // is shown as a single "Error" entry instead.
                rawProps = await Task.Run(() =>
                    _dataClient!.GetSupportedPropertiesWithValues(
                        new BacnetAddress(BacnetAddressTypes.IP, node.Reference.Address),
                        node.Reference.TypeName, node.Reference.ObjectInstance.ToString(), true)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                rawProps = new Dictionary<string, object> { ["Error"] = ex.ToString() };
            }

            await this.TryRunWithDispatcherAsync(async () =>
            {
                // Drops the result if the user selected another node while the read was running.
                if (NodesTreeView.SelectedItem == node)
                {
                    // Locked because overlapping selections share _propertyObject.
                    lock (_propertyObject)
                    {
                        _propertyObject.ClearProperties();
                        foreach (var prop in rawProps)
                        {
                            _propertyObject.AddProperty(prop.Key, prop.Value);
                        }
                    }

                    PropertyGrid.PropertyDefinitions.Clear();
                    PropertyGrid.PropertyDefinitions.Add(new()
                    {
                        TargetProperties = _propertyObject.GetPropertyNames()
                    });
                    PropertyGrid.SelectedObject = _propertyObject;
                    PropertyGrid.SelectedObjectTypeName = node.Name;
                    e.Handled = true;
                }
            }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Gathers the ticked references from every root. With an empty tree nothing happens and the
    /// dialog stays open. Setting DialogResult closes the window. OnClosed then calls
    /// CleanupClients again, which finds both fields already null.
    /// </summary>
    private void OnSelectButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (NodeCollection.Count > 0)
            {
                var list = new List<BacNetObjectReference>();
                foreach (var node in NodeCollection)
                {
                    list.AddRange(GetSelectedItems(node));
                }

                SelectedReferences = list.ToArray();
                CleanupClients();
                DialogResult = true;
            }
        });
    }

    /// <summary>
    /// The finally block makes sure the dialog closes even if cleanup throws.
    /// </summary>
    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        try
        {
            CleanupClients();
        }
        finally
        {
            DialogResult = false;
        }
    }

    private void OnClosed(object sender, EventArgs e)
    {
        CleanupClients();
    }

    /// <summary>
    /// Gives each item's expander an automation id built from the node name, so UI automation can
    /// find it. Nodes with the same name share an id.
    /// </summary>
    private void OnNodesTreeViewTreeViewItemLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is TreeViewItem tvi &&
            tvi.DataContext is TreeViewBacNetObjectNode node)
        {
            var expander = FindFirstToggleButton(tvi);
            if (expander != null)
            {
                var name = node.Name ?? "Unknown";

                expander.SetValue(AutomationProperties.AutomationIdProperty,
                    "BacNetSelect_Expander_" + name);
            }
        }
    }

    /// <summary>
    /// Depth-first search for the first ToggleButton. It does not descend into nested
    /// TreeViewItems, so a child item's expander is never returned.
    /// </summary>
    private static ToggleButton? FindFirstToggleButton(DependencyObject? parent)
    {
        if (parent == null) return null;
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is ToggleButton tb)
                return tb;
            if (child is not TreeViewItem)
            {
                var right = FindFirstToggleButton(child);
                if (right != null) return right;
            }
        }

        return null;
    }

    /// <summary>
    /// Object nodes have their children cleared on every expand. A node whose IsEnabled is already
    /// true counts as loaded and is left as is. Otherwise the current marked object children are
    /// saved, a device shows a placeholder, and its children are browsed, converted on the thread
    /// pool and swapped in on the dispatcher. If the browse returns nothing or fails, a placeholder
    /// stays and IsEnabled stays false, so the next expand tries again.
    /// </summary>
    private async void OnNodesTreeViewTreeViewItemExpanded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: TreeViewBacNetObjectNode node })
        {
            if (node.Type == BacNetNodeType.Object)
            {
                node.Children.Clear();
            }

            if (node.IsEnabled)
                return;
            // Captured before the children are replaced, so ticks from an earlier load can be
            // carried over below.
            var previous = node.Children.Where(c => c.Type == BacNetNodeType.Object && c.Reference != null).ToList();
            if (node.Type == BacNetNodeType.Device)
            {
                var loadingNode = TreeViewBacNetObjectNode.CreatePlaceholder(node);
                await this.TryRunWithDispatcherAsync(async () =>
                {
                    node.Children.Clear();
                    node.Children.Add(loadingNode);
                }).ConfigureAwait(false);
            }

            try
            {
                var children = await BacNetHelper.BrowseChildrenAsync(_dataClient!, node).ConfigureAwait(false);
                if (children.Count > 0)
                {
                    static List<TreeViewBacNetObjectNode> ConvertToTreeViewNodes(List<BacNetObjectReference> children,
                        TreeViewBacNetObjectNode parent)
                    {
                        var result = new List<TreeViewBacNetObjectNode>();
                        foreach (var child in children)
                        {
                            var childNode = TreeViewBacNetObjectNode.Create(parent, child, BacNetNodeType.Object);
                            result.Add(childNode);
                        }

                        return result;
                    }

                    var childNodes = await Task.Run(() => ConvertToTreeViewNodes(children, node)).ConfigureAwait(false);
                    await this.TryRunWithDispatcherAsync(async () =>
                    {
                        if (childNodes != null && childNodes.Any())
                            node.IsEnabled = true;
                        node.Children.Clear();
                        foreach (var child in childNodes!)
                        {
                            node.Children.Add(child);
                        }

                        // Writes the browsed node into the cache slot for the same device
                        // (DeviceId and Address), so a later opening reuses its children.
                        var index =
                            _treeCache!.ToList().FindIndex(n =>
                                n.Type == BacNetNodeType.Device &&
                                n.BacNetDeviceNodeProperties!.DeviceId ==
                                node.BacNetDeviceNodeProperties!.DeviceId &&
                                n.BacNetDeviceNodeProperties.Address == node.BacNetDeviceNodeProperties.Address);
                        if (index >= 0)
                            _treeCache[index] = node;
                        foreach (var child in childNodes!)
                        {
                            RestoreSelectedItems(child);
                            var old = previous.FirstOrDefault(p =>
                                child.Reference != null &&
                                p.Reference!.DeviceInstance == child.Reference.DeviceInstance &&
                                p.Reference.ObjectInstance == child.Reference.ObjectInstance &&
                                p.Reference.TypeName == child.Reference.TypeName &&
                                p.Reference.Address == child.Reference.Address);
                            // An earlier tick wins only for enabled children. Children locked by a
                            // ticked device keep the mark set by RestoreSelectedItems.
                            if (old != null && child.IsEnabled)
                                child.IsMarked = old.IsMarked;
                        }
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception textEx)
            {
                await this.TryRunWithDispatcherAsync(async () =>
                {
                    node.Children.Clear();
                    var loadingNode = TreeViewBacNetObjectNode.CreatePlaceholder(node);
                    node.Children.Add(loadingNode);
                }).ConfigureAwait(false);
            }
        }

        e.Handled = true;
    }

    /// <summary>
    /// Ticking a device marks and disables each of its loaded object children. If the device turns
    /// out unmarked, the children are unmarked and enabled instead. Each child is updated in its
    /// own dispatcher call, and Select is always enabled afterwards.
    /// </summary>
    private async void OnNodesTreeViewTreeViewItemCheckBoxChecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkbox &&
            checkbox.DataContext is TreeViewBacNetObjectNode node)
        {
            if (node.Type == BacNetNodeType.Device && node.IsMarked)
            {
                var children = node.Children.ToList();
                foreach (var child in children.Where(c => c.Type == BacNetNodeType.Object))
                {
                    await this.TryRunWithDispatcherAsync(async () =>
                    {
                        child.IsMarked = true;
                        child.IsEnabled = false;
                    }).ConfigureAwait(false);
                }
            }

            if (node.Type == BacNetNodeType.Device && !node.IsMarked)
            {
                var children = node.Children.ToList();
                foreach (var child in children.Where(c => c.Type == BacNetNodeType.Object))
                {
                    await this.TryRunWithDispatcherAsync(async () =>
                    {
                        child.IsMarked = false;
                        child.IsEnabled = true;
                    }).ConfigureAwait(false);
                }
            }
        }

        await this.TryRunWithDispatcherAsync(async () => { SelectButton.IsEnabled = true; }).ConfigureAwait(false);
    }

    /// <summary>
    /// Unticking a device unmarks and re-enables its object children and stores the node in the
    /// cache. After that, Select stays enabled only if some non-device node somewhere is still
    /// marked.
    /// </summary>
    private async void OnNodesTreeViewTreeViewItemCheckBoxUnchecked(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkbox &&
            checkbox.DataContext is TreeViewBacNetObjectNode node && node.Type == BacNetNodeType.Device &&
            !node.IsMarked)
        {
            var children = node.Children;
            foreach (var child in children.Where(c => c.Type == BacNetNodeType.Object))
            {
                await this.TryRunWithDispatcherAsync(async () =>
                {
                    child.IsMarked = false;
                    child.IsEnabled = true;
                }).ConfigureAwait(false);
            }

            node.Children = children;

            var index = _treeCache!.ToList().FindIndex(n =>
                n.Type == BacNetNodeType.Device &&
                n.BacNetDeviceNodeProperties!.DeviceId ==
                node.BacNetDeviceNodeProperties!.DeviceId &&
                n.BacNetDeviceNodeProperties.Address == node.BacNetDeviceNodeProperties.Address);
            if (index >= 0)
                _treeCache[index] = node;
        }

        // A marked device with no marked object below it does not count here.
        var hasSelected = false;
        foreach (var receiver in NodeCollection.ToList())
        {
            if (HasSelectedItems(receiver))
            {
                hasSelected = true;
                break;
            }
        }

        await this.TryRunWithDispatcherAsync(async () => { SelectButton.IsEnabled = hasSelected; })
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Depth-first search that stops at the first marked node that is not a device.
    /// </summary>
    private bool HasSelectedItems(TreeViewBacNetObjectNode node)
    {
        if (node.IsMarked && node.Type != BacNetNodeType.Device)
        {
            return true;
        }

        foreach (var child in node.Children.ToList())
        {
            if (HasSelectedItems(child))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The I-Am handler is detached before disposing, so no reply reaches a disposed client. Each
    /// step has its own try, so one failure does not stop the rest. The fields are set to null so
    /// repeat calls, such as from Select and then OnClosed, do nothing.
    /// </summary>
    private void CleanupClients()
    {
        try
        {
            if (_bacnetClient != null)
            {
                try
                {
                    _bacnetClient.OnIam -= OnIamReceived;
                }
                catch
                {
                    /* ignore */
                }

                try
                {
                    _bacnetClient.Dispose();
                }
                catch
                {
                    /* ignore */
                }

                _bacnetClient = null;
            }

            if (_dataClient != null)
            {
                try
                {
                    _dataClient.Dispose();
                }
                catch
                {
                    /* ignore */
                }

                _dataClient = null;
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, $"{ResourcesHelper.GetValue("SelectBacNetSubscriptionDialog_CleanupError")} {ex}");
        }
    }

    /// <summary>
    /// A device collapsed with loaded children is marked as not loaded. Its next expand browses
    /// again, and ticks are carried over through the saved child list.
    /// </summary>
    private async void OnNodesTreeViewTreeViewItemCollapsed(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: TreeViewBacNetObjectNode node } &&
            node.Type == BacNetNodeType.Device && node.Children.Count > 0 &&
            node.Children[0].Type != BacNetNodeType.Placeholder)
        {
            await this.TryRunWithDispatcherAsync(async () => { node.IsEnabled = false; }).ConfigureAwait(false);
        }
    }
}
