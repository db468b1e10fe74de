using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.PipeCommunication
{
    /// <summary>
    /// Writes the framing that NamedPipeStreamReader expects: a 4-byte length prefix followed by
    /// the UTF-8 payload.
    /// </summary>
    public class NamedPipeStreamWriter
    {
        private readonly PipeStream _pipeStream;

        public NamedPipeStreamWriter(PipeStream stream)
        {
            _pipeStream = stream;
        }

        public async Task WriteMessageAsync(string message, CancellationToken cancellationToken)
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);

            // since each client contains its own instance of NamedPipeStreamWrapper it is safe to create a new byte buffer per request
            byte[] messageLengthBytes = BitConverter.GetBytes(messageBytes.Length);
            // Prefix and payload go out in a single write, so the reader does not see the prefix
            // arrive on its own.
            byte[] buffer = new byte[messageBytes.Length + 4];
            messageLengthBytes.CopyTo(buffer, 0);
            messageBytes.CopyTo(buffer, 4);

            await _pipeStream.WriteAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
            await _pipeStream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        // Wait for the pipe to drain (all data to be read)
        public void WaitForPipeDrain()
        {
            // Windows only: elsewhere the call throws and the pipe has nothing to wait for.
            if (OperatingSystem.IsWindows()) _pipeStream.WaitForPipeDrain();
        }
    }
}
