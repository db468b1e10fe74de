// Stand-in for the OPC UA .NET stack (assembly Opc.Ua.Core, namespace Opc.Ua): the data types,
// identifiers and configuration classes the runtime's OPC UA data source uses. No OPC UA server
// is rebuilt: these are plain value types; opening a session (Opc.Ua.Client) reports that no
// server answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

namespace Opc.Ua
{
    public enum IdType { Numeric = 0, String = 1, Guid = 2, Opaque = 3 }

    public enum NodeClass { Unspecified = 0, Object = 1, Variable = 2, Method = 4, ObjectType = 8, VariableType = 16, ReferenceType = 32, DataType = 64, View = 128 }

    public enum BuiltInType
    {
        Null = 0, Boolean = 1, SByte = 2, Byte = 3, Int16 = 4, UInt16 = 5, Int32 = 6, UInt32 = 7, Int64 = 8, UInt64 = 9,
        Float = 10, Double = 11, String = 12, DateTime = 13, Guid = 14, ByteString = 15, XmlElement = 16, NodeId = 17,
        ExpandedNodeId = 18, StatusCode = 19, QualifiedName = 20, LocalizedText = 21, ExtensionObject = 22, DataValue = 23,
        Variant = 24, DiagnosticInfo = 25, Number = 26, Integer = 27, UInteger = 28, Enumeration = 29,
    }

    public enum TimestampsToReturn { Source = 0, Server = 1, Both = 2, Neither = 3 }

    public enum BrowseDirection { Forward = 0, Inverse = 1, Both = 2 }

    [Flags]
    public enum BrowseResultMask : uint { None = 0, ReferenceTypeId = 1, IsForward = 2, NodeClass = 4, BrowseName = 8, DisplayName = 16, TypeDefinition = 32, All = 63 }

    public enum MessageSecurityMode { Invalid = 0, None = 1, Sign = 2, SignAndEncrypt = 3 }

    public enum UserTokenType { Anonymous = 0, UserName = 1, Certificate = 2, IssuedToken = 3 }

    public enum ApplicationType { Server = 0, Client = 1, ClientAndServer = 2, DiscoveryServer = 3 }

    public static class Attributes
    {
        public const uint NodeId = 1, NodeClass = 2, BrowseName = 3, DisplayName = 4, Description = 5, WriteMask = 6, UserWriteMask = 7,
            IsAbstract = 8, Symmetric = 9, InverseName = 10, ContainsNoLoops = 11, EventNotifier = 12, Value = 13, DataType = 14, ValueRank = 15,
            ArrayDimensions = 16, AccessLevel = 17, UserAccessLevel = 18, MinimumSamplingInterval = 19, Historizing = 20, Executable = 21,
            UserExecutable = 22, DataTypeDefinition = 23, RolePermissions = 24, UserRolePermissions = 25, AccessRestrictions = 26, AccessLevelEx = 27;

        private static System.Reflection.FieldInfo[] Constants() =>
            typeof(Attributes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.IsLiteral).ToArray();

        /// <summary>The ids of all attributes, in ascending order.</summary>
        public static uint[] GetIdentifiers() => Constants().Select(f => (uint)f.GetRawConstantValue()).OrderBy(id => id).ToArray();

        /// <summary>The name of the attribute with the given id (the constant's name), or an empty string for an unknown id.</summary>
        public static string GetBrowseName(uint identifier) =>
            Constants().FirstOrDefault(f => (uint)f.GetRawConstantValue() == identifier)?.Name ?? string.Empty;
    }

    /// <summary>Bits of the EventNotifier attribute (OPC UA part 3).</summary>
    public static class EventNotifiers
    {
        public const byte None = 0, SubscribeToEvents = 1, HistoryRead = 4, HistoryWrite = 8;
    }

    /// <summary>Bits of the AccessLevel / UserAccessLevel attributes (OPC UA part 3).</summary>
    public static class AccessLevels
    {
        public const byte None = 0, CurrentRead = 1, CurrentWrite = 2, HistoryRead = 4, HistoryWrite = 8, SemanticChange = 16, StatusWrite = 32, TimestampWrite = 64;
    }

    /// <summary>Bits of the WriteMask / UserWriteMask attributes (OPC UA part 3).</summary>
    [Flags]
    public enum AttributeWriteMask : uint
    {
        None = 0, AccessLevel = 1, ArrayDimensions = 2, BrowseName = 4, ContainsNoLoops = 8, DataType = 16, Description = 32, DisplayName = 64,
        EventNotifier = 128, Executable = 256, Historizing = 512, InverseName = 1024, IsAbstract = 2048, MinimumSamplingInterval = 4096,
        NodeClass = 8192, NodeId = 16384, Symmetric = 32768, UserAccessLevel = 65536, UserExecutable = 131072, UserWriteMask = 262144,
        ValueRank = 524288, WriteMask = 1048576, ValueForVariableType = 2097152
    }

    /// <summary>Numeric ids (namespace 0) of the standard data types.</summary>
    public static class DataTypes
    {
        public const uint Boolean = 1, SByte = 2, Byte = 3, Int16 = 4, UInt16 = 5, Int32 = 6, UInt32 = 7, Int64 = 8, UInt64 = 9, Float = 10,
            Double = 11, String = 12, DateTime = 13, Guid = 14, ByteString = 15, XmlElement = 16, NodeId = 17, ExpandedNodeId = 18,
            StatusCode = 19, QualifiedName = 20, LocalizedText = 21, Structure = 22, DataValue = 23, BaseDataType = 24, DiagnosticInfo = 25,
            Number = 26, Integer = 27, UInteger = 28, Enumeration = 29;

        /// <summary>The built-in type of a data type id: the namespace-0 ids 1 to 29 are the built-in type of the same number;
        /// any other id gives Null (the real stack looks subtypes up on the server).</summary>
        public static BuiltInType GetBuiltInType(NodeId datatypeId) =>
            datatypeId != null && datatypeId.NamespaceIndex == 0 && datatypeId.IdType == IdType.Numeric && Convert.ToUInt32(datatypeId.Identifier) <= Enumeration
                ? (BuiltInType)Convert.ToUInt32(datatypeId.Identifier)
                : BuiltInType.Null;
    }

    public static class ValueRanks
    {
        public const int ScalarOrOneDimension = -3, Any = -2, Scalar = -1, OneOrMoreDimensions = 0, OneDimension = 1;
    }

    public static class EventSeverity
    {
        public const ushort Min = 1, Low = 200, Medium = 500, High = 800, Max = 1000;
    }

    public static class Variables
    {
        public const uint Server_ServerStatus_State = 2259;
    }

    public static class ObjectIds
    {
        public static readonly NodeId Server = new NodeId(2253u), ObjectsFolder = new NodeId(85u), RootFolder = new NodeId(84u),
            ViewsFolder = new NodeId(87u), DataTypesFolder = new NodeId(90u);
    }

    public static class ObjectTypeIds
    {
        public static readonly NodeId BaseEventType = new NodeId(2041u), BaseObjectType = new NodeId(58u), FolderType = new NodeId(61u);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId(31u), HierarchicalReferences = new NodeId(33u), HasSubtype = new NodeId(45u), HasProperty = new NodeId(46u), HasComponent = new NodeId(47u);
    }

    public static class VariableTypeIds
    {
        public static readonly NodeId BaseDataVariableType = new NodeId(63u), PropertyType = new NodeId(68u);
    }

    public static class Utils
    {
        public static string DefaultLocalFolder => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>The local computer's host name.</summary>
        public static string GetHostName() => System.Net.Dns.GetHostName();
    }

    /// <summary>The identifier of a node: a namespace index and a numeric, string, GUID or opaque id.</summary>
    public class NodeId : IEquatable<NodeId>, IComparable
    {
        public static readonly NodeId Null = new NodeId(0u);

        public NodeId() : this(0u) { }
        public NodeId(uint value) : this(value, 0) { }
        public NodeId(uint value, ushort namespaceIndex) { Identifier = value; IdType = IdType.Numeric; NamespaceIndex = namespaceIndex; }
        /// <summary>Parses the text form, as <see cref="Parse(string)"/> does.</summary>
        public NodeId(string text)
        {
            var parsed = Parse(text);
            Identifier = parsed.Identifier;
            IdType = parsed.IdType;
            NamespaceIndex = parsed.NamespaceIndex;
        }
        public NodeId(string value, ushort namespaceIndex) { Identifier = value; IdType = IdType.String; NamespaceIndex = namespaceIndex; }
        public NodeId(Guid value, ushort namespaceIndex) { Identifier = value; IdType = IdType.Guid; NamespaceIndex = namespaceIndex; }
        public NodeId(byte[] value, ushort namespaceIndex) { Identifier = value; IdType = IdType.Opaque; NamespaceIndex = namespaceIndex; }
        public NodeId(object value, ushort namespaceIndex)
        {
            switch (value)
            {
                case uint u: Identifier = u; IdType = IdType.Numeric; break;
                case int i: Identifier = (uint)i; IdType = IdType.Numeric; break;
                case Guid g: Identifier = g; IdType = IdType.Guid; break;
                case byte[] b: Identifier = b; IdType = IdType.Opaque; break;
                default: Identifier = value?.ToString(); IdType = IdType.String; break;
            }
            NamespaceIndex = namespaceIndex;
        }

        public object Identifier { get; }
        public IdType IdType { get; }
        public ushort NamespaceIndex { get; }
        public bool IsNullNodeId => IdType == IdType.Numeric && Convert.ToUInt32(Identifier) == 0 && NamespaceIndex == 0;

        /// <summary>Parses "ns=2;s=Name", "i=85", "g=...", "b=..." (ns= may be left out).</summary>
        public static NodeId Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return Null;
            ushort ns = 0;
            var rest = text.Trim();
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                var semicolon = rest.IndexOf(';');
                if (semicolon < 0) throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, $"Invalid NodeId '{text}'.");
                ns = ushort.Parse(rest.Substring(3, semicolon - 3), CultureInfo.InvariantCulture);
                rest = rest.Substring(semicolon + 1);
            }
            if (rest.Length < 2 || rest[1] != '=') throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, $"Invalid NodeId '{text}'.");
            var value = rest.Substring(2);
            return rest[0] switch
            {
                'i' => new NodeId(uint.Parse(value, CultureInfo.InvariantCulture), ns),
                's' => new NodeId(value, ns),
                'g' => new NodeId(Guid.Parse(value), ns),
                'b' => new NodeId(Convert.FromBase64String(value), ns),
                _ => throw new ServiceResultException(StatusCodes.BadNodeIdInvalid, $"Invalid NodeId '{text}'.")
            };
        }

        public static implicit operator NodeId(string text) => text == null ? null : Parse(text);
        public static explicit operator NodeId(Guid value) => new NodeId(value, 0);

        /// <summary>Writes the identifier part ("i=", "s=", "g=" or "b=") with an "ns=" prefix for non-zero namespaces.</summary>
        public static void Format(System.Text.StringBuilder buffer, object identifier, IdType idType, ushort namespaceIndex) =>
            buffer.Append(new NodeId(idType == IdType.Numeric ? Convert.ToUInt32(identifier) : identifier, namespaceIndex).ToString());
        public static implicit operator NodeId(uint value) => new NodeId(value);

        public override string ToString()
        {
            var prefix = NamespaceIndex == 0 ? string.Empty : $"ns={NamespaceIndex};";
            return IdType switch
            {
                IdType.Numeric => $"{prefix}i={Identifier}",
                IdType.String => $"{prefix}s={Identifier}",
                IdType.Guid => $"{prefix}g={Identifier}",
                _ => $"{prefix}b={Convert.ToBase64String((byte[])Identifier)}"
            };
        }

        public bool Equals(NodeId other) => other is not null && ToString() == other.ToString();
        public override bool Equals(object obj) => obj is NodeId other ? Equals(other) : obj is ExpandedNodeId e && Equals(e.ToNodeId(null));
        public override int GetHashCode() => ToString().GetHashCode();
        public int CompareTo(object obj) => string.CompareOrdinal(ToString(), obj?.ToString());
        public static bool operator ==(NodeId a, NodeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);
    }

    /// <summary>A node id that may name its namespace by URI instead of index.</summary>
    public class ExpandedNodeId
    {
        public static readonly ExpandedNodeId Null = new ExpandedNodeId(NodeId.Null);

        public ExpandedNodeId(NodeId nodeId) { InnerNodeId = nodeId; }
        public ExpandedNodeId(object identifier, string namespaceUri) { InnerNodeId = new NodeId(identifier, 0); NamespaceUri = namespaceUri; }

        public NodeId InnerNodeId { get; }
        public string NamespaceUri { get; }
        public uint ServerIndex { get; set; }
        public object Identifier => InnerNodeId.Identifier;
        public ushort NamespaceIndex => InnerNodeId.NamespaceIndex;
        public bool IsNull => InnerNodeId.IsNullNodeId && NamespaceUri == null;
        public bool IsAbsolute => ServerIndex > 0 || NamespaceUri != null;

        /// <summary>Parses "nsu=uri;s=Name" or a plain node id text.</summary>
        public static ExpandedNodeId Parse(string text)
        {
            if (text != null && text.StartsWith("nsu=", StringComparison.Ordinal))
            {
                var semicolon = text.IndexOf(';');
                var inner = NodeId.Parse(text.Substring(semicolon + 1));
                return new ExpandedNodeId(inner.Identifier, text.Substring(4, semicolon - 4));
            }
            return new ExpandedNodeId(NodeId.Parse(text));
        }

        public NodeId ToNodeId(NamespaceTable namespaceTable)
        {
            if (NamespaceUri == null) return InnerNodeId;
            var index = namespaceTable?.GetIndex(NamespaceUri) ?? -1;
            return index < 0 ? null : new NodeId(InnerNodeId.Identifier, (ushort)index);
        }

        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable) => nodeId?.ToNodeId(namespaceTable);

        /// <summary>Parses the text and resolves a namespace URI against the table.</summary>
        public static NodeId Parse(string text, NamespaceTable namespaceTable) => Parse(text).ToNodeId(namespaceTable);

        public static implicit operator ExpandedNodeId(NodeId nodeId) => new ExpandedNodeId(nodeId);
        public static explicit operator ExpandedNodeId(string text) => Parse(text);
        public static explicit operator ExpandedNodeId(Guid value) => new ExpandedNodeId(new NodeId(value, 0));
        public static explicit operator ExpandedNodeId(uint value) => new ExpandedNodeId(new NodeId(value));
        public static explicit operator NodeId(ExpandedNodeId nodeId) => nodeId?.InnerNodeId;

        public override string ToString() => NamespaceUri == null ? InnerNodeId.ToString() : $"nsu={NamespaceUri};{InnerNodeId.ToString()}";
        public override bool Equals(object obj) => obj?.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
    }

    /// <summary>The server's namespace URIs; a URI's position is its namespace index.</summary>
    public class NamespaceTable
    {
        private readonly List<string> _uris = new List<string> { "http://opcfoundation.org/UA/" };

        public NamespaceTable() { }

        public int GetIndex(string uri) => _uris.IndexOf(uri);
        public string GetString(uint index) => index < _uris.Count ? _uris[(int)index] : null;
    }

    public class QualifiedName
    {
        public QualifiedName(string name) : this(name, 0) { }
        public QualifiedName(string name, ushort namespaceIndex) { Name = name; NamespaceIndex = namespaceIndex; }

        public string Name { get; }
        public ushort NamespaceIndex { get; }

        public static bool operator ==(QualifiedName a, QualifiedName b) => a is null ? b is null : b is not null && a.Name == b.Name && a.NamespaceIndex == b.NamespaceIndex;
        public static bool operator !=(QualifiedName a, QualifiedName b) => !(a == b);
        public override bool Equals(object obj) => obj is QualifiedName q && q == this;
        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode();
        public override string ToString() => NamespaceIndex == 0 ? Name : $"{NamespaceIndex}:{Name}";
    }

    public class QualifiedNameCollection : List<QualifiedName>
    {
    }

    public class LocalizedText
    {
        public LocalizedText(string text) : this(null, text) { }
        public LocalizedText(string locale, string text) { Text = text; }

        public string Text { get; }

        public override string ToString() => Text;
    }

    public struct StatusCode
    {
        public StatusCode(uint code) { Code = code; }

        public uint Code { get; }

        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;

        public static implicit operator StatusCode(uint code) => new StatusCode(code);
        public static implicit operator uint(StatusCode code) => code.Code;

        public override string ToString() => StatusCodes.GetName(Code) ?? $"0x{Code:X8}";
    }

    public class StatusCodeCollection : List<StatusCode>
    {
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint Uncertain = 0x40000000;
        public const uint Bad = 0x80000000;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadTimeout = 0x800A0000;
        public const uint BadConfigurationError = 0x80890000;
        public const uint BadCertificateInvalid = 0x80120000;
        public const uint BadSecurityChecksFailed = 0x80130000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadNotConnected = 0x808A0000;
        public const uint BadServerNotConnected = 0x800D0000;
        public const uint BadCertificateTimeInvalid = 0x80140000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadAttributeIdInvalid = 0x80350000;

        public static string GetName(uint code) =>
            typeof(StatusCodes).GetFields().FirstOrDefault(f => f.IsLiteral && (uint)f.GetRawConstantValue() == code)?.Name;
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode code, LocalizedText localizedText = null)
        {
            StatusCode = code;
            LocalizedText = localizedText;
        }

        public StatusCode StatusCode { get; }
        public LocalizedText LocalizedText { get; }
        public uint Code => StatusCode.Code;

        public static bool IsGood(ServiceResult result) => result == null || StatusCode.IsGood(result.StatusCode);
        public static string LookupSymbolicId(uint code) => StatusCodes.GetName(code);

        public override string ToString() => LocalizedText?.Text ?? StatusCode.ToString();
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint statusCode) : this(statusCode, null) { }
        public ServiceResultException(uint statusCode, string message)
            : base(message ?? StatusCodes.GetName(statusCode))
        {
            StatusCode = statusCode;
            InnerResult = new ServiceResult(statusCode, new LocalizedText(Message));
        }

        public uint StatusCode { get; }
        public ServiceResult InnerResult { get; }
        public ServiceResult Result => InnerResult;

        public ServiceResultException(Exception e, uint defaultCode)
            : this(e is ServiceResultException sre ? sre.StatusCode : defaultCode, e?.Message)
        {
        }

        public static ServiceResultException Create(StatusCode code, int index, DiagnosticInfoCollection diagnosticInfos, IList<string> stringTable) =>
            new ServiceResultException(code.Code, StatusCodes.GetName(code.Code));

    }

    /// <summary>A value of one of the built-in types (or an array of them).</summary>
    public struct Variant
    {
        public static readonly Variant Null = new Variant(null);

        public Variant(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString() => Value?.ToString();
    }

    public class VariantCollection : List<Variant>
    {
        public VariantCollection() { }
    }

    public class TypeInfo
    {
        /// <summary>The built-in type a data type node id stands for (the standard ids 1 to 25).</summary>
        public static BuiltInType GetBuiltInType(NodeId datatypeId) =>
            datatypeId != null && datatypeId.NamespaceIndex == 0 && datatypeId.IdType == IdType.Numeric && Convert.ToUInt32(datatypeId.Identifier) <= 25
                ? (BuiltInType)Convert.ToUInt32(datatypeId.Identifier)
                : BuiltInType.Null;

        /// <summary>The .NET type that holds a value of the built-in type with the given value rank (an array type for
        /// one or more dimensions); null for Null.</summary>
        public static Type GetSystemType(BuiltInType builtInType, int valueRank)
        {
            Type scalar = builtInType switch
            {
                BuiltInType.Boolean => typeof(bool), BuiltInType.SByte => typeof(sbyte), BuiltInType.Byte => typeof(byte),
                BuiltInType.Int16 => typeof(short), BuiltInType.UInt16 => typeof(ushort), BuiltInType.Int32 or BuiltInType.Enumeration => typeof(int),
                BuiltInType.UInt32 => typeof(uint), BuiltInType.Int64 => typeof(long), BuiltInType.UInt64 => typeof(ulong),
                BuiltInType.Float => typeof(float), BuiltInType.Double => typeof(double), BuiltInType.String => typeof(string),
                BuiltInType.DateTime => typeof(DateTime), BuiltInType.Guid => typeof(Uuid), BuiltInType.ByteString => typeof(byte[]),
                BuiltInType.XmlElement => typeof(XmlElement), BuiltInType.NodeId => typeof(NodeId), BuiltInType.ExpandedNodeId => typeof(ExpandedNodeId),
                BuiltInType.StatusCode => typeof(StatusCode), BuiltInType.QualifiedName => typeof(QualifiedName),
                BuiltInType.LocalizedText => typeof(LocalizedText), BuiltInType.ExtensionObject => typeof(ExtensionObject),
                BuiltInType.DataValue => typeof(DataValue), BuiltInType.DiagnosticInfo => typeof(DiagnosticInfo),
                BuiltInType.Variant or BuiltInType.Number or BuiltInType.Integer or BuiltInType.UInteger => typeof(Variant),
                _ => null
            };
            if (scalar == null) return null;
            return valueRank >= ValueRanks.OneOrMoreDimensions ? scalar.MakeArrayType() : scalar;
        }

        /// <summary>The .NET type of a data type id; the encodeable factory (types of the server's own structures) is empty
        /// in this stand-in, so only the standard ids give a type.</summary>
        public static Type GetSystemType(NodeId dataTypeId, EncodeableFactory factory) => GetSystemType(GetBuiltInType(dataTypeId), ValueRanks.Scalar);

        /// <summary>The default value of a data type: 0 / false / empty string / the null id for scalars, an empty array for
        /// one or more dimensions, null otherwise. The type table is used by the real stack for subtypes only.</summary>
        public static object GetDefaultValue(NodeId dataType, int valueRank, ITypeTable typeTree)
        {
            var builtInType = GetBuiltInType(dataType);
            if (valueRank >= ValueRanks.OneOrMoreDimensions)
            {
                var elementType = GetSystemType(builtInType, ValueRanks.Scalar);
                return elementType == null ? null : Array.CreateInstance(elementType, 0);
            }
            return builtInType switch
            {
                BuiltInType.Boolean => false, BuiltInType.SByte => (sbyte)0, BuiltInType.Byte => (byte)0, BuiltInType.Int16 => (short)0,
                BuiltInType.UInt16 => (ushort)0, BuiltInType.Int32 or BuiltInType.Enumeration => 0, BuiltInType.UInt32 => 0u,
                BuiltInType.Int64 => 0L, BuiltInType.UInt64 => 0UL, BuiltInType.Float => 0f, BuiltInType.Double => 0d,
                BuiltInType.String => string.Empty, BuiltInType.DateTime => DateTime.MinValue, BuiltInType.NodeId => NodeId.Null,
                BuiltInType.StatusCode => new StatusCode(StatusCodes.Good),
                _ => null
            };
        }
    }

    /// <summary>The factory of the structure types a client knows; the stand-in knows none.</summary>
    public class EncodeableFactory
    {
        public static EncodeableFactory GlobalFactory { get; } = new EncodeableFactory();
    }

    public struct Uuid
    {
        public Uuid(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public static explicit operator Uuid(Guid guid) => new Uuid(guid);
        public static implicit operator Guid(Uuid uuid) => uuid.Guid;
        public override string ToString() => Guid.ToString();
    }

    public class DataValue
    {
        public DataValue() { }

        public Variant WrappedValue { get; set; }
        public object Value { get => WrappedValue.Value; set => WrappedValue = new Variant(value); }
        public StatusCode StatusCode { get; set; }

        public object GetValue(Type expectedType) => Value != null && expectedType.IsInstanceOfType(Value) ? Value : null;
    }

    public class DataValueCollection : List<DataValue>
    {
    }

    public class DiagnosticInfo
    {
    }

    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
    }

    public class RequestHeader
    {
    }

    public class ResponseHeader
    {
        public List<string> StringTable { get; set; } = new List<string>();
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public string IndexRange { get; set; }
        public QualifiedName DataEncoding { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId>
    {
        public ReadValueIdCollection() { }
        public ReadValueIdCollection(IEnumerable<ReadValueId> items) : base(items) { }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; } = Attributes.Value;
        public DataValue Value { get; set; }
    }

    public class WriteValueCollection : List<WriteValue>
    {
    }

    /// <summary>A node of the address space as a node cache returns it.</summary>
    public interface INode
    {
        NodeId NodeId { get; }
        NodeClass NodeClass { get; }
        QualifiedName BrowseName { get; }
        LocalizedText DisplayName { get; }
    }

    public class Node : INode
    {
        public NodeId NodeId { get; set; }
        public NodeClass NodeClass { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
    }

    public class ObjectNode : Node
    {
        public byte EventNotifier { get; set; }
    }

    public class ReferenceTypeNode : Node
    {
    }

    public class VariableNode : Node
    {
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsForward { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
    }

    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; }
    }

    public class BrowseDescriptionCollection : List<BrowseDescription>
    {
    }

    public class BrowseResult
    {
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ReferenceDescriptionCollection References { get; set; } = new ReferenceDescriptionCollection();
    }

    public class BrowseResultCollection : List<BrowseResult>
    {
    }

    public class ByteStringCollection : List<byte[]>
    {
    }

    public class ViewDescription
    {
    }

    public class Argument
    {
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; }
        public LocalizedText Description { get; set; }
        public object Value { get; set; }
    }

    public enum ExtensionObjectEncoding { None = 0, Binary = 1, Xml = 2, EncodeableObject = 3, Json = 4 }

    public class ExtensionObject
    {
        public ExtensionObject(object body)
        {
            Body = body;
            Encoding = body switch
            {
                null => ExtensionObjectEncoding.None,
                byte[] => ExtensionObjectEncoding.Binary,
                XmlElement => ExtensionObjectEncoding.Xml,
                _ => ExtensionObjectEncoding.EncodeableObject
            };
        }

        public object Body { get; }
        public ExtensionObjectEncoding Encoding { get; }

        /// <summary>The bodies of the extension objects as an array of the element type.</summary>
        public static Array ToArray(object source, Type elementType)
        {
            var bodies = (source as IEnumerable<ExtensionObject> ?? (source as System.Collections.IEnumerable)?.Cast<object>().Select(o => o as ExtensionObject))
                ?.Select(e => e?.Body).Where(b => b == null || elementType.IsInstanceOfType(b)).ToArray() ?? new object[0];
            var array = Array.CreateInstance(elementType, bodies.Length);
            for (int i = 0; i < bodies.Length; i++) array.SetValue(bodies[i], i);
            return array;
        }
    }

    public class SimpleAttributeOperand
    {
        public NodeId TypeDefinitionId { get; set; }
        public QualifiedNameCollection BrowsePath { get; set; } = new QualifiedNameCollection();
        public uint AttributeId { get; set; } = Attributes.Value;
    }

    public class SimpleAttributeOperandCollection : List<SimpleAttributeOperand>
    {
    }

    public abstract class MonitoringFilter
    {
    }

    public class EventFilter : MonitoringFilter
    {
        public SimpleAttributeOperandCollection SelectClauses { get; set; } = new SimpleAttributeOperandCollection();
    }

    public class EventFieldList
    {
        public VariantCollection EventFields { get; set; } = new VariantCollection();
    }

    public class MonitoredItemNotification
    {
        public DataValue Value { get; set; }
    }

    public interface ISystemContext
    {
        NamespaceTable NamespaceUris { get; }
    }

    public class SystemContext : ISystemContext
    {
        public NamespaceTable NamespaceUris { get; set; } = new NamespaceTable();
    }

    public class UserTokenPolicy
    {
        public UserTokenType TokenType { get; set; }
        public string PolicyId { get; set; }
        public string IssuedTokenType { get; set; }
        public string IssuerEndpointUrl { get; set; }
        public string SecurityPolicyUri { get; set; }
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy>
    {
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }
        public byte SecurityLevel { get; set; }
        public string TransportProfileUri { get; set; }
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
        public UserTokenPolicyCollection UserIdentityTokens { get; set; } = new UserTokenPolicyCollection();
        public byte[] ServerCertificate { get; set; }
    }

    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; } = 120000;

        public static EndpointConfiguration Create(ApplicationConfiguration configuration) =>
            new EndpointConfiguration { OperationTimeout = configuration?.TransportQuotas?.OperationTimeout ?? 120000 };
    }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(object collection, EndpointDescription description, EndpointConfiguration configuration)
        {
            Description = description;
        }

        public EndpointDescription Description { get; }
        public bool UpdateBeforeConnect { get; set; }
        public Uri EndpointUrl => Description?.EndpointUrl == null ? null : new Uri(Description.EndpointUrl);
    }

    /// <summary>Who the client signs in as: anonymous, user name and password, or a certificate.</summary>
    public class UserIdentity
    {
        public UserIdentity() { }
        public UserIdentity(string userName, string password) { }
        public UserIdentity(X509Certificate2 certificate) { }
    }

    public class CertificateIdentifier
    {
        public CertificateIdentifier() { }
        public CertificateIdentifier(X509Certificate2 certificate) { Certificate = certificate; }

        public X509Certificate2 Certificate { get; set; }
        public string Thumbprint => Certificate?.Thumbprint;
    }

    public class CertificateIdentifierCollection : List<CertificateIdentifier>, IDisposable
    {
        public void Dispose() { }
    }

    public class CertificateStoreIdentifier
    {
    }

    public class CertificateTrustList : CertificateStoreIdentifier
    {
        public CertificateIdentifierCollection TrustedCertificates { get; set; } = new CertificateIdentifierCollection();
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; }
        public CertificateTrustList TrustedPeerCertificates { get; set; }
        public CertificateStoreIdentifier RejectedCertificateStore { get; set; }
        public bool RejectSHA1SignedCertificates { get; set; }
        public ushort MinimumCertificateKeySize { get; set; }
        public int NonceLength { get; set; }
        public bool AutoAcceptUntrustedCertificates { get; set; }
    }

    public class TransportConfiguration
    {
    }

    public class TransportConfigurationCollection : List<TransportConfiguration>
    {
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; } = 120000;
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; } = 60000;
    }

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error, X509Certificate2 certificate) { Error = error; Certificate = certificate; }

        /// <summary>Why the certificate was not accepted on its own.</summary>
        public ServiceResult Error { get; }
        public X509Certificate2 Certificate { get; }
        public bool Accept { get; set; }
        public bool AcceptAll { get; set; }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

    /// <summary>Decides whether a server certificate is accepted; handlers of CertificateValidation decide.</summary>
    public class CertificateValidator
    {
        /// <summary>No server presents a certificate here, so no validation is ever asked.</summary>
        public event CertificateValidationEventHandler CertificateValidation
        {
            add { }
            remove { }
        }
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        public string ApplicationUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; }
        public TransportConfigurationCollection TransportConfigurations { get; set; }
        public TransportQuotas TransportQuotas { get; set; }
        public ClientConfiguration ClientConfiguration { get; set; }
        public CertificateValidator CertificateValidator { get; private set; }

        /// <summary>Checks that the configuration names the application and its certificate.</summary>
        public Task Validate(ApplicationType applicationType)
        {
            if (string.IsNullOrEmpty(ApplicationName))
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationName must be specified.");
            }

            if (applicationType != ApplicationType.Server && SecurityConfiguration?.ApplicationCertificate?.Certificate == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationCertificate must be specified.");
            }

            ApplicationType = applicationType;
            CertificateValidator ??= new CertificateValidator();
            return Task.CompletedTask;
        }
    }

    public static class X509Utils
    {
        /// <summary>True when both names hold the same fields with the same values, in any order and case.</summary>
        public static bool CompareDistinguishedName(string name1, string name2)
        {
            static string[] Fields(string name) => (name ?? string.Empty)
                .Split(new[] { ',', '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => string.Join("=", f.Split('=').Select(p => p.Trim().Trim('"'))).ToUpperInvariant())
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();

            return Fields(name1).SequenceEqual(Fields(name2));
        }

        /// <summary>The first URI of the certificate's subject alternative name, or null.</summary>
        public static string GetApplicationUriFromCertificate(X509Certificate2 certificate)
        {
            var text = certificate?.Extensions.OfType<X509SubjectAlternativeNameExtension>().FirstOrDefault()?.Format(false);
            var entry = text?.Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim())
                .FirstOrDefault(e => e.StartsWith("URL=", StringComparison.Ordinal) || e.StartsWith("URI:", StringComparison.Ordinal));
            return entry?.Substring(4);
        }
    }

    public static class ClientBase
    {
        /// <summary>Throws when the service returned a different number of results than requests.</summary>
        public static void ValidateResponse(System.Collections.IList response, System.Collections.IList request)
        {
            if (response == null || request == null || response.Count != request.Count)
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
            }
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, System.Collections.IList request)
        {
            if (response != null && response.Count > 0 && response.Count != request?.Count)
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server forgot to fill in the DiagnosticInfos array correctly.");
            }
        }
    }
}

namespace Opc.Ua
{
    /// <summary>The fields of an event as its select clauses name them.</summary>
    public class BaseEventState
    {
        public BaseEventState(object parent) { }

        public NodeId NodeId { get; private set; }
        public NodeId EventType { get; private set; }
        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        /// <summary>Takes each field value of the list under the last browse name of its select clause.</summary>
        public void Update(ISystemContext context, SimpleAttributeOperandCollection selectClauses, EventFieldList fieldList)
        {
            for (int i = 0; i < selectClauses.Count && i < fieldList.EventFields.Count; i++)
            {
                var path = selectClauses[i].BrowsePath;
                var name = path.Count == 0 ? "NodeId" : path[path.Count - 1].Name;
                var value = fieldList.EventFields[i].Value;
                Fields[name] = value;
                if (path.Count == 0 && value is NodeId nodeId) NodeId = nodeId;
                if (name == "EventType" && value is NodeId eventType) EventType = eventType;
            }
        }
    }
}
