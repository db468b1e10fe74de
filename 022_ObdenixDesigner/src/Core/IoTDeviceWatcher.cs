/*
 * Listens for UDP multicast pings on every active IPv4 interface and raises DevicePingReceived for
 * each packet that is long enough. AddListeners binds one socket per new local address, joins the
 * multicast group on it and starts an asynchronous receive. HandlePingReceivedEvent decodes each
 * packet, raises the event and re-arms the receive on the same socket. The adapter map persists
 * between calls, so an address already joined is not bound twice. Dispose sets a volatile flag
 * that the callback checks, then closes every socket.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Obdenix.Designer.Core
{
    internal sealed class IoTDeviceWatcher : IDisposable
    {
        private readonly List<UdpClient> _sessions = new List<UdpClient>();

        /// <summary>
        /// Keyed by local address; it is rebuilt at the end of each AddListeners call, keeping only
        /// adapters still present.
        /// </summary>
        private IDictionary<IPAddress, NetworkAdapter> _networkAdapters = new Dictionary<IPAddress, NetworkAdapter>();

        /// <summary>
        /// Volatile because receive callbacks read it on other threads after Dispose sets it.
        /// </summary>
        private volatile bool _disposed;

        public event IoTDevicePingReceivedEventHandler DevicePingReceived;

        public void Dispose()
        {
            _disposed = true;

            // Each socket is disposed inside its own try, so one failure does not stop the rest
            // from closing.
            foreach (var session in _sessions)
            {
                try
                {
                    session?.Dispose();
                }
                catch
                {
                    // ignored
                }
            }

        }

        public void AddListeners()
        {
            var port = 6;
            var multiCastAddress = IPAddress.Parse("239.0.0.222");

            // All adapters are marked unjoined first, so that only addresses still reported by
            // GetIPAddresses survive the filter at the end.
            foreach (var networkAdapter in _networkAdapters.Values)
            {
                networkAdapter.Joined = false;
            }

            var ipAddresses = GetIPAddresses();

            foreach (var ipAddress in ipAddresses)
            {
                if (_networkAdapters.ContainsKey(ipAddress))
                {
                    _networkAdapters[ipAddress].Joined = true;
                }
                else
                {
                    var session = new UdpClient(AddressFamily.InterNetwork);

                    // Address reuse lets this socket bind to the port even if another socket on
                    // the machine already holds it.
                    session.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    try
                    {
                        session.Client.Bind(new IPEndPoint(ipAddress, port));
                    }
                    catch (SocketException ex)
                    {
                        // Code 10049 skips this address. Any other socket error is swallowed and
                        // the join and receive still go ahead.
                        if (ex.ErrorCode == 10049)
                        {
                            continue;
                        }
                    }

                    session.JoinMulticastGroup(multiCastAddress, ipAddress);
                    session.BeginReceive(HandlePingReceivedEvent, session);

                    _sessions.Add(session);
                    _networkAdapters.Add(ipAddress, new NetworkAdapter { Joined = true, Address = ipAddress });
                }
            }

            // Addresses that disappeared are dropped here, so if they come back a later call
            // treats them as new and binds them again.
            _networkAdapters = _networkAdapters.Values.Where(i => i.Joined).ToDictionary(i => i.Address, i => i);
        }

        private void HandlePingReceivedEvent(IAsyncResult result)
        {
            if (_disposed)
            {
                return;
            }

            var session = result.AsyncState as UdpClient;

            if (session == null)
            {
                return;
            }

            try
            {
                var endpoint = null as IPEndPoint;
                var buffer = session.EndReceive(result, ref endpoint);

                // Packets under 150 bytes raise no event, but the receive is still re-armed below.
                if (buffer.Length >= 150)
                {
                    // Decoded as UTF-16, so the character offsets 0, 33 and 50 start at bytes 0,
                    // 66 and 100 of the packet.
                    var packetText = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
                    var name = SubstringUntilNullCharacter(packetText, 0);
                    var ipAddress = SubstringUntilNullCharacter(packetText, 33);
                    var macAddress = SubstringUntilNullCharacter(packetText, 50);

                    var type = IoTDeviceType.ObdenixDevice;

                    // A packet containing "ARM" or a name containing "PBED:" marks an edge device,
                    // and the prefix is removed from the reported name.
                    if (packetText.Contains("ARM") || name.Contains("PBED:"))
                    {
                        type = IoTDeviceType.ObdenixEdgeDevice;
                        name = name.Replace("PBED:", "");
                    }

                    DevicePingReceived?.Invoke(this, new IoTDevicePingReceivedEventArgs
                    {
                        Name = name, IPAddress = ipAddress, MACAddress = macAddress, Type = type
                    });
                }

                // Checked again because Dispose may have run while the event handlers were
                // executing.
                if (_disposed)
                {
                    return;
                }

                // Any exception above skips this line, which ends receiving on that socket.
                session.BeginReceive(HandlePingReceivedEvent, session);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes each IPv4-capable interface that is up and keeps its first IPv4 unicast address.
        /// An interface without one contributes nothing.
        /// </summary>
        private static IReadOnlyList<IPAddress> GetIPAddresses()
        {
            var ipAddresses = new List<IPAddress>();

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.Supports(NetworkInterfaceComponent.IPv4) && i.OperationalStatus == OperationalStatus.Up).ToList();
            foreach (var networkInterface in networkInterfaces)
            {
                var unicastAddress = networkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(i => i.Address.AddressFamily == AddressFamily.InterNetwork);
                if (unicastAddress != null)
                {
                    ipAddresses.Add(unicastAddress.Address);
                }
            }

            return new ReadOnlyCollection<IPAddress>(ipAddresses);
        }

        /// <summary>
        /// Copies characters until a NUL or the end of the string. Example: "AB\0C" from index 0
        /// gives "AB". An empty value or a start past the end gives an empty string, and a negative
        /// start is clamped to 0.
        /// </summary>
        private static string SubstringUntilNullCharacter(string value, int startIndex)
        {
            if (string.IsNullOrEmpty(value) || startIndex >= value.Length)
            {
                return string.Empty;
            }

            if (startIndex < 0)
            {
                startIndex = 0;
            }

            var builder = new StringBuilder();

            while (startIndex < value.Length && value[startIndex] != 0)
            {
                builder.Append(value[startIndex++]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Tracks whether an address was seen during the current AddListeners pass.
        /// </summary>
        private class NetworkAdapter
        {
            public bool Joined { get; set; }

            public IPAddress Address { get; set; }
        }
    }
}
