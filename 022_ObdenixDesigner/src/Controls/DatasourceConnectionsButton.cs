/*
 * Lets a connection dialog reuse a stored connection or drop one that other datasources share. On
 * Loaded it finds the enclosing window, which must implement ISharedConnectionDialog, and records
 * the Id of that window's InnerConnection. A click builds a context menu from the stored
 * connections of all configured types. When the current connection is not shared, the menu is a
 * flat list; when it is shared, the menu holds a reuse submenu and a remove item. The menu
 * handlers replace the dialog's InnerConnection and call LoadConnection, then
 * ShowCurrentConnectionState refreshes the button's text, icon and enabled state from
 * IsCurrentConnectionShared, which counts stored references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public class DatasourceConnectionsButton : ValriMexButton
    {
        /// <summary>
        /// These automation IDs give UI automation fixed handles on the button and its menu items.
        /// Each per-connection item gets ConnectionMenuItemIdPrefix plus a suffix built by
        /// SetConnectionItemAutomationId.
        /// </summary>
        public const string ButtonId = "DatasourceConnections_Button_Connections";
        public const string ReuseConnectionMenuItemId = "DatasourceConnections_MenuItem_ReuseExistingConnection";

        public const string RemoveConnectionMenuItemId = "DatasourceConnections_MenuItem_RemoveSharedConnection";
        public const string ConnectionMenuItemIdPrefix = "DatasourceConnections_MenuItem_Connection_";

        /// <summary>
        /// Set in OnLoaded. Some handlers dereference it without a null check, so they rely on
        /// Loaded having run before any click.
        /// </summary>
        private ISharedConnectionDialog _mainDialog;
        /// <summary>
        /// Holds the Id of the dialog's connection when the button loaded, or empty when there was
        /// none. IsCurrentConnectionShared compares against it to tell whether the dialog has since
        /// switched connections.
        /// </summary>
        private string _initialConnectionId;

        public static readonly DependencyProperty ConnectionTypeProperty =
            DependencyProperty.Register("ConnectionType", typeof(Type), typeof(DatasourceConnectionsButton));

        /// <summary>
        /// A non-null ConnectionTypes takes precedence. ConnectionType is used alone only when
        /// ConnectionTypes is null, through the ConnectionTypes ?? new[] { ConnectionType }
        /// pattern.
        /// </summary>
        public static readonly DependencyProperty ConnectionTypesProperty =
            DependencyProperty.Register("ConnectionTypes", typeof(IEnumerable<Type>), typeof(DatasourceConnectionsButton));

        public Type ConnectionType
        {
            get { return (Type)GetValue(ConnectionTypeProperty); }
            set { SetValue(ConnectionTypeProperty, value); }
        }

        public IEnumerable<Type> ConnectionTypes
        {
            get { return (IEnumerable<Type>)GetValue(ConnectionTypesProperty); }
            set { SetValue(ConnectionTypesProperty, value); }
        }

        public DatasourceConnectionsButton()
        {
            // Loaded must fire before any click, because OnLoaded sets _mainDialog and
            // _initialConnectionId, which the click path reads.
            Click += OnButtonClick;
            Loaded += OnLoaded;
            DefaultStyleKey = typeof(DatasourceConnectionsButton);
            SetValue(AutomationProperties.AutomationIdProperty, ButtonId);
        }

        public DatasourceConnectionsButton(Type[] connectionTypes) : this()
        {
            // Null and empty arrays both raise ArgumentNullException. Any type that lacks
            // ConnectionInfo among the types returned by GetBaseTypes raises
            // ArgumentOutOfRangeException.
            if (connectionTypes == null || connectionTypes.Length == 0)
            {
                throw new ArgumentNullException(nameof(connectionTypes));
            }

            foreach (Type connectionType in connectionTypes)
            {
                if (!connectionType.GetBaseTypes().Contains(typeof(ConnectionInfo)))
                {
                    throw new ArgumentOutOfRangeException(nameof(connectionTypes));
                }
            }

            ConnectionTypes = connectionTypes;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // A button placed in a window that does not implement ISharedConnectionDialog gets
            // null here, and loading then fails with a NullReferenceException that carries the
            // resource message.
            ISharedConnectionDialog sharedConnectionDialog = GetParentSharedConnectionDialog();
            if (sharedConnectionDialog == null)
            {
                throw new NullReferenceException(ResourcesHelper.GetValue("DatasourceConnectionsButton_CannotFindDatasourceDialog_"));
            }

            _mainDialog = sharedConnectionDialog;
            _initialConnectionId = _mainDialog?.InnerConnection?.Id ?? string.Empty;
            ShowCurrentConnectionState();
        }

        private void OnButtonClick(object sender, RoutedEventArgs args)
        {
            var connectionSourceMenu = new ContextMenu();

            List<ConnectionInfo> connections = new List<ConnectionInfo>();
            // Connections of all types are merged in type order. A null collection from
            // GetAllOfType is skipped.
            foreach (var connectionType in ConnectionTypes ?? new[] { ConnectionType })
            {
                ConnectionInfoCollection cl = ConnectionManagerHelper.GetAllOfType(connectionType);
                if (cl != null)
                {
                    connections.AddRange(cl);
                }
            }

            if (!IsCurrentConnectionShared())
            {
                var menuItemCounter = 0;
                foreach (var connection in connections)
                {
                    // The dialog's own connection is left out, matched by Id. menuItemCounter
                    // advances only for items that are added, so the indexes run 0, 1, 2 over the
                    // visible items.
                    if (!connection.Id.Equals(_mainDialog?.InnerConnection?.Id, StringComparison.InvariantCulture))
                    {
                        var item = new MenuItem
                        {
                            Header = connection.Name,
                            Tag = connection
                        };
                        SetConnectionItemAutomationId(item, connection, menuItemCounter++);
                        item.Click += OnUseSharedConnectionClick;
                        connectionSourceMenu.Items.Add(item);
                    }
                }
            }
            else
            {
                var reuseConnectionItem = new MenuItem()
                {
                    Header = ResourcesHelper.GetValue("_General_ReuseExistingConnection")
                };
                reuseConnectionItem.SetValue(AutomationProperties.AutomationIdProperty, ReuseConnectionMenuItemId);

                var menuItemCounter = 0;
                foreach (var connection in connections)
                {
                    if (!connection.Id.Equals(_mainDialog?.InnerConnection?.Id, StringComparison.InvariantCulture))
                    {
                        var item = new MenuItem
                        {
                            Header = connection.Name,
                            Tag = connection
                        };
                        SetConnectionItemAutomationId(item, connection, menuItemCounter++);
                        item.Click += OnUseSharedConnectionClick;
                        reuseConnectionItem.Items.Add(item);
                    }
                }

                // An empty reuse submenu stays in the menu but is disabled.
                reuseConnectionItem.IsEnabled = reuseConnectionItem.Items.Count > 0;
                connectionSourceMenu.Items.Add(reuseConnectionItem);

                var removeConnectionItem = new MenuItem()
                {
                    Header = ResourcesHelper.GetValue("DatasourceConnectionsButton_RemoveSharedConnection")
                };
                removeConnectionItem.SetValue(AutomationProperties.AutomationIdProperty, RemoveConnectionMenuItemId);
                removeConnectionItem.Click += OnDeleteSharedConnectionClick;
                // Remove is offered only when the current connection has a non-empty Id.
                removeConnectionItem.IsEnabled = !string.IsNullOrEmpty(_mainDialog.InnerConnection.Id);
                connectionSourceMenu.Items.Add(removeConnectionItem);
            }

            // The menu opens against the clicked button. A sender that is not a Button gives a
            // null PlacementTarget.
            connectionSourceMenu.PlacementTarget = sender as Button;
            connectionSourceMenu.IsOpen = true;
        }

        private async void OnUseSharedConnectionClick(object sender, RoutedEventArgs args)
        {
            try
            {
                // Tag carries the ConnectionInfo set when the menu was built. A click without one
                // skips the load but still refreshes the button.
                var connection = (args?.Source as MenuItem)?.Tag as ConnectionInfo;
                if (connection != null)
                {
                    // ProcessPastedCertificates runs on the stored connection object before Clone
                    // is called on it.
                    if (connection is ICopyPasteCertificates copyPasteCertificates)
                    {
                        copyPasteCertificates.ProcessPastedCertificates();
                    }

                    _mainDialog.InnerConnection = connection.Clone() as ConnectionInfo;
                    _mainDialog.LoadConnection();
                }

                ShowCurrentConnectionState();
            }
            catch (Exception ex)
            {
                // On any failure the error is shown over the dialog window. The dialog then falls
                // back to a new instance of the first entry in ConnectionTypes, or of
                // ConnectionType when ConnectionTypes is null or empty.
                MessageBoxHelper.ShowError((Window)_mainDialog, ResourcesHelper.GetValue("_General_CouldNotLoadTheConnection_"), ex);
                var connectionType = ConnectionTypes?.FirstOrDefault() ?? ConnectionType;
                if (connectionType != null)
                {
                    _mainDialog.InnerConnection = Activator.CreateInstance(connectionType) as ConnectionInfo;
                    _mainDialog.LoadConnection();
                }

                ShowCurrentConnectionState();
            }
        }

        private async void OnDeleteSharedConnectionClick(object sender, RoutedEventArgs args)
        {
            await this.TryRunAsync(async () =>
            {
                var sourceType = _mainDialog.InnerConnection?.GetType();
                // The replacement keeps the current connection's type when that type is listed in
                // ConnectionTypes. Otherwise it takes the first of ConnectionTypes, then
                // ConnectionType. Example: with types {A, B}, a current B gives a new B, and a
                // current C gives a new A.
                var replacementConnectionType = sourceType != null && (ConnectionTypes?.Contains(sourceType) ?? false) ? sourceType : (ConnectionTypes?.FirstOrDefault() ?? ConnectionType);
                if (replacementConnectionType == null)
                {
                    // With no type available, this exception ends the lambda before
                    // InnerConnection is touched.
                    throw new InvalidOperationException("No connection types are available to create a new connection.");
                }

                // A newly created instance takes the place of the shared one, and the button state
                // is recomputed from it.
                _mainDialog.InnerConnection = Activator.CreateInstance(replacementConnectionType) as ConnectionInfo;
                _mainDialog.LoadConnection();
                ShowCurrentConnectionState();
            }).ConfigureAwait(false);
        }

        private static void SetConnectionItemAutomationId(MenuItem item, ConnectionInfo connection, int index)
        {
            // Each character that is not a letter or digit becomes '_', and outer underscores are
            // then trimmed. Example: "Sales DB (EU)" becomes "Sales_DB__EU". A name such as "--"
            // trims to empty, so the item's index, such as "0", is used instead. Names that map to
            // the same text produce the same ID.
            var safeName = new string((connection?.Name ?? string.Empty).Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()).Trim('_');
            var suffix = string.IsNullOrEmpty(safeName) ? index.ToString(System.Globalization.CultureInfo.InvariantCulture) : safeName;
            item.SetValue(AutomationProperties.AutomationIdProperty, ConnectionMenuItemIdPrefix + suffix);
        }

        private ISharedConnectionDialog GetParentSharedConnectionDialog()
        {
            // The Window ancestor is cast with as, so a window of any other kind yields null.
            return DependencyObjectExtensions.GetParentOfBaseType<Window>(this) as ISharedConnectionDialog;
        }

        private void ShowCurrentConnectionState()
        {
            // When not shared, the button offers reuse and is enabled only if ConnectionsAvailable
            // finds a connection to switch to. When shared, it shows the shared label and leaves
            // IsEnabled as it was.
            if (!IsCurrentConnectionShared())
            {
                Content = ResourcesHelper.GetValue("_General_ReuseExistingConnection");
                Icon = "pb_icon_unlock";
                IsEnabled = ConnectionsAvailable();
            }
            else
            {
                Content = ResourcesHelper.GetValue("DatasourceConnectionsButton_ConnectionShared");
                Icon = "pb_icon_lock";
            }
        }

        private bool IsCurrentConnectionShared()
        {
            string currentConnectionId = _mainDialog?.InnerConnection?.Id;
            // A dialog that has switched away from its initial connection adds one reference that
            // the stored references do not yet count, and shared means the total reaches 2.
            // Example: initial "A" and current "A" with 1 stored reference gives 1+0, not shared.
            // Switching to "B" with 1 stored reference gives 1+1, shared. A null or empty current
            // Id is never shared.
            int addCount = _initialConnectionId.Equals(currentConnectionId, StringComparison.InvariantCulture) ? 0 : 1;
            return !string.IsNullOrEmpty(currentConnectionId) && !(ConnectionManagerHelper.GetDatasourceReferences(currentConnectionId).Count + addCount < 2);
        }

        private bool ConnectionsAvailable()
        {
            List<ConnectionInfo> connections = new List<ConnectionInfo>();
            foreach (var connectionType in ConnectionTypes ?? new[] { ConnectionType })
            {
                ConnectionInfoCollection cl = ConnectionManagerHelper.GetAllOfType(connectionType);
                if (cl != null)
                {
                    connections.AddRange(cl);
                }
            }

            // Zero connections gives false. Exactly one gives true only when List.Contains does
            // not find the dialog's current connection. Two or more give true without checking
            // which connections they are.
            if (connections.Count > 0)
            {
                if (connections.Count == 1)
                {
                    return !connections.Contains(_mainDialog?.InnerConnection);
                }

                return true;
            }

            return false;
        }
    }
}
