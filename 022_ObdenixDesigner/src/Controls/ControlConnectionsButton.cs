/*
 * Provides a button that lets a shared connection dialog switch to another saved connection of one
 * type, or drop back to a fresh one. On Loaded, the button finds its parent window as an
 * ISharedConnectionDialog and records the dialog's starting connection Id. Each click builds a
 * context menu from ConnectionManagerHelper.GetAllOfType. Each menu action replaces the dialog's
 * InnerConnection, calls LoadConnection, and then refreshes the button's label, icon and enabled
 * state. Whether the connection counts as shared depends on the starting Id and on the reference
 * count for the current Id, so OnLoaded must run before any click.
 */
namespace Obdenix.Designer.Controls
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Obdenix.Designer.ConnectionManager;
    using Obdenix.Designer.Helpers;

    /// <summary>
    /// Represents a <see cref="ValriMexButton"/> that may be used within any connection dialog, that may be shared.
    /// </summary>
    public class ControlConnectionsButton :
        ValriMexButton
    {
        /// <summary>
        /// Set once in OnLoaded; the click handlers and state checks read and replace its
        /// InnerConnection.
        /// </summary>
        private ISharedConnectionDialog _mainDialog;
        /// <summary>
        /// Empty string when the dialog started with no connection or no Id;
        /// IsCurrentConnectionShared compares against it to tell whether the user switched
        /// connections.
        /// </summary>
        private string _initialConnectionId;

        /// <summary>
        /// Creates an instance of the <see cref="ControlConnectionsButton"/> class.
        /// </summary>
        public ControlConnectionsButton()
        {
            // Click opens the menu, and Loaded binds the button to its dialog.
            this.Click += (this.OnButtonClick);
            this.Loaded += (this.OnLoaded);
            // Makes the control use the default style keyed by this type rather than the one for
            // ValriMexButton.
            this.DefaultStyleKey = typeof(ControlConnectionsButton);
        }

        /// <summary>
        /// Creates an instance of the <see cref="ControlConnectionsButton"/> class and sets the specifieid
        /// connection type as the <see cref="ConnectionType"/> property value.
        /// </summary>
        /// <param name="connectionType">
        /// The value to use to initialize the <see cref="ConnectionType"/> property.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="connectionType"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="connectionType"/> is not a sub type of the <see cref="ConnectionInfo"/> type.
        /// </exception>
        public ControlConnectionsButton(Type connectionType)
            : this()
        {
            if (connectionType == null)
            {
                throw new ArgumentNullException(nameof(connectionType));
            }

            // ConnectionInfo must be among the types GetBaseTypes returns for connectionType;
            // otherwise the argument is rejected before ConnectionType is set.
            if (!(connectionType.GetBaseTypes().Contains(typeof(ConnectionInfo))))
            {
                throw new ArgumentOutOfRangeException(nameof(connectionType));
            }

            this.ConnectionType = connectionType;
        }

        /// <summary>
        /// Gets the connection type. Only connections of this type will be shown.
        /// </summary>
        public Type ConnectionType
        {
            get { return (Type)this.GetValue(ConnectionTypeProperty); }
            set { this.SetValue(ConnectionTypeProperty, value); }
        }
        public static readonly DependencyProperty ConnectionTypeProperty = DependencyProperty.Register("ConnectionType", typeof(Type), typeof(ControlConnectionsButton), null);
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Only an enclosing Window that also implements ISharedConnectionDialog qualifies; any
            // other ancestor yields null and the button throws below.
            var dialog = GetParentSharedConnectionDialog();

            if (dialog == null)
            {
                throw new NullReferenceException(ResourcesHelper.GetValue("DatasourceConnectionsButton_CannotFindDatasourceDialog_"));
            }
            
            _mainDialog = dialog;
            // Captured at load time so a later switch to a different Id can be detected.
            _initialConnectionId = _mainDialog?.InnerConnection?.Id ?? string.Empty;

            this.ShowCurrentConnectionState();
        }

        private void OnButtonClick(object sender, RoutedEventArgs args)
        {
            var menu = new ContextMenu();
            var connections = ConnectionManagerHelper.GetAllOfType(this.ConnectionType, null);

            // If the connection is not shared, the other connections appear as top-level items. If
            // it is shared, they are nested under a reuse item, next to an item that removes the
            // shared connection.
            if (!IsCurrentConnectionShared())
            {
                foreach (var connection in connections)
                {
                    // The dialog's own current connection is left out, so the menu offers only
                    // alternatives.
                    if (!connection.Id.Equals(_mainDialog?.InnerConnection?.Id, StringComparison.InvariantCulture))
                    {
                        var menuItem = new MenuItem
                        {
                            Header = connection.Name,
                            Tag = connection
                        };

                        menuItem.Click += this.OnUseSharedConnectionClick;
                        menu.Items.Add(menuItem);
                    }
                }
            }
            else
            {
                var reuseConnectionMenuItem = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("_General_ReuseExistingConnection")
                };

                foreach (var connection in connections)
                {
                    if (!connection.Id.Equals(_mainDialog?.InnerConnection?.Id, StringComparison.InvariantCulture))
                    {
                        var innerMenuItem = new MenuItem
                        {
                            Header = connection.Name,
                            Tag = connection
                        };

                        innerMenuItem.Click += this.OnUseSharedConnectionClick;
                        reuseConnectionMenuItem.Items.Add(innerMenuItem);
                    }
                }

                // With no other connection of this type, the reuse submenu is shown but disabled.
                reuseConnectionMenuItem.IsEnabled = reuseConnectionMenuItem.Items.Count > 0;

                menu.Items.Add(reuseConnectionMenuItem);

                var deleteMenuItem = new MenuItem
                {
                    Header = ResourcesHelper.GetValue("DatasourceConnectionsButton_RemoveSharedConnection")
                };

                deleteMenuItem.Click += this.OnDeleteSharedConnectionClick;
                // Removal is offered only when the current connection has a non-empty Id.
                deleteMenuItem.IsEnabled = !string.IsNullOrEmpty(_mainDialog.InnerConnection.Id);

                menu.Items.Add(deleteMenuItem);
            }

#pragma warning disable IDE0019
            var senderButton = sender as Button;
#pragma warning restore IDE0019

            // If the sender is not a Button, the placement target is null.
            menu.PlacementTarget = senderButton;
            menu.IsOpen = true;
        }

        private async void OnUseSharedConnectionClick(object sender, RoutedEventArgs args)
        {
            try
            {
                var menuItem = args?.Source as MenuItem;
                var selectedConnection = menuItem?.Tag as ConnectionInfo;

                if (selectedConnection != null)
                {
                    // Pasted certificates are processed on the listed connection before it is
                    // cloned, so the clone carries the result.
                    if (selectedConnection is ICopyPasteCertificates pasteCertInterface)
                    {
                        pasteCertInterface.ProcessPastedCertificates();
                    }

                    // The dialog is given the result of Clone instead of the menu's instance. A
                    // result that is not a ConnectionInfo becomes null.
                    _mainDialog.InnerConnection = selectedConnection.Clone() as ConnectionInfo;
                    _mainDialog.LoadConnection();
                }

                this.ShowCurrentConnectionState();
            }
            catch (Exception ex)
            {
                // On any failure the error is shown, and the dialog is reset to a new, default
                // instance of ConnectionType so that it does not keep a half-loaded connection.
                Helpers.MessageBoxHelper.ShowError(_mainDialog as Window, ResourcesHelper.GetValue("_General_CouldNotLoadTheConnection_"), ex);

                _mainDialog.InnerConnection = Activator.CreateInstance(this.ConnectionType) as ConnectionInfo;
                _mainDialog.LoadConnection();

                this.ShowCurrentConnectionState();
            }
        }
        
        private async void OnDeleteSharedConnectionClick(object sender, RoutedEventArgs args)
        {
            await ((object)this).TryRunAsync(async () =>
            {
                // Removing sharing means giving the dialog a newly constructed connection of
                // ConnectionType in place of the current one.
                _mainDialog.InnerConnection = Activator.CreateInstance(this.ConnectionType) as ConnectionInfo;
                _mainDialog.LoadConnection();

                ShowCurrentConnectionState();
            }).ConfigureAwait(false);
        }

        private ISharedConnectionDialog GetParentSharedConnectionDialog()
        {
            return (this.GetParentOfBaseType<Window>() as ISharedConnectionDialog);
        }

        private void ShowCurrentConnectionState()
        {
            if (!IsCurrentConnectionShared())
            {
                this.Content = ResourcesHelper.GetValue("_General_ReuseExistingConnection");
                this.Icon = "pb_icon_unlock";
                this.IsEnabled = ConnectionsAvailable();
            }
            else
            {
                this.Content = ResourcesHelper.GetValue("DatasourceConnectionsButton_ConnectionShared");
                this.Icon = "pb_icon_lock";
            }
        }

        /// <summary>
        /// A connection counts as shared when its Id is non-empty and the reference count plus one
        /// for a switch exceeds one. Example: the start and current Id are both "A" with 2
        /// references, so 2+0=2 and it is shared. Switching to "B" with 1 reference gives 1+1=2,
        /// also shared. Keeping "A" with 1 reference gives 1, not shared.
        /// </summary>
        private bool IsCurrentConnectionShared()
        {
            var connectionId = _mainDialog?.InnerConnection?.Id;

            var wasChanged = _initialConnectionId.Equals(connectionId, StringComparison.InvariantCulture) ? 0 : 1;

            return (!string.IsNullOrEmpty(connectionId) &&
                    (ConnectionManagerHelper.GetDatasourceReferences(connectionId).Count + wasChanged) > 1);
        }

        /// <summary>
        /// If the dialog's current connection is in the list, at least one other must exist;
        /// otherwise any entry will do. Example: a list of [current] gives false, and [current, X]
        /// gives true.
        /// </summary>
        private bool ConnectionsAvailable()
        {
            var connections = ConnectionManagerHelper.GetAllOfType(this.ConnectionType, null);

            if (_mainDialog?.InnerConnection != null &&
                connections.Contains(_mainDialog.InnerConnection))
            {
                return connections.Count > 1;
            }

            return connections.Count > 0;
        }
    }
}
