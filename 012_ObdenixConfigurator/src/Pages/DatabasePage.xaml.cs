using System.Windows;
using System.Windows.Controls;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Windows;

namespace Obdenix.Configurator.Pages
{
    /// <summary>Edits the database connection of the Hub (ConnectionStrings:ObdenixConnection).</summary>
    public partial class DatabasePage : Page
    {
        private readonly MainWindow _shell;
        private readonly bool _ready;

        public DatabasePage(MainWindow shell, InstallationVm installation)
        {
            InitializeComponent();
            _shell = shell;

            var side = _shell.Snapshot?.Hub;
            string block = installation?.Hub == null ? "The selected installation has no Hub, and only the Hub holds a database connection."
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

            TargetText.Text = installation.Hub.Database == null
                ? "The database of this Hub could not be determined."
                : $"Database '{installation.Hub.Database}' on {installation.Hub.CanonicalServer}.";
            ConnectionStringBox.Text = _shell.Pending.HubConnectionString ?? side.ConnectionString ?? string.Empty;
            _ready = true;
        }

        private void ConnectionString_Changed(object sender, TextChangedEventArgs e)
        {
            if (_ready) _shell.Pending.SetHubConnectionString(ConnectionStringBox.Text);
        }
    }
}
