/*
 * Fills the connection's address and routing fields in the edit view from the connection passed to
 * the constructor. The constructor casts that connection with `as`, so a connection of another
 * type is stored as null. That fails only later, when the Loaded handler throws a dialog exception
 * instead of filling the fields.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditBeckhoffConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditBeckhoffConnectionInfo
    {

        private readonly BeckhoffConnectionInfo _innerConnection;
        public EditBeckhoffConnectionInfo(ConnectionInfo connection)
        {
            InitializeComponent();
            _innerConnection = connection as BeckhoffConnectionInfo;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            // Null here means the constructor got null or a connection of another type.
            if (_innerConnection != null)
            {
                AMSNetIDTextBox.Text = _innerConnection.AMSNetID ?? string.Empty;
                ADSPortTextBox.Text = _innerConnection.ADSPort.ToString() ?? string.Empty;
                UseRouterCheckbox.IsChecked = _innerConnection.UseRouter;
                LocalAMSNetIDTextBox.Text = _innerConnection.LocalAMSNetID;
                RemoteIPv4TextBox.Text = _innerConnection.RemoteIPv4;
            }
            else
            {
                throw new DataTypeNotMatchingDialogException("No Beckhoff TwinCAT 3 connection data found.");
            }
        }
    }
}
