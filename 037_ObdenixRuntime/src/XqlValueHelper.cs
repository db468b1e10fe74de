/*
 * Turns the result values of an XtractQL statement into one DataTable. It considers only keys
 * equal to RETVAL or starting with RETVAL$ (any case) and takes the first table-like value in a
 * fixed order: a DataTable as it is, an RFCTable converted with ToADOTable, or a Hashtable
 * flattened into a one-row table. Without such values, every RETVAL$ entry with a name after the
 * prefix becomes a column of a single row. Missing data or no matching key raises a
 * MessageException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Obdenix.Common.Logging;

using ERPConnect;
using ERPConnect.XtractQL;

using Tuple = System.Tuple;

namespace Obdenix.Runtime
{
    public static class XqlValueHelper
    {
        #region Symbols

        public const string ReturnValueKeyName = "RETVAL";
        public const string ReturnValueWithColumnNameKeyPrefix = "RETVAL$";

        #endregion

        #region Methods

        /// <summary>
        /// Creates a DataTable from the result values of a xql statement.
        /// </summary>
        /// <param name="data">The xql statements.</param>
        /// <returns></returns>
        public static DataTable CreateTable(XQLData data)
        {
            if (data != null)
            {
                // Collects the matching keys with their values, in the order AllKeys lists them;
                // only these pairs are looked at below.
                Tuple<string, object>[] retValuePairArr = data.AllKeys.Where(k => k.Equals(ReturnValueKeyName, StringComparison.OrdinalIgnoreCase) ||
                                                                                    k.StartsWith(ReturnValueWithColumnNameKeyPrefix, StringComparison.OrdinalIgnoreCase))
                                                                       .Select(k => new Tuple<string, object>(k, data[k]))
                                                                       .ToArray();

                // The first DataTable value is returned directly, even if later keys also carry
                // tables.
                object retVal = retValuePairArr.FirstOrDefault(t => t.Item2 != null && t.Item2 is DataTable)?.Item2;
                if (retVal != null)
                {
                    DataTable dtObj = retVal as DataTable;
                    if (dtObj != null)
                        return dtObj;
                }

                retVal = retValuePairArr.FirstOrDefault(t => t.Item2 != null && t.Item2 is RFCTable)?.Item2;
                if (retVal != null)
                {
                    RFCTable adtObj = retVal as RFCTable;
                    if (adtObj != null)
                        return adtObj.ToADOTable();
                }

                // Each Hashtable entry becomes one column: string and decimal values as text
                // columns (12.50m gives "12.50"), double, byte, int and short values as double
                // columns. Entries of any other type are skipped without a column.
                retVal = retValuePairArr.FirstOrDefault(t => t.Item2 != null && t.Item2 is Hashtable)?.Item2;
                if (retVal != null)
                {
                    try
                    {
                        Dictionary<string, object> paramValues = new Dictionary<string, object>();

                        var retValHashtable = retVal as Hashtable;
                        DataTable table = new DataTable();

                        foreach (DictionaryEntry item in retValHashtable)
                        {
                            string colName = item.Key.ToString();
                            if (item.Value is string || item.Value is decimal)
                            {
                                table.Columns.Add(colName);
                                paramValues.Add(colName, item.Value?.ToString() ?? string.Empty);
                            }
                            else if (item.Value is double || item.Value is byte || item.Value is int || item.Value is short)
                            {
                                table.Columns.Add(colName, typeof(double));
                                paramValues.Add(colName, Convert.ToDouble(item.Value));
                            }
                        }

                        // Exactly one row is added; an empty Hashtable gives a table with one row
                        // and no columns.
                        DataRow row = table.NewRow();
                        foreach (var kv in paramValues)
                        {
                            row[kv.Key] = kv.Value;
                        }
                        table.Rows.Add(row);

                        return table;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        throw new MessageException("Unable to convert result value of type structure into Obdenix data source.", ex);
                    }
                }
                else if (retValuePairArr.Any())
                {
                    try
                    {
                        Dictionary<string, object> paramValues = new Dictionary<string, object>();

                        DataTable table = new DataTable();
                        foreach (var retValItem in retValuePairArr)
                        {
                            // Only keys with text after the prefix become columns: RETVAL$AMOUNT
                            // holding int 5 gives a double column AMOUNT with 5.0. A bare RETVAL
                            // or "RETVAL$" key is ignored, so a scalar RETVAL alone yields one row
                            // with no columns.
                            if (retValItem.Item1.StartsWith(ReturnValueWithColumnNameKeyPrefix, StringComparison.OrdinalIgnoreCase) && retValItem.Item1.Length > ReturnValueWithColumnNameKeyPrefix.Length)
                            {
                                string colName = retValItem.Item1.Substring(ReturnValueWithColumnNameKeyPrefix.Length);
                                if (retValItem.Item2 is string || retValItem.Item2 is decimal)
                                {
                                    table.Columns.Add(colName);
                                    paramValues.Add(colName, retValItem.Item2?.ToString() ?? string.Empty);
                                }
                                else if (retValItem.Item2 is double || retValItem.Item2 is byte || retValItem.Item2 is int || retValItem.Item2 is short)
                                {
                                    table.Columns.Add(colName, typeof(double));
                                    paramValues.Add(colName, Convert.ToDouble(retValItem.Item2));
                                }
                            }
                        }

                        DataRow row = table.NewRow();
                        foreach (var kv in paramValues)
                        {
                            row[kv.Key] = kv.Value;
                        }
                        table.Rows.Add(row);

                        return table;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        // Failures while building the table are logged and rethrown as
                        // MessageException with the original exception inside.
                        throw new MessageException("Unable to convert result values into Obdenix data source.", ex);
                    }
                }
                else
                {
                    // Reached when data exists but has no RETVAL or RETVAL$ key.
                    throw new MessageException($"Unable to convert result value (@{ReturnValueKeyName}) into Obdenix data source.");
                }
            }
            else
            {
                throw new MessageException($"No result value (@{ReturnValueKeyName}) defined.");
            }
        }

        #endregion
    }
}
