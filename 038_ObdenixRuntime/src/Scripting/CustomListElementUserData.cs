/*
 * Script wrapper for a CustomListElement that, on top of ReloadableListElementUserData, adds one
 * callable member per function in the list's definition. Members come from
 * CustomListElementFunctionDescriptor.CreateMembers, are registered with AddMember, and the member
 * cache is refreshed afterwards; any failure in this step surfaces as a ScriptRuntimeException
 * naming the list's CustomListID.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;

using Obdenix.ExtensionKit;

namespace Obdenix.Runtime.Scripting
{
   
    internal class CustomListElementUserData : ReloadableListElementUserData<CustomListElement>
    {
        public CustomListElementUserData(CustomListElement value)
            : base(value)
        {
            try
            {
                CustomListDefinition definition = value?.Definition;
                // A null value, or a definition without functions, adds no members and skips the
                // cache update.
                if (definition != null && definition.Functions != null && definition.Functions.Count > 0)
                {
                    var functionMembers = CustomListElementFunctionDescriptor.CreateMembers(GetType(), value, definition.Functions);
                    foreach (var function in functionMembers)
                    {
                        AddMember(function.Key, function.Value);
                    }
                    // update map
                    if (CachedMembersUsed == false)
                    {
                        UpdateMemberCache();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException($"Unable to add function members to scripting instance for CustomList with ID '{value.CustomListID}'.", ex);
            }
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            return base.TryIndexUnknown(script, obj, indexName);
        }
    }

}
