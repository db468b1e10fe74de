/*
 * Fills a Microsoft Graph connection editor when the control loads. It copies the client and
 * tenant IDs into text boxes, shows the grid that matches the tenant type and labels that grid's
 * authorization button by whether a token is stored. The constructor only casts the passed
 * connection, so a connection of the wrong type only raises an exception at load time.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.ConnectionManager;

public partial class EditMicrosoftGraphConnectionInfo : UserControl
{
    /// <summary>
    /// Null when the constructor received a connection of another type; OnLoaded rejects that case
    /// before any other code reads it.
    /// </summary>
    private readonly MicrosoftGraphConnectionInfo _innerConnection;

    private readonly string _authorizedText = ResourcesHelper.GetValue("_General_IsAuthorized");
    private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_Authorize");

    public EditMicrosoftGraphConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();
        _innerConnection = credentialSet as MicrosoftGraphConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection == null)
        {
            throw new DataTypeNotMatchingDialogException("No Microsoft Graph credentials data found.");
        }

        ClientID.Text = _innerConnection.ClientID;
        TenantID.Text = _innerConnection.TenantID;

        SetAuthorizationButton();

        // Index 0 means multitenant and index 1 means single tenant; any other tenant value leaves
        // the combo box selection as it is.
        if (_innerConnection.TenantType == MicrosoftGraphTenant.Multitenant)
        {
            TenantTypeComboBox.SelectedIndex = 0;
        }
        else if (_innerConnection.TenantType == MicrosoftGraphTenant.Singletenant)
        {
            TenantTypeComboBox.SelectedIndex = 1;
        }
    }

    private void SetAuthorizationButton()
    {
        // A missing or empty token shows the prompt to authorize, and any stored token shows the
        // authorized label.
        var buttonText = _innerConnection.AuthToken.IsNullOrEmpty()
            ? _notAuthorizedText
            : _authorizedText;

        // Only the grid for the current tenant type is made visible, and only that grid's button
        // gets the text; any other tenant value changes neither grid.
        if (_innerConnection.TenantType == MicrosoftGraphTenant.Multitenant)
        {
            MultiTenantGrid.Visibility = Visibility.Visible;
            SingleTenantGrid.Visibility = Visibility.Collapsed;
            MultiTenantAuthorisationButton.Content = buttonText;
        }
        else if (_innerConnection.TenantType == MicrosoftGraphTenant.Singletenant)
        {
            SingleTenantGrid.Visibility = Visibility.Visible;
            MultiTenantGrid.Visibility = Visibility.Collapsed;
            SingleTenantAuthorisationButton.Content = buttonText;
        }
    }
}
