/*
 * Pairs a NamedPipeStreamReader and a NamedPipeStreamWriter over the same pipe stream, so one
 * object can send and receive framed messages. The wrapper takes ownership of the stream: Close
 * and Dispose both act on the stream itself, so disposing the wrapper ends the connection.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.PipeCommunication
{
    public class NamedPipeStreamWrapper : IDisposable
    {
        private readonly PipeStream _pipeStream;
        private readonly NamedPipeStreamReader _reader;
        private readonly NamedPipeStreamWriter _writer;
        private bool _disposed;

        public NamedPipeStreamWrapper(PipeStream stream)
        {
            _pipeStream = stream;
            _reader = new NamedPipeStreamReader(_pipeStream);
            _writer = new NamedPipeStreamWriter(_pipeStream);
        }

        public Task<string> ReadMessageAsync(CancellationToken cancellationToken)
        {
            return _reader.ReadMessageAsync(cancellationToken);
        }

        public Task WriteMessageAsync(string message, CancellationToken cancellationToken)
        {
            return _writer.WriteMessageAsync(message, cancellationToken);
        }

        /// <summary>
        /// Blocks until the other end has read everything written. The call has an effect only on
        /// Windows.
        /// </summary>
        public void WaitForPipeDrain()
        {
            _writer.WaitForPipeDrain();
        }

        public void Close()
        {
            _pipeStream.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so this wrapper disposes the stream at most
            // once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _pipeStream?.Dispose();
            }

            _disposed = true;
        }
    }
}
