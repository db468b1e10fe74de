/*
 * Runs a health check of one device and shows every result as a state plus a text on a view model
 * bound to this tab. LoadData first marks the checks as loading and fills the version and hub
 * states from local data. It then asks DeviceHelper whether the device is reachable, and if not it
 * marks the checks as not checkable and stops. Otherwise it fetches the device's health report,
 * runs the cloud check, the display query and four TCP port probes together, and folds the results
 * into one overall box state. All async work shares the _cts token source, which is replaced on
 * each load and cancelled when the tab unloads or the device stops.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obdenix.Common.Core;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;
using Obdenix.Common.Win32.Structs;
using Obdenix.Designer.AzureServiceBus;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.Views.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews;

public partial class DeviceHealthyCheckTabView
{
    /// <summary>
    /// Token source shared by every check of the current load; LoadData cancels the previous one
    /// before replacing it, so awaited calls of an older run that honour the token end early
    /// instead of writing stale results.
    /// </summary>
    private CancellationTokenSource _cts;
    /// <summary>
    /// Localized texts are read once here and reused by all checks, so the resource lookup is not
    /// repeated per property.
    /// </summary>
    private readonly string _cantCheckText;
    private readonly string _notAvailableText;
    private readonly string _notConnectedText;
    private readonly string _connectedText;
    private readonly string _runningText;
    private readonly string _notRunningText;

    /// <summary>
    /// Reports false, as the tab only displays check results and holds nothing to save.
    /// </summary>
    public override bool IsSavableTab => false;
    internal DeviceHealthyCheckTabViewModel ViewModel { get; }
    /// <summary>
    /// Starts true so that OnDeviceStateChanged(true) reloads only after an earlier
    /// OnDeviceStateChanged(false) has set it false.
    /// </summary>
    bool _isLoaded = true;
    internal DeviceHealthyCheckTabView()
    {
        this.InitializeComponent();
        // Unloading cancels the shared token, stopping probes that would otherwise keep running
        // for a tab no longer shown.
        this.Unloaded += this.TabView_Unloaded;
        this.ViewModel = new DeviceHealthyCheckTabViewModel();
        // XAML bindings read the view model, so every state and text written below appears in the
        // UI through property bindings.
        this.DataContext = this.ViewModel;

        _cantCheckText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Can_tCheck_");
        _notAvailableText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotAvailable");
        _notConnectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotConnected");
        _connectedText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected");
        _runningText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Running");
        _notRunningText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotRunning");
    }

    public override async Task LoadDataAsync()
    {
        // Nothing follows the await, so the continuation does not need the UI context.
        await LoadData().ConfigureAwait(false);
    }

    private async Task LoadData()
    {
        // Cancel before replacing: the earlier run's handlers test the token, and cancelling lets
        // them stop before they overwrite the results of this run.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        // SetState covers only the per-check states; box and hub states are set separately because
        // SetState does not include them.
        SetState(DeviceHealthState.Loading);
        ViewModel.BoxState = DeviceHealthState.Loading;
        ViewModel.ObdenixHubState = DeviceHealthState.Loading;

        ViewModel.VersionDesignerStateText = CurrentVersion.Version.ToString();
        ViewModel.VersionRuntimeStateText = Device.RuntimeVersion;
        //Loading Obdenix Hub Information
        var userHubServerInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;

        // The hub state comes only from the configured values, with no network call: a missing
        // info object, key or URL gives Failed with a "not set" text.
        if (userHubServerInfo == null || string.IsNullOrWhiteSpace(userHubServerInfo.UserGroupKey) || string.IsNullOrWhiteSpace(userHubServerInfo.HubUrl))
        {
            ViewModel.ObdenixHubState = DeviceHealthState.Failed;
            ViewModel.ObdenixHubStateText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_NotSet");
        }
        else if (userHubServerInfo.MQTTServer.IsNullOrEmpty() && userHubServerInfo.UserGroupKey.IsNotNullOrWhiteSpace() && userHubServerInfo.HubUrl.IsNotNullOrWhiteSpace())
        {
            ViewModel.ObdenixHubState = DeviceHealthState.Info;
            ViewModel.ObdenixHubStateText = ResourcesHelper.GetValue("EditObdenixHubInfoDialog_MQTTServerDisabled");
        }
        else if (userHubServerInfo.MQTTServer.IsNotNullOrWhiteSpace())
        {
            ViewModel.ObdenixHubState = DeviceHealthState.Running;
            ViewModel.ObdenixHubStateText = _connectedText;
        }

        // If the runtime version does not parse, both version states keep whatever value they had
        // before.
        if (ProductVersion.TryParse(Device.RuntimeVersion, out var version))
        {
            // Check if the runtime version is greater than the Designer version and got Info status else if the runtime
            // version is less than the Designer version and got Running status
            if (CurrentVersion.Version.RuntimeGreaterThan(version))
            {
                ViewModel.VersionRuntimeState = DeviceHealthState.Info;
                ViewModel.VersionDesignerState = DeviceHealthState.Running;
            }
            else if (CurrentVersion.Version.RuntimeSmallerThan(version))
            {
                ViewModel.VersionRuntimeState = DeviceHealthState.Running;
                ViewModel.VersionDesignerState = DeviceHealthState.Info;
            }
            else
            {
                ViewModel.VersionRuntimeState = DeviceHealthState.Running;
                ViewModel.VersionDesignerState = DeviceHealthState.Running;
            }
        }

        // Check device availability
        bool available = await DeviceHelper.GetDeviceAvailabilityAsync(Device, userHubServerInfo);

        // An unreachable device ends the load here: all per-check states become CanNotCheck, and
        // the cloud text is Disconnected when the device has a CloudId and Disabled when it has
        // none.
        if (!available)
        {
            ViewModel.BoxState = DeviceHealthState.Failed;
            ViewModel.BoxStateText = _notAvailableText;
            SetState(DeviceHealthState.CanNotCheck);
            SetStateText(_cantCheckText);
            ViewModel.CloudConnectionState = DeviceHealthState.Failed;
            ViewModel.CloudConnectionStateText = !string.IsNullOrEmpty(Device.CloudId) ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disconnected") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disabled");
            return;
        }


        try
        {
            // Awaited before the parallel checks because its ManagementServiceState decides how
            // often the secure ports are retried.
            await GetDeviceHealthInfoAsync();

            // retryCount 2 gives up to three connection attempts with 100 ms pauses between them;
            // 0 gives a single attempt.
            int webServerAttempts = ViewModel.ManagementServiceState == DeviceHealthState.Running ? 2 : 0;

            // The cloud check, display query and port probes run concurrently; each writes only
            // its own view-model properties, through its callback, so they share no fields. Any
            // exception surfaces to the catch below.
            await Task.WhenAll(
                GetDeviceCloudConnectionInfoAsync(userHubServerInfo),
                LoadDisplayInformationAsync(),
                // Checking ports
                CheckPortAsync(40404, (result, failReason) =>
                {
                    ViewModel.Port40404State = result;
                    ViewModel.Port40404StateText = GetPortStateText(result);
                    ViewModel.Port40404FailReason = failReason;
                }),
                CheckPortAsync(40405, (result, failReason) =>
                {
                    ViewModel.Port40405State = result;
                    ViewModel.Port40405StateText = GetPortStateText(result);
                    ViewModel.Port40405FailReason = failReason;
                }),
                CheckPortAsync(40408, (result, failReason) =>
                {
                    ViewModel.Port40408State = result;
                    ViewModel.Port40408StateText = GetPortStateText(result);
                    ViewModel.Port40408FailReason = failReason;
                }, isSecure: true, retryCount: webServerAttempts),
                CheckPortAsync(40409, (result, failReason) =>
                {
                    ViewModel.Port40409State = result;
                    ViewModel.Port40409StateText = GetPortStateText(result);
                    ViewModel.Port40409FailReason = failReason;
                }, isSecure: true, retryCount: webServerAttempts)
            );
        }
        catch
        {
            // Failures are dropped when the load was cancelled or the device is gone; otherwise
            // they propagate, and the box summary below is skipped.
            if (_cts.IsCancellationRequested || Device == null)
                return;
            throw;
        }

        // Runtime, management service, web server and ports 40404 and 40405 must all be Running
        // before the box can count as up; ports 40408 and 40409, cloud and resolution do not enter
        // this summary.
        if (
            ViewModel.RuntimeState == DeviceHealthState.Running &&
            ViewModel.ManagementServiceState == DeviceHealthState.Running &&
            ViewModel.WebServerState == DeviceHealthState.Running &&
            ViewModel.Port40404State == DeviceHealthState.Running &&
            ViewModel.Port40405State == DeviceHealthState.Running
        )
            if (
                ViewModel.TimeServerState != DeviceHealthState.Running ||
                ViewModel.Port40405CertificateState != DeviceHealthState.Running ||
                !version.RuntimeEquals(CurrentVersion.Version)
            )
            {
                ViewModel.BoxState = DeviceHealthState.Info;
                ViewModel.BoxStateText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_ProblemOccured");
            }
            else
            {
                ViewModel.BoxState = DeviceHealthState.Running;
                ViewModel.BoxStateText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_UpAndRunning");
            }
        else if (ViewModel.WebServerState != DeviceHealthState.Loading)
        {
            ViewModel.BoxState = DeviceHealthState.Failed;
            ViewModel.BoxStateText = _notAvailableText;
        }


    }

    /// <summary>
    /// One request returns all system and network flags; this method maps them to the states and
    /// texts, and it is also reused after the time-server dialog.
    /// </summary>
    private async Task GetDeviceHealthInfoAsync()
    {

        // Without a device, every state stays at the value set before the call.
        if (Device == null) return;

        DeviceHelper.DeviceHealthInfoResponse resp;
        try
        {
            resp = await DeviceHelper.GetDeviceHealthInfoAsync(Device, _cts.Token).ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            // A cancelled request leaves the states untouched, so they stay at Loading.
            return;
        }
        catch
        {
            // Any other failure is shown as the web server not running, and every value that the
            // report would have supplied becomes CanNotCheck.
            ViewModel.WebServerState = DeviceHealthState.Failed;
            ViewModel.RuntimeState = ViewModel.ManagementServiceState =
                ViewModel.TimeServerState = ViewModel.LanConnectionState = ViewModel.InternetConnectionState =
                ViewModel.WifiConnectionState = ViewModel.Port40405CertificateState = DeviceHealthState.CanNotCheck;

            ViewModel.WebServerStateText = _notRunningText;
            ViewModel.RuntimeStateText = ViewModel.ManagementServiceStateText =
                ViewModel.TimeServerStateText = ViewModel.LanConnectionStateText = ViewModel.InternetConnectionStateText =
                ViewModel.WifiConnectionStateText = ViewModel.Port40405CertificateStateText = _cantCheckText;
            return;
        }

        ViewModel.RuntimeState = resp.RuntimeRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.ManagementServiceState = resp.ManagementRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.WebServerState = resp.WebServerRunning ? DeviceHealthState.Running : DeviceHealthState.Failed;
        // The time server counts as running only when the report names one; no time value is
        // checked.
        ViewModel.TimeServerState = resp.TimeServerName.IsNotNullOrWhiteSpace() ? DeviceHealthState.Running : DeviceHealthState.Failed;

        // Reformats the device's "yyyy-MM-dd HH:mm:ss" text to day-first without seconds; the "/"
        // in the output format is replaced by the current culture's date separator. Text that does
        // not match is shown unchanged.
        if (
            DateTime.TryParseExact
            (resp.TimeServerLocalTime, "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None,
                out var timeServerLocalTime))
        {
            resp.TimeServerLocalTime = timeServerLocalTime.ToString("dd/MM/yyyy HH:mm");
        }

        // Shown in parentheses; a blank value becomes null, and the export strips the parentheses
        // again.
        ViewModel.TimeServerLocalTime =
            resp.TimeServerLocalTime.IsNullOrWhiteSpace() ? null : "(" + resp.TimeServerLocalTime + ")";

        ViewModel.LanConnectionState = resp.LanConnected.IsNotNullOrWhiteSpace() ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.InternetConnectionState = resp.InternetConnected ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.WifiConnectionState = resp.WifiConnectionName.IsNotNullOrWhiteSpace() ? DeviceHealthState.Running : DeviceHealthState.Failed;
        ViewModel.Port40405CertificateState = resp.CertificateValid ? DeviceHealthState.Running : DeviceHealthState.Failed;

        ViewModel.RuntimeStateText = resp.RuntimeRunning ? _runningText : _notRunningText;
        ViewModel.ManagementServiceStateText = resp.ManagementRunning ? _runningText : _notRunningText;
        ViewModel.WebServerStateText = resp.WebServerRunning ? _runningText : _notRunningText;
        ViewModel.TimeServerStateText = resp.TimeServerName.IsNotNullOrWhiteSpace() ? resp.TimeServerName : _notAvailableText;
        ViewModel.LanConnectionStateText = resp.LanConnected.IsNotNullOrWhiteSpace() ? resp.LanConnected : _notConnectedText;
        ViewModel.InternetConnectionStateText = resp.InternetConnected ? _connectedText : _notConnectedText;
        ViewModel.WifiConnectionStateText = resp.WifiConnectionName.IsNotNullOrWhiteSpace() ? resp.WifiConnectionName : _notConnectedText;
        // The valid case uses the fixed text "OK", while the failure text is localized.
        ViewModel.Port40405CertificateStateText = resp.CertificateValid ? "OK" : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_BadCertificate");

        // Runs on the UI thread, since after ConfigureAwait(false) this code may be on a pool
        // thread; re-querying lets command buttons refresh their enabled state from the new
        // values.
        Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
    }

    /// <summary>
    /// Fills only the cloud connection state and text. Other failures set Failed and are rethrown
    /// for LoadData to handle.
    /// </summary>
    private async Task GetDeviceCloudConnectionInfoAsync(ObdenixHubInfo hubInfo)
    {

        if (Device == null) return;

        try
        {
            bool available;

            try
            {
                // The state is Loading only while this method's own check is in flight, so a
                // second call returns at once instead of starting a parallel check.
                if (ViewModel.CloudConnectionState == DeviceHealthState.Loading)
                    return;
                ViewModel.CloudConnectionState = DeviceHealthState.Loading;

                // Azure Service Bus devices count as available without a probe; other connection
                // types probe the message broker with the device's credentials.
                if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
                {
                    available = true;
                }
                else
                {
                    available = await MessageBrokerService.CheckConnectionAsync(Device, Device.Username, Device.Password, hubInfo, _cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation is shown as CanNotCheck rather than as a failure.
                ViewModel.CloudConnectionState = DeviceHealthState.CanNotCheck;
                ViewModel.CloudConnectionStateText = _cantCheckText;
                return;
            }
            catch
            {
                available = false;
            }

            if (!available)
            {
                // A running or response-awaited device without a CloudId has no cloud link
                // configured, so it is shown as CanNotCheck/Disabled; any other unavailable device
                // is Failed/Disconnected.
                ViewModel.CloudConnectionState = (Device?.State == ObdenixDeviceStates.Running || Device?.State == ObdenixDeviceStates.ResponseAwaited) && string.IsNullOrEmpty(Device?.CloudId)
                    ? DeviceHealthState.CanNotCheck
                    : DeviceHealthState.Failed;

                ViewModel.CloudConnectionStateText = ViewModel.CloudConnectionState == DeviceHealthState.CanNotCheck ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disabled") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Disconnected");
            }
            else
            {
                ViewModel.CloudConnectionState = DeviceHealthState.Running;
                // A live check reads Connected for Azure Service Bus and Available for the broker
                // probe.
                ViewModel.CloudConnectionStateText = Device?.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Connected") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_Available");
            }

            Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
        }
        catch
        {
            ViewModel.CloudConnectionState = DeviceHealthState.Failed;
            throw;
        }
    }

    /// <summary>
    /// Reads the device's screen mode and sets the resolution text, plus a warning when a device
    /// that runs on the box uses more than Full HD.
    /// </summary>
    private async Task LoadDisplayInformationAsync()
    {
        if (Device == null) return;
        try
        {
            // ConfigureAwait(true) resumes on the captured context before the view model is
            // written.
            Devmode mode = await DeviceHelper.GetScreenResolutionAsync(Device, _cts.Token).ConfigureAwait(true);
            ViewModel.ResolutionText = $"{mode.dmPelsWidth}x{mode.dmPelsHeight}";
            // RunOnBox is a string; the warning applies only when it parses as true and the mode
            // exceeds Full HD.
            if (bool.TryParse(Device.RunOnBox, out bool runOnbox) && runOnbox && DisplayHelper.IsResolutionLargerThanFullHD(mode.dmPelsWidth, mode.dmPelsHeight))
            {
                ViewModel.ResolutionState = DeviceHealthState.Info;
                // The third and fourth format arguments give Full HD in the same orientation:
                // 3840x2160 passes 3840, 2160, 1920, 1080, while 2160x3840 passes 2160, 3840,
                // 1080, 1920.
                bool isPortrait = mode.dmPelsHeight > mode.dmPelsWidth;
                uint height = (uint)(isPortrait ? 1080 : 1920);
                uint width = (uint)(isPortrait ? 1920 : 1080);
                ViewModel.ResolutionWarningText = ResourcesHelper.GetValue("DeviceHealthyCheckTabView_ResolutionWarning_0_1_2_3",
                    mode.dmPelsWidth, mode.dmPelsHeight, height, width);
            }
            else
            {
                ViewModel.ResolutionState = DeviceHealthState.Running;
                ViewModel.ResolutionWarningText = null;
            }
        }
        catch
        {
            // On any failure the resolution is shown as Failed with an empty text.
            ViewModel.ResolutionState = DeviceHealthState.Failed;
            ViewModel.ResolutionText = "";
        }
    }

    private string GetPortStateText(DeviceHealthState result)
    {
        // Azure Service Bus devices always get the fixed, unlocalized "Cloud connected" text,
        // whatever the result.
        if (Device?.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
            return "Cloud connected";

        return result == DeviceHealthState.Running ? ResourcesHelper.GetValue("DeviceHealthyCheckTabView_ConnectionEstablished") : ResourcesHelper.GetValue("DeviceHealthyCheckTabView_ConnectionFailed");
    }

    /// <summary>
    /// Sets the per-check states only; box, hub, cloud and version states are set separately by
    /// LoadData.
    /// </summary>
    private void SetState(DeviceHealthState healthState)
    {
        ViewModel.RuntimeState =
        ViewModel.ManagementServiceState =
        ViewModel.WebServerState =
        ViewModel.TimeServerState =
        ViewModel.Port40404State =
        ViewModel.Port40405State =
        ViewModel.Port40408State =
        ViewModel.Port40409State =
        ViewModel.Port40405CertificateState =
        ViewModel.InternetConnectionState =
        ViewModel.LanConnectionState =
        ViewModel.WifiConnectionState =
        ViewModel.ResolutionState = healthState;
    }

    /// <summary>
    /// Same set of checks as SetState, except that resolution has no state text of its own, so
    /// ResolutionText takes the value.
    /// </summary>
    private void SetStateText(string stateText)
    {
        ViewModel.RuntimeStateText =
        ViewModel.ManagementServiceStateText =
        ViewModel.WebServerStateText =
        ViewModel.TimeServerStateText =
        ViewModel.Port40404StateText =
        ViewModel.Port40405StateText =
        ViewModel.Port40408StateText =
        ViewModel.Port40409StateText =
        ViewModel.Port40405CertificateStateText =
        ViewModel.InternetConnectionStateText =
        ViewModel.LanConnectionStateText =
        ViewModel.WifiConnectionStateText =
        ViewModel.ResolutionText =
        stateText;
    }

    /// <summary>
    /// Passed as the remote-certificate callback of the SslStream in CheckPortAsync, so the
    /// handshake completes whatever the SslPolicyErrors are.
    /// </summary>
    public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        //Ignore any certificate check, only reachability of the port is tested.
        return true;
    }

    /// <summary>
    /// Reports through action at most once: Running on success, or Failed with a reason after the
    /// last attempt. It does not report at all when there is no device or the load is cancelled.
    /// </summary>
    public async Task CheckPortAsync(int portNumber, Action<DeviceHealthState, string> action, bool isSecure = false, int retryCount = 0)
    {
        if (Device == null) return;

        // Ports are not probed for Azure Service Bus devices and are reported Running directly.
        if (Device.MainConnectionType == ObdenixDeviceConnectionTypes.AzureServiceBus)
        {
            action(DeviceHealthState.Running, null);
            return;
        }

        int attempts = 0;
        // Runs retryCount + 1 attempts, from attempts = 0 up to retryCount.
        while (attempts <= retryCount)
        {
            TcpClient tcpClient = null;
            try
            {
                _cts.Token.ThrowIfCancellationRequested();

                // A user setting chooses between the device's name and its address as the target.
                string target = SettingsHelper.ReadUseHostnames() ? Device.Name : Device.Address;

                Task connectTask;
                // A literal IP gets a client of its own address family, so IPv6 addresses connect;
                // other text is resolved as a host name.
                if (IPAddress.TryParse(target, out var ipAddress))
                {
                    tcpClient = new TcpClient(ipAddress.AddressFamily);
                    connectTask = tcpClient.ConnectAsync(ipAddress, portNumber);
                }
                else
                {
                    tcpClient = new TcpClient();
                    connectTask = tcpClient.ConnectAsync(target, portNumber);
                }

                // Task.Delay(-1, token) ends only on cancellation, so this waits for either the
                // connect or a cancel; no extra timeout is added beyond the socket's own.
                await Task.WhenAny(connectTask, Task.Delay(-1, _cts.Token));
                _cts.Token.ThrowIfCancellationRequested();

                // Awaiting the finished task rethrows its connection error into the retry handling
                // below.
                await connectTask; // Rethrow exceptions

                if (isSecure)
                {
                    using (var sslStream = new SslStream(tcpClient.GetStream(), false, ValidateServerCertificate, null))
                    {
                        // The TLS handshake is done with an empty target host; the accept-all
                        // callback makes reaching the end of the handshake the test.
                        connectTask = sslStream.AuthenticateAsClientAsync("");
                        await Task.WhenAny(connectTask, Task.Delay(-1, _cts.Token));
                        _cts.Token.ThrowIfCancellationRequested();

                        await connectTask;
                    }
                }

                action(DeviceHealthState.Running, null);
                break; // Success
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns without calling action, so the port's state stays at
                // Loading.
                return;
            }
            catch (Exception ex)
            {
                attempts++;
                if (attempts > retryCount)
                {
                    // The failure reason includes the message, the stack trace and the inner
                    // message, and is stored for display.
                    string errorMsg = $"Exception: {ex.Message}\n{ex.StackTrace}\n" 
                                      + (ex.InnerException != null ? $"Caused by: {ex.InnerException.Message}" : "");
                    action(DeviceHealthState.Failed, errorMsg);
                    break;
                }
                else
                {
                    try
                    {
                        // Waits 100 ms before the next attempt; cancellation during the pause ends
                        // the loop without reporting.
                        await Task.Delay(TimeSpan.FromMilliseconds(100), _cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Each attempt closes its client, and the next one creates a new client.
                tcpClient?.Close();
                tcpClient?.Dispose();
                tcpClient = null;
            }
        }
    }

    public override void OnTabActivated()
    {
        // Creates a fresh source for the reactivated tab; the previous one is replaced without
        // being cancelled here.
        _cts = new CancellationTokenSource();
    }

    /// <summary>
    /// A stopped device cancels running checks and clears _isLoaded. A later start then reloads
    /// once, and repeated "running" calls do nothing while _isLoaded is true.
    /// </summary>
    public override async void OnDeviceStateChanged(bool isRunning)
    {
        if (!isRunning)
        {
            _isLoaded = false;
            _cts?.Cancel();
        }
        else if (!_isLoaded)
        {
            _cts = new CancellationTokenSource();
            _isLoaded = true;
            await LoadDataAsync().ConfigureAwait(false);
        }
    }

    private async void OnResetRuntimeClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The reset runs only after the user confirms; a cancelled request is ignored.
            if (MessageBoxHelper.Confirm(ParentWindow,
                    ResourcesHelper.GetValue(
                        "_General_DoYouReallyWantToResetTheBox_IMPORTANT_ThisWillResetAllRunti")))
                await DeviceHelper.ResetRuntimeAsync(Device, _cts.Token).ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            //ignore
        }
        catch (Exception ex)
        {
            // After ConfigureAwait(false) the handler may be off the UI thread, so the error box
            // is shown through the dispatcher.
            ParentWindow.TryRunWithDispatcher(() => { MessageBoxHelper.ShowError(ParentWindow, ex); });
        }
    }

    private async void OnSetTimeServerClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // When the time dialog returns true, only the health report is fetched again, not the
            // full check. Only RestClientException is caught here.
            if (new SetBoxTimeInformationDialog(Device, ViewModel.TimeServerStateText, string.Empty)
            {
                Owner = ParentWindow
            }.ShowDialog().GetValueOrDefault())
                await GetDeviceHealthInfoAsync();
        }
        catch (RestClientException ex)
        {
            ParentWindow.TryRunWithDispatcher(() => { MessageBoxHelper.ShowError(ParentWindow, ex); });
        }
    }

    private async void OnSetBoxDisplayResolutionClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // When the dialog returns true, only the display information is reloaded.
            if (new SetBoxDisplayResolutionDialog(Device, ViewModel.TimeServerStateText, string.Empty)
            {
                Owner = ParentWindow
            }.ShowDialog().GetValueOrDefault())
                await LoadDisplayInformationAsync();
        }
        catch (RestClientException ex)
        {
            ParentWindow.TryRunWithDispatcher(() => { MessageBoxHelper.ShowError(ParentWindow, ex); });
        }
    }

    private void TabView_Unloaded(object sender, RoutedEventArgs e)
    {
        // The cancel runs through the parent window's TryRun, and is skipped when there is no
        // parent window.
        ParentWindow?.TryRun(() => _cts?.Cancel());
    }

    private void OnWifiButtonClick(object sender, RoutedEventArgs e)
    {
        // Set WiFi tab
        this.GetParent<TabsView>().TabControl.SelectedIndex = 1;
    }

    private async void OnDownloadCertificateClick(object sender, RoutedEventArgs e)
    {
        // Read before the lambda runs, from the main window's view model.
        string tempPackageFolderPath = MainWindow.Current.ViewModel.TempPackageFolderPath;
        await ParentWindow.TryRunAsync(
            async () =>
            {
                var cert = await DeviceHelper.DownloadCertificateAsync(Device, _cts.Token).ConfigureAwait(false);
                // A null download shows an error and writes no file.
                if (cert == null)
                {
                    MessageBoxHelper.ShowError(ParentWindow,
                        ResourcesHelper.GetValue("DeviceHelper_CertificateCouldNotBeenLoaded"));
                    return;
                }

                // A random file name keeps separate downloads from overwriting each other in the
                // store folder under the temp package path.
                string filename = Guid.NewGuid() + ".crt";
                string certPath = X509CertificateHelper.GetCertificateStoreFolderName(
                    CertificateType.LocalMachine, StoreName.TrustedPeople, tempPackageFolderPath);
                string fullFileName = certPath + "\\" + filename;

                if (!Directory.Exists(certPath)) Directory.CreateDirectory(certPath);
                var certFile = File.Open(fullFileName, FileMode.Create);
                try
                {
                    certFile.Write(cert, 0, cert.Length);
                    // The file is closed before being opened so that the opening program can read
                    // it; the Dispose in finally also covers paths that throw before this point.
                    certFile.Close();
                    ProcessHelper.OpenPath(fullFileName);
                    // Waits one second so the program launched by OpenPath can read the file
                    // before it is deleted.
                    await Task.Delay(1000).ConfigureAwait(false);
                    File.Delete(fullFileName);
                }
                finally
                {
                    certFile?.Dispose();
                }
            });
    }

    private void OnObdenixHubButtonClick(object sender, RoutedEventArgs e)
    {
        // The dialog receives both the main window's hub info and the package's hub info.
        new EditObdenixHubInfoDialog(MainWindow.Current.ViewModel.ObdenixHubInfo, MainWindow.Current.ViewModel.Package.ObdenixHubInfo) { Owner = ParentWindow }.ShowDialog();
    }

    private void OnExportButtonClick(object sender, RoutedEventArgs e)
    {
        // Writes the displayed texts, not the states, as label,value lines grouped under section
        // headers.
        var csvDataBuilder = new StringBuilder();
        csvDataBuilder.AppendLine("System:");
        csvDataBuilder.AppendLine("Runtime," + ViewModel.RuntimeStateText);
        csvDataBuilder.AppendLine("Management Service," + ViewModel.ManagementServiceStateText);
        csvDataBuilder.AppendLine("Web Server," + ViewModel.WebServerStateText);
        csvDataBuilder.AppendLine("Time Server," + ViewModel.TimeServerStateText);
        // Removes the parentheses added for display; a null time gives an empty value.
        csvDataBuilder.AppendLine("Time Server Local Time," + (ViewModel.TimeServerLocalTime?.TrimStart('(').TrimEnd(')')));
        csvDataBuilder.AppendLine("Obdenix Hub," + ViewModel.ObdenixHubStateText);
        csvDataBuilder.AppendLine("Cloud Connection," + ViewModel.CloudConnectionStateText);
        csvDataBuilder.AppendLine("Ports:");
        csvDataBuilder.AppendLine("Port40404," + ViewModel.Port40404StateText);
        csvDataBuilder.AppendLine("Port40405," + ViewModel.Port40405StateText);
        csvDataBuilder.AppendLine("Port40408," + ViewModel.Port40408StateText);
        csvDataBuilder.AppendLine("Port40409," + ViewModel.Port40409StateText);
        csvDataBuilder.AppendLine("Port40405 Certificate," + ViewModel.Port40405CertificateStateText);
        csvDataBuilder.AppendLine("Network:");
        csvDataBuilder.AppendLine("Internet Connection," + ViewModel.InternetConnectionStateText);
        csvDataBuilder.AppendLine("Lan Connection," + ViewModel.LanConnectionStateText);
        csvDataBuilder.AppendLine("Wifi Connection," + ViewModel.WifiConnectionStateText);
        csvDataBuilder.AppendLine("Software Version:");
        csvDataBuilder.AppendLine("Version Designer," + ViewModel.VersionDesignerStateText);
        csvDataBuilder.AppendLine("Version Runtime/Box," + ViewModel.VersionRuntimeStateText);
        csvDataBuilder.AppendLine("Resolution," + ViewModel.ResolutionText);

        // Saved to the user's Downloads folder under the device name and a 12-hour timestamp with
        // AM/PM, formatted with the invariant culture.
        string file = KnownFoldersHelper.GetPath(KnownFolder.Downloads) + "\\" + Device.Name +
            "_Health State_" + DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss.ffff tt", CultureInfo.InvariantCulture) + ".csv";

        File.WriteAllText(file, csvDataBuilder.ToString(), Encoding.UTF8);

        // Explorer's /select argument opens the folder with the new file highlighted.
        string argument = "/select, \"" + file + "\"";
        System.Diagnostics.Process.Start("explorer.exe", argument);
    }
}
