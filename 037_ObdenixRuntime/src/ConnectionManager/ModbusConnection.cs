/*
 * A Modbus connection whose client is created and connected in SetupOverrideAsync and disposed in
 * CleanupOverrideAsync. Between the two, the read and write methods forward to ModbusDataClient,
 * and they throw InvalidOperationException when no client exists. Server may hold script code,
 * which is evaluated only when the client connects, so a later change to Server needs a cleanup
 * and setup to take effect. Disposing clears ModbusClient, so the next InitializeClientAsync
 * builds and connects a fresh client.
 */
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Json;
using System;
using NModbus;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.Runtime.ConnectionManager
{
    public class ModbusConnection : Connection, IDisposable
    {
        /// <summary>
        /// Each instance gets a new 32-character hex id, the GUID without dashes. Because it is
        /// JsonIgnore'd, it is regenerated on every load and stays stable only for the object's
        /// lifetime.
        /// </summary>
        [JsonIgnore]
        public string ServerScriptID { get; } = Guid.NewGuid().ToString().Replace("-", string.Empty);

        private string _server;
        public string Server
        {
            get { return _server; }
            set { SetProperty(value, ref _server, nameof(Server)); }
        }

        /// <summary>
        /// The ushort type limits the port to 0–65535.
        /// </summary>
        private ushort _port;
        /// <summary>
        /// Gets or sets the <see cref="T:System.UInt16"/> value that represents the port number that the <see cref="T:Obdenix.Runtime.ConnectionManager.ModbusConnection"/> uses.
        /// </summary>
        public ushort Port
        {
            get { return _port; }
            set { SetProperty(value, ref _port, nameof(Port)); }
        }

        /// <summary>
        /// The byte type limits the unit id to 0–255.
        /// </summary>
        private byte _unitId;
        /// <summary>
        /// Gets or sets the unit identifier.
        /// </summary>
        public byte UnitId
        {
            get { return _unitId; }
            set { SetProperty(value, ref _unitId, nameof(UnitId)); }
        }

        /// <summary>
        /// JsonIgnore keeps the live client out of the serialized settings.
        /// </summary>
        [JsonIgnore]
        public ModbusDataClient ModbusClient { get; set; }

        public ModbusConnection() : base()
        {
        }

        public async Task InitializeClientAsync()
        {
            // Does nothing if a client already exists, so repeated setup calls do not reconnect.
            if (ModbusClient == null)
            {
                ModbusClient = new ModbusDataClient();
                var server = Server ?? "";
                // Only text that ScriptHelper recognizes as code is evaluated, with ServerScriptID
                // as its script identifier; plain text is used as is. A null Server becomes an
                // empty host string.
                if (Server != null && ScriptHelper.ContainsCode(Server))
                {
                    server = await ScriptHelper.EvalTextAsync(ServerScriptID, Server).ConfigureAwait(false);
                }

                await ModbusClient.ConnectAsync(server, this.Port, this.UnitId).ConfigureAwait(false);
            }
        }

        public async Task<float[]> ReadAsync(ushort functionCode, ushort startAddress, ushort numberOfDatapoints, DataFormat dataFormat, bool signed, ByteOrder byteOrder)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }

            return await ModbusClient.ReadAsync(
                functionCode, 
                startAddress, 
                numberOfDatapoints,
                dataFormat, 
                signed, 
                byteOrder).ConfigureAwait(false);
        }

        public void WriteSingleCoil(ushort address, bool value)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }
            ModbusClient.WriteSingleCoil(address, value);
        }

        public void WriteSingleRegister(ushort address, ushort value)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }
            ModbusClient.WriteSingleRegister(address, value);
        }

        public void WriteMultipleCoils(ushort address, bool[] value)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }
            ModbusClient.WriteMultipleCoils(address, value);
        }

        public void WriteMultipleRegisters(ushort address, float[] value, bool toLittleEndian)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }

            // toLittleEndian picks the byte order for the float-to-register conversion. The ushort
            // overload then does the write and repeats the null check.
            var convertedRegisters = ModbusHelper.ConvertFromFloat(value, toLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian);
            this.WriteMultipleRegisters(address, convertedRegisters);
        }

        public void WriteMultipleRegisters(ushort address, ushort[] value)
        {
            if (ModbusClient == null)
            {
                throw new InvalidOperationException("Modbus client not initialized.");
            }
            ModbusClient.WriteMultipleRegisters(address, value);
        }

        protected override async Task SetupOverrideAsync()
        {
            await base.SetupOverrideAsync().ConfigureAwait(false);

            // Runs after the base setup has completed, so the client connects last.
            await InitializeClientAsync().ConfigureAwait(false);
        }

        protected override async Task CleanupOverrideAsync()
        {
            await base.CleanupOverrideAsync().ConfigureAwait(false);

            // Disposal follows the base cleanup and leaves ModbusClient null.
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ModbusClient?.Dispose();
                // Clearing the reference makes repeated Dispose calls harmless and lets
                // InitializeClientAsync create a new client.
                ModbusClient = null;
            }
        }
    }
}
