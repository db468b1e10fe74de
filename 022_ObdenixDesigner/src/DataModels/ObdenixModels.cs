/*
 * Models for data-source API replies, plus a conversion of a read reply into a DataTable.
 * ToDataTable picks a branch by source type. For lists it builds typed columns from the first list
 * source, and WriteRowsList then fills rows through GetEntryFromRow. For scalars it makes one
 * column per value, and WriteRowsScalar fills a single row. ObdenixApiDataSource and its
 * collection give value equality and item-by-item cloning for the sources an element selects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obdenix.Designer.Core;

#nullable disable
namespace Obdenix.Designer.DataModels
{
    public class ObdenixApiBrowseResponse
    {
        public ObdenixApiDataSource[] ExposedDataSources { get; set; }
    }

    public class ObdenixApiDataReadResponse
    {
        public ObdenixListDataSource[] ListData { get; set; }

        public ObdenixScalarDataSource[] ScalarData { get; set; }
    }

    public static class ObdenixApiDataReadResponseExtension
    {
        /// <summary>
        /// For the List type, resp must hold at least one ListData entry, since First throws on an
        /// empty array. Any other type reads ScalarData.
        /// </summary>
        internal static System.Data.DataTable ToDataTable(
            this ObdenixApiDataReadResponse resp,
            int maxRows,
            ObdenixDataSourceType type)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();
            if (type == ObdenixDataSourceType.List)
            {
                // Only the first list source defines the columns. Each DataColumn's Caption, which
                // defaults to its name, is the key later used to match cells.
                foreach (ObdenixApiDataSourceColumn current in resp.ListData.First().Columns)
                {
                    System.Data.DataColumn column = new System.Data.DataColumn(current.Name);
                    switch (current.Type)
                    {
                        case ListElementColumnInfoDataType.String:
                            column.DataType = typeof(string);
                            break;
                        // Every Number column is double, whatever numeric type the reply carries.
                        case ListElementColumnInfoDataType.Number:
                            column.DataType = typeof(double);
                            break;
                        case ListElementColumnInfoDataType.Boolean:
                            column.DataType = typeof(bool);
                            break;
                        default:
                            // The column is disposed before throwing on an unmapped type, and the
                            // partly built table is not returned.
                            column.Dispose();
                            throw new ArgumentOutOfRangeException();
                    }

                    dataTable.Columns.Add(column);
                }

                ObdenixApiDataReadResponseExtension.WriteRowsList(resp, dataTable, maxRows);
            }
            else
            {
                foreach (ObdenixScalarDataSource current in resp.ScalarData)
                {
                    // Each scalar gets its own column, typed from its Value's runtime type, so a
                    // null Value throws here.
                    System.Data.DataColumn column = new System.Data.DataColumn(current.Name)
                    {
                        DataType = current.Value.GetType()
                    };
                    dataTable.Columns.Add(column);
                }

                ObdenixApiDataReadResponseExtension.WriteRowsScalar(resp, dataTable, maxRows);
            }

            return dataTable;
        }

        private static void WriteRowsList(
            ObdenixApiDataReadResponse resp,
            System.Data.DataTable table,
            int maxRows)
        {
            // A maxRows of 0 means all rows. For example, with 10 items, 0 gives 10 rows and 3
            // gives 3 rows. A negative value stops after the first row, because the row count (1) is
            // already at least maxRows.
            maxRows = maxRows == 0 ? resp.ListData.First().Items.Length : maxRows;
            // The limit is checked after each add, so at least one row is written when the first
            // list has any item. With no items the table stays empty.
            int rowCount = 0;
            foreach (ObdenixApiDataSourceRow current1 in resp.ListData.First().Items)
            {
                System.Data.DataRow row = table.NewRow();
                foreach (System.Data.DataColumn dataColumn in table.Columns)
                {
                    foreach (ObdenixListDataSource current2 in resp.ListData)
                    {
                        // Each field is found by the column caption, and GetEntryFromRow throws
                        // when the row has no value for that column.
                        row[dataColumn.Caption] =
                            ObdenixApiDataReadResponseExtension.GetEntryFromRow(current1, dataColumn);
                    }
                }

                table.Rows.Add(row);
                ++rowCount;
                if (rowCount >= maxRows)
                {
                    break;
                }
            }
        }

        private static void WriteRowsScalar(
            ObdenixApiDataReadResponse resp,
            System.Data.DataTable table,
            int maxRows)
        {
            // Builds exactly one row holding one value per column.
            System.Data.DataRow row = table.NewRow();
            foreach (System.Data.DataColumn dataColumn in table.Columns)
            {
                // If ScalarData is null or empty, the row is still added with its fields left at
                // DBNull.
                if (resp.ScalarData != null && resp.ScalarData.Length != 0)
                {
                    // First throws InvalidOperationException when no scalar name matches the
                    // caption, ignoring case. With duplicate names the earliest one wins.
                    ObdenixScalarDataSource obdenixScalarDataSource =
                        resp.ScalarData.First<ObdenixScalarDataSource>((sd =>
                            sd.Name.Equals(dataColumn.Caption,
                                StringComparison.InvariantCultureIgnoreCase)));
                    // A null scalar value is replaced by the default for the column's type.
                    row[dataColumn.Caption] =
                        obdenixScalarDataSource.Value ??
                        ObdenixApiDataReadResponseExtension.GetDefaultValue(dataColumn.DataType);
                }
            }

            table.Rows.Add(row);
        }

        /// <summary>
        /// Scans the cells in order for the first whose Column matches the caption, ignoring case.
        /// A missing cell and a cell whose Value is null both throw ArgumentNullException.
        /// </summary>
        private static object GetEntryFromRow(
            ObdenixApiDataSourceRow row,
            System.Data.DataColumn column)
        {
            object value = null;
            foreach (ObdenixApiDataSourceCell cell in row)
            {
                if (cell.Column.Equals(column.Caption,
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    value = cell.Value;
                    break;
                }
            }

            if (value == null)
            {
                throw new ArgumentNullException();
            }

            // Keeps the value when IsNumericType holds for both its type and the column type, or
            // when the two types are equal. Otherwise the column type's default is used instead.
            return value.GetType().IsNumericType() && column.DataType.IsNumericType() ||
                   value.GetType() == column.DataType
                ? value
                : ObdenixApiDataReadResponseExtension.GetDefaultValue(column.DataType);
        }

        /// <summary>
        /// Covers only the three types that list columns get: bool gives false, double gives 0, and
        /// string gives the empty string. Any other type throws a plain Exception, for example a
        /// scalar column typed from an int value.
        /// </summary>
        private static object GetDefaultValue(System.Type type)
        {
            if (type == typeof(bool))
            {
                return false;
            }

            if (type == typeof(double))
            {
                return 0;
            }

            if (type == typeof(string))
            {
                return string.Empty;
            }

            throw new Exception();
        }
    }

    /// <summary>
    /// One data source, described by a Name and a raw Type string. Equality and hashing use both
    /// fields.
    /// </summary>
    public class ObdenixApiDataSource : IEquatable<ObdenixApiDataSource>
    {
        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// "ObdenixList", matched case-insensitively, maps to List; every other value maps to
        /// Variable. A null Type throws.
        /// </summary>
        public ObdenixDataSourceType DataSourceType
        {
            get
            {
                return this.Type.Equals("ObdenixList", StringComparison.InvariantCultureIgnoreCase)
                    ? ObdenixDataSourceType.List
                    : ObdenixDataSourceType.Variable;
            }
        }

        /// <summary>
        /// For example, Name "Level" with Type "ObdenixList" gives "Level (ObdenixList)".
        /// </summary>
        internal string Format()
        {
            return this.Name + " (" + this.Type + ")";
        }

        /// <summary>
        /// string.Clone returns the same string instance, so the copy is a separate object that
        /// shares its strings. A null Name or Type throws.
        /// </summary>
        public ObdenixApiDataSource Clone()
        {
            return new ObdenixApiDataSource
            {
                Name = (string)this.Name.Clone(),
                Type = (string)this.Type.Clone()
            };
        }

        public bool Equals(ObdenixApiDataSource other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            // Uses the string == operator, which is ordinal and case-sensitive, unlike the check
            // in DataSourceType. Types "obdenixlist" and "ObdenixList" map to the same source
            // type, yet sources that differ only this way are not equal.
            return this.Name == other.Name && this.Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Needs the exact same runtime type, so an instance of a derived class never equals a
            // base instance here.
            if (obj.GetType() != base.GetType())
            {
                return false;
            }

            return this.Equals((ObdenixApiDataSource)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the Name hash by 397 before the XOR means a swapped Name and Type do not
            // always give the same hash. A null field adds 0, and equal sources always hash equal.
            return ((this.Name != null) ? this.Name.GetHashCode() : 0) * 397 ^
                   ((this.Type != null) ? this.Type.GetHashCode() : 0);
        }
    }

    public class ObdenixApiDataSourceCollection : Collection<ObdenixApiDataSource>
    {
        /// <summary>
        /// Builds a new collection of cloned items in the same order; a null item throws.
        /// </summary>
        public ObdenixApiDataSourceCollection Clone()
        {
            ObdenixApiDataSourceCollection apidataSourceCollection = new ObdenixApiDataSourceCollection();
            foreach (ObdenixApiDataSource obdenixApiDataSource in this)
            {
                apidataSourceCollection.Add(obdenixApiDataSource.Clone());
            }

            return apidataSourceCollection;
        }
    }

    /// <summary>
    /// One list source: its column definitions and its rows.
    /// </summary>
    public class ObdenixListDataSource
    {
        public string Name { get; set; }

        public ObdenixApiDataSourceColumn[] Columns { get; set; }

        public ObdenixApiDataSourceRow[] Items { get; set; }
    }

    public class ObdenixApiDataSourceColumn
    {
        public string Name { get; set; }

        public ListElementColumnInfoDataType Type { get; set; }
    }

    /// <summary>
    /// A row's cells are matched to columns by name, not by position.
    /// </summary>
    public class ObdenixApiDataSourceRow : List<ObdenixApiDataSourceCell>
    {
    }

    public class ObdenixApiDataSourceCell
    {
        public string Column { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A named single value that ToDataTable turns into one column.
    /// </summary>
    public class ObdenixScalarDataSource
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
