/*
 * Reads one length-prefixed UTF-8 message from a pipe stream. The message starts with a 4-byte
 * length in the machine's byte order, as BitConverter writes it on the sending side, followed by
 * that many bytes. For example, "hi" arrives as the four length bytes for 2, then two data bytes.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Common.PipeCommunication
{
    public class NamedPipeStreamReader
    {
        private const int ReadBufferSize = 81920;

        private readonly PipeStream _pipeStream;

        public NamedPipeStreamReader(PipeStream stream)
        {
            _pipeStream = stream;
        }

        private async Task<int> ReadLengthAsync(CancellationToken cancellationToken)
        {
            // If the connection closes before any byte arrives, the length is 0, and
            // ReadMessageAsync then returns an empty string.
            int expectedLength = 4;
            byte[] lengthBuffer = new byte[expectedLength];

            int length = await _pipeStream.ReadAsync(lengthBuffer, 0, expectedLength, cancellationToken).ConfigureAwait(false);

            // no data means the connection has been closed
            if (length == 0)
                return 0;

            // all data should be read at once
            if (length != expectedLength)
                throw new InvalidOperationException($"Expected bytes count are {expectedLength} but read {length}");

            int messageLength = BitConverter.ToInt32(lengthBuffer, 0);
            return messageLength;
        }

        public async Task<string> ReadMessageAsync(CancellationToken cancellationToken)
        {
            int messageLength = await ReadLengthAsync(cancellationToken).ConfigureAwait(false);

            if (messageLength < 0)
                throw new InvalidOperationException($"Invalid message length {messageLength}");

            // the buffer grows only with the bytes actually received
            byte[] buffer = new byte[Math.Min(messageLength, ReadBufferSize)];
            using var data = new MemoryStream();
            int length = 0;

            while (length < messageLength)
            {
                // Reads in chunks of at most 81920 bytes. A 200000-byte message takes reads of
                // 81920, 81920 and 36160 bytes, or more reads if the pipe returns less per call.
                int read = await _pipeStream.ReadAsync(buffer, 0, Math.Min(buffer.Length, messageLength - length), cancellationToken).ConfigureAwait(false);
                // If the stream ends early, length stays short and the check below throws.
                if (read == 0)
                    break;

                data.Write(buffer, 0, read);
                length += read;
            }

            if (length != messageLength)
                throw new InvalidOperationException($"Expected bytes count are {messageLength} but read {length}");

            // GetBuffer can be longer than the data written, so only data.Length bytes are
            // decoded.
            return Encoding.UTF8.GetString(data.GetBuffer(), 0, (int)data.Length);
        }
    }
}
