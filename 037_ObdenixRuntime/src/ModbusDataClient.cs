using NModbus;
using System.Net.Sockets;
using Log = Obdenix.Common.Logging.Log;

namespace Obdenix.Runtime;

/// <summary>
/// This class handles the access and communication to the provided Modbus device.
/// </summary>
public class ModbusDataClient : IDisposable
{
    #region Properties

    /// <summary>
    /// IP address or hostname.
    /// </summary>
    public string Hostname { get; private set; }

    /// <summary>
    /// Port.
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// Unit ID of the Modbus device.
    /// </summary>
    public byte UnitId { get; private set; }

    /// <summary>
    /// Modbus interface which provides the methods to communicate with the Modbus device.
    /// </summary>
    public IModbusMaster ModbusMaster { get; private set; }

    /// <summary>
    /// Connection state of the Modbus client.
    /// </summary>
    public bool Connected => _tcpClient?.Connected ?? false;

    #endregion Properties

    #region Members

    private TcpClient _tcpClient;
    private SemaphoreSlim _connectionSemaphore;

    #endregion Members

    #region Constructor

    /// <summary>
    /// Creates a new Modbus TCP client.
    /// </summary>
    public ModbusDataClient()
    {
        // Only one caller at a time may connect or reconnect, so TCP client and master instances
        // are never replaced concurrently.
        _connectionSemaphore = new(1, 1);
    }

    #endregion Constructor

    #region Methods

    #region Public Methods

    /// <summary>
    /// Connects the client with the provided Modbus device.
    /// </summary>
    /// <param name="hostname">IP address or hostname.</param>
    /// <param name="port">Port.</param>
    /// <param name="unitId">Unit ID of the Modbus device.</param>
    /// <param name="semaphoreHandled">Boolean which determines whether the SemaphoreSlim is already awaited.</param>
    /// <returns></returns>
    public async Task ConnectAsync(string hostname, int port, byte unitId, bool semaphoreHandled = false)
    {
        Hostname = hostname;
        Port = port;
        UnitId = unitId;
        try
        {
            // ReconnectAsync already holds the semaphore when it calls this method, and
            // SemaphoreSlim is not reentrant, so waiting here again would deadlock.
            if (!semaphoreHandled)
                await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

            // With a value of 2, the method makes at most two attempts, and the second failure
            // throws. The log text says 5 seconds, but the real pause is 500 ms.
            int retries = 2;
            while (!Connected)
            {
                try
                {
                    // Leftovers from a failed attempt are released before a new socket is built.
                    _tcpClient?.Dispose();
                    _tcpClient = null;
                    ModbusMaster?.Dispose();
                    ModbusMaster = null;

                    // Initialize TCP client
                    _tcpClient = new TcpClient
                    {
                        SendTimeout = 2000,
                        ReceiveTimeout = 2000
                    };

                    // Set Modbus master
                    await _tcpClient.ConnectAsync(Hostname, Port).ConfigureAwait(false);
                    ModbusFactory factory = new();
                    // The master wraps this socket, so the master is valid only while _tcpClient
                    // is connected.
                    ModbusMaster = factory.CreateMaster(_tcpClient);
                }
                catch (Exception exc)
                {
                    _ = exc;
                    Log.Warning($"Modbus connection to {hostname}:{port} failed. Try again in 5 seconds.");
                    retries--;
                    if (retries == 0)
                    {
                        string message = $"Modbus connection to '{hostname}:{port}' failed. No retry is triggered.";
                        Log.Error(message);
                        throw new MessageException(message);
                    }
                    await Task.Delay(500).ConfigureAwait(false);
                }
            }
            Log.Verbose($"Modbus connection to {hostname}:{port} established.");
        }
        finally
        {
            // The semaphore is released only when this method acquired it, which keeps the count
            // balanced for ReconnectAsync.
            if (!semaphoreHandled)
                _connectionSemaphore.Release();
        }
    }

    /// <summary>
    /// Reconnects the client with the Modbus device, if the connection was lost.
    /// Old, unused objects are getting delted.
    /// </summary>
    /// <returns>True, if reconnection was successful.</returns>
    public async Task<bool> ReconnectAsync()
    {
        try
        {
            await _connectionSemaphore.WaitAsync().ConfigureAwait(false);

            // Release old connection if no properties are set or it is already deprecated
            if (_tcpClient != null && !Connected)
            {
                ModbusMaster?.Dispose();
                ModbusMaster = null;
                _tcpClient?.Dispose();
                _tcpClient = null;
            }

            // Try to connect if tcpClient is null (not configured)
            if (_tcpClient == null)
            {
                // Reuses the endpoint stored by the last ConnectAsync. If that method never ran,
                // Hostname is null and the connect fails.
                await ConnectAsync(Hostname, Port, UnitId, semaphoreHandled: true).ConfigureAwait(false);
            }

            // A connection that is still alive is reused without any network traffic.
            return Connected;
        }
        finally
        {
            _connectionSemaphore.Release();
        }
    }

    /// <summary>
    /// Read a specified number of Modbus registers.
    /// </summary>
    /// <param name="functionCode">Function code (1: read coils, 2: read discrete inputs, 3: read holding registers, 4: read input registers).</param>
    /// <param name="startAddress">Start address from which should be read.</param>
    /// <param name="numberOfDatapoints">Number of registers which should be read.</param>
    /// <param name="dataFormat">Data type of the response.</param>
    /// <param name="signed">Indicates whether the value is signed.</param>
    /// <param name="byteOrder">Byte order of the response.</param>
    /// <returns>An array with the values.</returns>
    public async Task<float[]> ReadAsync(ushort functionCode, ushort startAddress, ushort numberOfDatapoints, DataFormat dataFormat, bool signed, ByteOrder byteOrder)
    {
        ushort[] registerArray = await ReadAsync(functionCode, startAddress, numberOfDatapoints).ConfigureAwait(false);
        // Coils and discrete inputs become 0 or 1, and registers are decoded by format and byte
        // order. Other codes fall through as raw values.
        return functionCode switch
        {
            1 or 2 =>
                [.. registerArray.ForEach(s => (float)s)],
            3 or 4 =>
                ModbusHelper.Convert(registerArray, dataFormat, signed, byteOrder),
            _ =>
                [.. registerArray.ForEach(s => (float)s)],
        };
    }

    /// <summary>
    /// Read a specified number of Modbus registers.
    /// </summary>
    /// <param name="functionCode">Function code (1: read coils, 2: read discrete inputs, 3: read holding registers, 4: read input registers).</param>
    /// <param name="startAddress">Start address from which should be read.</param>
    /// <param name="numberOfDatapoints">Number of registers which should be read.</param>
    /// <returns></returns>
    private async Task<ushort[]> ReadAsync(ushort functionCode, ushort startAddress, ushort numberOfDatapoints)
    {
        // Every read first ensures a connection, and a failed connect returns an empty array
        // instead of throwing.
        if (!await ReconnectAsync().ConfigureAwait(false))
        {
            Log.Error($"Could not connect to {Hostname}:{Port}.");
            return [];
        }
        // This switch has no default arm, so any code other than 1 to 4 throws
        // SwitchExpressionException after the connect.
        return functionCode switch
        {
            1 => await ReadCoilsAsync(startAddress, numberOfDatapoints),
            2 => await ReadInputsAsync(startAddress, numberOfDatapoints),
            3 => await ReadHoldingRegistersAsync(startAddress, numberOfDatapoints),
            4 => await ReadInputRegistersAsync(startAddress, numberOfDatapoints),
        };
    }

    #region Helper Methods

    /// <summary>
    /// Read coils.
    /// </summary>
    /// <param name="startAddress">Address to start reading.</param>
    /// <param name="numberOfDatapoints">Number of points which should be read.</param>
    /// <returns>An array with the values.</returns>
    private async Task<ushort[]> ReadCoilsAsync(ushort startAddress, ushort numberOfDatapoints)
    {
        // Each coil becomes one ushort, so the result length equals numberOfDatapoints.
        return (await ModbusMaster.ReadCoilsAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false)).ForEach(r => r == true ? (ushort)1 : (ushort)0).ToArray();
    }

    /// <summary>
    /// Read input discretes.
    /// </summary>
    /// <param name="startAddress">Address to start reading.</param>
    /// <param name="numberOfDatapoints">Number of points which should be read.</param>
    /// <returns>An array with the values.</returns>
    private async Task<ushort[]> ReadInputsAsync(ushort startAddress, ushort numberOfDatapoints)
    {
        return (await ModbusMaster.ReadInputsAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false)).ForEach(r => r == true ? (ushort)1 : (ushort)0).ToArray();
    }

    /// <summary>
    /// Read holding registers.
    /// </summary>
    /// <param name="startAddress">Address to start reading.</param>
    /// <param name="numberOfDatapoints">Number of points which should be read.</param>
    /// <returns>An array with the values.</returns>
    private async Task<ushort[]> ReadHoldingRegistersAsync(ushort startAddress, ushort numberOfDatapoints)
    {
        return await ModbusMaster.ReadHoldingRegistersAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
    }

    /// <summary>
    /// Read input registers.
    /// </summary>
    /// <param name="startAddress">Address to start reading.</param>
    /// <param name="numberOfDatapoints">Number of points which should be read.</param>
    /// <returns>An array with the values.</returns>
    private async Task<ushort[]> ReadInputRegistersAsync(ushort startAddress, ushort numberOfDatapoints)
    {
        return await ModbusMaster.ReadInputRegistersAsync(UnitId, startAddress, numberOfDatapoints).ConfigureAwait(false);
    }

    #endregion Helper Methods

    /// <summary>
    /// Write a value to a Coil (function code 5). The values true/false will be parsed to 0xFF00/0x0000.
    /// </summary>
    /// <param name="address">Starting address.</param>
    /// <param name="value">The value to be written.</param>
    public void WriteSingleCoil(ushort address, bool value)
    {
        // Writes never reconnect; when the link is down, the value is logged as an error and
        // dropped.
        if (!CheckWriteInitialization())
        {
            Log.Error($"Modbus connection not initialized.");
            return;
        }
        ModbusMaster.WriteSingleCoil(UnitId, address, value);
    }

    /// <summary>
    /// Write a value to a register.
    /// </summary>
    /// <param name="address">Starting address.</param>
    /// <param name="value">The value to be written.</param>
    public void WriteSingleRegister(ushort address, ushort value)
    {
        if (!CheckWriteInitialization())
        {
            Log.Error($"Modbus connection not initialized.");
            return;
        }
        ModbusMaster.WriteSingleRegister(UnitId, address, value);
    }

    /// <summary>
    /// Write multiple coils (function code 15). The values true/false will be parsed to 0xFF00/0x0000.
    /// </summary>
    /// <param name="address">Starting address.</param>
    /// <param name="value">The values to be written.</param>
    public void WriteMultipleCoils(ushort address, bool[] value)
    {
        if (!CheckWriteInitialization())
        {
            Log.Error($"Modbus connection not initialized.");
            return;
        }
        ModbusMaster.WriteMultipleCoils(UnitId, address, value);
    }

    /// <summary>
    /// Write multiple registers (function code 16).
    /// </summary>
    /// <param name="address">Starting address.</param>
    /// <param name="value">The values to be written.</param>
    public void WriteMultipleRegisters(ushort address, ushort[] value)
    {
        if (!CheckWriteInitialization())
        {
            Log.Error($"Modbus connection not initialized.");
            return;
        }
        ModbusMaster.WriteMultipleRegisters(UnitId, address, value);
    }

    /// <summary>
    /// Validate write initialization.
    /// </summary>
    /// <returns>True if initialized, otherwise false.</returns>
    private bool CheckWriteInitialization()
    {
        // Both a master and a live socket are required, because a master can outlive a dropped
        // socket.
        if (ModbusMaster == null || !Connected)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Close connection.
    /// </summary>
    public void Close()
    {
        // After Close, the semaphore is disposed, so this instance cannot be used again.
        _tcpClient?.Close();
        Dispose();
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public async void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// A protected member that is called whenever the <see cref="ModbusDataClient"/> was disposed.
    /// </summary>
    /// <param name="disposing">Supposed to be true, if <see cref="Dispose()"/> was called.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ModbusMaster?.Dispose();
            ModbusMaster = null;
            _tcpClient?.Dispose();
            _tcpClient = null;
            // Any later Connect or Reconnect call fails because the semaphore is gone.
            _connectionSemaphore?.Dispose();
            _connectionSemaphore = null;
        }
    }

    #endregion Protected Methods

    #endregion Methods
}
