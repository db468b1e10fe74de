/*
 * Exposes an OPC UA connection to Lua with method calls, reads and writes on arbitrary nodes. Each
 * operation parses its node ID strings first, then requires the connection's client session. Any
 * exception from the server call is wrapped in a ScriptRuntimeException so the script sees a Lua
 * error. CallMethod also reads the method's declared input arguments and uses
 * AdaptToBespokeDataType to turn Lua numbers, strings and booleans into the declared built-in
 * types, and it returns its outputs flattened into a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Runtime.ConnectionManager;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json;
using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    public class OpcUaConnectionUserData : ConnectionUserData<OpcUaConnection>
    {
        public OpcUaConnectionUserData(OpcUaConnection connection) : base(connection) { }

        [MoonSharpVisible(true)]
        public string CallMethod(string objectId, string methodId, CallbackArguments args)
        {
            // Empty, whitespace or unparsable IDs are rejected as bad arguments at the position
            // the script sees: 0 for the object and 1 for the method.
            if (string.IsNullOrWhiteSpace(objectId) || !OpcUaHelper.TryParseNodeId(objectId, out var resolvedObjectId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(CallMethod),
                    $"Could not parse node ID for the object the method is called on.");
            }

            if (string.IsNullOrWhiteSpace(methodId) || !OpcUaHelper.TryParseNodeId(methodId, out var resolvedMethodId))
            {
                throw ScriptRuntimeException.BadArgument(1, nameof(CallMethod),
                    $"Could not parse node ID for the method to call.");
            }

            var session = Value?.Client;
            if (session == null)
            {
                throw new ScriptRuntimeException("Session with server has been disrupted (CallMethod)");
            }
            
            // Only the input argument descriptions are used; the output descriptions are
            // discarded.
            var (inputArguments, _) = OpcUaHelper.ReadMethodArguments(Value, resolvedMethodId);

            // Script values start at argument index 2, after the two node IDs. The value at index
            // idx is paired with input description idx minus 2, and a missing description leaves
            // the value unchanged. For example, with five arguments, indexes 2, 3 and 4 map to
            // descriptions 0, 1 and 2.
            var inputValues = args.Count > 2 ? Enumerable.Range(2, args.Count - 2).Select(idx =>
                AdaptToBespokeDataType(args[idx].GetOrThrowIfBadArgument(idx, nameof(CallMethod)).ToObjectValue(), inputArguments.ElementAtOrDefault(idx - 2))).ToList() : [];

            IList<object> results = null;
            try
            {
                results = session.CallMethod(resolvedObjectId, resolvedMethodId, inputValues.ToArray());

            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }

            // No outputs give an empty string, and a single output gives its ToString text, with
            // null read as empty.
            if (results == null || results.Count == 0) return "";
            if (results.Count == 1) return results[0]?.ToString() ?? "";

            try
            {
                // Several outputs are returned as a JSON array; for example, outputs 1 and "a"
                // become [1,"a"]. If serialization fails, the outputs are joined with commas and
                // null entries are written as null.
                return JsonConvert.SerializeObject(results);
            }
            catch (JsonSerializationException _)
            {
                return string.Join(", ", results.Select(o => o?.ToString() ?? "null"));
            }
        }

        [MoonSharpVisible(true)]
        public DynValue ReadValue(string nodeIdString)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out var nodeId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(ReadValue), "Node ID not valid");
            }

            var session = Value?.Client;
            if (session == null)
            {
                throw new ScriptRuntimeException("Session with server has been disrupted (ReadValue)");
            }

            DataValue dataValue = null;
            try
            {
                dataValue = session.ReadValue(nodeId);
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }

            // A missing data value and a null value both read as nil.
            if (dataValue == null || dataValue.Value == null)
            {
                return DynValue.Nil;
            }

            // The value is converted to a Lua-friendly type before it is wrapped.
            return OpcUaHelper.ConvertToBestMatchForLua(dataValue.Value).ToDynValue();
        }

        [MoonSharpVisible(true)]
        public void WriteValue(string nodeIdString, object value)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out var nodeId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(WriteValue), "Node ID not valid");
            }

            var session = Value?.Client;
            
            // Retrieve the current value of the element, which also determines its data type for serialization.
            // Will throw an exception if the node does not exist on the target OPC UA server.
            ReadValue(nodeIdString);
            
            if (session == null)
            {
                throw new ScriptRuntimeException("Session with server has been disrupted (WriteValue)");
            }

            try
            {
                // The value is written as received from Lua, without the type adaptation that
                // CallMethod applies.
                session.WriteValue(nodeId, value);
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }

        }

        /// <summary>
        /// Attempts to convert between numeric types and back for old Obdenix OPC UA method bodies. The OPC UA node
        /// <see href="https://reference.opcfoundation.org/Core/Part5/v105/docs/6.3"/> contains a <code>DataType
        /// </code> value, which exposes which native type the framework is going to send on the high level API. For
        /// instance, Boolean serialize to <see langword="bool"/>, String to <see langword="string"/>, Int32 to
        /// <see langref="int"/> and so on. It so happens that Lua scripts always pass numerical values to the
        /// framework, even in case of UInt16 or UInt32 for instance.
        /// </summary>
        /// <param name="value">The value passed from the user via Lua.</param>
        /// <param name="argumentInfo">Bespoke argument info including the extended data type enumeration.</param>
        /// <returns>The casted input or the <paramref name="value"/> parameter if no cast was possible.</returns>
        private object AdaptToBespokeDataType(object value, OpcUaArgumentInfo argumentInfo)
        {
            // Without a value or an argument description there is nothing to adapt, so the value
            // is returned unchanged.
            if (value == null || argumentInfo == null) return value;
            try
            {
                // The description's DataType text is matched case-insensitively against
                // BuiltInType names; any other text leaves the value as it is.
                if (!Enum.TryParse(argumentInfo.DataType, true, out BuiltInType builtInType)) return value;
                
                switch (value)
                {
                    // Lua numbers arrive as double. System.Convert rounds to the nearest integer
                    // with halves going to even, so 2.5 becomes 2 and 3.5 becomes 4. A value
                    // outside the target range, such as 70000 for UInt16, throws and is caught
                    // below, so the double is passed on unchanged. Any non-zero number counts as
                    // true for Boolean.
                    case double numericValue:
                        return builtInType switch
                        {
                            BuiltInType.Int32 => Convert.ToInt32(numericValue),
                            BuiltInType.Int16 => Convert.ToInt16(numericValue),
                            BuiltInType.Int64 => Convert.ToInt64(numericValue),
                            BuiltInType.UInt32 => Convert.ToUInt32(numericValue),
                            BuiltInType.UInt16 => Convert.ToUInt16(numericValue),
                            BuiltInType.UInt64 => Convert.ToUInt64(numericValue),
                            BuiltInType.Byte => Convert.ToByte(numericValue),
                            BuiltInType.SByte => Convert.ToSByte(numericValue),
                            BuiltInType.Float => Convert.ToSingle(numericValue),
                            BuiltInType.Double => numericValue,
                            BuiltInType.Boolean => numericValue != 0,
                            _ => value
                        };
                    // Strings are parsed with the current culture. Text that does not parse
                    // throws, and the original string is passed on.
                    case string stringValue:
                        return builtInType switch
                        {
                            BuiltInType.Int32 => int.Parse(stringValue),
                            BuiltInType.Int16 => short.Parse(stringValue),
                            BuiltInType.Int64 => long.Parse(stringValue),
                            BuiltInType.UInt32 => uint.Parse(stringValue),
                            BuiltInType.UInt16 => ushort.Parse(stringValue),
                            BuiltInType.UInt64 => ulong.Parse(stringValue),
                            BuiltInType.Byte => byte.Parse(stringValue),
                            BuiltInType.SByte => sbyte.Parse(stringValue),
                            BuiltInType.Float => float.Parse(stringValue),
                            BuiltInType.Double => double.Parse(stringValue),
                            BuiltInType.Boolean => bool.Parse(stringValue),
                            BuiltInType.DateTime => DateTime.Parse(stringValue),
                            BuiltInType.String => stringValue,
                            _ => value
                        };
                    // Booleans map to 1 or 0 for Int32 and to True or False text for String.
                    case bool boolValue:
                        return builtInType switch
                        {
                            BuiltInType.Boolean => boolValue,
                            BuiltInType.Int32 => boolValue ? 1 : 0,
                            BuiltInType.String => boolValue.ToString(),
                            _ => value
                        };
                }
            } catch { /*Do nothing*/ }

            // Values of any other kind, and every failed conversion, reach here unchanged.
            return value;
        }
    }
}
