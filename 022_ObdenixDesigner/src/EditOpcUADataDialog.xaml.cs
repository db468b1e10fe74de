/*
 * Edits one OPC UA list data source: its name, server endpoint, authentication and certificates,
 * message type, communication type (subscription or variables), the node items it reads, and a
 * live listener preview of incoming values. All editing happens on working copies. In edit mode
 * the element and its connection are cloned, and only OnOkButtonClick copies the results back onto
 * Element, so cancelling leaves the caller's object unchanged. OnLoaded fills the combo boxes,
 * builds the info helper over the working copies and pushes their state into the controls. The
 * FormTo methods read the controls back and validate before any connect, listen or commit. Most
 * settings that affect the server session first disconnect or stop the listener and clear the
 * browse cache, so later browsing and previews use the new settings.
 */
namespace Obdenix.Designer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using Common.Exceptions;
    using Controls;
    using Core;
    using Core.DataClients.OPCUA;
    using Obdenix.Common.Helpers;
    using Obdenix.Localization;
    using ConnectionManager;
    using DataModels;
    using DataModels.ConnectionManager;
    using Helpers;
    using Helpers.ElementInfoHelpers;
    using Opc.Ua;
    using Syncfusion.UI.Xaml.Grid;

    public partial class EditOpcUaDataDialog : ObdenixWindow, ISharedConnectionDialog
    {
        /// <summary>
        /// Read from the main window's view model in OnLoaded and passed to every certificate
        /// helper call that looks up or adds trusted server certificates.
        /// </summary>
        private string _tempPackageFolderPath;
        /// <summary>
        /// Working copy of the element. Form edits land here and reach Element only through the
        /// field-by-field copy in OnOkButtonClick.
        /// </summary>
        private readonly OpcUaListElementInfo _innerElement;
        /// <summary>
        /// Working connection. In edit mode it is a clone of the cloned element's connection, so
        /// changes to it do not touch _innerElement.Connection; OK assigns it to Element.Connection
        /// directly.
        /// </summary>
        private OpcUaConnectionInfo _innerConnection;
        /// <summary>
        /// Created in OnLoaded, so it is null during construction; the InnerConnection setter
        /// checks for that. It owns the preview data table and is disposed in OnClosed.
        /// </summary>
        private OpcUaListElementInfoHelper _elementInfoHelper;
        private bool _listenerEnabled;
        private bool _connected;
        /// <summary>
        /// True only while LoadConnection writes the server text box, so OnServerTextBoxTextChanged
        /// does not wipe the endpoint that is being loaded.
        /// </summary>
        private bool _innerChange;
        /// <summary>
        /// Browsed tree nodes handed to the node selection dialog, so a second browse can reuse
        /// earlier results. It is cleared whenever server, endpoint, credentials or communication
        /// type change, so the next browse starts fresh.
        /// </summary>
        private readonly ObservableCollection<TreeViewObjectNode> _browserCache; 

        /// <summary>
        /// Opens the dialog in create mode.
        /// </summary>
        internal EditOpcUaDataDialog() : this(null)
        {
        }

        /// <summary>
        /// A null element means create mode: Element and the working copy are two separate new
        /// objects, each with default communication information, plus a fresh connection. In that
        /// case the InnerConnection setter only stores the value, because the helper does not exist
        /// yet. A non-null element means edit mode and works on clones.
        /// </summary>
        internal EditOpcUaDataDialog(OpcUaListElementInfo element)
        {
            this.InitializeComponent();
            this._innerChange = false;

            if (element == null)
            {
                this.Editing = false;
                this.Element = new OpcUaListElementInfo();
                this.Element.CreateDefaultCommunicationInformation();

                this._innerElement = new OpcUaListElementInfo();
                this._innerElement.CreateDefaultCommunicationInformation();

                this.InnerConnection = new OpcUaConnectionInfo();
            }
            else
            {
                this.Editing = true;
                this.Element = element;

                this._innerElement = (OpcUaListElementInfo)this.Element.Clone();
                this._innerConnection = (OpcUaConnectionInfo)this._innerElement.Connection.Clone();

                // Only edit mode replaces the window title with the localized edit caption. Create
                // mode keeps the default title.
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, Window.TitleProperty), "EditOpcUADataDialog_EditOPCUAData");
            }

            // The indicator looks at the working copy, so it reflects the element being edited
            // rather than the caller's object.
            this.TriggeringFlowsIndicator.SetElement(this._innerElement);

            this._browserCache = new ObservableCollection<TreeViewObjectNode>();

            // Setting Connected to false also sets ListenerEnabled to false through its setter, so
            // both button captions come from resources before the window shows.
            this.Connected = false;
            this.ListenerEnabled = false;
        }

        internal bool Editing { get; }

        /// <summary>
        /// Tracks whether the preview listener runs. The setter swaps the listener button caption
        /// between the disable and enable texts, so the flag and the caption never disagree.
        /// </summary>
        internal bool ListenerEnabled
        {
            get => this._listenerEnabled;
            set
            {
                this._listenerEnabled = value;
                if (this._listenerEnabled)
                {
                    this.ListenerButton.Content = ResourcesHelper.GetValue("_General_DisableListener");
                }
                else
                {
                    this.ListenerButton.Content = ResourcesHelper.GetValue("_General_EnableListener");
                }
            }
        }

        /// <summary>
        /// When this is set to false, ListenerEnabled is forced to false as well, so the listener
        /// button never offers Disable while the connection button offers Connect.
        /// </summary>
        internal bool Connected
        {
            get => this._connected;
            set
            {
                this._connected = value;
                if (this._connected)
                {
                    this.ConnectButton.Content = ResourcesHelper.GetValue("_General_Disconnect");
                }
                else
                {
                    this.ListenerEnabled = false;
                    this.ConnectButton.Content = ResourcesHelper.GetValue("_General_Connect");
                }
            }
        }

        /// <summary>
        /// The object returned to the caller. In create mode its Name is set in OnOkButtonClick;
        /// the remaining fields are copied from the working copy when OK is accepted.
        /// </summary>
        internal OpcUaListElementInfo Element { get; private set; }

        /// <summary>
        /// The setter casts to OpcUaConnectionInfo, so any other connection type throws
        /// InvalidCastException; null passes through. Once the helper exists, the new connection is
        /// forwarded to it so previews use the same object.
        /// </summary>
        public ConnectionInfo InnerConnection
        {
            get => this._innerConnection;
            set
            {
                this._innerConnection = (OpcUaConnectionInfo)value;

                if (this._elementInfoHelper != null)
                {
                    this._elementInfoHelper.InnerConnection = this._innerConnection;
                }
            }
        }

        /// <summary>
        /// The order here matters. The combo boxes are filled before InnerElementToForm selects
        /// values, because a SelectedItem missing from Items would not select anything. The helper
        /// is created before the form is loaded, because the selection handlers that setting values
        /// can raise call LoadListenerColumns, which uses the helper.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            this._tempPackageFolderPath = MainWindow.Current.ViewModel.TempPackageFolderPath;
            // The name cannot be changed when editing. OK checks name validity and uniqueness only
            // for new elements.
            if (this.Editing)
            {
                this.NameTextBox.IsEnabled = false;
            }
            else
            {
                this.NameTextBox.Focus();
            }

            // The names are parsed back into boxed enum values, so SelectedItem equals the enum
            // values assigned later. For example, SelectedItem = OpcUaAuthenticationType.Anonymous
            // matches through Equals.
            var authenticationValues = Enum.GetNames(typeof(OpcUaAuthenticationType));
            foreach (var value in authenticationValues)
            {
                this.AuthenticationComboBox.Items.Add(Enum.Parse(typeof(OpcUaAuthenticationType), value));
            }

            var messageValues = Enum.GetNames(typeof(OpcUaMessageType));
            foreach (var value in messageValues)
            {
                this.MessageTypeComboBox.Items.Add(Enum.Parse(typeof(OpcUaMessageType), value));
            }

            var communicationValues = Enum.GetNames(typeof(OpcUaCommunicationType));
            foreach (var value in communicationValues)
            {
                // The Methods communication type is left out of the choices; every other value of
                // the enum is offered.
                if (!value.Equals("Methods", StringComparison.InvariantCulture))
                {
                    this.CommunicationTypeComboBox.Items.Add(Enum.Parse(typeof(OpcUaCommunicationType), value));
                }
            }

            this._elementInfoHelper = new OpcUaListElementInfoHelper(this._innerElement, this._innerConnection);

            this.ListenerGrid.InfoHelper = this._elementInfoHelper;
            this.InnerElementToForm();
            this.LoadConnection();
            this.LoadMessageTypeUi();

            // In edit mode the stored items are written back as rows of the helper's last preview
            // table, so the grid shows saved values before any listening. Each item whose Value is
            // a DataElementInfoCollection fills one row by position, and null values are replaced
            // by the default for that entry's type. For example, values (5, null, "a") with an int
            // second entry give the row (5, int default, "a"). Any other item adds an empty row.
            if (this.Editing)
            {
                var dataTable = this.ListenerGrid.InfoHelper?.LastPreviewData?.DataTable;
                if (dataTable != null && dataTable.Columns.Count > 0)
                {
                    dataTable.Rows.Clear();
                    foreach (var item in this._innerElement.Items)
                    {
                        var newRow = dataTable.NewRow();
                        if (item.Value is DataElementInfoCollection elementInfos)
                        {
                            object[] values = new object[newRow.ItemArray.Length];
                            // The loop is driven by the row's column count, so the collection
                            // needs at least that many entries; elementInfos[i] is read for every
                            // column.
                            for (int i = 0; i < newRow.ItemArray.Length; i++)
                            {
                                values[i] = elementInfos[i].Value ?? elementInfos[i].Type.GetObdenixDefaultValue();
                            }

                            newRow.ItemArray = values;
                        }

                        dataTable.Rows.Add(newRow);
                    }
                }
            }
        });

        /// <summary>
        /// Closes the client connection of the working copy and then disposes the helper. Errors
        /// are routed through TryRunAsync, because an async void handler would otherwise let them
        /// escape.
        /// </summary>
        private async void OnClosed(object sender, EventArgs e) => await this
            .TryRunAsync(async () =>
            {
                if (this._innerConnection != null)
                {
                    await this._innerConnection.DisposeClientConnectionAsync().ConfigureAwait(false);
                }

                this._elementInfoHelper?.Dispose();
            }).ConfigureAwait(false);

        /// <summary>
        /// Picks the user-token certificate from the personal store, preselecting the current token
        /// certificate by thumbprint. The choice goes only into the button's Tag;
        /// AuthenticationToInnerConnection copies it into the token later, and
        /// UpdateCertificateButtons uses the Tag for the caption.
        /// </summary>
        private void OnCertificateButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            var userToken = this._innerConnection?.UserToken;

            var dlg = new ManageX509CertificatesDialog(
                CertificateType.OPCUA,
                new List<System.Security.Cryptography.X509Certificates.StoreName> { System.Security.Cryptography.X509Certificates.StoreName.My },
                new Tuple<string, System.Security.Cryptography.X509Certificates.StoreName>(userToken.Certificate?.Thumbprint, System.Security.Cryptography.X509Certificates.StoreName.My),
                false,
                true)
            {
                Owner = this
            };
            if (dlg.ShowDialog() == true)
            {
                this.LoadCertificateButton.Tag = dlg.Certificate;
            }

            this.UpdateCertificateButtons();
        });

        /// <summary>
        /// Unlike the user certificate, the chosen client certificate goes straight onto the
        /// connection's application instance. The instance must exist, or the internal-error
        /// message is thrown.
        /// </summary>
        private void OnClientCertificateButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            var applicationInstance = this._innerConnection?.ApplicationInstance;
            if (applicationInstance == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EditOpcUADataDialog_InternalError_TheApplicationInstanceOfTheInnerConnectionMust"));
            }

            var dlg = new ManageX509CertificatesDialog(
                CertificateType.OPCUA,
                new List<System.Security.Cryptography.X509Certificates.StoreName> { System.Security.Cryptography.X509Certificates.StoreName.My },
                new Tuple<string, System.Security.Cryptography.X509Certificates.StoreName>(applicationInstance.ClientCertificate?.Thumbprint, System.Security.Cryptography.X509Certificates.StoreName.My),
                true,
                true)
            {
                Owner = this
            };
            if (dlg.ShowDialog() == true)
            {
                applicationInstance.ClientCertificate = dlg.Certificate;
            }

            this.UpdateCertificateButtons();
        });

        /// <summary>
        /// Opens the certificate manager over the Root and TrustedPeople stores with nothing
        /// preselected, for viewing and managing trusted server certificates. The dialog result is
        /// not used.
        /// </summary>
        private void OnServerCertificateButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            var dlg = new ManageX509CertificatesDialog(
                CertificateType.OPCUA,
                new List<System.Security.Cryptography.X509Certificates.StoreName> { System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople },
                null,
                false,
                false)
            {
                Owner = this
            };
            dlg.ShowDialog();
        });

        /// <summary>
        /// Disconnects first, because an open session keeps the identity it was opened with. Then
        /// only the panels for the chosen authentication are shown, the token type is stored and
        /// the browse cache is cleared, so browsing happens under the new identity.
        /// </summary>
        private async void OnAuthenticationComboBoxSelectionChanged(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                await this.DisconnectAsync().ConfigureAwait(true);
                var value = this.AuthenticationComboBox.SelectedItem;
                if (value is OpcUaAuthenticationType authenticationType)
                {
                    switch (authenticationType)
                    {
                        case OpcUaAuthenticationType.Anonymous:
                            this.CertificateStackPanel.Visibility = Visibility.Collapsed;
                            this.UsernameStackPanel.Visibility = Visibility.Collapsed;
                            this.PasswordStackPanel.Visibility = Visibility.Collapsed;
                            break;

                        case OpcUaAuthenticationType.UserName:
                            this.CertificateStackPanel.Visibility = Visibility.Collapsed;
                            this.UsernameStackPanel.Visibility = Visibility.Visible;
                            this.PasswordStackPanel.Visibility = Visibility.Visible;
                            break;

                        case OpcUaAuthenticationType.Certificate:
                            this.CertificateStackPanel.Visibility = Visibility.Visible;
                            this.UsernameStackPanel.Visibility = Visibility.Collapsed;
                            this.PasswordStackPanel.Visibility = Visibility.Collapsed;
                            break;
                    }
                }

                // SelectedItem is cast directly here, whereas the switch above uses a pattern
                // match.
                this._innerConnection.UserToken.Type = (OpcUaAuthenticationType)this.AuthenticationComboBox.SelectedItem;
                this.ResetBrowseCache();
            }).ConfigureAwait(false);

        /// <summary>
        /// Acts only when the selection is an EndpointBinding. A real description becomes the
        /// connection's endpoint, and its server certificate, if any, is offered for trust. A
        /// binding without a description clears the endpoint.
        /// </summary>
        private async void OnEndpointsComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                var item = this.EndpointsComboBox.SelectedItem;
                if (item is EndpointBinding endpointBinding)
                {
                    await this.DisconnectAsync().ConfigureAwait(true);

                    if (endpointBinding.EndpointDescription != null)
                    {
                        this._innerConnection.Endpoint = new OpcUaListElementEndpointInfo(endpointBinding.EndpointDescription);
                        this.TrustServerCertificate(endpointBinding.EndpointDescription.ServerCertificate != null
                            ? new Core.X509Certificates.DirectoryX509Certificate2(endpointBinding.EndpointDescription.ServerCertificate)
                            : null);
                    }
                    else
                    {
                        this._innerConnection.Endpoint = null;
                    }
                }

                this.ResetBrowseCache();
            }).ConfigureAwait(false);

        private async void OnRefreshEndpointsButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () => { await this.GetEndpointsAsync().ConfigureAwait(false); }).ConfigureAwait(false);

        /// <summary>
        /// Every edit of the server text drops the session. Unless LoadConnection is writing the
        /// text, the stored endpoint is cleared and the endpoint list disabled, so endpoints must
        /// be refreshed for the new address before one can be chosen.
        /// </summary>
        private async void OnServerTextBoxTextChanged(object sender, TextChangedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                await this.DisconnectAsync().ConfigureAwait(true);

                if (!this._innerChange)
                {
                    this._innerConnection.Endpoint = null;
                    this.EndpointsComboBox.SelectedItem = null;
                    this.EndpointsComboBox.IsEnabled = false;
                }
            }).ConfigureAwait(false);

        /// <summary>
        /// Toggles the connection according to the Connected flag.
        /// </summary>
        private async void OnConnectButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                if (!this.Connected)
                {
                    await this.ConnectAsync().ConfigureAwait(false);
                }
                else
                {
                    await this.DisconnectAsync().ConfigureAwait(false);
                }
            }).ConfigureAwait(false);

        /// <summary>
        /// Switching to any type other than Variables is refused while flows use this element as a
        /// trigger or step. The flow names are joined for the message, for example "FlowA, FlowB",
        /// and the selection goes back to the stored type.
        /// </summary>
        private async void OnCommunicationTypeComboBoxSelectionChanged(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                var communicationType = (OpcUaCommunicationType)this.CommunicationTypeComboBox.SelectedItem;
                var communicationInfo = this._innerElement.CommunicationInformation;
                if (communicationInfo != null && communicationType != communicationInfo.CommunicationType && communicationType != OpcUaCommunicationType.Variables)
                {
                    var consumingFlows = this.GetConsumingFlows();
                    if (consumingFlows.Count > 0)
                    {
                        var flowNames = string.Join(", ", consumingFlows.Select(f => f.Name));
                        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditOpcUADataDialog_DataSourceIsUsedInFlowsCannotSwitchCommunicationType", flowNames));
                        this.CommunicationTypeComboBox.SelectedItem = communicationInfo.CommunicationType;
                        return;
                    }
                }

                // The listener is stopped before the communication info is replaced, because the
                // columns it fills are rebuilt below.
                await this.DisableListenerAsync().ConfigureAwait(true);

                // A new info object is built only when the type really changes; the existing item
                // collection is carried over to it.
                if (communicationInfo == null || communicationType != communicationInfo.CommunicationType)
                {
                    communicationInfo = OpcUaListElementCommunicationInfoFactory.CreateFromCommunicationType(communicationType);

                    var itemCollection = this._innerElement?.CommunicationInformation?.ItemCollection;
                    if (itemCollection != null)
                    {
                        communicationInfo.ItemCollection = itemCollection;
                    }

                    // Variables mode may reject items the previous type allowed, which the
                    // confirmation text describes as subscriptions of object nodes. The user
                    // either agrees to clean them out or the selection reverts and nothing
                    // changes.
                    var variablesStuff = communicationInfo as OpcUaListElementVariablesInfo;
                    if (variablesStuff != null && !variablesStuff.VerifyItemCollection())
                    {
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditOpcUADataDialog_WhenChangingTheCommunicationType_AllSubscriptionsOfObjectNod")))
                        {
                            variablesStuff.CleanItemCollection();
                        }
                        else
                        {
                            this.CommunicationTypeComboBox.SelectedItem = this._innerElement.CommunicationInformation.CommunicationType;
                            return;
                        }
                    }
                }

                // Only after every check passes is the new info stored, and the columns, panels
                // and browse cache are refreshed to match it.
                this._innerElement.CommunicationInformation = communicationInfo;
                this.LoadListenerColumns();
                this.LoadCommunicationTypeUi();
                this.ResetBrowseCache();
            }).ConfigureAwait(false);

        /// <summary>
        /// The settings dialog edits the subscription info object in place. No dialog opens for
        /// variables-mode info.
        /// </summary>
        private async void OnEditSubscriptionSettingsButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                await this.DisableListenerAsync().ConfigureAwait(true);

                if (this._innerElement.CommunicationInformation is OpcUaListElementSubscriptionInfo settings)
                {
                    var dlg = new EditOpcUASubscriptionSettingsDialog(settings)
                    {
                        Owner = this
                    };
                    dlg.ShowDialog();
                }
            }).ConfigureAwait(false);

        /// <summary>
        /// The message type changes the preview shape, so the listener is stopped, the queue-size
        /// panel updated and the columns rebuilt.
        /// </summary>
        private async void OnMessageTypeComboBoxSelectionChanged(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                await this.DisableListenerAsync().ConfigureAwait(true);

                this._innerElement.MessageType = (OpcUaMessageType)this.MessageTypeComboBox.SelectedItem;
                this.LoadMessageTypeUi();
                this.LoadListenerColumns();
            }).ConfigureAwait(false);

        private async void OnAddSubscriptionBrowseButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () => { await this.AddNodesUsingBrowseDialogAsync().ConfigureAwait(false); }).ConfigureAwait(false);

        private async void OnAddSubscriptionManuallyButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async() => { await this.AddNodesManuallyAsync().ConfigureAwait(true); }).ConfigureAwait(false);

        /// <summary>
        /// Edits the double-clicked item. The new title must be unchanged or not already used by
        /// another item. For example, with items "Temp" and "Pressure", renaming "Pressure" to
        /// "Temp" fails because ContainsTitle finds "Temp", while keeping "Pressure" passes the
        /// first test.
        /// </summary>
        private async void OnSubscriptionsGridMouseDoubleClick(object sender, MouseEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                await this.DisableListenerAsync().ConfigureAwait(true);

                if (sender is SfDataGrid grid && grid.SelectedItem is OpcUaListElementCommunicationItemInfo item)
                {
                    var dlg = new EditOpcUaSubscriptionDataItemDialog(item, this._innerConnection)
                    {
                        Owner = this
                    };
                    if (dlg?.ShowDialog() == true)
                    {
                        while (true)
                        {
                            // The current title is normalized through ReplaceColumnName before the
                            // comparison, so both sides are compared in column-name form.
                            item.Title = DataSourceHelper.ReplaceColumnName(item.Title);
                            if (item.Title.Equals(dlg.InnerElement.Title, StringComparison.InvariantCulture)
                                || !this._innerElement.CommunicationInformation.ContainsTitle(dlg.InnerElement.Title))
                            {
                                item.Update(dlg.InnerElement);
                                break;
                            }
                            else
                            {
                                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUADataDialog_TitleMustBeUnique_"));
                                // After a clash the dialog reopens seeded with the rejected edit.
                                // OK loops back to check again, and cancel leaves the item as it
                                // was.
                                dlg = new EditOpcUaSubscriptionDataItemDialog(dlg.InnerElement, this._innerConnection)
                                {
                                    Owner = this
                                };
                                if (dlg?.ShowDialog() == true)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // Columns are rebuilt even when nothing was edited, because titles feed the column
                // set.
                this.LoadListenerColumns();
            }).ConfigureAwait(false);

        /// <summary>
        /// Removes the item carried in the button's CommandParameter and rebuilds the columns from
        /// the smaller set.
        /// </summary>
        private void OnDeleteSubscriptionButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            if (sender is Button btn && btn.CommandParameter is OpcUaListElementCommunicationItemInfo item)
            {
                this._innerElement.CommunicationInformation.ItemCollection.Remove(item);
            }

            this.LoadListenerColumns();
        });

        /// <summary>
        /// The grid has already removed the record, so only the columns are rebuilt.
        /// </summary>
        private void OnSubscriptionItemDeleted(object sender, RecordDeletedEventArgs args) => this.TryRun(() =>
        {
            this.LoadListenerColumns();
        });

        /// <summary>
        /// Stops the listener when a field that affects it changes, so the preview never keeps
        /// running with outdated settings.
        /// </summary>
        private async void OnListenerRelevantTextChanged(object sender, TextChangedEventArgs args) =>
            await this.TryRunAsync(async () => { await this.DisableListenerAsync().ConfigureAwait(true); }).ConfigureAwait(false);

        /// <summary>
        /// Connects first, asking permission but showing no result message; without a connection
        /// nothing more happens. Then the listener is toggled.
        /// </summary>
        private async void OnListenerButtonClick(object sender, RoutedEventArgs args) => await this
            .TryRunAsync(async () =>
            {
                if (!await this.ConnectAsync(true, false).ConfigureAwait(true))
                {
                    return;
                }

                if (!this.ListenerEnabled)
                {
                    await this.EnableListenerAsync().ConfigureAwait(false);
                }
                else
                {
                    await this.DisableListenerAsync().ConfigureAwait(true);
                }
            }).ConfigureAwait(false);

        private void OnClearListenerButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
        {
            var dataTable = this.ListenerGrid.InfoHelper.LastPreviewData.DataTable;
            if (dataTable != null)
            {
                dataTable.Rows.Clear();

                // Simple mode always shows exactly one row, so an empty row is put back after
                // clearing.
                if (this._innerElement.MessageType == OpcUaMessageType.Simple && dataTable.Rows.Count == 0)
                {
                    dataTable.Rows.Add(dataTable.NewRow());
                }
            }
        });

        /// <summary>
        /// When an item with a last node id is selected, that id replaces the grid's normal copy.
        /// Handled is set only in that case, so other copies keep the default behaviour.
        /// </summary>
        public void OnSubscriptionsGridGridCopyContent(object sender, GridCopyPasteEventArgs args) => this.TryRun(() =>
        {
            if (this.SubscriptionsGrid?.SelectedItem is OpcUaListElementCommunicationItemInfo item &&
                !string.IsNullOrEmpty(item.LastNodeId))
            {
                ClipboardHelper.SetText(item.LastNodeId);
                args.Handled = true;
            }
        });

        /// <summary>
        /// Steps run in order, and any failure returns before DialogResult is set, so the dialog
        /// stays open: name check (create only), uniqueness in the project, connection then element
        /// validation, shared-connection choice, saving items, copying fields.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (!this.Editing)
            {
                 if (!ConvertHelper.ValidateAndCleanDataSourceName(this.NameTextBox.Text, out var formattedText))
                {
                    MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                    return;
                }

                this.Element.Name = formattedText;
                this._innerElement.Name = formattedText;
            }

            var projectData = ObdenixProject.Package.Data;
            if (!this.Editing && projectData.Elements[this.Element.Name] != null)
            {
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheObjectNameIsAlreadyInUse_"));
                return;
            }

            // The || operator short-circuits, so the element is not validated when the connection
            // already failed; only one error box shows at a time.
            if (!this.FormToInnerConnection() || !this.FormToInnerElement())
            {
                return;
            }

            if (!this.UpdateConnection(this.Element, this._innerConnection))
            {
                return;
            }

            // The helper writes its items into the working copy before Items is copied below.
            this._elementInfoHelper.SaveItemsToListElement();

            // Fields are copied onto the existing Element rather than replacing it, so the
            // caller's reference sees the result. Name is not copied because it was set above in
            // create mode and cannot change in edit mode.
            this.Element.Connection = this._innerConnection;
            this.Element.Items = this._innerElement.Items;
            this.Element.Columns = this._innerElement.Columns;
            this.Element.MessageType = this._innerElement.MessageType;
            this.Element.QueueSize = this._innerElement.QueueSize;
            this.Element.CommunicationInformation = this._innerElement.CommunicationInformation;
            this.Element.IsEnabled = this._innerElement.IsEnabled;
            this.DialogResult = true;
        });

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => this.DialogResult = false;

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e) => this.TryRun(() =>
        {
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        });

        /// <summary>
        /// Marks the wheel event as handled and raises a new wheel event on the sender's parent, so
        /// an inner control does not swallow scrolling meant for the surrounding container. If the
        /// sender has no UIElement parent, the call throws, the catch swallows it and the wheel is
        /// simply consumed.
        /// </summary>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = MouseWheelEvent,
                        Source = sender
                    };
                    var parent = (sender as Panel)?.Parent as UIElement ?? (sender as Control)?.Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Pushes the connection into the controls. The endpoint list gets just the stored
        /// endpoint, so it shows without contacting the server; the full list comes only from
        /// GetEndpointsAsync.
        /// </summary>
        public void LoadConnection()
        {
            // The guard stops the text-changed handler from clearing the endpoint being loaded.
            this._innerChange = true;
            this.ServerTextBox.Text = this._innerConnection?.Endpoint?.URL ?? string.Empty;
            this._innerChange = false;

            var endpoints = new List<EndpointBinding>();
            this.EndpointsComboBox.ItemsSource = endpoints;
            if (!string.IsNullOrEmpty(this._innerConnection.Endpoint?.URL))
            {
                var selected = new EndpointBinding(this._innerConnection.Endpoint.GetEndpointDescription());
                endpoints.Add(selected);
                this.EndpointsComboBox.SelectedItem = selected;
            }
            else
            {
                this.EndpointsComboBox.SelectedIndex = -1;
            }

            // Pasted certificates are processed before the certificate state is read below, so the
            // captions reflect them.
            this._innerConnection.ProcessPastedCertificates();
            this.TrustAllServerCertificatesCheckBox.IsChecked = this._innerConnection?.ApplicationInstance?.TrustAllServerCertificates ?? false;
            // Anonymous is shown when the connection has no user token.
            this.AuthenticationComboBox.SelectedItem = this._innerConnection?.UserToken?.Type ?? OpcUaAuthenticationType.Anonymous;

            this.UsernameTextBox.Text = this._innerConnection?.UserToken?.UserName ?? string.Empty;
            this.PasswordPasswordBox.Password = this._innerConnection?.UserToken?.Password ?? string.Empty;
            this.LoadCertificateButton.Tag = this._innerConnection?.UserToken?.Certificate;
            this.UpdateCertificateButtons();

            this.ResetBrowseCache();
        }

        /// <summary>
        /// Copies authentication and trust settings into the connection and validates it. A
        /// credential change clears the browse cache. Errors are shown as one message, a heading
        /// followed by one line per error, and the method returns false.
        /// </summary>
        private bool FormToInnerConnection()
        {
            if (this.AuthenticationToInnerConnection())
            {
                this.ResetBrowseCache();
            }

            this._innerConnection.ApplicationInstance.TrustAllServerCertificates = this.TrustAllServerCertificatesCheckBox.IsChecked ?? false;

            var results = new ValidationResultCollection();
            this._innerConnection.Validate(results);
            if (results.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                foreach (var entry in results.Errors)
                {
                    sb.AppendLine(entry.Message);
                }

                MessageBoxHelper.ShowError(this, sb.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only the credentials of the chosen type and clears the others, so switching from
        /// UserName to Anonymous wipes the stored name and password. Returns true when name,
        /// password or certificate thumbprint changed. For example, stored "u1"/"p1" with Anonymous
        /// chosen gives userName "" ≠ "u1", so the result is true.
        /// </summary>
        private bool AuthenticationToInnerConnection()
        {
            var userName = string.Empty;
            var password = string.Empty;
            string certificateThumbprint = null;

            if (this.AuthenticationComboBox.SelectedItem.Equals(OpcUaAuthenticationType.UserName))
            {
                userName = this.UsernameTextBox.Text ?? string.Empty;
                password = this.PasswordPasswordBox.Password ?? string.Empty;
            }
            else if (this.AuthenticationComboBox.SelectedItem.Equals(OpcUaAuthenticationType.Certificate))
            {
                certificateThumbprint = (this.LoadCertificateButton.Tag as Core.X509Certificates.DirectoryX509Certificate2)?.Thumbprint;
            }

            // The thumbprint counts as changed when the stored one is null and the new one is not,
            // or when the stored one is set and differs from the new one (including a new null).
            // Both null counts as unchanged.
            var reconnectRequired = !(this._innerConnection.UserToken.UserName.Equals(userName, StringComparison.InvariantCulture)
                                      && this._innerConnection.UserToken.Password.Equals(password, StringComparison.InvariantCulture)
                                      && !((this._innerConnection.UserToken.CertificateThumbprint == null && certificateThumbprint != null)
                                           || (this._innerConnection.UserToken.CertificateThumbprint != null && !this._innerConnection.UserToken.CertificateThumbprint.Equals(certificateThumbprint, StringComparison.InvariantCulture))));

            this._innerConnection.UserToken.UserName = userName;
            this._innerConnection.UserToken.Password = password;
            // The certificate is taken from the button Tag whatever the type, while the thumbprint
            // used in the change test above is read only in Certificate mode.
            this._innerConnection.UserToken.Certificate = this.LoadCertificateButton.Tag as Core.X509Certificates.DirectoryX509Certificate2;

            return reconnectRequired;
        }

        /// <summary>
        /// Handles connections shared between data sources by id. The prompt appears when the
        /// project's connection with this id differs from the edited copy and other sources use it.
        /// For example, references {A,B} while editing A prompts because the count is 2; {A} while
        /// editing A does not; {B} while creating A does.
        /// </summary>
        private bool UpdateConnection(ListElementInfo listElement, ConnectionInfo innerConnection)
        {
            var datasourceReferences = ConnectionManagerHelper.GetDatasourceReferences(innerConnection.Id);
            var connection = MainWindow.Current?.ViewModel?.Package?.Connections?[innerConnection.Id];
            if (connection != null && !connection.Equals(innerConnection)
                && ((!datasourceReferences.Contains(listElement.Name) && datasourceReferences.Count > 0) || datasourceReferences.Count > 1))
            {
                var datasourceReferencesStr = "";
                foreach (var entry in datasourceReferences)
                {
                    datasourceReferencesStr += "\r\n" + entry;
                }

                var result = MessageBoxHelper.Select(this,
                    ResourcesHelper.GetValue("_General_DoYouWantToUpdateTheConnectionsForTheFollowingDatasources_") + datasourceReferencesStr,
                    new Dictionary<string, int>
                    {
                        { ResourcesHelper.GetValue("_General_UpdateAll"), 1 },
                        { ResourcesHelper.GetValue("_General_CreateNew"), 2 },
                        { ResourcesHelper.GetValue("_General_Cancel"), 0 },
                    });

                // Cancel maps to 0 and gives false, so OK stops. Any result of zero or less is
                // treated the same way.
                if (result <= 0)
                {
                    return false;
                }

                // Create New detaches this element: the connection is renamed after the element
                // and its Id is cleared, so it no longer matches the shared entry. Update All
                // keeps Id and name, so every referencing source sees the edit.
                if (result == 2)
                {
                    innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
                    innerConnection.Id = null;
                }
            }
            else
            {
                // Without a conflict, the connection is simply named after the element.
                this._innerConnection.Name = ConnectionManagerHelper.CreateNameFromString(this._innerElement.Name);
            }

            return true;
        }

        /// <summary>
        /// Fills the controls from the working copy. The queue size uses the invariant culture, so
        /// the text parses back the same way in FormToInnerElement.
        /// </summary>
        private void InnerElementToForm()
        {
            this.NameTextBox.Text = this._innerElement?.Name;
            this.QueueSizeTextBox.Text = this._innerElement.QueueSize.ToString(CultureInfo.InvariantCulture);

            this.MessageTypeComboBox.SelectedItem = this._innerElement.MessageType;
            this.CommunicationTypeComboBox.SelectedItem = this._innerElement.CommunicationInformation.CommunicationType;

            this.SubscriptionsGrid.ItemsSource = this._innerElement.CommunicationInformation.ItemCollection;
            this.IsEnabledCheckBox.IsChecked = this._innerElement.IsEnabled;

            // The reload interval exists only on variables-mode info; otherwise the text box keeps
            // its content.
            if (this._innerElement.CommunicationInformation is OpcUaListElementVariablesInfo info)
            {
                this.ReloadIntervalTextBox.Text = info.ReloadInterval.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads the controls back into the working copy and validates it. The queue size is read
        /// only in Advanced mode and must be a positive integer: "abc" and "0" are rejected, "10"
        /// is stored.
        /// </summary>
        private bool FormToInnerElement()
        {
            switch (this._innerElement.MessageType)
            {
                case OpcUaMessageType.Simple:
                case OpcUaMessageType.Dynamic:
                    break;

                case OpcUaMessageType.Advanced:
                    if (!int.TryParse(this.QueueSizeTextBox.Text, out var queueSize))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUADataDialog_TheSizeOfTheQueueMustBeAnInteger_"));
                        return false;
                    }

                    if (queueSize <= 0)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUADataDialog_QueueSizeMustBeGreaterThan0_"));
                        return false;
                    }

                    this._innerElement.QueueSize = queueSize;
                    break;
            }

            // Text that does not parse as an integer leaves the stored reload interval unchanged
            // without any message.
            if (this._innerElement.CommunicationInformation is OpcUaListElementVariablesInfo info
                && int.TryParse(this.ReloadIntervalTextBox.Text, out var reloadInterval))
            {
                info.ReloadInterval = reloadInterval;
            }

            // An indeterminate check box counts as enabled.
            this._innerElement.IsEnabled = this.IsEnabledCheckBox.IsChecked ?? true;

            var results = new ValidationResultCollection();
            this._innerElement.Validate(results);
            if (results.Errors.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                foreach (var entry in results.Errors)
                {
                    sb.AppendLine(entry.Message);
                }

                MessageBoxHelper.ShowError(this, sb.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes the columns from the element, then has the helper build an empty table, which
        /// is then read back from the helper's last preview data. Simple mode gets one blank row,
        /// so its single-row grid is never empty.
        /// </summary>
        private void LoadListenerColumns()
        {
            this._innerElement.InitializeColumns();

            this._elementInfoHelper.GetEmptyDataTable();

            var dataTable = this.ListenerGrid.InfoHelper?.LastPreviewData?.DataTable;
            if (dataTable != null && dataTable.Columns.Count > 0)
            {
                if (this._innerElement.MessageType == OpcUaMessageType.Simple && dataTable.Rows.Count == 0)
                {
                    dataTable.Rows.Add(dataTable.NewRow());
                }
            }

            // Simple mode shows one row, so columns size to their content. The other modes fill
            // the width instead.
            switch (this._innerElement.MessageType)
            {
                case OpcUaMessageType.Simple:
                    this.ListenerGrid.ColumnSizer = GridLengthUnitType.None;
                    break;

                case OpcUaMessageType.Dynamic:
                case OpcUaMessageType.Advanced:
                    this.ListenerGrid.ColumnSizer = GridLengthUnitType.Star;
                    break;
            }
        }

        /// <summary>
        /// The queue size panel is visible only in Advanced mode, the only mode in which
        /// FormToInnerElement reads it.
        /// </summary>
        private void LoadMessageTypeUi()
        {
            switch (this._innerElement.MessageType)
            {
                case OpcUaMessageType.Simple:
                case OpcUaMessageType.Dynamic:
                    this.QueueSizeStackPanel.Visibility = Visibility.Collapsed;
                    break;

                case OpcUaMessageType.Advanced:
                    this.QueueSizeStackPanel.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Subscription mode shows the settings button. Variables mode hides it, and shows the
        /// reload interval only when no flow uses the element.
        /// </summary>
        private void LoadCommunicationTypeUi()
        {
            switch (this._innerElement.CommunicationInformation)
            {
                case OpcUaListElementSubscriptionInfo _:
                    this.ReloadIntervalStackPanel.Visibility = Visibility.Collapsed;
                    this.EditSettingsStackPanel.Visibility = Visibility.Visible;
                    break;

                case OpcUaListElementVariablesInfo info:
                    var flows = this.GetConsumingFlows();
                    this.ReloadIntervalStackPanel.Visibility = flows.Count > 0
                        ? Visibility.Collapsed
                        : Visibility.Visible;

                    this.EditSettingsStackPanel.Visibility = Visibility.Collapsed;
                    // The stored interval is filled in only when the box is empty, so a value the
                    // user already typed survives a type switch.
                    if (string.IsNullOrEmpty(this.ReloadIntervalTextBox.Text))
                    {
                        this.ReloadIntervalTextBox.Text = info.ReloadInterval.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
            }
        }

        /// <summary>
        /// Union merges the trigger and step lists and drops duplicates, so a flow using the
        /// element both ways appears once. Without flows or an element the result is an empty list.
        /// </summary>
        private List<FlowInfo> GetConsumingFlows()
        {
            var flows = ObdenixProject.Package?.Flows;
            return flows == null || this._innerElement == null
                ? new List<FlowInfo>()
                : flows.GetFlowsListElementIsUsedAsTrigger(this._innerElement)
                    .Union(flows.GetFlowsListElementIsUsedAsStep(this._innerElement)).ToList();
        }

        /// <summary>
        /// Captions switch between load and show. The user-certificate caption follows the button
        /// Tag, not the token, so a freshly picked certificate shows before OK.
        /// </summary>
        private void UpdateCertificateButtons()
        {
            if (this._innerConnection?.ApplicationInstance?.ClientCertificate == null)
            {
                this.LoadClientCertificateButton.Content = ResourcesHelper.GetValue("_General_LoadClientCertificate");
            }
            else
            {
                this.LoadClientCertificateButton.Content = ResourcesHelper.GetValue("EditOpcUADataDialog_ShowClientCertificate");
            }

            if (this.LoadCertificateButton.Tag == null)
            {
                this.LoadCertificateButton.Content = ResourcesHelper.GetValue("_General_LoadCertificate");
            }
            else
            {
                this.LoadCertificateButton.Content = ResourcesHelper.GetValue("EditOpcUADataDialog_ShowCertificate");
            }
        }

        /// <summary>
        /// Validates the element, then fetches preview data with a 5 × 1000 = 5000 ms timeout and
        /// marks the listener on only after success.
        /// </summary>
        private async Task EnableListenerAsync()
        {
            if (!this.FormToInnerElement())
            {
                return;
            }

            using var cts = new CancellationTokenSource(5 * 1000);
            try
            {
                await this._elementInfoHelper.GetPreviewDataAsync(cts.Token).ConfigureAwait(true);
                this.ListenerEnabled = true;
            }
            catch (OperationCanceledException)
            {
                var url = this._innerConnection.Endpoint.URL;
                url = ScriptHelper.ContainsCode(url) ? ScriptHelper.EvalText(url) : url;
                throw new MessageException(ResourcesHelper.GetValue("EditOpcUADataDialog_CouldNotConnectToOPCUAServer_0_", url));
            }
        }

        /// <summary>
        /// The flag is cleared only when stopping reports success; a failed stop leaves the
        /// listener marked as running.
        /// </summary>
        private async Task DisableListenerAsync()
        {
            if (this._innerConnection != null && this.ListenerEnabled)
            {
                var result = await this._innerConnection.StopListeningAsync().ConfigureAwait(true);
                this.ListenerEnabled = !result;
            }
        }

        /// <summary>
        /// Loads the server's endpoints behind a progress message. Empty server text stops with a
        /// message. Text that does not parse as a URI surfaces as UriFormatException and is
        /// reported as an invalid-URL message when it reaches this method.
        /// </summary>
        private async Task GetEndpointsAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(this.ServerTextBox.Text))
                {
                    throw new MessageException(ResourcesHelper.GetValue("EditOpcUADataDialog_CouldNotLoadOPCUAEndpoints"));
                }

                var endpoints = new List<EndpointBinding>();
                EndpointBinding selected = null;
                var server = this.ServerTextBox.Text;
                Core.X509Certificates.DirectoryX509Certificate2 serverCert = null;
                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("EditOpcUADataDialog_ConnectingToOPCUAServerToGetEndpoints_"), async cancellationToken =>
                {
                    // The server text is evaluated as script before parsing, so only the
                    // connection uses the resolved URL.
                    var url = new System.Uri(ScriptHelper.EvalText(server));
                    // If the stored endpoint was made for this exact text, it is listed first and
                    // becomes the selection.
                    if (!string.IsNullOrEmpty(this._innerConnection?.Endpoint?.URL) && this._innerConnection.Endpoint.URL.Equals(server))
                    {
                        selected = new EndpointBinding(this._innerConnection.Endpoint.GetEndpointDescription());
                        endpoints.Add(selected);
                    }

                    using var discoveryClient = DiscoveryClient.Create(url);
                    foreach (var endpoint in await OpcUaHelper.GetEndpointsAsync(discoveryClient, cancellationToken).ConfigureAwait(false))
                    {
                        // Each discovered endpoint gets the unevaluated server text back, so
                        // stored endpoints keep script expressions rather than resolved addresses.
                        endpoint.EndpointUrl = server;
                        var selectedDescription = selected?.EndpointDescription;
                        // An endpoint matching the selected one, even when one of them lacks a
                        // certificate, is not listed twice. Only its server certificate is kept,
                        // for the trust check.
                        if (OpcUaHelper.CompareEndpointsIgnoringMissingCert(endpoint, selectedDescription))
                        {
                            serverCert = new Core.X509Certificates.DirectoryX509Certificate2(endpoint.ServerCertificate);
                        }
                        else
                        {
                            endpoints.Add(new EndpointBinding(endpoint));
                        }
                    }
                    // After sorting, the selected binding may not be first, which is why it is
                    // selected by reference below.
                    endpoints.Sort();
                }, 0).ConfigureAwait(true))

                    .Handle(async () =>
                    {
                        // The captured certificate is offered for trust only when the package's
                        // TrustedPeople store does not hold its thumbprint yet.
                        if (serverCert != null && X509CertificateHelper.GetCertificate(CertificateType.OPCUA, System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople, this._tempPackageFolderPath, serverCert.Thumbprint) == null)
                        {
                            this.TrustServerCertificate(serverCert);
                        }

                        if (endpoints == null || endpoints.Any() == false)
                        {
                            this.EndpointsComboBox.Text = ResourcesHelper.GetValue("EditOpcUADataDialog_NoEndpointsLoaded");
                            this.EndpointsComboBox.IsEnabled = false;
                        }
                        else
                        {
                            this.EndpointsComboBox.ItemsSource = endpoints;
                            // Only the stored endpoint listed means the server offered nothing
                            // else, so the box is locked. With other endpoints it stays
                            // selectable, and without a stored match the first sorted endpoint is
                            // chosen.
                            if (selected != null && endpoints.Count == 1)
                            {
                                this.EndpointsComboBox.SelectedItem = selected;
                                this.EndpointsComboBox.IsEnabled = false;
                            }
                            else if (selected != null)
                            {
                                this.EndpointsComboBox.SelectedItem = selected;
                                this.EndpointsComboBox.IsEnabled = true;
                            }
                            else
                            {
                                this.EndpointsComboBox.SelectedIndex = 0;
                                this.EndpointsComboBox.IsEnabled = true;
                            }
                        }
                    }, true, true, true, false, "", "", null);
            }
            catch (UriFormatException)
            {
                throw new MessageException(ResourcesHelper.GetValue("EditOpcUADataDialog_TheServerUrlIsNotInAValidFormat_"));
            }
        }

        /// <summary>
        /// Returns at once when already connected. Otherwise it validates the connection form,
        /// connects through the helper and, on success, subscribes to session state changes so
        /// later drops are reflected in the buttons.
        /// </summary>
        internal async Task<bool> ConnectAsync(bool askForPermission = false, bool showResult = true)
        {
            if (this.Connected)
            {
                return true;
            }

            if (!this.FormToInnerConnection())
            {
                return false;
            }

            this.Connected = await OpcUaHelper.ConnectFromDialogAsync(this, this._innerConnection, askForPermission, showResult).ConfigureAwait(true);
            if (this.Connected)
            {
                this._innerConnection.Client.SessionStateChanged += this.OnClientSessionStateChanged;
            }
            else
            {
                // A failed attempt still calls DisconnectAsync to close whatever the attempt
                // opened.
                this._innerConnection.DisconnectAsync();
            }

            return this.Connected;
        }

        /// <summary>
        /// Runs through the dispatcher because the Connected setter changes button captions, and
        /// WPF controls must be touched from the UI thread. States other than closed and
        /// established are ignored.
        /// </summary>
        private async void OnClientSessionStateChanged(object sender, OpcUaSessionEventArgs args) => await this
            .TryRunWithDispatcherAsync(async () =>
            {
                if (args.State.Equals(Obdenix.Runtime.OpcUaSessionState.SessionClosed))
                {
                    this.Connected = false;
                }
                else if (args.State.Equals(Obdenix.Runtime.OpcUaSessionState.SessionEstablished))
                {
                    this.Connected = true;
                }
            }).ConfigureAwait(false);

        /// <summary>
        /// Disconnects and unsubscribes the session handler, so a later ConnectAsync does not
        /// attach it twice. With a connection, this method does not set Connected itself.
        /// </summary>
        private async Task DisconnectAsync()
        {
            if (this._innerConnection != null)
            {
                await this._innerConnection.DisconnectAsync().ConfigureAwait(true);

                if (this._innerConnection?.Client != null)
                {
                    this._innerConnection.Client.SessionStateChanged -= this.OnClientSessionStateChanged;
                }
            }
            else
            {
                this.Connected = false;
            }
        }

        /// <summary>
        /// Opens the node browser over a live session and adds the chosen nodes as items.
        /// Connecting asks permission; without a connection nothing happens.
        /// </summary>
        private async Task AddNodesUsingBrowseDialogAsync()
        {
            var connected = await this.ConnectAsync(true, false).ConfigureAwait(true);
            if (!connected)
            {
                return;
            }

            await this.DisableListenerAsync().ConfigureAwait(true);

            var items = this._innerElement?.CommunicationInformation?.ItemCollection;
            if (items == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_InternalError_CommunicationItemCollectionIsNull_"));
            }

            // The browse filter follows the communication type: subscriptions may pick variables
            // and objects, variables mode only variables, and any other type everything.
            var selectMode = this._innerElement.CommunicationInformation.CommunicationType switch
            {
                OpcUaCommunicationType.Subscription => SelectOpcUaObjectModelNodeDialogBrowseType.VariablesAndObjects,
                OpcUaCommunicationType.Variables => SelectOpcUaObjectModelNodeDialogBrowseType.OnlyVariables,
                _ => SelectOpcUaObjectModelNodeDialogBrowseType.All
            };

            var namespaceUris = this._innerConnection?.Client?.ClientSession?.NamespaceUris;
            if (namespaceUris == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("EditOpcUADataDialog_InternalError_OPCUANamespaceTableNotFound_"));
            }

            // Stored node ids are parsed against the current session's namespace table, so their
            // namespace indexes match the nodes the browser returns.
            this._innerElement.CommunicationInformation.ParseNodeIds(namespaceUris);

            // The current items' node ids go to the dialog as the already chosen nodes.
            var selectableNodes = items.ForEach(item => item.NodeId).ToList();
            var dlg = (SelectOpcUaObjectModelNodeMultipleDialog)this._innerConnection.CreateDialogFromClientConnection(
                typeof(SelectOpcUaObjectModelNodeMultipleDialog),
                selectMode,
                this._browserCache,
                selectableNodes);
            if (dlg != null)
            {
                dlg.Owner = this;
                if (dlg.ShowDialog() == true)
                {
                    if (dlg.SelectedNodeData == null)
                        return;

                    foreach (var node in dlg.SelectedNodeData)
                    {
                        var item = new OpcUaListElementCommunicationItemInfo
                        {
                            NodeClass = node.NodeClass,
                            NodeIdentifier = OpcUaHelper.ToIdentifierString(node.NodeId),
                            NodeIdentifierType = node.NodeId.IdType,
                            DataType = node.DataType,
                            NodeId = node.NodeId,
                            Path = node.Path,
                            NamespaceUri = node.NamespaceUri,
                            ValueRank = node.ValueRank
                        };

                        // A node is added only when no item has the same identifier and namespace
                        // index. Byte array identifiers are compared by content, because Equals on
                        // arrays compares references. For example, an opaque id {1,2} in namespace
                        // 2 is not added twice even when it arrives as a different array.
                        if (!items.Any(i => ((i.NodeId.Identifier is byte[] existingBytes && item.NodeId.Identifier is byte[] newBytes && existingBytes.SequenceEqual(newBytes))
                                             || Equals(i.NodeId.Identifier, item.NodeId.Identifier)) &&
                                            i.NodeId.NamespaceIndex.Equals(item.NodeId.NamespaceIndex)))
                        {
                            items.Add(item);
                        }
                    }

                    var unselectedItems = new List<OpcUaListElementCommunicationItemInfo>();
                    foreach (var item in items)
                    {
                        if (!dlg.SelectedNodeData.Any(n => ((n.NodeId.Identifier is byte[] selectedBytes && item.NodeId.Identifier is byte[] itemBytes && selectedBytes.SequenceEqual(itemBytes))
                                                            || Equals(n.NodeId.Identifier, item.NodeId.Identifier)) &&
                                                            n.NodeId.NamespaceIndex.Equals(item.NodeId.NamespaceIndex))
                            && !selectableNodes.Contains(item.NodeId))
                        {
                            unselectedItems.Add(item);
                        }
                    }

                    foreach (var item in unselectedItems)
                    {
                        items.Remove(item);
                    }
                }
            }

            // The flag is refreshed from the client, since the session may have changed while the
            // browser was open.
            this.Connected = this._innerConnection?.Client?.IsConnected ?? false;
            this.LoadListenerColumns();
        }

        /// <summary>
        /// Adds one node entered by hand. Variables mode rejects classes other than Variable,
        /// though Unspecified passes, and the dialog then simply closes. A duplicate makes Add
        /// throw DuplicateNameException; the error is shown and the dialog reopens with the entered
        /// values until the add succeeds or the user cancels.
        /// </summary>
        private async Task AddNodesManuallyAsync()
        {
            await this.DisableListenerAsync().ConfigureAwait(true);

            var collection = this._innerElement?.CommunicationInformation?.ItemCollection;
            if (collection == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_InternalError_CommunicationItemCollectionIsNull_"));
            }

            var dlg = new EditOpcUaSubscriptionDataItemDialog(null, this._innerConnection)
            {
                Owner = this
            };
            if (dlg?.ShowDialog() == true)
            {
                while (true)
                {
                    var item = dlg.InnerElement;
                    if (this._innerElement.CommunicationInformation.CommunicationType == OpcUaCommunicationType.Variables
                        && item.NodeClass != NodeClass.Variable && item.NodeClass != NodeClass.Unspecified)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditOpcUADataDialog_WithTheCommunicationTypeVariables_OnlyVariableNodesCanBeSubs"));
                        break;
                    }
                    
                    try
                    {
                        collection.Add(item);
                        break;
                    }
                    catch (DuplicateNameException ex)
                    {
                        MessageBoxHelper.ShowError(this, ex.Message);
                        dlg = new EditOpcUaSubscriptionDataItemDialog(dlg.InnerElement, this._innerConnection)
                        {
                            Owner = this
                        };

                        if (dlg?.ShowDialog() == true)
                        {
                            continue;
                        }

                        break;
                    }
                }
            }

            this.Connected = this._innerConnection?.Client?.IsConnected ?? false;
            this.LoadListenerColumns();
        }

        /// <summary>
        /// Asks to trust a server certificate whose thumbprint is not yet in the package's
        /// TrustedPeople store. Agreeing adds it there; a null certificate or one already trusted
        /// does nothing.
        /// </summary>
        private void TrustServerCertificate(Core.X509Certificates.DirectoryX509Certificate2 serverCertificate)
        {
            var trustedCerts = X509CertificateHelper.GetCertificates(CertificateType.OPCUA, System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople, this._tempPackageFolderPath);

            if (serverCertificate != null)
            {
                if (trustedCerts.Find(serverCertificate.Thumbprint) == null)
                {
                    if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AddTheServerCertificateToTheTrustedCertificates_")))
                    {
                        X509CertificateHelper.TrustCertificate(CertificateType.OPCUA, this._tempPackageFolderPath, serverCertificate);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the shared browse cache so the next node browser starts without earlier results.
        /// </summary>
        private void ResetBrowseCache() => this._browserCache.Clear();
    }
}
