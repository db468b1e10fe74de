/*
 * Event arguments for an OPC UA node change, carrying the node id, the value as an object and an
 * optional titles array.
 */
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public class OpcUaPropertyChangedEventArgs : DataElementPropertyChangedEventArgs
    {
        public string NodeId { get; }

        public string[] Titles { get; }
        public object Message { get; }

        /// <summary>
        /// Shorter form for callers without titles; it leaves Titles null, so readers must check
        /// for null.
        /// </summary>
        public OpcUaPropertyChangedEventArgs(string propertyName, string nodeId, object message)
            :this(propertyName, nodeId, (string[]) null, message)
        { }

        public OpcUaPropertyChangedEventArgs(string propertyName, string nodeId, string[] titles, object message)
            :base(propertyName, true, true)
        {
            NodeId = nodeId;
            Titles = titles;
            Message = message;
        }
    }
}
