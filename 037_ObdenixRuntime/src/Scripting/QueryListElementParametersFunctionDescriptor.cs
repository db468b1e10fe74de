using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Function descriptor for <see cref="QueryListElement"/> instances, which allows to reload
    /// query list elements with certain parameter values.
    /// </summary>
    internal class QueryListElementParametersFunctionDescriptor : HardwiredMethodMemberDescriptor
    {
        /// <summary>
        /// Gets the query list element for which the function is defined.
        /// </summary>
        public QueryListElement Query { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryListElementParametersFunctionDescriptor"/> class.
        /// </summary>
        /// <param name="query">The query list element for which the function is defined.</param>
        public QueryListElementParametersFunctionDescriptor(QueryListElement query)
        {
            // The query is stored first because Invoke reads its parameter definitions on every
            // call.
            Query = query.GetOrThrowIfNull(nameof(query));

            ParameterDescriptor[] parameterDescriptors = null;
            if (query.ParameterDefinitions != null &&
                query.ParameterDefinitions.Count > 0)
            {
                // Defaults are not applied here, so only parameters that already carry a value get
                // a script-side default; the others become required arguments.
                var parameterValues = query.ParameterDefinitions.GetFinalValues(null, ignoreBindingAndUseDefaultValue: false);
                if (parameterValues == null)
                    parameterValues = new();

                var parameterList = new List<ParameterDescriptor>();
                for (int index = 0; index < query.ParameterDefinitions.Count; index++)
                {
                    var parameterDefinition = query.ParameterDefinitions[index];
                    // The descriptor list keeps the order of the parameter definitions, which
                    // Invoke relies on when it maps positional arguments back to names.
                    var parameterValue = parameterValues[parameterDefinition.Name];
                    Type parameterType = null;
                    switch (parameterDefinition.Type)
                    {
                        case QueryListElementParameterTypes.String:
                            parameterType = typeof(string);
                            break;

                        case QueryListElementParameterTypes.Number:
                            parameterType = typeof(double);
                            break;

                        case QueryListElementParameterTypes.Boolean:
                            parameterType = typeof(bool);
                            break;

                        // Any parameter type not listed here is exposed to scripts as a string.
                        default:
                            parameterType = typeof(string);
                            break;
                    }

                    // A parameter counts as optional only when a current value exists; that value
                    // becomes the default a script may omit.
                    bool hasDefaultValue = parameterValue != null;
                    // Parameter names are converted so that they are valid script identifiers; the
                    // dictionary lookup above still uses the unconverted name.
                    var parameterName = ConvertHelper.ConvertToValidName(parameterDefinition.Name);
                    parameterList.Add(new ParameterDescriptor(parameterName, parameterType, hasDefaultValue: hasDefaultValue, defaultValue: parameterValue));
                }

                parameterDescriptors = parameterList.ToArray();
            }

            // With no parameter definitions the function is registered with an empty parameter
            // list instead of null.
            Initialize(
                funcName: ".ctor",
                isStatic: true,
                parameters: parameterDescriptors ?? Array.Empty<ParameterDescriptor>(),
                isExtensionMethod: false);
        }

        /// <summary>
        /// Invokes the method for the specified instance and parameters.
        /// </summary>
        /// <param name="script">The script requesting the callback.</param>
        /// <param name="obj">The instance on which the method shall be invoked.</param>
        /// <param name="pars">The parameters to be used when invoking the method.</param>
        /// <param name="argscount">The number of arguments.</param>
        /// <returns>Returns the return value of the invoked method.</returns>
        protected override object Invoke(Script script, object obj, object[] pars, int argscount)
        {
            // Access to the cache manager is checked before any parameter values are read or a
            // reload is started.
            RuntimeApplication.Current.CheckAccess(RA.QueryListElementParametersItemsCacheManager);

            // Here defaults are applied, so every defined parameter has a key that positional
            // arguments can overwrite.
            var parameterValues = Query.ParameterDefinitions.GetFinalValues(null, ignoreBindingAndUseDefaultValue: true);
            if (parameterValues != null &&
                pars != null)
            {
                int n = 0;
                // Arguments are assigned in the enumeration order of the keys, so the first
                // argument goes to the first key, the second to the second, and so on.
                foreach (var key in parameterValues.Keys)
                {
                    // The loop stops once the index passes the argument count.
                    if (n > pars.Length)
                        break;
                    parameterValues[key] = pars[n];
                    n++;
                }

                // Update parameter values Property ...
                parameterValues = Query.ParameterDefinitions.GetFinalValues(parameterValues, ignoreBindingAndUseDefaultValue: false);
            }

            // The reload runs through the dispatcher and its result is awaited synchronously
            // before returning to the script.
            var reloadResult = DispatcherHelper.Run(() => {
                return RuntimeApplication.Current.QueryListElementParametersItemsCacheManager.Reload(Query, parameterValues);
            });
            // A failed reload is logged and reported to the script as false and is never thrown.
            if (!reloadResult.Success)
            {
                Log.Warning($"A reload of the parameterized data flow is not possible since there are no available items (key: {reloadResult.Key ?? "n/a"}).");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the member descriptors for the query list element.
        /// </summary>
        /// <param name="type">The <see cref="QueryListElementUserData"/> type.</param>
        /// <param name="query">The query list element.</param>
        /// <returns>
        /// Returns a dictionary containing the created member descriptors.
        /// </returns>
        public static IReadOnlyDictionary<string, IMemberDescriptor> CreateMembers(Type type, QueryListElement query)
        {
            var members = new Dictionary<string, IMemberDescriptor>();

            // Without a type or without parameter definitions no member is added, so scripts see
            // no ReloadWithParams function at all.
            if (type != null && query != null && query.ParameterDefinitions != null && query.ParameterDefinitions.Count > 0)
            {
                var function = new QueryListElementParametersFunctionDescriptor(query);
                var functions = new [] { function };
                // All parameterized reloads are exposed under the fixed member name
                // ReloadWithParams, wrapped as an overload set with one entry.
                members.Add("ReloadWithParams", new OverloadedMethodMemberDescriptor(query.Name, type, functions));
            }

            return members;
        }
    }
}
