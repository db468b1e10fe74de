/*
 * Presents a received OPC UA event to Lua as an object whose fields are read by name. Field values
 * come from the event field list, are matched through the filter's select clauses and are
 * converted to Lua-friendly values, while numeric indexing and assignment are refused. Pairs
 * enumerates the selected fields. CallMethod calls a method on the server, using the event rebuilt
 * from its fields as the target object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Opc.Ua;
using Opc.Ua.Client;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Represents event data in Obdenix.
    /// </summary>
    public class OpcUAEventUserData : ComplexElementUserData<object>
    {
        private readonly Session _session;
        private readonly EventFieldList _eventFields;
        private readonly OpcUAFilterDefinition _eventFilter;
        private readonly string _eventTypeName;
        
        /// <summary>
        /// Creates a new instance of <see cref="OpcUAEventUserData"/>.
        /// </summary>
        public OpcUAEventUserData(Session session, EventFieldList eventFields, OpcUAFilterDefinition eventFilter, string eventTypeName) : base(string.Empty)
        {
            _session = session;
            _eventFields = eventFields;
            _eventFilter = eventFilter;
            _eventTypeName = eventTypeName;
        }

        [MoonSharpVisible(true)]
        public DynValue CallMethod(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
            {
                throw new ScriptRuntimeException($"wrong number of arguments to 'CallMethod'");
            }

            var methodNodeString = args.AsType(0, nameof(CallMethod), DataType.String).String;

            if (methodNodeString.IsNullOrWhiteSpace() || !OpcUaHelper.TryParseNodeId(methodNodeString, out var methodNodeId))
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(CallMethod), $"method node id not valid");
            }
            
            // The session must be present, connected and still receiving keep-alives before any
            // call is made.
            if (_session == null || !_session.Connected || _session.KeepAliveStopped)
            {
                throw new ScriptRuntimeException("session with server has been disrupted (CallMethod)");
            }
            
            var inputValues = new List<object>();
            IList<object> results;
            if (args.Count > 1)
            {
                // Arguments after the method node ID are passed on in order, converted without a
                // target type.
                for (var i = 1; i < args.Count; i++)
                {
                    inputValues.Add(args[i].GetOrThrowIfBadArgument(i, nameof(CallMethod)).ToObjectValue());
                }
            }
            
            try
            {
                // A BaseEventState is filled from the select clauses and field values so that its
                // NodeId can serve as the object the method is called on.
                var ctx = new BaseEventState(null);
                ctx.Update(_session.SystemContext, _eventFilter.SelectClauses, _eventFields);
                results = _session.Call(ctx.NodeId, methodNodeId, inputValues.ToArray());
            }
            catch (Exception e)
            {
                throw new ScriptRuntimeException(e);
            }
            
            // No outputs give nil; otherwise the outputs are returned as a collection that can be
            // indexed.
            if (results == null || results.Count == 0)
            {
                return DynValue.Nil;
            }

            return UserData.Create(new OpcUaResultCollectionUserData(results));

        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            try
            {
                // retriving the value for indexName from the message
                if (_eventFields != null && _eventFilter != null && indexName != null)
                {
                    try
                    {
                        var value = OpcUaHelper.GetEventFieldValue(indexName, _eventFields, _eventFilter);
                        // A null field value falls through to the EventTypeName check. A selected
                        // field with that name therefore takes precedence, and the stored event
                        // type name is only used when the field lookup gives null.
                        if(value != null)
                        {
                            value = OpcUaHelper.ConvertToBestMatchForLua(value);

                            return value.ToDynValue();
                        }
                        if (indexName.Equals("EventTypeName", StringComparison.OrdinalIgnoreCase))
                        {
                            return DynValue.NewString(_eventTypeName ?? string.Empty);
                        }

                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Unable to read event field value.");
                    }
                }
            }
            catch
            {
                ;
            }

            return DynValue.Nil;
        }

        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            // Do not allow the access to the event data using the index; makes no sense, may lead to half filled data (index 0 is the name)
            throw new NotSupportedException("Not allowed to access event data using index.");
        }
        
        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            throw new NotSupportedException("Not allowed to set property value.");
        }

        public override IEnumerator Pairs()
        {
            // Enumeration starts at index 1, skipping the first field. Each value is paired with
            // the first browse path element of the select clause at the same position, so the
            // clauses and fields must be in the same order.
            for (var i = 1; i < _eventFields.EventFields.Count; i++)
            {
                var propertyName = _eventFilter.SelectClauses[i].BrowsePath[0].Name;
                var propertyValue = _eventFields.EventFields[i].Value;

                if (propertyValue != null)
                {
                    propertyValue = OpcUaHelper.ConvertToBestMatchForLua(propertyValue);
                }
                
                yield return DynValue.NewTuple(DynValue.NewString(propertyName), 
                    propertyValue.ToDynValue());
            }
        }
    }
}
