/*
 * Extends TcpListener so waiting for a client can be cancelled: WaitForConnectionAsync registers
 * Stop on the token, so cancelling stops the listener while the accept is pending. A
 * NullReferenceException raised while the token is cancelled becomes TaskCanceledException, and
 * any other failure propagates unchanged. Each accepted client is returned as a Connection over
 * the client's network stream.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Common.Network
{
    /// <summary>
    /// TcpServer for asynchronous communication.
    /// </summary>
    public class TcpServer : TcpListener
    {
        public TcpServer(IPAddress localaddr, int port) : base(localaddr, port)
        {
        }

        public TcpServer(IPEndPoint localEp) : base(localEp)
        {
        }

        #region Technical

        /// <summary>
        /// Returns a connection to a client.
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async Task<Connection> WaitForConnectionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Disposing the registration after the accept keeps a later cancellation from stopping
            // the listener.
            using (cancellationToken.Register(Stop))
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var client = await AcceptTcpClientAsync().ConfigureAwait(false);

                    return new Connection(client);
                }
                catch (NullReferenceException) when (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException("");
                }
            }
        }

        #endregion
    }
}
