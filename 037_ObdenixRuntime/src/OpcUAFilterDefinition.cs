using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Which events of an OPC UA object are subscribed: the notifier (area), the lowest severity,
    /// the event types, and the event fields (select clauses) each notification carries.
    /// </summary>
    public class OpcUAFilterDefinition
    {
        /// <summary>The fields every event carries (those of BaseEventType), in notification order.</summary>
        private static readonly string[] _baseEventFields = { "EventId", "EventType", "SourceNode", "SourceName", "Time", "ReceiveTime", "LocalTime", "Message", "Severity" };

        public NodeId AreaId { get; set; }

        public ushort Severity { get; set; }

        public IList<NodeId> EventTypes { get; set; }

        public bool IgnoreSuppressedOrShelved { get; set; }

        public SimpleAttributeOperandCollection SelectClauses { get; set; }

        /// <summary>
        /// One select clause per BaseEventType field, followed by one that returns the event's
        /// node id (empty browse path), so each event can be addressed again.
        /// </summary>
        public SimpleAttributeOperandCollection BuildSelectClauses(Session session, NodeId[] eventTypeIds)
        {
            var clauses = new SimpleAttributeOperandCollection();
            foreach (var field in _baseEventFields)
            {
                clauses.Add(new SimpleAttributeOperand
                {
                    TypeDefinitionId = ObjectTypeIds.BaseEventType,
                    BrowsePath = new QualifiedNameCollection { new QualifiedName(field) },
                    AttributeId = Attributes.Value
                });
            }

            clauses.Add(new SimpleAttributeOperand { TypeDefinitionId = ObjectTypeIds.BaseEventType, AttributeId = Attributes.NodeId });
            return clauses;
        }

        /// <summary>The event filter for a monitored item built from this definition.</summary>
        public EventFilter BuildFilter(Session session) => new EventFilter { SelectClauses = SelectClauses ?? BuildSelectClauses(session, EventTypes?.ToArray() ?? new NodeId[0]) };
    }

    /// <summary>An input or output argument of an OPC UA method.</summary>
    public class OpcUaArgumentInfo
    {
        public string Name { get; set; }

        public NodeId DataTypeId { get; set; }

        /// <summary>The built-in type name, for example "Double".</summary>
        public string DataType { get; set; }

        public int ValueRank { get; set; }

        public string Description { get; set; }
    }

    public class OpcUaSessionEventArgs : System.EventArgs
    {
        public OpcUaSessionEventArgs(OpcUaSessionState state) => State = state;

        public OpcUaSessionState State { get; }
    }
}
