using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Stores the OPC UA message context.
    /// </summary>
    public class OpcUAMessageContext
    {
        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        public OpcUADataTypes Type { get; }

        /// <summary>
        /// Gets the timestamp of the message.
        /// </summary>
        public string Timestamp { get; }

        /// <summary>
        /// Gets the metadata (item id) of the message.
        /// </summary>
        public string ItemID { get; }

        /// <summary>
        /// Gets the value of the OPC UA item.
        /// </summary>
        public object ItemValue { get; }

        /// <summary>
        /// Event-only data; these are passed straight through to the event wrapper.
        /// </summary>
        public EventFieldList EventFields { get; }
        public OpcUAFilterDefinition EventFilter { get; }
        public string EventTypeName { get; }


        /// <summary>
        /// Creates a new instance of <see cref="OpcUAMessageContext"/>.
        /// </summary>
        public OpcUAMessageContext(OpcUADataTypes type, string timestamp, string itemID, object itemValue, EventFieldList eventFields, OpcUAFilterDefinition eventFilter, string eventTypeName)
        {
            // Values are stored as given; null checks are left to the consumers.
            Type = type;
            Timestamp = timestamp;
            ItemID = itemID;
            ItemValue = itemValue;
            EventFields = eventFields;
            EventFilter = eventFilter;
            EventTypeName = eventTypeName;
        }
    }
}
