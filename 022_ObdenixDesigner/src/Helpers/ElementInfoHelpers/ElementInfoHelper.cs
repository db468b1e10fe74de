/*
 * Converts between a preview DataTable and the column and item model of a list element info, as
 * the common base of the list helpers. A subclass fetches a table, may align its column types with
 * the previous preview through ChangeColumnTypes, stores it in LastPreviewData and calls
 * UpdatePreviewData, which rebuilds ElementInfo.Columns from the table's columns and then
 * ElementInfo.Items from its rows. InitDataTable works in the other direction and rebuilds
 * LastPreviewData from the stored columns and items. Dispose, InitDataTable, ClearPreviewData and
 * the base GetPreviewDataAsync release the previous preview data or its table.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using System.Collections.Generic;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal abstract class ElementInfoHelper<T> : ElementInfoHelperBase, IDisposable where T : ListElementInfo
    {
        /// <summary>
        /// Makes a repeated Dispose a no-op, so the preview data is released at most once.
        /// </summary>
        private bool _disposed;

        protected T ElementInfo { get; }

        /// <summary>
        /// This property is unsed and will be removed for all. Do not use.
        /// </summary>
        [Obsolete("If your helper code requires a window, rethink the design and/or contact Sam")]
        protected Window OwnerWindow { get; }

        [Obsolete("Use the constructor without the window argument. If your helper code requires a windows, rethink the design and/or contact Sam")]
        protected ElementInfoHelper(T elementInfo, Window window)
        {
            ElementInfo = elementInfo;
            OwnerWindow = window;
            DataSourceName = elementInfo.Name;
        }

        /// <summary>
        /// DataSourceName comes from the element name, so a null elementInfo fails here with a
        /// NullReferenceException.
        /// </summary>
        protected ElementInfoHelper(T elementInfo)
        {
            ElementInfo = elementInfo;
            DataSourceName = elementInfo.Name;
        }

        /// <summary>
        /// Overrides call this first so the previous preview is released before a new one replaces
        /// it.
        /// </summary>
        public virtual async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            LastPreviewData?.Dispose();
        }

        /// <summary>
        /// Name takes the display caption and ElementName the column name; UpdateItems later
        /// indexes rows by ElementName.
        /// </summary>
        private void UpdateColumns()
        {
            if (LastPreviewData.DataTable.Columns == null)
            {
                throw new ArgumentNullException();
            }

            ElementInfo.Columns.Clear();
            foreach (DataColumn column in LastPreviewData.DataTable.Columns)
            {
                var columnInfo = new ListElementColumnInfo
                {
                    Name = column.Caption,
                    ElementName = column.ColumnName ?? column.Caption,
                    DataType = column.DataType.ToObdenixType()
                };
                ElementInfo.Columns.Add(columnInfo);
            }
        }

        /// <summary>
        /// Requires ElementInfo.Columns to match the current table: when UpdatePreviewData is
        /// called without updating columns, a stored ElementName missing from the table makes the
        /// row indexer throw.
        /// </summary>
        private void UpdateItems()
        {
            if (LastPreviewData.DataTable.Rows == null)
            {
                throw new ArgumentNullException();
            }

            ElementInfo.Items.Clear();
            foreach (DataRow row in LastPreviewData.DataTable.Rows)
            {
                var objectElementInfo = new ObjectElementInfo();
                foreach (var columnInfo in ElementInfo.Columns)
                {
                    object value = row[columnInfo.ElementName];
                    // Empty cells get a typed default, e.g. 0 or false; an empty Time cell gets
                    // an empty string, as Time values are kept as strings.
                    if (value == null || value.Equals(DBNull.Value))
                    {
                        objectElementInfo.AddOrIgnore(GetDefaultValue(columnInfo.DataType, columnInfo));
                    }
                    else
                    {
                        objectElementInfo.Add(GetValue(value, columnInfo));
                    }
                }
                ElementInfo.Items.Add(objectElementInfo);
            }
        }

        /// <summary>
        /// The property is named by the column's caption, not its ColumnName.
        /// </summary>
        private static DataElementInfo GetValue(object value, ListElementColumnInfo column)
        {
            switch (column.DataType)
            {
                case DataElementInfoTypes.String:
                    return new StringElementInfo(column.Name, value.ToString());

                case DataElementInfoTypes.Number:
                    // Numbers must already have a numeric runtime type; a numeric string is
                    // rejected, then accepted values are converted to double with invariant
                    // culture.
                    if (!value.IsNumericType())
                    {
                        throw new ArgumentException();
                    }
                    return new NumberElementInfo(column.Name, Convert.ToDouble(value, CultureInfo.InvariantCulture));

                case DataElementInfoTypes.Boolean:
                    bool val;
                    // Only a real bool passes, so a string such as true is rejected with
                    // ArgumentException.
                    if (value is bool elementInfoValue)
                    {
                        val = elementInfoValue;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                    return new BooleanElementInfo(column.Name, val);

                case DataElementInfoTypes.Time:
                    return new StringElementInfo(column.Name, value.ToString());

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Numbers default to 0 and booleans to false; String and Time columns use the name-only
        /// StringElementInfo constructor.
        /// </summary>
        private static DataElementInfo GetDefaultValue(DataElementInfoTypes type, ListElementColumnInfo column)
        {
            DataElementInfo returnValue;
            switch (type)
            {
                case DataElementInfoTypes.String:
                    returnValue = new StringElementInfo(column.Name);
                    break;

                case DataElementInfoTypes.Number:
                    returnValue = new NumberElementInfo(column.Name, default(double));
                    break;

                case DataElementInfoTypes.Boolean:
                    returnValue = new BooleanElementInfo(column.Name, default(bool));
                    break;

                case DataElementInfoTypes.Time:
                    returnValue = new StringElementInfo(column.Name);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return returnValue;
        }

        /// <summary>
        /// With an empty table, UpdatePreviewData clears ElementInfo.Columns and ElementInfo.Items.
        /// </summary>
        public void ClearPreviewData()
        {
            LastPreviewData?.DataTable?.Dispose();
            LastPreviewData = new ElementInfoPreviewData
            {
                DataTable = new DataTable()
            };

            UpdatePreviewData();
        }

        /// <summary>
        /// Requires LastPreviewData with a table. Columns are rebuilt before items because
        /// UpdateItems reads values through ElementInfo.Columns.
        /// </summary>
        public override void UpdatePreviewData(bool updateCols = true)
        {
            if (LastPreviewData.DataTable == null)
            {
                throw new ArgumentNullException();
            }

            if (updateCols)
            {
                UpdateColumns();
            }

            UpdateItems();
        }

        /// <summary>
        /// Runs on the thread pool and changes the new table only when both tables have the same
        /// column count and the same column names in the same order; if either table is null the
        /// counts compare unequal and nothing changes. Each column whose type name differs is
        /// replaced by one with the old type, so a string column Count holding 12.5 becomes a
        /// double column holding 12.5 when the previous Count was double.
        /// </summary>
        protected virtual Task ChangeColumnTypes(DataTable fromDataTable, DataTable toDataTable)
        {
            return Task.Run(() =>
            {
                // Compare columns amount
                if (toDataTable?.Columns.Count == fromDataTable?.Columns.Count)
                {
                    // Compare columns names
                    var columnsDiffer = false;
                    for (int i = 0; i < fromDataTable.Columns.Count; i++)
                    {
                        if (toDataTable.Columns[i].ColumnName != fromDataTable.Columns[i].ColumnName)
                        {
                            columnsDiffer = true;
                            break;
                        }
                    }

                    if (!columnsDiffer)
                    {
                        for (var i = 0; i < fromDataTable.Columns.Count; i++)
                        {
                            // Compare columns datatypes
                            if (toDataTable.Columns[i].DataType.Name != fromDataTable.Columns[i].DataType.Name)
                            {
                                var columnName = toDataTable.Columns[i];
                                var name = columnName.ColumnName;

                                var temp = new DataColumn("temporary", fromDataTable.Columns[i].DataType);

                                toDataTable.Columns.Add(temp);
                                // Moving the temporary column to the old column's index shifts the
                                // old column one step right, so after removal the new column sits
                                // at the original position.
                                temp.SetOrdinal(toDataTable.Columns.IndexOf(columnName));

                                foreach (DataRow r in toDataTable.Rows)
                                {
                                    if (temp.DataType == typeof(string))
                                    {
                                        r["temporary"] = r[name].ToString();
                                    }
                                    else if (temp.DataType == typeof(bool))
                                    {
                                        // Only string cells are parsed; any other cell or failed
                                        // parse stores false, as TryParse leaves its default.
                                        // Cells of target types other than string, bool and double
                                        // stay DBNull.
                                        bool.TryParse(r[name] as string, out bool result);
                                        r["temporary"] = result;
                                    }
                                    else if (temp.DataType == typeof(double))
                                    {
                                        // A non-numeric text such as abc is stored as 0.
                                        double.TryParse(r[name] as string, NumberStyles.Any, CultureInfo.InvariantCulture, out double result);
                                        r["temporary"] = result;
                                    }
                                }

                                // The rename has to follow the removal because a table cannot hold
                                // two columns with the same name.
                                toDataTable.Columns.Remove(name);
                                temp.ColumnName = name;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Columns are named by their captions, and a missing property value becomes DBNull.
        /// </summary>
        public void InitDataTable()
        {
            if (ElementInfo == null) 
            {
                throw new ArgumentNullException();
            }

            DataTable dataTable = new DataTable("RESULT");
            try
            {
                foreach (var listElementColumnInfo in ElementInfo.Columns)
                {
                    var column = new DataColumn(listElementColumnInfo.Name)
                    {
                        DataType = listElementColumnInfo.DataType.ToType(),
                        Caption = listElementColumnInfo.Name,
                    };
                    dataTable.Columns.Add(column);
                }

                foreach (ObjectElementInfo objectElementInfo in ElementInfo.Items)
                {
                    DataRow newRow = dataTable.NewRow();
                    foreach (ListElementColumnInfo listElementColumnInfo1 in ElementInfo.Columns)
                    {
                        string name = listElementColumnInfo1.Name;
                        newRow[name] = objectElementInfo.Properties[name]?.Value ?? DBNull.Value;
                    }
                    dataTable.Rows.Add(newRow);
                }

                // The old preview is released only after the new table is fully built.
                LastPreviewData?.Dispose();

                LastPreviewData = new ElementInfoPreviewData
                {
                    DataTable = dataTable
                };
            }
            catch (Exception)
            {
                // On failure the partial table is disposed and LastPreviewData keeps its previous
                // value.
                dataTable.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Releases preview data only for an explicit Dispose call, and only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            LastPreviewData?.Dispose();

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
