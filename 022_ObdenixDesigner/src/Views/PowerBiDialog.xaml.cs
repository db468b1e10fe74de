/*
 * A WPF dialog that signs in to Power BI and lets the user pick either a report or a dashboard
 * tile, optionally inside a group, then writes that choice into the PowerBiTileInfo it was given.
 * On load it takes a clone of TileInfo.Connection as the working connection; if that already
 * carries a token, it skips sign-in and replays the saved group and mode by setting controls whose
 * handlers fill the combo boxes through PowerBiViewSession.Instance and reselect the saved ids.
 * The shared _groupId decides whether each list is fetched for one group or through the overloads
 * that take no group. OK copies the selection and the working connection back into TileInfo and
 * sets DialogResult.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.PowerBI;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views;

public partial class PowerBiDialog : ObdenixWindow, ISharedConnectionDialog
{
    /// <summary>
    /// Stays null until a group is selected and becomes an empty string when the group check box is
    /// cleared; either value makes the Populate methods use the overloads that take no group.
    /// </summary>
    private string? _groupId;
    /// <summary>
    /// Replaced in the Loaded handler by a clone of TileInfo.Connection, or a new instance, so a
    /// value set through InnerConnection before the window loads is overwritten.
    /// </summary>
    private MicrosoftPowerBIConnectionInfo _innerConnection = null!;
    /// <summary>
    /// Serves as the saved configuration used to preselect items, and as the object the OK button
    /// writes the result into.
    /// </summary>
    internal PowerBiTileInfo? TileInfo { get; set; }


    public ConnectionInfo InnerConnection
    {
        get => _innerConnection;
        // The direct cast throws InvalidCastException if a ConnectionInfo of any other type is
        // assigned.
        set => _innerConnection = (MicrosoftPowerBIConnectionInfo)value;
    }

    internal PowerBiDialog(PowerBiTileInfo? tileInfo)
    {
        InitializeComponent();
        TileInfo = tileInfo;
    }

    /// <summary>
    /// If the fetch fails, the error is shown and ItemsSource keeps its previous value.
    /// </summary>
    private async Task PopulateDashboardComboBoxAsync()
    {
        try
        {
            if (_groupId.IsNotNullOrEmpty())
            {
                DashboardCombobox.ItemsSource = await PowerBiViewSession.Instance.GetDashboardsAsync(_groupId, _innerConnection);
            }
            else
            {
                DashboardCombobox.ItemsSource =
                    await PowerBiViewSession.Instance.GetDashboardsAsync(_innerConnection);
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private async Task PopulateReportComboBoxAsync()
    {
        try
        {
            if (_groupId.IsNotNullOrEmpty())
            {
                ReportCombobox.ItemsSource = await PowerBiViewSession.Instance.GetReportsAsync(_groupId, _innerConnection);
            }
            else
            {
                ReportCombobox.ItemsSource = await PowerBiViewSession.Instance.GetReportsAsync(_innerConnection);
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// Groups are always fetched for the whole account, whatever _groupId holds.
    /// </summary>
    private async Task PopulateGroupComboBoxAsync()
    {
        try
        {
            GroupCombobox.ItemsSource = await PowerBiViewSession.Instance.GetGroupsAsync(_innerConnection);
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// Tiles are fetched for the given dashboard, within the current group when one is set.
    /// </summary>
    private async Task PopulateTileComboBoxAsync(Dashboard dashboard)
    {
        try
        {
            if (_groupId.IsNotNullOrEmpty())
            {
                TileCombobox.ItemsSource = await dashboard.GetTilesAsync(_groupId, _innerConnection);
            }
            else
            {
                TileCombobox.ItemsSource = await dashboard.GetTilesAsync(_innerConnection);
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// Required fields depend on the tenant type: multitenant needs only username and password,
    /// single tenant also needs tenant id and client id; any other tenant value passes the check.
    /// </summary>
    private async void LoginButton_ClickAsync(object sender, RoutedEventArgs e)
    {
        try
        {
            var noMissingFields = true;

            switch (_innerConnection.TenantType)
            {
                case MicrosoftGraphTenant.Multitenant:
                    noMissingFields = !UsernameTextBox.Text.IsNullOrWhiteSpace() &&
                                      !PasswordTextBox.Password.IsNullOrWhiteSpace();
                    break;
                case MicrosoftGraphTenant.Singletenant:
                    noMissingFields = !TenantIdTextBox.Text.IsNullOrWhiteSpace() &&
                                      !ClientIdTextBox.Text.IsNullOrWhiteSpace() &&
                                      !UsernameTextBox.Text.IsNullOrWhiteSpace() &&
                                      !PasswordTextBox.Password.IsNullOrWhiteSpace();
                    break;
            }

            if (!noMissingFields)
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_OneOrMoreInputsAreMissing_"), ResourcesHelper.GetValue("_General_Error"));
                return;
            }

            // All four values are copied even in multitenant mode, so blank tenant and client ids
            // are stored as they are.
            _innerConnection.TenantID = TenantIdTextBox.Text;
            _innerConnection.ClientID = ClientIdTextBox.Text;
            _innerConnection.Username = UsernameTextBox.Text;
            _innerConnection.Password = PasswordTextBox.Password;
            _innerConnection.AuthToken = await PowerBiViewSession.Instance.ObtainRefreshTokenAsync(_innerConnection);

            // A null token leaves the dialog on the sign-in tab without any message.
            if (_innerConnection.AuthToken != null)
            {
                TileTabMenu.IsEnabled = true;
                AuthTabMenu.IsEnabled = false;
                // Moving the options list to its second entry raises
                // OptionsListBox_OnSelectionChanged, which shows the tab named by that item's Tag.
                OptionsListBox.SelectedIndex = 1;
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private void PasswordTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Pressing Enter in the password box runs the same validation and sign-in as the
                // login button.
                LoginButton_ClickAsync(sender, e);
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }


    private async void DashboardCombobox_SelectionChangedAsync(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Events with no added item, such as a cleared selection, are ignored so no tile fetch
            // runs without a dashboard.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var dashboard = (Dashboard)e.AddedItems[0]!;
            await PopulateTileComboBoxAsync(dashboard);

            // When the IsNoneNullOrEmpty check on the saved DashboardId and TileId passes, the
            // saved tile is looked up by id among the freshly loaded tiles.
            if (TileInfo != null && TileInfo.DashboardId.IsNoneNullOrEmpty(TileInfo.TileId))
            {
                var tile = TileCombobox.Items.OfType<Tile>().ToList()
                    .FirstOrDefault(t => t.Id == TileInfo.TileId);

                if (tile != null && TileCombobox.Items.Contains(tile))
                {
                    TileCombobox.SelectedItem = tile;
                }
            }

            // Tile mode is active here, so the report picker stays disabled.
            ReportCombobox.IsEnabled = false;

            if (TileCombobox.Items.Count > 0)
            {
                TileCombobox.IsEnabled = true;

                // With no saved tile matched, the first tile is chosen; for example, if saved tile
                // "t9" is not in a list of three, index 0 is selected.
                if (TileCombobox.SelectedItem == null)
                {
                    TileCombobox.SelectedIndex = 0;
                }
            }
            else
            {
                // Dashboard contains no tiles
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_NoTilesWereFound_"));
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Report mode needs a report; tile mode needs both a dashboard and a tile. With
            // neither radio button checked, nothing is required.
            if ((ReportRadioButton.IsChecked.Value && ReportCombobox.SelectedItem == null) ||
                (TileRadioButton.IsChecked.Value && (DashboardCombobox.SelectedItem is null ||
                                                     TileCombobox.SelectedItem is null)))
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_PleaseSelectATileOrAReport_"));
                return;
            }

            // Ids for the mode that is not chosen are set to null, so TileInfo describes either a
            // report or a tile, never both.
            TileInfo.GroupId = _groupId;
            TileInfo.TileId = TileRadioButton.IsChecked.Value ? ((Tile)TileCombobox.SelectedItem).Id : null;
            TileInfo.ReportId = ReportRadioButton.IsChecked.Value ? ((Report)ReportCombobox.SelectedItem).Id : null;
            // In tile mode the editor text is not used; a fixed settings block is stored instead,
            // and the filter is set to an empty string.
            TileInfo.ReportSettings = ReportRadioButton.IsChecked.Value
                ? ReportSettingsText.GetText()
                : "settings:\n{\n\tfilterPaneEnabled: false,\n\tnavContentPaneEnabled: false,\n\tbackground: models.BackgroundType.Transparent\n}";
            TileInfo.ReportFilter = ReportRadioButton.IsChecked.Value ? ReportFilterText.GetText() : string.Empty;
            TileInfo.DashboardId =
                TileRadioButton.IsChecked.Value ? ((Dashboard)DashboardCombobox.SelectedItem).Id : null;
            // Only here does the working connection, including any new token, reach TileInfo.
            TileInfo.Connection = _innerConnection;
            // Setting DialogResult on a window shown with ShowDialog closes it.
            DialogResult = true;
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// Records the chosen group id and reloads the lists of the option that is checked; with no
    /// option checked the lists are loaded when a radio button is checked next.
    /// </summary>
    private async void GroupCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // The pattern match skips null selections, for example while the group list is being
            // refilled.
            if (GroupCombobox.SelectedItem is Group group)
            {
                _groupId = group.Id;

                if (ReportRadioButton.IsChecked == true)
                {
                    // Clearing the list first keeps stale entries from another group from being
                    // reselected.
                    ReportCombobox.ItemsSource = null;
                    // The handler is called directly because setting IsChecked to true again would
                    // not raise Checked.
                    ReportRadioButtonChecked(sender, e);
                }
                else if (TileRadioButton.IsChecked == true)
                {
                    TileCombobox.ItemsSource = null;
                    DashboardCombobox.ItemsSource = null;
                    TileRadioButtonChecked(sender, e);
                }
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    /// <summary>
    /// isInit is true only during loading, so the saved ids survive and the later radio restore can
    /// reselect them; a user click clears them so items from another scope are not looked up.
    /// </summary>
    private async Task GroupChecked(bool isInit)
    {
        try
        {
            GroupCombobox.IsEnabled = GroupCheckBox.IsChecked.Value;
            // Both modes are unchecked and every picker is disabled, so the user must choose a
            // mode again for the new scope.
            ReportRadioButton.IsChecked = false;
            TileRadioButton.IsChecked = false;
            DashboardCombobox.IsEnabled = false;
            TileCombobox.IsEnabled = false;
            ReportCombobox.IsEnabled = false;

            if (!isInit)
            {
                TileInfo.ReportId = null;
                TileInfo.TileId = null;
                TileInfo.DashboardId = null;
            }

            if (GroupCheckBox.IsChecked.Value)
            {
                TileCombobox.ItemsSource = null;
                ReportCombobox.ItemsSource = null;
                DashboardCombobox.ItemsSource = null;
                await PopulateGroupComboBoxAsync();

                // Selecting the saved group raises GroupCombobox_SelectionChanged, which stores
                // its id in _groupId; with no radio button checked, that handler loads nothing
                // yet.
                if (TileInfo is not null && !TileInfo.GroupId.IsNullOrEmpty())
                {
                    var group = GroupCombobox.Items.OfType<Group>().ToList()
                        .FirstOrDefault(g => g.Id == TileInfo.GroupId);

                    if (group != null && GroupCombobox.Items.Contains(group))
                    {
                        GroupCombobox.SelectedItem = group;
                    }
                }

                // If the saved group is missing, the first group is selected instead; the warning
                // appears only when the list is empty.
                if (GroupCombobox.SelectedItem == null && GroupCombobox.Items.Count > 0)
                {
                    GroupCombobox.SelectedIndex = 0;
                }
                else if (GroupCombobox.Items.Count == 0)
                {
                    MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_NoGroupsWereFound_"));
                }
            }
            else
            {
                // An empty _groupId switches later fetches to the account-wide overloads.
                _groupId = string.Empty;
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private async void GroupCheckBox_Click(object sender, RoutedEventArgs e)
    {
        // A user click always passes false, so saved item ids are cleared.
        await GroupChecked(false);
    }

    private void SignOutButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            //Reset token
            TileInfo.Connection = new MicrosoftPowerBIConnectionInfo();
            _innerConnection = new MicrosoftPowerBIConnectionInfo();

            //Update UI
            TileTabMenu.IsEnabled = false;
            // The tile and report tabs are locked until the next successful sign-in.
            ReportSettingsTabMenu.IsEnabled = false;
            AuthTabMenu.IsEnabled = true;
            OptionsListBox.SelectedIndex = 0;
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private async void ReportRadioButtonChecked(object sender, RoutedEventArgs e)
    {
        try
        {
            // The report list is loaded first so the saved ReportId can be matched against it.
            await PopulateReportComboBoxAsync();

            // Select the correct report if we have an existing configuration
            if (TileInfo is not null && !TileInfo.ReportId.IsNullOrEmpty())
            {
                ReportRadioButton.IsChecked = true;
                await PopulateReportComboBoxAsync();
                var report = ReportCombobox.Items.OfType<Report>().ToList()
                    .FirstOrDefault(g => g.Id == TileInfo.ReportId);

                if (report != null)
                {
                    ReportCombobox.SelectedItem = report;
                }
                else
                {
                    // A saved report id that no longer exists falls back to the first report.
                    ReportCombobox.SelectedIndex = 0;
                }
            }

            // Report mode is active, so the dashboard and tile pickers are disabled.
            DashboardCombobox.IsEnabled = false;
            TileCombobox.IsEnabled = false;
            ReportSettingsTabMenu.IsEnabled = true;

            if (ReportCombobox.Items.Count > 0)
            {
                ReportCombobox.IsEnabled = true;
                ReportSettingsTabMenu.IsEnabled = true;
                // The editors are refilled from TileInfo each time report mode is checked, so text
                // typed earlier in this dialog is replaced by the saved values.
                ReportSettingsText.SetText(TileInfo.ReportSettings);
                ReportFilterText.SetText(TileInfo.ReportFilter);
            }
            else
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_NoReportsWereFound_"));
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private async void TileRadioButtonChecked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Dashboards are loaded first so a saved DashboardId can be matched against them.
            await PopulateDashboardComboBoxAsync();

            // Select the correct dashboard if we have an existing configuration
            if (TileInfo is not null && TileInfo.DashboardId.IsNoneNullOrEmpty(TileInfo.TileId))
            {
                var dashboard = DashboardCombobox.Items.OfType<Dashboard>().ToList()
                    .FirstOrDefault(d => d.Id == TileInfo.DashboardId);

                if (dashboard is not null)
                {
                    // Tiles are loaded before the dashboard is selected; selecting it then raises
                    // DashboardCombobox_SelectionChanged, which loads the tiles again and picks
                    // the saved tile.
                    await PopulateTileComboBoxAsync(dashboard);

                    if (DashboardCombobox.Items.Contains(dashboard))
                    {
                        DashboardCombobox.SelectedItem = dashboard;
                    }
                }
            }

            ReportCombobox.IsEnabled = false;
            ReportSettingsTabMenu.IsEnabled = false;

            if (DashboardCombobox.Items.Count > 0)
            {
                DashboardCombobox.IsEnabled = true;

                // Selecting the first dashboard also raises the dashboard handler, which fills the
                // tiles and picks the first one.
                if (DashboardCombobox.SelectedItem == null)
                {
                    DashboardCombobox.SelectedIndex = 0;
                }
            }
            else
            {
                //The group contains no dashboards
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("PowerBiDialog_NoDashboardsWereFound_"));
            }
        }
        catch (Exception exception)
        {
            MessageBoxHelper.ShowError(this, exception);
        }
    }

    private void OptionsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (OptionsListBox.SelectedItem == null)
        {
            return;
        }

        var listBoxItem = OptionsListBox.SelectedItem as ListBoxItem;
        // The tag chooses the tab; an item whose tag matches none of the three names leaves every
        // tab hidden.
        var tag = listBoxItem?.Tag.ToString();

        AuthTab.Visibility = Visibility.Collapsed;
        TileTab.Visibility = Visibility.Collapsed;
        ReportSettingsTab.Visibility = Visibility.Collapsed;

        switch (tag)
        {
            case "AuthTab":
                AuthTab.Visibility = Visibility.Visible;
                break;
            case "TileTab":
                TileTab.Visibility = Visibility.Visible;
                break;
            case "ReportSettingsTab":
                ReportSettingsTab.Visibility = Visibility.Visible;
                break;
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult to false leaves TileInfo as it was, apart from any sign-out done
        // earlier.
        DialogResult = false;
        Close();
    }

    private void InsertExample_Click(object sender, RoutedEventArgs e)
    {
        //json version of the report filter you can see here: https://powerbi.microsoft.com/en-us/blog/a-new-way-to-filter-power-bi-embedded-reports-using-powerbi-js/#filtering_behavior
        var example = @"[
{
""target"": {
    ""table"": ""GDPPerCountry"",
    ""column"": ""Country""
},
""operator"": ""In"",
""values"": [""India"", ""Taiwan""]
}
]";

        // An empty editor is filled at once; otherwise the user must confirm before the text is
        // replaced.
        if (ReportFilterText.GetText().IsNullOrEmpty())
        {
            ReportFilterText.SetText(example);
        }
        else
        {
            if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("PowerBiDialog_DoYouReallyWantToOverwrite")))
            {
                ReportFilterText.SetText(example);
            }
        }
    }

    private void PbWindow_Loaded(object sender, RoutedEventArgs e)
    {
        TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_Loading_"),
            async () =>
            {
                try
                {
                    // The clone is the working copy that later handlers edit; without a connection
                    // in TileInfo, a blank one is used.
                    _innerConnection = TileInfo?.Connection?.Clone() as MicrosoftPowerBIConnectionInfo ?? new MicrosoftPowerBIConnectionInfo();

                    // A stored token counts as already signed in, so the sign-in tab is skipped.
                    if (_innerConnection.AuthToken.IsNotNullOrEmpty())
                    {
                        TileTabMenu.IsEnabled = true;
                        AuthTabMenu.IsEnabled = false;
                        OptionsListBox.SelectedIndex = 1;

                        // The group is restored before the mode, because GroupChecked unchecks
                        // both radio buttons.
                        if (!TileInfo.GroupId.IsNullOrEmpty())
                        {
                            GroupCheckBox.IsChecked = true;
                            // The continuation must resume on the UI thread because the lines
                            // after it set controls.
                            await GroupChecked(true).ConfigureAwait(true);
                        }

                        // If both a tile and a report are saved, tile mode wins; setting IsChecked
                        // raises the matching Checked handler, which loads and reselects the
                        // items.
                        if (!TileInfo.DashboardId.IsNullOrEmpty() && !TileInfo.TileId.IsNullOrEmpty())
                        {
                            TileRadioButton.IsChecked = true;
                        }
                        else if (!TileInfo.ReportId.IsNullOrEmpty())
                        {
                            ReportRadioButton.IsChecked = true;
                        }
                    }

                    // The tenant panel is set even when no token exists, so the sign-in tab
                    // matches the stored tenant type.
                    SetTenantPanel(_innerConnection.TenantType);
                }
                catch (Exception exception)
                {
                    MessageBoxHelper.ShowError(this, exception);
                }
            });
    }

    private void UseSingleTenantCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        // The tenant type is stored on the working connection at once, so the login check uses it.
        _innerConnection.TenantType = MicrosoftGraphTenant.Singletenant;
        SetTenantPanel(_innerConnection.TenantType);
    }

    private void UseSingleTenantCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        _innerConnection.TenantType = MicrosoftGraphTenant.Multitenant;
        SetTenantPanel(_innerConnection.TenantType);
    }

    /// <summary>
    /// Any tenant value other than the two handled leaves the panel's visibility unchanged.
    /// </summary>
    private void SetTenantPanel(MicrosoftGraphTenant tenant)
    {
        switch (tenant)
        {
            case MicrosoftGraphTenant.Multitenant:
                SingleTenantPanel.Visibility = Visibility.Collapsed;
                break;
            case MicrosoftGraphTenant.Singletenant:
                SingleTenantPanel.Visibility = Visibility.Visible;
                break;
        }
    }

    public void LoadConnection()
    {
        // Changing IsChecked raises the Checked or Unchecked handler, which stores the tenant type
        // again and updates the panel; no event fires if the value is unchanged.
        UseSingleTenantCheckBox.IsChecked = _innerConnection.TenantType == MicrosoftGraphTenant.Singletenant;
        ClientIdTextBox.Text = _innerConnection.ClientID;
        TenantIdTextBox.Text = _innerConnection.TenantID;
        UsernameTextBox.Text = _innerConnection.Username;
        PasswordTextBox.Password = _innerConnection.Password;
    }
}
