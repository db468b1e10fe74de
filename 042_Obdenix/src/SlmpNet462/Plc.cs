using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Slmp;

namespace Obdenix.SlmpNet462
{
    /// <summary>
    /// A TcpClient that sends one request and reads one reply on its stream; InitAsync must finish
    /// before SendRequestAsync is used.
    /// </summary>
    public class Plc : TcpClient
    {
        public async Task InitAsync(IPAddress address, int port)
        {
            await ConnectAsync(address, port).ConfigureAwait(false);
        }

        public async Task<List<ushort>> SendRequestAsync(Request request, CancellationToken cancellationToken = default)
        {
            // Sized for 32 bytes plus two per requested item, so 10 words need 52 bytes. A longer
            // reply is rejected when it is parsed.
            var buffer = new byte[32 + request.Count * 2];

            var message = request.AsReadOnlyMemory();
            var stream = GetStream();

            // Sends only 9 + Length bytes. Any buffer bytes beyond that are never put on the wire.
            await stream
                .WriteAsync(message, 0, 9 + request.Length, cancellationToken)
                .ConfigureAwait(false);

            // A fixed 50 ms wait gives the controller time to answer.
            await Task.Delay(50, cancellationToken).ConfigureAwait(false);

            // The 9-byte header ends with the length of the rest, which is read in full, for a
            // write too, so no part of a reply is left for the next request.
            var dataLength = await ReadExactlyAsync(stream, buffer, 0, 9, cancellationToken).ConfigureAwait(false);

            if (dataLength == 0)
            {
                throw new NetworkCommunicationException("The remote host did not respond with any data.");
            }

            var rest = buffer[7] + (buffer[8] << 8);
            if (dataLength == 9 && rest <= buffer.Length - 9)
            {
                dataLength += await ReadExactlyAsync(stream, buffer, 9, rest, cancellationToken).ConfigureAwait(false);
            }

            var result = ParseResponse(new ArraySegment<byte>(buffer, 0, dataLength));

            // A write returns null instead of a list.
            return request.Command == RequestType.Write ? null : result;
        }

        private static async Task<int> ReadExactlyAsync(NetworkStream stream, byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var total = 0;
            while (total < count)
            {
                var read = await stream.ReadAsync(buffer, offset + total, count - total, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                total += read;
            }

            return total;
        }

        private static List<ushort> ParseResponse(IReadOnlyList<byte> buffer)
        {
            // The first byte must be 0xD0 or 0x00. That check runs before the size check, so it
            // reads index 0 even from a short reply.
            if (buffer[0] != 0xD0 && buffer[0] != 0x00)
            {
                throw new NetworkCommunicationException("The remote host did not respond with a valid request.");
            }

            if (buffer.Count < 11)
            {
                throw new NetworkCommunicationException("The remote host did not send a valid data package.");
            }

            // The reply length is held at offsets 7 and 8, low byte first, and counts the 2-byte
            // end code plus the data.
            var offset = 7;
            var length = buffer[offset] + (buffer[offset + 1] << 8);

            // The declared length must at least cover the end code and must fit within the bytes
            // actually received.
            if (length < 2 || offset + 2 + length > buffer.Count)
            {
                throw new NetworkCommunicationException("The remote host did not send a valid data package.");
            }

            offset += 2;

            var errorCode = buffer[offset] + (buffer[offset + 1] << 8);
            // A non-zero end code is turned into an SlmpException with a readable message.
            if (errorCode != 0)
            {
                throw SlmpException.Create(errorCode);
            }

            offset += 2;

            var result = new List<ushort>();
            // Each remaining pair of bytes becomes one little-endian ushort, and a trailing odd
            // byte is ignored. A length of 6 gives 2 values.
            while (length - 2 >= 2)
            {
                result.Add((ushort) (buffer[offset] + (buffer[offset + 1] << 8)));
                length -= 2;
                offset += 2;
            }

            return result;
        }

        private bool GetBitValue(byte[] data, int address)
        {
            // Two addresses share each byte, the even one in the high nibble. Shifting it left by
            // 4 and testing the sign looks at the int result.
            var result = data[address / 2] << address % 2 * 4;
            return result < 0;
        }
    }
}
