/*
 * Collects the per-product Windows service settings for the Hub and the Public API in a setup
 * wizard: a service name, an HTTP port, an optional HTTPS port with its certificate, and
 * optionally endpoints taken over from an IIS site that serves the product's folder. The
 * constructor reads everything from the shared App.State, builds the IIS check boxes and sets
 * radios, boxes and panels. Change handlers only adjust visibility and the per-protocol selection
 * cap. On Next, each configured product is validated and written back to App.State, then ports are
 * checked for repeats and foreign owners before the wizard navigates on. Because writing happens
 * during validation, a failure part way leaves earlier values already stored.
 */
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;
using Obdenix.HUB.Setup.Windows;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using TextBox = System.Windows.Controls.TextBox;

namespace Obdenix.HUB.Setup.Pages;

/// <summary>
/// Per-product service settings: the service name, an HTTP port and an optional
/// HTTPS port with its certificate, or endpoints taken over from an IIS site.
/// Sections of products that are not being configured are hidden.
/// </summary>
public partial class ServiceConfigurationPage : Page
{
    /// <summary>
    /// Port values captured from state at construction. The validate methods compare the entered
    /// ports against these to decide whether the operator provided a port. Set once and never
    /// changed.
    /// </summary>
    private readonly string _hubPortPrefill;
    private readonly string _apiPortPrefill;
    private readonly string _hubHttpsPortPrefill;
    private readonly string _apiHttpsPortPrefill;
    /// <summary>
    /// Names shown at load. ValidateAndStoreServiceName writes a name to state only when the
    /// trimmed entry differs from its prefill, so an untouched name leaves the stored service name
    /// as it was.
    /// </summary>
    private readonly string _hubNamePrefill;
    private readonly string _apiNamePrefill;

    /// <summary>The name already in the SCM for this path, or null if no service points there.</summary>
    private readonly string? _hubAdoptedName;
    /// <summary>
    /// Same as the Hub field, for the API path. It is also the reference name for the API rename
    /// hint.
    /// </summary>
    private readonly string? _apiAdoptedName;

    /// <summary>
    /// Server certificates read once from the store and shared by both combo boxes. It is also used
    /// by the multi-match count and by the empty-store message in ValidateCertChoice. It stays
    /// empty until LoadStoreCertificates runs.
    /// </summary>
    private IReadOnlyList<CertificateStoreService.StoreCertificate> _storeCertificates = [];

    /// <summary>
    /// The IIS endpoint preview per product and the check boxes presenting it. Null
    /// when no IIS site serves the product's folder or the product is not configured.
    /// </summary>
    private readonly IisEndpointPreview? _hubIisPreview;
    /// <summary>
    /// One check box per preview endpoint, in preview order, each carrying its IisEndpointOffer in
    /// Tag. BuildIisRows clears and refills it, and the cap, port and selection logic read it.
    /// </summary>
    private readonly List<CheckBox> _hubIisRows = [];
    private readonly IisEndpointPreview? _apiIisPreview;
    private readonly List<CheckBox> _apiIisRows = [];

    /// <summary>
    /// Order matters here. The combos are filled before SelectCertMode so that a stored subject can
    /// be matched. The IIS rows are built before the endpoint radios are set, because
    /// ApplyIisChoiceVisibility reads the rows through the selected-offer properties.
    /// </summary>
    public ServiceConfigurationPage()
    {
        InitializeComponent();
        WizardPageHost.AutoScrollIntoViewOnTextChange(StatusText);

        // Only sections of products flagged in the shared state are visible. The hidden section's
        // controls are still prefilled below, but NextButton_Click skips their validation and
        // storing.
        HubSection.Visibility = App.State.ConfigureHubService ? Visibility.Visible : Visibility.Collapsed;
        ApiSection.Visibility = App.State.ConfigureApiService ? Visibility.Visible : Visibility.Collapsed;
        ApplyProductNaming(App.State.ConfigureHubService, App.State.ConfigureApiService);

        // When this is the last input page, the button carries the install verb.
        NextButton.Content = WizardNavigator.ServiceConfigurationIsLastInput()
            ? WizardNavigator.InstallVerb()
            : "Next";

        // Must run before SelectCertMode, which searches the combo items for the stored subject.
        LoadStoreCertificates();

        // The service name prefills from state, else from the service already
        // registered for the path, else from the default name.
        _hubAdoptedName = ResolveServiceNamesTask.FindServiceNameForPath(
            App.State.HubEndpointSourcePath, "Obdenix.HUB.exe");
        _apiAdoptedName = ResolveServiceNamesTask.FindServiceNameForPath(
            App.State.ApiEndpointSourcePath, "Obdenix.HUB.Public.Api.exe");

        // A non-blank name in state always wins, even over an adopted one. For example, an empty
        // state name with an adopted name of "HubSvc" gives "HubSvc", while an empty state name
        // and no adopted name gives the default.
        _hubNamePrefill = string.IsNullOrWhiteSpace(App.State.HubServiceName)
            ? _hubAdoptedName ?? "ObdenixHub" : App.State.HubServiceName;
        _apiNamePrefill = string.IsNullOrWhiteSpace(App.State.ApiServiceName)
            ? _apiAdoptedName ?? "ObdenixHubApi" : App.State.ApiServiceName;
        HubServiceNameBox.Text = _hubNamePrefill;
        ApiServiceNameBox.Text = _apiNamePrefill;

        // The handlers are attached after the prefill text is set, so setting it raises no
        // TextChanged. The rename hint first appears only when the text is edited.
        HubServiceNameBox.TextChanged += (_, _) =>
            UpdateRenameHint(HubServiceNameBox, HubRenameHint, _hubAdoptedName);
        ApiServiceNameBox.TextChanged += (_, _) =>
            UpdateRenameHint(ApiServiceNameBox, ApiRenameHint, _apiAdoptedName);

        // The IIS section is offered only when an IIS endpoint can be detected.
        _hubIisPreview = App.State.ConfigureHubService ? IisEndpointPreview.TryGet(App.State.HubEndpointSourcePath) : null;
        _apiIisPreview = App.State.ConfigureApiService ? IisEndpointPreview.TryGet(App.State.ApiEndpointSourcePath) : null;
        // The visited flag decides whether stored choices or the preview defaults seed the check
        // boxes.
        BuildIisRows(_hubIisPreview, HubIisPanel, HubIisIntro, HubIisList, _hubIisRows,
                     App.State.HubServiceConfigVisited, App.State.HubSelectedIisEndpoints);
        BuildIisRows(_apiIisPreview, ApiIisPanel, ApiIisIntro, ApiIisList, _apiIisRows,
                     App.State.ApiServiceConfigVisited, App.State.ApiSelectedIisEndpoints);

        // The IIS mode is restored only once the page has been visited; ports and
        // certificates prefill from state.
        HubEndpointIisRadio.IsChecked = App.State.HubServiceConfigVisited && App.State.HubEndpointsFromIis;
        // The New radio is set to the complement of the IIS radio, so exactly one of the pair
        // starts checked. ApplyIisChoiceVisibility then shows or hides the lists and port inputs
        // to match.
        HubEndpointNewRadio.IsChecked = !HubEndpointIisRadio.IsChecked == true;
        ApiEndpointIisRadio.IsChecked = App.State.ApiServiceConfigVisited && App.State.ApiEndpointsFromIis;
        ApiEndpointNewRadio.IsChecked = !ApiEndpointIisRadio.IsChecked == true;
        ApplyIisChoiceVisibility();
        // The prefill fields hold the state values as they were on entry, before any edit on this
        // visit.
        _hubPortPrefill = App.State.HubHttpPort;
        _hubHttpsPortPrefill = App.State.HubHttpsPort;
        HubPortBox.Text = App.State.HubHttpPort;
        HubHttpsPortBox.Text = App.State.HubHttpsPort;
        HubHttpsBox.IsChecked = App.State.HubHttpsEnabled;
        // The keep-existing option is offered only when state says an existing certificate can be
        // kept. Otherwise the radio is hidden and SelectCertMode picks PFX or store.
        HubKeepCertRadio.Visibility = App.State.HubKeepExistingCert ? Visibility.Visible : Visibility.Collapsed;
        SelectCertMode(HubKeepCertRadio, HubStoreCertRadio, HubPfxRadio,
                       App.State.HubKeepExistingCert, App.State.HubCertPfxPath, App.State.HubCertSubject, HubCertCombo);
        // The PFX path and password are restored whatever mode is selected, so switching to PFX
        // shows the earlier values.
        HubCertPathBox.Text = App.State.HubCertPfxPath;
        HubCertPasswordBox.Password = App.State.HubCertPfxPassword;
        // Syncs the HTTPS panel once at load; after that, HubHttpsBox_Changed keeps it in step
        // with the box.
        ApplyHttpsPanel(HubHttpsBox, HubHttpsPanel);

        // The API side mirrors the Hub prefill above, using its own state fields and controls.
        _apiPortPrefill = App.State.ApiHttpPort;
        _apiHttpsPortPrefill = App.State.ApiHttpsPort;
        ApiPortBox.Text = App.State.ApiHttpPort;
        ApiHttpsPortBox.Text = App.State.ApiHttpsPort;
        ApiHttpsBox.IsChecked = App.State.ApiHttpsEnabled;
        ApiKeepCertRadio.Visibility = App.State.ApiKeepExistingCert ? Visibility.Visible : Visibility.Collapsed;
        SelectCertMode(ApiKeepCertRadio, ApiStoreCertRadio, ApiPfxRadio,
                       App.State.ApiKeepExistingCert, App.State.ApiCertPfxPath, App.State.ApiCertSubject, ApiCertCombo);
        ApiCertPathBox.Text = App.State.ApiCertPfxPath;
        ApiCertPasswordBox.Password = App.State.ApiCertPfxPassword;
        ApplyHttpsPanel(ApiHttpsBox, ApiHttpsPanel);
    }

    /// <summary>Combined page naming when both products are installed together.</summary>
    private void ApplyProductNaming(bool hub, bool api)
    {
        // With only one product flagged, the section headers are collapsed because the subtitle
        // already names the product. With neither flag set, the else branches name the API.
        var both = hub && api;
        PageHost.Subtitle = both
            ? "Obdenix Hub & Public API"
            : hub ? "Obdenix Hub" : "Obdenix Hub Public API";
        HubSectionHeader.Visibility = both ? Visibility.Visible : Visibility.Collapsed;
        ApiSectionHeader.Visibility = both ? Visibility.Visible : Visibility.Collapsed;
        IntroText.Text = both
            ? "The Hub and the Public API run as Windows services. Choose the service name, the port(s) they listen on and, optionally, an HTTPS certificate."
            : hub
                ? "The Hub runs as a Windows service. Choose the service name, the port(s) it listens on and, optionally, an HTTPS certificate."
                : "The Public API runs as a Windows service. Choose the service name, the port(s) it listens on and, optionally, an HTTPS certificate.";
    }

    private void LoadStoreCertificates()
    {
        // Each certificate object is added to both combos, so the same instance can be selected in
        // each and SelectedItem casts back to StoreCertificate.
        _storeCertificates = CertificateStoreService.GetServerCertificates();
        foreach (var cert in _storeCertificates)
        {
            HubCertCombo.Items.Add(cert);
            ApiCertCombo.Items.Add(cert);
        }
    }

    /// <summary>
    /// The mode is chosen in order: keep existing, then a non-empty PFX path, then the store. For
    /// example, keep false with path "c.pfx" checks the PFX radio. Separately from the mode, a
    /// non-empty subject selects the first combo item whose subject equals it ignoring case; with
    /// no match the combo stays unselected.
    /// </summary>
    private static void SelectCertMode(RadioButton keep, RadioButton store, RadioButton pfx,
                                       bool keepExisting, string pfxPath, string subject, ComboBox combo)
    {
        if (keepExisting)
        {
            keep.IsChecked = true;
        }
        else if (!string.IsNullOrEmpty(pfxPath))
        {
            pfx.IsChecked = true;
        }
        else
        {
            store.IsChecked = true;
        }

        if (!string.IsNullOrEmpty(subject))
        {
            var match = combo.Items.OfType<CertificateStoreService.StoreCertificate>()
                .FirstOrDefault(c => string.Equals(c.Subject, subject, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                combo.SelectedItem = match;
            }
        }
    }

    /// <summary>
    /// Only a true check state shows the panel, so an indeterminate box collapses it just like an
    /// unchecked one.
    /// </summary>
    private static void ApplyHttpsPanel(CheckBox box, StackPanel panel) =>
        panel.Visibility = box.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Fills one product's IIS section from its endpoint preview: each binding of
    /// the IIS site gets a check box, checked from the stored selection once the
    /// page was visited, otherwise by the preview's default. A binding the service
    /// cannot take is listed disabled with the reason. The initial selection is
    /// capped per protocol.
    /// </summary>
    private void BuildIisRows(
        IisEndpointPreview? p, StackPanel panel, TextBlock intro, StackPanel list,
        List<CheckBox> rows, bool restore, List<Models.IisEndpointChoice>? storedSelection)
    {
        // Clears earlier rows so a rebuild does not duplicate check boxes or leave stale entries
        // in the row list.
        rows.Clear();
        list.Children.Clear();
        if (p == null)
        {
            panel.Visibility = Visibility.Collapsed;
            return;
        }

        panel.Visibility = Visibility.Visible;
        intro.Text = $"This folder is currently served by the IIS site '{p.SiteName}'. Endpoints for the Windows service:";

        // Brush for the blocked-reason lines, built once per call.
        var accent = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#B26A00")!;
        // The cap receives one tuple per endpoint in preview order, and caps[index++] below reads
        // its result in that same order. Blocked endpoints are passed as not selectable. Stored
        // choices are matched to offers by protocol, port and host through SelectionMatches.
        var caps = IisEndpointSelectionCap.CapInitialSelection(
            p.Endpoints.Select(offer => (
                selectable: offer.BlockedReason == null,
                selected: restore && storedSelection != null
                    ? storedSelection.Any(s => SelectionMatches(s, offer))
                    : offer.DefaultSelected,
                isHttps: offer.IsHttps)).ToList());
        var index = 0;
        foreach (var offer in p.Endpoints)
        {
            var row = new Grid { Margin = new Thickness(0, 6, 0, 0) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Tag holds the offer so the cap, selection and port code can read it back from the
            // check box. Blocked offers start disabled and keep that state in UpdateIisCapState.
            var check = new CheckBox
            {
                Style = (System.Windows.Style)FindResource("CheckBoxStyle"),
                Content = new TextBlock { Text = offer.Describe(), TextWrapping = TextWrapping.Wrap },
                IsEnabled = offer.BlockedReason == null,
                IsChecked = caps[index++],
                Tag = offer,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Both events route to IisRow_Changed, so visibility and the cap are re-applied on
            // every toggle. They are attached after IsChecked is set, so building the rows raises
            // neither event.
            check.Checked += IisRow_Changed;
            check.Unchecked += IisRow_Changed;
            Grid.SetColumn(check, 0);
            row.Children.Add(check);

            var url = new TextBlock
            {
                Style = (System.Windows.Style)FindResource("LabelTextBlockStyle"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The link shows the endpoint URL. Clicking it goes to OpenEndpointInBrowser rather
            // than navigating the wizard frame.
            var link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(offer.Url)) { NavigateUri = new System.Uri(offer.Url) };
            link.RequestNavigate += OpenEndpointInBrowser;
            url.Inlines.Add(link);
            Grid.SetColumn(url, 1);
            row.Children.Add(url);

            list.Children.Add(row);
            rows.Add(check);

            // A blocked offer gets an extra, indented line under its row stating why it cannot be
            // reused.
            if (offer.BlockedReason != null)
            {
                list.Children.Add(new TextBlock
                {
                    Style = (System.Windows.Style)FindResource("LabelTextBlockStyle"),
                    Foreground = accent,
                    Margin = new Thickness(24, 2, 0, 0),
                    TextWrapping = TextWrapping.Wrap,
                    Text = $"Cannot be reused: {offer.BlockedReason}."
                });
            }
        }

        // Re-applies the cap to both products' rows, so the other product's cap note is refreshed
        // as well.
        UpdateIisCapState();
    }

    private void UpdateIisCapState()
    {
        UpdateIisCapState(_hubIisRows, HubIisCapNote);
        UpdateIisCapState(_apiIisRows, ApiIisCapNote);
    }

    /// <summary>
    /// Applies the per-protocol selection cap for one product: unchecked boxes of a
    /// protocol that has reached its cap are disabled, and the cap note is shown
    /// while any box is capped.
    /// </summary>
    private static void UpdateIisCapState(List<CheckBox> rows, TextBlock? note)
    {
        // Returns when the note control is absent, leaving every row's enabled state as it was.
        if (note == null)
            return;

        // The first pass counts checked boxes per protocol. The second pass disables unchecked,
        // unblocked boxes whose protocol is at its cap. For example, once the HTTPS count reaches
        // its cap, an unchecked HTTPS row is disabled while unchecked HTTP rows stay enabled.
        // Checked rows stay enabled so they can be unchecked.
        int httpCount = 0, httpsCount = 0;
        foreach (CheckBox row in rows)
        {
            if (row.IsChecked != true)
                continue;
            var offerTag = (IisEndpointOffer)row.Tag;
            if (offerTag.IsHttps) httpsCount++;
            else httpCount++;
        }

        bool anyCapped = false;
        foreach (CheckBox row in rows)
        {
            var offerTag = (IisEndpointOffer)row.Tag;
            // Blocked offers are skipped so they stay disabled whatever the counts are.
            if (offerTag.BlockedReason != null)
                continue;

            bool capped = row.IsChecked != true && IisEndpointSelectionCap.ProtocolAtCap(
                offerTag.IsHttps ? httpsCount : httpCount, offerTag.IsHttps);
            row.IsEnabled = !capped;
            anyCapped |= capped;
        }

        note.Text = IisEndpointSelectionCap.Note;
        note.Visibility = anyCapped ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>True when a stored choice describes this preview binding.</summary>
    private static bool SelectionMatches(Models.IisEndpointChoice s, IisEndpointOffer o) =>
        s.Https == o.IsHttps
        && string.Equals(s.Port, o.Port.ToString(), StringComparison.Ordinal)
        && string.Equals(s.Host ?? string.Empty, o.Host ?? string.Empty, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// UseShellExecute lets the shell open the URL with the default handler. A failure is only
    /// logged as a warning. Setting Handled keeps the hyperlink from navigating the page itself.
    /// </summary>
    private void OpenEndpointInBrowser(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not open {e.Uri.AbsoluteUri} in the browser: {ex.Message}");
        }

        e.Handled = true;
    }

    /// <summary>
    /// Evaluated lazily: each read of the properties below re-queries the current check states.
    /// </summary>
    private static IEnumerable<IisEndpointOffer> CheckedOffers(List<CheckBox> rows) =>
        rows.Where(c => c.IsChecked == true).Select(c => (IisEndpointOffer)c.Tag);

    private bool HubIisMode => HubEndpointIisRadio.IsChecked == true;

    private bool ApiIisMode => ApiEndpointIisRadio.IsChecked == true;

    /// <summary>
    /// Empty in new-endpoint mode, so checked boxes are ignored unless the IIS radio is on. The
    /// boxes keep their state when the operator switches modes.
    /// </summary>
    private IEnumerable<IisEndpointOffer> HubSelectedOffers => HubIisMode ? CheckedOffers(_hubIisRows) : [];

    private IEnumerable<IisEndpointOffer> ApiSelectedOffers => ApiIisMode ? CheckedOffers(_apiIisRows) : [];

    /// <summary>True when the selected Hub endpoints take over an IIS HTTP (respectively HTTPS) endpoint.</summary>
    private bool HubTakesIisHttp => HubSelectedOffers.Any(o => !o.IsHttps);
    /// <summary>
    /// Each property reads the check boxes afresh. Together they decide which manual port inputs
    /// are hidden, validated, stored and included in the port checks.
    /// </summary>
    private bool HubTakesIisHttps => HubSelectedOffers.Any(o => o.IsHttps);
    private bool ApiTakesIisHttp => ApiSelectedOffers.Any(o => !o.IsHttps);
    private bool ApiTakesIisHttps => ApiSelectedOffers.Any(o => o.IsHttps);

    /// <summary>
    /// Shows each product's IIS endpoint list while its IIS radio is checked; a
    /// selected IIS endpoint covers its protocol, whose own inputs are hidden.
    /// </summary>
    private void ApplyIisChoiceVisibility()
    {
        // Returns early while the list controls are still null, which can happen if a radio's
        // Checked handler runs before all named elements are connected.
        if (HubIisList == null || ApiIisList == null)
            return;

        HubIisList.Visibility = HubIisMode ? Visibility.Visible : Visibility.Collapsed;
        ApiIisList.Visibility = ApiIisMode ? Visibility.Visible : Visibility.Collapsed;

        // For example, the Hub in IIS mode with only an HTTPS endpoint checked hides the HTTPS
        // area but keeps the HTTP port panel visible.
        HubHttpPanel.Visibility = HubTakesIisHttp ? Visibility.Collapsed : Visibility.Visible;
        HubHttpsArea.Visibility = HubTakesIisHttps ? Visibility.Collapsed : Visibility.Visible;
        ApiHttpPanel.Visibility = ApiTakesIisHttp ? Visibility.Collapsed : Visibility.Visible;
        ApiHttpsArea.Visibility = ApiTakesIisHttps ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// A toggle can change both what is taken from IIS and which protocol is at its cap, so both
    /// are refreshed.
    /// </summary>
    private void IisRow_Changed(object sender, RoutedEventArgs e)
    {
        ApplyIisChoiceVisibility();
        UpdateIisCapState();
    }

    // Checked fires from the Hub and API radios alike — re-applying both products
    // follows whichever one the operator just changed.
    private void EndpointMode_Changed(object sender, RoutedEventArgs e) => ApplyIisChoiceVisibility();

    /// <summary>
    /// Turns offers into stored choices. Null host and certificate fields become empty strings, and
    /// SelectionMatches also treats a null host as empty when restoring.
    /// </summary>
    private static List<Models.IisEndpointChoice> CollectSelection(IEnumerable<IisEndpointOffer> offers) =>
        [.. offers.Select(o => new Models.IisEndpointChoice
        {
            Https = o.IsHttps,
            Port = o.Port.ToString(),
            Host = o.Host ?? string.Empty,
            CertSubject = o.CertSubject ?? string.Empty,
            CertStore = o.CertStore ?? string.Empty
        })];

    /// <summary>
    /// Shows a hint when the entered name differs from the service already
    /// registered for this path, which is then removed and recreated.
    /// </summary>
    private static void UpdateRenameHint(TextBox box, TextBlock hint, string? adoptedName)
    {
        // Without an adopted name there is no existing service to replace, so no hint is shown.
        // The entered name is trimmed and compared without case, so "ObdenixHub " against
        // "obdenixhub" is no rename.
        var renamed = !string.IsNullOrEmpty(adoptedName)
                      && !string.Equals(box.Text.Trim(), adoptedName, StringComparison.OrdinalIgnoreCase);
        // An empty text is set alongside the collapsed state, so no stale message remains.
        hint.Text = renamed
            ? $"The existing service '{adoptedName}' will be removed and recreated under this name."
            : string.Empty;
        hint.Visibility = renamed ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Validates and stores a product's service name: characters that would break
    /// the quoted command line are rejected here. The name is stored only when it
    /// differs from the prefill.
    /// </summary>
    private bool ValidateAndStoreServiceName(
        string product, TextBox box, string prefill, Action<string> store)
    {
        // The name is trimmed first, so a name of only spaces counts as empty, and the same
        // trimmed value is what gets stored.
        var name = box.Text.Trim();
        if (name.Length == 0)
        {
            StatusText.Text = $"The {product} service name must not be empty.";
            return false;
        }

        // Control characters are rejected along with slashes and quotes, though the message names
        // only the latter.
        if (name.Length > 256 || name.IndexOfAny(['/', '\\', '"']) >= 0 || name.Any(char.IsControl))
        {
            StatusText.Text = $"The {product} service name must be at most 256 characters and must not contain slashes or quotes.";
            return false;
        }

        // The comparison is ordinal, so changing only the letter case of the prefill counts as a
        // change and is stored.
        if (!string.Equals(name, prefill, StringComparison.Ordinal))
        {
            store(name);
        }

        return true;
    }

    private void HubHttpsBox_Changed(object sender, RoutedEventArgs e) => ApplyHttpsPanel(HubHttpsBox, HubHttpsPanel);

    private void ApiHttpsBox_Changed(object sender, RoutedEventArgs e) => ApplyHttpsPanel(ApiHttpsBox, ApiHttpsPanel);

    private void HubCertMode_Changed(object sender, RoutedEventArgs e)
    {
        // Returns while the panels are still null during initialization. When the keep radio is
        // checked, neither panel is shown.
        if (HubStorePanel == null)
            return;
        HubStorePanel.Visibility = HubStoreCertRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        HubPfxPanel.Visibility = HubPfxRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ApiCertMode_Changed(object sender, RoutedEventArgs e)
    {
        if (ApiStorePanel == null)
            return;
        ApiStorePanel.Visibility = ApiStoreCertRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        ApiPfxPanel.Visibility = ApiPfxRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void HubCertCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        UpdateMultiMatchWarning(HubCertCombo, HubCertWarning);

    private void ApiCertCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        UpdateMultiMatchWarning(ApiCertCombo, ApiCertWarning);

    /// <summary>
    /// Counts store certificates whose subject contains the selected subject, ignoring case. The
    /// selected certificate always matches itself, so the count is at least 1 and the warning
    /// appears only from 2 upward. No selection hides the warning.
    /// </summary>
    private void UpdateMultiMatchWarning(ComboBox combo, TextBlock warning)
    {
        var selected = combo.SelectedItem as CertificateStoreService.StoreCertificate;
        if (selected == null)
        {
            warning.Visibility = Visibility.Collapsed;
            return;
        }

        var matches = _storeCertificates.Count(c => c.Subject.IndexOf(selected.Subject, StringComparison.OrdinalIgnoreCase) >= 0);
        warning.Text = $"{matches} certificates match this name; the one expiring last will be used.";
        warning.Visibility = matches > 1 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void HubBrowseButton_Click(object sender, RoutedEventArgs e) => Browse(HubCertPathBox);

    private void ApiBrowseButton_Click(object sender, RoutedEventArgs e) => Browse(ApiCertPathBox);

    /// <summary>
    /// Cancelling the dialog leaves the text box unchanged.
    /// </summary>
    private static void Browse(TextBox target)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Certificate files (*.pfx;*.p12)|*.pfx;*.p12|All files (*.*)|*.*",
            Title = "Select the HTTPS certificate file"
        };
        if (dialog.ShowDialog() == true)
        {
            target.Text = dialog.FileName;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when there is no page to go back to.
        if (NavigationService?.CanGoBack == true)
        {
            NavigationService.GoBack();
        }
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // Clears the previous message; each failing check below writes its own message and stops.
        StatusText.Text = string.Empty;

        // Validation writes to state as it goes, so if the API check fails, the Hub values are
        // already stored. The operator stays on the page either way.
        if (App.State.ConfigureHubService && !ValidateAndStoreHub())
            return;
        if (App.State.ConfigureApiService && !ValidateAndStoreApi())
            return;

        // The effective ports must be pairwise distinct across HTTP/HTTPS and both products.
        if (!PortsDistinct(out var collision))
        {
            StatusText.Text = $"Ports must be unique: {collision} is used more than once (Hub/API, HTTP/HTTPS).";
            return;
        }

        // Each product needs its own service name.
        if (App.State.ConfigureHubService && App.State.ConfigureApiService &&
            string.Equals(HubServiceNameBox.Text.Trim(), ApiServiceNameBox.Text.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            StatusText.Text = $"The Hub and the API cannot share the service name '{HubServiceNameBox.Text.Trim()}'.";
            return;
        }

        // Runs after all input checks because it may open a dialog, which should only be asked
        // about valid input.
        if (!ConfirmBusyPorts())
            return;

        // The visited flags are set only after every check and the port confirmation have passed.
        // That way BuildIisRows and the IIS radios restore stored choices only after a completed
        // visit.
        App.State.HubServiceConfigVisited = App.State.ConfigureHubService;
        App.State.ApiServiceConfigVisited = App.State.ConfigureApiService;

        // The next page is chosen by WizardNavigator, matching the Next or install label set in
        // the constructor.
        NavigationService?.Navigate(WizardNavigator.AfterServiceConfiguration());
    }

    private bool ValidateAndStoreHub()
    {
        // The name is validated and stored before any endpoint input; a failure here leaves all
        // endpoint state untouched.
        if (!ValidateAndStoreServiceName("Hub", HubServiceNameBox, _hubNamePrefill, n => App.State.HubServiceName = n))
            return false;

        // The IIS selection is stored only when a preview exists.
        var httpFromIis = HubTakesIisHttp;
        var httpsFromIis = HubTakesIisHttps;
        // The mode flag is stored even when no preview exists. In that case the selection is null;
        // with a preview but new mode, it becomes an empty list.
        App.State.HubEndpointsFromIis = HubIisMode;
        App.State.HubSelectedIisEndpoints = _hubIisPreview != null ? CollectSelection(HubSelectedOffers) : null;

        // The HTTP port is checked only when no IIS HTTP endpoint is taken over.
        if (!httpFromIis && !TryParsePort(HubPortBox.Text, out _))
        {
            StatusText.Text = "The Hub port must be a number between 1 and 65535.";
            return false;
        }

        // HTTPS counts as enabled only when no IIS HTTPS endpoint is taken and the box is checked.
        // A taken IIS HTTPS endpoint therefore stores manual HTTPS as disabled.
        var httpsEnabled = !httpsFromIis && HubHttpsBox.IsChecked == true;
        if (httpsEnabled)
        {
            if (!TryParsePort(HubHttpsPortBox.Text, out _))
            {
                StatusText.Text = "The Hub HTTPS port must be a number between 1 and 65535.";
                return false;
            }

            if (!ValidateCertChoice("Hub", HubKeepCertRadio, HubStoreCertRadio, HubPfxRadio,
                                    HubCertCombo, HubCertPathBox.Text, HubCertPasswordBox.Password))
                return false;
        }

        // When IIS HTTP is taken, the previously stored HTTP port is kept.
        if (!httpFromIis)
        {
            App.State.HubHttpPort = HubPortBox.Text.Trim();
        }

        App.State.HubHttpsEnabled = httpsEnabled;
        // The HTTPS port text is stored even when HTTPS is disabled.
        App.State.HubHttpsPort = HubHttpsPortBox.Text.Trim();
        App.State.HubKeepExistingCert = httpsEnabled && HubKeepCertRadio.IsChecked == true;
        if (httpsEnabled)
        {
            if (HubStoreCertRadio.IsChecked == true)
            {
                // The cast holds because ValidateCertChoice already required a StoreCertificate
                // selection in store mode.
                App.State.HubCertSubject = ((CertificateStoreService.StoreCertificate)HubCertCombo.SelectedItem!).Subject;
                App.State.HubCertPfxPath = string.Empty;
                App.State.HubCertPfxPassword = string.Empty;
            }
            else if (HubPfxRadio.IsChecked == true)
            {
                // Each source clears the other source's fields, so only one certificate source
                // remains in state. In keep mode neither branch runs and the earlier fields
                // remain.
                App.State.HubCertPfxPath = HubCertPathBox.Text.Trim();
                App.State.HubCertPfxPassword = HubCertPasswordBox.Password;
                App.State.HubCertSubject = string.Empty;
            }
        }

        // A port counts as provided only when it differs from the prefill.
        if (!httpFromIis && App.State.HubHttpPort != _hubPortPrefill)
        {
            App.State.HubHttpPortProvided = true;
        }

        // The HTTPS port counts as provided only when manual HTTPS is on and the port differs from
        // its prefill.
        if (!httpsFromIis && httpsEnabled && App.State.HubHttpsPort != _hubHttpsPortPrefill)
        {
            App.State.HubHttpsPortProvided = true;
        }

        // These flags are only ever set to true here, never reset. HubHttpsProvided is set
        // whenever HTTPS is not taken from IIS, whether or not the box is checked.
        if (!httpsFromIis)
        {
            App.State.HubHttpsProvided = true;
        }

        return true;
    }

    /// <summary>
    /// Mirrors ValidateAndStoreHub for the API controls and state fields, with the same order and
    /// edge cases.
    /// </summary>
    private bool ValidateAndStoreApi()
    {
        if (!ValidateAndStoreServiceName("API", ApiServiceNameBox, _apiNamePrefill, n => App.State.ApiServiceName = n))
            return false;

        var httpFromIis = ApiTakesIisHttp;
        var httpsFromIis = ApiTakesIisHttps;
        App.State.ApiEndpointsFromIis = ApiIisMode;
        App.State.ApiSelectedIisEndpoints = _apiIisPreview != null ? CollectSelection(ApiSelectedOffers) : null;

        if (!httpFromIis && !TryParsePort(ApiPortBox.Text, out _))
        {
            StatusText.Text = "The API port must be a number between 1 and 65535.";
            return false;
        }

        var httpsEnabled = !httpsFromIis && ApiHttpsBox.IsChecked == true;
        if (httpsEnabled)
        {
            if (!TryParsePort(ApiHttpsPortBox.Text, out _))
            {
                StatusText.Text = "The API HTTPS port must be a number between 1 and 65535.";
                return false;
            }

            if (!ValidateCertChoice("API", ApiKeepCertRadio, ApiStoreCertRadio, ApiPfxRadio,
                                    ApiCertCombo, ApiCertPathBox.Text, ApiCertPasswordBox.Password))
                return false;
        }

        if (!httpFromIis)
        {
            App.State.ApiHttpPort = ApiPortBox.Text.Trim();
        }

        App.State.ApiHttpsEnabled = httpsEnabled;
        App.State.ApiHttpsPort = ApiHttpsPortBox.Text.Trim();
        App.State.ApiKeepExistingCert = httpsEnabled && ApiKeepCertRadio.IsChecked == true;
        if (httpsEnabled)
        {
            if (ApiStoreCertRadio.IsChecked == true)
            {
                App.State.ApiCertSubject = ((CertificateStoreService.StoreCertificate)ApiCertCombo.SelectedItem!).Subject;
                App.State.ApiCertPfxPath = string.Empty;
                App.State.ApiCertPfxPassword = string.Empty;
            }
            else if (ApiPfxRadio.IsChecked == true)
            {
                App.State.ApiCertPfxPath = ApiCertPathBox.Text.Trim();
                App.State.ApiCertPfxPassword = ApiCertPasswordBox.Password;
                App.State.ApiCertSubject = string.Empty;
            }
        }

        // A port counts as provided only when it differs from the prefill.
        if (!httpFromIis && App.State.ApiHttpPort != _apiPortPrefill)
        {
            App.State.ApiHttpPortProvided = true;
        }

        if (!httpsFromIis && httpsEnabled && App.State.ApiHttpsPort != _apiHttpsPortPrefill)
        {
            App.State.ApiHttpsPortProvided = true;
        }

        if (!httpsFromIis)
        {
            App.State.ApiHttpsProvided = true;
        }

        return true;
    }

    /// <summary>
    /// Checks the sources in order keep, store, PFX; the keep option needs no further input.
    /// </summary>
    private bool ValidateCertChoice(string product, RadioButton keep, RadioButton store, RadioButton pfx,
                                    ComboBox combo, string pfxPath, string pfxPassword)
    {
        if (keep.IsChecked == true)
        {
            return true;
        }

        if (store.IsChecked == true)
        {
            if (combo.SelectedItem is not CertificateStoreService.StoreCertificate)
            {
                // The message tells an empty store apart from a store with certificates where none
                // is selected.
                StatusText.Text = _storeCertificates.Count == 0
                    ? $"{product} HTTPS: no usable certificate (with a private key) was found in the machine's Personal store. Use a .pfx file instead."
                    : $"{product} HTTPS: select a certificate from the store, or use a .pfx file.";
                return false;
            }

            return true;
        }

        if (pfx.IsChecked == true)
        {
            if (string.IsNullOrWhiteSpace(pfxPath) || !File.Exists(pfxPath))
            {
                StatusText.Text = $"{product} HTTPS: the certificate file was not found.";
                return false;
            }

            try
            {
                // Loading the file with the entered password is the test, and the certificate is
                // disposed right after. Any exception, such as one from a wrong password, becomes
                // the read error. A null password is passed as empty.
                using var test = new X509Certificate2(pfxPath, pfxPassword ?? string.Empty);
                if (!test.HasPrivateKey)
                {
                    StatusText.Text = $"{product} HTTPS: the certificate file does not contain a private key.";
                    return false;
                }
            }
            catch
            {
                StatusText.Text = $"{product} HTTPS: the certificate file could not be read. Check the file and its password.";
                return false;
            }

            return true;
        }

        // Reached only when no certificate radio is checked.
        StatusText.Text = $"{product} HTTPS: choose a certificate source.";
        return false;
    }

    /// <summary>True when all selected ports (HTTP and/or HTTPS per product) are distinct.</summary>
    private bool PortsDistinct(out string collision)
    {
        // Set to null on success; callers read it only when false is returned.
        collision = null!;
        var seen = new System.Collections.Generic.HashSet<string>();
        // Returns at the first value already seen, in EnumerateChosenPorts' yield order.
        foreach (var port in EnumerateChosenPorts())
        {
            if (!seen.Add(port))
            {
                collision = port;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ports are yielded Hub before API. For each product the order is: ports of the IIS endpoints
    /// taken; then the manual HTTP port unless IIS HTTP is taken; then the manual HTTPS port when
    /// its box is checked and IIS HTTPS is not taken. For example, a Hub taking IIS HTTP 80 with
    /// HTTPS checked on 443 yields 80 and then 443.
    /// </summary>
    private IEnumerable<string> EnumerateChosenPorts()
    {
        if (App.State.ConfigureHubService)
        {
            foreach (var o in HubSelectedOffers) yield return o.Port.ToString();
            if (!HubTakesIisHttp) yield return HubPortBox.Text.Trim();
            if (!HubTakesIisHttps && HubHttpsBox.IsChecked == true) yield return HubHttpsPortBox.Text.Trim();
        }

        if (App.State.ConfigureApiService)
        {
            foreach (var o in ApiSelectedOffers) yield return o.Port.ToString();
            if (!ApiTakesIisHttp) yield return ApiPortBox.Text.Trim();
            if (!ApiTakesIisHttps && ApiHttpsBox.IsChecked == true) yield return ApiHttpsPortBox.Text.Trim();
        }
    }

    /// <summary>
    /// Asks the operator before continuing when a chosen port is already in use by
    /// an application outside the setup's own install paths; the service would
    /// fail to bind such a port after the pipeline has started.
    /// </summary>
    private bool ConfirmBusyPorts()
    {
        // Values that do not parse as int are skipped rather than blocking. By this point the
        // validate methods have already accepted the manual ports.
        var ports = new System.Collections.Generic.List<int>();
        foreach (var raw in EnumerateChosenPorts())
        {
            if (int.TryParse((raw ?? string.Empty).Trim(), out var port))
            {
                ports.Add(port);
            }
        }

        // OwnPaths lets listeners running from the setup's own folders pass as non-conflicts.
        var conflicts = Shared.Services.PortOwnership.FindForeignConflicts(ports, OwnPaths());
        if (conflicts.Count == 0)
        {
            return true;
        }

        foreach (var conflict in conflicts)
        {
            // Every conflict is logged before the question, whatever the answer turns out to be.
            LogService.LogWarning($"Chosen {conflict}");
        }

        var lines = string.Join(Environment.NewLine,
                                conflicts.Select(c => $"• Port {c.Port} — {c.Owner}"));
        var text = (conflicts.Count == 1 ? "The chosen port is already in use:" : "The chosen ports are already in use:")
                   + Environment.NewLine + Environment.NewLine + lines + Environment.NewLine + Environment.NewLine +
                   "The service binds the port directly and cannot share it, so it will fail to start — after the program files and the database have already been written." +
                   Environment.NewLine + Environment.NewLine +
                   "Go back and choose a different port, or stop the other application first." +
                   Environment.NewLine + Environment.NewLine + "Continue anyway?";

        // Declining keeps the operator on the page with a status message; accepting continues and
        // logs a warning.
        var continueAnyway = ConfirmDialog.Confirm(
            Window.GetWindow(this),
            conflicts.Count == 1 ? "Port already in use" : "Ports already in use",
            text);
        if (!continueAnyway)
        {
            StatusText.Text = conflicts.Count == 1
                ? $"Port {conflicts[0].Port} is in use by {conflicts[0].Owner}. Choose a different port."
                : "The chosen ports are in use by other applications. Choose different ports.";
            return false;
        }

        LogService.LogWarning("Operator chose to continue despite the port conflict(s).");
        return true;
    }

    /// <summary>
    /// Install and migration source directories of both products: listeners
    /// running from these are not conflicts.
    /// </summary>
    private static IEnumerable<string> OwnPaths()
    {
        // Entries may be empty when a product or migration is not chosen; they are passed on
        // unfiltered.
        yield return App.State.InstallPath;
        yield return App.State.ApiInstallPath;
        yield return App.State.HubMigrateFromPath;
        yield return App.State.ApiMigrateFromPath;
    }

    /// <summary>
    /// Allows surrounding whitespace and accepts only 1 to 65535, so 0, negatives and larger values
    /// fail. Null is treated as empty and fails too.
    /// </summary>
    private static bool TryParsePort(string text, out int port) =>
        int.TryParse((text ?? string.Empty).Trim(), out port) && port >= 1 && port <= 65535;
}
