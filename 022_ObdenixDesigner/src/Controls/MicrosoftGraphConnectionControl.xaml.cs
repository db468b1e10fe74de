/*
 * Edits a Microsoft Graph connection. A tenant-type combo box switches between a multi-tenant and
 * a single-tenant panel, each with an authorize button that gathers scopes in a dialog and then
 * obtains a token. Both flows, LoadConnection and FormToElement share _authToken, and
 * SetAuthorizationButton labels the current tenant's button by whether a token is held.
 * LoadConnection fills the form from a saved connection; FormToElement copies the form back into a
 * given connection and refuses when no token exists.
 */
using Obdenix.Common.Helpers;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class MicrosoftGraphConnectionControl : UserControl
{
    /// <summary>
    /// Looked up once in the constructor and used as the owner of every dialog and message box
    /// here.
    /// </summary>
    private Window _parentWindow;

    public MicrosoftGraphDatasourceType DatasourceType { get; set; }

    private MicrosoftGraphTenant _tenantType;

    public MicrosoftGraphTenant TenantType
    {
        get => _tenantType;
        set
        {
            _tenantType = value;
            SetTenantPanel(_tenantType);
        }
    }

    private string _authToken;

    private readonly string _authorizedText = ResourcesHelper.GetValue("_General_IsAuthorized");
    private readonly string _notAuthorizedText = ResourcesHelper.GetValue("_General_Authorize");

    public MicrosoftGraphConnectionControl()
    {
        InitializeComponent();
        _parentWindow = this.GetParentOfTypeOrBaseType<Window>();
    }

    private void TenantTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedItem = TenantTypeComboBox.SelectedItem as ComboBoxItem;
        if (selectedItem != null)
        {
            var tenantType = selectedItem.Tag.ToString();
            // Any tag other than "MultiTenant" selects single tenant. The setter writes
            // SelectedIndex back in SetTenantPanel, so index 0 must be the multi-tenant item and
            // index 1 the single-tenant one.
            this.TenantType = tenantType == "MultiTenant" ? MicrosoftGraphTenant.Multitenant : MicrosoftGraphTenant.Singletenant;
        }
    }

    private void MultiTenantAuthorisationButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var authTasks = new List<MicrosoftGraphDatasourceType>();

            var singleTenantSelectionDialog =
                new MicrosoftGraphSelectScopesDialog(DatasourceType, ClientActionExecutor.AiRequiredMsGraphTypes) { Owner = _parentWindow };

            if (singleTenantSelectionDialog.ShowDialog().GetValueOrDefault())
            {
                authTasks = singleTenantSelectionDialog.SelectedMicrosoftGraphDatasourceTypes;
            }
            else
            {
                // Cancelling the scope dialog ends the flow and leaves the token and button text
                // unchanged.
                return;
            }

            var authorisationDialog = new MicrosoftGraphAuthorisationDialog(authTasks) { Owner = _parentWindow };
            // If this dialog is cancelled, the previous token is kept, but the button is still
            // refreshed below.
            if (authorisationDialog.ShowDialog().GetValueOrDefault())
            {
                _authToken = authorisationDialog.AuthToken;
            }

            SetAuthorizationButton();
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(_parentWindow, ex.Message);
        }
    }

    /// <summary>
    /// Because the handler is async void, the try/catch around the awaited call is what reports
    /// sign-in failures.
    /// </summary>
    private async void SingleTenantAuthorisationButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var authTasks = new List<MicrosoftGraphDatasourceType>();

            var singleTenantSelectionDialog =
                new MicrosoftGraphSelectScopesDialog(DatasourceType, ClientActionExecutor.AiRequiredMsGraphTypes) { Owner = _parentWindow };

            if (singleTenantSelectionDialog.ShowDialog().GetValueOrDefault())
            {
                authTasks = singleTenantSelectionDialog.SelectedMicrosoftGraphDatasourceTypes;
            }
            else
            {
                return;
            }

            // The session uses the client and tenant IDs typed into the form and the scopes
            // derived from the selected datasource types.
            var oAuthSessionInfo = new GraphHelperUserAuth(ClientID.Text, TenantID.Text
                , MicrosoftGraphHelper.GetScopeFromMicrosoftGraphDatasourceTypeList(authTasks));

            // The callback gets a user code and a URL. It copies the code to the clipboard, tells
            // the user, opens the URL, and returns a completed task so sign-in can continue.
            await oAuthSessionInfo.InitGraphAsync((code, url) =>
            {
                System.Windows.Clipboard.SetText(code);
                MessageBoxHelper.Show(_parentWindow, ResourcesHelper.GetValue("MicrosoftGraphConnectionControl_UserCode_0_CopiedToClipboard", code));
                ProcessHelper.OpenPath(url);
                return Task.FromResult(0);
            });

            // The refresh token is what gets stored and later saved with the connection.
            _authToken = oAuthSessionInfo.GetRefreshToken();
            SetAuthorizationButton();
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(_parentWindow, ex.Message);
        }
    }

    public void LoadConnection(MicrosoftGraphConnectionInfo connection)
    {
        _authToken = connection.AuthToken;
        // Tenant type is set before SetAuthorizationButton so that the label goes on the matching
        // button.
        this.TenantType = connection.TenantType;
        ClientID.Text = connection.ClientID;
        TenantID.Text = connection.TenantID;
        SetAuthorizationButton();
    }

    /// <summary>
    /// Returns null after telling the user when no token is held; otherwise it fills and returns
    /// the same connection instance it was given.
    /// </summary>
    public MicrosoftGraphConnectionInfo? FormToElement(MicrosoftGraphConnectionInfo connection)
    {
        if (_authToken.IsNullOrEmpty())
        {
            MessageBoxHelper.Show(_parentWindow, ResourcesHelper.GetValue("EditMicrosoftCalendarDataDialog_NoConnectionDefined"));
            return null;
        }
        connection.AuthToken = _authToken;
        connection.DatasourceType = DatasourceType;
        connection.TenantType = TenantType;
        connection.ClientID = ClientID.Text;
        connection.TenantID = TenantID.Text;

        return connection;
    }

    private void SetAuthorizationButton()
    {
        string buttonText = string.IsNullOrEmpty(_authToken) ? _notAuthorizedText : _authorizedText;

        // Only the current tenant type's button is labelled; the other keeps its previous text.
        if (_tenantType == MicrosoftGraphTenant.Multitenant)
        {
            MultiTenantAuthorisationButton.Content = buttonText;
        }
        else if (_tenantType == MicrosoftGraphTenant.Singletenant)
        {
            SingleTenantAuthorisationButton.Content = buttonText;
        }
    }

    private void SetTenantPanel(MicrosoftGraphTenant tenant)
    {
        if (tenant == MicrosoftGraphTenant.Multitenant)
        {
            TenantTypeComboBox.SelectedIndex = 0;
            MultiTenantGrid.Visibility = Visibility.Visible;
            SingleTenantGrid.Visibility = Visibility.Collapsed;
        }
        else if (tenant == MicrosoftGraphTenant.Singletenant)
        {
            TenantTypeComboBox.SelectedIndex = 1;
            MultiTenantGrid.Visibility = Visibility.Collapsed;
            SingleTenantGrid.Visibility = Visibility.Visible;
        }
    }
}
