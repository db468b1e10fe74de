/*
 * Builds a script-callable method named ReloadWithParams whose signature mirrors the parameters a
 * query declares. The constructor turns each query parameter into a ParameterDescriptor, with a
 * .NET type chosen from the parameter's type, a converted name, and its final value as the
 * default. CreateMembers wraps one such descriptor in an overload set that a user-data type can
 * register under the key ReloadWithParams.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Scripting;

internal class QueryListElementParametersFunctionDescriptor : HardwiredMethodMemberDescriptor
{
    public QueryListElementInfo Query { get; protected set; }

    public QueryListElementParametersFunctionDescriptor(QueryListElementInfo query)
    {
        Query = query.GetOrThrowIfNull(nameof(query));
        ParameterDescriptor[] parameters = null;

        // A query with a null or empty parameter list leaves parameters null, which becomes an
        // empty array further down.
        if (query.Parameters != null && query.Parameters.Count > 0)
        {
            var parameterValues = query.Parameters.GetFinalValues() ?? new Dictionary<string, object>();
            var tmpParams = new List<ParameterDescriptor>();

            for (var i = 0; i < query.Parameters.Count; i++)
            {
                var parameter = query.Parameters[i];
                var value = parameterValues[parameter.Name];

                Type valueType = null;
                // Number maps to double and Boolean to bool; String and any other type fall back
                // to string.
                switch (parameter.Type)
                {
                    case QueryListElementParameterInfoTypes.String:
                        valueType = typeof(string);
                        break;

                    case QueryListElementParameterInfoTypes.Number:
                        valueType = typeof(double);
                        break;

                    case QueryListElementParameterInfoTypes.Boolean:
                        valueType = typeof(bool);
                        break;

                    default:
                        valueType = typeof(string);
                        break;
                }

                // Names pass through ConvertToValidName before they become script-visible; the
                // third argument marks a parameter optional only when it has a non-null final
                // value, and that value is its default.
                tmpParams.Add(new ParameterDescriptor(ConvertHelper.ConvertToValidName(parameter.Name), valueType, value != null, value));
            }

            parameters = tmpParams.ToArray();
        }

        // The method is registered under the name ReloadWithParams whether or not any parameters
        // were built.
        Initialize("ReloadWithParams", true, parameters ?? Array.Empty<ParameterDescriptor>(), false);
    }

    protected override object Invoke(Script script, object obj, object[] pars, int argscount)
    {
        return true;
    }

    /// <summary>
    /// Returns an empty map unless type and query are non-null and the query declares at least one
    /// parameter; otherwise it returns one entry, ReloadWithParams, whose overload set is named
    /// after the query and holds a single descriptor.
    /// </summary>
    public static IReadOnlyDictionary<string, IMemberDescriptor> CreateMembers(Type type, QueryListElementInfo query)
    {
        var result = new Dictionary<string, IMemberDescriptor>();

        if (type != null && query != null && query.Parameters != null && query.Parameters.Count > 0)
        {
            result.Add("ReloadWithParams", new OverloadedMethodMemberDescriptor(query.Name, type, new[] { new QueryListElementParametersFunctionDescriptor(query) }));
        }

        return result;
    }
}
