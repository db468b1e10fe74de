/*
 * Offers to recover from an unfinished change journal and from an unfinished service rename, then
 * discovers installations on a background thread and preselects one. The preferred installation is
 * the one whose folder holds this executable, then the first with a service name, then the first
 * in the list. Selecting an installation loads its snapshot, builds a new PendingChanges tracker
 * wired to the apply bar, points the service monitor at its services and rebuilds the current
 * page. Pages reach this shared state through the public Snapshot, Pending, Monitor,
 * CurrentInstallation, StoreCertificates and port-conflict members. Apply hands off to ApplyDialog
 * and reloads from disk only after a successful apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Obdenix.Configurator.Services;
using Obdenix.Configurator.Pages;
using Obdenix.HUB.Setup.Services;
using CERT = Obdenix.HUB.Setup.Services.CertificateStoreService;

namespace Obdenix.Configurator.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays false until discovery has finished and the combo has its items. Until then a
        /// navigation click only records the screen key, and selection changes are ignored.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Set only while the combo is being put back to the previous installation, so that revert
        /// does not re-enter the selection handler and prompt again.
        /// </summary>
        private bool _suppressSelectionEvents;
        private readonly List<InstallationVm> _installations = new();
        /// <summary>
        /// Kept apart from the combo's SelectedItem so a declined switch can be undone. It can be
        /// null when the combo has no installation selected.
        /// </summary>
        private InstallationVm _selected;
        /// <summary>
        /// Null until StoreCertificates is first read.
        /// </summary>
        private IReadOnlyList<CERT.StoreCertificate> _storeCertificates;
        /// <summary>
        /// Key of the screen to show, taken from a navigation radio button's Tag. It stays
        /// "services" until another button is checked.
        /// </summary>
        private string _currentScreen = "services";

        /// <summary>The in-memory representation of the selected installation's files at the last load.</summary>
        public ConfigSnapshot Snapshot { get; private set; }

        /// <summary>Changes accumulated since the last load or apply.</summary>
        public PendingChanges Pending { get; private set; }

        /// <summary>Monitors the selected installation's service(s).</summary>
        public ServiceStatusMonitor Monitor { get; } = new ServiceStatusMonitor();

        public MainWindow()
        {
            InitializeComponent();
            VersionLabel.Text = "Version " + App.ProductVersion;
            // Startup work waits for Loaded because MessageDialog only makes this window the owner
            // once it is loaded.
            Loaded += MainWindow_Loaded;
            // The monitor is disposed with the window.
            Closed += (_, _) => Monitor.Dispose();
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The configurator must start even when discovery misbehaves.
            OfferJournalRecovery();
            await OfferRenameRecoveryAsync();

            List<InstallationVm> all;
            try
            {
                // Discovery runs off the UI thread. Any exception is logged and gives an empty
                // list, so the window still opens.
                all = await Task.Run(InstallationInventory.Discover);
            }
            catch (Exception ex)
            {
                LogService.LogError("Installation discovery failed", ex);
                all = new List<InstallationVm>();
            }

            _installations.AddRange(all);
            InstallationCombo.ItemsSource = _installations;
            // The combo does not learn of List changes by itself, so it is refreshed here and
            // again after each browsed addition.
            InstallationCombo.Items.Refresh();
            // _ready is raised before SelectedIndex is set, so the selection change below reaches
            // the handler and loads that installation.
            _ready = true;

            if (_installations.Count > 0)
            {
                // For example, an executable in C:\X\Configurator gives host C:\X, which matches
                // an installation whose Hub or Api InstallPath is C:\X.
                string host = HostInstallPath();
                int preferred = host == null ? -1 : _installations.FindIndex(vm =>
                    SamePath(vm.Hub?.InstallPath, host) || SamePath(vm.Api?.InstallPath, host));
                if (preferred < 0)
                    preferred = _installations.FindIndex(vm =>
                        vm.Hub?.ServiceName != null || vm.Api?.ServiceName != null);
                InstallationCombo.SelectedIndex = preferred >= 0 ? preferred : 0;
            }
            else
            {
                // With nothing discovered no selection event fires, so the current screen is built
                // directly with a null installation.
                NavigateTo(_currentScreen);
            }
        }

        /// <summary>
        /// A journal present at startup means a change was started and never finished, so the
        /// layout files may be mid-write. Offer to put them back.
        /// </summary>
        private void OfferJournalRecovery()
        {
            BackupHandle recovered = BackupService.TryReadJournal();
            // Null means no journal is present.
            if (recovered == null) return;

            bool restore = MessageDialog.Confirm(this,
                "A previous change did not finish",
                "A change was started and never finished, so the configuration files may be inconsistent.\n\n" +
                "Restore them from the backup taken before that change?",
                MessageSeverity.Warning,
                "Backup: " + recovered.Folder);

            if (restore)
            {
                try
                {
                    BackupService.RestoreFiles(recovered);
                    // The journal is cleared only after the files are restored. If the restore
                    // throws, the journal is left in place and the backup folder is shown.
                    BackupService.ClearJournal();
                    MessageDialog.Notify(this, "Configuration restored",
                        "The configuration files were restored. Check the Services screen and " +
                        "start the services if they are stopped.",
                        MessageSeverity.Success);
                }
                catch (Exception ex)
                {
                    LogService.LogError("Journal recovery failed", ex);
                    MessageDialog.Notify(this, "The restore failed", ex.Message,
                        MessageSeverity.Error, "The backup remains at: " + recovered.Folder);
                }
            }
            else
            {
                // Declining also clears the journal, and the backup folder's path goes to the log.
                BackupService.ClearJournal();
                LogService.Log("Journal recovery declined; backup kept at " + recovered.Folder);
            }
        }

        /// <summary>
        /// A pending-rename record that is still on disk means the removal half of a
        /// rename ran and the creation half never succeeded, so this installation has
        /// no Windows service at all. Offer to finish creating it.
        /// </summary>
        private async Task OfferRenameRecoveryAsync()
        {
            PendingRename pending;
            try
            {
                // A failed check is only logged as a warning and skips the offer, so it never
                // stops startup.
                pending = await Task.Run(ServiceRenamer.FindUnfinished);
            }
            catch (Exception ex)
            {
                LogService.LogWarning("Could not check for an unfinished rename: " + ex.Message);
                return;
            }
            if (pending == null) return;

            bool finish = MessageDialog.Confirm(this,
                "A service rename did not finish",
                $"Renaming '{pending.OldName}' to '{pending.NewName}' stopped after the old service " +
                $"was removed, so this installation currently has no Windows service.\n\n" +
                $"Create '{pending.NewName}' now?",
                MessageSeverity.Warning,
                "Installation folder: " + pending.InstallPath);

            if (!finish)
            {
                LogService.Log("Rename recovery declined for '" + pending.InstallPath + "'.");
                return;
            }

            // A null result means the service was created. Otherwise the returned text is shown as
            // the error.
            string error = await ServiceRenamer.FinishUnfinishedAsync(pending, null);
            if (error == null)
            {
                MessageDialog.Notify(this, "Service restored",
                    "'" + pending.NewName + "' was created. Check the Services screen to confirm it is running.",
                    MessageSeverity.Success);
            }
            else
            {
                MessageDialog.Notify(this, "The repair failed", error, MessageSeverity.Error,
                    "Log file: " + LogService.LogFilePath);
            }
        }

        private void Nav_Checked(object sender, RoutedEventArgs e)
        {
            // The RadioButton's Tag carries the screen key, and any other sender is ignored.
            if (sender is not RadioButton rb || rb.Tag is not string key) return;
            _currentScreen = key;
            // Before _ready, the key is only remembered, and the first loaded selection navigates
            // to it.
            if (_ready) NavigateTo(key);
        }

        /// <summary>
        /// The install folder that appears to host this process, or null when the
        /// configurator is sitting outside its managed layout.
        ///
        /// Used to preselect an installation at startup.
        /// </summary>
        private static string HostInstallPath()
        {
            try
            {
                // ProcessPath can be null, and the app base directory is used then.
                string exeDir = Path.GetDirectoryName(Environment.ProcessPath ?? AppContext.BaseDirectory);
                // Trailing separators are trimmed so GetFileName yields the last folder.
                // C:\X\Configurator gives "Configurator", and its parent C:\X is returned.
                exeDir = Path.GetFullPath(exeDir).TrimEnd('\\', '/');
                if (!string.Equals(Path.GetFileName(exeDir), "Configurator", StringComparison.OrdinalIgnoreCase))
                    return null;
                return Path.GetDirectoryName(exeDir);
            }
            catch
            {
                // Any path failure yields null, which skips the host match.
                return null;
            }
        }

        private static bool SamePath(string first, string second)
        {
            // A null on either side never matches.
            if (first == null || second == null) return false;
            try
            {
                // Compares full paths, ignoring case and trailing separators, so "C:\X\" and
                // "c:\x" are equal. A path that GetFullPath rejects counts as different.
                return string.Equals(
                    Path.GetFullPath(first).TrimEnd('\\', '/'),
                    Path.GetFullPath(second).TrimEnd('\\', '/'),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void InstallationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored before startup finishes and while the handler itself reverts the combo.
            if (!_ready || _suppressSelectionEvents) return;

            if (Pending != null && Pending.HasChanges)
            {
                bool discard = MessageDialog.Confirm(this,
                    "Discard pending changes?",
                    "There are unapplied changes for the current installation. Switching to another " +
                    "installation discards them.",
                    MessageSeverity.Warning);
                if (!discard)
                {
                    // The previous item is put back under suppression, so the revert raises no
                    // second prompt and loads nothing.
                    _suppressSelectionEvents = true;
                    InstallationCombo.SelectedItem = _selected;
                    _suppressSelectionEvents = false;
                    return;
                }
            }

            // The item may be null, and LoadSelection handles that through null-conditional
            // access.
            LoadSelection(InstallationCombo.SelectedItem as InstallationVm);
        }

        private void LoadSelection(InstallationVm vm)
        {
            _selected = vm;
            // A port conflict reported for the previous installation no longer applies.
            PortConflictNotice = null;
            Snapshot = ConfigSnapshot.Load(vm);
            // Unhooking the old tracker stops a discarded tracker from driving the apply bar.
            if (Pending != null) Pending.Changed -= UpdateApplyBar;
            Pending = new PendingChanges(Snapshot);
            Pending.Changed += UpdateApplyBar;
            // Brings the apply bar in line with the new tracker at once.
            UpdateApplyBar();

            // Null names are passed when no installation or service is present.
            Monitor.Watch(vm?.Hub?.ServiceName, vm?.Api?.ServiceName);
            // Rebuilds the current page against the newly loaded installation.
            NavigateTo(_currentScreen);
        }

        /// <summary>Reloads the current installation from disk, discarding pending changes.</summary>
        public void ReloadSelection() => LoadSelection(_selected);

        // ---- Apply bar ---------------------------------------------------------

        private void UpdateApplyBar()
        {
            // The bar has three states: no changes; changes blocked by CanApply, with its reason
            // shown in the danger brush; or applicable changes, with a count and restart hint.
            bool hasChanges = Pending?.HasChanges ?? false;
            DiscardButton.IsEnabled = hasChanges;
            if (!hasChanges)
            {
                ApplyButton.IsEnabled = false;
                PendingText.Text = "No pending changes";
                PendingText.Foreground = (System.Windows.Media.Brush)FindResource("ObdenixBodyTextBrush");
                PendingText.ToolTip = null;
                return;
            }

            if (!Pending.CanApply(out string blocker))
            {
                ApplyButton.IsEnabled = false;
                PendingText.Text = blocker;
                PendingText.Foreground = (System.Windows.Media.Brush)FindResource("ObdenixDangerBrush");
                PendingText.ToolTip = blocker;
                return;
            }

            ApplyButton.IsEnabled = true;
            PendingText.Foreground = (System.Windows.Media.Brush)FindResource("ObdenixBodyTextBrush");
            int count = Pending.ChangeCount;
            // Names which services must restart, from what the pending changes affect.
            string restart = Pending.Affected() switch
            {
                AffectedServices.Both => " (Hub and API restart required)",
                AffectedServices.Hub => " (Hub restart required)",
                AffectedServices.Api => " (API restart required)",
                _ => "",
            };
            // For example, 3 changes touching only the Hub read "3 pending changes (Hub restart
            // required)", and a single change reads "1 pending change".
            PendingText.Text = $"{count} pending change{(count == 1 ? "" : "s")}{restart}";
            // The tooltip lists each change description on its own line.
            PendingText.ToolTip = string.Join("\n", Pending.Describe());
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (Pending == null || !Pending.HasChanges || _selected == null) return;
            // A port conflict does not disable the Apply button through UpdateApplyBar, so it is
            // checked here when Apply is clicked.
            if (PortConflictNotice != null)
            {
                MessageDialog.Notify(this, "Port already in use", PortConflictNotice,
                    MessageSeverity.Warning, "Pick a free port, or stop whatever is using it.");
                return;
            }
            var dialog = new ApplyDialog(this, _selected, Snapshot, Pending);
            dialog.ShowDialog();
            // A successful apply reloads from disk. Otherwise the pending changes stay in place
            // for another try.
            if (dialog.AppliedSuccessfully) ReloadSelection();
        }

        private void DiscardButton_Click(object sender, RoutedEventArgs e)
        {
            // After discarding, the port notice is cleared and the page rebuilt from the current
            // state.
            Pending?.DiscardAll();
            PortConflictNotice = null;
            NavigateTo(_currentScreen);
        }

        /// <summary>The installation the pages apply to: always the selected one.</summary>
        public InstallationVm CurrentInstallation => _selected;

        // ---- Certificate store -------------------------------------------------

        /// <summary>
        /// The server ("my") certificates in the local machine certificate store, loaded
        /// once and cached for the window's lifetime.
        /// </summary>
        public IReadOnlyList<CERT.StoreCertificate> StoreCertificates
        {
            get
            {
                // Read lazily once. A failed read is cached as an empty list, so the store is not
                // queried again for this window.
                if (_storeCertificates == null)
                {
                    try
                    {
                        _storeCertificates = CERT.GetServerCertificates(false);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogWarning("Certificate store could not be read: " + ex.Message);
                        _storeCertificates = new List<CERT.StoreCertificate>();
                    }
                }
                return _storeCertificates;
            }
        }

        /// <summary>
        /// A port currently taken by another process, reported by a page before the
        /// configuration is saved. While it is set, Apply is blocked: writing a port that
        /// is already taken would leave the service unable to bind after restart.
        /// </summary>
        public string PortConflictNotice { get; private set; }

        /// <summary>Reports, or clears, a port that is already in use.</summary>
        public void SetPortConflictNotice(string notice) => PortConflictNotice = notice;

        // ---- Navigation -------------------------------------------------------

        private void NavigateTo(string key)
        {
            InstallationVm current = CurrentInstallation;
            // Each navigation builds a new page. Unknown keys fall back to the Services page.
            Page page = key switch
            {
                "services" => new ServicesPage(this, current),
                "endpoints" => new EndpointsPage(this, current),
                "database" => new DatabasePage(this, current),
                "authentication" => new AuthenticationPage(this, current),
                "raweditor" => new RawEditorPage(this, current),
                _ => new ServicesPage(this, current),
            };
            ContentFrame.Navigate(page);
        }

        // ---- Browsing for an installation -------------------------------------

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog { Title = "Select a Obdenix Hub or Hub API installation folder" };
            if (dlg.ShowDialog(this) != true) return;

            InstallationVm vm;
            try
            {
                // A thrown classification is logged and treated the same as a folder that is not
                // an installation.
                vm = InstallationInventory.ClassifyBrowsedFolder(dlg.FolderName);
            }
            catch (Exception ex)
            {
                LogService.LogError($"Browse classification failed for '{dlg.FolderName}'", ex);
                vm = null;
            }
            if (vm == null)
            {
                MessageDialog.Notify(this, "Not an installation folder",
                    "The selected folder does not contain a Obdenix Hub or Hub API installation.",
                    MessageSeverity.Info,
                    "Neither Obdenix.HUB.exe nor Obdenix.HUB.Public.Api.exe was found there.");
                return;
            }

            // The browsed folder's Hub path, or else its Api path, is compared ignoring case
            // against both paths of every known installation.
            var match = _installations.FirstOrDefault(existing =>
                string.Equals(existing.Hub?.InstallPath, (vm.Hub ?? vm.Api).InstallPath, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(existing.Api?.InstallPath, (vm.Hub ?? vm.Api).InstallPath, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                // An existing match is selected, going through the selection handler and its
                // discard prompt.
                InstallationCombo.SelectedItem = match;
                return;
            }

            // A new installation is appended, then selected, which loads it.
            _installations.Add(vm);
            InstallationCombo.Items.Refresh();
            InstallationCombo.SelectedItem = vm;
        }

        // ---- Window chrome ----------------------------------------------------

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing with pending changes asks first and reports how many would be lost.
            if (Pending != null && Pending.HasChanges)
            {
                bool discard = MessageDialog.Confirm(this,
                    "Close without applying?",
                    $"{Pending.ChangeCount} change{(Pending.ChangeCount == 1 ? "" : "s")} " +
                    "would be lost.",
                    MessageSeverity.Warning);
                if (!discard) return;
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The back stack is cleared after each navigation, so earlier pages are not kept;
        /// NavigateTo always builds new ones.
        /// </summary>
        private void ContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            while (ContentFrame.CanGoBack) ContentFrame.RemoveBackEntry();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void ContentRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clips the content to rounded corners with a 9-unit radius. The rectangle is rebuilt
            // on each size change because its size is fixed when it is created.
            ContentRoot.Clip = new System.Windows.Media.RectangleGeometry(
                new Rect(0, 0, ContentRoot.ActualWidth, ContentRoot.ActualHeight), 9, 9);
        }
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down, so any failure is swallowed.
                try { DragMove(); } catch { /* Dragging is best-effort. */ }
            }
        }
    }
}
