/*
 * Exposes each function of a custom list definition to MoonSharp scripts as a callable member.
 * CreateMembers builds one descriptor per named function and wraps it as the single overload of an
 * OverloadedMethodMemberDescriptor under that function's name. Each descriptor declares one
 * DynValue parameter per input parameter whose .NET type resolves. On invocation it converts the
 * script arguments, runs the function on the bound list and converts the results back into a
 * script value.
 */
using Obdenix.Runtime.Scripting;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Runtime.Web.Core
{
    internal sealed class WebCustomListElementFunctionDescriptor : HardwiredMethodMemberDescriptor
    {
        /// <summary>
        /// The list and function definition are fixed at construction, so each descriptor is bound
        /// to one list instance.
        /// </summary>
        private readonly WebCustomListElement _customList;
        private readonly CustomListFunctionDefinition _function;

        public WebCustomListElementFunctionDescriptor(WebCustomListElement customList, CustomListFunctionDefinition function)
        {
            _customList = customList.GetOrThrowIfNull(nameof(customList));
            _function = function.GetOrThrowIfNull(nameof(function));
            // Parameters whose type does not resolve are skipped, so fewer may be declared than
            // the definition has. Because i still counts skipped entries, names keep their
            // position: p1_x and p3_z when the second is skipped.
            List<ParameterDescriptor> parameters = new List<ParameterDescriptor>();
            if (function.InputParameters is not null && function.InputParameters.Count > 0)
            {
                for (int i = 0; i < function.InputParameters.Count; i++)
                {
                    CustomListFunctionInputParameterDefinition parameter = function.InputParameters[i];
                    if (parameter.TryGetDotNetType(out _))
                    {
                        string parameterName = $"p{i + 1}_{ConvertHelper.ConvertToValidName(parameter.Name ?? string.Empty)}";
                        // Every parameter is typed DynValue so raw script values reach Invoke;
                        // conversion happens in ToFunctionParameters.
                        parameters.Add(new ParameterDescriptor(parameterName, typeof(DynValue), isOut: false));
                    }
                }
            }

            // Registered as static, so the call needs no instance; Invoke ignores obj and works on
            // _customList.
            Initialize(".ctor", isStatic: true, parameters.ToArray(), false);
        }

        public static IReadOnlyDictionary<string, IMemberDescriptor> CreateMembers(Type type, WebCustomListElement customList, CustomListFunctionDefinitionCollection functions)
        {
            Dictionary<string, IMemberDescriptor> dictionary = new Dictionary<string, IMemberDescriptor>();
            // A null type, list or function collection yields an empty dictionary instead of an
            // exception.
            if (!(type == null) && customList is not null && functions is not null)
            {
                foreach (CustomListFunctionDefinition function in functions)
                {
                    // Blank names are skipped; a repeated name makes Dictionary.Add throw
                    // ArgumentException.
                    if (function.Name.IsNotNullOrWhiteSpace())
                    {
                        dictionary.Add(function.Name, new OverloadedMethodMemberDescriptor(function.Name, type, new IOverloadableMemberDescriptor[1]
                        {
                            new WebCustomListElementFunctionDescriptor(customList, function)
                        }));
                    }
                }
            }

            return dictionary;
        }

        protected override object Invoke(Script script, object obj, object[] pars, int argscount)
        {
            // pars is null-checked here, and ToFunctionParameters also treats a null sequence as
            // empty.
            List<object> parameters = WebCustomListScriptingExtensions.ToFunctionParameters(pars?.Cast<DynValue>());
            return WebCustomListScriptingExtensions.ToReturnValue(script, _customList.ExecuteFunction(_function.Name, parameters));
        }
    }
}
