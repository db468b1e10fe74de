/*
 * Wraps the Windows Wi-Fi API in a static class that finds one WiFiAdapter on first use and caches
 * it in a shared static field. Each public operation first awaits GetWifiAdapterAsync so that
 * field is filled before use. Scanning turns the adapter's network report into a JSON string. The
 * connect methods pass credentials to ConnectAsync with manual reconnection. Disconnecting also
 * deletes the saved profile by running netsh. The current network is read from the system's
 * connection profiles, not from the adapter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using Windows.Security.Credentials;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Common.Helpers
{
	public static class WifiHelper
	{
		/// <summary>
		/// Stays null if access is refused, no adapter is found or the lookup throws, so the next
		/// GetWifiAdapterAsync call tries again.
		/// </summary>
		private static WiFiAdapter _sWifiAdapter;

		public static async Task<WiFiAdapter> GetWifiAdapterAsync()
		{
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
				// Unspecified is accepted along with Allowed; any other status throws into the
				// catch below, which only logs and leaves the cached adapter null.
				if (access is not (WiFiAccessStatus.Allowed or WiFiAccessStatus.Unspecified))
				{
					throw new UnauthorizedAccessException();
				}

				var wifis = await DeviceInformation.FindAllAsync(WiFiAdapter.GetDeviceSelector());
				switch (wifis.Count)
				{
					case 0:
						Log.Verbose("No WLAN interface found.");
						break;
					case 1:
						_sWifiAdapter = await WiFiAdapter.FromIdAsync(wifis.First().Id);
						break;
					default:
						// With several adapters, this takes the first whose name differs from the
						// machine name; if every name matches, First throws and the catch logs it.
						_sWifiAdapter = await WiFiAdapter.FromIdAsync(wifis.First(d => !d.Name.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase)).Id);
						break;
				}
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
			}
		}

		public static async Task<string> GetWifiNetworksAsync()
		{
			await GetWifiAdapterAsync().ConfigureAwait(false);

			var response = new JObject();

			var networks = new JArray();
			// Without an adapter the response is still valid JSON, holding an empty
			// AvailableNetworks array.
			if (_sWifiAdapter != null)
			{
				await _sWifiAdapter.ScanAsync();

				foreach (var network in _sWifiAdapter.NetworkReport.AvailableNetworks)
				{
					// Each entry looks like {"SSID":"Home","Signal":3,...,"Connected":true}; an
					// empty SSID is shown as "Hidden Network".
					var jNet = new JObject
					{
						{ "SSID", network.Ssid.IsNullOrEmpty() ? "Hidden Network" : network.Ssid },
						{ "Signal", network.SignalBars },
						{ "Security", network.SecuritySettings.NetworkAuthenticationType.ToString() },
						{ "Encryption", network.SecuritySettings.NetworkEncryptionType.ToString() },
						{ "KHz", network.ChannelCenterFrequencyInKilohertz },
						{ "Connected", IsConnected(network) },
					};

					networks.Add(jNet);
				}
			}

			response.Add("AvailableNetworks", networks);

			return response.ToString();
		}

		private static bool IsConnected(WiFiAvailableNetwork network)
		{
			if (network == null)
			{
				return false;
			}

			// Runs once per scanned network, so connection profiles are queried again for every
			// entry; the profile name is compared to the SSID.
			var connectedSsid = GetCurrentWifiNetwork();

			return !string.IsNullOrEmpty(network.Ssid) && !string.IsNullOrEmpty(connectedSsid) && network.Ssid == connectedSsid;
		}

		public static string GetCurrentWifiNetwork()
		{
			var profiles = NetworkInformation.GetConnectionProfiles();

			if (profiles.Count < 1)
			{
				return null;
			}

			var connectedWiFiProfiles = profiles.Where(profile => profile.IsWlanConnectionProfile && profile.GetNetworkConnectivityLevel() != NetworkConnectivityLevel.None);

			// Turns the lazy query into an array so Any and First below do not run the filter
			// twice.
			var wifiProfiles = connectedWiFiProfiles as ConnectionProfile[] ?? connectedWiFiProfiles.ToArray();

			if (!wifiProfiles.Any())
			{
				return null;
			}

			// If several WLAN profiles are connected, only the first one's name is returned.
			var wifiProfile = wifiProfiles.First();

			return wifiProfile.ProfileName;
		}

		public static async Task<WiFiConnectionStatus> DefaultConnectAsync(WiFiAvailableNetwork network, string password, string ssid, bool isHidden)
		{
			await GetWifiAdapterAsync().ConfigureAwait(false);

			var passwordCredential = new PasswordCredential { Password = password };

			WiFiConnectionResult conenctRes;
			// For a hidden network, the SSID is passed explicitly because the scan report has
			// none.
			if (isHidden)
			{
				conenctRes = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Manual, passwordCredential, ssid);
			}
			else
			{
				conenctRes = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Manual, passwordCredential);
			}

			return conenctRes.ConnectionStatus;
		}

		public static async Task<WiFiConnectionStatus> ConnectEnterpriseAsync(WiFiAvailableNetwork network, string domain, string user, string password, string ssid, bool isHidden)
		{
			await GetWifiAdapterAsync().ConfigureAwait(false);

			var passwordCredential = new PasswordCredential
			{
				UserName = user,
				Password = password,
			};

			// Resource is set only when a domain is given; otherwise only the user name and
			// password are sent.
			if (domain.IsNotNullOrEmpty())
			{
				passwordCredential.Resource = domain;
			}

			WiFiConnectionResult conenctRes;
			if (isHidden)
			{
				conenctRes = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Manual, passwordCredential, ssid);
			}
			else
			{
				conenctRes = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Manual, passwordCredential);
			}

			return conenctRes.ConnectionStatus;
		}

		public static async Task<WiFiConnectionStatus> WpsConnectAsync(WiFiAvailableNetwork network)
		{
			await GetWifiAdapterAsync().ConfigureAwait(false);

			// WPS push-button needs no credential, so null and an empty SSID are passed.
			var conenctRes = await _sWifiAdapter.ConnectAsync(network, WiFiReconnectionKind.Manual, null, string.Empty, WiFiConnectionMethod.WpsPushButton);

			return conenctRes.ConnectionStatus;
		}

		public static async Task DisconnectAsync()
		{
			try
			{
				await GetWifiAdapterAsync().ConfigureAwait(false);
				var profile = await _sWifiAdapter.NetworkAdapter.GetConnectedProfileAsync();
				// The name is captured before Disconnect, while the profile is still connected.
				// Any exception, such as when no profile is connected, goes to the catch and is
				// logged.
				string profName = profile.ProfileName;

				_sWifiAdapter?.Disconnect();
				DeleteWiFiProfile(profName);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
			}
		}

		public static void DeleteWiFiProfile(string profileName)
		{
			if (profileName.IsNullOrEmpty())
			{
				Log.Error("No profile name for removing Wifi profile");
				return;
			}

			// The name goes inside double quotes in the netsh arguments, so a quote in it would
			// end the argument early.
			if (profileName.Contains('"'))
			{
				Log.Error("Invalid profile name for removing Wifi profile");
				return;
			}

			var info = new ProcessStartInfo("netsh", $"wlan delete profile name=\"{profileName}\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};

			var proc = new Process
			{
				StartInfo = info
			};

			proc.Start();

			// Both redirected streams are read to the end before waiting for the process to exit.
			string output = proc.StandardOutput.ReadToEnd();
			string error = proc.StandardError.ReadToEnd();

			proc.WaitForExit();

			// Exit code 0 counts as success; any other code logs the captured error text.
			if (proc.ExitCode == 0)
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
