// Stand-in for a Mitsubishi PLC (a device these machines lack): listens on 127.0.0.1 only, keeps
// an in-memory device table and answers the binary 3E read/write frames that Obdenix.Slmp sends.
using System.Net;
using System.Net.Sockets;

namespace SlmpPlcSimulator
{
    public sealed class PlcSimulator : IDisposable
    {
        /// <summary>End code sent for an address at or past <see cref="Capacity"/>.</summary>
        public const ushort InvalidAddressEndCode = 0xC056;

        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly Dictionary<(byte Device, uint Address), ushort> _table = new();
        private readonly CancellationTokenSource _stop = new();

        public int Capacity { get; set; } = 10000;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public ushort this[byte device, uint address]
        {
            get { lock (_table) return _table.TryGetValue((device, address), out var v) ? v : (ushort)0; }
            set { lock (_table) _table[(device, address)] = value; }
        }

        public PlcSimulator Start()
        {
            _listener.Start();
            _ = AcceptLoopAsync();
            return this;
        }

        private async Task AcceptLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
                catch (Exception) { return; }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var header = new byte[9];
                try
                {
                    while (await ReadExactlyAsync(stream, header))
                    {
                        var body = new byte[header[7] | header[8] << 8];
                        if (!await ReadExactlyAsync(stream, body))
                            return;
                        var reply = Answer(body);
                        await stream.WriteAsync(reply, _stop.Token);
                    }
                }
                catch (Exception) { }
            }
        }

        private async Task<bool> ReadExactlyAsync(NetworkStream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = await stream.ReadAsync(buffer.AsMemory(read), _stop.Token);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        // body: timer(2) command(2) subcommand(2) address(3) device(1) count(2) data...
        private byte[] Answer(byte[] body)
        {
            var command = body[2] | body[3] << 8;
            var bitWise = (body[4] | body[5] << 8) == 1;
            var address = (uint)(body[6] | body[7] << 8 | body[8] << 16);
            var device = body[9];
            var count = body[10] | body[11] << 8;
            if (address + count > Capacity)
                return Reply(InvalidAddressEndCode, []);

            var data = new List<byte>();
            for (var i = 0; i < count; i++)
            {
                var point = (uint)(address + i);
                if (command == 0x0401)
                {
                    var value = this[device, point];
                    if (!bitWise)
                    {
                        data.Add((byte)value);
                        data.Add((byte)(value >> 8));
                    }
                    else if (i % 2 == 0)
                        data.Add((byte)((value & 1) << 4));
                    else
                        data[^1] |= (byte)(value & 1);
                }
                else if (bitWise)
                    this[device, point] = (ushort)(body[12 + i / 2] >> (i % 2 == 0 ? 4 : 0) & 1);
                else
                    this[device, point] = (ushort)(body[12 + i * 2] | body[13 + i * 2] << 8);
            }
            return Reply(0, data);
        }

        private static byte[] Reply(ushort endCode, IReadOnlyList<byte> data)
        {
            var length = 2 + data.Count;
            var reply = new List<byte> { 0xD0, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00, (byte)length, (byte)(length >> 8), (byte)endCode, (byte)(endCode >> 8) };
            reply.AddRange(data);
            return reply.ToArray();
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
        }
    }
}
