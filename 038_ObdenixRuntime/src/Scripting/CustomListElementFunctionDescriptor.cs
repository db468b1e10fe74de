/*
 * Turns the functions defined on a custom list into script-callable methods. CreateMembers builds
 * one named member per function, each wrapping a single CustomListElementFunctionDescriptor in an
 * OverloadedMethodMemberDescriptor, and the descriptor's constructor turns the function's input
 * parameter definitions into MoonSharp parameters. When a script calls the member, Invoke converts
 * the DynValue arguments, runs the function by name on the captured CustomList and converts the
 * result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obdenix.Runtime;

using Obdenix.ExtensionKit;

using MoonSharp.Interpreter;

using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;


namespace Obdenix.Runtime.Scripting
{
    internal class CustomListElementFunctionDescriptor : HardwiredMethodMemberDescriptor
    {
        public CustomListElement CustomList { get; protected set; } = null;

        public CustomListFunctionDefinition Function { get; protected set; } = null;


        public CustomListElementFunctionDescriptor(CustomListElement customList, CustomListFunctionDefinition function)
        {
            this.CustomList = customList.GetOrThrowIfNull(nameof(customList));
            this.Function = function.GetOrThrowIfNull(nameof(function));
            // Stays null when there are no input parameters, and becomes an empty array at
            // Initialize.
            ParameterDescriptor[] parameters = null;
            if (function.InputParameters != null && function.InputParameters.Count > 0)
            {
                List<ParameterDescriptor> list = new List<ParameterDescriptor>();
                Type type = null;
                for (int i = 0; i < function.InputParameters.Count; i++)
                {
                    CustomListFunctionInputParameterDefinition def = function.InputParameters[i];
                    // Definitions whose type cannot be resolved are skipped, but i still counts
                    // them, so names keep their position: if the second of three fails, the names
                    // start p1_ and p3_.
                    if (def.TryGetDotNetType(out type) == true)
                    {
                        // HINT: we use object/DynValue because we want to fully support scripting engine for all parameters
                        type = typeof(DynValue);
                        // The resolved type is discarded in favour of DynValue, so scripts may
                        // pass any Lua value; the i + 1 prefix keeps names distinct even if
                        // ConvertToValidName maps two names alike.
                        string parameterName = $"p{i + 1}_{ConvertHelper.ConvertToValidName(def.Name ?? string.Empty)}";
                        list.Add(new ParameterDescriptor(parameterName, type));
                    }
                }
                parameters = list.ToArray();
            }
            // Registered under the name .ctor, as static and not as an extension method.
            this.Initialize(".ctor", true, parameters ?? Array.Empty<ParameterDescriptor>(), false);
        }

        /// <summary>
        /// Runs the function on the extension with the script's arguments; one result comes back as
        /// a value, several as a tuple.
        /// </summary>
        protected override object Invoke(Script script, object obj, object[] pars, int argscount)
        {
            // obj is not used: every call goes to the CustomList and function name captured in the
            // constructor.
            var parameters = Web.Core.WebCustomListScriptingExtensions.ToFunctionParameters(pars?.Cast<DynValue>());
            return Web.Core.WebCustomListScriptingExtensions.ToReturnValue(script, CustomList.ExecuteFunction(Function.Name, parameters));
        }

        public static IReadOnlyDictionary<string, IMemberDescriptor> CreateMembers(Type type, CustomListElement customList, CustomListFunctionDefinitionCollection functions)
        {
            // create functional members, we allow overload function support for all defined input parameters
            Dictionary<string, IMemberDescriptor> members = new Dictionary<string, IMemberDescriptor>();
            if (type != null && customList != null && functions != null)
            {
                foreach (CustomListFunctionDefinition function in functions)
                {
                    // Functions with a blank name are left out; a repeated name makes
                    // Dictionary.Add throw ArgumentException.
                    if (function.Name.IsNotNullOrWhiteSpace())
                    {
                        IOverloadableMemberDescriptor[] descriptors = new IOverloadableMemberDescriptor[1]
                        {
                            new CustomListElementFunctionDescriptor(customList, function)
                        };
                        members.Add(function.Name, new OverloadedMethodMemberDescriptor(function.Name, type, descriptors));
                    }
                }
            }
            return members;
        }

    }

}
