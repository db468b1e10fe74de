using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.Helpers;
using Obdenix.Designer;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// Interaction logic for SetBoxTimeInformationDialog.xaml
/// </summary>
public partial class SetBoxTimeInformationDialog
{
    private string _initialTimeserver;
    private string _initialTimezoneId;
    private readonly ObdenixDevice? _device;

    /// <summary>
    /// The arguments are defaults. A null or empty zone id makes loading read the device's current
    /// configuration, which replaces both values.
    /// </summary>
    public SetBoxTimeInformationDialog(ObdenixDevice? device, string timeserver, string? initialTimezoneId)
    {
        this.InitializeComponent();

        this._device = device;
        this._initialTimeserver = timeserver;
        this._initialTimezoneId = initialTimezoneId;
    }

    private async void OnLoadedAsync(object sender, RoutedEventArgs args) => await this.TryRunAsync(async () =>
    {
        List<TimeZoneInfo>? timezones = null;

        (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SetBoxTimeInformation_FetchSettingsFromBox"), async (cancellationToken) =>
        {
            // With no device, timezones stays null.
            if (this._device != null)
            {
                timezones = await this._device.GetBoxTimezonesAsync(cancellationToken).ConfigureAwait(false);
                // The device configuration is queried only when the caller gave no zone id.
                // Otherwise the caller's time server is kept.
                if (string.IsNullOrEmpty(this._initialTimezoneId))
                {
                    var currentConfig = await this._device.CheckTimeserverAsync(cancellationToken).ConfigureAwait(false);
                    this._initialTimezoneId = currentConfig.Timezone;
                    this._initialTimeserver = currentConfig.Timeserver;
                }
            }
        }).ConfigureAwait(true)).Handle(() => {
            this.TimeServerTextBox.Text = this._initialTimeserver;
            // If there is still no zone id after loading, the zone list is not shown, and the
            // label is greyed and the combo box disabled.
            if (this._initialTimezoneId != null && timezones != null)
            {
                this.TimeZoneComboBox.ItemsSource = timezones;
                // If the id is not in the device's list, the first zone with a zero base UTC
                // offset is selected. If there is no such zone, nothing is selected.
                if (timezones!.Any(t => t.Id.Equals(this._initialTimezoneId)))
                {
                    this.TimeZoneComboBox.SelectedItem = timezones!.FirstOrDefault(t => t.Id.Equals(this._initialTimezoneId));
                }
                else
                {
                    this.TimeZoneComboBox.SelectedItem = timezones!.FirstOrDefault(t => t.BaseUtcOffset == TimeSpan.Zero);
                }
            }
            else
            {
                this.TimeZoneLabel.Foreground = System.Windows.Media.Brushes.Gray;
                this.TimeZoneComboBox.IsEnabled = false;
            }
           });
    }).ConfigureAwait(true);

    private async void OnOkButtonClick(object sender, RoutedEventArgs args) => await this.TryRunAsync(async () =>
    {
        var timeserver = this.TimeServerTextBox.Text;
        // This is null when the combo box is disabled or nothing is selected, and it is passed on
        // unchanged.
        var timezone = this.TimeZoneComboBox.SelectedItem as TimeZoneInfo;

        // A blank or whitespace-only time server is rejected before the device is contacted.
        if (string.IsNullOrWhiteSpace(timeserver))
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetBoxTimeInformation_TimeserverMustNotBeEmpty"));
            return;
        }

        var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SetBoxTimeInformationDialog_SetTimeInformation"), async (cancellationToken) =>
        {
            await this._device!.SetTimeserverAsync(timeserver, timezone, cancellationToken).ConfigureAwait(true);
        });

        result.Handle();

        // The dialog closes only on success; after a fault or cancel it stays open.
        if (!(result.IsFaulted || result.IsCanceled))
        {
            this.DialogResult = true;
        }
    }).ConfigureAwait(true);

    private void OnCancelButtonClick(object sender, RoutedEventArgs args)
    {
        this.DialogResult = false;
    }
}
