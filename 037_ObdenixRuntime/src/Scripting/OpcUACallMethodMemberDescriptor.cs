/*
 * Exposes one configured OPC UA method as a member that Lua can call. The constructor resolves the
 * object and method node IDs once, from namespace URIs and identifiers, against the session's
 * namespace table. Invoke converts each Lua argument to its declared input type, calls the method
 * on the session and wraps the outputs for the script.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;
using MoonSharp.Interpreter;
using Convert = System.Convert;


namespace Obdenix.Runtime.Scripting
{
    public class OpcUACallMethodMemberDescriptor : OptionalParametersMethodMemberDescriptor<OpcUAListElementMethod>
    {
        private readonly Session _session;
        private readonly NodeId _objectID;
        private readonly NodeId _methodID;

        public OpcUACallMethodMemberDescriptor(Session session, OpcUAListElementMethod data) : base(data.GetOrThrowIfNull(nameof(data)).Name, data)
        {
            _session = session.GetOrThrowIfNull(nameof(session));
            _objectID = OpcUaHelper.ToNodeID(session.NamespaceUris, data.ObjectNamespaceURI, data.ObjectIdentifier);
            _methodID = OpcUaHelper.ToNodeID(session.NamespaceUris, data.MethodNamespaceURI, data.MethodIdentifier);
        }
        
        protected override object Invoke(Script script, object instance, object[] parameters, int argCount)
        {
            // Only the callback form, a ScriptExecutionContext followed by CallbackArguments, is
            // handled. The argument count must also equal the number of declared input parameters:
            // with two declared inputs and three passed, the call falls through to the
            // wrong-number error below.
            if (argCount == 2 && parameters[0] is ScriptExecutionContext)
            {
                if (parameters[1] is CallbackArguments args && Data.InputParameters.Count == args.Count)
                {
                    // check input parameters
                    var inputValues = new List<object>();
                    for (var i = 0; i < args.Count; i++)
                    {
                        try
                        {
                            var type = Data.InputParameters[i].Type;
                            // Each value goes through three steps: the Lua value is read as the
                            // declared type, adjusted by the helper and finally forced with
                            // Convert.ChangeType. A failure at any step is reported against the
                            // parameter's name.
                            var value = args[i].GetOrThrowIfBadArgument(i, Name).ToObjectValue(type);
                            value = OpcUaHelper.ConvertToDataType(type, value);
                            inputValues.Add(Convert.ChangeType(value, type));
                        }
                        catch
                        {
                            throw ScriptRuntimeException.BadArgument(i, Name, "unable to convert value for input argument '" + Data.InputParameters[i].Name + "'");
                        }
                    }

                    IList<object> results = null;
                    try
                    {
                        results = _session.Call(_objectID, _methodID, inputValues.ToArray());
                    }
                    catch (Exception e)
                    {
                        throw new ScriptRuntimeException(e);
                    }
                
                    // Empty or missing outputs return nil; otherwise the outputs can be indexed
                    // from Lua.
                    if (results == null || results.Count == 0)
                    {
                        return DynValue.Nil;
                    }

                    return UserData.Create(new OpcUaResultCollectionUserData(results));
                }
            }

            throw new ScriptRuntimeException($"wrong number of arguments to '{Name}'");
        }

    }
}
