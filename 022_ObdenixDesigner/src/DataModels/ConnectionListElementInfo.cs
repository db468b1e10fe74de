using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A list data source that reaches its source through one of the package's shared connections,
    /// referred to by <see cref="ConnectionId"/>. A connection no other data source uses goes from
    /// the package when the element is pointed at another.
    /// </summary>
    internal class ConnectionListElementInfo : ListElementInfo
    {
        private string _connectionId;

        public ConnectionListElementInfo()
            : this(null)
        {
        }

        public ConnectionListElementInfo(string name)
            : base(name)
        {
            ConnectionId = string.Empty;
        }

        [JsonIgnore]
        public ConnectionInfo Connection
        {
            get => string.IsNullOrEmpty(ConnectionId) ? null : ObdenixProject.Package?.Connections?[ConnectionId];
            set
            {
                var connections = ObdenixProject.Package?.Connections;
                if (value != null && string.IsNullOrEmpty(value.Id))
                {
                    ConnectionId = ConnectionInfoCollection.CreateUniqueIdFromString(Name);
                    value.Id = ConnectionId;
                    connections?.AddOrUpdateConnection(value);
                }
                else if (value != null)
                {
                    ConnectionId = value.Id;
                    connections?.AddOrUpdateConnection(value);
                }
                else
                {
                    ConnectionId = string.Empty;
                }
            }
        }

        public string ConnectionId
        {
            get => _connectionId;
            set
            {
                // A connection that only this element used is removed when the element moves to
                // another one.
                if (!string.IsNullOrEmpty(_connectionId)
                    && MainWindow.Current?.ViewModel?.Package?.Connections != null
                    && Helpers.ConnectionManagerHelper.GetDatasourceReferences(_connectionId).Count <= 1
                    && !_connectionId.Equals(value))
                {
                    MainWindow.Current.ViewModel.Package.Connections.RemoveConnection(_connectionId);
                }

                SetProperty(value, ref _connectionId, nameof(ConnectionId));
            }
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ConnectionListElementInfo>(c => c._connectionId = _connectionId));
        }

        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            if (ConnectionId.IsNotNullOrEmpty())
            {
                writer.WriteAttributeString("ConnectionId", ConnectionId);
            }
        }
    }
}
