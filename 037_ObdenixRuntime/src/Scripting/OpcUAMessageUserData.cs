using MoonSharp.Interpreter.Interop;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Represents data change and event message data in Obdenix.
    /// </summary>
    public class OpcUAMessageUserData : ComplexElementUserData<OpcUAMessageContext>
    {
        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        [MoonSharpVisible(true)]
        public OpcUADataTypes Type => Value.Type;

        /// <summary>
        /// Gets the timestamp of the message.
        /// </summary>
        [MoonSharpVisible(true)]
        public string Timestamp => Value?.Timestamp ?? string.Empty;

        /// <summary>
        /// Gets the metadata (item id) of the message.
        /// </summary>
        [MoonSharpVisible(true)]
        public string ItemID => Value?.ItemID ?? string.Empty;

        /// <summary>
        /// Gets the value of OPC UA item.
        /// </summary>
        [MoonSharpVisible(true)]
        public object ItemValue => Value?.ItemValue;

        /// <summary>
        /// Gets the extended event data.
        /// </summary>
        [MoonSharpVisible(true)]
        public OpcUAEventUserData Event { get; }

        /// <summary>
        /// Creates a new instance of <see cref="OpcUAMessageUserData"/>.
        /// </summary>
        public OpcUAMessageUserData(Session session, OpcUAMessageContext value) : base(value)
        {
            // Event is always created, even for data-change messages, and then holds whatever
            // event fields the context carries.
            Event = new OpcUAEventUserData(session, value.EventFields, value.EventFilter, value.EventTypeName);
            // The member cache is shared per type name, so it is built only once for all
            // instances.
            if (!CachedMembersUsed)
            {
                UpdateMemberCache();
            }
        }

        /// <summary>
        /// Keyed by type name so every message wrapper reuses one member cache.
        /// </summary>
        protected override string GetCacheKey()
        {
            return GetType().Name ?? "";
        }
    }
}
