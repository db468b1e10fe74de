/*
 * Gives Lua scripts a way to send events through an Azure IoT Hub list element. The descriptor
 * maps a named member to AzureIoTHubListElementUserData, whose SendEvent overloads pass a message
 * to the element. The overload that takes a table converts it to string key/value properties
 * first.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

// ReSharper disable once CheckNamespace
namespace Obdenix.Runtime.Scripting
{
    public class AzureIoTHubListElementDescriptor : ListElementBaseDescriptor<AzureIoTHubListElement, AzureIoTHubListElementUserData>
    {
        /// <summary>
        /// Chains to the two-argument constructor with isReadOnly false.
        /// </summary>
        public AzureIoTHubListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public AzureIoTHubListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    public class AzureIoTHubListElementUserData : ListElementBaseUserData<AzureIoTHubListElement>
    {
        public AzureIoTHubListElementUserData(AzureIoTHubListElement value)
            : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void SendEvent(string message)
        {
            Value?.SendEvent(message);
        }

        [MoonSharpVisible(true)]
        public void SendEvent(string message, Table properties)
        {
            // No properties table means a plain send.
            if (properties == null)
            {
                Value?.SendEvent(message);
            }
            else
            {
                try
                {
                    var dictionary = new Dictionary<string, string>();
                    foreach (var keyValuePair in properties.Pairs)
                    {
                        // Wrong key or value types are logged as warnings but do not stop the pair
                        // from being added.
                        if (keyValuePair.Key.Type != DataType.String && keyValuePair.Key.Type != DataType.Number)
                        {
                            Log.Warning($"{Value?.Name ?? "UnknownDataSource"},SendEvent,MessageProperties,KeyTypeIsWrong");
                        }
                        if (keyValuePair.Value.Type != DataType.Boolean && keyValuePair.Value.Type != DataType.Number && keyValuePair.Value.Type != DataType.String)
                        {
                            Log.Warning($"{Value?.Name ?? "UnknownDataSource"},SendEvent,MessageProperties,ValueTypeIsWrong");
                        }  
                        // A Lua boolean is written as "true" or "false", and any other value as
                        // its CastToString text. Two keys with the same text, such as 2 and "2",
                        // make Add throw.
                        dictionary.Add(keyValuePair.Key.CastToString(), keyValuePair.Value.Type == DataType.Boolean ? (keyValuePair.Value.Boolean ? "true" : "false") : keyValuePair.Value.CastToString());
                    }
                    
                    Value?.SendEvent(message, dictionary);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    // The error is logged here and then passed on unchanged to the caller.
                    throw;
                }
            }
        }
    }
}
