/*
 * Reads a device's proxy settings when the window loads, lets the user turn the proxy on or off
 * and edit its address and bypass list, and sends the result back to the device on OK. One
 * CancellationTokenSource, created in the constructor and cancelled when the window closes, covers
 * the load request, so closing during the fetch ends it quietly. The enable check box governs
 * whether the other inputs are editable, and on OK a disabled proxy is sent as null.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer
{
    /// <summary>
    /// Dialog to set or unset a Obdenix Box' proxy.
    /// </summary>
    public partial class SetProxyDialog : Window
    {
        /// <summary>
        /// Used by OnLoaded's fetch and cancelled in OnClosing. The OK request uses its own token
        /// supplied by TaskRunner instead.
        /// </summary>
        private CancellationTokenSource _cts;

        internal ObdenixDevice Device { get; set; }

        internal SetProxyDialog(ObdenixDevice device)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                Device = device.GetOrThrowIfNull(nameof(device));
                _cts = new CancellationTokenSource();
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(async () =>
            {
                try
                {
                    // ConfigureAwait(true) resumes on the UI thread, because the controls are set
                    // right after the await.
                    var proxy = await DeviceHelper.GetDeviceProxyAsync(Device,
                        _cts.Token).ConfigureAwait(true);

                    // A null proxy and one reporting IsEmpty are treated the same way: the box is
                    // unchecked and the inputs are disabled.
                    if (proxy?.IsEmpty ?? true)
                    {
                        EnableCheckBox.IsChecked = false;

                        AddressTextBox.IsEnabled = false;
                        BypassListTextBox.IsEnabled = false;
                        BypassProxyOnLocalCheckBox.IsEnabled = false;

                        EnableCheckBox.Focus();
                        return;
                    }

                    EnableCheckBox.IsChecked = true;

                    AddressTextBox.Text = proxy.Address;
                    // The list is joined with ";" to match the split in the OK handler; for
                    // example, the entries a and b show as "a;b".
                    BypassListTextBox.Text = string.Join(";", proxy.BypassList);
                    BypassProxyOnLocalCheckBox.IsChecked = proxy.BypassProxyOnLocal;

                    AddressTextBox.Focus();
                } catch (TaskCanceledException)
                {
                } catch (IoTDeviceUnauthorizedException)
                {
                    // A credentials or authorization failure shows an error and closes the dialog
                    // with a false result.
                    MessageBoxHelper.ShowError(this,
                        ResourcesHelper.GetValue("_General_TheObdenixBoxCredentialsAreNotValidOrYouAreNotAuthorizedTo"));
                    DialogResult = false;
                }
            });
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            this.TryRun(() =>
            {
                _cts.Cancel();
            });
        }

        /// <summary>
        /// Reads the current check state instead of assuming the box was just unchecked, so it sets
        /// the inputs' enabled state correctly for either state.
        /// </summary>
        private void OnEnableCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (EnableCheckBox.IsChecked.GetValueOrDefault())
                {
                    AddressTextBox.IsEnabled = true;
                    BypassListTextBox.IsEnabled = true;
                    BypassProxyOnLocalCheckBox.IsEnabled = true;

                    AddressTextBox.Focus();
                    return;
                }

                AddressTextBox.IsEnabled = false;
                BypassListTextBox.IsEnabled = false;
                BypassProxyOnLocalCheckBox.IsEnabled = false;

                EnableCheckBox.Focus();
            });
        }

        private async void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                // Stays null when the enable box is off, and that null is what SetDeviceProxyAsync
                // receives in the unset case.
                Core.Proxy proxy = null;

                if (EnableCheckBox.IsChecked.GetValueOrDefault())
                {
                    if (AddressTextBox.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, 
                            ResourcesHelper.GetValue("_General_TheProxyServerAddressIsNotDefined_"));
                        AddressTextBox.Focus();
                        return;
                    }

                    // RelativeOrAbsolute accepts both full URIs and relative strings, so only text
                    // the Uri parser cannot read at all is rejected here.
                    if (!Uri.TryCreate(AddressTextBox.Text, UriKind.RelativeOrAbsolute,
                        out Uri _))
                    {
                        MessageBoxHelper.ShowError(this,
                            ResourcesHelper.GetValue("_General_TheProxyServerAddressIsNotValid_"));
                        AddressTextBox.Focus();
                        return;
                    }

                    // RemoveEmptyEntries drops blank pieces, so "a;;b;" becomes the two entries a
                    // and b.
                    proxy = new Core.Proxy(
                        AddressTextBox.Text,
                        BypassProxyOnLocalCheckBox.IsChecked.GetValueOrDefault(),
                        BypassListTextBox.Text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                }

                // The device call runs through TaskRunner with the token TaskRunner supplies.
                // ConfigureAwait(false) is used inside because that lambda touches no controls,
                // while the outer await returns to the UI thread for Handle.
                var taskRunner = await TaskRunner.RunAsync(this,
                    ResourcesHelper.GetValue("SetProxyDialog_TryingToChangeProxyServerSettings_"),
                    async (cancellationToken) =>
                    {
                        await DeviceHelper.SetDeviceProxyAsync(Device,
                            proxy, cancellationToken).ConfigureAwait(false);
                    }).ConfigureAwait(true);

                // DialogResult becomes true only through the callback passed to Handle; the three
                // flags are interpreted by TaskRunner.
                taskRunner.Handle(() =>
                    DialogResult = true,
                    true, true, true);
            });
        }

        /// <summary>
        /// Closes without calling the device, so its proxy stays as it was.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }
    }
}
