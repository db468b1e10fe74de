/*
 * Loads the stored username and password of a network-share connection into the editor's text box
 * and password box when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditNetworkShareFileDirectResourceConnectionInfo.xaml
    /// </summary>
    public partial class EditNetworkShareFileDirectResourceConnectionInfo : UserControl
    {
        private readonly NetworkShareFileDirectResourceConnectionInfo _innerConnection;

        public EditNetworkShareFileDirectResourceConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();

            // The cast yields null for any other connection type, and OnLoaded checks for that.
            _innerConnection = credentialSet as NetworkShareFileDirectResourceConnectionInfo;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                // Null credentials are shown as empty fields.
                UsernameTextBox.Text = _innerConnection.UserName ?? string.Empty;
                PasswordPasswordBox.Password = _innerConnection.Password ?? string.Empty;
            }
            else
            {
                // This editor throws ConnectionNotFoundException with its own type, not the
                // type-mismatch exception used by the other editors.
                throw new ConnectionNotFoundException(typeof(EditNetworkShareFileDirectResourceConnectionInfo));
            }
        }
    }
}
