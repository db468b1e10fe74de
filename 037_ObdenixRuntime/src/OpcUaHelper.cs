/*
 * Turns OPC UA values, node ids, certificates and browse results into forms the rest of the
 * runtime and its Lua scripts use, and turns script values back into OPC UA types. Incoming
 * monitored values pass through GetValueFromMessage or GetBestFitValueFromMessage: plain scalars
 * stay as strings, doubles or booleans, and structured data becomes a JSON string under the key
 * "_obdenix_value_". ConvertToBestMatchForLua, GetArrayTypeFromFirstItem, ConvertToSystemTypeArray
 * and ConvertToDataType convert values between scripts and the server. Browse, BrowseSuperTypes
 * and ReadMethodArguments make service calls on a live client session. The class keeps no state,
 * so its methods can be called in any order.
 */
using Microsoft.CSharp.RuntimeBinder;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using DataType = MoonSharp.Interpreter.DataType;
using Formatting = Newtonsoft.Json.Formatting;

// ReSharper disable InconsistentNaming

namespace Obdenix.Runtime
{
    public static class OpcUaHelper
    {
        /// <summary>
        /// Windows prefix for extended-length paths, added by MakeLongPathAware.
        /// </summary>
        public const string LongPathAwarePrefix = @"\\?\";

        /// <summary>
        /// Trusted certificates come from the TrustedPeople store for OPC UA certificates.
        /// </summary>
        public static CertificateTrustList GetTrustedTrustList()
        {
            return GetCertificateIdentifiers(StoreName.TrustedPeople);
        }

        /// <summary>
        /// Rejected certificates come from the Disallowed store, which the same helper reads.
        /// </summary>
        public static CertificateTrustList GetRejectedTrustList()
        {
            return GetCertificateIdentifiers(StoreName.Disallowed);
        }

        /// <summary>
        /// Wraps each OPC UA certificate found in the given store as a CertificateIdentifier and
        /// returns them as the TrustedCertificates of a new trust list.
        /// </summary>
        private static CertificateTrustList GetCertificateIdentifiers(StoreName storeName)
        {
            using (var trustedCertificates = new CertificateIdentifierCollection())
            {
                foreach (var certificate in X509CertificateHelper.GetCertificates(CertificateType.OPCUA, storeName))
                {
                    trustedCertificates.Add(new CertificateIdentifier(certificate));
                }

                return new CertificateTrustList {TrustedCertificates = trustedCertificates};
            }
        }

        /// <summary>
        /// Null or empty input, and any input on other platforms, comes back unchanged. On Windows
        /// "C:\data" becomes "\\?\C:\data", and a value that already starts with the prefix is left
        /// alone.
        /// </summary>
        public static string MakeLongPathAware(string value)
        {
            if (string.IsNullOrEmpty(value) || !OperatingSystem.IsWindows())
            {
                return value;
            }

            if (value?.StartsWith(LongPathAwarePrefix) == false)
            {
                value = LongPathAwarePrefix + value;
            }

            return value;
        }

        /// <summary>
        /// Swaps each "%LocalFolder%" token for the stack's default local folder. The match is
        /// case-sensitive, and null input returns null.
        /// </summary>
        public static string ReplaceSpecialFolderWith(string value)
        {
            return value?.Replace(@"%LocalFolder%", Utils.DefaultLocalFolder);
        }

        /// <summary>
        /// Any parse exception is swallowed, so bad text gives false with NodeId.Null instead of
        /// throwing. For example, "ns=2;s=Pump" gives true.
        /// </summary>
        public static bool TryParseNodeId(string value, out NodeId nodeId)
        {
            try
            {
                nodeId = NodeId.Parse(value);
                return true;
            }
            catch
            {
                // ignored
            }

            nodeId = NodeId.Null;
            return false;
        }

        /// <summary>
        /// Converts identifier text to the CLR type that matches the IdType. For example, "42" with
        /// Numeric gives 42u, parsed with the invariant culture. The switch has no default arm, so
        /// an IdType not listed makes the switch expression throw.
        /// </summary>
        public static object ToIdentifier(string identifier, IdType identifierType)
        {
            return identifierType switch
            {
                IdType.String => identifier,
                IdType.Numeric => uint.Parse(identifier, CultureInfo.InvariantCulture),
                IdType.Guid => new Guid(identifier),
                IdType.Opaque => Convert.FromBase64String(identifier),
            };
        }

        /// <summary>
        /// Formats the identifier with namespace index 0, so no "ns=" part is written, and a node
        /// in namespace 2 with string id "Pump" gives "s=Pump". A null node returns null.
        /// </summary>
        public static string ToIdentifier(NodeId nodeID)
        {
            if (nodeID != null)
            {
                var sb = new StringBuilder();
                NodeId.Format(sb, nodeID.Identifier, nodeID.IdType, 0);
                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Unlike ToIdentifier, this returns the bare identifier with no type prefix: numeric 42
        /// gives "42", and opaque ids are Base64-encoded.
        /// </summary>
        public static string ToIdentifierString(this NodeId nodeId)
        {
            var id = nodeId.Identifier;
            string result;

            if (id is byte[] byteArray)
            {
                result = Convert.ToBase64String(byteArray);
            }
            else
            {
                result = id.ToString();
            }

            return result;
        }

        /// <summary>
        /// The identifier text must carry its own type prefix. With the URI at index 2 and
        /// identifier "s=Pump", the parsed text is "ns=2;s=Pump". A URI that is not in the table
        /// throws ArgumentException.
        /// </summary>
        public static NodeId ToNodeID(NamespaceTable namespaceUris, string namespaceUri, string identifier)
        {
            var index = namespaceUris.GetIndex(namespaceUri);

            if (index > -1)
            {
                return ExpandedNodeId.Parse($"ns={index};{identifier}", namespaceUris);
            }

            throw new ArgumentException($"Namespace URI '{namespaceUri}' is not vaild.");
        }

        /// <summary>
        /// Text that parses as a ushort is taken as the index itself, so "3" gives 3. Any other
        /// text is looked up as a URI, and an unknown URI or a null table gives -1.
        /// </summary>
        public static int ConvertNamespaceUriToNamespaceIndex(string namespaceUri, NamespaceTable namespaceTable)
        {
            var namespaceIndex = -1;
            if (ushort.TryParse(namespaceUri, out var ns))
            {
                namespaceIndex = ns;
            }
            else
            {
                namespaceIndex = namespaceTable?.GetIndex(namespaceUri) ?? -1;
            }

            return namespaceIndex;
        }

        /// <summary>
        /// Converts a received value using the item's metadata. The checks run in order, and the
        /// first one that matches decides the result: non-variable nodes pass through unchanged,
        /// then Complex data, then array value ranks, then any enumerable, then String and Number
        /// types.
        /// </summary>
        public static object GetValueFromMessage(object message, OpcUaListElementCommunicationItem communicationItem)
        {
            if (communicationItem.NodeClass != NodeClass.Variable)
            {
                return message;
            }

            // Byte arrays are written through the plain byte-array converter that every
            // serialization below uses.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new Obdenix.Common.Utility.JsonConverters.PlainByteArrayJsonConverter()
                },
            });

            // Complex values are always wrapped in a JSON object under "_obdenix_value_" so
            // consumers can tell structured payloads from plain strings.
            if (communicationItem.DataType == OpcUaDataType.Complex)
            {
                JToken valueToken;

                switch (message)
                {
                    case ExtensionObject extensionObject:

                        switch (extensionObject.Encoding)
                        {
                            case ExtensionObjectEncoding.Binary:
                                // Binary bodies are decoded as UTF-8 text and stored under "Body".
                                var value = Encoding.UTF8.GetString(extensionObject.Body as byte[]);
                                valueToken = new JObject {{@"Body", value}};
                                break;

                            case ExtensionObjectEncoding.EncodeableObject:
                                valueToken = JToken.FromObject(extensionObject.Body, serializer);
                                break;

                            default:
                                // For other encodings the whole ExtensionObject is serialized
                                // under "extensionObjectBody".
                                valueToken = new JObject
                                {
                                    {@"extensionObjectBody", JToken.FromObject(extensionObject, serializer)}
                                };
                                break;
                        }

                        break;

                    case XmlElement xmlElement:
                        // XML is turned into JSON text with the root element omitted, then parsed
                        // back into a token.
                        valueToken = JToken.Parse(JsonConvert.SerializeXmlNode(xmlElement, Formatting.None, true));
                        break;

                    case JToken jToken:
                        valueToken = jToken;
                        break;

                    default:
                        valueToken = JToken.FromObject(message, serializer);
                        break;
                }

                return new JObject {{"_obdenix_value_", valueToken}}.ToString(Formatting.None);
            }

            // Scalar is -1 and OneOrMoreDimensions is 0. Every other rank, including 1 and Any
            // (-2), takes the JSON path. For example, rank 1 with int[] {1,2} gives
            // {"_obdenix_value_":[1,2]}.
            if (communicationItem.ValueRank != ValueRanks.Scalar && communicationItem.ValueRank != ValueRanks.OneOrMoreDimensions)
            {
                // always return arrays as clean JSON structures
                var arrayToken = JToken.FromObject(message, serializer);
                return new JObject {{"_obdenix_value_", arrayToken}}.ToString(Formatting.None);
            }

            // Strings are enumerable, so they are excluded here and reach the String and Number
            // checks below.
            if (message is IEnumerable && message is not string)
            {
                // could not determine full qualified data type, but the message object
                // seems to be an array, so we return it clean as JSON array
                var arrayToken = JToken.FromObject(message, serializer);
                return new JObject {{"_obdenix_value_", arrayToken}}.ToString(Formatting.None);
            }

            if (communicationItem.DataType == OpcUaDataType.String)
            {
                return message.ToString();
            }

            if (communicationItem.DataType == OpcUaDataType.Number)
            {
                // Number items always come back as double, so an Int16 value of 7 becomes 7.0.
                return Convert.ToDouble(message);
            }

            return message;
        }

        /// <summary>
        /// Works like GetValueFromMessage but without item metadata, picking the output type from
        /// the runtime type of the message alone.
        /// </summary>
        public static object GetBestFitValueFromMessage(object message)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new Obdenix.Common.Utility.JsonConverters.PlainByteArrayJsonConverter()
                },
            });

            JToken valueToken;

            switch (message)
            {
                case ExtensionObject extensionObject:

                    switch (extensionObject.Encoding)
                    {
                        case ExtensionObjectEncoding.Binary:
                            var value = Encoding.UTF8.GetString(extensionObject.Body as byte[]);
                            valueToken = new JObject {{@"Body", value}};
                            break;

                        case ExtensionObjectEncoding.EncodeableObject:
                            valueToken = JToken.FromObject(extensionObject.Body, serializer);
                            break;

                        default:
                            valueToken = new JObject
                            {
                                {@"extensionObjectBody", JToken.FromObject(extensionObject, serializer)}
                            };
                            break;
                    }

                    break;

                case XmlElement xmlElement:
                    valueToken = JToken.Parse(JsonConvert.SerializeXmlNode(xmlElement, Formatting.None, true));
                    break;

                case JToken jToken:
                    valueToken = jToken;
                    break;

                default:
                    // Any numeric CLR type becomes a double, and strings and booleans are returned
                    // as they are. Only other types get wrapped in JSON.
                    if (message.GetType().IsNumericType())
                    {
                        return Convert.ToDouble(message);
                    }

                    if (message is string or bool)
                    {
                        return message;
                    }

                    valueToken = JToken.FromObject(message, serializer);
                    break;
            }

            return new JObject {{"_obdenix_value_", valueToken}}.ToString(Formatting.None);
        }

        /// <summary>
        /// Picks the CLR element type for an array written by a script, based on its first item. An
        /// item that is not a DynValue, or a null item, falls back to defaultType.
        /// </summary>
        public static Type GetArrayTypeFromFirstItem(object value, Type defaultType)
        {
            if (value != null)
            {
                var item = value.GetItem(0);
                if (item != null)
                {
                    if (item is DynValue dyn)
                    {
                        if (dyn.Type == DataType.String)
                        {
                            return typeof(string);
                        }

                        if (dyn.Type == DataType.Number)
                        {
                            return typeof(double);
                        }

                        if (dyn.Type == DataType.Boolean)
                        {
                            return typeof(bool);
                        }

                        // For userdata, the type of the wrapped CLR object is used.
                        if (dyn.Type == DataType.UserData && dyn.UserData.Object != null)
                        {
                            return dyn.UserData.Object.GetType();
                        }

                        throw new ScriptRuntimeException($"first item value of array is not of valid type ({dyn.Type})");
                    }
                }
            }

            return defaultType;
        }

        /// <summary>
        /// Builds an array of arrayType with the same length as values, so null values give an
        /// empty array. For example, typeof(int[]) with 1.0 and 2.0 gives int[] {1,2}. Non-array
        /// types give null.
        /// </summary>
        public static object ConvertToSystemTypeArray(Type arrayType, DynValue[] values)
        {
            if (arrayType != null && arrayType.IsArray)
            {
                var itemType = arrayType.GetElementType();
                var array = (IList)Activator.CreateInstance(arrayType, values?.Length ?? 0);
                for (var i = 0; i < array.Count; i++)
                {
                    // Each element must convert to a primitive first. Otherwise the whole
                    // conversion fails with a script error.
                    if (!values[i].TryConvertToPrimitiveValue(out var value))
                    {
                        throw new ScriptRuntimeException("unable to convert value (no primitive type)");
                    }

                    try
                    {
                        // Convert.ChangeType rounds halfway values to even when the target is an
                        // integer type, so 2.5 gives 2. Values it cannot convert or that overflow
                        // are rethrown as a script error.
                        array[i] = Convert.ChangeType(value, itemType);
                    }
                    catch
                    {
                        throw new ScriptRuntimeException("unable to convert value");
                    }
                }

                return array;
            }

            return null;
        }

        /// <summary>
        /// Changes the value only when the target is NodeId or ExpandedNodeId and the value is of
        /// another type. Every other combination, null included, comes back unchanged.
        /// </summary>
        public static object ConvertToDataType(Type targetType, object value)
        {
            if (targetType == typeof(NodeId) && value != null && value.GetType() != typeof(NodeId))
            {
                switch (value)
                {
                    case ExpandedNodeId expandedNodeId:
                        value = (NodeId)expandedNodeId;
                        break;

                    case string stringValue:
                        value = (NodeId)stringValue;
                        break;

                    case Guid guidValue:
                        value = (NodeId)guidValue;
                        break;

                    case Uuid uuidValue:
                        value = (NodeId)(Guid)uuidValue;
                        break;

                    default:
                        // Numbers become numeric ids in namespace 0. A negative or too-large
                        // number makes ToUInt32 throw, and the value is then returned unchanged.
                        if (value.IsNumericType())
                        {
                            try
                            {
                                value = (NodeId)Convert.ToUInt32(value);
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        break;
                }
            }
            else if (targetType == typeof(ExpandedNodeId) && value != null && value.GetType() != typeof(ExpandedNodeId))
            {
                switch (value)
                {
                    case NodeId nodeId:
                        value = (ExpandedNodeId)nodeId;
                        break;

                    case string stringValue:
                        value = (ExpandedNodeId)stringValue;
                        break;

                    case Guid guidValue:
                        value = (ExpandedNodeId)guidValue;
                        break;

                    case Uuid uuidValue:
                        value = (ExpandedNodeId)(Guid)uuidValue;
                        break;

                    default:
                        // Same numeric rule as the NodeId branch, producing an ExpandedNodeId in
                        // namespace 0.
                        if (value.IsNumericType())
                        {
                            try
                            {
                                value = (ExpandedNodeId)Convert.ToUInt32(value);
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Maps a CLR value to a type a Lua script can use. Numbers become doubles, and DateTime,
        /// byte and XML values become strings. A listed set of OPC UA and Guid types become their
        /// ToString text, and arrays are mapped element by element. Anything else, and null, is
        /// returned as is.
        /// </summary>
        public static object ConvertToBestMatchForLua(object value)
        {
            if (value != null)
            {
                if (value is string stringValue)
                {
                    return stringValue ?? string.Empty;
                }

                if (value is bool || value is double || value is DynValue)
                {
                    return value;
                }

                if (value.IsNumericType())
                {
                    try
                    {
                        return Convert.ToDouble(value);
                    }
                    catch
                    {
                        return value;
                    }
                }

                switch (value)
                {
                    case DateTime dateTime:
                        // The time is converted to local time and written as 14 digits, with no
                        // separators and no time zone.
                        return dateTime.ToLocalTime().ToString("yyyyMMddHHmmss");

                    case byte[] byteArray:
                        // BitConverter writes dash-separated hex, so bytes {1,255} give "[01-FF]".
                        return $"[{BitConverter.ToString(byteArray)}]";

                    case XmlElement xmlElement:
                        return xmlElement.OuterXml ?? string.Empty;
                }

                // Types that scripts receive as their ToString text, whether as a scalar or as the
                // element type of an array.
                var pbTypes = new Type[]
                {
                    typeof(LocalizedText),
                    typeof(NodeId),
                    typeof(ExpandedNodeId),
                    typeof(Variant),
                    typeof(Guid),
                    typeof(Uuid)
                };

                var type = value.GetType();
                if (type.IsArray)
                {
                    switch (value)
                    {
                        case string[] stringArray:
                        {
                            // Null entries are replaced in the caller's own array, not in a copy.
                            for (var i = 0; i < stringArray.Length; i++)
                            {
                                if (stringArray[i] == null)
                                {
                                    stringArray[i] = string.Empty;
                                }
                            }

                            return value;
                        }

                        case bool[] or double[] or DynValue[]:
                            return value;
                    }

                    var array = value as Array;
                    var length = array.Length;
                    var itemType = type.GetElementType();

                    // Each numeric element becomes a double. An element whose conversion throws
                    // keeps the default 0 at its index.
                    if (itemType.IsNumericType())
                    {
                        var doubleArray = new double[length];
                        var index = 0;
                        foreach (var item in array)
                        {
                            try
                            {
                                doubleArray[index] = Convert.ToDouble(item);
                            }
                            catch
                            {
                                // ignored
                            }

                            index++;
                        }

                        return doubleArray;
                    }

                    if (itemType == typeof(DateTime))
                    {
                        var dates = new string[length];
                        var index = 0;
                        foreach (DateTime item in array)
                        {
                            dates[index] = item.ToLocalTime().ToString("yyyyMMddHHmmss");
                            index++;
                        }

                        return dates;
                    }

                    if (itemType == typeof(byte[]))
                    {
                        var bytes = new string[length];
                        var index = 0;
                        foreach (var item in array)
                        {
                            bytes[index] = $"[{BitConverter.ToString((byte[])item)}]";
                            index++;
                        }

                        return bytes;
                    }

                    if (itemType == typeof(XmlElement))
                    {
                        var jsons = new string[length];
                        var index = 0;
                        foreach (var item in array)
                        {
                            jsons[index] = ((XmlElement)item).OuterXml ?? string.Empty;
                            index++;
                        }

                        return jsons;
                    }

                    // Arrays whose element type is not matched by any branch here are returned
                    // unchanged at the end.
                    if (pbTypes.Contains(itemType))
                    {
                        var strings = new string[length];
                        var index = 0;
                        foreach (var item in array)
                        {
                            strings[index] = item?.ToString() ?? string.Empty;
                            index++;
                        }

                        return strings;
                    }
                }
                else
                {
                    if (pbTypes.Contains(type))
                    {
                        return value.ToString();
                    }
                }
            }

            return value;
        }

        public static ReferenceDescriptionCollection Browse(Session session, BrowseDescription nodeToBrowse, bool throwOnError)
        {
            return Browse(session, null, nodeToBrowse, throwOnError);
        }

        /// <summary>
        /// Browses a single node and follows continuation points until the server has no more,
        /// collecting every reference. A null view means the whole address space is browsed.
        /// </summary>
        public static ReferenceDescriptionCollection Browse(Session session, ViewDescription view, BrowseDescription nodeToBrowse, bool throwOnError)
        {
            try
            {
                var references = new ReferenceDescriptionCollection();
                var nodesToBrowse = new BrowseDescriptionCollection {nodeToBrowse};
                session.Browse(null, view, 0, nodesToBrowse, out var results, out var diagnosticInfos);

                // Checks that the response has one result and one diagnostic per request, so
                // results[0] below refers to this node.
                ClientBase.ValidateResponse(results, nodesToBrowse);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToBrowse);

                while (true)
                {
                    if (StatusCode.IsBad(results[0].StatusCode))
                    {
                        throw new ServiceResultException(results[0].StatusCode);
                    }

                    for (var ii = 0; ii < results[0].References.Count; ii++)
                    {
                        references.Add(results[0].References[ii]);
                    }

                    // The loop ends when there is no continuation point, or when a page comes back
                    // empty even if the server still sent one.
                    if (results[0].References.Count == 0 || results[0].ContinuationPoint == null)
                    {
                        break;
                    }

                    var continuationPoints = new ByteStringCollection { results[0].ContinuationPoint };

                    // releaseContinuationPoint false asks for the next page, not for the server to
                    // drop the point.
                    session.BrowseNext(null, releaseContinuationPoint: false, continuationPoints, out results, out diagnosticInfos);

                    ClientBase.ValidateResponse(results, continuationPoints);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, continuationPoints);
                }

                return references;
            }
            catch (Exception ex)
            {
                // Every failure, including a bad status thrown above, is wrapped with
                // BadUnexpectedError. When throwOnError is false, null is returned.
                if (throwOnError)
                {
                    throw new ServiceResultException(ex, StatusCodes.BadUnexpectedError);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the type hierarchy by following inverse HasSubtype references, one parent per
        /// step. The list starts with the direct supertype and ends with the root or the first
        /// absolute id.
        /// </summary>
        public static ReferenceDescriptionCollection BrowseSuperTypes(
            Session session,
            NodeId typeId,
            bool throwOnError)
        {
            var superTypes = new ReferenceDescriptionCollection();

            try
            {
                var nodeToBrowse = new BrowseDescription
                {
                    NodeId = typeId,
                    BrowseDirection = BrowseDirection.Inverse,
                    ReferenceTypeId = ReferenceTypeIds.HasSubtype,
                    IncludeSubtypes = false,
                    NodeClassMask = 0,
                    ResultMask = (uint)BrowseResultMask.All
                };

                var references = Browse(session, nodeToBrowse, throwOnError);

                // Each step keeps only the first reference returned. A null result from a
                // non-throwing Browse also ends the walk.
                while (references?.Count > 0)
                {
                    superTypes.Add(references[0]);

                    // An absolute id carries a namespace URI rather than a local index, so the
                    // walk stops there and does not browse further from it.
                    if (references[0].NodeId.IsAbsolute)
                    {
                        break;
                    }

                    nodeToBrowse.NodeId = (NodeId)references[0].NodeId;

                    references = Browse(session, nodeToBrowse, throwOnError);
                }

                return superTypes;
            }
            catch (Exception ex)
            {
                if (throwOnError)
                {
                    throw new ServiceResultException(ex, StatusCodes.BadUnexpectedError);
                }
            }

            return null;
        }

        /// <summary>
        /// Relies on the event fields arriving in the same order as the filter's select clauses, so
        /// clause i matches field i.
        /// </summary>
        public static NodeId GetEventType(MonitoredItem monitoredItem, EventFieldList notification)
        {
            if (monitoredItem.Status.Filter is EventFilter filter)
            {
                for (var i = 0; i < filter.SelectClauses.Count; i++)
                {
                    var select = filter.SelectClauses[i];
                    if (select.BrowsePath.Count == 1 && select.BrowsePath[0] == new QualifiedName(@"EventType"))
                    {
                        // Only a select clause whose browse path is exactly "EventType" counts. A
                        // field that is not a NodeId gives null.
                        return notification.EventFields[i].Value as NodeId;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the name to the last element of each browse path, ignoring case, and returns
        /// the field at the same index. The first match wins.
        /// </summary>
        public static object GetEventFieldValue(string name, EventFieldList notification, OpcUAFilterDefinition filter)
        {
            if (filter?.SelectClauses != null)
            {
                for (var i = 0; i < filter.SelectClauses.Count; i++)
                {
                    var select = filter.SelectClauses[i];
                    if (select.BrowsePath.Count > 0 && select.BrowsePath[^1].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return notification.EventFields[i].Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a method's InputArguments and OutputArguments properties, reads both in one Read
        /// call, and decodes them. A missing session, a missing method, or a method with neither
        /// property gives two empty lists.
        /// </summary>
        public static (List<OpcUaArgumentInfo> inputArguments, List<OpcUaArgumentInfo> outputArguments) ReadMethodArguments(OpcUaConnection connection, NodeId methodId)
        {
            var session = connection?.Client?.ClientSession;
            if (session == null || methodId == null)
            {
                return (new List<OpcUaArgumentInfo>(), new List<OpcUaArgumentInfo>());
            }

            // ContinueUntilDone lets the Browser follow continuation points itself, and the mask
            // limits results to Variable nodes.
            var browser = new Browser(session)
            {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HasProperty,
                IncludeSubtypes = true,
                ContinueUntilDone = true,
                NodeClassMask = (int)NodeClass.Variable,
                ResultMask = (uint)BrowseResultMask.All
            };

            var references = browser.Browse(methodId) ?? [];

            NodeId inputArgumentsNodeId = null;
            NodeId outputArgumentsNodeId = null;

            foreach (var reference in references)
            {
                var name = reference.BrowseName?.Name;
                // The names must match exactly, including case. The first reference with each name
                // is used.
                if (inputArgumentsNodeId == null && string.Equals(name, @"InputArguments", StringComparison.Ordinal))
                {
                    inputArgumentsNodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, session.NamespaceUris);
                }

                if (outputArgumentsNodeId == null && string.Equals(name, @"OutputArguments", StringComparison.Ordinal))
                {
                    outputArgumentsNodeId = ConvertExpandedNodeIdToNodeId(reference.NodeId, session.NamespaceUris);
                }

                if (inputArgumentsNodeId != null && outputArgumentsNodeId != null)
                {
                    break;
                }
            }

            if (inputArgumentsNodeId == null && outputArgumentsNodeId == null)
            {
                return (new List<OpcUaArgumentInfo>(), new List<OpcUaArgumentInfo>());
            }

            var readValues = new ReadValueIdCollection();
            if (inputArgumentsNodeId != null)
            {
                readValues.Add(new ReadValueId { NodeId = inputArgumentsNodeId, AttributeId = Attributes.Value });
            }

            if (outputArgumentsNodeId != null)
            {
                readValues.Add(new ReadValueId { NodeId = outputArgumentsNodeId, AttributeId = Attributes.Value });
            }

            // Results come back in request order, so the index below is advanced only for the ids
            // that were added, which keeps input and output paired with the correct result.
            session.Read(null, 0, TimestampsToReturn.Neither, readValues, out var results, out _);

            object inputArgumentsValue = null;
            object outputArgumentsValue = null;
            var index = 0;

            if (inputArgumentsNodeId != null)
            {
                inputArgumentsValue = results[index++].Value;
            }

            if (outputArgumentsNodeId != null)
            {
                outputArgumentsValue = results[index++].Value;
            }

            return (ParseArgumentArray(inputArgumentsValue), ParseArgumentArray(outputArgumentsValue));
        }

        /// <summary>
        /// A null or null-valued id gives null. An absolute id is resolved to a local index through
        /// the namespace table, and a relative one is cast directly.
        /// </summary>
        public static NodeId ConvertExpandedNodeIdToNodeId(ExpandedNodeId expandedNodeId,
            NamespaceTable namespaceUris)
        {
            if (expandedNodeId == null || expandedNodeId.IsNull)
            {
                return null;
            }

            return expandedNodeId.IsAbsolute
                ? ExpandedNodeId.ToNodeId(expandedNodeId, namespaceUris.GetOrThrowIfNull(nameof(namespaceUris)))
                : (NodeId)expandedNodeId;
        }

        /// <summary>
        /// Anything other than an ExtensionObject array, including null, gives an empty list.
        /// </summary>
        private static List<OpcUaArgumentInfo> ParseArgumentArray(object value)
        {
            var results = new List<OpcUaArgumentInfo>();

            if (value is ExtensionObject[] extensionObjects)
            {
                // stack returns ExtensionObject[], NOT Argument[]
                var rawArgs = ExtensionObject.ToArray(extensionObjects, typeof(Argument)) as Argument[];

                if (rawArgs != null)
                {
                    foreach (var arg in rawArgs)
                    {
                        // DataType holds the name of the built-in type, while DataTypeId keeps the
                        // original node id.
                        results.Add(new OpcUaArgumentInfo
                        {
                            Name = arg.Name,
                            DataTypeId = arg.DataType,
                            DataType = TypeInfo.GetBuiltInType(arg.DataType).ToString(),
                            ValueRank = arg.ValueRank,
                            Description = arg.Description?.Text
                        });
                    }
                }
            }

            return results;
        }

        public static string GetCombinedMessageColumnName(string id, int subscriptionNumber)
        {
            // Searches the trimmed id for the last '/', but the Substring below uses the untrimmed id,
            // so a trailing slash gives an empty alias. "a/b" gives "b"; "a/b/" gives "". The name
            // is "Sub{n}_{alias}", for example "Sub2_b".
            var lastSlashIndex = (id ?? string.Empty).TrimEnd('/').LastIndexOf('/');
            // The alias goes through ConvertHelper.ConvertToValidName before it is used in the
            // column name.
            var alias = ConvertHelper.ConvertToValidName((lastSlashIndex > -1) ? id.Substring(lastSlashIndex + 1) : id);
            var columnName = $"Sub{subscriptionNumber}_{alias}";
            return columnName;
        }
    }
}
