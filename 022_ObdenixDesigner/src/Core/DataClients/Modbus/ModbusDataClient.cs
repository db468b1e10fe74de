/*
 * Wraps a Modbus TCP connection built with NModbus and reads coils, discrete inputs, holding
 * registers or input registers from one unit. Each read first calls ReconnectAsync. Under a
 * one-slot semaphore, it drops a disconnected TcpClient and opens a fresh one through
 * ConnectAsync. Raw values come back as ushort arrays, and the public ReadAsync turns them into
 * floats, directly for bit reads or through ModbusHelper for registers. Close or Dispose releases
 * the master, socket and semaphore.
 */
using NModbus;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Designer.Core.DataClients.Modbus
{
    public class ModbusDataClient : IDisposable
    {
        private TcpClient _tcpClient;
        /// <summary>
        /// One slot, so connecting and reconnecting never overlap; SemaphoreSlim is not reentrant,
        /// hence the semaphoreHandled flag on ConnectAsync.
        /// </summary>
        private SemaphoreSlim _connectionSemaphore;

        public string Hostname { get; private set; }
        public int Port { get; private set; }
        public byte UnitId { get; private set; }
        public IModbusMaster ModbusMaster { get; private set; }
        /// <summary>
        /// False while no client exists; TcpClient.Connected reflects the last socket operation, so
        /// a dropped peer may still read as connected.
        /// </summary>
        public bool Connected => _tcpClient?.Connected ?? false;

        public ModbusDataClient()
        {
            _connectionSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Pass semaphoreHandled only when the caller already holds _connectionSemaphore, as
        /// ReconnectAsync does; waiting again on the single slot would never return.
        /// </summary>
        public async Task ConnectAsync(string hostname, int port, byte unitId, bool semaphoreHandled = false)
        {
            Hostname = hostname;
            Port = port;
            UnitId = unitId;
            try
            {
                if (!semaphoreHandled)
                {
                    await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                }
                while (!Connected)
                {
                    try
                    {
                        // Disposes any previous master and socket before building new ones, so the
                        // old pair is released first.
                        _tcpClient?.Dispose();
                        _tcpClient = null;
                        ModbusMaster?.Dispose();
                        ModbusMaster = null;

                        // These timeouts apply to sends and receives on the socket, not to the
                        // connect call itself.
                        _tcpClient = new TcpClient
                        {
                            SendTimeout = 2000,
                            ReceiveTimeout = 2000
                        };

                        await _tcpClient.ConnectAsync(Hostname, Port).ConfigureAwait(false);

                        var modbusFactory = new ModbusFactory();
                        ModbusMaster = modbusFactory.CreateMaster(_tcpClient);
                    }
                    catch (Exception)
                    {
                        // Any failure, whether connecting or creating the master, ends the loop
                        // with a localized message naming host and port; the underlying exception
                        // is not attached.
                        throw new MessageException(ResourcesHelper.GetValue("ModbusDataClient_ModbusConnectionTo_0__1_failed", hostname, port));
                    }
                }
            }
            finally
            {
                if (!semaphoreHandled)
                {
                    _connectionSemaphore.Release();
                }
            }
        }

        public async Task<bool> ReconnectAsync()
        {
            try
            {
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);
                // A client that exists but reports not connected is discarded, so the branch below
                // rebuilds it from the stored host, port and unit.
                if (_tcpClient != null && !Connected)
                {
                    ModbusMaster?.Dispose();
                    ModbusMaster = null;

                    _tcpClient?.Dispose();
                    _tcpClient = null;
                }

                if (_tcpClient == null)
                {
                    await ConnectAsync(Hostname, Port, UnitId, true).ConfigureAwait(false);
                }
                return Connected;
            }
            finally
            {
                _connectionSemaphore.Release();
            }

        }

        /// <summary>
        /// Function codes 1 and 2 yield 0 or 1 per point; 3 and 4 pass the raw registers to
        /// ModbusHelper.Convert with the given format, sign and byte order.
        /// </summary>
        public async Task<float[]> ReadAsync(ushort functionCode, ushort startAddress, ushort numberOfDatapoints, DataFormat dataFormat, bool signed, ByteOrder byteOrder)
        {
            var result = await ReadAsync(functionCode, startAddress, numberOfDatapoints).ConfigureAwait(false);
            switch (functionCode)
            {
                case 1:
                case 2:
                    return result.ForEach(s => (float)s).ToArray();
                case 3:
                case 4:
                    return Helpers.ModbusHelper.Convert(result, dataFormat, signed, byteOrder);
                default:
                    return result.ForEach(s => (float)s).ToArray();
            }
        }

        private async Task<ushort[]> ReadAsync(ushort functionCode, ushort startAddress, ushort numberOfDatapoints)
        {
            // Raised when ReconnectAsync returns without a connected client; a failed connect
            // attempt instead throws its own message from ConnectAsync.
            if (!await ReconnectAsync().ConfigureAwait(false))
            {
                throw new MessageException($"Could not connect to {Hostname}:{Port}.");
            }

            // A function code other than 1 to 4 has no arm here, so the switch expression throws
            // SwitchExpressionException.
            return functionCode switch
            {
                1 => await ReadCoilsAsync(startAddress, numberOfDatapoints),
                2 => await ReadInputsAsync(startAddress, numberOfDatapoints),
                3 => await ReadHoldingRegistersAsync(startAddress, numberOfDatapoints),
                4 => await ReadInputRegistersAsync(startAddress, numberOfDatapoints),
            };
        }

        private async Task<ushort[]> ReadCoilsAsync(ushort startAddress, ushort numberOfDatapoints)
        {
            var response = await ModbusMaster.ReadCoilsAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
            // Bits become 1 or 0, so every read kind returns the same ushort array shape.
            return response.ForEach(r => r ? (ushort)1 : (ushort)0).ToArray();
        }

        private async Task<ushort[]> ReadInputsAsync(ushort startAddress, ushort numberOfDatapoints)
        {
            var response = await ModbusMaster.ReadInputsAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
            return response.ForEach(r => r ? (ushort)1 : (ushort)0).ToArray();
        }

        private async Task<ushort[]> ReadHoldingRegistersAsync(ushort startAddress, ushort numberOfDatapoints)
        {
            return await ModbusMaster.ReadHoldingRegistersAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
        }

        private async Task<ushort[]> ReadInputRegistersAsync(ushort startAddress, ushort numberOfDatapoints)
        {
            return await ModbusMaster.ReadInputRegistersAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
        }

        public void Close()
        {
            _tcpClient?.Close();
            Dispose();
        }

        public async void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fields are set to null after disposal, including the semaphore, so connecting or reading
        /// afterwards fails.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ModbusMaster?.Dispose();
                ModbusMaster = null;

                _tcpClient?.Dispose();
                _tcpClient = null;

                _connectionSemaphore?.Dispose();
                _connectionSemaphore = null;
            }
        }
    }
}
