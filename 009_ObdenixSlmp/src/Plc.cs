/*
 * Sends one SLMP request over a TCP connection and turns the reply into a list of 16-bit values.
 * InitAsync must connect first, since every later call reads and writes through the stream of the
 * inherited TcpClient. SendRequestAsync writes the frame from Request, reads the nine-byte header
 * to learn the reply length, reads the rest, and hands the buffer to ParseResponse, which checks
 * the header and end code.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Slmp
{
    public class Plc : TcpClient
    {
        public async Task InitAsync(IPAddress address, int port)
        {
            await ConnectAsync(address, port).ConfigureAwait(false);
        }

        public async Task<List<ushort>> SendRequestAsync(Request request, CancellationToken cancellationToken)
        {
            // The buffer holds the reply header plus two bytes per requested point. A reply longer
            // than this is rejected when it is parsed.
            var buffer = new byte[32 + (request.Count * 2)];
            var requestBytes = request.AsReadOnlyMemory();

            // 9 + Length is the whole frame, because the length field in bytes 7 and 8 counts only
            // the bytes after it; for a read that is 9 + 12 = 21 bytes.
            await GetStream().WriteAsync(requestBytes, 0, 9 + request.Length, cancellationToken).ConfigureAwait(false);
            // The short pause gives the controller time to answer.
            await Task.Delay(50, cancellationToken).ConfigureAwait(false);

            if (await ReadExactlyAsync(buffer, 0, 9, cancellationToken).ConfigureAwait(false) == 0)
                throw new NetworkCommunicationException("The remote host did not respond with any data.");

            // Bytes 7 and 8 of the reply hold the little-endian length of what follows, end code
            // included.
            var dataLength = buffer[7] + (buffer[8] << 8);
            if (dataLength <= buffer.Length - 9)
                await ReadExactlyAsync(buffer, 9, dataLength, cancellationToken).ConfigureAwait(false);

            var parsedResponse = ParseResponse(buffer);

            // A write returns null instead of a value list, so callers must allow for null.
            return request.Command == RequestType.Write ? null : parsedResponse;
        }

        /// <summary>
        /// Loops because a single ReadAsync may return fewer bytes than asked; it stops early only
        /// when the stream reports end of data, so a result below count means the connection
        /// closed.
        /// </summary>
        private async Task<int> ReadExactlyAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var total = 0;
            while (total < count)
            {
                var read = await GetStream().ReadAsync(buffer, offset + total, count - total, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                    break;
                total += read;
            }

            return total;
        }

        private static List<ushort> ParseResponse(IReadOnlyList<byte> buffer)
        {
            if (buffer[0] != 208 && buffer[0] != 0)
                throw new NetworkCommunicationException("The remote host did not respond with a valid request.");

            var position = 7;
            var lenght = buffer[position] + (buffer[position + 1] << 8);
            // The length must cover at least the two-byte end code. Example: reading 3 words gives
            // 2 + 6 = 8 with a 38-byte buffer, and 8 is within 38 - 10.
            if (lenght < 2 || lenght > buffer.Count - (position + 3))
                throw new NetworkCommunicationException("The remote host did not send a valid data package.");

            position += 2;

            var returnCode = buffer[position] + (buffer[position + 1] << 8);
            if (returnCode != 0)
                throw SlmpException.Create(returnCode);

            position += 2;

            var valueList = new List<ushort>();
            // Each pass takes one little-endian word; a length of 8 yields 3 values, stopping when
            // the 2 end-code bytes remain.
            for (; lenght - 2 > 0; lenght -= 2)
            {
                valueList.Add((ushort)(buffer[position] + (buffer[position + 1] << 8)));
                position += 2;
            }

            return valueList;
        }

        private bool GetBitValue(byte[] data, int address)
        {
            var isSet = ((data[(address / 2)] << ((address % 2 * 4))) < 0);
            return isSet;
        }
    }
}
