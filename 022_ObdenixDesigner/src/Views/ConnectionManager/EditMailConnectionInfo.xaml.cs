/*
 * Fills the mail connection edit view with the incoming and SMTP server addresses, their ports and
 * the login from a MailConnectionInfo given to the constructor. The `as` cast stores any other
 * connection type as null. The Loaded handler then throws a dialog exception instead of filling
 * the fields.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditMailConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditMailConnectionInfo
    {
        private readonly MailConnectionInfo _innerConnection;
        public EditMailConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();
            _innerConnection = credentialSet as MailConnectionInfo;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                ServerTextBox.Text = _innerConnection.Server ?? string.Empty;
                // Ports are formatted with the invariant culture, so their text does not depend on
                // the current culture.
                PortTextBox.Text = _innerConnection.Port.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                ServerSMTPTextBox.Text = _innerConnection.ServerSMTP ?? string.Empty;
                PortSMTPTextBox.Text = _innerConnection.PortSMTP.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                UsernameTextBox.Text = _innerConnection.UserName ?? string.Empty;
                PasswordPasswordBox.Password = _innerConnection.Password ?? string.Empty;
            }
            else
            {
                throw new DataTypeNotMatchingDialogException(@"No mail credential data found.");
            }
        }
    }
}
