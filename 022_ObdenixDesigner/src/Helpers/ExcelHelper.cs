/*
 * Reads Excel worksheets with Syncfusion XlsIO into lists of dictionaries keyed by column name,
 * and summarizes the sheets of a workbook. GetRawDataFromWorkSheet opens the stream and finds the
 * named sheet. It switches the thread culture to en-US, gets the names from
 * GetColumnNamesFromWorkSheet, then turns each record into a dictionary of cell strings made by
 * RangeImplToString. With switchRowCol set, records run down the used-range columns and names come
 * from the first column; otherwise records are rows and names come from the first row.
 * GetWorkbookOverview opens its stream on its own and only reports sheet sizes and header
 * previews.
 */
using System.IO;
using System.Globalization;
using Obdenix.Common.Exceptions;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Application = System.Windows.Application;

namespace Obdenix.Designer.Helpers;

internal static class ExcelHelper
{
    #region get column names

    /// <summary>
    /// gets all column names from a worksheet. 
    /// </summary>
    /// <param name="ws">selected worksheet</param>
    /// <param name="columnNamesInFirstRow">columns in first row from excel</param>
    /// <param name="switchRowCol">call from gridview</param>
    /// <param name="range">Use only Range  for Preview</param>
    private static List<string> GetColumnNamesFromWorkSheet(IWorksheet ws, bool columnNamesInFirstRow, bool switchRowCol,
        string range, bool useUnicodeColumnNames)
    {
        // A sheet with no rows or columns throws before any name is read.
        if (ws.Rows.Length == 0 || ws.Columns.Length == 0)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_NoDataFoundInSheet"));
        }

        var list = new List<string>();

        // In switched mode the names are read down the first column of the used range, or of the
        // sub-range addressed by range within it.
        if (switchRowCol)
        {
            IRange columns;

            if (string.IsNullOrEmpty(range))
            {
                columns = ws.UsedRange.Columns[0];
            }
            else
            {
                columns = ws.UsedRange[range].Columns[0];
            }

            if (columnNamesInFirstRow)
            {
                for (int i = 0; i < columns.Rows.Length; i++)
                {
                    // Here the check is on one cell, so the first blank name cell ends the list: a
                    // first column of "A", "", "C" gives only ["A"].
                    if (IsColumnEmpty(columns.Cells[i]))
                    {
                        break;
                    }

                    IRange number = columns.Cells[i];

                    list.Add(number.Value);
                }

                // The flag picks which DataSourceHelper cleanup the header texts go through.
                list = (useUnicodeColumnNames)
                    ? DataSourceHelper.ReplaceColumnNames(list)
                    : DataSourceHelper.RemoveSpecialCharactersFromColumnNames(list);
            }
            else
            {
                for (int i = 0; i < columns.Rows.Length; i++)
                {
                    if (IsColumnEmpty(columns.Cells[i]))
                    {
                        break;
                    }

                    // Generated names are Column0, Column1 and so on, one for each leading
                    // non-empty cell.
                    list.Add("Column" + i);
                }
            }
        }
        else
        {
            IRange rows;

            if (string.IsNullOrEmpty(range))
            {
                rows = ws.UsedRange.Rows[0];
            }
            else
            {
                rows = ws.UsedRange[range].Rows[0];
            }

            if (columnNamesInFirstRow)
            {
                for (int i = 0; i < rows.Columns.Length; i++)
                {
                    // The stop test checks the whole column, not just the header cell. A column
                    // with data but a blank header is kept, and its name is based on "_".
                    if ((string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange.Columns[i])) ||
                        (!string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange[range].Columns[i])))
                    {
                        break;
                    }

                    IRange number = rows.Cells[i];

                    list.Add(number.Value);
                }

                list = useUnicodeColumnNames
                    ? DataSourceHelper.ReplaceColumnNames(list)
                    : DataSourceHelper.RemoveSpecialCharactersFromColumnNames(list);
            }
            else
            {
                for (int i = 0; i < rows.Columns.Length; i++)
                {
                    // Without header names, the same whole-column stop test limits how many
                    // ColumnN names are generated.
                    if ((string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange.Columns[i])) ||
                        (!string.IsNullOrEmpty(range) && IsColumnEmpty(ws.UsedRange[range].Columns[i])))
                    {
                        break;
                    }

                    list.Add("Column" + i);
                }
            }
        }

        // Blank names become "_", followed by a number when "_" is already taken, so blank
        // headers do not give duplicate keys.
        return ValidateColumnNames(list);
    }

    /// <summary>
    /// gets all rows in a datatable
    /// </summary>
    /// <param name="st">stream</param>
    /// <param name="maxrows">get the dynamic amount of rows (-1) for preview, else exact amount of rows</param>
    public static List<Dictionary<string, object>> GetRawDataFromWorkSheet(Stream st,
        bool columnNamesInFirstRow, int maxrows, bool switchRowCol, string range, string workSheetName,
        out List<string> columns, bool useUnicodeColumNames = false)
    {
        // The engine is disposed when the method ends, so the workbook is only read inside this
        // block.
        using (ExcelEngine excelEngine = new ExcelEngine())
        {
            IWorkbook workBook = excelEngine.Excel.Workbooks.Open(st);

            // Sheet names must match exactly, including case.
            IWorksheet workSheet = workBook.Worksheets.FirstOrDefault(wsItem =>
                wsItem.Name.Equals(workSheetName, StringComparison.InvariantCulture));

            if (workSheet == null)
            {
                throw new MessageException(ResourcesHelper.GetValue("EditExcelDataDialog_WorksheetIsEmptyOrNotSelected"));
            }

            // The thread uses the en-US culture until this method returns.
            using var cultureScope = new CultureScope(new CultureInfo("en-US"));

            // This repeats the emptiness check, now under the en-US culture.
            if (workSheet.Rows.Length == 0 || workSheet.Columns.Length == 0)
            {
                throw new MessageException(ResourcesHelper.GetValue("EditExcelDataDialog_WorksheetIsEmptyOrNotSelected") );
            }

            var dict = new List<Dictionary<string, object>>();

            // The out list is filled before any data is read, and every record gets exactly these
            // keys in this order.
            columns = GetColumnNamesFromWorkSheet(workSheet, columnNamesInFirstRow, switchRowCol, range,
                useUnicodeColumNames);

            if (switchRowCol)
            {
                var wsRange = string.IsNullOrEmpty(range) ? workSheet.UsedRange.Columns : workSheet.UsedRange[range].Columns;

                // Starting at 1 skips the header column when names were taken from it.
                for (var cindrow = columnNamesInFirstRow ? 1 : 0;
                     cindrow < wsRange.Length;
                     cindrow++)
                {
                    IRange row = wsRange[cindrow];
                    var d = new Dictionary<string, object>();
                    var isEmpty = true;
                    
                    // The first record whose cells are all blank ends reading, whatever maxrows
                    // is.
                    if (IsRowEmpty(row))
                    {
                        break;
                    }
                    
                    for (var j = 0; j < columns.Count; j++)
                    {
                        // Cells are taken by position j. The cast to RangeImpl gives access to the
                        // formula and number properties that RangeImplToString reads.
                        var test = RangeImplToString((RangeImpl)row.Cells[j]);

                        // Add throws if two column names are equal, so the names must be unique.
                        d.Add(columns[j], test);
                        if (!string.IsNullOrEmpty(test))
                        {
                            isEmpty = false;
                        }
                    }

                    if (d.Count != columns.Count)
                    {
                        throw new MessageException($"Meta data mismatch in table line {cindrow}");
                    }

                    // IsRowEmpty looks at the whole record, but isEmpty only looks at the named
                    // columns. With maxrows -1, a record that has data only past the last named
                    // column still ends reading here.
                    if (maxrows == -1 & isEmpty)
                    {
                        break;
                    }

                    dict.Add(d);

                    // The number of returned rows is compared, so maxrows 5 returns at most 5
                    // rows, with or without a header. Zero, or a negative value other than -1,
                    // means no limit.
                    if (maxrows != -1 && maxrows > 0 && (dict.Count >= maxrows))
                    {
                        break;
                    }
                }
            }
            else
            {
                // In normal mode each used-range row is one record, and the loop below works the
                // same way as the switched branch.
                var wsRange = string.IsNullOrEmpty(range) ? workSheet.UsedRange.Rows : workSheet.UsedRange[range].Rows;

                for (var cindrow = columnNamesInFirstRow ? 1 : 0;
                     cindrow < wsRange.Length;
                     cindrow++)
                {
                    IRange row = wsRange[cindrow];
                    var d = new Dictionary<string, object>();
                    var isEmpty = true;

                    if (IsRowEmpty(row))
                    {
                        break;
                    }

                    for (var j = 0; j < columns.Count; j++)
                    {
                        var test = RangeImplToString((RangeImpl)row.Cells[j]);

                        d.Add(columns[j], test);
                        if (!string.IsNullOrEmpty(test))
                        {
                            isEmpty = false;
                        }
                    }

                    if (d.Count != columns.Count)
                    {
                        throw new MessageException($"Meta data mismatch in table line {cindrow}");
                    }

                    if (maxrows == -1 & isEmpty)
                    {
                        break;
                    }

                    dict.Add(d);

                    if (maxrows != -1 && maxrows > 0 && (dict.Count >= maxrows))
                    {
                        break;
                    }
                }
            }

            return dict;
        }
    }
    
    
    
    /// <summary>
    /// Describes one sheet for GetWorkbookOverview. For an empty sheet only Name is set: UsedRange
    /// stays null and both counts stay 0.
    /// </summary>
    public class WorkbookSheetInfo
    {
        public string Name { get; set; } = null!;
        public string UsedRange { get; set; } = null!;   // e.g. "A1:F20" or ""
        public int RowCount { get; set; }
        public int ColCount { get; set; }

        // 1x .. upto 20 first cells for preview
        public List<string> HeaderPreview { get; } = new();
    }
    
    
    /// <summary>
    /// Each worksheet in order gives one entry, empty sheets included. Row and column counts come
    /// from the used range, not the whole sheet.
    /// </summary>
    public static List<WorkbookSheetInfo> GetWorkbookOverview(Stream st)
    {
        using var excel = new ExcelEngine();
        var wb = excel.Excel.Workbooks.Open(st);

        var result = new List<WorkbookSheetInfo>();

        foreach (var ws in wb.Worksheets)
        {
            // The cast to ITabSheet is what supplies the sheet name.
            var info = new WorkbookSheetInfo { Name = ((ITabSheet)ws).Name };

            var used = ws.UsedRange;
            if (used == null || ws.Rows.Length == 0 || ws.Columns.Length == 0)
            {
                // empty tabsheet
                result.Add(info);
                continue;
            }

            // The address is the used range as the library reports it, for example "A1:F20".
            info.UsedRange = used.AddressLocal;
            info.RowCount = used.Rows.Length;
            info.ColCount = used.Columns.Length;

            // first Line as Header-Preview
            var firstRow = used.Rows[0];
            // At most 20 first-row cells are previewed, and the first blank or whitespace cell
            // ends the preview: "Id", "", "Name" gives ["Id"].
            var maxPreview = Math.Min(firstRow.Columns.Length, 20);
            for (int c = 0; c < maxPreview; c++)
            {
                var val = firstRow.Cells[c].Value;
                if (string.IsNullOrWhiteSpace(val)) break;
                info.HeaderPreview.Add(val);
            }

            result.Add(info);
        }

        return result;
    }
    
    

    /// <summary>
    /// Converts one cell to text. A formula with a numeric result, or a plain number, is formatted
    /// with the invariant culture, so 1.5 always becomes "1.5". Other formulas give their
    /// FormulaValue text, which can be null, and all other cells give Value.
    /// </summary>
    private static string RangeImplToString(RangeImpl rangeImpl)
    {
        string test;

        if (rangeImpl.HasFormula)
        {
            if (rangeImpl.HasFormulaNumberValue)
            {
                test = rangeImpl.FormulaNumberValue.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                test = rangeImpl.FormulaValue?.ToString();
            }
        }
        else if (rangeImpl.HasNumber)
        {
            test = rangeImpl.Number.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            test = rangeImpl.Value;
        }

        return test;
    }

    #endregion

    #region helper

    /// <summary>
    /// True when every cell is null, empty or whitespace. A single cell can be passed and is then
    /// tested by itself.
    /// </summary>
    private static bool IsColumnEmpty(IRange column)
    {
        return !column.Any(cell => !string.IsNullOrWhiteSpace(cell.Value));
    }

    private static bool IsRowEmpty(IRange row)
    {
        return !row.Any(cell => !string.IsNullOrWhiteSpace(cell.Value));
    }

    /// <summary>
    /// Names are checked in order against those already accepted. For ["", "A", " "]: "" becomes
    /// "_", "A" stays, and " " finds "_" taken and becomes "_1".
    /// </summary>
    private static List<string> ValidateColumnNames(List<string> columns)
    {
        var validated = new List<string>();

        foreach (var column in columns)
        {
            string name = ReplaceUnbalancedParentheses(column);

            if (string.IsNullOrWhiteSpace(name))
            {
                name = "_";
                var suffix = 1;
                while (validated.Contains(name))
                {
                    name = "_" + suffix++;
                }
            }

            validated.Add(name);
        }

        return validated;
    }

    /// <summary>
    /// Only the counts are compared: "a(b" becomes "a_b", "(a)(b" becomes "_a__b", and ")a(" is
    /// left as it is because its counts match.
    /// </summary>
    private static string ReplaceUnbalancedParentheses(string input)
    {
        // Falls die Anzahl der öffnenden und schließenden Klammern nicht übereinstimmt,
        // alle Klammern durch Unterstriche ersetzen

        if (input.Count(c => c == '(') != input.Count(c => c == ')'))
        {
            input = input.Replace("(", "_").Replace(")", "_");
        }

        return input;
    }

    /// <summary>
    /// The field initializer saves the current culture before the constructor body replaces it, and
    /// Dispose puts it back. Only CurrentCulture changes; CurrentUICulture is left alone.
    /// </summary>
    private sealed class CultureScope : IDisposable
    {
        private readonly CultureInfo _previous = Thread.CurrentThread.CurrentCulture;

        public CultureScope(CultureInfo culture) => Thread.CurrentThread.CurrentCulture = culture;

        public void Dispose() => Thread.CurrentThread.CurrentCulture = _previous;
    }

    #endregion //helper
}
