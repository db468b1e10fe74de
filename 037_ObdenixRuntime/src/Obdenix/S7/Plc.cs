using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.S7
{
    /// <summary>
    /// A Siemens S7 PLC reached over ISO-on-TCP (port 102): connection setup (COTP and S7 setup
    /// communication) and the read/write-variable services for inputs, outputs, flags, data blocks,
    /// counters and timers. Methods that transfer data return 0 on success, else an
    /// <see cref="ErrorCode"/> value.
    /// </summary>
    public class Plc : IDisposable
    {
        public const int IsoTcpPort = 102;

        private const int AreaCounter = 0x1C;
        private const int AreaTimer = 0x1D;
        private const int WordLenBit = 0x01;
        private const int WordLenByte = 0x02;

        private TcpClient _client;
        private NetworkStream _stream;
        private int _pduLength = 240;
        private ushort _pduReference;

        public Plc(string ip, short rack, short slot)
        {
            IPAddress = ip;
            Rack = rack;
            Slot = slot;
        }

        public string IPAddress { get; }

        public short Rack { get; }

        public short Slot { get; }

        public int Timeout { get; set; } = 3000;

        public bool Connected => _client?.Connected == true && _stream != null;

        /// <summary>True when a TCP connection to the PLC's ISO-on-TCP port can be opened.</summary>
        public async Task<bool> CheckConnectionAsync()
        {
            try
            {
                using var probe = new TcpClient();
                var connect = probe.ConnectAsync(IPAddress, IsoTcpPort);
                return await Task.WhenAny(connect, Task.Delay(Timeout)).ConfigureAwait(false) == connect && probe.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Connects and negotiates the PDU size with the PLC.</summary>
        public async Task<ErrorCode> OpenAsync()
        {
            Disconnect();
            try
            {
                _client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout };
                var connect = _client.ConnectAsync(IPAddress, IsoTcpPort);
                if (await Task.WhenAny(connect, Task.Delay(Timeout)).ConfigureAwait(false) != connect || !_client.Connected)
                {
                    Disconnect();
                    return ErrorCode.IpAddressNotAvailable;
                }

                _stream = _client.GetStream();

                byte tsap = (byte)(Rack * 0x20 + Slot);
                var connectionRequest = Exchange(new byte[]
                {
                    0x03, 0x00, 0x00, 0x16, 0x11, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00,
                    0xC0, 0x01, 0x0A, 0xC1, 0x02, 0x01, 0x00, 0xC2, 0x02, 0x03, tsap
                });
                if (connectionRequest.Length < 6 || connectionRequest[5] != 0xD0)
                {
                    Disconnect();
                    return ErrorCode.ConnectionError;
                }

                var setup = Exchange(new byte[]
                {
                    0x03, 0x00, 0x00, 0x19, 0x02, 0xF0, 0x80, 0x32, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x08,
                    0x00, 0x00, 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x03, 0xC0
                });
                if (setup.Length < 27 || setup[17] != 0 || setup[18] != 0)
                {
                    Disconnect();
                    return ErrorCode.WrongCpuType;
                }

                _pduLength = (setup[25] << 8) | setup[26];
                return ErrorCode.NoError;
            }
            catch (Exception)
            {
                Disconnect();
                return ErrorCode.ConnectionError;
            }
        }

        public void Disconnect()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }

        public void Dispose() => Disconnect();

        public int DbRead(int dbNumber, int start, int size, int wordLen, byte[] buffer) => ReadArea(0x84, dbNumber, start, size, wordLen, buffer);
        public int DbWrite(int dbNumber, int start, int size, byte[] buffer) => WriteArea(0x84, dbNumber, start, size, WordLenByte, buffer);
        public int EbRead(int start, int size, byte[] buffer) => ReadArea(0x81, 0, start, size, WordLenByte, buffer);
        public int EbWrite(int start, int size, byte[] buffer) => WriteArea(0x81, 0, start, size, WordLenByte, buffer);
        public int AbRead(int start, int size, byte[] buffer) => ReadArea(0x82, 0, start, size, WordLenByte, buffer);
        public int AbWrite(int start, int size, byte[] buffer) => WriteArea(0x82, 0, start, size, WordLenByte, buffer);
        public int MbRead(int start, int size, byte[] buffer) => ReadArea(0x83, 0, start, size, WordLenByte, buffer);
        public int MbWrite(int start, int size, byte[] buffer) => WriteArea(0x83, 0, start, size, WordLenByte, buffer);

        /// <summary>Reads counters; each counter value is two bytes, big-endian.</summary>
        public int CtRead(int start, int amount, ushort[] buffer) => ReadWords(AreaCounter, start, amount, buffer);

        /// <summary>Reads timers; each timer value is two bytes, big-endian.</summary>
        public int TmRead(int start, int amount, ushort[] buffer) => ReadWords(AreaTimer, start, amount, buffer);

        private int ReadWords(int area, int start, int amount, ushort[] buffer)
        {
            var raw = new byte[amount * 2];
            int result = ReadArea(area, 0, start, amount, area, raw);
            if (result == 0)
            {
                for (int i = 0; i < amount && i < buffer.Length; i++)
                {
                    buffer[i] = (ushort)((raw[i * 2] << 8) | raw[i * 2 + 1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads <paramref name="amount"/> elements of the word length (1 bit, 2 byte, 0x1C counter,
        /// 0x1D timer) from the area, splitting requests larger than the PDU allows.
        /// </summary>
        public int ReadArea(int area, int dbNumber, int start, int amount, int wordLen, byte[] buffer)
        {
            if (!Connected) return (int)ErrorCode.ConnectionError;

            int elementSize = ElementSize(area, wordLen);
            int maxElements = Math.Max(1, (_pduLength - 18) / elementSize);
            int done = 0;
            while (done < amount)
            {
                int count = Math.Min(amount - done, maxElements);
                var request = BuildRequest(0x04, area, dbNumber, Address(area, wordLen, start + done), count, wordLen, null);
                byte[] reply;
                try
                {
                    reply = Exchange(request);
                }
                catch (Exception)
                {
                    return (int)ErrorCode.ReadData;
                }

                if (reply.Length < 25 || reply[21] != 0xFF)
                {
                    return (int)ErrorCode.ReadData;
                }

                int bytes = count * elementSize;
                if (reply.Length < 25 + bytes) return (int)ErrorCode.WrongNumberReceivedBytes;
                Array.Copy(reply, 25, buffer, done * elementSize, bytes);
                done += count;
            }
            return 0;
        }

        /// <summary>Writes <paramref name="amount"/> elements of the word length to the area.</summary>
        public int WriteArea(int area, int dbNumber, int start, int amount, int wordLen, byte[] buffer)
        {
            if (!Connected) return (int)ErrorCode.ConnectionError;

            int elementSize = ElementSize(area, wordLen);
            int maxElements = Math.Max(1, (_pduLength - 35) / elementSize);
            int done = 0;
            while (done < amount)
            {
                int count = Math.Min(amount - done, maxElements);
                var data = new byte[count * elementSize];
                Array.Copy(buffer, done * elementSize, data, 0, data.Length);
                var request = BuildRequest(0x05, area, dbNumber, Address(area, wordLen, start + done), count, wordLen, data);
                byte[] reply;
                try
                {
                    reply = Exchange(request);
                }
                catch (Exception)
                {
                    return (int)ErrorCode.WriteData;
                }

                if (reply.Length < 22 || reply[21] != 0xFF)
                {
                    return (int)ErrorCode.WriteData;
                }
                done += count;
            }
            return 0;
        }

        public string ErrorText(int error) =>
            Enum.IsDefined(typeof(ErrorCode), error) ? ((ErrorCode)error).ToString() : $"Error {error}";

        private static int ElementSize(int area, int wordLen) =>
            area == AreaCounter || area == AreaTimer || wordLen == AreaCounter || wordLen == AreaTimer ? 2 : 1;

        /// <summary>Bit addresses are passed as they are; byte addresses become bit addresses.</summary>
        private static int Address(int area, int wordLen, int start) =>
            wordLen == WordLenBit || area == AreaCounter || area == AreaTimer ? start : start * 8;

        private byte[] BuildRequest(byte function, int area, int dbNumber, int address, int count, int wordLen, byte[] data)
        {
            int dataLength = data == null ? 0 : 4 + data.Length;
            int length = 31 + dataLength;
            var frame = new byte[length];
            var header = new byte[] { 0x03, 0x00, (byte)(length >> 8), (byte)length, 0x02, 0xF0, 0x80, 0x32, 0x01, 0x00, 0x00 };
            header.CopyTo(frame, 0);
            _pduReference++;
            frame[11] = (byte)(_pduReference >> 8);
            frame[12] = (byte)_pduReference;
            frame[13] = 0x00;
            frame[14] = 0x0E;
            frame[15] = (byte)(dataLength >> 8);
            frame[16] = (byte)dataLength;
            frame[17] = function;
            frame[18] = 0x01;
            frame[19] = 0x12;
            frame[20] = 0x0A;
            frame[21] = 0x10;
            frame[22] = (byte)(area == AreaCounter || area == AreaTimer ? area : wordLen);
            frame[23] = (byte)(count >> 8);
            frame[24] = (byte)count;
            frame[25] = (byte)(dbNumber >> 8);
            frame[26] = (byte)dbNumber;
            frame[27] = (byte)area;
            frame[28] = (byte)(address >> 16);
            frame[29] = (byte)(address >> 8);
            frame[30] = (byte)address;
            if (data != null)
            {
                bool bit = wordLen == WordLenBit;
                int bits = bit ? data.Length : data.Length * 8;
                frame[31] = 0x00;
                frame[32] = (byte)(bit ? 0x03 : 0x04);
                frame[33] = (byte)(bits >> 8);
                frame[34] = (byte)bits;
                data.CopyTo(frame, 35);
            }
            return frame;
        }

        /// <summary>Sends one TPKT frame and returns the reply frame.</summary>
        private byte[] Exchange(byte[] request)
        {
            _stream.Write(request, 0, request.Length);
            var header = ReadExactly(4);
            int length = (header[2] << 8) | header[3];
            var reply = new byte[length];
            header.CopyTo(reply, 0);
            ReadExactly(length - 4).CopyTo(reply, 4);
            return reply;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0) throw new System.IO.IOException("The PLC closed the connection.");
                read += n;
            }
            return buffer;
        }
    }
}
