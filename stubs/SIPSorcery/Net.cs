// Stand-in for the SIPSorcery.Net namespace: the SDP parser (real, for the media lines the runtime
// reads) and the STUN client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SIPSorcery.Net
{
    public enum SDPMediaTypesEnum { invalid = 0, audio = 1, video = 2, application = 3, data = 4, control = 5, image = 6, message = 7 }

    public enum MediaStreamStatusEnum { SendRecv = 0, SendOnly = 1, RecvOnly = 2, Inactive = 3 }

    public class SDPMediaAnnouncement
    {
        public SDPMediaTypesEnum Media { get; set; }
        public MediaStreamStatusEnum MediaStreamStatus { get; set; } = MediaStreamStatusEnum.SendRecv;
    }

    public class SDP
    {
        public List<SDPMediaAnnouncement> Media { get; } = new();

        /// <summary>Reads the "m=" lines and their "a=sendrecv|sendonly|recvonly|inactive" attributes.</summary>
        public static SDP ParseSDPDescription(string sdpDescription)
        {
            var sdp = new SDP();
            foreach (var raw in (sdpDescription ?? string.Empty).Split('\n'))
            {
                var line = raw.Trim();
                if (line.StartsWith("m="))
                {
                    var kind = line[2..].Split(' ')[0];
                    sdp.Media.Add(new SDPMediaAnnouncement
                    {
                        Media = Enum.TryParse(kind, true, out SDPMediaTypesEnum m) ? m : SDPMediaTypesEnum.invalid
                    });
                }
                else if (line.StartsWith("a=") && sdp.Media.Count > 0
                         && Enum.TryParse(line[2..], true, out MediaStreamStatusEnum status))
                {
                    sdp.Media.Last().MediaStreamStatus = status;
                }
            }
            return sdp;
        }
    }

    /// <summary>Asks a STUN server (RFC 5389 binding request over UDP) for this host's public address.</summary>
    public static class STUNClient
    {
        public const int DEFAULT_STUN_PORT = 3478;

        public static IPAddress GetPublicIPAddress(string stunServer, int port = DEFAULT_STUN_PORT)
        {
            using var udp = new UdpClient();
            udp.Client.ReceiveTimeout = 3000;
            var request = new byte[20];
            request[1] = 0x01; // Binding Request
            request[4] = 0x21; request[5] = 0x12; request[6] = 0xA4; request[7] = 0x42; // magic cookie
            Random.Shared.NextBytes(request.AsSpan(8, 12));
            try
            {
                udp.Send(request, request.Length, stunServer, port == 0 ? DEFAULT_STUN_PORT : port);
                IPEndPoint from = null;
                var response = udp.Receive(ref from);
                for (var i = 20; i + 4 <= response.Length;)
                {
                    var type = (response[i] << 8) | response[i + 1];
                    var length = (response[i + 2] << 8) | response[i + 3];
                    if ((type == 0x0020 || type == 0x0001) && length >= 8 && response[i + 5] == 0x01)
                    {
                        var address = response.AsSpan(i + 8, 4).ToArray();
                        if (type == 0x0020)
                        {
                            for (var b = 0; b < 4; b++)
                            {
                                address[b] ^= request[4 + b];
                            }
                        }
                        return new IPAddress(address);
                    }
                    i += 4 + ((length + 3) & ~3);
                }
            }
            catch (SocketException)
            {
            }
            return null;
        }
    }
}
