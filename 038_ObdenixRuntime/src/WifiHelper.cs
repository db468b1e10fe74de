/*
 * Wraps the Windows Wi-Fi API for the runtime: it picks one WLAN adapter, scans for networks,
 * connects by password, enterprise login or WPS push button, and disconnects. The adapter is
 * stored in one static field that every public method fills through GetWifiAdapterAsync before
 * using it, so callers need no setup call. The scan result is returned as a JSON string, and each
 * network's Connected flag comes from the active connection profiles, which are read on the WPF
 * application dispatcher.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;

namespace Obdenix.Runtime
{
    /// <summary>
    /// All state is the single cached adapter, shared by every caller of the class.
    /// </summary>
    public static class WifiHelper
    {
        private static WiFiAdapter _wifiAdapter;

        /// <summary>
        /// Invalid is value 0 and is what GetMethodFromString returns for any text it does not
        /// know.
        /// </summary>
        public enum WifiMethod
        {
            Invalid = 0,
            Default = 1,
            Enterprise = 2,
            WPS = 3,
        }
        
        public static WifiMethod GetMethodFromString(string method)
        {
            // Matching ignores case, so "WPS" and "wps" both give WifiMethod.WPS; a null argument
            // throws here.
            method = method.ToLower();
            switch (method)
            {
                case "default":
                    return WifiMethod.Default;
                case "enterprise":
                    return WifiMethod.Enterprise;
                case "wps":
                    return WifiMethod.WPS;
                default:
                    return WifiMethod.Invalid;
            }
        }

        /// <summary>
        /// The adapter is resolved only while the cached field is null; after the first success
        /// every later call reuses the same instance.
        /// </summary>
        public static async Task<WiFiAdapter> GetWifiAdapterAsync()
        {
            if (_wifiAdapter == null)
                await SetWifiAdapterAsync().ConfigureAwait(continueOnCapturedContext: false);
            
            return _wifiAdapter;
        }

        private static async Task SetWifiAdapterAsync()
        {
            var access = await WiFiAdapter.RequestAccessAsync();
            // Unspecified is accepted along with Allowed; any other status stops here before any
            // device is searched.
            if (!(access == WiFiAccessStatus.Allowed || access == WiFiAccessStatus.Unspecified))
            {
                throw new UnauthorizedAccessException();
            }
            
            var result = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
            switch (result.Count)
            {
                case 0:
                    throw new Exception("No WLAN interface found.");
                case 1:
                    _wifiAdapter = await WiFiAdapter.FromIdAsync(result[0].Id);
                    break;
                default:
                    // With several adapters, the first whose device name is not the machine name
                    // (ignoring case) is used; if every name matches, First throws.
                    _wifiAdapter = await WiFiAdapter.FromIdAsync(result.First(d => !d.Name.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase)).Id);
                    break;
            }
        }

        public static async Task<string> GetWifiNetworksAsync()
        {
            // Scanning first refreshes NetworkReport, which the loop below reads.
            _wifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);
            await _wifiAdapter.ScanAsync();
            
            JObject wifiJObject = new JObject();
            JArray wifiJArray = new JArray();
            foreach (var network in _wifiAdapter.NetworkReport.AvailableNetworks)
            {
                // Shape per network, e.g. {"SSID":"Lab","Signal":3,...,"Connected":true}; all of
                // them end up under one "AvailableNetworks" array.
                JObject o = new JObject
                {
                    { "SSID", network.Ssid.IsNullOrEmpty() ? "Hidden Network" : network.Ssid },
                    { "Signal", network.SignalBars },
                    { "Security", network.SecuritySettings.NetworkAuthenticationType.ToString() },
                    { "Encryption", network.SecuritySettings.NetworkEncryptionType.ToString() },
                    { "KHz", network.ChannelCenterFrequencyInKilohertz },
                    { "Connected", IsConnected(network) },

                };
                wifiJArray.Add(o);
            }
            wifiJObject.Add("AvailableNetworks", wifiJArray);
            
            return wifiJObject.ToString();
        }
        
        private static bool IsConnected(WiFiAvailableNetwork network)
        {
            if (network == null)
            {
                return false;
            }
            
            var connected = GetCurrentWifiNetwork();
            // The SSID is compared, case-sensitively, with the profile name of the active WLAN
            // connection, so a network counts as connected only when both are non-empty and equal.
            return !string.IsNullOrEmpty(network.Ssid) && !string.IsNullOrEmpty(connected) && network.Ssid == connected;
        }
        public static string GetCurrentWifiNetwork()
        {
            // Dispatcher.Invoke runs the lookup on the application's UI thread and blocks until it
            // returns, and it is called once for each scanned network.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var connectionProfiles = NetworkInformation.GetConnectionProfiles();
                if (connectionProfiles.Count < 1) { return null; }
                // Only WLAN profiles that have some connectivity count; the first of them gives
                // the name, and null means no such connection.
                var validProfiles =
                    connectionProfiles.Where(profile =>
                        profile.IsWlanConnectionProfile &&
                        profile.GetNetworkConnectivityLevel() != NetworkConnectivityLevel.None);

                var connectionProfiles1 = validProfiles as ConnectionProfile[] ?? validProfiles.ToArray();
                
                return !connectionProfiles1.Any() ? null : connectionProfiles1.First().ProfileName;
            });
        }

        public static async Task<WiFiConnectionStatus> DefaultConnectAsync(WiFiAvailableNetwork network, string password, string ssid, bool isHidden)
        {
            _wifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);

            var passwordCredential = new PasswordCredential()
            {
                Password = password
            };
            
            WiFiConnectionResult result;
            // For a hidden network the SSID must be passed explicitly, so the overload that takes
            // it is chosen.
            if (isHidden)
                result = await _wifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, passwordCredential, ssid);
            else
                result = await _wifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, passwordCredential);
            
            // Failures are reported through the returned status, not as an exception.
            return result.ConnectionStatus;
        }
        
        public static async Task<WiFiConnectionStatus> ConnectEnterpriseAsync(WiFiAvailableNetwork network, string domain, string user, string password, string ssid, bool isHidden)
        {
             _wifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(continueOnCapturedContext: false);
            
            var passwordCredential = new PasswordCredential()
            {
                UserName = user,
                Password = password
            };
            // The domain goes into the credential's Resource only when it passes the
            // IsNotNullOrEmpty check; otherwise only user and password are sent.
            if (domain.IsNotNullOrEmpty())
            {
                passwordCredential.Resource = domain;
            }

            WiFiConnectionResult result;
                               
            if(isHidden)
                result = await _wifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, passwordCredential,ssid);
            else
                result = await _wifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, passwordCredential);

            return result.ConnectionStatus;
        }
        
        /// <summary>
        /// Unlike the other connect methods, this one returns no connection status.
        /// </summary>
        public static async Task WpsConnectAsync(WiFiAvailableNetwork network)
        {
            _wifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);
            // No credential and an empty SSID are passed; the connect call is awaited, so errors
            // reach the caller.
            await _wifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, null, string.Empty, WiFiConnectionMethod.WpsPushButton);
        }

        /// <summary>
        /// Getting the adapter can itself throw when access is denied or no WLAN interface exists.
        /// </summary>
        public static async Task Disconnect()
        {
            _wifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);
            _wifiAdapter?.Disconnect();
        }
    }
}
