/*
 * Fills an MQTT connection editor when it loads by copying the stored connection settings and
 * credentials into its controls. A connection of another type raises an exception at that point
 * instead of in the constructor.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditMqttConnectionInfo.xaml
/// </summary>
public partial class EditMqttConnectionInfo : UserControl
{
    private readonly MqttConnectionInfo _innerConnection;

    public EditMqttConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();

        _innerConnection = credentialSet as MqttConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection != null)
        {
            ServerTextBox.Text = _innerConnection.Server ?? string.Empty;
            // The invariant culture keeps the port and keep-alive digits free of locale
            // formatting.
            PortTextBox.Text = _innerConnection.Port.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            KeepAliveTextBox.Text = _innerConnection.KeepAlive.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            // When ScriptHelper.ContainsCode reports script in the client ID, the box shows the
            // fixed text "Code defined" instead of the raw value; otherwise a null ID becomes an
            // empty string.
            ClientIdTextBox.Text = ScriptHelper.ContainsCode(_innerConnection.ClientID) ? "Code defined" : _innerConnection.ClientID ?? string.Empty;
            CleanSessionCheckBox.IsChecked = _innerConnection.CleanSession;
            UsernameTextBox.Text = _innerConnection.UserName ?? string.Empty;
            // A null password becomes an empty password box.
            PasswordPasswordBox.Password = _innerConnection.Password ?? string.Empty;
        }
        else
        {
            throw new DataTypeNotMatchingDialogException("No mail credential data found.");
        }
    }
}
