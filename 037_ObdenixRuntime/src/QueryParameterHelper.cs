/*
 * Reconciles caller-supplied parameter values with a collection of parameter definitions, so a
 * query gets exactly one value of the declared kind for each defined parameter. GetFinalValues
 * first drops keys that have no definition, then fills each missing key from its definition's
 * DefaultValue and converts every value to the String, Number or Boolean form its definition asks
 * for. Supplied strings starting with '~' pass through unconverted unless the caller turns that
 * off. The dictionary passed in is changed in place and returned. AreDefaultValuesDefined builds
 * the defaults-only result and checks whether a given value set is identical to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Common helper class to handle query parameters used for binding.
    /// </summary>
    internal static class QueryParameterHelper
    {
        /// <summary>
        /// Gets the final values.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="parameterValues">The parameter values.</param>
        /// <param name="ignoreBindingAndUseDefaultValue">Bool that defines whether values starting with a ~ (tilde) are converted like all other values instead of being left unchanged.</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetFinalValues(QueryListElementParameterDefinitionCollection parameters, Dictionary<string, object> parameterValues = null, bool ignoreBindingAndUseDefaultValue = false)
        {
            parameters.ThrowIfNull("parameters");

            // Without input a fresh dictionary is used, so the result holds only converted
            // defaults; with input, the caller's own dictionary is the one rewritten.
            if (parameterValues == null)
            {
                parameterValues = new Dictionary<string, object>();
            }

            if (parameterValues.Count > 0)
            {
                // Keys without a definition (the indexer gives null for them) are only collected
                // here and removed in the next loop, so the dictionary is not changed while it is
                // being enumerated.
                List<string> unknownKeyList = new List<string>(parameterValues.Count);

                foreach (KeyValuePair<string, object> parameterValue in parameterValues.ToArray())
                {
                    if (parameters[parameterValue.Key] == null)
                    {
                        unknownKeyList.Add(parameterValue.Key);
                    }
                }

                foreach (string unknownKey in unknownKeyList)
                {
                    parameterValues.Remove(unknownKey);
                }
            }

            foreach (QueryListElementParameterDefinition parameterEntry in parameters)
            {
                object finalValue;

                // A missing value takes the definition's DefaultValue, which then goes through the
                // same conversion as a supplied value; a string default "5" on a Number parameter
                // ends up as 5.0.
                if (!parameterValues.TryGetValue(parameterEntry.Name, out finalValue))
                {
                    finalValue = parameterEntry.DefaultValue;
                }
                else if (ignoreBindingAndUseDefaultValue == false)
                {
                    string sourceElementName = finalValue as string;
                    // Only supplied values are checked for the '~' prefix: such a string keeps its
                    // text and skips conversion, so no default is applied to it. A default that
                    // starts with '~' is converted like any other value.
                    if (sourceElementName != null && sourceElementName.StartsWith("~"))
                    {
                        // leave the value as it is
                        continue;
                    }
                }

                // A char becomes a one-character string, so it follows the string rules below,
                // e.g. 'F' on a Boolean parameter gives false.
                if (finalValue is char)
                {
                    finalValue = finalValue.ToString();
                }

                switch (parameterEntry.Type)
                {
                    case QueryListElementParameterTypes.String:
                        if (finalValue == null || finalValue is string)
                        {
                            parameterValues[parameterEntry.Name] = finalValue;
                        }
                        else if (finalValue is double || finalValue is bool || finalValue.IsNumericType())
                        {
                            // Doubles, bools and other numeric values become their ToString text,
                            // e.g. true gives "True" and 2.5 gives "2.5" in the current culture's
                            // format.
                            parameterValues[parameterEntry.Name] = finalValue.ToString();
                        }
                        else
                        {
                            // Any other type is replaced by DefaultValue as it is, without
                            // conversion.
                            parameterValues[parameterEntry.Name] = parameterEntry.DefaultValue;
                        }

                        break;
                    case QueryListElementParameterTypes.Number:
                        if (finalValue == null || finalValue is double)
                        {
                            // A null value becomes 0.0, not null.
                            parameterValues[parameterEntry.Name] = finalValue ?? 0d;
                        }
                        else
                        {
                            double d;
                            if (finalValue.IsNumericType())
                            {
                                // Non-double numbers go through their text, e.g. int 7 gives "7"
                                // and then 7.0. If parsing fails, control drops to the default
                                // fallback below.
                                if (double.TryParse(finalValue.ToString(), out d))
                                {
                                    parameterValues[parameterEntry.Name] = d;
                                    continue;
                                }
                            }
                            else
                            {
                                string strVal = finalValue as string;
                                if (strVal != null)
                                {
                                    double parsedNumber;
                                    // Parsing uses the current culture, e.g. "3.5" gives 3.5 where
                                    // '.' is the decimal separator; "abc" fails and falls through
                                    // to the default fallback.
                                    if (double.TryParse(strVal, out parsedNumber))
                                    {
                                        parameterValues[parameterEntry.Name] = parsedNumber;
                                        continue;
                                    }
                                }
                                else if (finalValue is bool)
                                {
                                    bool b = (bool)finalValue;
                                    parameterValues[parameterEntry.Name] = (b ? 1d : 0d);
                                    continue;
                                }
                            }

                            // The fallback uses DefaultValue only when it is a string that parses
                            // as a number; a default stored as a double or any other non-string
                            // type gives 0.0.
                            parameterValues[parameterEntry.Name] = (double.TryParse((parameterEntry.DefaultValue as string), out d) ? d : 0d);
                        }

                        break;
                    case QueryListElementParameterTypes.Boolean:
                        if (finalValue == null || finalValue is Boolean)
                        {
                            // A null value becomes false.
                            parameterValues[parameterEntry.Name] = finalValue ?? false;
                        }
                        else
                        {
                            bool b;

                            if (finalValue.IsNumericType())
                            {
                                double number;
                                if (double.TryParse(finalValue.ToString(), out number))
                                {
                                    // Zero is false and every other number is true, e.g. -2 gives
                                    // true.
                                    parameterValues[parameterEntry.Name] = (number == default(double) ? false : true);
                                    continue;
                                }
                            }
                            else
                            {
                                string strVal = finalValue as string;
                                if (strVal != null)
                                {
                                    // Empty, "0", "false" and "F" (any case) are false; every
                                    // other string, such as "no", is true.
                                    if (strVal.Length == 0 || strVal == "0" || strVal.Equals(bool.FalseString, System.StringComparison.OrdinalIgnoreCase) || strVal.Equals("F", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        parameterValues[parameterEntry.Name] = false;
                                        continue;
                                    }

                                    // any value is "true" (!)
                                    parameterValues[parameterEntry.Name] = true;
                                    continue;
                                }
                            }

                            // For other value types the result is true only when DefaultValue is a
                            // string that bool.TryParse reads as true; in every other case it is
                            // false.
                            parameterValues[parameterEntry.Name] = (bool.TryParse((parameterEntry.DefaultValue as string), out b) && b);
                        }

                        break;
                    default:
                        // Only the three types above are handled; any other type value ends the
                        // whole call with an exception.
                        throw new InvalidOperationException($"Unknown parameter type '{parameterEntry.Type}' for parameter '{parameterEntry.Name}'.");
                }
            }

            return parameterValues;
        }


        /// <summary>
        /// Compares the given values with the values GetFinalValues produces when nothing is
        /// supplied, i.e. checks whether they equal the converted defaults.
        /// </summary>
        public static bool AreDefaultValuesDefined(QueryListElementParameterDefinitionCollection parameters, Dictionary<string, object> parameterValues)
        {
            //get default parameters (ergo no incoming values with default values defaulted.)
            Dictionary<string, object> finalValuesWithDefaultValue = GetFinalValues(parameters);

            return AreDefaultValuesDefined(finalValuesWithDefaultValue, parameterValues);
        }

        public static bool AreDefaultValuesDefined(Dictionary<string, object> parameterValues1, Dictionary<string, object> parameterValues2)
        {
            parameterValues1.ThrowIfNull("parameterValues1");
            parameterValues2.ThrowIfNull("parameterValues2");

            // Both dictionaries are sorted by key and compared pair by pair, so key sets and
            // values must match exactly. Values are compared as boxed objects with Equals, so int
            // 1 and double 1.0 count as different.
            return parameterValues1.OrderBy(kv => kv.Key).SequenceEqual(parameterValues2.OrderBy(kv => kv.Key));
        }
    }
}
