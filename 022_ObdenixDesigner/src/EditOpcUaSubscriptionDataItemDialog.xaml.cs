/*
 * Edits one OPC UA subscription item in a modal dialog. The dialog works on a clone of the given
 * element, or on a new one, and shows it in the text boxes. On OK it writes the form back,
 * validates it and sets DialogResult. When a client connection exists, FetchInnerElementAsync
 * resolves the namespace and identifier text against the server and fills in node class, node id,
 * browse path, data type and value rank. InnerElementToForm and FormToInnerElement map in opposite
 * directions and keep text that ScriptHelper treats as code unchanged. The shared _eventsEnabled
 * flag is written by the fetch and read by the add-event handler.
 */
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;


namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for EditOpcUaSubscriptionDataItemDialog.xaml
/// </summary>
public partial class EditOpcUaSubscriptionDataItemDialog
{
    /// <summary>
    /// Set to true only by a successful fetch of an object node whose EventNotifier has the
    /// subscribe bit. Each fetch resets it to false, so it describes the last node fetched.
    /// </summary>
    private bool _eventsEnabled;

    /// <summary>
    /// Creates the dialog for a new item by passing a null element, which sends the other
    /// constructor down its add path.
    /// </summary>
    internal EditOpcUaSubscriptionDataItemDialog(OpcUaConnectionInfo connection) : this(null, connection)
    {
    }

    /// <summary>
    /// With an element, the dialog edits a clone rather than the element itself, and the title
    /// switches to the edit text. The caller reads the result from InnerElement after the dialog
    /// closes.
    /// </summary>
    internal EditOpcUaSubscriptionDataItemDialog(OpcUaListElementCommunicationItemInfo element, OpcUaConnectionInfo connection)
    {
        this.TryRun(() =>
        {
            _eventsEnabled = false;

            InitializeComponent();

            Connection = connection;

            if (element != null)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditOpcUASubscriptionDataItemDialog_EditOPCUASubscription");

                Editing = true;
                InnerElement = element.Clone() as OpcUaListElementCommunicationItemInfo;
            }
            else
            {
                InnerElement = new OpcUaListElementCommunicationItemInfo();
                Editing = false;
            }
        });
    }

    internal bool Editing
    {
        get;
        private set;
    }


    internal OpcUaListElementCommunicationItemInfo InnerElement
    {
        get;
        set;
    }

    internal OpcUaConnectionInfo Connection
    {
        get;
        set;
    }

    /// <summary>
    /// For an edit, the stored values are shown first. If the client is already connected, they are
    /// then refreshed from the server with no connection prompt and no error boxes, because both
    /// flags are false. A new item starts with an empty form and no fetch.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        await this.TryRunAsync(async () =>
        {
            if (Editing == true)
            {
                InnerElementToForm();

                if (Connection?.Client?.IsConnected == true)
                {
                    await FetchInnerElementAsync(false, false).ConfigureAwait(false);
                }
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Normalizes the namespace and identifier boxes when either loses focus. Text that contains
    /// script is left as typed.
    /// </summary>
    private void OnNodeIdLostFocus(object sender, RoutedEventArgs args)
    {
        this.TryRun(() =>
        {
            if (sender is CodeTextBox textBox)
            {
                var text = textBox.Text;

                NodeId nodeId = null;

                if (ScriptHelper.ContainsCode(text))
                {
                    // Nothing to do here
                    return;
                }

                // A bare number in the namespace box is treated as an index, so "3" becomes
                // "ns=3". Any other namespace text, such as a URI, is kept unchanged.
                if (textBox == NamespaceTextBox && ushort.TryParse(text, out _))
                {
                    NamespaceTextBox.Text = $"ns={text}";
                    return;
                }

                if (textBox == NamespaceTextBox)
                {
                    return;
                }

                try
                {
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return;
                    }

                    // Example: "85" becomes a numeric NodeId with namespace index 0, so an empty
                    // namespace box is then filled with "ns=0".
                    if (uint.TryParse(text, out var nodeIdInt))
                    {
                        nodeId = new NodeId(nodeIdInt);
                    }
                    else
                    {
                        // Non-numeric text is parsed as node id text. A parse failure raises
                        // ServiceResultException, which is caught below and leaves nodeId null, so
                        // neither box changes.
                        nodeId = new NodeId(text);
                    }
                }
                catch (ServiceResultException)
                {
                    // Could not parse node
                }

                if (nodeId != null)
                {
                    if (string.IsNullOrEmpty(NamespaceTextBox.Text) == true)
                    {
                        NamespaceTextBox.Text = $"ns={nodeId.NamespaceIndex.ToString(CultureInfo.InvariantCulture)}";
                    }

                    // This only matches when the box already held a bare number. A box filled just
                    // above starts with "ns=" and is skipped.
                    if (uint.TryParse(NamespaceTextBox.Text, out _))
                    {
                        // Probably just the index. So add ns=
                        NamespaceTextBox.Text = $"ns={NamespaceTextBox.Text}";
                    }

                    // The identifier box is rewritten in the prefixed form that OpcUaHelper
                    // produces from the parsed node id.
                    IdentifierTextBox.Text = OpcUaHelper.ToPrefixedIdentifier(nodeId);
                }
            }
        });
    }

    private void OnEventFilterGridSelectionChanged(object sender, GridSelectionChangedEventArgs args)
    {
        this.TryRun(() =>
        {
            // Delete is enabled only while at least one filter row is selected.
            DeleteEventFilterButton.IsEnabled = EventFilterGrid.SelectedItems.Cast<object>().Any();
        });
    }

    /// <summary>
    /// The form is first copied into InnerElement without validation. The fetch may then prompt for
    /// a connection but shows no generic failure message. Any false result from the fetch,
    /// including an empty identifier or a node that could not be read, leads to the connection
    /// error below.
    /// </summary>
    private async void OnAddEventFilterButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunAsync(async () =>
        {
            FormToInnerElement(false);

            var connected = await FetchInnerElementAsync(true, false).ConfigureAwait(true);

            if (!connected)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_CouldNotConnectToServer_"));
                return;
            }

            // The fetch just above set this flag, so it reflects the node now entered in the form.
            if (!_eventsEnabled)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_EventsCanOnlyBeDefinedForObjectNodes_"));
                return;
            }

            // Open select dialog
            var dialog = (SelectOpcUaEventTypeDialog)Connection.CreateDialogFromClientConnection(typeof(SelectOpcUaEventTypeDialog));

            if (dialog != null)
            {
                dialog.Owner = this;

                var result = dialog.ShowDialog();

                // A cancelled selection adds nothing. An event type whose namespace URI and
                // identifier already appear in the list, compared case-insensitively, is also
                // skipped.
                if (result == true && !InnerElement.Events.Any(i =>
                        i.NamespaceUri.Equals(dialog.NamespaceUri, StringComparison.OrdinalIgnoreCase) &&
                        i.Identifier.Equals(dialog.Identifier, StringComparison.OrdinalIgnoreCase)))
                {
                    var trigger = new OpcUaListElementSubscriptionItemEventInfo()
                    {
                        NamespaceUri = dialog.NamespaceUri,
                        Identifier = dialog.Identifier,
                        Name = dialog.Name
                    };

                    InnerElement.Events.Add(trigger);

                    // Count - 1 selects the last row, which is the entry just added.
                    EventFilterGrid.SelectedIndex = InnerElement.Events.Count - 1;

                    EventFilterGrid.Focus();
                }
            }
        }).ConfigureAwait(false);
    }

    private void OnDeleteEventFilterButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // The selection is copied to an array first, so the loop does not enumerate
            // SelectedItems while removing rows changes that selection.
            var selectedItems = EventFilterGrid.SelectedItems.Cast<OpcUaListElementSubscriptionItemEventInfo>().ToArray();

            foreach (var item in selectedItems)
            {
                InnerElement.Events.Remove(item);

                EventFilterGrid.SelectedIndex = 0;

                EventFilterGrid.Focus();
            }
        });
    }

    private async void OnFetchNodeButtonClick(object sender, RoutedEventArgs args)
    {
        await this.TryRunAsync(async () =>
        {
            // FormToInnerElement runs first so that the script checks inside the fetch see the
            // current box contents. This manual fetch allows both the connection prompt and the
            // failure message.
            FormToInnerElement(false);
            await FetchInnerElementAsync(true, true).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    private async void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        await this.TryRunAsync(async () =>
        {
            // A connected dialog refreshes the node before saving. A ServiceResultException from
            // the read shows the server's message and keeps the dialog open.
            if (Connection?.Client?.IsConnected == true)
            {
                try
                {
                    await FetchInnerElementAsync(false, false).ConfigureAwait(true);
                }
                catch (ServiceResultException exception)
                {
                    MessageBoxHelper.ShowError(this, $"Could not read node. Server returned: {exception.Message}.");

                    return;
                }
            }

            // Validation errors keep the dialog open. Warnings are shown but still let
            // DialogResult become true.
            if (!FormToInnerElement())
            {
                return;
            }

            DialogResult = true;
        }).ConfigureAwait(false);
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            DialogResult = false;
        });
    }

    /// <summary>
    /// Returns true only when a node was read and copied into InnerElement and the form. It returns
    /// false for an empty identifier, for a client still disconnected after the optional connect
    /// attempt, or for a read that returned null. askUser goes to the connect helper and controls
    /// the empty-identifier message; showUser controls the final failure message.
    /// </summary>
    private async Task<bool> FetchInnerElementAsync(bool askUser, bool showUser)
    {
        if (Connection == null)
        {
            throw new NullReferenceException(
                ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_InternalError_OPCUAConnectionIsNull_"));
        }

        if (Connection.Client?.IsConnected != true)
        {
            // The connection may still be down after this call. The IsConnected check below
            // decides whether a read is attempted.
            await OpcUaHelper.ConnectFromDialogAsync(this, Connection, askUser, false).ConfigureAwait(true);
        }

        _eventsEnabled = false;

        // Script text is evaluated first; otherwise a leading "ns=" is stripped. Example: "ns=2"
        // gives "2", while a URI passes through unchanged to ReadNode.
        var namespaceUri = ScriptHelper.ContainsCode(NamespaceTextBox.Text) ? 
            ScriptHelper.EvalText(NamespaceTextBox.Text, null, true, false, false) : 
            NamespaceTextBox.Text.TrimStart("ns=", StringComparison.InvariantCultureIgnoreCase);

        var identifier = ScriptHelper.ContainsCode(IdentifierTextBox.Text) ? 
            ScriptHelper.EvalText(IdentifierTextBox.Text, null, true, false, false) : 
            IdentifierTextBox.Text;

        if (string.IsNullOrWhiteSpace(identifier))
        {
            if (askUser)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_IdentifierMustNotBeEmpty_"));
            }

            return false;
        }

        if (Connection?.Client != null && Connection.Client.IsConnected)
        {
            var node = Connection?.Client.ReadNode(namespaceUri, identifier);

            if (node != null)
            {
                InnerElement.Title = TitleTextBox.Text;
                InnerElement.NodeClass = node.NodeClass;
                InnerElement.NodeId = node.NodeId;
                InnerElement.NodeIdentifierType = node.NodeId.IdType;

                // Identifiers and namespaces stored as script are kept, so only literal values are
                // replaced by the values the server returned.
                if (!ScriptHelper.ContainsCode(InnerElement.NodeIdentifier))
                {
                    InnerElement.NodeIdentifier = OpcUaHelper.ToIdentifierString(node.NodeId);
                }

                if (!ScriptHelper.ContainsCode(InnerElement.NamespaceUri))
                {
                    // The namespace is stored as the URI from the client's table when one is
                    // found, otherwise as the index digits, such as "2".
                    InnerElement.NamespaceUri =
                        Connection?.Client?.GetNamespaceFromIndex(node.NodeId.NamespaceIndex) ??
                        node.NodeId.NamespaceIndex.ToString(CultureInfo.InvariantCulture);
                }

                // Path
                if (Connection?.Client?.ClientSession != null)
                {
                    // Builds the path by browsing inverse references upward and prefixing the
                    // first parent's browse name at each step. It stops when no parent is returned
                    // or when the results include the Objects, Views or Root folder. Example:
                    // "Temp" under "Boiler" under Objects gives "Boiler/Temp".
                    var pathName = node.BrowseName.Name;
                    var browser = new Browser(Connection.Client.ClientSession) { BrowseDirection = BrowseDirection.Inverse, };
                    var results = browser.Browse(node.NodeId);

                    while (results.Any() &&
                           !results.Any(r =>
                               r.NodeId.Equals(ObjectIds.ObjectsFolder) ||
                               r.NodeId.Equals(ObjectIds.ViewsFolder) ||
                               r.NodeId.Equals(ObjectIds.RootFolder)))
                    {
                        var referenceDescription = results.First();
                        pathName = referenceDescription.BrowseName.Name + "/" + pathName;

                        results = browser.Browse(OpcUaHelper.ConvertExpandedNodeIdToNodeId(referenceDescription.NodeId,
                            Connection?.Client?.ClientSession?.NamespaceUris));
                    }

                    InnerElement.Path = pathName;
                }
                else
                {
                    // Without a session no browse is possible, so the path shows "-".
                    InnerElement.Path = "-";
                }

                //-------------------------------
                // Special settings by node class
                //-------------------------------
                if (node is ObjectNode objECtNode)
                {
                    // Events are enabled when the EventNotifier has the subscribe bit set; otherwise
                    // they stay off, and the add-event button then shows an error.
                    _eventsEnabled = (objECtNode.EventNotifier & EventNotifiers.SubscribeToEvents) != 0;
                }

                // Only variables supply a data type and value rank. For other node classes
                // InnerElement keeps its earlier values, and the form hides those fields.
                if (node is VariableNode varNode)
                {
                    InnerElement.DataType =
                        OpcUaHelper.ConvertDataTypeToColumnDataType(Connection?.Client, varNode.DataType);
                    InnerElement.ValueRank = varNode.ValueRank;
                }

                // Refreshes the boxes so they show the values the server resolved.
                InnerElementToForm();

                return true;
            }
        }

        // Inform the user, that the reading went wrong
        if (showUser)
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_NodeCouldNotBeFetched_"));
        }

        return false;
    }

    /// <summary>
    /// Copies the form into InnerElement and derives LastNodeId. A literal identifier goes through
    /// NodeId.Parse to get its stored string and type; script text is stored unchanged. With
    /// validate false, as before a fetch, no messages are shown and the result is always true.
    /// </summary>
    private bool FormToInnerElement(bool validate = true)
    {
        InnerElement.Title = TitleTextBox.Text;

        var namespaceUri = NamespaceTextBox.Text.Trim();
        var identifier = IdentifierTextBox.Text.Trim();
        var namespaceIndex = string.Empty;

        if (ScriptHelper.ContainsCode(identifier))
        {
            InnerElement.NodeIdentifier = identifier;
        }
        else
        {
            var nodeId = NodeId.Parse(identifier);
            InnerElement.NodeIdentifier = OpcUaHelper.ToIdentifierString(nodeId);
            InnerElement.NodeIdentifierType = nodeId.IdType;
        }

        namespaceIndex = string.Empty;

        if (ScriptHelper.ContainsCode(namespaceUri))
        {
            InnerElement.NamespaceUri = namespaceUri;
        }
        else
        {
            // Example: "ns=2" is stored as "2" and yields index "2". A URI is looked up in the
            // session's namespace table.
            InnerElement.NamespaceUri = namespaceUri.TrimStart("ns=", StringComparison.InvariantCultureIgnoreCase);

            if (ushort.TryParse(InnerElement.NamespaceUri, out var parsedNamespaceIndex))
            {
                namespaceIndex = parsedNamespaceIndex.ToString(CultureInfo.InvariantCulture);
            }
            else if (!string.IsNullOrEmpty(InnerElement.NamespaceUri))
            {
                // Convert namespace uri via connection
                var index = OpcUaHelper.ConvertNamespaceUriToNamespaceIndex(InnerElement.NamespaceUri, Connection?.Client?.ClientSession?.NamespaceUris);
                // A lookup result of -1 is written as "??", which then appears in LastNodeId, for
                // example "ns=??;" followed by the prefixed identifier.
                namespaceIndex = index != -1 ? index.ToString(CultureInfo.InvariantCulture) : "??";
            }
        }

        if (!string.IsNullOrEmpty(namespaceIndex) && !namespaceIndex.Equals("0", StringComparison.InvariantCulture))
        {
            // For a non-zero namespace, an existing LastNodeId is kept; only an empty or "unknown"
            // value is rebuilt. For namespace 0 or an empty index, the branch below rewrites it on
            // every call unless the identifier is script.
            if (string.IsNullOrEmpty(InnerElement.LastNodeId) || InnerElement.LastNodeId.Equals("unknown", StringComparison.InvariantCultureIgnoreCase))
            {
                InnerElement.LastNodeId = $"ns={namespaceIndex};{OpcUaHelper.NodeIdTypeToStringPrefix(InnerElement.NodeIdentifierType)}{InnerElement.NodeIdentifier}";
            }
        }
        else
        {
            if (!ScriptHelper.ContainsCode(InnerElement.NodeIdentifier))
            {
                InnerElement.LastNodeId =
                    OpcUaHelper.NodeIdTypeToStringPrefix(InnerElement.NodeIdentifierType) + InnerElement.NodeIdentifier;
            }
        }

        // Errors are listed in one message and return false. Warnings are listed in a warning box
        // and still return true.
        if (validate)
        {
            var vr = new ValidationResultCollection();

            InnerElement.Validate(vr);

            if (vr.Errors.Count > 0)
            {
                var errorMessage = new StringBuilder();

                errorMessage.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                errorMessage.AppendLine();

                foreach (var e in vr.Errors)
                {
                    errorMessage.AppendLine(e.Message);
                }

                MessageBoxHelper.ShowError(this, errorMessage.ToString());

                return false;
            }

            if (vr.Warnings.Count > 0)
            {
                var warningMessage = new StringBuilder();

                warningMessage.AppendLine(ResourcesHelper.GetValue("EditOpcUASubscriptionDataItemDialog_TheFollowingWarningsAreDetected_"));
                warningMessage.AppendLine();

                foreach (var w in vr.Warnings)
                {
                    warningMessage.AppendLine(w.Message);
                }

                MessageBoxHelper.ShowWarning(this, warningMessage.ToString());
            }
        }

        return true;
    }

    /// <summary>
    /// Fills the boxes from InnerElement. A numeric namespace such as "2" is shown as "ns=2"; URIs
    /// and script are shown as stored. A ValueRank of -1 is shown as the localized scalar text. The
    /// event grids are visible only for object nodes.
    /// </summary>
    private void InnerElementToForm()
    {
        // Identifier
        if (ScriptHelper.ContainsCode(InnerElement.NodeIdentifier))
        {
            IdentifierTextBox.Text = InnerElement.NodeIdentifier;
        }
        else if (!string.IsNullOrEmpty(InnerElement.NodeIdentifier))
        {
            var prefix = OpcUaHelper.NodeIdTypeToStringPrefix(InnerElement.NodeIdentifierType);
            prefix += InnerElement.NodeIdentifier;

            IdentifierTextBox.Text = prefix;
        }
        else
        {
            IdentifierTextBox.Text = string.Empty;
        }

        // Namespace
        if (ScriptHelper.ContainsCode(InnerElement.NamespaceUri))
        {
            NamespaceTextBox.Text = InnerElement.NamespaceUri;
        }
        else
        {
            if (!string.IsNullOrEmpty(InnerElement.NamespaceUri) &&
                ushort.TryParse(InnerElement.NamespaceUri, out _))
            {
                NamespaceTextBox.Text = $"ns={InnerElement.NamespaceUri}";
            }
            else
            {
                NamespaceTextBox.Text = InnerElement.NamespaceUri;
            }
        }

        TitleTextBox.Text = InnerElement.Title;
        NodeClassTextBox.Text = InnerElement.NodeClass.ToString();
        PathNameTextBox.Text = InnerElement.Path;

        if (InnerElement.NodeClass == NodeClass.Variable)
        {
            DataTypeStackPanel.Visibility = Visibility.Visible;
            DataTypeTextBox.Text = InnerElement.DataType.ToString();

            ValueRankStackPanel.Visibility = Visibility.Visible;
            ValueRankTextBox.Text = InnerElement.ValueRank == -1 ? 
                ResourcesHelper.GetValue("EditOpcUaSubscriptionDataItemDialog_Scalar") 
                : 
                InnerElement.ValueRank.ToString();
        }
        else
        {
            DataTypeStackPanel.Visibility = Visibility.Collapsed;
            ValueRankStackPanel.Visibility = Visibility.Collapsed;
        }

        // The grid is bound to InnerElement.Events itself, so the add and delete handlers change
        // the element's list directly.
        EventFilterGrid.ItemsSource = InnerElement.Events;

        EventGrid.Visibility = InnerElement.NodeClass == NodeClass.Object ? Visibility.Visible : Visibility.Collapsed;
        EventFilterGrid.Visibility = InnerElement.NodeClass == NodeClass.Object ? Visibility.Visible : Visibility.Collapsed;
    }
}
