/*
 * Fills the SAP connection view according to the concrete subtype of the connection it is given.
 * Client and language are shown for any SapConnectionInfo. A direct RFC connection adds
 * credentials and server fields, and whether a message server is set selects the
 * single-application-server or the load-balancing layout. A gateway connection replaces the
 * application server rows with authentication type and URI. A non-SAP argument makes load throw
 * DataTypeNotMatchingDialogException with a localized message.
 */
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditSapConnectionInfo.xaml
/// </summary>
public partial class EditSapConnectionInfo
{
    /// <summary>
    /// Null when the constructor's argument is not a SapConnectionInfo.
    /// </summary>
    private readonly SapConnectionInfo _innerCredentials;

    public EditSapConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();

        _innerCredentials = credentialSet as SapConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerCredentials != null)
        {
            // These two fields are set before the switch, so every SAP subtype gets them,
            // including ones the switch does not handle.
            ClientTextBox.Text = _innerCredentials.Client;
            LanguageTextBox.Text = _innerCredentials.Language;

            switch (_innerCredentials)
            {
                case SapDirectRfcConnectionInfo directRfcConnectionInfo:
                    AccessTypeTextBox.Text = ResourcesHelper.GetValue("EditSapConnectionInfo_DirectRFC");
                    UsernameTextBox.Text = directRfcConnectionInfo.UserName;
                    PasswordPasswordBox.Password = directRfcConnectionInfo.Password;
                    AppServerTextBox.Text = directRfcConnectionInfo.AppServer;
                    SystemNoTextBox.Text = directRfcConnectionInfo.SystemNumber;
                    MessageServerTextBox.Text = directRfcConnectionInfo.MessageServer;
                    LogonGroupTextBox.Text = directRfcConnectionInfo.LogonGroup;
                    SidTextBox.Text = directRfcConnectionInfo.Sid;

                    // A null, empty or whitespace-only message server, such as "" or "  ", selects
                    // the single-server case, which keeps the row layout from XAML.
                    if (string.IsNullOrWhiteSpace(directRfcConnectionInfo.MessageServer))
                    {
                        RfcTypeTextBox.Text = ResourcesHelper.GetValue("_General_SingleApplicationServer");
                    }
                    else
                    {
                        // In load-balancing mode, the application server and system number rows
                        // are hidden, and the message server, logon group and SID rows are shown.
                        RfcTypeTextBox.Text = ResourcesHelper.GetValue("_General_LoadBalancing");

                        AppServerLabel.Visibility = Visibility.Collapsed;
                        AppServerTextBox.Visibility = Visibility.Collapsed;
                        SystemNoLabel.Visibility = Visibility.Collapsed;
                        SystemNoTextBox.Visibility = Visibility.Collapsed;

                        MessageServerLabel.Visibility = Visibility.Visible;
                        MessageServerTextBox.Visibility = Visibility.Visible;
                        LogonGroupLabel.Visibility = Visibility.Visible;
                        LogonGroupTextBox.Visibility = Visibility.Visible;
                        SidLabel.Visibility = Visibility.Visible;
                        SidTextBox.Visibility = Visibility.Visible;
                    }
                    break;
                case SapGatewayConnectionInfo gatewayConnectionInfo:
                    // A missing authentication object shows an empty authentication type.
                    AuthTypeTextBox.Text = gatewayConnectionInfo.Authentication?.AuthenticationType ?? string.Empty;
                    UriTextBox.Text = gatewayConnectionInfo.Uri;

                    // The gateway layout hides the application server rows and shows
                    // authentication type and URI; the access type box is not set in this branch.
                    AppServerLabel.Visibility = Visibility.Collapsed;
                    AppServerTextBox.Visibility = Visibility.Collapsed;
                    SystemNoLabel.Visibility = Visibility.Collapsed;
                    SystemNoTextBox.Visibility = Visibility.Collapsed;

                    AuthTypeLabel.Visibility = Visibility.Visible;
                    AuthTypeTextBox.Visibility = Visibility.Visible;
                    UriLabel.Visibility = Visibility.Visible;
                    UriTextBox.Visibility = Visibility.Visible;
                    break;
                // Any other subtype keeps only client and language and leaves every row's
                // visibility as set in XAML.
                default:
                    return;
            }
        }
        else
        {
            throw new DataTypeNotMatchingDialogException(ResourcesHelper.GetValue("EditSapConnectionInfo_NoSAPConnectionCouldBeFound_"));
        }
    }
}
