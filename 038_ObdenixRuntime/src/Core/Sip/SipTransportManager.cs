using System.Net;
using Obdenix.Common.Logging;
using SIPSorcery.SIP;

namespace Obdenix.Runtime.Core.Sip
{
    /// <summary>
    /// Owns the SIP transport: opens a UDP channel on the SIP port (the next free one when 5060 is
    /// taken) and hands incoming INVITE requests to <see cref="IncomingCall"/>.
    /// </summary>
    internal class SipTransportManager
    {
        private const int _defaultSipPort = 5060;
        private const int _portsToTry = 10;

        /// <summary>
        /// Returns whether the call was taken; an INVITE nobody takes is ignored.
        /// </summary>
        public event Func<SIPRequest, bool> IncomingCall;

        public SIPTransport SipTransport { get; private set; }

        public Task InitialiseSIP()
        {
            if (SipTransport != null)
            {
                return Task.CompletedTask;
            }

            SipTransport = new SIPTransport();
            SipTransport.AddSIPChannel(CreateUdpChannel());
            SipTransport.SIPTransportRequestReceived += OnRequestReceived;
            return Task.CompletedTask;
        }

        private static SIPUDPChannel CreateUdpChannel()
        {
            for (var port = _defaultSipPort; ; port++)
            {
                try
                {
                    return new SIPUDPChannel(new IPEndPoint(IPAddress.Any, port));
                }
                catch (System.Net.Sockets.SocketException) when (port < _defaultSipPort + _portsToTry - 1)
                {
                    Log.Verbose($"SIP port {port} is in use, trying {port + 1}.");
                }
            }
        }

        private Task OnRequestReceived(SIPEndPoint localEndPoint, SIPEndPoint remoteEndPoint, SIPRequest request)
        {
            if (request.Method == SIPMethodsEnum.INVITE)
            {
                Log.Verbose($"Incoming INVITE from {remoteEndPoint}.");
                IncomingCall?.Invoke(request);
            }

            return Task.CompletedTask;
        }

        public void Shutdown()
        {
            if (SipTransport != null)
            {
                SipTransport.SIPTransportRequestReceived -= OnRequestReceived;
                SipTransport.Shutdown();
                SipTransport = null;
            }
        }
    }
}
