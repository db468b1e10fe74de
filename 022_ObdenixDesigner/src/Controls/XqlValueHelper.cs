/*
 * Converts the values an XQL query returns into a DataTable for preview. Only entries whose key is
 * RETVAL or starts with RETVAL$ (ignoring case) are considered, and they are tried in a fixed
 * order: a DataTable value, then an RFCTable, then a Hashtable, then the remaining scalar values,
 * with the first kind found deciding the result. The Hashtable and scalar paths build a single-row
 * table: string and decimal values become text columns, and double, byte, int and short values
 * become double columns. Null data or no matching keys raise MessageException, and conversion
 * failures are logged and rethrown as MessageException.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Helpers;
using System.Collections;
using System.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Class for XQL value helper.
    /// </summary>
    internal static class XqlValueHelper
    {
        /// <summary>
        /// Member for key name of return value.
        /// </summary>
        public const string ReturnValueKeyName = "RETVAL";

        /// <summary>
        /// Member for key name prefix of return value contains column name.
        /// </summary>
        public const string ReturnValueWithColumnNameKeyPrefix = ReturnValueKeyName + "$";

        /// <summary>
        /// Creates a table.
        /// </summary>
        /// <param name="data">XQL data.</param>
        /// <exception cref="MessageException">
        /// No result value (@RETVAL) defined.
        /// or
        /// Unable to convert result value of type structure into Obdenix data source.
        /// or
        /// Unable to convert result values into Obdenix data source.
        /// or
        /// Unable to convert result value (@RETVAL) into Obdenix data source.
        /// </exception>
        public static DataTable? CreateTable(ERPConnect.XtractQL.XQLData data)
        {
            if (data is not null)
            {
                // Each key is kept together with its value so that the scalar path can later
                // derive column names from the keys.
                var arr = data.AllKeys
                    .Where(k => k.Equals(ReturnValueKeyName, StringComparison.OrdinalIgnoreCase) || k.StartsWith(ReturnValueWithColumnNameKeyPrefix, StringComparison.OrdinalIgnoreCase))
                    .Select(k => new Tuple<string, object?>(k, data[k])).ToArray();

                // Check value of DataTable type
                var objDataTable = arr.FirstOrDefault(t => t.Item2 != null && t.Item2 is DataTable)?.Item2;
                if (objDataTable != null)
                {
                    if (objDataTable is DataTable dt)
                    {
                        var allRows = dt.AsEnumerable();
                        // CopyToDataTable throws on an empty sequence, so a table with no rows is
                        // returned as it is.
                        if (allRows.Any())
                        {
                            // Only the first rows up to the configured preview count are copied,
                            // and the result is a new table.
                            return allRows.Take(SettingsHelper.ReadPreviewDataCount()).CopyToDataTable();
                        }
                        else
                        {
                            return dt;
                        }
                    }
                }

                // Check value of RFCTable type
                var objRFCTable = arr.FirstOrDefault(t => t.Item2 != null && t.Item2 is ERPConnect.RFCTable)?.Item2;
                if (objRFCTable != null)
                {
                    if (objRFCTable is ERPConnect.RFCTable tb)
                    {
                        return tb.ToADOTable();
                    }
                }

                // Check value of HashTable type
                var objHashTable = arr.FirstOrDefault(t => t.Item2 != null && t.Item2 is Hashtable)?.Item2;
                if (objHashTable != null)
                {
                    try
                    {
                        var hashTable = objHashTable as Hashtable;
                        var dt = new DataTable();
                        var dict = new Dictionary<string, object?>();

                        // Each Hashtable entry becomes one column. Entries whose value is null or
                        // of any other type are skipped and get no column.
                        foreach (DictionaryEntry i in hashTable!)
                        {
                            var key = i.Key.ToString()!;

                            // Decimal values are stored as text in an untyped column, not
                            // converted to double.
                            if (i.Value is string || i.Value is decimal)
                            {
                                dt.Columns.Add(key);
                                dict.Add(key, i.Value?.ToString() ?? string.Empty);
                            }
                            else if (i.Value is double || i.Value is byte || i.Value is int || i.Value is short)
                            {
                                dt.Columns.Add(key, typeof(Double));
                                dict.Add(key, Convert.ToDouble(i.Value));
                            }
                        }

                        // All collected values go into one row, so a structure always previews as
                        // a single record.
                        var row = dt.NewRow();
                        foreach (var i in dict)
                        {
                            row[i.Key] = i.Value;
                        }
                        dt.Rows.Add(row);

                        SettingsHelper.ReadPreviewDataCount();

                        return dt;
                    }
                    catch (Exception ex)
                    {
                        // The original exception is kept as the inner exception of the
                        // MessageException.
                        LogHelper.Error(ex);
                        throw new MessageException("Unable to convert result value of type structure into Obdenix data source.", ex);
                    }
                }

                // Check value of others type (string, int, double, long...)
                if (arr.Length > 0)
                {
                    try
                    {
                        var dict = new Dictionary<string, object?>();
                        var dt = new DataTable();

                        foreach (var i in arr)
                        {
                            // RETVAL$ is 7 characters long, so the length check requires a column
                            // name after the prefix. For example, RETVAL$Amount gives the column
                            // Amount. A key that is exactly RETVAL is skipped here, so if the only
                            // entry is a scalar RETVAL, the result is a table with one row and no
                            // columns.
                            if (i.Item1.StartsWith(ReturnValueWithColumnNameKeyPrefix, StringComparison.OrdinalIgnoreCase) && i.Item1.Length > 7)
                            {
                                var key = i.Item1.Substring(7);

                                // Column types follow the same rules as the Hashtable path above.
                                if (i.Item2 is string || i.Item2 is decimal)
                                {
                                    dt.Columns.Add(key);
                                    dict.Add(key, i.Item2?.ToString() ?? string.Empty);
                                }
                                else if (i.Item2 is double || i.Item2 is byte || i.Item2 is int || i.Item2 is short)
                                {
                                    dt.Columns.Add(key, typeof(Double));
                                    dict.Add(key, Convert.ToDouble(i.Item2));
                                }
                            }
                        }

                        // The row is added even when no column qualified.
                        var row = dt.NewRow();
                        foreach (var i in dict)
                        {
                            row[i.Key] = i.Value;
                        }
                        dt.Rows.Add(row);

                        SettingsHelper.ReadPreviewDataCount();

                        return dt;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex);
                        throw new MessageException("Unable to convert result values into Obdenix data source.", ex);
                    }
                }
                else
                {
                    // Reached only when data holds no RETVAL or RETVAL$ key at all.
                    throw new MessageException("Unable to convert result value (@RETVAL) into Obdenix data source.");
                }
            }
            else
            {
                // A null data object is reported as a missing return value rather than returned as
                // null.
                throw new MessageException("No result value (@RETVAL) defined.");
            }
        }
    }
}
