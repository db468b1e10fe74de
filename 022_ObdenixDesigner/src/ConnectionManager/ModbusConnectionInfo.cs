/*
 * Modbus connection settings: a server, a port and a unit id, which default to port 502 and unit
 * 1. Validate adds a server check to the base checks, and cloning copies the three values.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Json;
using System.ComponentModel;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Modbus")]
    [DisplayIcon("pb_datasource_modbus")]
    [AssociatedDialog(typeof(Views.ConnectionManager.EditModbusConnectionInfo))]
    internal class ModbusConnectionInfo : ConnectionInfo
    {
        private string _server;
        public string Server
        {
            get => _server;
            set => SetProperty(value, ref _server);
        }

        /// <summary>
        /// The ushort type limits the port to 0 through 65535, so Validate has no range check.
        /// </summary>
        private ushort _port;
        public ushort Port
        {
            get => _port;
            set => SetProperty(value, ref _port);
        }

        /// <summary>
        /// The byte type limits the unit id to 0 through 255.
        /// </summary>
        private byte _unitId;
        public byte UnitId
        {
            get => _unitId;
            set => SetProperty(value, ref _unitId);
        }


        public ModbusConnectionInfo() : base()
        {
            Server = string.Empty;
            Port = 502;
            UnitId = 1;
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Base messages are added first, so any base errors come before the server error.
            base.Validate(messages);

            // Only null or empty fails; a server made only of spaces passes.
            if (string.IsNullOrEmpty(Server))
                messages.AddError(ResourcesHelper.GetValue("ModbusConnectionInfo_ModbusServerNotDefined_"));
        }

        protected override object CloneOverride()
        {
            return new ModbusConnectionInfo();
        }
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ModbusConnectionInfo>(c =>
            {
                c.Server = Server;
                c.Port = Port;
                c.UnitId = UnitId;
            }));
        }
    }
}
