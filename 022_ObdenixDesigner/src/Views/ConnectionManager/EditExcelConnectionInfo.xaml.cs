/*
 * Fills the spreadsheet connection edit view from the connection given to the constructor and
 * shows only the credential fields its subtype uses. The constructor keeps the connection only
 * when it is an ExcelConnectionInfo or a derived type. The Loaded handler fills the common fields,
 * then switches on the runtime subtype. When no matching connection was passed, it throws a dialog
 * exception with a resource text.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditExcelConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditExcelConnectionInfo
    {
        private readonly ExcelConnectionInfo _innerConnection;

        public EditExcelConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();

            _innerConnection = credentialSet as ExcelConnectionInfo;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                // Adds the stored source type, then selects index 0 so the combo box shows it.
                FileSourceTypeComboBox.Items.Add(_innerConnection.FileSourceType);
                FileSourceTypeComboBox.SelectedIndex = 0;

                FileNameTextBox.Text = _innerConnection.DisplayName;

                // The runtime subtype decides which credential controls become visible. A plain
                // ExcelConnectionInfo matches neither case, so all credential controls keep the
                // visibility set in the markup.
                switch (_innerConnection)
                {
                    case ExcelUsernamePasswordConnectionInfo connectionInfo:
                        UsernameTextBox.Text = connectionInfo.Username;
                        PasswordPasswordBox.Password = connectionInfo.Password;

                        UsernameLabel.Visibility = System.Windows.Visibility.Visible;
                        UsernameTextBox.Visibility = System.Windows.Visibility.Visible;
                        PasswordLabel.Visibility = System.Windows.Visibility.Visible;
                        PasswordPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case ExcelTokenConnectionInfo connectionInfo:
                        RefreshTokenPasswordBox.Password = connectionInfo.RefreshToken;

                        RefreshTokenLabel.Visibility = System.Windows.Visibility.Visible;
                        RefreshTokenPasswordBox.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
            else
            {
                throw new DataTypeNotMatchingDialogException(ResourcesHelper.GetValue(@"EditExcelConnectionInfo_NoExcelConnectionCouldBeFound_"));
            }
        }
    }
}
