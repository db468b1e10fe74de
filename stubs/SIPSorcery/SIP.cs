// Stand-in for the SIPSorcery.SIP namespace of the SIPSorcery VoIP stack: SIP URIs, headers,
// messages, end points and the transport. A SIP server or phone to talk to is not rebuilt: URIs
// and headers parse and print, DNS names resolve through System.Net.Dns, and the transport keeps
// the channels it is given without sending anything.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SIPSorcery.SIP
{
    public enum SIPSchemesEnum { sip = 1, sips = 2, tel = 3 }

    public enum SIPProtocolsEnum { udp = 1, tcp = 2, tls = 3, ws = 4, wss = 5 }

    public enum SIPCallDirection { None = 0, In = 1, Out = 2 }

    public enum SIPMethodsEnum { NONE = 0, UNKNOWN = 1, REGISTER = 2, INVITE = 3, BYE = 4, ACK = 5, CANCEL = 6, OPTIONS = 7, INFO = 8, NOTIFY = 9, REFER = 10 }

    public enum SIPResponseStatusCodesEnum
    {
        None = 0, Trying = 100, Ringing = 180, Ok = 200, MovedTemporarily = 302, BadRequest = 400,
        Unauthorised = 401, NotFound = 404, RequestTimeout = 408, TemporarilyUnavailable = 480,
        BusyHere = 486, RequestTerminated = 487, InternalServerError = 500, Decline = 603
    }

    /// <summary>A SIP URI: scheme:user@host[;parameters][?headers].</summary>
    public class SIPURI
    {
        public SIPSchemesEnum Scheme { get; set; } = SIPSchemesEnum.sip;
        public string User { get; set; }
        public string Host { get; set; }
        public string Parameters { get; set; }
        public string Headers { get; set; }

        public SIPURI(string user, string host, string paramsAndHeaders)
        {
            User = user;
            Host = host;
            if (!string.IsNullOrEmpty(paramsAndHeaders))
            {
                var at = paramsAndHeaders.IndexOf('?');
                Parameters = (at < 0 ? paramsAndHeaders : paramsAndHeaders[..at]).TrimStart(';');
                Headers = at < 0 ? null : paramsAndHeaders[(at + 1)..];
            }
        }

        /// <summary>The user part without any ";" parameters.</summary>
        public string UserWithoutParameters => User?.Split(';')[0];

        public string ToParameterlessString() =>
            $"{Scheme}:{(string.IsNullOrEmpty(User) ? string.Empty : User + "@")}{Host}";

        public override string ToString() =>
            ToParameterlessString()
            + (string.IsNullOrEmpty(Parameters) ? string.Empty : ";" + Parameters)
            + (string.IsNullOrEmpty(Headers) ? string.Empty : "?" + Headers);

        /// <summary>Parses a URI that must start with a known scheme.</summary>
        public static SIPURI ParseSIPURI(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentException("A SIP URI cannot be empty.", nameof(uri));
            }
            uri = uri.Trim().Trim('<', '>');
            var colon = uri.IndexOf(':');
            if (colon < 1 || !Enum.TryParse(uri[..colon], true, out SIPSchemesEnum scheme) || !Enum.IsDefined(scheme))
            {
                throw new FormatException($"The SIP URI {uri} has no known scheme.");
            }
            var rest = uri[(colon + 1)..];
            string paramsAndHeaders = null;
            var cut = rest.IndexOfAny(new[] { ';', '?' }, Math.Max(0, rest.IndexOf('@')));
            if (cut >= 0)
            {
                paramsAndHeaders = rest[cut..];
                rest = rest[..cut];
            }
            var atSign = rest.IndexOf('@');
            var user = atSign < 0 ? null : rest[..atSign];
            var host = atSign < 0 ? rest : rest[(atSign + 1)..];
            if (host.Length == 0)
            {
                throw new FormatException($"The SIP URI {uri} has no host.");
            }
            return new SIPURI(user, host, paramsAndHeaders) { Scheme = scheme };
        }

        /// <summary>Like <see cref="ParseSIPURI"/>, but adds the "sip:" scheme to input without one.</summary>
        public static SIPURI ParseSIPURIRelaxed(string partialURI)
        {
            if (string.IsNullOrWhiteSpace(partialURI))
            {
                return null;
            }
            var text = partialURI.Trim();
            var colon = text.IndexOf(':');
            var hasScheme = colon > 0 && Enum.TryParse(text[..colon], true, out SIPSchemesEnum s) && Enum.IsDefined(s) && !text[..colon].All(char.IsDigit);
            return ParseSIPURI(hasScheme ? text : "sip:" + text);
        }

        public static bool TryParse(string str, out SIPURI uri)
        {
            try
            {
                uri = ParseSIPURI(str);
                return true;
            }
            catch (Exception)
            {
                uri = null;
                return false;
            }
        }
    }

    /// <summary>A display name with a URI, as in From and To headers.</summary>
    public class SIPUserField
    {
        public SIPUserField(string name, SIPURI uri, string parameters)
        {
            Name = name;
            URI = uri;
            Parameters = parameters;
        }

        public string Name { get; set; }
        public SIPURI URI { get; set; }
        public string Parameters { get; set; }

        public string ToParameterlessString() =>
            (string.IsNullOrEmpty(Name) ? string.Empty : $"\"{Name}\" ") + $"<{URI?.ToParameterlessString()}>";

        public override string ToString() =>
            (string.IsNullOrEmpty(Name) ? string.Empty : $"\"{Name}\" ") + $"<{URI}>"
            + (string.IsNullOrEmpty(Parameters) ? string.Empty : ";" + Parameters);
    }

    public class SIPFromHeader
    {
        public SIPFromHeader(string fromName, SIPURI fromURI, string fromTag)
        {
            FromName = fromName;
            FromURI = fromURI;
            FromTag = fromTag;
        }

        public string FromName { get; set; }
        public SIPURI FromURI { get; set; }
        public string FromTag { get; set; }

        public SIPUserField FromUserField => new SIPUserField(FromName, FromURI, FromTag == null ? null : "tag=" + FromTag);

        /// <summary>The display name and parameterless URI, for log lines.</summary>
        public string FriendlyDescription() => FromUserField.ToParameterlessString();

        public override string ToString() => FromUserField.ToString();
    }

    public class SIPHeader
    {
        public SIPFromHeader From { get; set; }
    }

    public abstract class SIPMessageBase
    {
        public SIPHeader Header { get; set; } = new SIPHeader();
        public string Body { get; set; }
    }

    public class SIPRequest : SIPMessageBase
    {
        public SIPRequest(SIPMethodsEnum method, SIPURI uri)
        {
            Method = method;
        }

        public SIPMethodsEnum Method { get; }
    }

    public class SIPResponse : SIPMessageBase
    {
        public SIPResponse(SIPResponseStatusCodesEnum status, string reasonPhrase)
        {
            Status = status;
            ReasonPhrase = reasonPhrase;
        }

        public SIPResponseStatusCodesEnum Status { get; }
        public int StatusCode => (int)Status;
        public string ReasonPhrase { get; }
    }

    public class SIPEndPoint
    {
        public SIPEndPoint(SIPProtocolsEnum protocol, IPAddress address, int port)
        {
            Protocol = protocol;
            Address = address;
            Port = port;
        }

        public SIPEndPoint(SIPProtocolsEnum protocol, IPEndPoint endPoint) : this(protocol, endPoint.Address, endPoint.Port) { }

        public SIPProtocolsEnum Protocol { get; set; }
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public string ChannelID { get; set; }

        public IPEndPoint GetIPEndPoint() => new IPEndPoint(Address, Port);

        public SIPEndPoint CopyOf() => new SIPEndPoint(Protocol, Address, Port) { ChannelID = ChannelID };

        public override string ToString() => $"{Protocol}:{GetIPEndPoint()}";
    }

    /// <summary>The result of setting up a call: the remote party and target.</summary>
    public class SIPDialogue
    {
        public SIPUserField RemoteUserField { get; set; }
        public SIPURI RemoteTarget { get; set; }
    }

    public class SIPCallDescriptor
    {
        public SIPCallDescriptor(string username, string password, string uri, string from, string to,
            string routeSet, List<string> customHeaders, string authUsername, SIPCallDirection callDirection,
            string contentType, string content, IPAddress mangleIPAddress)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public abstract class SIPChannel : IDisposable
    {
        protected SIPChannel(SIPEndPoint listeningEndPoint)
        {
            ID = Guid.NewGuid().ToString("N")[..8];
            ListeningSIPEndPoint = listeningEndPoint;
            ListeningSIPEndPoint.ChannelID = ID;
        }

        public string ID { get; }
        public SIPEndPoint ListeningSIPEndPoint { get; }

        public virtual void Dispose() { }
    }

    /// <summary>A UDP channel; it reserves its local port but sends and receives nothing.</summary>
    public class SIPUDPChannel : SIPChannel
    {
        private readonly UdpClient _socket;

        public SIPUDPChannel(IPEndPoint endPoint) : this(new UdpClient(endPoint)) { }

        private SIPUDPChannel(UdpClient socket)
            : base(new SIPEndPoint(SIPProtocolsEnum.udp, (IPEndPoint)socket.Client.LocalEndPoint))
        {
            _socket = socket;
        }

        public override void Dispose() => _socket.Dispose();
    }

    public class SIPTransport : IDisposable
    {
        private readonly List<SIPChannel> _channels = new();

        /// <summary>The channels receive nothing, so no request is ever handed on.</summary>
        public event Func<SIPEndPoint, SIPEndPoint, SIPRequest, Task> SIPTransportRequestReceived
        {
            add { }
            remove { }
        }

        public void AddSIPChannel(SIPChannel channel) => _channels.Add(channel);

        public List<SIPChannel> GetSIPChannels() => _channels.ToList();

        public void Shutdown()
        {
            foreach (var channel in _channels)
            {
                channel.Dispose();
            }
            _channels.Clear();
        }

        public void Dispose() => Shutdown();
    }

    public static class SIPDns
    {
        public const int DEFAULT_SIP_PORT = 5060;

        /// <summary>Resolves the URI's host (and port, 5060 when none) to a UDP end point; null when it does not resolve.</summary>
        public static async Task<SIPEndPoint> ResolveAsync(SIPURI uri, bool preferIPv6, CancellationToken ct)
        {
            if (uri?.Host == null)
            {
                return null;
            }
            var host = uri.Host;
            var port = DEFAULT_SIP_PORT;
            var colon = host.LastIndexOf(':');
            if (colon > 0 && int.TryParse(host[(colon + 1)..], out var p))
            {
                port = p;
                host = host[..colon];
            }
            try
            {
                var addresses = await Dns.GetHostAddressesAsync(host, ct).ConfigureAwait(false);
                var address = addresses.FirstOrDefault(a => a.AddressFamily == (preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                              ?? addresses.FirstOrDefault();
                return address == null ? null : new SIPEndPoint(SIPProtocolsEnum.udp, address, port);
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
