using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.Core;

namespace Obdenix.ManagementService.Network;

/// <summary>
/// Broadcasts host, IPv4 and MAC in fixed slots over UDP port 6 every two seconds.
/// </summary>
public sealed class BroadcastController : IDisposable, IAsyncDisposable
{
    #region fields

    #region controllers

    private readonly ControllerModel _controllers;

    #endregion controllers

    private Timer _timer;
    private UdpClient _udpClient;

    #endregion fields

    public BroadcastController(ControllerModel controllers)
    {
        _controllers = controllers;
    }


        /// <summary>
    /// Starts the broadcast controller
    /// </summary>
    public void Start()
    {
        _udpClient = new UdpClient();
        // Binds to a port chosen by the system; only the destination port is fixed.
        _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
        _udpClient.EnableBroadcast = true;

        _timer = new Timer(BroadcastAsync, null, TimeSpan.Zero, TimeSpan.FromSeconds(2));
    }
        
    public async Task RestartAsync()
    {
        await _timer.DisposeAsync().ConfigureAwait(false);
        _udpClient.Close();
        Start();
    }

    #region methods

    private async void BroadcastAsync(object state)
    {
        // The timer is stopped while sending, so slow work never overlaps the next tick.
        _timer.Change(Timeout.Infinite, Timeout.Infinite);

            try
        {
            string nullableCharValue = GetNullableString(1);

            Tuple<string, string> ipAndMac = null;
            // Waits until an interface with a gateway is up; until then no packet is sent and the
            // timer stays stopped.
            while (ipAndMac == null)
            {
                ipAndMac = await GetIpAndMacAddressesAsync().ConfigureAwait(false);

                if (ipAndMac is null)
                {
                    await Task.Delay(2000).ConfigureAwait(false);
                }
            }

            string ip = ipAndMac.Item1;
            string mac = ipAndMac.Item2;
            string username = Dns.GetHostName();

            string host = username;
            string version = ip;
            string guid = mac;

            // Host name is padded to 32 characters, IP to index 50, MAC to 150 characters in
            // total. For example, host "PC1" (3) gives 3+1+29 = 33, then the IP. With 150 UTF-16
            // characters the packet is 300 bytes. Fields past their slot push later ones out of
            // place, and a negative count adds nothing.
            string completeHostString = host + nullableCharValue + GetNullableString(32 - host.Length) + version + nullableCharValue;
            completeHostString +=
                GetNullableString(50 -
                                    completeHostString.Length); //complete with 50 so it always starts on the same index
            completeHostString += guid + nullableCharValue;
            completeHostString += GetNullableString(150 - completeHostString.Length); //make it 150 chars long

            byte[] data = Encoding.Unicode.GetBytes(completeHostString);
            await _udpClient.SendAsync(data, data.Length, new IPEndPoint(IPAddress.Broadcast, 6)).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            await Log.Error(e.ToString()).ConfigureAwait(false);
        }

            // Arms a single tick two seconds out; the period of zero means each run rearms the
            // next.
            _timer.Change(TimeSpan.FromSeconds(2), TimeSpan.Zero);
    }

    private string GetNullableString(int count)
    {
        char nullableChar = (char)0;
        string nullableString = string.Empty;
        for (int i = 0; i < count; i++)
        {
            nullableString += nullableChar;
        }

        return nullableString;
    }

    private Task<Tuple<string, string>> GetIpAndMacAddressesAsync()
    {
        return Task.Run(() =>
        {
            foreach (var networkInterface in
                        NetworkInterface.GetAllNetworkInterfaces().Where(c => c.OperationalStatus == OperationalStatus.Up).ToList())
            {
                var adapterProperties = networkInterface.GetIPProperties();
                // A gateway is used to pick the interface that reaches the local network; the
                // first non-loopback IPv4 address wins.
                if (adapterProperties.GatewayAddresses.Count > 0)
                {
                    foreach (var ip in adapterProperties.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork &&
                            !IPAddress.IsLoopback(ip.Address))
                        {
                            //address found
                            return new Tuple<string, string>(ip.Address.ToString(), networkInterface.GetPhysicalAddress().ToString());
                        }
                    }
                }
            }

            return null;
        });
    }

    #endregion methods

    public void Dispose()
    {
        _timer?.Dispose();
        _udpClient?.Dispose();
    }

    /// <summary>
    /// Only the timer is released here; the UDP client is left open.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_timer is not null)
        {
            await _timer.DisposeAsync().ConfigureAwait(false);
        }
        _timer = null;
    }
}
