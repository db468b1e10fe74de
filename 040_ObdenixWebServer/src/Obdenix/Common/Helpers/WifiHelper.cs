/*
 * Finds one Wi-Fi adapter on first use and caches it in a static field that every method shares.
 * The adapter is then used to scan nearby networks into a JSON string, to connect by password, by
 * enterprise user and domain, or by WPS push button, and to disconnect. The connect, scan and
 * disconnect methods call GetWifiAdapterAsync first so the cache is filled before they use it.
 * Disconnecting reads the connected profile name, drops the link, then deletes that saved profile
 * by running netsh as a child process.
 */
using System;

namespace Obdenix.Common.Helpers
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.Devices.Enumeration;
    using Windows.Devices.WiFi;
    using Windows.Networking.Connectivity;
    using Windows.Security.Credentials;
    using Common.Logging;
    using Newtonsoft.Json.Linq;

    public static class WifiHelper
    {
        /// <summary>
        /// Stays null until a lookup succeeds, so every call retries the lookup while no adapter
        /// has been found.
        /// </summary>
        private static WiFiAdapter _sWifiAdapter;

        public static async Task<WiFiAdapter> GetWifiAdapterAsync()
        {
            // With no WLAN interface, or after a logged failure, this stays null and the lookup
            // runs again on the next call.
            if (_sWifiAdapter == null)
            {
                await SetWifiAdapterAsync().ConfigureAwait(false);
            }

            return _sWifiAdapter;
        }

        private static async Task SetWifiAdapterAsync()
        {
            try
            {
                var access = await WiFiAdapter.RequestAccessAsync();
                // Unspecified is accepted as well as Allowed; any other status throws, the catch
                // below logs it, and the cache stays null.
                if (access != WiFiAccessStatus.Allowed && access != WiFiAccessStatus.Unspecified)
                {
                    {
                        throw new UnauthorizedAccessException();
                    }
                }

                var result = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
                var count = result.Count;

                switch (count)
                {
                    case 0:
                        Log.Verbose("No WLAN interface found.");
                        break;
                    case 1:
                        _sWifiAdapter = await WiFiAdapter.FromIdAsync(result[0].Id);
                        break;
                    // With two or more adapters, the first one whose device name differs from the
                    // machine name, ignoring case, is taken. If every name matches, First throws
                    // and the catch logs it.
                    default:
                        _sWifiAdapter = await WiFiAdapter.FromIdAsync(result
                            .First(d => !d.Name.Equals(Environment.MachineName,
                                StringComparison.InvariantCultureIgnoreCase)).Id);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers only ever see a null adapter.
                Log.Error(ex.ToString());
            }
        }


        public static async Task<string> GetWifiNetworksAsync()
        {
            // The returned value is ignored because the field is read directly below.
            await GetWifiAdapterAsync().ConfigureAwait(false);
            var json = new JObject();
            var array = new JArray();
            // Without an adapter the result is still valid JSON: {"AvailableNetworks":[]}.
            if (_sWifiAdapter != null)
            {
                // The scan refreshes NetworkReport, which is read on the next line.
                await _sWifiAdapter.ScanAsync();

                foreach (var network in _sWifiAdapter.NetworkReport.AvailableNetworks)
                {
                    // An empty SSID is reported as "Hidden Network". KHz is the channel centre
                    // frequency, for example 2412000 for a 2.412 GHz channel.
                    var jObject = new JObject
                {
                    { "SSID", string.IsNullOrEmpty(network.Ssid) ? "Hidden Network" : network.Ssid },
                    { "Signal", network.SignalBars },
                    { "Security", network.SecuritySettings.NetworkAuthenticationType.ToString() },
                    { "Encryption", network.SecuritySettings.NetworkEncryptionType.ToString() },
                    { "KHz", network.ChannelCenterFrequencyInKilohertz },
                    { "Connected", IsConnected(network) },
                };
                    array.Add(jObject);
                }
            }

            json.Add("AvailableNetworks", array);

            return json.ToString();
        }

        /// <summary>
        /// Matches the scanned SSID against the current WLAN profile name, case-sensitively. An
        /// entry with an empty SSID never counts as connected. Each call queries the connection
        /// profiles again.
        /// </summary>
        private static bool IsConnected(WiFiAvailableNetwork network)
        {
            if (network == null)
            {
                return false;
            }

            var networkProfileName = GetCurrentWifiNetwork();
            return (!string.IsNullOrEmpty(network.Ssid)
                    && !string.IsNullOrEmpty(networkProfileName)
                    && network.Ssid.Equals(networkProfileName));
        }


        /// <summary>
        /// http://msdn.microsoft.com/library/windows/apps/windows.networking.connectivity.networkconnectivitylevel%28v=VS.85%29.aspx
        /// </summary>
        public static string GetCurrentWifiNetwork()
        {
            // Returns the name of the first WLAN profile whose connectivity level is not None, or
            // null when there is none. IsConnected treats this name as the SSID.
            var profiles = NetworkInformation.GetConnectionProfiles();

            if (profiles.Count < 1)
            {
                return null;
            }

            var connections = profiles.Where(profile =>
                profile.IsWlanConnectionProfile && profile.GetNetworkConnectivityLevel() !=
                NetworkConnectivityLevel.None).ToArray();

            if (!connections.Any())
            {
                return null;
            }

            var profile = connections.First();
            return profile.ProfileName;
        }

        public static async Task<WiFiConnectionStatus> DefaultConnectAsync(WiFiAvailableNetwork network, string password, string ssid, bool isHidden)
        {
            _sWifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);

            var credential = new PasswordCredential { Password = password };

            WiFiConnectionResult result;
            // For a hidden network the SSID is passed explicitly, since its scan entry may carry
            // no name.
            if (isHidden)
                result = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, credential, ssid);
            else
                result = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, credential);

            return result.ConnectionStatus;
        }

        public static async Task<WiFiConnectionStatus> ConnectEnterpriseAsync(WiFiAvailableNetwork network, string domain, string user, string password, string ssid, bool isHidden)
        {
            _sWifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);

            var credential = new PasswordCredential
            {
                UserName = user,
                Password = password
            };
            // The domain is placed in Resource only when one is given; otherwise Resource is left
            // unset.
            if (domain.IsNotNullOrEmpty())
                credential.Resource = domain;

            WiFiConnectionResult result;
            if (isHidden)
                result = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, credential, ssid);
            else
                result = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, credential);

            return result.ConnectionStatus;
        }

        public static async Task<WiFiConnectionStatus> WpsConnectAsync(WiFiAvailableNetwork network)
        {
            _sWifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);

            // WPS push button takes no credential, so null and an empty SSID are passed.
            var result = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Automatic, null, string.Empty, WiFiConnectionMethod.WpsPushButton);

            return result.ConnectionStatus;
        }

        public static async Task DisconnectAsync()
        {
            try
            {
                _sWifiAdapter = await GetWifiAdapterAsync().ConfigureAwait(false);
                // The profile name is read before Disconnect, while a connected profile still
                // exists to read it from.
                var profileName = (await _sWifiAdapter.NetworkAdapter.GetConnectedProfileAsync()).ProfileName;

                _sWifiAdapter?.Disconnect();
                // Removes the saved profile that was created with automatic reconnection when the
                // network was joined.
                DeleteWiFiProfile(profileName);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        public static void DeleteWiFiProfile(string profileName)
        {
            if (profileName.IsNullOrEmpty())
            {
                Log.Error("No profile name for removing Wifi profile");
                return;
            }

            // The name is wrapped in quotes in the netsh arguments, so a quote inside it would end
            // the value early; such names are rejected.
            if (profileName.Contains('"'))
            {
                Log.Error("Invalid profile name for removing Wifi profile");
                return;
            }
            
            var processInfo = new ProcessStartInfo("netsh", "wlan delete profile name=\"" + profileName + "\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var process = new Process
            {
                StartInfo = processInfo
            };
            process.Start();

            // Standard output and standard error are each read to the end before WaitForExit.
            var output = process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();


            // Exit code 0 logs netsh's output as info; any other code logs its error stream.
            if (process.ExitCode == 0)
            {
                Log.Info("Profile removed successfully.");
                Log.Info(output);
            }
            else
            {
                Log.Error("Error removing profile:");
                Log.Error(error);
            }
        }
    }
}
