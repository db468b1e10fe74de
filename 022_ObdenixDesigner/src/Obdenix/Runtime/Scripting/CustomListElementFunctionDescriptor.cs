using System;
using System.Collections.Generic;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Custom function descriptor for functions of a (register) custom list.
    /// </summary>
    internal class CustomListElementFunctionDescriptor : HardwiredMethodMemberDescriptor
    {
        /// <summary>
        /// Custom list this function belongs to.
        /// </summary>
        public CustomListElementInfo CustomList { get; protected set; }

        /// <summary>
        /// CustomListFunctionDefinition object from the SDK this element is representing.
        /// </summary>
        public CustomListFunctionDefinition Function { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the descriptor.
        /// </summary>
        /// <param name="customList">Custom list declaring a function (cannot be null).</param>
        /// <param name="function">Function definition on the custom list (cannot be null).</param>
        public CustomListElementFunctionDescriptor(
                        CustomListElementInfo customList,
                        CustomListFunctionDefinition function)
        {
            // Both arguments are checked first, so a null throws before any parameter work starts.
            CustomList = customList.GetOrThrowIfNull(nameof(customList));
            Function = function.GetOrThrowIfNull(nameof(function));

            // This stays null when the function has no input parameters; Initialize then gets an
            // empty array instead.
            ParameterDescriptor[]? parameters = null;

            if (function.InputParameters is not null && function.InputParameters.Count > 0)
            {
                List<ParameterDescriptor> parameterDescriptors = new();

                for (int i = 0; i < function.InputParameters.Count; i++)
                {
                    var p = function.InputParameters[i];
                    // A parameter whose .NET type cannot be resolved gets no descriptor, so the
                    // descriptor count can be lower than InputParameters.Count.
                    if (p.TryGetDotNetType(out var type))
                    {
                        // I am not so sure, whether this is the right solution, but it seems
                        // that a) the number of parameter descriptors seems to have to match
                        // the way, the arguments are going to be resolved by the interpreter -- 
                        // even if this is not consistent with the way, methods with variable
                        // parameters are being provided to the interpreter through the type
                        // descriptors system -- and b) ParameterDescriptor behave a bit
                        // "special" considering the types they accept, so we rather use
                        // T:MoonSharp.Interpreter.DynValue here and handle the parameter
                        // type check manually later below.
                        type = typeof(DynValue);

                        // There seem to be issues with names -- actually there are issues
                        // with "named variables" in lua as they to not follow the regular
                        // naming conventions -- so we add a "pX_" prefix (X being the
                        // one-based index) to the name.
                        string? name = $"p{i + 1}_{ConvertHelper.ConvertToValidName(p.Name ?? string.Empty)}";
                        // The one-based prefix keeps names distinct, e.g. the second parameter's
                        // name always starts with "p2_".
                        parameterDescriptors.Add(new ParameterDescriptor(name, type));
                    }
                }

                parameters = parameterDescriptors.ToArray();
            }

            // The descriptor is registered as static and not as an extension method, so no
            // instance argument is taken from the Lua call.
            Initialize(
                ".ctor",
                true,
                parameters ?? Array.Empty<ParameterDescriptor>(),
                false);
        }

        /// <summary>
        /// Invokes the function on the instance.
        /// </summary>
        /// <param name="script">Current script object.</param>
        /// <param name="obj">Object the method will be invoked on.</param>
        /// <param name="pars">Parameters for the method in Lua format.</param>
        /// <param name="argscount">Number of arguments for the method.</param>
        /// <returns>Method results in Lua format.</returns>
        protected override object? Invoke(Script script, object? obj, object?[] pars, int argscount)
        {
            // i walks pars in step with the input parameters that got a descriptor and is also
            // advanced for optional parameters.
            int i = 0;

            if (Function.InputParameters is not null)
            foreach (var p in Function.InputParameters)
            {
                // Parameters without a resolvable type have no descriptor and no entry in pars.
                if (!p.TryGetDotNetType(out _))
                {
                    continue;
                }

                // Optional parameters are never type checked.
                if (!p.Optional)
                {
                    // A null entry or an entry that is not a DynValue is reported as a bad
                    // parameter.
                    var dyn = pars[i] as DynValue;
                    if (dyn is not null)
                    {
                        // Type names are compared case-insensitively; types other than Double,
                        // String and Boolean pass unchecked.
                        if (p.Type.Equals("Double", StringComparison.InvariantCultureIgnoreCase) && dyn.Type != DataType.Number)
                        {
                            throw new Exception(string.Format(
                                ResourcesHelper.GetValue("CustomListElementFunctionDescriptor_ParameterOfType_Expected"),
                                Function.Name, ResourcesHelper.GetValue("_General_Number")));
                        }
                        if (p.Type.Equals("String", StringComparison.InvariantCultureIgnoreCase) && dyn.Type != DataType.String)
                        {
                            throw new Exception(string.Format(
                                ResourcesHelper.GetValue("CustomListElementFunctionDescriptor_ParameterOfType_Expected"),
                                Function.Name, ResourcesHelper.GetValue("_General_String")));
                        }
                        if (p.Type.Equals("Boolean", StringComparison.InvariantCultureIgnoreCase) && dyn.Type != DataType.Boolean)
                        {
                            throw new Exception(string.Format(
                                ResourcesHelper.GetValue("CustomListElementFunctionDescriptor_ParameterOfType_Expected"),
                                Function.Name, ResourcesHelper.GetValue("_General_Boolean")));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(
                            ResourcesHelper.GetValue("CustomListElementFunctionDescriptor_BadParameter"),
                            Function.Name));
                    }
                }
                ++i;
            }

            // Only the first return parameter decides the result: 0.0 for Double, false for
            // Boolean, and null for String, any other type or no return parameter.
            if (Function.ReturnParameters.Count > 0)
            {
                if (Function.ReturnParameters[0].Type.Equals("Double", StringComparison.InvariantCultureIgnoreCase))
                {
                    return (double)0;
                }
                else if (Function.ReturnParameters[0].Type.Equals("String", StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
                else if (Function.ReturnParameters[0].Type.Equals("Boolean", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the map containing the functions of a register custom list.
        /// </summary>
        /// <param name="type">Type used for reflection -- most likely an instance of CustomListElementUserData&lt;T&gt;.</param>
        /// <param name="customList">Custom list to create map for (cannot be null).</param>
        /// <param name="functions">Collection of custom functions declared on the custom list (cannot be null).</param>
        /// <returns>Map containing the functions.</returns>
        public static IReadOnlyDictionary<string, IMemberDescriptor> CreateMembers(
                                                        Type type,
                                                        CustomListElementInfo customList,
                                                        CustomListFunctionDefinitionCollection functions)
        {
            // An empty map is returned when any argument is null.
            Dictionary<string, IMemberDescriptor> members = new();

            if (type is not null && customList is not null && functions is not null)
            {
                foreach (var customListFunction in functions)
                {
                    // Functions with a blank name are skipped and never reach Lua.
                    if (customListFunction.Name.IsNotNullOrWhiteSpace())
                    {
                        // Dictionary.Add throws on a duplicate name, so two functions with the
                        // same exact name fail the whole map. Each name is wrapped in an overload
                        // descriptor that holds a single entry.
                        members.Add(
                            customListFunction.Name, // Registration with the lua compiler will not work with different caps etc.
                            new OverloadedMethodMemberDescriptor(
                                    customListFunction.Name,
                                    type,
                                    new CustomListElementFunctionDescriptor[]
                                        {
                                            new CustomListElementFunctionDescriptor(customList, customListFunction)
                                        }));
                    }
                }
            }

            return members;
        }
    }
}
