/*
 * Wraps a custom list element for scripting and, at construction, adds one member per function in
 * the list's definition so scripts can call them by name. ExecuteFunction offers the same calls
 * with the function name given at runtime. Both paths use the conversions in
 * WebCustomListScriptingExtensions.
 */
using Obdenix.Runtime.Scripting;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime.Web.Core
{
    internal sealed class WebCustomListElementUserData : ReloadableListElementUserData<WebCustomListElement>
    {
        public WebCustomListElementUserData(WebCustomListElement value)
            : base(value)
        {
            try
            {
                CustomListDefinition definition = value?.Definition;
                CustomListFunctionDefinitionCollection functions = definition?.Functions;
                // Lists without functions keep only the base members and skip the member cache
                // update.
                if (functions is not null && functions.Count > 0)
                {
                    foreach (KeyValuePair<string, IMemberDescriptor> descriptor
                        in WebCustomListElementFunctionDescriptor.CreateMembers(GetType(), value, functions))
                    {
                        AddMember(descriptor.Key, descriptor.Value);
                    }

                    if (!CachedMembersUsed)
                    {
                        UpdateMemberCache();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a repeated function name rejected by the dictionary, is
                // rethrown as a script error that carries the list ID.
                throw new ScriptRuntimeException($"Unable to add function members to scripting instance for CustomList with ID '{value?.CustomListID}'.", ex);
            }
        }

        [MoonSharpVisible(true)]
        public DynValue ExecuteFunction(Script script, string functionName, params DynValue[] dynValParameters)
        {
            try
            {
                List<object> parameters = WebCustomListScriptingExtensions.ToFunctionParameters(dynValParameters);
                // A null Value gives null results, which ToReturnValue turns into nil.
                return WebCustomListScriptingExtensions.ToReturnValue(script, Value?.ExecuteFunction(functionName, parameters));
            }
            catch (MessageException ex)
            {
                // Only the message text is kept; the MessageException is not attached as inner
                // exception.
                throw new ScriptRuntimeException(ex.Message);
            }
            catch (ScriptRuntimeException)
            {
                // Script errors pass through unchanged, while any other exception is wrapped
                // below.
                throw;
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }
    }
}
