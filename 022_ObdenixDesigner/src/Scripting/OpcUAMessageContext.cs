/*
 * Describes an OPC UA message with fixed defaults: the type is DataValue, the timestamp, item id
 * and item value are empty strings, and Event holds a field list created with the context. The
 * field list's CallMethod returns nil for any arguments. Its properties have no setters, so they
 * keep their default values.
 */
using System.ComponentModel;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting
{
    internal class OpcUAMessageContext
    {
        public OpcUADataTypes Type { get; } = OpcUADataTypes.DataValue;

        public string Timestamp { get; } = string.Empty;
        
        public string ItemID { get; } = string.Empty;

        public object ItemValue { get; } = string.Empty;

        public EventFieldList Event { get; } = new();

        public class EventFieldList
        {
            public DynValue CallMethod(params DynValue[] args)
            {
                return DynValue.Nil;
            }

            public byte[] EventId { get; }

            public string EventType { get; }

            public string EventTypeName { get; }

            public string LocalTime { get; }

            public string Message { get; }

            public string ReceiveTime { get; }

            public uint Severity { get; }

            public string SourceName { get; }

            public string SourceNode { get; }
        }
    }
}
