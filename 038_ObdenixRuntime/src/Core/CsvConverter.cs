/*
 * Turns a DataTable into CSV text. ConvertDataTableValues first copies the table, retyping every
 * decimal and double column to string and filling those cells with invariant-culture text.
 * ConvertDataTableToCsvString then writes a header row of column names, followed by one row per
 * data row, through a CsvFileWriter over a memory stream, and reads the stream back as a string.
 * One list of cell strings is reused for every row and reset by ClearList between rows.
 */
using System.IO;
using Obdenix.Common.Csv;
using System.Data;
using System.Globalization;

namespace Obdenix.Runtime.Core
{
    public static class CsvConverter
    {
        ///<summary>
        ///Converts a <see cref="System.Data.DataTable"/> to a csv-formatted string
        ///</summary>
        ///<param name="inputTable">A <see cref="System.Data.DataTable"/> to convert.</param>
        public static string ConvertDataTableToCsvString(DataTable inputTable)
        {
            // This runs first so numbers are written with a '.' decimal separator whatever the
            // current culture, e.g. 1234.5 becomes "1234.5" rather than "1234,5".
            inputTable = ConvertDataTableValues(inputTable);


            var memStream = new MemoryStream();
            memStream.Position = 0;
            var csvWriter = new CsvFileWriter(memStream);
            var listOfRows = new List<string>(inputTable.Columns.Count);

            //Write Headers
            for (var i = 0; i < inputTable.Columns.Count; i++)
            {
                // The list starts empty despite its capacity. Adding one header per column gives
                // it a Count equal to the column count, which the index assignments in the row
                // loop below depend on.
                listOfRows.Add(inputTable.Columns[i].ColumnName);
            }
            csvWriter.WriteRow(listOfRows);

            //Write All Rows
            foreach (DataRow dr in inputTable.Rows)   // roll out each row
            {
                ClearList(listOfRows);
                for (var i = 0; i < dr.ItemArray.Length; i++)
                {
                    listOfRows[i] = dr.ItemArray[i].ToString();
                }
                csvWriter.WriteRow(listOfRows);
            }

            // Writing leaves the position at the end, so rewinding lets the reader return
            // everything written.
            memStream.Position = 0;
            var reader = new StreamReader(memStream);
            var result = reader.ReadToEnd();

            return result;
        }

        public static DataTable ConvertDataTableValues(DataTable inputTable)
        {
            var decimalCols = new List<int>();
            var doubleCols = new List<int>();
            // Clone copies the schema but no rows, so the column types can still be changed before
            // any data is imported.
            var convertedTable = inputTable.Clone();

            for (var i = 0; i < inputTable.Columns.Count; i++)
            {
                if (inputTable.Columns[i].DataType.Equals(typeof(decimal)))
                {
                    convertedTable.Columns[i].DataType = typeof(string);
                    decimalCols.Add(i);
                }
                else if (inputTable.Columns[i].DataType.Equals(typeof(double)))
                {
                    convertedTable.Columns[i].DataType = typeof(string);
                    doubleCols.Add(i);
                }
            }

            foreach (DataRow dr in inputTable.Rows)
            {
                convertedTable.ImportRow(dr);
            }

            if (decimalCols.Count > 0 || doubleCols.Count > 0)
            {
                for (var i = 0; i < convertedTable.Rows.Count; i++)
                {
                    foreach (var col in decimalCols)
                    {
                        // ImportRow keeps row order, so row i of the copy matches row i of the
                        // input. Cells holding DBNull fail this type test and keep whatever
                        // ImportRow copied.
                        if (inputTable.Rows[i][col] is decimal decimalValue)
                        {
                            convertedTable.Rows[i][col] = decimalValue.ToString(CultureInfo.InvariantCulture);
                        }
                    }

                    foreach (var col in doubleCols)
                    {
                        if (inputTable.Rows[i][col] is double doubleValue)
                        {
                            convertedTable.Rows[i][col] = doubleValue.ToString(CultureInfo.InvariantCulture);
                        }
                    }

                }

            }
            return convertedTable;

        }

        private static void ClearList(List<string> listToClear)
        {
            for (var i = 0; i < listToClear.Count; i++)
            {
                listToClear[i] = string.Empty;
            }
        }
    }
}
