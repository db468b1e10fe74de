/*
 * Renders a single .NET value as a SQL literal for list columns, choosing the form by the value's
 * type code and throwing on null and on any type other than boolean, number or string.
 */
using System;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Obdenix.Common;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Helpers;

public static class DatabaseHelper
{
    public static string GetSqlValue(object? rowItem)
    {
        if (rowItem is null)
        {
            throw new ArgumentNullException();
        }

        switch (Type.GetTypeCode(rowItem.GetType()))
        {
            // Booleans become 1 or 0: true converts to the text True, which parses back as true
            // and gives 1.
            case TypeCode.Boolean:
                if (!Boolean.TryParse(Convert.ToString(rowItem), out bool result))
                {
                    return "0";
                }
                return result ? "1" : "0";
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                // All numeric types go through double with the invariant culture, so 1.5m gives
                // 1.5 whatever the thread culture is.
                return Convert.ToDouble(rowItem).ToString(CultureInfo.InvariantCulture);
            case TypeCode.String:
                // Strings become N-prefixed Unicode literals with single quotes doubled, so it's
                // gives N'it''s'.
                return "N'" + Convert.ToString(rowItem).Replace("'", "''") + "'";
            default:
                throw new Exception(
                    $"No type specified. Value of type '{rowItem.GetType().FullName}' cannot be written; list columns must be String, Number or Boolean.");
        }
    }
}
