/*
 * Shows device diagnostics and forwards maintenance commands to the current runtime page. A
 * dispatcher timer rewrites SystemTime once per second, but only while the panel is visible.
 * LoadDebugDataAsync collects the time server, web server, management service, network, license,
 * internet and per-process memory information, builds two texts from it and assigns them on the UI
 * thread. The button handlers each call one runtime page operation and do no other work.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;

namespace Obdenix.Runtime.Controls;

public partial class DebugPanel
{
    /// <summary>
    /// All three texts show "Loading..." until they are first assigned. SystemTime is first set on
    /// the first tick, one second after the panel becomes visible.
    /// </summary>
    public static readonly DependencyProperty DebugTextProperty = DependencyProperty.Register(nameof(DebugText), typeof(string), typeof(DebugPanel), new PropertyMetadata("Loading..."));
    public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register(nameof(StatusText), typeof(string), typeof(DebugPanel), new PropertyMetadata("Loading..."));
    public static readonly DependencyProperty SystemTimeProperty = DependencyProperty.Register(nameof(SystemTime), typeof(string), typeof(DebugPanel), new PropertyMetadata("Loading..."));

    private DispatcherTimer _updateTimeTimer;

    public string DebugText
    {
        get => (string)GetValue(DebugTextProperty);
        set => SetValue(DebugTextProperty, value);
    }

    public string StatusText
    {
        get => (string)GetValue(StatusTextProperty);
        set => SetValue(StatusTextProperty, value);
    }

    public string SystemTime
    {
        get => (string)GetValue(SystemTimeProperty);
        set => SetValue(SystemTimeProperty, value);
    }

    public DebugPanel()
    {
        InitializeComponent();
        _updateTimeTimer = new DispatcherTimer();
        _updateTimeTimer.Interval = TimeSpan.FromSeconds(1.0);
        _updateTimeTimer.Tick += (sender, e) =>
        {
            SystemTime = "System Time: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        };

        IsVisibleChanged += OnDebugPanelIsVisibleChanged;
    }

    /// <summary>
    /// The timer runs only while the panel is visible. Hiding it stops the clock updates, and
    /// showing it again resumes them.
    /// </summary>
    private void OnDebugPanelIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is bool visible && visible)
            _updateTimeTimer.Start();
        else
            _updateTimeTimer.Stop();
    }

    /// <summary>
    /// Every await uses ConfigureAwait(false), so the continuations can run off the UI thread. For
    /// that reason the dependency properties are only set inside the Dispatcher.Invoke at the end.
    /// </summary>
    public async void LoadDebugDataAsync()
    {
        var runtimePage = RuntimePage.Current;

        string timeServerName = null;

        var timeServerStatus = await runtimePage.ManagementServiceClient.CallGetTimeServerStatusAsync().ConfigureAwait(false);

        // An empty time server status ends the method early, and neither text is updated.
        if (timeServerStatus.IsNullOrEmpty())
            return;

        var jObject = JObject.Parse(timeServerStatus);
        // The server name is only read when State is true. Otherwise the status line reports
        // "Unavailable" without a name.
        var timeServerState = Convert.ToBoolean(jObject["State"]);
        if (timeServerState)
            timeServerName = jObject["Timeserver"].ToString();

        var webServerStatus = false;
        var certificateValid = false;

        var webserverHealthInfo = await GetWebServerHealthAsync().ConfigureAwait(false);
        // Any non-empty health body counts as a running web server. The certificate flag comes
        // from that same body and stays false when there is no body.
        if(!webserverHealthInfo.IsNullOrEmpty())
        {
            webServerStatus = true;
            var healthInfoJson = JObject.Parse(webserverHealthInfo);
            certificateValid = (bool)healthInfoJson["CertificateValid"];
        }

        var managementServerStatus = await runtimePage.ManagementServiceClient.CallGetManagementServerStatus().ConfigureAwait(false);

        // The package description is looked up under the configured default key.
        var obdenixDescription = runtimePage.RuntimeConfiguration.Obdenixs[runtimePage.RuntimeConfiguration.DefaultObdenix];

        var hostname = runtimePage.ViewerEngine?.HostName ?? string.Empty;
        Network.GetHostName();
        var ethernetIpAddress = Network.GetLanInfo();

        var wifiSsid = WifiHelper.GetCurrentWifiNetwork();
        var runtimeVersion = runtimePage.ManagementServer.Version.ToString();
        var packageTitle = obdenixDescription.Title;
        var wifiAddress = Network.GetWifiInfo();
        var internetConnection = await CheckForInternetConnectionAsync().ConfigureAwait(false);
        var license = GetLicenseDisplayName();

        var sb = new StringBuilder();
        sb.Append($"Hostname: {hostname}\n");
        sb.Append($"LAN IP: {ethernetIpAddress ?? "-"}\n");
        sb.Append($"WIFI SSID: {wifiSsid ?? "-"}\n");
        sb.Append($"WIFI IP: {wifiAddress ?? "-"}\n");
        sb.Append($"Runtime Version: {runtimeVersion}\n");
        sb.Append($"Package Title: {packageTitle}\n");
        sb.Append($"License: {license}\n");

        // The status text is kept separate from the general text; the process memory lines added
        // below are appended to the general text.
        var sdb = new StringBuilder();
        sdb.Append($"Runtime: {"Running"}\n");
        sdb.Append($"Management Service: {(managementServerStatus ? "Running" : "Not running")}\n");
        sdb.Append($"Web Server: {(webServerStatus ? "Running" : "Not running")}\n");
        sdb.Append($"Time Server: {(timeServerState ? "OK" : "Unavailable")} {(timeServerState ? "(" + timeServerName + ")" : "")}\n");
        sdb.Append($"Certificate: {(certificateValid ? "Valid" : "Invalid")}\n");
        sdb.Append($"Internet Connection: {(internetConnection ? "Connected" : "Disconnected")}");

        var processes = await runtimePage.ManagementServiceClient.CallGetPbProcessMemoryInfo();

        if (processes != null)
        {
            foreach (var child in processes.Children())
            {
                if (child is JProperty process)
                {
                    if (process.Value is JObject processObject)
                    {
                        // Both byte counts are divided by 1024 using integer division, so
                        // 52,430,000 bytes becomes 51201 KB. The second figure is printed in
                        // parentheses.
                        var workingSet = processObject.Value<long>("WorkingSet64") / 1024;
                        var privateWorkingSet = processObject.Value<long>("PrivateMemorySize64") / 1024;
                        sb.Append($"{process.Name}: {workingSet} KB, ({privateWorkingSet} KB)\n");
                    }
                }
            }
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            DebugText = sb.ToString();
            StatusText = sdb.ToString();
        });
    }

    /// <summary>
    /// Turns the License environment value into a display label. When that value is missing, the
    /// enum's default value is switched on instead. BadLicense, any value without a label, and any
    /// exception (which is logged) all produce "Bad License".
    /// </summary>
    private static string GetLicenseDisplayName()
    {
        try
        {
            var obdenixValues = EnvironmentService.GetObdenixValues();
            var licenseString = obdenixValues.ContainsKey("License") ? obdenixValues["License"] : null;

            var license = licenseString != null ? LicenseHelper.GetLicenseFromLicenseString(licenseString, out var expirationDate) : default;
            switch (license)
            {
                case License.Professional: return "Pro";
                case License.Enterprise: return "Enterprise";
                case License.Basic: return "Basic";
                case License.Community: return "Community";
                case License.Temporary: return "Temporary";
                case License.None: return "No license";
                case License.BadLicense:
                default: return "Bad License";
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex);
            return "Bad License";
        }
    }

    /// <summary>
    /// GetWebServerHealthAsync
    /// </summary>
    /// <returns>health information as json string or null in case of an error</returns>
    private async System.Threading.Tasks.Task<string> GetWebServerHealthAsync()
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost:40404/api/webserver/healthinfo");
            using var response = await HttpClientSingleton.Instance.SendAsync(request, System.Threading.CancellationToken.None).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
        catch { }

        return null;
    }

    /// <summary>
    /// True only when the request completes with a response. Any exception, including the
    /// WebException that GetResponseAsync raises for error statuses, gives false. The connection is
    /// not kept alive and the request timeout is 5000 ms.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> CheckForInternetConnectionAsync()
    {
        try
        {
            var myRequest = (HttpWebRequest)WebRequest.Create("https://updates.example/products/app/master/version");
            myRequest.KeepAlive = false;
            myRequest.Timeout = 5000;
            using var r = await myRequest.GetResponseAsync().ConfigureAwait(false);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void OnRestartButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.RestartDevice();
    }

    private void OnShutdownButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.ShutdownDevice();
    }

    private void OnResetButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.ResetDevice();
    }

    /// <summary>
    /// These async void handlers await the runtime page call, so any exception from that call
    /// surfaces on the dispatcher.
    /// </summary>
    private async void OnActivateDefaultVisualizationButtonClick(object sender, RoutedEventArgs e)
    {
        await RuntimePage.Current.ActivateDefaultVisualization();
    }

    private void OnPreviousScreenButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.PreviousScreen();
    }

    private void OnNextScreenButtonClick(object sender, RoutedEventArgs e)
    {
        RuntimePage.Current.NextScreen();
    }

    private async void OnChangeObdenixBoxUserButtonClick(object sender, RoutedEventArgs e)
    {
        await RuntimePage.Current.ChangeObdenixBoxUserAsync();
    }

    private async void OnChangeTimeserverButtonClick(object sender, RoutedEventArgs e)
    {
        await RuntimePage.Current.ChangeTimeserver();
    }

    private async void OnSwitchVisualizationButtonClick(object sender, RoutedEventArgs e)
    {
        await RuntimePage.Current.SwitchVisualization();
    }

    private async void OnCleanVisualizationDataButtonClick(object sender, RoutedEventArgs e)
    {
        await RuntimePage.Current.CleanVisualizationDataAsync();
    }
}
