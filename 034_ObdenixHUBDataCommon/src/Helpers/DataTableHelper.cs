/*
 * Moves data between ADO.NET DataTables, typed objects and SQL Server text for shared variable
 * lists. Rows become objects by matching property names with reflection. List values and default
 * values become T-SQL literals. List column types map to SQL type definitions and default
 * expressions, and back again. String column widening is planned in fixed capacity tiers. Filter
 * operators become WHERE-clause fragments, either with inlined literals or with SqlParameters
 * appended to a list the caller supplies. All members are static, and the class keeps no mutable
 * state.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Obdenix.HUB.Data.Common.Helpers
{
    /// <summary>
    /// Stateless static helpers; the nested regions below only group members and change no
    /// behaviour.
    /// </summary>
    public class DataTableHelper
    {
        /// <summary>
        /// Builds one T per row, in row order, through GetItem; a table with no rows yields an
        /// empty list rather than null.
        /// </summary>
        public static List<T> ConvertDataTable<T>(DataTable dt)
        {
            List<T> result = new List<T>();

            foreach (DataRow row in dt.Rows)
            {
                T item = GetItem<T>(row);
                result.Add(item);
            }

            return result;
        }


        //To use with ConvertDataTable
        private static T GetItem<T>(DataRow dr)
        {
            Type type = typeof(T);
            // Activator.CreateInstance<T> needs T to be a value type or to have a public
            // parameterless constructor, otherwise it throws before any column is read.
            T item = Activator.CreateInstance<T>();

            // Each column is matched to a property by case-insensitive name; columns with no
            // matching property are skipped, properties with no column keep their default, and
            // DBNull is written as null.
            foreach (DataColumn column in dr.Table.Columns)
            {
                foreach (System.Reflection.PropertyInfo pro in type.GetProperties())
                {
                    if (pro.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))
                        pro.SetValue(item, dr[column.ColumnName] == DBNull.Value ? null : dr[column.ColumnName], null);
                    else
                        continue;
                }
            }
            return item;
        }

        // Characters rejected by IsValidSqlIdentifierName.
        private static readonly char[] _invalidSqlIdentifierChars = new[] { '[', ']', '\'' };

        /// <summary>
        /// Quotes a SQL Server identifier (table/column) as "[x]".
        /// Embedded ] characters are doubled per T-SQL escaping rules;
        /// a null name is treated as empty.
        /// </summary>
        public static string QuoteIdentifier(string name)
        {
            // Example: "a]b" becomes "[a]]b]" and a null name becomes "[]"; doubling the closing
            // bracket stops it from ending the quoted identifier early.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>Delegates to <see cref="QuoteIdentifier(string)"/> with
        /// single quotes doubled so the result can be embedded inside a
        /// quoted literal.</summary>
        public static string QuoteIdentifierForLiteral(string name) => QuoteIdentifier(name).Replace("'", "''");

        /// <summary>
        /// Returns false for a null/empty name, one over 128 characters, or
        /// one containing '[', ']', a single quote or a control character.
        /// </summary>
        public static bool IsValidSqlIdentifierName(string name) =>
            !string.IsNullOrWhiteSpace(name) &&
            name.Length <= 128 &&
            name.IndexOfAny(_invalidSqlIdentifierChars) < 0 &&
            !name.Any(char.IsControl);

        /// <summary>
        /// Stricter variant of <see cref="IsValidSqlIdentifierName"/> for list
        /// column titles: at most 128 characters, a letter or underscore
        /// first, then only ASCII letters, digits or underscores. Returns
        /// <c>false</c> for null/empty input.
        /// </summary>
        public static bool IsValidListColumnTitle(string name) =>
            !string.IsNullOrEmpty(name) &&
            name.Length <= 128 &&
            (char.IsAsciiLetter(name[0]) || name[0] == '_') &&
            name.All(c => char.IsAsciiLetterOrDigit(c) || c == '_');

        /// <summary>
        /// Renders a list cell as T-SQL text according to the column type, not the runtime type of
        /// the value; Value is cast to JValue, so it must hold a Newtonsoft JValue, and a JSON null
        /// is rejected first.
        /// </summary>
        public static string GetSqlValue(SharedVariableListDataRowItemModel rowItem, bool useParams = false)
        {
            if (((JValue)rowItem.Value).Type == JTokenType.Null)
                throw new ArgumentNullException();

            switch (rowItem.Type)
            {
                case SharedVariableListColumnTypeEnum.Boolean:
                    // bool.TryParse accepts only "true" or "false" in any letter case, so text
                    // such as "1" or "yes" fails the parse, leaves the result false and renders
                    // "0".
                    bool.TryParse(Convert.ToString(rowItem.Value), out var rowItemResult);

                    if (!rowItemResult)
                        return "0";
                    return "1";
                case SharedVariableListColumnTypeEnum.Number:
                    // The value is parsed with the invariant culture and NumberStyles.Float, so
                    // "1.5e3" becomes 1500 and renders "1500"; NaN and infinities parse but are
                    // rejected by the IsFinite check, since SQL Server FLOAT cannot hold them.
                    if (!double.TryParse(Convert.ToString(rowItem.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var numberValue)
                        || !double.IsFinite(numberValue))
                        throw new ArgumentException("Value does not match data type", nameof(rowItem));
                    return numberValue.ToString(CultureInfo.InvariantCulture);
                case SharedVariableListColumnTypeEnum.String:
                    // With useParams the raw text is returned without quotes or escaping, for the
                    // caller to bind as a parameter value.
                    if (useParams)
                        return Convert.ToString(rowItem.Value);
                    // Doubling single quotes keeps the text inside the literal, and the N prefix
                    // makes it an NVARCHAR literal: O'Neil becomes N'O''Neil'.
                    return "N'" + Convert.ToString(rowItem.Value).Replace("'", "''") + "'";
                default:
                    // Identifier and any other column type have no literal form here.
                    throw new Exception(ResourcesHelper.GetValue("_General_NoTypeSpecified"));
            }
        }

        /// <summary>
        /// Untyped overload that picks the rendering from the runtime TypeCode of the value; Byte,
        /// SByte, unsigned integers, Char, DateTime and the rest reach the default branch and
        /// throw.
        /// </summary>
        public static string GetSqlValue(object rowItem)
        {
            if (rowItem == null)
                throw new ArgumentNullException();

            switch (Type.GetTypeCode(rowItem.GetType()))
            {
                case TypeCode.Boolean:
                    // Convert.ToString(true) yields "True", which TryParse accepts, so a boxed
                    // true renders "1" and false renders "0".
                    bool.TryParse(Convert.ToString(rowItem), out var rowItemResult);

                    if (!rowItemResult)
                        return "0";
                    return "1";
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Every numeric type is widened to double first, so 12.5m renders "12.5" and 7
                    // renders "7".
                    return Convert.ToDouble(rowItem).ToString(CultureInfo.InvariantCulture); // CultureInfo.InvariantCulture is specifically important here, because someone may use a different separator
                case TypeCode.String:
                    // Same quoting as the String branch of the list overload.
                    return "N'" + Convert.ToString(rowItem).Replace("'", "''") + "'";
                default:
                    throw new Exception(ResourcesHelper.GetValue("_General_NoTypeSpecified"));
            }
        }

        // Rank a declared type length for width comparisons. -1 stands for
        // MAX, the largest possible length, so it ranks above every finite
        // width.
        public static long DeclaredLengthRank(int declaredChars) =>
            declaredChars == -1 ? long.MaxValue : (long)declaredChars;
        /// <summary>
        /// The Number and Boolean types map to fixed types. A String column gets NVARCHAR(n) only
        /// for n from 1 to 4000; null, zero, negative values (including the -1 returned by
        /// CapacityTierFor) and anything above 4000 give NVARCHAR(MAX). Examples: 850 gives
        /// NVARCHAR(850) and 5000 gives NVARCHAR(MAX).
        /// </summary>
        public static string GetSqlServerColumnTypeDefinition(SharedVariableListColumnTypeEnum columnType, int? maxLength = null)
        {
            switch (columnType)
            {
                case SharedVariableListColumnTypeEnum.Boolean:
                    return "BIT";
                case SharedVariableListColumnTypeEnum.Number:
                    return "FLOAT";
                case SharedVariableListColumnTypeEnum.String:
                    if (maxLength is > 0 and <= DataTableHelper.MaxNonLobStringLength)
                        return $"NVARCHAR({maxLength})";
                    return "NVARCHAR(MAX)";
                default:
                    // Identifier columns have no type definition here and throw like unknown
                    // values.
                    throw new Exception(ResourcesHelper.GetValue("_General_InvalidColumnTypeIsProvided"));
            }
        }

        #region SQL Server variable-length storage classes
        // NVARCHAR(MAX) is stored as an LOB; a finite NVARCHAR(L) up to 4000
        // characters is the widest non-LOB string column. 850 characters is
        // used as the widest string tier that still fits an index key.
        public const int MaxNonLobStringLength = 4000;
        /// <summary>
        /// Used by CapacityTierFor as the second tier boundary.
        /// </summary>
        public const int IndexKeyMaxChars = 850;
        public const string NumberToStringStagingColumnSuffix = "_pbnumtostr";

        /// <summary>
        /// Returns the per-value capacity tier a string of
        /// <paramref name="neededChars"/> unicode chars resolves to.
        /// </summary>
        /// <remarks>
        /// Ascending tiers 255 → 850 (index-key widest) → 1500 → 4000
        /// (non-LOB ceiling) → <c>-1</c> (MAX = LOB). MAX/LOB is the LAST
        /// resort: only values longer than 4000 ever reach it.
        /// </remarks>
        public static int CapacityTierFor(int neededChars)
        {
            // Zero and negative inputs also land in the smallest tier.
            if (neededChars <= 255) return 255;
            // Examples: 256 gives 850, 851 gives 1500, 4000 gives 4000, and 4001 gives -1.
            if (neededChars <= IndexKeyMaxChars) return IndexKeyMaxChars;
            if (neededChars <= 1500) return 1500;
            if (neededChars <= MaxNonLobStringLength) return MaxNonLobStringLength;
            return -1; // MAX, LOB storage
        }

        /// <summary>
        /// String-column widen planning. Takes the CURRENT declared widths by
        /// column name (-1 = unbounded MAX) and every (column-name,
        /// declared-chars) pair of the incoming values; returns, for each
        /// known column whose greatest needed width exceeds its current
        /// width, the capacity tier to widen it to.
        /// </summary>
        /// <returns>
        /// (column-name, safe-width) tuples; -1 = MAX. Never narrows; never
        /// resizes columns without a current width in the map or columns
        /// already declared as MAX.
        /// </returns>
        public static List<(string Name, int SafeWidth)> ComputeWidenActions(
            IReadOnlyDictionary<string, int> currentLengths,
            IEnumerable<(string dfColumnName, int declaredChars)> stringValues)
        {
            // Maximum needed width per column name across all input values,
            // keyed case-insensitively like SQL Server.
            var needed = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Collapses duplicate names to their largest width. With ("Name",100) followed by
            // ("name",300), the entry is 300. It stays keyed "Name", because assigning to an
            // existing key keeps the first-seen spelling.
            foreach (var (dfColumnName, declaredChars) in stringValues)
            {
                if (!needed.TryGetValue(dfColumnName, out var prev) || declaredChars > prev)
                    needed[dfColumnName] = declaredChars;
            }

            var widenTargets = new List<(string Name, int SafeWidth)>();
            foreach (var kv in needed)
            {
                // Columns missing from currentLengths, columns already at MAX (-1) and columns
                // whose current width already covers the need are skipped, so a width is never
                // reduced.
                if (currentLengths.TryGetValue(kv.Key, out var currentChars) && currentChars != -1 && kv.Value > currentChars)
                {
                    // Desired width = the per-value capacity tier the needed
                    // width resolves to. MAX (-1 from CapacityTierFor) is
                    // the LOB spill target and the LAST resort.
                    var safeWidth = CapacityTierFor(kv.Value);
                    // Example: current 255 and needed 300 give tier 850, so ("col", 850) is added;
                    // needed 5000 gives -1, so the column is widened to MAX.
                    var needsWidening = safeWidth == -1 || safeWidth > currentChars;

                    if (needsWidening)
                        widenTargets.Add((kv.Key, safeWidth));
                }
            }

            // Empty input, or input that fits every column, gives an empty list.
            return widenTargets;
        }

        /// <summary>
        /// True when the column currently stores FLOAT (Number) and the new
        /// declared type is String. Such numbers can be converted to plain,
        /// culture-invariant text with
        /// <see cref="GetFloatToPlainStringSqlExpression"/>.
        /// </summary>
        public static bool IsNumberToStringChange(DataTable existingStructure, SharedVariableListDataColumnModel column) =>
            column.Type == SharedVariableListColumnTypeEnum.String &&
            !string.IsNullOrEmpty(column.OriginalName) &&
            existingStructure.Columns.Contains(column.OriginalName) &&
            existingStructure.Columns[column.OriginalName].DataType == typeof(double);

        /// <summary>
        /// SQL expression converting a stored FLOAT column to its decimal
        /// text form: culture-invariant (explicit en-US) and with up to 16
        /// fractional digits; NULL becomes an empty string.
        /// </summary>
        public static string GetFloatToPlainStringSqlExpression(string quotedColumn) =>
            $"CASE WHEN {quotedColumn} IS NULL THEN N'' ELSE FORMAT({quotedColumn}, N'0.################', N'en-US') END";

        /// <summary>
        /// Inverse of GetSqlServerColumnTypeDefinition for the stored type text; the text is
        /// upper-cased first, so "nvarchar(850)" matches the NVARCHAR( prefix and maps to String,
        /// and any unrecognised type returns null instead of throwing.
        /// </summary>
        public static SharedVariableListColumnTypeEnum? GetVariableListColumnType(string sqlTypeDefinition)
        {
            switch (sqlTypeDefinition.ToUpper())
            {
                case "BIT":
                    return SharedVariableListColumnTypeEnum.Boolean;
                case "FLOAT":
                    return SharedVariableListColumnTypeEnum.Number;
                case "NVARCHAR(MAX)":
                // Any finite length, such as NVARCHAR(255) or NVARCHAR(4000), counts as String
                // just like NVARCHAR(MAX).
                case var finiteString when finiteString.StartsWith("NVARCHAR(", StringComparison.Ordinal):
                    return SharedVariableListColumnTypeEnum.String;
                case "BIGINT":
                    // BIGINT is the only type that maps to Identifier, which
                    // GetSqlServerColumnTypeDefinition itself never produces.
                    return SharedVariableListColumnTypeEnum.Identifier;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the default-constraint expression for a new column in double-parenthesised form:
        /// an empty string for String and zero for Number and Boolean; Identifier throws.
        /// </summary>
        public static string GetSqlServerColumnTypeDefinitionDefault(SharedVariableListColumnTypeEnum columnType)
        {
            switch (columnType)
            {
                case SharedVariableListColumnTypeEnum.String:
                    return "((''))";
                case SharedVariableListColumnTypeEnum.Number:
                case SharedVariableListColumnTypeEnum.Boolean:
                    return "((0))";
                default:
                    throw new Exception(ResourcesHelper.GetValue("_General_InvalidColumnTypeIsProvided"));
            }
        }

        /// <summary>
        /// Returns string representation of object inserted inside database
        /// </summary>
        /// <returns></returns>
        public static string GetSqlFormattedValue(object rowItem, Type? dataType = null)
        {
            // Returns text without surrounding quotes and with single quotes doubled, so callers
            // add the quotes themselves; a null value throws.
            if (rowItem == null)
                throw new ArgumentNullException();

            // Passing dataType lets a non-bool value follow the boolean path: the string "true"
            // with typeof(bool) gives "1", and "x" gives "0".
            if (Type.GetTypeCode(dataType ?? rowItem.GetType()) == TypeCode.Boolean)
            {
                bool.TryParse(Convert.ToString(rowItem), out var rowItemResult);

                if (!rowItemResult)
                    return "0";
                return "1";
            }

            // The invariant culture keeps '.' as the decimal separator: 1.5 gives "1.5" and "it's"
            // gives "it''s".
            return Convert.ToString(rowItem, CultureInfo.InvariantCulture).Replace("'", "''");
        }

        /// <summary>
        /// Values that IsObjectNumericType reports as numeric stay bare, and all others are wrapped
        /// in single quotes, so 5 gives 5 and "a" gives 'a'.
        /// </summary>
        private static string GetSqlComparisonOperand(object rightValue) =>
            rightValue.IsObjectNumericType()
                ? DataTableHelper.GetSqlFormattedValue(rightValue)
                : "'" + DataTableHelper.GetSqlFormattedValue(rightValue) + "'";

        /// <summary>
        /// Returns an operator and operand fragment padded with spaces, for the caller to append
        /// after a column name, with the right value inlined as an escaped literal.
        /// </summary>
        public static string GetSqlOperator(RuleChangerDataOperators oprt, Type dataType, object rightValue)
        {
            // For every operator except the four empty and null checks, a numeric column compared
            // with a non-numeric right value is rejected before the switch runs.
            if ((new[] { RuleChangerDataOperators.IsEmpty, RuleChangerDataOperators.NotIsEmpty, RuleChangerDataOperators.IsNull, RuleChangerDataOperators.NotIsNull }.Contains(oprt) == false)
                && dataType != null && TypeExtensions.IsNumericType(dataType) && rightValue.IsObjectNumericType() == false)
                throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

            switch (oprt)
            {
                case RuleChangerDataOperators.Contains:
                    // The LIKE-family operators accept only string columns. Example: Contains with
                    // "ab" gives " LIKE '%ab%' ".
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " LIKE '%" + DataTableHelper.GetSqlFormattedValue(rightValue) + "%' ";
                case RuleChangerDataOperators.DoesNotContain:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " NOT LIKE '%" + DataTableHelper.GetSqlFormattedValue(rightValue) + "%' ";
                case RuleChangerDataOperators.StartsWith:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " LIKE '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "%' ";
                case RuleChangerDataOperators.EndsWith:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " LIKE '%" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                case RuleChangerDataOperators.EqualTo:
                    // String columns always quote the operand. Bool columns pass dataType so that
                    // text such as "true" becomes 1. Any other type is quoted only if the value is
                    // not numeric, so a double column compared with 5 gives " = 5 ".
                    if (dataType == typeof(string))
                        return " = '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    else if (dataType == typeof(bool))
                        return " = " + DataTableHelper.GetSqlFormattedValue(rightValue, dataType) + " ";
                    return " = " + GetSqlComparisonOperand(rightValue) + " ";
                case RuleChangerDataOperators.NotEqualTo:
                    if (dataType == typeof(string))
                        return " <> '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    else if (dataType == typeof(bool))
                        return " <> " + DataTableHelper.GetSqlFormattedValue(rightValue, dataType) + " ";
                    return " <> " + GetSqlComparisonOperand(rightValue) + " ";
                case RuleChangerDataOperators.GreaterThan:
                    // The ordering comparisons have no bool branch, so a bool column goes through
                    // GetSqlComparisonOperand.
                    if (dataType == typeof(string))
                        return " > '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    return " > " + GetSqlComparisonOperand(rightValue) + " ";
                case RuleChangerDataOperators.LessThan:
                    if (dataType == typeof(string))
                        return " < '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    return " < " + GetSqlComparisonOperand(rightValue) + " ";
                case RuleChangerDataOperators.GreaterThanOrEqualTo:
                    if (dataType == typeof(string))
                        return " >= '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    return " >= " + GetSqlComparisonOperand(rightValue) + " ";
                case RuleChangerDataOperators.LessThanOrEqualTo:
                    if (dataType == typeof(string))
                        return " <= '" + DataTableHelper.GetSqlFormattedValue(rightValue) + "' ";
                    return " <= " + GetSqlComparisonOperand(rightValue) + " ";
                // The empty checks are limited to string columns because they compare against ''.
                case RuleChangerDataOperators.IsEmpty:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " = '' ";
                case RuleChangerDataOperators.NotIsEmpty:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

                    return " <> '' ";
                case RuleChangerDataOperators.IsNull:
                    // The null checks work on any column type, and rightValue is ignored.
                    return " IS NULL ";
                case RuleChangerDataOperators.NotIsNull:
                    return " IS NOT NULL ";
                default:
                    // Reached by any operator value not listed above.
                    throw new Exception(ResourcesHelper.GetValue("DataTableHelper_OperatorNotFound"));
            }
        }

        /// <summary>
        /// Parameterised variant of GetSqlOperator: every operand is added to
        /// <paramref name="parameters"/> as a SqlParameter named "@flt&lt;n&gt;"
        /// and referenced in the returned fragment instead of the value.
        /// IS EMPTY / NOT IS EMPTY / IS NULL / NOT IS NULL need no operand.
        /// </summary>
        public static string GetSqlOperator(RuleChangerDataOperators oprt, Type? dataType, object rightValue, IList<SqlParameter> parameters)
        {
            // Names come from the list's current count, giving @flt0, @flt1 and so on. Reusing one
            // list across several calls keeps the names distinct within one command. A null value
            // is bound as DBNull.Value.
            string Param(object? value)
            {
                var name = "@flt" + parameters.Count.ToString(CultureInfo.InvariantCulture);
                parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
                return name;
            }

            // Comparison operands are passed as bool or double when the
            // column is boolean or numeric, otherwise as text.
             object? TypedValue()
             {
                 // A value bool.TryParse rejects is bound as false.
                 if (dataType == typeof(bool))
                 {
                     bool.TryParse(Convert.ToString(rightValue), out var b);
                     return b;
                 }
                 // A numeric column binds a double, and text double.TryParse rejects is bound as
                 // 0.
                 if (dataType != null && TypeExtensions.IsNumericType(dataType))
                 {
                     double.TryParse(Convert.ToString(rightValue), out var d);
                     return d;
                 }
                 return Convert.ToString(rightValue);
             }

            // The operand-free operators return before the numeric check, so they never look at
            // rightValue and add no parameter.
            switch (oprt)
            {
                case RuleChangerDataOperators.IsEmpty:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    return " = '' ";
                case RuleChangerDataOperators.NotIsEmpty:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    return " <> '' ";
                case RuleChangerDataOperators.IsNull:
                    return " IS NULL ";
                case RuleChangerDataOperators.NotIsNull:
                    return " IS NOT NULL ";
            }

            // Same numeric-column rule as the literal overload, applied only to operators that
            // take an operand.
            if (dataType != null && TypeExtensions.IsNumericType(dataType) && rightValue.IsObjectNumericType() == false)
                throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));

            // The text form is used only to build the LIKE patterns below.
            var rhs = Convert.ToString(rightValue);

            switch (oprt)
            {
                case RuleChangerDataOperators.Contains:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    // Example: Contains with "ab" and an empty list gives " LIKE @flt0 " and adds
                    // @flt0 = "%ab%".
                    return " LIKE " + Param("%" + rhs + "%") + " ";
                case RuleChangerDataOperators.DoesNotContain:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    return " NOT LIKE " + Param("%" + rhs + "%") + " ";
                case RuleChangerDataOperators.StartsWith:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    return " LIKE " + Param(rhs + "%") + " ";
                case RuleChangerDataOperators.EndsWith:
                    if (dataType != typeof(string))
                        throw new Exception(ResourcesHelper.GetValue("_General_InvalidOperator"));
                    return " LIKE " + Param("%" + rhs) + " ";
                // Unlike the literal overload, comparisons accept any column type; only the bound
                // value's CLR type differs, through TypedValue.
                case RuleChangerDataOperators.EqualTo:
                    return " = " + Param(TypedValue()) + " ";
                case RuleChangerDataOperators.NotEqualTo:
                    return " <> " + Param(TypedValue()) + " ";
                case RuleChangerDataOperators.GreaterThan:
                    return " > " + Param(TypedValue()) + " ";
                case RuleChangerDataOperators.LessThan:
                    return " < " + Param(TypedValue()) + " ";
                case RuleChangerDataOperators.GreaterThanOrEqualTo:
                    return " >= " + Param(TypedValue()) + " ";
                case RuleChangerDataOperators.LessThanOrEqualTo:
                    return " <= " + Param(TypedValue()) + " ";
                default:
                    // Reached by any operator value not handled by either switch.
                    throw new Exception(ResourcesHelper.GetValue("DataTableHelper_OperatorNotFound"));
            }
        }

        #region DefaultValue

        /// <summary>
        /// Turns a column default, which may arrive as a Newtonsoft JValue, a System.Text.Json
        /// JsonElement or a plain CLR value, into a T-SQL literal matching the column type.
        /// </summary>
        public static string GetSqlValueFromString(object? defaultValue, SharedVariableListColumnTypeEnum type)
        {
            // Only string, number, true and false JsonElements are unwrapped. Null, object and
            // array elements stay as JsonElement, match none of the checks below and end in the
            // ArgumentException.
            object? val = defaultValue switch
            {
                JValue jVal => jVal.Value,
                JsonElement element => element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString(),
                    JsonValueKind.Number => element.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => defaultValue
                },
                _ => defaultValue
            };

            // Boolean accepts only a real bool, so the string "true" for a Boolean column throws.
            if (type == SharedVariableListColumnTypeEnum.Boolean && val is bool boolVal)
            {
                return boolVal ? "1" : "0";
            }
            if (type == SharedVariableListColumnTypeEnum.String)
            {
                if (val is string strVal)
                    return "N'" + strVal.Replace("'", "''") + "'";
            }
            if (type == SharedVariableListColumnTypeEnum.Number)
            {
                // Number also accepts numeric text parsed with the invariant culture: "2.5" gives
                // "2.5", while "abc" falls through to the exception.
                if (val is string numStrVal && double.TryParse(numStrVal, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                    return parsed.ToString(CultureInfo.InvariantCulture);
            }
            if (type == SharedVariableListColumnTypeEnum.Number && val is double numVal)
                return numVal.ToString(CultureInfo.InvariantCulture);
            // Integer defaults, such as those a Newtonsoft JValue holds as long, are widened to
            // double: 3L gives "3".
            if (type == SharedVariableListColumnTypeEnum.Number && (val is int || val is long))
                return Convert.ToDouble(val).ToString(CultureInfo.InvariantCulture);

            // Reached by null, by a value whose kind does not match the column type, and by
            // Identifier columns.
            throw new ArgumentException("Value does not match data type", nameof(defaultValue));
        }

        /// <summary>
        /// Checks that a DataColumn's CLR type matches the list column type under the SQL Server
        /// mapping of BIT to bool, FLOAT to double, NVARCHAR to string and BIGINT to long; an int
        /// column checked against Number returns false.
        /// </summary>
        public static bool EqualsSqlDataTypeListColumnTypeEnum(Type dataType, SharedVariableListColumnTypeEnum enumType) => enumType switch
        {
            SharedVariableListColumnTypeEnum.Boolean => dataType == typeof(bool),
            SharedVariableListColumnTypeEnum.Number => dataType == typeof(double),
            SharedVariableListColumnTypeEnum.String => dataType == typeof(string),
            SharedVariableListColumnTypeEnum.Identifier => dataType == typeof(long),
            _ => false
        };

        #endregion DefaultValue

        #endregion SQL Server variable-length storage classes
    }
}
