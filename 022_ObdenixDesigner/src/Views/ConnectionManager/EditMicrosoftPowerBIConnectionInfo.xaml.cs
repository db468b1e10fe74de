/*
 * Fills a Power BI connection editor on load and throws an exception for a connection of another
 * type.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

public partial class EditMicrosoftPowerBIConnectionInfo : UserControl
{
    private readonly MicrosoftPowerBIConnectionInfo _innerConnection;

    public EditMicrosoftPowerBIConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();
        _innerConnection = credentialSet as MicrosoftPowerBIConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection == null)
        {
            throw new DataTypeNotMatchingDialogException("No Microsoft Graph credentials data found.");
        }

        // Only a single-tenant connection ticks the checkbox, shows the tenant panel and fills the
        // client and tenant IDs; otherwise those controls keep their XAML defaults.
        if (_innerConnection.TenantType == Helpers.MicrosoftGraphTenant.Singletenant)
        {
            UseSingleTenantCheckBox.IsChecked = true;
            SingleTenantPanel.Visibility = Visibility.Visible;

            ClientIdTextBox.Text = _innerConnection.ClientID;
            TenantIdTextBox.Text = _innerConnection.TenantID;
        }

        // The username and password are copied whatever the tenant type is.
        UsernameTextBox.Text = _innerConnection.Username;
        PasswordTextBox.Password = _innerConnection.Password;
    }
}
