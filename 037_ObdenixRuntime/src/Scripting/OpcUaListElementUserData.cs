/*
 * Exposes an OPC UA list element to Lua, giving access to its subscription ID, its enabled flag
 * and the client session of its connection. CallMethod, ReadValue and WriteValue parse node ID
 * strings, require the session and wrap server exceptions in ScriptRuntimeException.
 * ConditionRefresh asks the session to refresh conditions for this element. Subscribe and
 * Unsubscribe forward to the element's SubscribeNode and UnsubscribeNode and wait for them to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    public class OpcUaListElementUserData : ConnectionListElementUserData<OpcUaListElement>
    {
        [MoonSharpVisible(true)]
        public int SubscriptionID => Value?.Connection?.Client?.GetSubscriptionIdForListElement(Value) ?? -1;
        
        [MoonSharpVisible(true)]
        public bool IsEnabled
        {
            // Unlike SubscriptionID, this needs a non-null element.
            get => Value.IsEnabled;
            set => Value.IsEnabled = value;
        }

        public OpcUaListElementUserData(OpcUaListElement value) : base(value) { }

        [MoonSharpVisible(true)]
        public DynValue CallMethod(string objectId, string methodId, CallbackArguments args)
        {
            if (string.IsNullOrWhiteSpace(objectId) || !OpcUaHelper.TryParseNodeId(objectId, out var resolvedObjectId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(CallMethod),
                    $"Could not parse nodeId for the object the method is called on.");
            }

            if (string.IsNullOrWhiteSpace(methodId) || !OpcUaHelper.TryParseNodeId(methodId, out var resolvedMethodId))
            {
                throw ScriptRuntimeException.BadArgument(1, nameof(CallMethod),
                    $"Could not parse nodeId for the method is called on.");
            }

            var session = Value?.Connection?.Client;
            if (session == null)
            {
                throw new ScriptRuntimeException("session with server has been disrupted (CallMethod)");
            }

            // Values after the two node IDs are passed on in order, converted without a target
            // type or the input argument adaptation used on connections. With four arguments,
            // indexes 2 and 3 become the method inputs.
            var inputValues = args.Count > 2 ? Enumerable.Range(2, args.Count - 2).Select(idx =>
                args[idx].GetOrThrowIfBadArgument(idx, nameof(CallMethod)).ToObjectValue()).ToList() : [];

            IList<object> results = null;
            try
            {
                results = session.CallMethod(resolvedObjectId, resolvedMethodId, inputValues.ToArray());

            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }

            // Unlike the connection-level call, outputs come back as nil when empty, or otherwise
            // as a collection that can be indexed, rather than as a string.
            if (results == null || results.Count == 0)
            {
                return DynValue.Nil;
            }
            
            return UserData.Create(new OpcUaResultCollectionUserData(results));
        }
        
        [MoonSharpVisible(true)]
        public DynValue ReadValue(string nodeIdString)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out var nodeId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(ReadValue), 
                    $"node id not valid");
            }
            
            var session = Value?.Connection?.Client;
            if (session == null)
            {
                throw new ScriptRuntimeException("session with server has been disrupted (ReadValue)");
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

            // A missing data value or a null value reads as nil; anything else is converted to a
            // Lua-friendly type.
            if (dataValue == null || dataValue.Value == null)
            {
                return DynValue.Nil;
            }
            
            return OpcUaHelper.ConvertToBestMatchForLua(dataValue.Value).ToDynValue();
        }
        
        [MoonSharpVisible(true)]
        public void WriteValue(string nodeIdString, object value)
        {
            if (string.IsNullOrWhiteSpace(nodeIdString) || !OpcUaHelper.TryParseNodeId(nodeIdString, out var nodeId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(WriteValue),
                    $"node id not valid");
            }

            var session = Value?.Connection?.Client;;
            if (session == null)
            {
                throw new ScriptRuntimeException("session with server has been disrupted (WriteValue)");
            }

            try
            {
                // The value is written as passed from Lua, without a prior read.
                session.WriteValue(nodeId, value);  
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }
        }

        [MoonSharpVisible(true)]
        public void ConditionRefresh()
        {
            var session = Value?.Connection?.Client;;
            
            // we only refresh on value elements - that are fed after finishing the condition refresh.
            // therefore the refresh is coupled to the element of the list element - which knows when
            // all elements have been transmitted..
            try
            {
                // Any failure from the refresh, including one from a null session, reaches the
                // script as a ScriptRuntimeException.
                session.ConditionRefresh(Value);
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }
        }

        [MoonSharpVisible(true)]
        public void Subscribe(string nodeIdString)
        {
            // Blocks the script until the asynchronous subscribe finishes and discards its result.
            // A failure in the task is rethrown through Result, wrapped in an AggregateException.
            _ = Value.SubscribeNode(nodeIdString).Result;
        }

        [MoonSharpVisible(true)]
        public void Unsubscribe(string nodeIdString)
        {
            // Waits on the unsubscribe in the same way and discards the result.
            _ = Value.UnsubscribeNode(nodeIdString).Result;
        }
    }
}
