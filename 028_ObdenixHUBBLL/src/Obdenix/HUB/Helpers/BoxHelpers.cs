/*
 * Probes whether a host accepts TCP connections on a given port, optionally completing a TLS
 * client handshake on top, and reports the outcome through a callback instead of a return value.
 * CheckPortAsync connects by IP when the address parses, otherwise by host name, and hands
 * ValidateServerCertificate to the SslStream as its certificate callback.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Obdenix.HUB.Helpers;
using Serilog;

namespace Obdenix.HUB.Helpers
{
    public class BoxHelpers
    {

        /// <summary>
        /// The action receives true only if the connection, and the handshake when isSecure is set,
        /// finished without throwing; any exception is logged and turned into false, so callers
        /// never see the exception itself.
        /// </summary>
        public async Task CheckPortAsync(int portNumber, Action<bool> action, string boxName, string ipAddress, bool isSecure = false)
        {
            TcpClient? tcpClient = null;
            
            try
            {
                // Creating the client with the parsed address family lets an IPv6 literal such as
                // "::1" connect; when ipAddress does not parse, for example null or a host name,
                // boxName is resolved instead.
                if (IPAddress.TryParse(ipAddress, out IPAddress? ip))
                {
                    tcpClient = new TcpClient(ip.AddressFamily);
                    await tcpClient.ConnectAsync(ip, portNumber);
                }
                else
                {
                    tcpClient = new TcpClient();
                    await tcpClient.ConnectAsync(boxName, portNumber);
                }
                
                if (isSecure)
                {
                    await using var stream = new SslStream(tcpClient.GetStream(), false, ValidateServerCertificate, null);
                    await stream.AuthenticateAsClientAsync("");
                }
                
                action.Invoke(true);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                action.Invoke(false);
            }
            finally
            {
                // The client is still null if an exception came before it was constructed, hence
                // the check before releasing the socket.
                if (tcpClient is not null)
                {
                    tcpClient.Close();
                    tcpClient.Dispose();
                }
            }
        }
        
        public bool ValidateServerCertificate(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors) 
        {
            return true;
        }

    }
}
