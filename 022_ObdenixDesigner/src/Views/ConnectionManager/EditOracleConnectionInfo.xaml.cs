/*
 * Fills the Oracle connection view from a connection object when it loads. A custom connection
 * shows only its raw connection string in a password box and hides the host, port, SID, user and
 * password rows. Any other connection has its string parsed back into those fields by
 * OracleDataHelper. A parse error goes to a message box over the hosting window, or to the log
 * when no window is found by walking the visual tree. A non-Oracle argument makes load throw with
 * a localized message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;
using Window = System.Windows.Window;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditOracleConnectionInfo.xaml
/// </summary>
public partial class EditOracleConnectionInfo
{
    /// <summary>
    /// Null when the constructor's argument is not an OracleConnectionInfo.
    /// </summary>
    private readonly OracleConnectionInfo _innerConnection;

    public EditOracleConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();

        _innerConnection = credentialSet as OracleConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection != null)
        {
            // The custom layout swaps every field row for the single connection-string row.
            if (_innerConnection.IsCustomConnection)
            {
                ConnectionStringPasswordBox.Password = _innerConnection.ConnectionString ?? string.Empty;
                HostnameLabel.Visibility = Visibility.Collapsed;
                HostnameTextBox.Visibility = Visibility.Collapsed;
                PortLabel.Visibility = Visibility.Collapsed;
                PortTextBox.Visibility = Visibility.Collapsed;
                SidLabel.Visibility = Visibility.Collapsed;
                SidTextBox.Visibility = Visibility.Collapsed;
                UsernameLabel.Visibility = Visibility.Collapsed;
                UsernameTextBox.Visibility = Visibility.Collapsed;
                PasswordLabel.Visibility = Visibility.Collapsed;
                PasswordTextBox.Visibility = Visibility.Collapsed;
                ConnectionStringLabel.Visibility = Visibility.Visible;
                ConnectionStringPasswordBox.Visibility = Visibility.Visible;
            }
            else
            {
                // Row visibility is not touched here, so the field rows keep the layout set in
                // XAML.
                RestoreOracleConnectionString(_innerConnection.ConnectionString);
            }
        }
        else
        {
            throw new DataTypeNotMatchingDialogException(ResourcesHelper.GetValue("EditOracleConnectionInfo_NoOracleConnectionCouldBeFound_"));
        }
    }

    private void RestoreOracleConnectionString(string connectionString)
    {
        // A null or empty string leaves all field boxes unchanged and reports nothing.
        if (string.IsNullOrEmpty(connectionString))
        {
            return;
        }

        try
        {
            OracleDataHelper service = new OracleDataHelper();
            // The boxes are assigned only after this call returns, so when it throws, none of them
            // is filled.
            service.RestoreFromOracleConnectionString(connectionString, out string hostname, out int port, out string sid, out string username, out string password);
            HostnameTextBox.Text = hostname;
            // The port is formatted with the current culture.
            PortTextBox.Text = port.ToString();
            SidTextBox.Text = sid;
            UsernameTextBox.Text = username;
            PasswordTextBox.Password = password;
        }
        catch (Exception ex)
        {
            // Errors are shown to the user when a hosting window can be found and logged
            // otherwise.
            var window = GetWindow();
            if (window != null)
            {
                MessageBoxHelper.ShowError(window, ex);
            }
            else
            {
                LogHelper.Error(ex);
            }
        }
    }

    private Window GetWindow()
    {
        DependencyObject ancestor = VisualTreeHelper.GetParent(this);
        // Climbs parents until it reaches a Window that has no visual parent of its own, passing
        // over any Window that has one. If the chain ends first, ancestor is null and the method
        // returns null.
        while (ancestor != null && (!(ancestor is Window) || VisualTreeHelper.GetParent(ancestor) != null))
        {
            ancestor = VisualTreeHelper.GetParent(ancestor);
        }

        var window = ancestor as Window;
        return window;
    }

}
