// Stand-in for Syncfusion XlsIO (paid licence, not used here): the workbook reader the code calls.
// Workbooks.Open reads an .xlsx package (sheets, shared and inline strings, numbers, formulas with
// their cached values) or, when the stream is no zip package, a comma-separated text file as one
// sheet. Charts are not read: every sheet reports an empty chart list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void Close();
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet this[string name] { get; }
    }

    public interface IChart
    {
        string Name { get; }
    }

    public interface IChartShapes : IEnumerable<IChart>
    {
        int Count { get; }
        IChart this[int index] { get; }
    }

    public interface ITabSheet
    {
        string Name { get; }
    }

    public interface IWorksheet : ITabSheet
    {
        new string Name { get; }
        IRange[] Rows { get; }
        IRange[] Columns { get; }
        IRange UsedRange { get; }
        IRange this[string name] { get; }
        IChartShapes Charts { get; }
    }

    public interface IRange : IEnumerable<IRange>
    {
        IRange[] Rows { get; }
        IRange[] Columns { get; }
        IRange[] Cells { get; }
        string Value { get; }
        string AddressLocal { get; }
        int Row { get; }
        int Column { get; }
        IRange this[string name] { get; }
    }

    public sealed class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        public void Dispose() { }

        private sealed class Application : IApplication, IWorkbooks
        {
            public IWorkbooks Workbooks => this;

            public IWorkbook Open(Stream stream)
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                bool isZip = buffer.Length > 4 && buffer.GetBuffer()[0] == (byte)'P' && buffer.GetBuffer()[1] == (byte)'K';
                return isZip ? WorkbookImpl.ReadXlsx(buffer) : WorkbookImpl.ReadCsv(buffer);
            }
        }
    }
}

namespace Syncfusion.XlsIO.Implementation
{
    internal sealed class CellData
    {
        public string Text;
        public double? Number;
        public string Formula;
    }

    public sealed class WorkbookImpl : IWorkbook, IWorksheets
    {
        private readonly List<WorksheetImpl> _sheets = new List<WorksheetImpl>();

        public IWorksheets Worksheets => this;
        public int Count => _sheets.Count;
        public IWorksheet this[int index] => _sheets[index];
        public IWorksheet this[string name] => _sheets.FirstOrDefault(s => s.Name == name);

        public void Close() { }

        public IEnumerator<IWorksheet> GetEnumerator() => _sheets.Cast<IWorksheet>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static WorkbookImpl ReadCsv(Stream stream)
        {
            var book = new WorkbookImpl();
            var sheet = new WorksheetImpl("Sheet1");
            using var reader = new StreamReader(stream, Encoding.UTF8);
            int row = 1;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var fields = SplitCsvLine(line);
                for (int col = 0; col < fields.Count; col++)
                {
                    sheet.SetText(row, col + 1, fields[col]);
                }
                row++;
            }
            book._sheets.Add(sheet);
            return book;
        }

        private static List<string> SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else current.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            fields.Add(current.ToString());
            return fields;
        }

        internal static WorkbookImpl ReadXlsx(Stream stream)
        {
            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            XNamespace rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            XNamespace pkg = "http://schemas.openxmlformats.org/package/2006/relationships";
            var book = new WorkbookImpl();
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read);

            XDocument Load(string path)
            {
                var entry = zip.GetEntry(path);
                if (entry == null) return null;
                using var s = entry.Open();
                return XDocument.Load(s);
            }

            var shared = Load("xl/sharedStrings.xml")?.Root.Elements(main + "si")
                .Select(si => string.Concat(si.Descendants(main + "t").Select(t => t.Value))).ToList() ?? new List<string>();
            var targets = Load("xl/_rels/workbook.xml.rels")?.Root.Elements(pkg + "Relationship")
                .ToDictionary(r => (string)r.Attribute("Id"), r => (string)r.Attribute("Target")) ?? new Dictionary<string, string>();
            var workbook = Load("xl/workbook.xml") ?? throw new InvalidDataException("The package has no xl/workbook.xml.");

            foreach (var sheetElement in workbook.Root.Element(main + "sheets").Elements(main + "sheet"))
            {
                var sheet = new WorksheetImpl((string)sheetElement.Attribute("name"));
                string target = targets[(string)sheetElement.Attribute(rel + "id")].TrimStart('/');
                var doc = Load(target.StartsWith("xl/", StringComparison.Ordinal) ? target : "xl/" + target);
                foreach (var c in doc?.Descendants(main + "c") ?? Enumerable.Empty<XElement>())
                {
                    var (row, col) = AddressHelper.Parse((string)c.Attribute("r"));
                    string type = (string)c.Attribute("t");
                    string v = c.Element(main + "v")?.Value;
                    var cell = new CellData { Formula = c.Element(main + "f")?.Value };
                    if (type == "s" && v != null) cell.Text = shared[int.Parse(v, CultureInfo.InvariantCulture)];
                    else if (type == "inlineStr") cell.Text = string.Concat(c.Descendants(main + "t").Select(t => t.Value));
                    else if (type == "b") cell.Text = v == "1" ? "TRUE" : "FALSE";
                    else if (type == "str" || type == "e") cell.Text = v;
                    else if (v != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    {
                        cell.Number = number;
                        cell.Text = number.ToString(CultureInfo.InvariantCulture);
                    }
                    if (cell.Text != null || cell.Formula != null) sheet.Cells[(row, col)] = cell;
                }
                book._sheets.Add(sheet);
            }
            return book;
        }
    }

    internal static class AddressHelper
    {
        public static (int Row, int Column) Parse(string address)
        {
            int col = 0, i = 0;
            address = address.Replace("$", string.Empty);
            for (; i < address.Length && char.IsLetter(address[i]); i++)
            {
                col = col * 26 + (char.ToUpperInvariant(address[i]) - 'A' + 1);
            }
            return (int.Parse(address.Substring(i), CultureInfo.InvariantCulture), col);
        }

        public static string ColumnName(int column)
        {
            var name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }
    }

    public sealed class WorksheetImpl : IWorksheet
    {
        internal readonly Dictionary<(int Row, int Column), CellData> Cells = new Dictionary<(int, int), CellData>();

        internal WorksheetImpl(string name) => Name = name;

        public string Name { get; }

        internal void SetText(int row, int column, string text)
        {
            var cell = new CellData { Text = text };
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) cell.Number = number;
            Cells[(row, column)] = cell;
        }

        public IRange UsedRange => Cells.Count == 0
            ? new RangeImpl(this, 1, 1, 0, 0)
            : new RangeImpl(this, Cells.Keys.Min(k => k.Row), Cells.Keys.Min(k => k.Column), Cells.Keys.Max(k => k.Row), Cells.Keys.Max(k => k.Column));

        public IRange[] Rows => UsedRange.Rows;

        public IRange[] Columns => UsedRange.Columns;

        public IRange this[string name] => RangeImpl.FromAddress(this, name);

        public IChartShapes Charts { get; } = new ChartShapes();

        private sealed class ChartShapes : IChartShapes
        {
            public int Count => 0;
            public IChart this[int index] => throw new ArgumentOutOfRangeException(nameof(index));
            public IEnumerator<IChart> GetEnumerator() => Enumerable.Empty<IChart>().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public sealed class RangeImpl : IRange
    {
        private readonly WorksheetImpl _sheet;

        internal RangeImpl(WorksheetImpl sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        internal static RangeImpl FromAddress(WorksheetImpl sheet, string address)
        {
            var parts = address.Split(':');
            var first = AddressHelper.Parse(parts[0]);
            var last = parts.Length > 1 ? AddressHelper.Parse(parts[1]) : first;
            return new RangeImpl(sheet, first.Row, first.Column, last.Row, last.Column);
        }

        public int Row { get; }
        public int Column { get; }
        public int LastRow { get; }
        public int LastColumn { get; }

        private CellData Cell => _sheet.Cells.TryGetValue((Row, Column), out var cell) ? cell : null;

        public IRange[] Rows => Enumerable.Range(Row, Math.Max(0, LastRow - Row + 1))
            .Select(r => (IRange)new RangeImpl(_sheet, r, Column, r, LastColumn)).ToArray();

        public IRange[] Columns => Enumerable.Range(Column, Math.Max(0, LastColumn - Column + 1))
            .Select(c => (IRange)new RangeImpl(_sheet, Row, c, LastRow, c)).ToArray();

        public IRange[] Cells => Rows.SelectMany(r => Enumerable.Range(Column, Math.Max(0, LastColumn - Column + 1))
            .Select(c => (IRange)new RangeImpl(_sheet, r.Row, c, r.Row, c))).ToArray();

        /// <summary>The text of the range's first cell; a formula cell gives its formula.</summary>
        public string Value => Cell?.Formula != null ? "=" + Cell.Formula : Cell?.Text ?? string.Empty;

        public string AddressLocal => LastRow < Row ? string.Empty
            : $"{AddressHelper.ColumnName(Column)}{Row}:{AddressHelper.ColumnName(LastColumn)}{LastRow}";

        public IRange this[string name] => FromAddress(_sheet, name);

        public bool HasFormula => Cell?.Formula != null;
        public bool HasFormulaNumberValue => HasFormula && Cell.Number.HasValue;
        public double FormulaNumberValue => Cell?.Number ?? double.NaN;
        public string FormulaValue => HasFormula ? Cell.Text : null;
        public bool HasNumber => !HasFormula && Cell?.Number != null;
        public double Number => Cell?.Number ?? double.NaN;

        public IEnumerator<IRange> GetEnumerator() => ((IEnumerable<IRange>)Cells).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
