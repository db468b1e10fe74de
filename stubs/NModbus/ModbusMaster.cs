// Stand-in for NModbus: a small Modbus TCP master (MBAP framing, function codes 1-6, 15 and 16)
// over the TcpClient the caller connected. The device on the other end is not part of it.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NModbus
{
    public interface IModbusMaster : IDisposable
    {
        Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte exceptionCode)
            : base($"Modbus slave exception {exceptionCode} for function code {functionCode & 0x7F}.")
        {
        }
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client) => new ModbusIpMaster(client);
    }

    internal sealed class ModbusIpMaster : IModbusMaster
    {
        private readonly TcpClient _client;
        private readonly object _lock = new object();
        private ushort _transactionId;

        public ModbusIpMaster(TcpClient client) => _client = client;

        public Task<bool[]> ReadCoilsAsync(byte slave, ushort start, ushort count) => Task.Run(() => ReadBits(slave, 1, start, count));

        public Task<bool[]> ReadInputsAsync(byte slave, ushort start, ushort count) => Task.Run(() => ReadBits(slave, 2, start, count));

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slave, ushort start, ushort count) => Task.Run(() => ReadRegisters(slave, 3, start, count));

        public Task<ushort[]> ReadInputRegistersAsync(byte slave, ushort start, ushort count) => Task.Run(() => ReadRegisters(slave, 4, start, count));

        public void WriteSingleCoil(byte slave, ushort address, bool value) => Send(slave, 5, Words(address, value ? (ushort)0xFF00 : (ushort)0));

        public void WriteSingleRegister(byte slave, ushort address, ushort value) => Send(slave, 6, Words(address, value));

        public void WriteMultipleCoils(byte slave, ushort start, bool[] data)
        {
            var bytes = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i]) bytes[i / 8] |= (byte)(1 << (i % 8));
            }
            var pdu = new byte[5 + bytes.Length];
            Words(start, (ushort)data.Length).CopyTo(pdu, 0);
            pdu[4] = (byte)bytes.Length;
            bytes.CopyTo(pdu, 5);
            Send(slave, 15, pdu);
        }

        public void WriteMultipleRegisters(byte slave, ushort start, ushort[] data)
        {
            var pdu = new byte[5 + data.Length * 2];
            Words(start, (ushort)data.Length).CopyTo(pdu, 0);
            pdu[4] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[5 + i * 2] = (byte)(data[i] >> 8);
                pdu[6 + i * 2] = (byte)data[i];
            }
            Send(slave, 16, pdu);
        }

        private bool[] ReadBits(byte slave, byte function, ushort start, ushort count)
        {
            var reply = Send(slave, function, Words(start, count));
            var result = new bool[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = (reply[1 + i / 8] & (1 << (i % 8))) != 0;
            }
            return result;
        }

        private ushort[] ReadRegisters(byte slave, byte function, ushort start, ushort count)
        {
            var reply = Send(slave, function, Words(start, count));
            var result = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = (ushort)((reply[1 + i * 2] << 8) | reply[2 + i * 2]);
            }
            return result;
        }

        private static byte[] Words(ushort first, ushort second) =>
            new[] { (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second };

        /// <summary>Sends one request and returns the reply's data after its function code.</summary>
        private byte[] Send(byte slave, byte function, byte[] data)
        {
            lock (_lock)
            {
                NetworkStream stream = _client.GetStream();
                ushort id = ++_transactionId;
                var frame = new byte[8 + data.Length];
                frame[0] = (byte)(id >> 8);
                frame[1] = (byte)id;
                frame[4] = (byte)((data.Length + 2) >> 8);
                frame[5] = (byte)(data.Length + 2);
                frame[6] = slave;
                frame[7] = function;
                data.CopyTo(frame, 8);
                stream.Write(frame, 0, frame.Length);

                var header = ReadExactly(stream, 7);
                int length = (header[4] << 8) | header[5];
                var body = ReadExactly(stream, length - 1);
                if ((body[0] & 0x80) != 0)
                {
                    throw new SlaveException(body[0], body.Length > 1 ? body[1] : (byte)0);
                }
                return body[1..];
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new IOException("The Modbus connection was closed.");
                read += n;
            }
            return buffer;
        }

        public void Dispose() { }
    }
}
