/*
 * Builds one SQL WHERE-clause fragment from a grid column filter made of a field name, an operator
 * name, a value and the column's .NET type. GetSqlCondition splits a ';'-separated string value
 * into several values and short-circuits numeric columns that get non-numeric input. It then picks
 * a SQL template by operator and column type. Each value goes through GetSqlFormattedValue, which
 * renders bools as 1/0 and doubles single quotes. GetSqlLiteral wraps that result in quotes unless
 * the column is numeric.
 */
using System;
using System.Linq;
using Obdenix.HUB.Common.Extensions;

namespace Obdenix.HUB.Data.Common.Helpers
{
    /// <summary>
    /// Translates grid column filters into SQL WHERE-clause fragments.
    /// </summary>
    public class GridFilteringHelper
    {
        /// <summary>
        /// Returns a SQL condition for a single filter, or null when the
        /// operator isn't supported (callers should treat null as "skip this filter").
        ///
        /// Multi-value filters (serialized with ';') are expanded into an OR across
        /// every value (an AND for notequal), wrapped in one set of parens.
        ///
        /// When the column is numeric and any value is not numeric, "1 &lt;&gt; 1" is
        /// returned, so the filter matches no rows.
        /// </summary>
        public static string GetSqlCondition(string field, string oprt, object value, Type dataType)
        {
            // Later branches use the single value when isMulti is false and the values array when
            // it is true, so both must describe the same input.
            bool isMulti = false;
            object[] values;
            // Only string values containing ';' are split, so "a;b" with contains on Name gives
            // "(Name LIKE '%a%' OR Name LIKE '%b%' )".
            if (value is string sv && sv.Contains(';'))
            {
                isMulti = true;
                values = sv.Split(';').Select(v => (object) v).ToArray();
            }
            else
            {
                values = new[] {value};
            }

            // This check runs before the operator switch, so a numeric column with a non-numeric
            // value returns "1 <> 1" even for an operator that would otherwise return null.
            if (TypeExtensions.IsNumericType(dataType))
            {
                foreach (var candidate in values)
                {
                    if (!candidate.IsObjectNumericType()) return "1 <> 1";
                }
            }

            switch (oprt.ToLower())
            {
                case "startswith":
                    // Pattern operators on a non-string column throw rather than return null, so
                    // callers get an exception instead of a skipped filter.
                    if (dataType != typeof(string)) throw new Exception($"Operator invalid for datatype {dataType.Name}");
                    return !isMulti
                        ? $"{field} LIKE '{GetSqlFormattedValue(value)}%' "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} LIKE '{GetSqlFormattedValue(v)}%' "))})";

                case "endswith":
                    if (dataType != typeof(string)) throw new Exception($"Operator invalid for datatype {dataType.Name}");
                    return !isMulti
                        ? $"{field} LIKE '%{GetSqlFormattedValue(value)}' "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} LIKE '%{GetSqlFormattedValue(v)}'"))})";

                case "contains":
                    if (dataType != typeof(string)) throw new Exception($"Operator invalid for datatype {dataType.Name}");
                    return !isMulti
                        ? $"{field} LIKE '%{GetSqlFormattedValue(value)}%' "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} LIKE '%{GetSqlFormattedValue(v)}%' "))})";

                case "equal":
                case "notequal":
                    // For notequal the parts are joined with AND, so a row is excluded when it
                    // equals any of the listed values.
                    bool negate = oprt.ToLower() == "notequal";
                    string op = negate ? "<>" : "=";
                    string joiner = negate ? " AND " : " OR ";
                    if (dataType == typeof(string))
                    {
                        return !isMulti
                            ? $"{field} {op} '{GetSqlFormattedValue(value)}' "
                            : $"({string.Join(joiner, values.Select(v => $"{field} {op} '{GetSqlFormattedValue(v)}' "))})";
                    }
                    // Passing dataType makes GetSqlFormattedValue render the value as an unquoted
                    // 1 or 0, so "true" becomes "Flag = 1 ".
                    if (dataType == typeof(bool))
                    {
                        return !isMulti
                            ? $"{field} {op} {GetSqlFormattedValue(value, dataType)} "
                            : $"({string.Join(joiner, values.Select(v => $"{field} {op} {GetSqlFormattedValue(v, dataType)} "))})";
                    }
                    // Remaining types go through GetSqlLiteral: a numeric column gives "Qty = 5 ",
                    // and any other type, such as a date, is quoted.
                    return !isMulti
                        ? $"{field} {op} {GetSqlLiteral(value, dataType)} "
                        : $"({string.Join(joiner, values.Select(v => $"{field} {op} {GetSqlLiteral(v, dataType)} "))})";

                case "greaterthan":
                    // String columns compare against a quoted, escaped literal, so the ordering
                    // comes from SQL string comparison.
                    if (dataType == typeof(string))
                    {
                        return !isMulti
                            ? $"{field} > '{GetSqlFormattedValue(value)}' "
                            : $"({string.Join(" OR ", values.Select(v => $"{field} > '{GetSqlFormattedValue(v)}' "))})";
                    }
                    return !isMulti
                        ? $"{field} > {GetSqlLiteral(value, dataType)} "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} > {GetSqlLiteral(v, dataType)} "))})";

                case "greaterthanorequal":
                    if (dataType == typeof(string))
                    {
                        return !isMulti
                            ? $"{field} >= '{GetSqlFormattedValue(value)}' "
                            : $"({string.Join(" OR ", values.Select(v => $"{field} >= '{GetSqlFormattedValue(v)}' "))})";
                    }
                    return !isMulti
                        ? $"{field} >= {GetSqlLiteral(value, dataType)} "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} >= {GetSqlLiteral(v, dataType)} "))})";

                case "lessthan":
                    if (dataType == typeof(string))
                    {
                        return !isMulti
                            ? $"{field} < '{GetSqlFormattedValue(value)}' "
                            : $"({string.Join(" OR ", values.Select(v => $"{field} < '{GetSqlFormattedValue(v)}' "))})";
                    }
                    return !isMulti
                        ? $"{field} < {GetSqlLiteral(value, dataType)} "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} < {GetSqlLiteral(v, dataType)} "))})";

                case "lessthanorequal":
                    if (dataType == typeof(string))
                    {
                        return !isMulti
                            ? $"{field} <= '{GetSqlFormattedValue(value)}' "
                            : $"({string.Join(" OR ", values.Select(v => $"{field} <= '{GetSqlFormattedValue(v)}' "))})";
                    }
                    return !isMulti
                        ? $"{field} <= {GetSqlLiteral(value, dataType)} "
                        : $"({string.Join(" OR ", values.Select(v => $"{field} <= {GetSqlLiteral(v, dataType)} "))})";

                // Matching is on the lowercased operator, so "Equal" and "EQUAL" both reach the
                // equal case, and only names outside the list reach null.
                default:
                    return null;
            }
        }

        private static string GetSqlFormattedValue(object rowItem, Type dataType = null)
        {
            if (rowItem == null) throw new ArgumentNullException(nameof(rowItem));

            // Without a dataType, the runtime type of the value decides, so a boxed bool also
            // becomes 1/0 while the string parts of a split value do not.
            if (Type.GetTypeCode(dataType ?? rowItem.GetType()) == TypeCode.Boolean)
            {
                // The TryParse result is ignored, so text that is not "true" or "false" (any
                // case), such as "yes", parses as false and yields "0".
                bool.TryParse(Convert.ToString(rowItem), out bool res);
                return res ? "1" : "0";
            }

            // Doubling single quotes keeps the value inside its SQL string literal, so O'Brien
            // becomes O''Brien.
            return EscapeSqlValues(Convert.ToString(rowItem));
        }

        private static string GetSqlLiteral(object rowItem, Type dataType)
        {
            // No dataType is passed here, so bool rendering depends only on the value's own type,
            // while quoting depends on the column type.
            string formatted = GetSqlFormattedValue(rowItem);
            return TypeExtensions.IsNumericType(dataType) ? formatted : $"'{formatted}'";
        }

        private static string EscapeSqlValues(string value) => value.Replace("'", "''");
    }
}
