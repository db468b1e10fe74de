/*
 * Converts MoonSharp Lua tables into .NET collections. ToDictionary maps string-keyed entries to a
 * dictionary and recurses into nested tables on request. ToDataTable treats numeric-keyed
 * subtables as the rows of a DataTable. Both methods accept a null table and then return an empty
 * result. Values become CLR values through TryConvertToPrimitiveValue; entries it cannot convert
 * are dropped unless they are tables.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using System.Data;
using Strings = Obdenix.StringExtensions;

namespace Obdenix.Designer.Scripting
{
    internal static class TableExtensions
    {
        /// <summary>
        /// Only non-blank string keys are kept, so array-style numeric entries are skipped. For
        /// example, with the defaults, {a=1, b=0/0, c={x=2}} gives only a. With ignoreNil false, b
        /// is added as null. With ignoreTableValues false, c is added as a nested dictionary
        /// holding x.
        /// </summary>
        public static Dictionary<string, object?> ToDictionary(this Table table, bool ignoreNil = true, bool ignoreTableValues = true)
        {
            var result = new Dictionary<string, object?>();

            if (table != null)
            {
                foreach (TablePair pair in table.Pairs)
                {
                    if (pair.Key.Type == DataType.String && pair.Key.String.IsNotNullOrWhiteSpace())
                    {
                        // Nil or NaN values
                        if (pair.Value != null && pair.Value.IsNilOrNan())
                        {
                            // Nil and NaN are handled alike: skipped, or stored as null when
                            // ignoreNil is false.
                            if (!ignoreNil)
                                result.Add(pair.Key.String, null);
                        }
                        // Primitive data types
                        else if (pair.Value.TryConvertToPrimitiveValue(out object? value))
                        {
                            result.Add(pair.Key.String, value);
                        }
                        // Check for tables
                        else
                        {
                            // Values that are neither primitive nor tables, such as functions,
                            // have no table here and are dropped.
                            Table? tableValue = pair.Value.Table;

                            if (tableValue != null && !ignoreTableValues)
                            {
                                // Nested tables are converted with the same two flags, so the
                                // whole tree follows one policy.
                                result.Add(pair.Key.String, tableValue?.ToDictionary(ignoreNil, ignoreTableValues));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For example, {{id=1, name="a"}, {id=2, extra=true}} yields the columns id and name from
        /// the first row. The second row gets id 2 and an empty name, and its extra key is dropped.
        /// Without any numeric-keyed subtable, the result has no columns and no rows.
        /// </summary>
        public static DataTable ToDataTable(this Table table, string? name = null)
        {
            // A null or empty name creates an unnamed DataTable.
            var dataTable = (Strings.IsNullOrEmpty(name) ? new DataTable() : new DataTable(name))!;

            if (table != null)
            {
                // Search for columns from the table
                foreach (TablePair pair in table.Pairs)
                {
                    // Only entries with a number key and a table value count as rows, and the
                    // columns come from the first such entry the enumeration yields.
                    if (pair.Key.Type == DataType.Number && pair.Value.Type == DataType.Table)
                    {
                        Table? row = pair.Value.Table;
                        if (row != null)
                        {
                            foreach (TablePair columnPair in row.Pairs)
                            {
                                if (columnPair.Key.Type == DataType.String &&
                                    columnPair.Key.String.IsNotNullOrWhiteSpace() &&
                                    columnPair.Value.TryConvertToPrimitiveValue(out object? primitiveValue) &&
                                    !dataTable.Columns.Contains(columnPair.Key.String))
                                {
                                    // The column type is the CLR type of the first row's value, so
                                    // later rows must hold values convertible to it or the
                                    // cell is left empty.
                                    dataTable.Columns.Add(new DataColumn(columnPair.Key.String, primitiveValue!.GetType()));
                                }
                            }
                            // Ends the column scan after the first row that was read, even if that
                            // row produced no columns.
                            break;
                        }
                    }
                }

                // Is there at least on column?
                if (dataTable.Columns.Count > 0)
                {
                    // Add rows
                    foreach (TablePair pair in table.Pairs)
                    {
                        // Uses the same row test as the column scan, so non-numeric keys and
                        // non-table values are skipped here too.
                        if (pair.Key.Type == DataType.Number && pair.Value.Type == DataType.Table)
                        {
                            Table? row = pair.Value.Table;
                            if (row != null)
                            {
                                DataRow newRow = dataTable.NewRow();
                                // The cell assignments happen inside one edit, which EndEdit
                                // closes before the row is added.
                                newRow.BeginEdit();

                                foreach (TablePair columnPair in row.Pairs)
                                {
                                    if (columnPair.Key.Type == DataType.String &&
                                        columnPair.Key.String.IsNotNullOrWhiteSpace() &&
                                        dataTable.Columns.Contains(columnPair.Key.String) &&
                                        columnPair.Value.TryConvertToPrimitiveValue(out object? primitiveValue))
                                    {
                                        // Keys missing from the first row have no column and are
                                        // skipped; values not convertible to the column type leave
                                        // the cell empty.
                                        try
                                        {
                                            newRow[columnPair.Key.String] = primitiveValue;
                                        }
                                        catch (ArgumentException)
                                        {
                                        }
                                    }
                                }

                                newRow.EndEdit();

                                dataTable.Rows.Add(newRow);
                            }
                        }
                    }

                    // Marks every added row as Unchanged, so the returned table reports no pending
                    // changes.
                    dataTable.AcceptChanges();
                }
            }

            return dataTable;
        }
    }
}
