using System.Net;
using Obdenix.Common.Logging;
using SIPSorcery.Net;

namespace Obdenix.Runtime.Core.Sip
{
    /// <summary>
    /// Asks a STUN server for this box's public address in the background, once a minute until
    /// stopped, and reports each newly found address.
    /// </summary>
    internal class StunClient
    {
        private static readonly TimeSpan _interval = TimeSpan.FromMinutes(1);

        private readonly string _stunServerHostname;
        private CancellationTokenSource _cts;

        public StunClient(string stunServerHostname)
        {
            _stunServerHostname = stunServerHostname;
        }

        public event Action<IPAddress> PublicIPAddressDetected;

        public IPAddress PublicIPAddress { get; private set; }

        public void Run()
        {
            if (_cts != null)
            {
                return;
            }

            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var address = STUNClient.GetPublicIPAddress(_stunServerHostname);
                        if (address != null && !address.Equals(PublicIPAddress))
                        {
                            PublicIPAddress = address;
                            Log.Verbose($"STUN: public IP address is {address}.");
                            PublicIPAddressDetected?.Invoke(address);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose($"STUN query to {_stunServerHostname} failed: {ex.Message}");
                    }

                    try
                    {
                        await Task.Delay(_interval, token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }, token);
        }

        public void Stop()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }
}
