/*
 * Builds the final query parameter values from the declared parameters: names that are not
 * declared are dropped, missing ones get defaults, and each value is coerced to the declared
 * String, Number or Boolean type. The comparison overloads use that result to test whether a value
 * set equals the defaults.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Helpers
{
    internal static class QueryParameterHelper
    {
        public static Dictionary<String, Object> GetFinalValues(QueryListElementParameterInfoCollection parameters, Dictionary<String, Object> parameterValues = null, Boolean ignoreBindingAndUseDefaultValue = false)
        {
            parameters.ThrowIfNull(nameof(parameters));

            // A passed dictionary is edited in place and the same instance is returned, so the
            // caller's dictionary changes too.
            if (parameterValues == null)
                parameterValues = new Dictionary<String, Object>();

            if (parameterValues.Count > 0)
            {
                List<String> parameterNamesToRemove = new List<String>(parameterValues.Count);
                // Names with no declared parameter are collected first and removed afterwards, so
                // the dictionary is not changed while it is enumerated.
                foreach (KeyValuePair<String, Object> parameterValue in parameterValues.ToArray())
                {
                    if (parameters[parameterValue.Key] == null)
                        parameterNamesToRemove.Add(parameterValue.Key);
                }
                foreach (String parameterName in parameterNamesToRemove)
                    parameterValues.Remove(parameterName);
            }

            foreach (QueryListElementParameterInfo parameter in parameters)
            {
                if (!parameterValues.TryGetValue(parameter.Name, out Object parameterValue))
                {
                    parameterValue = parameter.DefaultValue;
                }
                else
                {
                    if (!ignoreBindingAndUseDefaultValue)
                    {
                        // A supplied string starting with '~' is left as it is, without coercion,
                        // unless ignoreBindingAndUseDefaultValue is true. A default value starting
                        // with '~' is not skipped.
                        if (parameterValue is String parameterValueString && parameterValueString.StartsWith("~"))
                            continue;
                    }
                }

                if (parameterValue is Char)
                    parameterValue = parameterValue.ToString();

                if (parameter.Type == QueryListElementParameterInfoTypes.String)
                {
                    // For String, null and strings pass through, while doubles, booleans and other
                    // numeric types become their ToString text. Anything else falls back to
                    // DefaultValue.
                    if (parameterValue == null || parameterValue is String)
                        parameterValues[parameter.Name] = parameterValue;
                    else if (parameterValue is Double || parameterValue is Boolean || parameterValue.IsNumericType())
                        parameterValues[parameter.Name] = parameterValue.ToString();
                    else
                        parameterValues[parameter.Name] = parameter.DefaultValue;
                }
                else if (parameter.Type == QueryListElementParameterInfoTypes.Number)
                {
                    // For Number, null becomes 0.0, strings parse under the current culture, and
                    // true or false become 1.0 or 0.0. Anything else uses the parsed DefaultValue,
                    // or 0.0 if it does not parse.
                    if (parameterValue == null || parameterValue is Double)
                        parameterValues[parameter.Name] = parameterValue ?? 0.0;
                    else if (parameterValue.IsNumericType() && Double.TryParse(parameterValue.ToString(), out Double parsedNumber))
                        parameterValues[parameter.Name] = parsedNumber;
                    else if (parameterValue is String actualString && Double.TryParse(actualString, out Double convertedNumber))
                        parameterValues[parameter.Name] = convertedNumber;
                    else if (parameterValue is Boolean actualBoolean)
                        parameterValues[parameter.Name] = actualBoolean ? 1.0 : 0.0;
                    else
                        parameterValues[parameter.Name] = Double.TryParse(parameter.DefaultValue, out Double defaultNumber) ? defaultNumber : 0.0;
                }
                else if (parameter.Type == QueryListElementParameterInfoTypes.Boolean)
                {
                    // For Boolean, null is false and numbers are true when not zero, so 2 gives
                    // true.
                    if (parameterValue == null || parameterValue is Boolean)
                        parameterValues[parameter.Name] = parameterValue ?? false;
                    else if (parameterValue.IsNumericType() && Double.TryParse(parameterValue.ToString(), out Double boolFromParsedNumber))
                        parameterValues[parameter.Name] = boolFromParsedNumber != 0.0;
                    else if (parameterValue is String actualString)
                    {
                        // Only '', '0', 'false' and 'F' in any case mean false; every other
                        // string, such as 'no', means true.
                        if (actualString.Length == 0 || actualString == "0" || actualString.Equals("false", StringComparison.OrdinalIgnoreCase) || actualString.Equals("F", StringComparison.OrdinalIgnoreCase))
                            parameterValues[parameter.Name] = false;
                        else
                            parameterValues[parameter.Name] = true;
                    }
                    else
                        parameterValues[parameter.Name] = Boolean.TryParse(parameter.DefaultValue, out Boolean defaultBoolean) && defaultBoolean;
                }
                else
                {
                    // Parameters handled before the unknown type have already been written to the
                    // dictionary when this throws.
                    throw new InvalidOperationException($"Unknown parameter type '{parameter.Type}' for parameter '{parameter.Name}'.");
                }
            }

            return parameterValues;
        }
        public static Boolean AreDefaultValuesDefined(QueryListElementParameterInfoCollection parameters, Dictionary<String, Object> parameterValues)
        {
            // GetFinalValues with no supplied values yields every parameter at its coerced
            // default, which is then compared to the given set.
            return AreDefaultValuesDefined(GetFinalValues(parameters), parameterValues);
        }
        public static Boolean AreDefaultValuesDefined(Dictionary<String, Object> parameterValues1, Dictionary<String, Object> parameterValues2)
        {
            parameterValues1.ThrowIfNull(nameof(parameterValues1));
            parameterValues2.ThrowIfNull(nameof(parameterValues2));

            // Both sets are ordered by key and compared pair by pair with default equality on the
            // boxed values. Key sets must therefore match exactly and types matter: a default 0.0
            // equals a supplied 0.0 but not an Int32 0.
            return parameterValues1.OrderBy(kv => kv.Key).SequenceEqual(parameterValues2.OrderBy(kv => kv.Key));
        }
    }
}
