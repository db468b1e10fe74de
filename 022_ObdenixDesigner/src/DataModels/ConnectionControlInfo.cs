using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A control that uses one of the package's connections, kept by its id; as for a connection resource, a
    /// connection without an id gets one from the control's name and is added to the package.
    /// </summary>
    internal abstract class ConnectionControlInfo : ControlInfo
    {
        private string _connectionId;

        [JsonIgnore]
        public global::Obdenix.Designer.ConnectionManager.ConnectionInfo Connection
        {
            get => string.IsNullOrEmpty(ConnectionId) ? null : ObdenixProject.Package?.Connections?[ConnectionId];
            set
            {
                if (value == null)
                {
                    ConnectionId = string.Empty;
                    return;
                }

                if (string.IsNullOrEmpty(value.Id))
                {
                    value.Id = ConnectionInfoCollection.CreateUniqueIdFromString(Name);
                }

                ConnectionId = value.Id;
                ObdenixProject.Package?.Connections?.AddOrUpdateConnection(value);
            }
        }

        public string ConnectionId
        {
            get => _connectionId;
            set => SetProperty(value, ref _connectionId, nameof(ConnectionId));
        }
    }
}
