/*
 * Shows an ODBC connection's connection string in a text box when the editor loads.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager
{
    public partial class EditOdbcConnectionInfo : UserControl
    {
        private readonly OdbcConnectionInfo _innerConnection;

        public EditOdbcConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();

            // Null when the passed connection is not an ODBC connection, which OnLoaded turns into
            // an exception.
            _innerConnection = credentialSet as OdbcConnectionInfo;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                // A null connection string is shown as an empty box.
                ConnectionStringTextBox.Text = _innerConnection.ConnectionString ?? string.Empty;
            }
            else
            {
                throw new DataTypeNotMatchingDialogException(ResourcesHelper.GetValue("EditOdbcConnectionInfo_NoODBCConnectionCouldBeFound_"));
            }
        }
    }
}
