using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.Helpers;
using Obdenix.Designer;
using Obdenix.Designer.Core;

using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// Interaction logic for SetBoxDisplayResolutionDialog.xaml
/// </summary>
public partial class SetBoxDisplayResolutionDialog
{
    private readonly ObdenixDevice? _device;
    private DisplayResolutionViewModel? _viewModel;

    public SetBoxDisplayResolutionDialog(ObdenixDevice? device, string timeserver, string? initialTimezoneId)
    {
        this.InitializeComponent();

        this._device = device;
    }

    private async void OnLoadedAsync(object sender, RoutedEventArgs args) => await this.TryRunAsync(async () =>
    {
        (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SetBoxDisplayResolutionDialog_FetchResolutions"), async (cancellationToken) =>
        {
            // With no device, _viewModel stays null, the DataContext ends up null, and both combo
            // boxes stay empty.
            if (this._device != null)
            {
                // The continuation may leave the UI thread. That is why this block only assigns a
                // field, and the DataContext is set in Handle after the ConfigureAwait(true)
                // await.
                var resp = await this._device.GetDisplayResolutionAsync(cancellationToken).ConfigureAwait(false);

                // Newtonsoft maps the device's JSON into the response type.
                DisplayResolutionResponse res = (resp as JObject).ToObject<DisplayResolutionResponse>();

                _viewModel = new DisplayResolutionViewModel(res);
            }
        }).ConfigureAwait(true)).Handle(() => {
            this.DataContext = this._viewModel;
           });
    }).ConfigureAwait(true);

    private async void OnOkButtonClick(object sender, RoutedEventArgs args) => await this.TryRunAsync(async () =>
    {
        var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SetBoxDisplayResolutionDialog_SetResolutions"), async (cancellationToken) =>
        {
            await this._device.SetDisplayResolutionAsync(cancellationToken, this._viewModel.SelectedResolution.Width,
            this._viewModel.SelectedResolution.Height,
            this._viewModel.SelectedRefreshRate).ConfigureAwait(true);
        });

        result.Handle();

        // The dialog closes only when the task neither faulted nor was cancelled; otherwise it
        // stays open for another try.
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
