/*
 * Holds the runtime state that the Runtime script global exposes. That state covers the project
 * identifier, the file name, the current screen's position, run count and duration, a property
 * set, the last error text and an error-handling flag. Every setter goes through SetProperty.
 * Network details live in a nested NetworkElement, which reloads its network list and addresses
 * when it is constructed and again whenever any address getter is read. The outer constructor puts
 * empty values in place of nulls, but it runs after the nested element has already refreshed
 * itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
	internal class RuntimeElement : DataElement
	{
		#region Properties

		/// <summary>
		/// Passing null for both arguments makes the main constructor supply empty collections.
		/// </summary>
		public RuntimeElement() : this(networks: null, properties: null)
		{
		}

		public RuntimeElement(NetworkInfoCollection networks, PropertyCollection properties)
		{
			Name = "Runtime";
			ObdenixID = string.Empty;
			FileName = string.Empty;
			CurrentScreenDuration = TimeSpan.Zero;
			// A collection passed in here lasts only until the next refresh, because
			// RefreshNetworkData writes _networks directly.
			NetworkData.Networks = networks ?? new NetworkInfoCollection();
			Properties = properties ?? new PropertyCollection();
			NetworkData.HostName = string.Empty;
			// The empty value is not what readers see: the HostIpAddress getter calls
			// RefreshNetworkData first, which assigns the address again.
			NetworkData.HostIpAddress = string.Empty;
			LastErrorMessage = string.Empty;
		}

		/// <summary>
		/// The property initializer creates this before the constructor body runs, so network data
		/// has already been fetched by the time the assignments above execute.
		/// </summary>
		public NetworkElement NetworkData { get; } = new NetworkElement();

		public string ObdenixID
		{
			get => _obdeNixID;
			set => SetProperty(value, ref _obdeNixID);
		}

		public string FileName
		{
			get => _fileName;
			set => SetProperty(value, ref _fileName);
		}

		public int CurrentScreenIndex
		{
			get => _currentScreenIndex;
			set => SetProperty(value, ref _currentScreenIndex);
		}

		public string CurrentScreenName
		{
			get => _currentScreenName;
			set => SetProperty(value, ref _currentScreenName);
		}

		public int ScreenCount
		{
			get => _screenCount;
			set => SetProperty(value, ref _screenCount);
		}

		public int CurrentScreenRunCount
		{
			get => _currentScreenRunCount;
			set => SetProperty(value, ref _currentScreenRunCount);
		}

		public TimeSpan CurrentScreenDuration
		{
			get => _currentScreenDuration;
			set => SetProperty(value, ref _currentScreenDuration);
		}

		public PropertyCollection Properties
		{
			get => _properties;
			set => SetProperty(value, ref _properties);
		}

		public string LastErrorMessage
		{
			get => _lastErrorMessage;
			set => SetProperty(value, ref _lastErrorMessage);
		}

		public bool ErrorHandlingActivated
		{
			get => _errorHandlingActivated;
			set => SetProperty(value, ref _errorHandlingActivated);
		}

		#endregion

		#region Fields

		private TimeSpan _currentScreenDuration;
		private int _currentScreenIndex;
		private string _currentScreenName;
		private int _currentScreenRunCount;
		private bool _errorHandlingActivated;
		private string _lastErrorMessage;
		private string _obdeNixID;
		private string _fileName;
		private PropertyCollection _properties;
		private int _screenCount;

		#endregion

		/// <summary>
		/// Each address getter calls RefreshNetworkData before returning. So every read does a
		/// blocking network query and reassigns every address property, not just the one being
		/// read.
		/// </summary>
		public class NetworkElement : DataElement
		{
			public NetworkElement()
			{
				RefreshNetworkData();
			}

			public string HostName
			{
				get => _hostName;
				set => SetProperty(value, ref _hostName);
			}

			public string HostIpAddress
			{
				get
				{
					RefreshNetworkData();
					return _hostIpAddress;
				}
				set => SetProperty(value, ref _hostIpAddress);
			}

			public string HostIpAddressLan
			{
				get
				{
					RefreshNetworkData();
					return _hostIpAddressLan;
				}
				set => SetProperty(value, ref _hostIpAddressLan);
			}

			public string HostIpAddressWifi
			{
				get
				{
					RefreshNetworkData();
					return _hostIpAddressWifi;
				}
				set => SetProperty(value, ref _hostIpAddressWifi);
			}

			public string HostMacAddressLan
			{
				get
				{
					RefreshNetworkData();
					return _hostMacAddressLan;
				}
				set => SetProperty(value, ref _hostMacAddressLan);
			}

			public string HostMacAddressWiFi
			{
				get
				{
					RefreshNetworkData();
					return _hostMacAddressWifi;
				}
				set => SetProperty(value, ref _hostMacAddressWifi);
			}

			public NetworkInfoCollection Networks
			{
				get => _networks;
				set => SetProperty(value, ref _networks);
			}

			/// <summary>
			/// The network list is fetched on a background thread and waited for, so the LAN and
			/// WiFi lines below use the current list.
			/// </summary>
			public void RefreshNetworkData()
			{
				// Blocks the caller until the asynchronous query finishes. Task.Run keeps the
				// await off the caller's synchronization context. The field is written directly,
				// so the Networks setter is bypassed.
				_networks = Task.Run(async () => await Network.GetNetworkInformationAsync()).GetAwaiter().GetResult();
				HostIpAddress = Network.GetCurrentIpv4Address();
				HostMacAddressLan = Network.GetMacAddress("Ethernet");
				HostMacAddressWiFi = Network.GetMacAddress("WiFi");

				// try to determine separately ip addresses of LAN & WIFI
				HostIpAddressLan = Networks?.FirstOrDefault(n => !n.IsWlan)?.Ipv4 ?? string.Empty;
				// Any entry that is not WLAN counts as LAN. If no entry matches, or the list is
				// null, the address is an empty string.
				HostIpAddressWifi = Networks?.FirstOrDefault(n => n.IsWlan)?.Ipv4 ?? string.Empty;
			}

			#region Fields

			private string _hostIpAddress;
			private string _hostIpAddressLan;
			private string _hostIpAddressWifi;
			private string _hostName;
			private string _hostMacAddressLan;
			private string _hostMacAddressWifi;
			private NetworkInfoCollection _networks;

			#endregion
		}
	}
}
