/*
 * Reads Excel worksheets from a stream with Syncfusion XlsIO, either as a list of records keyed by
 * column name or as a per-sheet summary. GetRawDataFromWorkSheet opens the workbook, picks the
 * sheet by name, switches the thread culture to en-US for the read, gets names from
 * GetColumnNamesFromWorkSheet, then walks rows, or columns when switchRowCol is set, turning each
 * cell into text through RangeImplToString. Column names pass through DataSourceHelper and then
 * ValidateColumnNames. GetWorkbookOverview lists every sheet with its used range, size and a short
 * header preview. Each call opens its workbook inside its own ExcelEngine, which is disposed when
 * the call ends.
 */
using Syncfusion.XlsIO;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System;
using System.Globalization;
using System.Threading;
using Obdenix.Common;
using Syncfusion.XlsIO.Implementation;

namespace Obdenix.Runtime
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Takes names from the first row of the used range, or of the given range, or from its
        /// first column when switchRowCol is true. Names stop at the first empty header cell or
        /// column, and the result always passes through ValidateColumnNames.
        /// </summary>
        private static List<string> GetColumnNamesFromWorkSheet(IWorksheet ws, bool columnNamesInFirstRow, bool switchRowCol, string range, bool useUnicodeColumnNames)
        {
            if (ws.Rows.Length == 0 || ws.Columns.Length == 0)
                throw new MessageException("Worksheet not found");

            var columns = new List<string>();

            if (switchRowCol)
            {
                IRange cols;

                if (string.IsNullOrEmpty(range))
                    cols = ws.UsedRange.Columns[0];
                else
                    cols = ws.UsedRange[range].Columns[0];

                if (columnNamesInFirstRow)
                {
                    for (var i = 0; i < cols.Rows.Length; i++)
                    {
                        // In switched mode each name is one cell of the first column, so a blank
                        // cell ends the list and any names after that gap are dropped.
                        if (IsColumnEmpty(cols.Cells[i]))
                            break;
                        var name = cols.Cells[i];
                        columns.Add(name.Value);
                    }
                    columns = useUnicodeColumnNames 
                        ? DataSourceHelper.ReplaceColumnNames(columns) 
                        : DataSourceHelper.RemoveSpecialCharactersFromColumnNames(columns);
                }
                else
                {
                    for (var i = 0; i < cols.Rows.Length; i++)
                    {
                        if (IsColumnEmpty(cols.Cells[i]))
                            break;
                        // Generated names use the loop index, so three non-empty cells give
                        // Column0, Column1 and Column2.
                        columns.Add("Column" + i);
                    }
                }
            }
            else
            {
                IRange cols;

                if (string.IsNullOrEmpty(range))
                    cols = ws.UsedRange.Rows[0];
                else
                    cols = ws.UsedRange[range].Rows[0];

                if (columnNamesInFirstRow)
                {
                    for (var i = 0; i < cols.Columns.Length; i++)
                    {
                        // Emptiness is checked on the whole column here, not just the header cell,
                        // so a column with a blank header but data below still gets a name; that
                        // blank name is left for ValidateColumnNames to replace.
                        if ((string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange.Columns[i])) ||
                            (!string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange[range].Columns[i])))
                            break;
                        var name = cols.Cells[i];
                        columns.Add(name.Value);
                    }
                    columns = useUnicodeColumnNames 
                        ? DataSourceHelper.ReplaceColumnNames(columns)
                        : DataSourceHelper.RemoveSpecialCharactersFromColumnNames(columns);
                }
                else
                {
                    for (var i = 0; i < cols.Columns.Length; i++)
                    {
                        if ((string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange.Columns[i])) || 
                            (!string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange[range].Columns[i])))
                            break;
                        columns.Add("Column" + i);
                    }
                }
            }

            return ValidateColumnNames(columns);
        }

        /// <summary>
        /// Returns one dictionary per record, keyed by the names also passed back in columns. A
        /// maxrows of -1 stops at the first record whose named cells are all empty; a positive
        /// value limits the loop index. With a header row and maxrows 10, i runs from 1 and the
        /// record at i = 10 is added before the break, giving 10 records; without a header i starts
        /// at 0, giving 11. Zero or other negative values set no limit.
        /// </summary>
        public static List<Dictionary<string, object>> GetRawDataFromWorkSheet(Stream st, bool columnNamesInFirstRow, int maxrows, 
            bool switchRowCol, string range, string workSheetName, out List<string> columns, bool useUnicodeColumNames = false)
        {
            using (var excelengine = new ExcelEngine())
            {
                // The sheet name must match exactly, case included; an unknown name ends in a
                // MessageException.
                var ws = excelengine.Excel.Workbooks.Open(st).Worksheets.FirstOrDefault(wsItem => wsItem.Name.Equals(workSheetName, StringComparison.InvariantCulture));

                if (ws == null)
                    throw new MessageException("Worksheet is empty or not selected");

                // Keeps any culture-sensitive formatting during the read under en-US. The previous
                // culture comes back when the enclosing block ends, including when an exception
                // leaves it.
                using var cultureScope = new CultureScope(new CultureInfo("en-US"));

                if (ws.Rows.Length == 0 || ws.Columns.Length == 0)
                    throw new MessageException("Worksheet is empty or not selected");

                var data = new List<Dictionary<string, object>>();
                columns = GetColumnNamesFromWorkSheet(ws, columnNamesInFirstRow, switchRowCol: switchRowCol, range, useUnicodeColumNames);

                if (switchRowCol)
                {
                    IRange[] colums;

                    if (string.IsNullOrEmpty(range))
                        colums = ws.UsedRange.Columns;
                    else
                        colums = ws.UsedRange[range].Columns;

                    // In switched mode each column of the range is one record, and the cell index
                    // y lines up with the index of the column name.
                    for (var i = columnNamesInFirstRow ? 1 : 0; i < colums.Length; i++)
                    {
                        var col = colums[i];
                        var values = new Dictionary<string, object>();
                        var empty = true;

                        // IsRowEmpty looks at every cell of the record, including cells beyond the
                        // named ones, so the first fully blank record ends the loop whatever
                        // maxrows is.
                        if (IsRowEmpty(col))
                            break;

                        for (var y = 0; y < columns.Count; y++)
                        {
                            // The cast to RangeImpl gives access to the formula and number
                            // properties that RangeImplToString reads.
                            var value = RangeImplToString((RangeImpl)col.Cells[y]);
                            // Dictionary.Add throws ArgumentException on a repeated key, so two
                            // equal non-blank column names stop the read here.
                            values.Add(columns[y], value);
                            if (!string.IsNullOrEmpty(value))
                                empty = false;
                        }
                        if (values.Count != columns.Count)
                            throw new MessageException($"Meta data mismatch in table line {i}");
                        // Emptiness is judged only over the named cells, so a record with data
                        // only beyond the named columns still counts as empty.
                        if (maxrows == -1 && empty)
                            break;
                        data.Add(values);
                        if (maxrows != -1 && maxrows > 0 && i >= maxrows)
                            break;
                    }
                }
                else
                {
                    IRange[] rows;

                    if (string.IsNullOrEmpty(range))
                        rows = ws.UsedRange.Rows;
                    else
                        rows = ws.UsedRange[range].Rows;

                    for (var i = columnNamesInFirstRow ? 1 : 0; i < rows.Length; i++)
                    {
                        var row = rows[i];
                        var values = new Dictionary<string, object>();
                        var empty = true;

                        if (IsRowEmpty(row))
                            break;

                        for (var y = 0; y < columns.Count; y++)
                        {
                            var value = RangeImplToString((RangeImpl)row.Cells[y]) ;
                            values.Add(columns[y], value);
                            if (!string.IsNullOrEmpty(value))
                                empty = false;
                        }
                        if (values.Count != columns.Count)
                            throw new MessageException($"Meta data mismatch in table line {i}");
                        if (maxrows == -1 && empty)
                            break;
                        data.Add(values);
                        if (maxrows != -1 && maxrows > 0 && i >= maxrows)
                            break;
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Summary of one sheet; for a sheet with no rows or columns only Name is set, UsedRange
        /// stays null and the counts stay zero.
        /// </summary>
        public class WorkbookSheetInfo
        {
            public string Name { get; set; }
            public string UsedRange { get; set; }
            public int RowCount { get; set; }
            public int ColCount { get; set; }
            public List<string> HeaderPreview { get; } = new();
        }

        public static List<WorkbookSheetInfo> GetWorkbookOverview(Stream st)
        {
            using (var excelengine = new ExcelEngine())
            {
                var workBook = excelengine.Excel.Workbooks.Open(st);
                var sheets = new List<WorkbookSheetInfo>();

                foreach (var ws in workBook.Worksheets)
                {
                    var info = new WorkbookSheetInfo
                    {
                        Name = ws.Name
                    };

                    var usedRange = ws.UsedRange;

                    // Empty sheets are still added to the result, so the list keeps every
                    // worksheet of the workbook in order.
                    if (usedRange != null && ws.Rows.Length > 0 && ws.Columns.Length > 0)
                    {
                        info.UsedRange = usedRange.AddressLocal;
                        info.RowCount = usedRange.Rows.Length;
                        info.ColCount = usedRange.Columns.Length;

                        var firstRow = usedRange.Rows[0];
                        // The preview reads at most 20 header cells and stops at the first blank
                        // or whitespace-only one.
                        var headerCols = Math.Min(firstRow.Columns.Length, 20);
                        for (var col = 0; col < headerCols; col++)
                        {
                            var value = firstRow.Cells[col].Value;
                            if (string.IsNullOrWhiteSpace(value))
                                break;
                            info.HeaderPreview.Add(value);
                        }
                    }

                    sheets.Add(info);
                }

                return sheets;
            }
        }

        /// <summary>
        /// Formula cells yield their computed result, and numeric results and plain numbers are
        /// written with the invariant culture, so 1.5 becomes "1.5" whatever the current culture. A
        /// formula without a value gives null; any other cell gives its Value text.
        /// </summary>
        private static string RangeImplToString(RangeImpl rangeImpl)
        {
            if (rangeImpl.HasFormula)
            {
                if (rangeImpl.HasFormulaNumberValue)
                {
                    return rangeImpl.FormulaNumberValue.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    return rangeImpl.FormulaValue?.ToString();
                }
            }
            else if (rangeImpl.HasNumber)
            {
                return rangeImpl.Number.ToString(CultureInfo.InvariantCulture);
            }
            return rangeImpl.Value;
        }

        private static bool IsColumnEmpty(IRange column)
        {
            // Cells holding only whitespace count as empty.
            return column.Where(cell => !string.IsNullOrWhiteSpace(cell.Value)).Any() == false;
        }

        private static bool IsRowEmpty(IRange row)
        {
            return row.Where(cell => !string.IsNullOrWhiteSpace(cell.Value)).Any() == false;
        }

        /// <summary>
        /// Blank names become "_", then "_1", "_2" and so on while the name is taken: "", "A", " "
        /// gives "_", "A", "_1". Repeated non-blank names are left as they are.
        /// </summary>
        private static List<string> ValidateColumnNames(List<string> columns)
        {
            var result = new List<string>();

            foreach (var column in columns)
            {
                var validatedValue = ReplaceUnbalancedParentheses(column);

                if (string.IsNullOrWhiteSpace(validatedValue))
                {
                    validatedValue = "_";
                    var suffix = 1;
                    while (result.Contains(validatedValue))
                        validatedValue = "_" + suffix++;
                }

                result.Add(validatedValue);
            }

            return result;
        }

        private static string ReplaceUnbalancedParentheses(string input)
        {
            // Both parentheses are replaced only when their counts differ: "a(b" becomes "a_b",
            // while "f(x)" and ")(" are kept.
            if (input.Count(c => c == '(') != input.Count(c => c == ')'))
                input = input.Replace("(", "_").Replace(")", "_");
            return input;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the current culture is
        /// captured before it is replaced and Dispose restores exactly that value.
        /// </summary>
        private sealed class CultureScope : IDisposable
        {
            private readonly CultureInfo _previous = Thread.CurrentThread.CurrentCulture;

            public CultureScope(CultureInfo culture) => Thread.CurrentThread.CurrentCulture = culture;

            public void Dispose() => Thread.CurrentThread.CurrentCulture = _previous;
        }

    }
}
