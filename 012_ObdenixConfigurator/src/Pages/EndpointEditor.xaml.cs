/*
 * Edits one service's HTTP port, HTTPS switch and port, HTTPS certificate source and
 * extra-endpoint removals in a WPF user control. The page calls ShowBlocked or Initialize;
 * Initialize fills the controls from pending changes first and falls back to the side snapshot,
 * then clears _initializing so events raised while loading are not reported as edits. After that,
 * each edit routed through Any_Changed resyncs panel visibility and raises StateChanged. The page
 * reads the result back through TryGetState, which validates the input and shows the first error
 * inline. The browser buttons open localhost URLs built from the current port text.
 */
using Microsoft.Win32;
using Obdenix.Configurator.Services;
using Obdenix.HUB.Setup.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Obdenix.Configurator.Pages
{
    /// <summary>
    /// Endpoint editor for one service configuration (hub or api).
    /// Its state is part of the pending changes.
    /// </summary>
    public partial class EndpointEditor : UserControl
    {
        /// <summary>
        /// Appended to browser URLs only by the api editor; the hub editor opens the root path.
        /// </summary>
        private const string ApiOpenPath = "public-api/index.html";

        /// <summary>
        /// While true, Any_Changed ignores events, so setting control values during loading does
        /// not raise StateChanged.
        /// </summary>
        private bool _initializing = true;
        /// <summary>
        /// Set from the configured HTTPS endpoint; it decides whether the "keep" option is shown
        /// and whether TryGetState accepts HTTPS with no new certificate choice.
        /// </summary>
        private bool _hadCertificate;

        // How many store certificates match the selected subject, counted once per selection.
        private int _storeMatchCount = -1;

        // Automation ids of the single-instance controls; the prefix makes each editor instance distinct.
        private string _automationIdPrefix = "";

        // The path opened in the browser below the endpoint's root.
        private string _openPath = "";

        // The extra endpoints, one row per removable endpoint.
        private List<ExtraEndpointRow> _extraRows = new List<ExtraEndpointRow>();

        public EndpointEditor()
        {
            InitializeComponent();
        }

        /// <summary>Raised after every edit, so the page can recompute the draft.</summary>
        public event Action StateChanged;

        /// <summary>Shows a blocking reason instead of the editor.</summary>
        public void ShowBlocked(string title, string reason)
        {
            TitleText.Text = title;
            BlockedText.Text = reason;
            BlockedText.Visibility = Visibility.Visible;
            EditorBody.Visibility = Visibility.Collapsed;
            // Cleared here too, so the editor does not stay in the loading state when Initialize
            // is not called.
            _initializing = false;
        }

        /// <summary>Loads the current state and supplies the store certificates (may be empty).</summary>
        public void Initialize(string title, SideSnapshot side, PendingChanges pending, bool isHub, IReadOnlyList<CertificateStoreService.StoreCertificate> storeCertificates)
        {
            TitleText.Text = title;
            // For the api editor the browser opens "public-api/index.html"; for the hub editor the
            // path is empty.
            _openPath = isHub ? "" : ApiOpenPath;

            // Ids embed the service and the endpoint kind ("ConfiguratorEndpoints_Api_HttpPort"), so
            // they are unique and stable across both editor instances.
            string idPrefix = "ConfiguratorEndpoints_" + (isHub ? "Hub" : "Api") + "_";
            _automationIdPrefix = idPrefix;
            AutomationProperties.SetAutomationId(HttpPortBox, idPrefix + "HttpPort");
            AutomationProperties.SetAutomationId(HttpsCheck, idPrefix + "HttpsEnabled");
            AutomationProperties.SetAutomationId(HttpsPortBox, idPrefix + "HttpsPort");
            AutomationProperties.SetAutomationId(KeepCertRadio, idPrefix + "CertKeep");
            AutomationProperties.SetAutomationId(StoreCertRadio, idPrefix + "CertStore");
            AutomationProperties.SetAutomationId(StoreCertCombo, idPrefix + "CertStoreCombo");
            AutomationProperties.SetAutomationId(PfxCertRadio, idPrefix + "CertPfx");
            AutomationProperties.SetAutomationId(PfxPathBox, idPrefix + "CertPfxPath");
            AutomationProperties.SetAutomationId(PfxPasswordBox, idPrefix + "CertPfxPassword");
            AutomationProperties.SetAutomationId(PfxBrowseButton, idPrefix + "CertPfxBrowse");
            AutomationProperties.SetAutomationId(ErrorText, idPrefix + "Error");

            // The list may be null or empty; the combo is then empty and the store option is
            // disabled below.
            StoreCertCombo.ItemsSource = storeCertificates;

            // No personal store certificate: do not advertise a "certificate store" the user cannot use.
            if (storeCertificates == null || storeCertificates.Count == 0)
            {
                NoCertificatesNote.Visibility = Visibility.Visible;
                StoreCertRadio.IsEnabled = false;
                StoreCertCombo.IsEnabled = false;
            }

            // Picks the hub or api fields of the pending changes; a null member means no pending
            // edit, so the snapshot value is used instead.
            var (port, httpsOn, httpsPort, pendingCert) = isHub
                ? (pending.HubHttpPort, pending.HubHttpsEnabled, pending.HubHttpsPort, pending.HubCertificate)
                : (pending.ApiHttpPort, pending.ApiHttpsEnabled, pending.ApiHttpsPort, pending.ApiCertificate);

            // The pending port wins; otherwise the snapshot's effective port is shown.
            HttpPortBox.Text = (port ?? side.EffectiveHttpPort).ToString();

            // An unset port shows the built-in default instead of a blank.
            if (!side.HasKestrelSection)
            {
                DefaultPortNote.Text = "no endpoints configured, built-in default";
            }
            else if (side.HttpEndpoint == null)
            {
                DefaultPortNote.Text = "this port is not set in the configuration file, showing the default";
            }

            // The ?? operator binds looser than !=, so a null pending value falls back to whether
            // an HTTPS endpoint is configured.
            HttpsCheck.IsChecked = httpsOn ?? side.HttpsEndpoint != null;
            // For example, a default HTTP port of 20588 gives 20589; any other default gives
            // 20689.
            int httpsDefaultPort = side.DefaultHttpPort == 20588 ? 20589 : 20689;
            // Fallback order: pending port, then the configured HTTPS port, then the default
            // computed above.
            HttpsPortBox.Text = (httpsPort ?? side.HttpsEndpoint?.Port ?? httpsDefaultPort).ToString();

            // No HTTPS endpoint counts as having no certificate.
            _hadCertificate = side.HttpsEndpoint?.HasCertificate ?? false;
            KeepCertRadio.Visibility = _hadCertificate ? Visibility.Visible : Visibility.Collapsed;

            if (pendingCert == null)
            {
                // Default choice: keep what is configured, else the store, else a PFX file.
                bool hasStore = storeCertificates != null && storeCertificates.Count > 0;
                // For example, with no configured certificate and two store certificates, the
                // store radio is checked and the first certificate is selected.
                RadioButton fallback = _hadCertificate ? KeepCertRadio : (hasStore ? StoreCertRadio : PfxCertRadio);
                fallback.IsChecked = true;
                if (hasStore && !_hadCertificate)
                {
                    // Only when the store is the fallback; if "keep" is chosen, the combo stays
                    // unselected.
                    StoreCertCombo.SelectedIndex = 0;
                }

                // Show what is configured, so the radio label says of what to keep.
                if (_hadCertificate && side.HttpsEndpoint.CertificateSubject != null)
                {
                    // The subject is preferred over the file path when both are set.
                    KeepCertRadio.Content = "Keep the current certificate (" + side.HttpsEndpoint.CertificateSubject + ")";
                }
                else if (_hadCertificate && side.HttpsEndpoint.CertificatePath != null)
                {
                    KeepCertRadio.Content = "Keep the current certificate (PFX file)";
                }
            }
            else if (pendingCert.IsStore)
            {
                StoreCertRadio.IsChecked = true;
                // If no store certificate has the pending subject, nothing is selected and
                // TryGetState later asks the user to pick one.
                StoreCertCombo.SelectedItem = storeCertificates.FirstOrDefault(c => c.Subject == pendingCert.StoreSubject);
            }
            else
            {
                PfxCertRadio.IsChecked = true;
                PfxPathBox.Text = pendingCert.PfxPath;
                // A null password is shown as empty.
                PfxPasswordBox.Password = pendingCert.PfxPassword ?? "";
            }

            // Pending removals are passed in, so rows toggled earlier still show as removed when
            // the editor is rebuilt.
            ListExtraEndpoints(side, isHub ? pending.HubRemovedEndpoints : pending.ApiRemovedEndpoints);
            // The flag is cleared before syncing; SyncEnabledState only sets visibility and
            // enabled state, so it raises no StateChanged.
            _initializing = false;
            SyncEnabledState();
        }

        /// <summary>Lists the extra endpoints of one service, each with a remove button.</summary>
        private void ListExtraEndpoints(SideSnapshot side, IReadOnlyCollection<string> pendingRemovals)
        {
            // A top-level "urls" value is ignored once endpoints are configured; say so.
            if (side.UrlsValue != null)
            {
                UrlsWarningText.Text = "⚠  The top-level \"urls\" setting (\"" + side.UrlsValue + "\") only applies while no endpoint is configured here.";
                UrlsWarningText.Visibility = Visibility.Visible;
            }

            // A new list on each call, so rows from a previous load are dropped.
            _extraRows = new List<ExtraEndpointRow>();
            // Skips the main HTTP endpoint key and the "Https" key, compared case-insensitively,
            // because the fields above edit those two.
            foreach (var endpoint in side.Endpoints.Where(e =>
                !string.Equals(e.Key, side.HttpEndpointKey, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(e.Key, "Https", StringComparison.OrdinalIgnoreCase)))
            {
                // The origin label depends only on the key prefix, for example "IisTls1" is marked
                // as managed by the installer.
                string origin = endpoint.Key.StartsWith("IisHttp", StringComparison.OrdinalIgnoreCase)
                    || endpoint.Key.StartsWith("IisTls", StringComparison.OrdinalIgnoreCase)
                    ? "managed by the installer" : "custom endpoint";
                // For example, an HTTPS endpoint on port 8443 keyed "IisTls1" reads "HTTPS port
                // 8443 (managed by the installer)".
                string baseText = endpoint.Port.HasValue
                    ? (endpoint.IsHttpsScheme ? "HTTPS" : "HTTP") + " port " + endpoint.Port + " (" + origin + ")"
                    : (endpoint.IsHttpsScheme ? "HTTPS" : "HTTP") + " endpoint without port (" + origin + ")";
                _extraRows.Add(new ExtraEndpointRow
                {
                    Key = endpoint.Key,
                    BaseText = baseText,
                    Scheme = endpoint.IsHttpsScheme ? "https" : "http",
                    Port = endpoint.Port,
                    Removed = pendingRemovals != null && pendingRemovals.Contains(endpoint.Key),
                });
            }

            // The list shows this collection; the remove and open handlers find their row again
            // through DataContext.
            ExtraEndpointsList.ItemsSource = _extraRows;
        }

        // Instance-prefixed automation id on each extra endpoint's remove button (stable across refreshes).
        private void ExtraRemoveButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The row comes from the button's DataContext, which the list sets for each item.
            if (sender is Button button && ((FrameworkElement)button).DataContext is ExtraEndpointRow row)
            {
                AutomationProperties.SetAutomationId(button, _automationIdPrefix + "ExtraRemove_" + row.Key);
            }
        }

        /// <summary>Toggles an extra endpoint between "kept" and "will be removed".</summary>
        private void ExtraRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && ((FrameworkElement)button).DataContext is ExtraEndpointRow row)
            {
                row.Removed = !row.Removed;
                // Refresh redraws the items so the toggled state becomes visible.
                ExtraEndpointsList.Items.Refresh();
                // The button is passed as sender, so the store match count is not reset.
                Any_Changed(sender, e);
            }
        }

        // Id-bearing "Open in browser" link on each endpoint row, instance-prefixed and stable across refreshes.
        private void ExtraOpenButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && ((FrameworkElement)button).DataContext is ExtraEndpointRow row)
            {
                AutomationProperties.SetAutomationId(button, _automationIdPrefix + "ExtraOpen_" + row.Key);
            }
        }

        /// <summary>Opens the HTTP endpoint in the default browser.</summary>
        private void HttpOpen_Click(object sender, RoutedEventArgs e)
        {
            // Uses the port text as typed, even if unsaved or invalid; an invalid value opens
            // nothing.
            OpenInBrowser("http", HttpPortBox.Text);
        }

        /// <summary>Opens the HTTPS endpoint in the default browser.</summary>
        private void HttpsOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenInBrowser("https", HttpsPortBox.Text);
        }

        /// <summary>Opens an extra endpoint in the default browser (if it has a port).</summary>
        private void ExtraOpen_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && ((FrameworkElement)button).DataContext is ExtraEndpointRow row)
            {
                // Endpoints without a port have no URL to open, so the click does nothing.
                if (row.Port.HasValue)
                {
                    OpenInBrowser(row.Scheme, row.Port.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the endpoint on localhost in the default browser; an invalid port opens nothing.
        /// </summary>
        private void OpenInBrowser(string scheme, string portText)
        {
            if (!TryParsePort(portText, out int port))
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = scheme + "://localhost:" + port + "/" + _openPath,
                    UseShellExecute = true,
                });
            }
            catch (Exception error)
            {
                // A failure is only logged; the user sees no message.
                LogService.LogWarning("Could not open the browser: " + error.Message);
            }
        }

        /// <summary>True while this configuration cannot be edited at all (blocked reason).</summary>
        public bool IsBlocked => BlockedText.Visibility == Visibility.Visible;

        private void Any_Changed(object sender, RoutedEventArgs e)
        {
            if (!_initializing)
            {
                // Only the store radio and combo reset the count; other edits keep the cached
                // value.
                if (sender == StoreCertCombo || sender == StoreCertRadio)
                {
                    _storeMatchCount = -1; // the selection changed, count again
                }
                SyncEnabledState();
                // Raised after the panels are synced, so listeners see the updated visibility.
                StateChanged?.Invoke();
            }
        }

        private void SyncEnabledState()
        {
            // An indeterminate (null) check state counts as HTTPS off.
            bool httpsOn = HttpsCheck.IsChecked ?? false;
            HttpsPortBox.IsEnabled = httpsOn;
            CertPanel.Visibility = httpsOn ? Visibility.Visible : Visibility.Collapsed;
            HttpsOpenLink.Visibility = httpsOn ? Visibility.Visible : Visibility.Collapsed;
            // The keep option has no panel, so choosing it hides both the store and PFX panels.
            StorePanel.Visibility = StoreCertRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            PfxPanel.Visibility = PfxCertRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PfxBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select the HTTPS certificate file",
                Filter = "Certificate files (*.pfx;*.p12)|*.pfx;*.p12|All files (*.*)|*.*",
            };
            if (dialog.ShowDialog() == true)
            {
                // Picking a file also switches the source to PFX; a cancelled dialog changes
                // nothing.
                PfxCertRadio.IsChecked = true;
                PfxPathBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Reads this service's port fields, certificate choice and extra-endpoint removals.
        /// Returns false (and shows the message) on invalid input.
        /// </summary>
        public bool TryGetState(
            out int httpPort, out bool httpsEnabled, out int? httpsPort,
            out CertificateChoice certificate, out IReadOnlyCollection<string> removedEndpoints, out string error)
        {
            // Every out parameter gets a value first, so each early return leaves them all
            // assigned.
            httpPort = 0;
            httpsPort = null;
            certificate = null;
            removedEndpoints = null;
            error = null;

            httpsEnabled = HttpsCheck.IsChecked ?? false;
            if (!TryParsePort(HttpPortBox.Text, out httpPort))
            {
                error = "The HTTP port must be a number between 1 and 65535.";
                return Show(error);
            }

            // Collected before the HTTPS checks, so removals are filled even when a later HTTPS
            // error returns false.
            removedEndpoints = _extraRows.Where(r => r.Removed).Select(r => r.Key).ToList();

            if (httpsEnabled)
            {
                if (!TryParsePort(HttpsPortBox.Text, out int https))
                {
                    error = "The HTTPS port must be a number between 1 and 65535.";
                    return Show(error);
                }
                httpsPort = https;

                if (StoreCertRadio.IsChecked == true)
                {
                    // A null selection fails the pattern match and yields the store error.
                    if (!(StoreCertCombo.SelectedItem is CertificateStoreService.StoreCertificate cert))
                    {
                        error = "Pick a certificate from the store (or use a PFX file).";
                        return Show(error);
                    }
                    certificate = new CertificateChoice { StoreSubject = cert.Subject };

                    // Cached per selection, so repeated validations do not rescan the store.
                    if (_storeMatchCount < 0)
                    {
                        // Counted once per selection; for example a count of 3 shows the warning
                        // with "3 store certificates", while 0 or 1 hides it.
                        _storeMatchCount = CertificateStoreService.CountServerCertificatesMatching(cert.Subject);
                    }
                    StoreCertWarning.Text = _storeMatchCount > 1
                        ? $"⚠  {_storeMatchCount} store certificates match this subject, Kestrel uses the one that expires last. "
                          + "Consider a more specific subject."
                        : null;
                    StoreCertWarning.Visibility = _storeMatchCount > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (PfxCertRadio.IsChecked == true)
                {
                    // Checked before opening so a missing file gives a clear message instead of an
                    // exception text.
                    if (string.IsNullOrWhiteSpace(PfxPathBox.Text) || !File.Exists(PfxPathBox.Text))
                    {
                        error = "Pick an existing PFX file.";
                        return Show(error);
                    }
                    try
                    {
                        // Opening the file with the password checks both; the certificate object
                        // is disposed at once, because only the path and password are kept.
                        using var _ = new X509Certificate2(PfxPathBox.Text, PfxPasswordBox.Password);
                    }
                    catch (Exception ex)
                    {
                        error = "The PFX file cannot be opened with this password: " + ex.Message;
                        return Show(error);
                    }
                    certificate = new CertificateChoice { PfxPath = PfxPathBox.Text, PfxPassword = PfxPasswordBox.Password };
                }
                else if (!_hadCertificate)
                {
                    error = "Enabling HTTPS requires a certificate. Pick one from the Windows store or a PFX file.";
                    return Show(error);
                }
            }

            // Success clears any error shown by an earlier validation.
            return Show(null);
        }

        private bool Show(string error)
        {
            ErrorText.Text = error;
            // The visibility and the return value both follow the same null test, so a shown
            // message always means false.
            ErrorText.Visibility = error == null ? Visibility.Collapsed : Visibility.Visible;
            return error == null;
        }

        private static bool TryParsePort(string text, out int port)
        {
            // Trims surrounding whitespace, so " 8080 " parses as 8080; null text, "0" and "70000"
            // all fail.
            return int.TryParse(text?.Trim(), out port) && port >= 1 && port <= 65535;
        }
    }
}
