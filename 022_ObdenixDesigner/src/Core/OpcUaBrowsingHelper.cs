/*
 * Two plain data holders for browse results. One holds an object node with the methods found under
 * it. The other holds a variable node's id, browse name, path, namespace, data type in typed and
 * text form, value rank and a read value.
 */
using Opc.Ua;
using Opc.Ua.Client;
using Obdenix.Designer.DataModels;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Obdenix.Designer.Core
{
    public class OpcUaObjectWithMethods
    {
        public NodeId ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectNamespaceUri { get; set; }
        /// <summary>
        /// Starts empty, so methods can be added without a null check.
        /// </summary>
        public List<OpcUaMethodInfo> Methods { get; set; } = new List<OpcUaMethodInfo>();
    }

    public class OpcUaVariableInfo
    {
        //restricted on variable nodes
        public NodeId NodeId { get; set; }
        public string Name { get; set; } //Browsename
        public string FullPath { get; set; }
        public string NamespaceUri { get; set; }
        public OpcUaDataType DataType { get; set; }
        public string DataTypeString { get; set; }
        public int ValueRank { get; set; }
        public object CurrentValue { get; set; }
    }
}
