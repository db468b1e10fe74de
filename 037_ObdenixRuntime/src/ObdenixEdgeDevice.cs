using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Core.DataClients;
using Obdenix.Common.Core.DataClients.ObdenixEdge;

namespace Obdenix.Runtime
{
    /// <summary>
    /// An Obdenix Edge device of an edge list: how to reach it and its data connection.
    /// </summary>
    public class ObdenixEdgeDevice : IDisposable
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public ObdenixEdgeType EdgeType { get; set; }

        public string EdgeId { get; set; }

        public string Hostname { get; set; }

        public string IPAddress { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>The device's cloud ID at the HUB; the message broker topic client is keyed by it. Null when the device has none.</summary>
        public string CloudId { get; set; }

        /// <summary>The HUB URL that queries through the message broker go to.</summary>
        public string CloudHubUrl { get; set; }

        /// <summary>True: connect by IP address; false: by host name; null: host name when known.</summary>
        public bool? UseIpAddress { get; set; }

        /// <summary>The data port; null uses the device kind's default.</summary>
        public int? Port { get; set; }

        /// <summary>The address the device is connected by.</summary>
        public string Identifier => UseIpAddress == true || string.IsNullOrEmpty(Hostname) ? IPAddress : Hostname;

        public ObdenixEdgeConnection DataConnection { get; private set; }

        /// <summary>Creates the data connection and attaches the handlers; it connects on TryConnectAsync.</summary>
        public Task InitDataConnectionAsync(EventHandler<NewEdgeDataEventArgs> onNewData, EventHandler<ConnectionStateChangedEventArgs> onConnectionStateChanged)
        {
            DataConnection?.Dispose();
            DataConnection = new ObdenixEdgeConnection(this, _cts.Token);
            DataConnection.NewEdgeData += onNewData;
            DataConnection.ConnectionStateChanged += onConnectionStateChanged;
            return Task.CompletedTask;
        }

        /// <summary>Connects the data connection and starts reading; false when it could not connect.</summary>
        public async Task<bool> TryConnectAsync()
        {
            if (DataConnection == null)
            {
                return false;
            }

            var connected = await DataConnection.ConnectAsync(_cts.Token).ConfigureAwait(false);
            if (connected)
            {
                DataConnection.Run();
            }
            return connected;
        }

        /// <summary>Looks the host name up and keeps its first IPv4 address; false when that fails.</summary>
        public async Task<bool> ResolveHostnameAsync()
        {
            if (string.IsNullOrEmpty(Hostname))
            {
                return !string.IsNullOrEmpty(IPAddress);
            }

            try
            {
                var addresses = await Dns.GetHostAddressesAsync(Hostname).ConfigureAwait(false);
                var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                if (address == null)
                {
                    return false;
                }

                IPAddress = address.ToString();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void PlaySound(int sound, int volume) => DataConnection?.PlaySound((EdgeSoundEfxEnum)sound, volume);

        public void Dispose()
        {
            _cts.Cancel();
            DataConnection?.Dispose();
            DataConnection = null;
            _cts.Dispose();
            _cts = new CancellationTokenSource();
        }
    }
}
