/*
 * Implements a modal dialog that lets the user pick an OPC UA object type below the
 * _baseEventTypeId node of a connected server. On load it builds a one-node tree from the
 * session's node cache. Each selection or expansion browses that node's children on a background
 * task and adds only ObjectType references in place of a placeholder child. Selecting a node also
 * reads its attributes and HasProperty values into a cached NodeObject, which the property grid
 * shows through read-only descriptors that turn numeric codes into names. Whenever the session is
 * found disconnected the user is asked to reconnect first, and the Select button copies the chosen
 * node's name, path, id and namespace into the internal properties before closing with a true
 * result.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.OPCUA;
using Obdenix.Designer.Helpers;
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace Obdenix.Designer
{
    public partial class SelectOpcUaEventTypeDialog
    {
        #region Constructors

        /// <summary>
        /// Takes the data client whose session is browsed; the context created from it owns the
        /// session and the browser used by every later browse and is disposed when the window
        /// closes.
        /// </summary>
        public SelectOpcUaEventTypeDialog(OpcUaDataClient client)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                // The cache starts empty for each dialog, so attribute and property reads happen
                // at most once per node id within one dialog's lifetime.
                _nodeObjectCache = new Dictionary<NodeId, NodeObject>();
                _context = OpcUaContext.Create(this, client);
            });
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Resolves through the context on every access, so after a reconnect callers see whatever
        /// session the context currently holds.
        /// </summary>
        private Session Session => _context?.Session;

        #endregion

        #region Internal Properties

        /// <summary>
        /// The five outputs stay null until the Select button succeeds, so callers should read them
        /// only after a true dialog result.
        /// </summary>
        internal NodeId NodeID { get; private set; }
        internal string Name { get; private set; }
        internal string Path { get; private set; }
        internal string Identifier { get; private set; }
        internal string NamespaceUri { get; private set; }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Builds the single root of the tree; the dialog closes itself when the root cannot be
        /// built.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Starts as true and is cleared only after the root node is in the tree, so a declined
            // or failed reconnect, a root missing from the node cache, or a lambda that stops
            // early all lead to Close below.
            bool failed = true;
            await this.TryRunAsync(async () =>
            {
                bool cancelled = false;
                // A dropped session or stopped keep-alive must be repaired before the node cache
                // is queried, otherwise the lookup could not reach the server.
                if (!Session.Connected || Session.KeepAliveStopped)
                {
                    if (!HandleSessionFailure())
                        cancelled = true;
                }
                if (!cancelled)
                {
                    var node = Session.NodeCache.Find(_baseEventTypeId);
                    if (node != null)
                    {
                        // The root has no parent reference to come from, so a forward reference
                        // description is built by hand from the cached node to give
                        // TreeViewObjectNode.Create the same input that browsed children get.
                        var reference = new ReferenceDescription
                        {
                            ReferenceTypeId = ReferenceTypeIds.References,
                            IsForward = true,
                            NodeId = node.NodeId,
                            NodeClass = node.NodeClass,
                            BrowseName = node.BrowseName,
                            DisplayName = node.DisplayName,
                            TypeDefinition = null
                        };
                        var treeViewObjectNode = TreeViewObjectNode.Create(null, reference, _context);
                        treeViewObjectNode.IsSelected = true;
                        treeViewObjectNode.IsExpanded = true;
                        // The placeholder child makes the root expandable and is the marker Browse
                        // looks for before loading the real children.
                        treeViewObjectNode.Children.Add(TreeViewObjectNode.CreatePlaceholder(treeViewObjectNode));
                        // A fresh one-item collection replaces any previous items source, so the
                        // tree always starts from the root alone.
                        NodesTreeView.ItemsSource = new ObservableCollection<TreeViewObjectNode> { treeViewObjectNode };
                        failed = false;
                    }
                }
            }).ConfigureAwait(true);

            if (failed)
            {
                Close();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            this.TryRun(() =>
            {
                _context.Dispose();
            });
        }

        /// <summary>
        /// Runs when a tree item is selected: it fills the property grid, loads the children
        /// lazily, and enables Select only for an ObjectType node other than the root.
        /// </summary>
        private void OnNodesTreeViewTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The tree item's data is a TreeViewObjectNode; anything else, or a node without a
                // reference description, leaves the grid and the button as they are.
                if (NodesTreeView.SelectedItem is TreeViewObjectNode node && node.Reference is ReferenceDescription reference)
                {
                    // The reference holds an expanded node id, which is turned into a plain NodeId
                    // using the session's namespace table so it can be used as the cache key and
                    // read target.
                    var nodeObject = GetNodeObject(OpcUaHelper.ConvertExpandedNodeIdToNodeId(reference.NodeId, Session?.NamespaceUris));
                    // A null result means the session was down and the user did not reconnect, so
                    // the grid keeps showing the previous node.
                    if (nodeObject != null)
                    {
                        // Limits the grid to the display names produced by the node's own
                        // descriptors, so only the read attributes and properties appear.
                        PropertyGrid.PropertyDefinitions.Add(new Xceed.Wpf.Toolkit.PropertyGrid.PropertyDefinition()
                        {
                            TargetProperties = GetNodeObjectPropertyNames(nodeObject)
                        });
                        PropertyGrid.SelectedObject = nodeObject;
                        PropertyGrid.SelectedObjectTypeName = OpcUaHelper.GetName(reference);
                        // Keeping the reference on the grid's Tag lets other code find which node
                        // the grid currently describes.
                        PropertyGrid.Tag = reference;
                    }
                    Browse(node, reference);
                    // For example, an ObjectType child of the root enables the button, while the
                    // root itself or a non-type node disables it.
                    SelectButton.IsEnabled = reference.NodeClass == NodeClass.ObjectType &&
                                             !reference.NodeId.Equals(_baseEventTypeId);
                }
                // Selected is a bubbling routed event, so marking it handled stops each ancestor
                // item from repeating this work for the same selection.
                e.Handled = true;
            });
        }

        /// <summary>
        /// The sender is the expanded TreeViewItem, whose Header carries the bound
        /// TreeViewObjectNode; expanding loads its children the same way selection does.
        /// </summary>
        private void OnNodesTreeViewTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is TreeViewItem treeViewItem)
                {
                    if (treeViewItem.Header is TreeViewObjectNode node && node.Reference is ReferenceDescription reference)
                    {
                        Browse(node, reference);
                    }
                }
                // Handled for the same reason as the selection event, because Expanded also
                // bubbles through ancestor items.
                e.Handled = true;
            });
        }

        /// <summary>
        /// Copies the selected node's details into the output properties and closes the window with
        /// a true result.
        /// </summary>
        private void OnSelectButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (NodesTreeView.SelectedValue is TreeViewObjectNode node && node.Reference is ReferenceDescription reference)
                {
                    // Repeats the ObjectType rule from the selection handler and shows an error
                    // instead of closing when it fails.
                    if (reference.NodeClass != NodeClass.ObjectType)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectOpcUAEventTypeDialog_YouNeedToSelectAnEventTypeToUseForSubscribing_"));
                        return;
                    }
                    Name = node.Name;
                    // The path comes from the tree node's own notation of its ancestors, not from
                    // the server.
                    Path = node.GetNameAsPathNotation();
                    NodeID = OpcUaHelper.ConvertExpandedNodeIdToNodeId(reference.NodeId, Session?.NamespaceUris);
                    Identifier = OpcUaHelper.ToPrefixedIdentifier(NodeID);
                    // The node id's namespace index is looked up in the session's namespace table,
                    // so the caller gets a URI that does not depend on this session's index
                    // numbering.
                    NamespaceUri = Session.NamespaceUris.GetString((uint)reference.NodeId.NamespaceIndex);
                    // Setting DialogResult on a modal window also closes it, which then fires
                    // OnClosed and disposes the context.
                    DialogResult = true;
                }
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // A false result closes the dialog and leaves all output properties unset.
                DialogResult = false;
            });
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Loads a node's children only once: a node is browsed only while its sole child is the
        /// placeholder, so a second expand or select of a loaded node does nothing.
        /// </summary>
        private void Browse(TreeViewObjectNode node, ReferenceDescription reference)
        {
            if (node.Children.Count != 1 || node.Children[0].Type != TreeViewObjectNodeTypes.Placeholder)
                return;
            // Nodes without a usable id cannot be browsed and keep their placeholder.
            if (reference?.NodeId == null || reference.NodeId.IsNull)
                return;
            if (!Session.Connected || Session.KeepAliveStopped)
            {
                if (!HandleSessionFailure()) return;
            }
            // The server browse runs off the UI thread so the window stays responsive; the tree is
            // then changed only on the dispatcher, because its Children are bound to the TreeView.
            Task.Run(() =>
            {
                var references = _context.Browser.Browse(OpcUaHelper.ConvertExpandedNodeIdToNodeId(reference.NodeId, Session?.NamespaceUris));
                Dispatcher.Invoke(() =>
                {
                    // Removing the placeholder before adding results means a node whose browse
                    // returns nothing ends up with no children and no expander.
                    node.Children.Clear();
                    AddReferences(node, references);
                });
            });
        }

        /// <summary>
        /// Turns browse results into tree children, keeping only ObjectType references that pass
        /// every consistency check and logging why each other one is skipped.
        /// </summary>
        private void AddReferences(TreeViewObjectNode parent, ReferenceDescriptionCollection references)
        {
            foreach (var reference in references)
            {
                // NodeClass values are single bits, so this masks for ObjectType alone; for
                // example an Object reference gives 1 & 8 = 0 and is skipped.
                if ((reference.NodeClass & NodeClass.ObjectType) == NodeClass.ObjectType)
                {
                    if (reference.ReferenceTypeId.IsNullNodeId)
                    {
                        LogHelper.Info($"Reference {reference.DisplayName} has NULL reference type ID.");
                        continue;
                    }
                    // The reference type must resolve through the node cache to a
                    // ReferenceTypeNode; unknown or non-reference-type ids are dropped.
                    if (Session.NodeCache.Find(reference.ReferenceTypeId) is not ReferenceTypeNode)
                    {
                        LogHelper.Info($"Reference {reference.DisplayName} has invalid reference type ID.");
                        continue;
                    }
                    // Drops references whose direction contradicts the browser's direction, for
                    // example an inverse reference returned by a forward browse; a browse in both
                    // directions keeps both kinds.
                    if ((_context.Browser.BrowseDirection == BrowseDirection.Inverse && reference.IsForward) ||
                        (_context.Browser.BrowseDirection == BrowseDirection.Forward && !reference.IsForward))
                    {
                        LogHelper.Info($"Reference's IsForward value is: {reference.IsForward}, but the browse direction is: {_context.Browser.BrowseDirection}; for reference {reference.DisplayName}.");
                        continue;
                    }
                    if (reference.NodeId == null || reference.NodeId.IsNull)
                    {
                        LogHelper.Info($"The node id of the reference {reference.DisplayName} is NULL.");
                        continue;
                    }
                    if (reference.BrowseName == null || reference.BrowseName.Name == null)
                    {
                        LogHelper.Info($"Browse name is empty for reference {reference.DisplayName}.");
                        continue;
                    }
                    // node class should not be zero or invalid
                    if (!Enum.IsDefined(typeof(NodeClass), reference.NodeClass) || reference.NodeClass == NodeClass.Unspecified)
                    {
                        LogHelper.Info($"Node class is an unknown or unspecified value, for reference {reference.DisplayName}.");
                        continue;
                    }
                    // A mask of 0 or 255 asks for every node class; only a narrower mask makes a
                    // missing type definition count as a reason to skip the reference.
                    if (_context.Browser.NodeClassMask != 0 && _context.Browser.NodeClassMask != 255)
                    {
                        if (reference.TypeDefinition == null || reference.TypeDefinition.IsNull)
                        {
                            LogHelper.Info($"Type definition is NULL for reference {reference.DisplayName}.");
                            continue;
                        }
                    }
                    // check for duplicates
                    var alreadyExists = false;
                    // Compares against the children already present, so a target reached through
                    // two references appears once under this parent.
                    foreach (var nodeObj in parent.Children)
                    {
                        if (nodeObj.Reference != null && nodeObj.Reference.NodeId == reference.NodeId)
                        {
                            alreadyExists = true;
                            break;
                        }
                    }

                    if (!alreadyExists)
                    {
                        var node = TreeViewObjectNode.Create(parent, reference, _context);
                        // Each new child gets its own placeholder so it can be expanded and
                        // browsed later.
                        node.Children.Add(TreeViewObjectNode.CreatePlaceholder(node));
                        parent.Children.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached NodeObject for a node id, or reads attributes and properties from the
        /// server and caches the result; returns null only when the session is down and no
        /// reconnect happens.
        /// </summary>
        private NodeObject GetNodeObject(NodeId nodeId)
        {
            if (_nodeObjectCache.ContainsKey(nodeId))
            {
                return _nodeObjectCache[nodeId];
            }
            if (!Session.Connected || Session.KeepAliveStopped)
            {
                if (!HandleSessionFailure()) return null;
            }
            NodeObject nodeObject = new NodeObject();
            AddAttributesToNodeObject(nodeId, nodeObject);
            AddPropertiesToNodeObject(nodeId, nodeObject);
            // Only fully built objects are cached; if a read throws, nothing is stored and the
            // next selection tries again.
            _nodeObjectCache.Add(nodeId, nodeObject);
            return nodeObject;
        }

        /// <summary>
        /// Collects the display names of the object's descriptors in their current order, for the
        /// grid's TargetProperties.
        /// </summary>
        private IList GetNodeObjectPropertyNames(NodeObject nodeObject)
        {
            return nodeObject.GetProperties().Cast<NodePropertyDescriptor>().Select(p => p.DisplayName).ToList();
        }

        /// <summary>
        /// Reads every attribute id defined by the SDK for the node in a single Read call and adds
        /// each usable one to the grid's Attributes category.
        /// </summary>
        private void AddAttributesToNodeObject(NodeId nodeId, NodeObject nodeObject)
        {
            var readValues = new ReadValueIdCollection();
            foreach (var attribute in Attributes.GetIdentifiers())
            {
                readValues.Add(new ReadValueId
                {
                    NodeId = nodeId,
                    AttributeId = attribute,
                    IndexRange = null,
                    DataEncoding = null
                });
            }
            // A max age of 0 asks for current values, and the results come back in the same order
            // as readValues, which the loop below relies on.
            Session.Read(null,
                0,
                TimestampsToReturn.Both,
                readValues,
                out DataValueCollection results,
                out DiagnosticInfoCollection diagnosticInfos);
            // These checks make sure the response lines up with the request before results and
            // diagnostics are indexed by ii.
            ClientBase.ValidateResponse(results, readValues);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, readValues);
            for (var ii = 0; ii < readValues.Count; ii++)
            {
                // Attributes that do not exist for the node's class come back as
                // BadAttributeIdInvalid and are left out; other bad statuses are still shown with
                // their status code.
                if (results[ii].StatusCode != StatusCodes.BadAttributeIdInvalid)
                {
                    var nodeProperty = new NodeProperty
                    {
                        ValueId = readValues[ii],
                        Name = Attributes.GetBrowseName(readValues[ii].AttributeId),
                        Value = results[ii].Value,
                        StatusCode = results[ii].StatusCode,
                    };
                    if ((diagnosticInfos?.Count ?? 0) > ii) nodeProperty.DiagnosticInfo = diagnosticInfos[ii];

                    // The order is the request index, not a running count, so skipped attributes
                    // leave gaps but the grid keeps the SDK's attribute order.
                    nodeObject.AddProperty(nodeProperty, "Attributes", ii);
                }
            }
        }

        /// <summary>
        /// Appends the node's HasProperty values to the Properties category, ordered as the browse
        /// returned them.
        /// </summary>
        private void AddPropertiesToNodeObject(NodeId nodeId, NodeObject nodeObject)
        {
            var properties = GetNodeProperties(nodeId);
            for (var ii = 0; ii < properties.Count; ii++)
            {
                var property = properties[ii];
                nodeObject.AddProperty(property, "Properties", ii);
            }
        }

        /// <summary>
        /// Finds the node's property variables and reads their current values, returning an empty
        /// list without a server read when there are none.
        /// </summary>
        private IList<NodeProperty> GetNodeProperties(NodeId nodeId)
        {
            var readValues = new ReadValueIdCollection();
            // Browses forward HasProperty references and subtypes, restricted to Variable nodes;
            // ContinueUntilDone follows continuation points so the list is complete.
            var references = new Browser(Session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HasProperty,
                IncludeSubtypes = true,
                NodeClassMask = (int)NodeClass.Variable,
                ContinueUntilDone = true
            }.Browse(nodeId);
            foreach (var r in references)
            {
                readValues.Add(new ReadValueId
                {
                    NodeId = OpcUaHelper.ConvertExpandedNodeIdToNodeId(r.NodeId, Session?.NamespaceUris),
                    AttributeId = Attributes.Value,
                    IndexRange = null,
                    DataEncoding = null
                });
            }
            List<NodeProperty> properties = new List<NodeProperty>();
            if (readValues.Count == 0)
                return properties;

            // The read list and the reference list share one index, so results[ii] and
            // references[ii] describe the same property.
            Session.Read(null,
                0,
                TimestampsToReturn.Both,
                readValues,
                out DataValueCollection results,
                out DiagnosticInfoCollection diagnosticInfos);
            ClientBase.ValidateResponse(results, readValues);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, readValues);
            for (var ii = 0; ii < readValues.Count; ii++)
            {
                var property = new NodeProperty
                {
                    ValueId = readValues[ii],
                    Name = references[ii].ToString(),
                    Value = results[ii].Value,
                    StatusCode = results[ii].StatusCode,
                };
                if ((diagnosticInfos?.Count ?? 0) > ii) property.DiagnosticInfo = diagnosticInfos[ii];
                properties.Add(property);
            }
            return properties;
        }

        /// <summary>
        /// Asks the user whether to reconnect, and returns true only when the user agrees and
        /// Reconnect completes without throwing.
        /// </summary>
        private bool HandleSessionFailure()
        {
            if (MessageBoxHelper.Confirm(
                this,
                    ResourcesHelper.GetValue("SelectOpcUAEventTypeDialog_YouHaveBeenDisconnectedFromTheOPCServer_DoYouWantToTryToReco")
                ))
            {
                try
                {
                    // The window is disabled while Reconnect blocks, and the finally block
                    // re-enables it whether the reconnect succeeds or fails.
                    IsEnabled = false;
                    Session.Reconnect();
                    return true;
                }
                catch (Exception)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_UnableToReconnectToOPCServer_YouMayRetryLaterAgain_"));
                }
                finally
                {
                    IsEnabled = true;
                }
            }

            // Reached when the user declines or the reconnect failed, so callers abandon the
            // operation they were about to start.
            return false;
        }

        /// <summary>
        /// Turns a numeric attribute value into the name of the constant with that exact value,
        /// building and caching a value-to-name map per type name on first use.
        /// </summary>
        private static string GetTextForValue(string typeName, object value)
        {
            if (!_typeValueMap.ContainsKey(typeName))
            {
                var values = new Dictionary<int, string>();
                if (typeName.Equals("EventNotifiers", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Uses reflection to collect public constants (literal, not readonly) of the
                    // SDK class and maps each value to its field name.
                    typeof(EventNotifiers).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy).Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => { values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name); });
                }
                else if (typeName.Equals("AccessLevels", System.StringComparison.OrdinalIgnoreCase))
                {
                    typeof(Opc.Ua.AccessLevels).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy).Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => { values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name); });
                }
                else if (typeName.Equals("ValueRanks", System.StringComparison.OrdinalIgnoreCase))
                {
                    typeof(ValueRanks).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy).Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .ForEach(fi => { values.Add(Convert.ToInt32(fi.GetValue(null)), fi.Name); });
                }
                else if (typeName.Equals("AttributeWriteMask", System.StringComparison.OrdinalIgnoreCase))
                {
                    // GetNames and GetValues both list enum members in the same order, so pairing
                    // them by index maps each value to its own name.
                    var names = Enum.GetNames(typeof(AttributeWriteMask));
                    var v = Enum.GetValues(typeof(AttributeWriteMask)).Cast<int>().ToArray();
                    for (var ii = 0; ii < v.Length; ii++)
                    {
                        values.Add(v[ii], names[ii]);
                    }
                }

                // Only a non-empty map is cached, so an unrecognised type name builds nothing and
                // is checked again on each call.
                if ((values?.Count ?? 0) > 0)
                {
                    _typeValueMap.Add(typeName, values);
                }
            }
            try
            {
                // Values that cannot be converted to int, or a type name without a cached map,
                // throw here and fall through to the plain string below.
                var intValue = Convert.ToInt32(value);
                if (_typeValueMap[typeName].TryGetValue(intValue, out string text))
                {
                    return text;
                }
            }
            catch { }
            // Only exact matches are named; for example a value of 5 with no constant equal to 5
            // comes back as "5", and null gives an empty string.
            return value?.ToString() ?? string.Empty;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Root of the event type tree, used as the starting node on load and excluded from
        /// selection.
        /// </summary>
        private readonly static NodeId _baseEventTypeId = NodeId.Parse("i=2041");
        /// <summary>
        /// Static, so the value-to-name maps are built once and shared by every instance of the
        /// dialog.
        /// </summary>
        private readonly static Dictionary<string, Dictionary<int, string>> _typeValueMap = new Dictionary<string, Dictionary<int, string>>();
        private Dictionary<NodeId, NodeObject> _nodeObjectCache;
        private OpcUaContext _context;

        #endregion

        #region Nested Classes

        /// <summary>
        /// A dynamic object for the property grid: it exposes the node's read attributes and
        /// properties as descriptors instead of real C# properties.
        /// </summary>
        private class NodeObject : System.ComponentModel.CustomTypeDescriptor
        {
            /// <summary>
            /// Case-insensitive lookup by property name; returns null when no descriptor has that
            /// name.
            /// </summary>
            public NodeProperty this[string name]
            {
                get
                {
                    return GetProperties().Cast<NodePropertyDescriptor>().Select(p => p.NodeProperty)
                        .FirstOrDefault(p => p.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
                }
            }

            public void AddProperty(NodeProperty item, string category, int order)
            {
                _propertyDescriptors.Add(new NodePropertyDescriptor(item, category, order));
            }

            /// <summary>
            /// Builds a fresh collection from the list on each call, so descriptors added later
            /// appear on the next call.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties()
            {
                return new PropertyDescriptorCollection(_propertyDescriptors.ToArray());
            }

            /// <summary>
            /// Attribute filtering is ignored; every descriptor is returned whatever attributes the
            /// caller asks for.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return GetProperties();
            }

            /// <summary>
            /// Reports no events, so the grid has no event entries to show.
            /// </summary>
            public override EventDescriptorCollection GetEvents()
            {
                return null;
            }

            public override EventDescriptorCollection GetEvents(Attribute[] attributes)
            {
                return null;
            }

            /// <summary>
            /// The object itself owns all its descriptors, which read their values from their own
            /// NodeProperty rather than from the component.
            /// </summary>
            public override object GetPropertyOwner(PropertyDescriptor propertyDescriptor)
            {
                return this;
            }

            private readonly System.Collections.Generic.ICollection<System.ComponentModel.PropertyDescriptor> _propertyDescriptors = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();
        }

        /// <summary>
        /// One read result: the request that produced it, its name, the returned value, status code
        /// and optional diagnostics.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        private class NodeProperty
        {
            public string Name
            {
                get;
                set;
            }

            public object Value
            {
                get;
                set;
            }

            public ReadValueId ValueId
            {
                get;
                set;
            }

            public StatusCode StatusCode
            {
                get;
                set;
            }

            public DiagnosticInfo DiagnosticInfo
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Read-only, string-typed descriptor for one NodeProperty, carrying category and order
        /// attributes so the grid groups and sorts entries.
        /// </summary>
        private class NodePropertyDescriptor : PropertyDescriptor
        {
            public NodeProperty NodeProperty { get; }
            public override bool IsReadOnly { get; } = true;
            public override Type PropertyType { get; } = typeof(string);
            public override Type ComponentType { get; } = typeof(NodeObject);
            /// <summary>
            /// The property name becomes the descriptor name, which is what the grid's
            /// TargetProperties list matches on.
            /// </summary>
            public NodePropertyDescriptor(NodeProperty nodeProperty, string category, int order) : base(nodeProperty.Name, null)
            {
                NodeProperty = nodeProperty;
                List<Attribute> attributes = new List<Attribute>
                {
                    new CategoryAttribute(category),
                    new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute(order)
                };
                AttributeArray = attributes.ToArray();
            }
            public override bool CanResetValue(object component) => false;
            /// <summary>
            /// Formats the stored value for display, choosing a conversion by the attribute name
            /// and otherwise using the value's plain string form.
            /// </summary>
            public override object GetValue(object component)
            {
                var stringValue = NodeProperty.Value?.ToString() ?? string.Empty;
                if (NodeProperty.Name == "NodeClass")
                {
                    // The NodeClass attribute is read as a number, so for example "1" parses to
                    // NodeClass.Object and displays as "Object".
                    if (Enum.TryParse<NodeClass>(stringValue, out NodeClass nodeClass))
                    {
                        return nodeClass.ToString();
                    }
                }
                else if (NodeProperty.Name == "BrowseName")
                {
                    // Shows only the name part of a qualified name, without its namespace index.
                    if (NodeProperty.Value is QualifiedName browseName)
                        return browseName.Name;
                }
                else if (NodeProperty.Name == "ValueRank")
                {
                    return GetTextForValue("ValueRanks", NodeProperty.Value);
                }
                else if (NodeProperty.Name == "AccessLevel")
                {
                    return GetTextForValue("AccessLevels", NodeProperty.Value);
                }
                else if (NodeProperty.Name == "UserAccessLevel")
                {
                    return GetTextForValue("AccessLevels", NodeProperty.Value);
                }
                else if (NodeProperty.Name == "WriteMask")
                {
                    return GetTextForValue("AttributeWriteMask", NodeProperty.Value);
                }
                else if (NodeProperty.Name == "UserWriteMask")
                {
                    return GetTextForValue("AttributeWriteMask", NodeProperty.Value);
                }
                else if (NodeProperty.Name == "EventNotifier")
                {
                    return GetTextForValue("EventNotifiers", NodeProperty.Value);
                }
                return stringValue;
            }
            /// <summary>
            /// Setting and resetting do nothing, matching IsReadOnly being true.
            /// </summary>
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) => false;
            /// <summary>
            /// Falls back to the base string when no NodeProperty is attached.
            /// </summary>
            public override string ToString() => NodeProperty?.Name ?? base.ToString();
        }

        #endregion
    }
}
