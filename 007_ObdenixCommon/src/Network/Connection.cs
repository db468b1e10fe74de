using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.Common.Network
{
    /// <summary>
    /// Line-based text connection over a TCP client; reads and writes go through one shared stream.
    /// </summary>
    public class Connection : IDisposable
    {
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public Connection(TcpClient client, Stream stream = null)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            // An explicit stream, for example a wrapping stream, replaces the client's network
            // stream for all reads and writes.
            var s = stream ?? client.GetStream();
            _reader = new StreamReader(s);
            _writer = new StreamWriter(s);
        }

        private TcpClient Client { get; }

        public bool IsConnected => Client.Connected;

        /// <summary>
        /// Only stored here; nothing in this class sets or checks it.
        /// </summary>
        public bool IsAuthenticated { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task WriteAsync(string message)
        {
            await _writer.WriteLineAsync(message).ConfigureAwait(false);
            await _writer.FlushAsync().ConfigureAwait(false);
        }

        public async Task<string> ReadAsync()
        {
            // Returns null once the remote side has closed the stream.
            return await _reader.ReadLineAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads characters from the current stream position to the end of the stream.
        /// </summary>
        /// <returns>
        /// The rest of the stream as a string, from the current position to the end. If the current
        /// position is at the end of the stream, returns an empty string.
        /// </returns>
        public async Task<string> ReadAllAsync()
        {
            // Completes only when the remote side closes the stream, so it must not be used for a
            // connection that stays open.
            return await _reader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Abort the client connection.
        /// </summary>
        public void Close()
        {
            // Goes through the same path as Dispose, so it closes both the reader and the writer.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _reader.Dispose();
            _writer.Dispose();
        }
    }
}
