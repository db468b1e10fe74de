using System.Windows;
using System.Windows.Controls;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;

namespace Obdenix.Configurator.Pages
{
    /// <summary>Chooses the Hub's user sign-in (SiteSettings:IsPrincipalContextTypeMachine).</summary>
    public partial class AuthenticationPage : Page
    {
        private readonly MainWindow _shell;
        private readonly bool _ready;

        public AuthenticationPage(MainWindow shell, InstallationVm installation)
        {
            InitializeComponent();
            _shell = shell;

            var side = _shell.Snapshot?.Hub;
            string block = installation?.Hub == null ? "The selected installation has no Hub, and only the Hub signs users in."
                : side == null || !side.Parseable ? "The Hub configuration file cannot be read. Repair it in the raw editor."
                : _shell.Pending.HasRawHubOverride ? "A raw edit of the Hub configuration is pending. Apply or discard it first."
                : null;
            if (block != null)
            {
                BlockedText.Text = block;
                BlockedText.Visibility = Visibility.Visible;
                EditorPanel.Visibility = Visibility.Collapsed;
                return;
            }

            bool localUsers = _shell.Pending.HubPrincipalContextMachine ?? side.IsPrincipalContextTypeMachine ?? false;
            (localUsers ? LocalUsersRadio : DirectoryUsersRadio).IsChecked = true;
            _ready = true;
        }

        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            if (_ready) _shell.Pending.SetHubPrincipalContextMachine(LocalUsersRadio.IsChecked == true);
        }
    }
}
