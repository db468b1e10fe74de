using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obdenix.HUB.BoxConnection.Shared;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.BoxConnection
{
    /// <summary>
    /// A Client Connection
    /// </summary>
    public class Connection : IDisposable
    {
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        
        /// <summary>
        /// The TCP Client
        /// </summary>
        public TcpClient Client { get; }
        
        /// <summary>
        /// The Connections Parameters
        /// </summary>
        public object Parameter { get; set; }
        
        /// <summary>
        /// Is the Connection connected
        /// </summary>
        public bool IsConnected => Client.Connected;
        
        /// <summary>
        /// Is the User authenticated
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Creates a new Connection Object form an TcpClient
        /// </summary>
        /// <param name="client">TcpClient</param>
        /// <param name="stream">Stream, will be used from Client if stream is null</param>
        public Connection(TcpClient client, Stream stream = null)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            
            // Both the reader and the writer share this one stream.
            var s = stream ?? client.GetStream();
            
            _reader = new StreamReader(s);
            _writer = new StreamWriter(s);
        }

        /// <summary>
        /// Write a message as one line to the Client
        /// </summary>
        /// <param name="message">Message</param>
        public async Task WriteAsync(string message)
        {
            // WriteLineAsync only buffers the text; the flush below puts it on the wire so the
            // client gets the line straight away.
            await _writer.WriteLineAsync(message);
            await _writer.FlushAsync();
        }

        /// <summary>
        /// Read one Line from the Client
        /// </summary>
        public async Task<string> ReadAsync()
        {
            // Gives null once the remote side has closed the stream, so callers must treat null as
            // a disconnect.
            return await _reader.ReadLineAsync();
        }

        /// <summary>
        /// Read everything up to the end of the stream from the Client
        /// </summary>
        public async Task<string> ReadAllAsync()
        {
            // Does not return until the peer closes its end; on a live connection this waits for
            // as long as the link stays open.
            return await _reader.ReadToEndAsync();
        }

        /// <summary>
        /// Close the Connection
        /// </summary>
        public void Close()
        {
            Client.Close();
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything; with no finalizer there is nothing for a
        /// false call to clean up.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            
            // Disposing the reader and the writer also closes the shared stream underneath them,
            // so disposing a second time is harmless.
            _reader.Dispose();
            _writer.Dispose();
        }
    }
}
