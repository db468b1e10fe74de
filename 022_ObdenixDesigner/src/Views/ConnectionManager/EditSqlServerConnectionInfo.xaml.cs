/*
 * Shows a SQL Server connection's server, user name, password and catalog in the edit fields once
 * the control has loaded. The constructor only stores the passed connection. OnLoaded then copies
 * its values in, turning null properties into empty text. If the stored value is missing, OnLoaded
 * throws a DataTypeNotMatchingDialogException with a resource text.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
///     Interaction logic for EditSqlServerConnectionInfo.xaml
/// </summary>
public partial class EditSqlServerConnectionInfo : UserControl
{
    private readonly SqlServerConnectionInfo _innerConnection;

    public EditSqlServerConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();
        // A null or non-SQL Server connection leaves this null instead of failing here, so the
        // error only surfaces when the control loads.
        _innerConnection = credentialSet as SqlServerConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection is not null)
        {
            ServerTextBox.Text = _innerConnection.Server ?? string.Empty;
            UsernameTextBox.Text = _innerConnection.UserName ?? string.Empty;
            PasswordPasswordBox.Password = _innerConnection.Password ?? string.Empty;
            CatalogTextBox.Text = _innerConnection.Catalog ?? string.Empty;
        }
        else
        {
            throw new DataTypeNotMatchingDialogException(
                ResourcesHelper.GetValue("EditSqlServerConnectionInfo_NoSQLServerConnectionCouldBeFound_"));
        }
    }
}
