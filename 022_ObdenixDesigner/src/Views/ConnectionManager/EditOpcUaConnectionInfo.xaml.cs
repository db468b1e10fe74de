/*
 * Fills the OPC UA connection view's text boxes from the connection object given to the
 * constructor. The constructor keeps that object only when it is an OpcUaConnectionInfo. On load,
 * the handler copies the session name, timeout, endpoint, server URL and user token into the
 * controls, and shows the username row only for user-name authentication. When the cast failed, it
 * throws DataTypeNotMatchingDialogException instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditOpcUaConnectionInfo.xaml
/// </summary>
public partial class EditOpcUaConnectionInfo
{
    /// <summary>
    /// Null when the constructor's argument is not an OpcUaConnectionInfo; OnLoaded branches on
    /// this.
    /// </summary>
    private readonly OpcUaConnectionInfo _innerConnection;

    public EditOpcUaConnectionInfo(ConnectionInfo sharedConnnection)
    {
        InitializeComponent();

        // `as` gives null rather than throwing on a wrong type, so the mismatch is only reported
        // when the view loads.
        _innerConnection = sharedConnnection as OpcUaConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection != null)
        {
            SessionNameTextBox.Text = _innerConnection.SessionName ?? string.Empty;
            SessionTimeoutTextBox.Text = _innerConnection.SessionTimeout.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            EndpointTextBox.Text = new EndpointBinding(_innerConnection.Endpoint.GetEndpointDescription())?.ToString() ?? string.Empty;
            ServerUrlTextBox.Text = _innerConnection.Endpoint.URL ?? string.Empty;
            // With no user token, the box reads Anonymous.
            AuthenticationTextBox.Text = _innerConnection?.UserToken?.Type.ToString() ?? OpcUaAuthenticationType.Anonymous.ToString();
            UsernameTextBox.Text = _innerConnection?.UserToken?.UserName ?? string.Empty;

            // The username row is visible only when a token exists and its type is UserName;
            // anonymous and every other type collapse it.
            if (_innerConnection.UserToken != null && _innerConnection.UserToken.Type == OpcUaAuthenticationType.UserName)
            {
                UsernameLabel.Visibility = Visibility.Visible;
                UsernameTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                UsernameLabel.Visibility = Visibility.Collapsed;
                UsernameTextBox.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            // The username row is collapsed before the exception leaves the handler.
            UsernameLabel.Visibility = Visibility.Collapsed;
            UsernameTextBox.Visibility = Visibility.Collapsed;
            throw new DataTypeNotMatchingDialogException("No OPC UA connection data found.");
        }
    }
}
