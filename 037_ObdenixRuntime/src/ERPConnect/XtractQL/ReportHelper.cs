using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ERPConnect.XtractQL.Helpers
{
    /// <summary>
    /// Reads the list output of an ABAP report run through the report function: the lines of its
    /// LIST_OUTPUT table become rows, split at the columns the report defines or, with automatic
    /// detection, at the '|' separators of the list's header line.
    /// </summary>
    public static class ReportHelper
    {
        public static RFCParameter GetFunctionParameter(RFCFunction function, string name) =>
            function.Exports.Contains(name) ? function.Exports[name] : throw new XQLException("The report function '{0}' has no parameter '{1}'.", function.Name, name);

        public static RFCTable GetFunctionTable(RFCFunction function, string name) =>
            function.Tables.Contains(name) ? function.Tables[name] : throw new XQLException("The report function '{0}' has no table '{1}'.", function.Name, name);

        /// <summary>Columns from the report's definitions (name, offset, length).</summary>
        public static void FillTable(Report report, RFCFunction function, out DataTable table, out DataTable tableMeta)
        {
            var columns = report.Columns.OrderBy(c => c.Position).ToList();
            Build(columns, ReadLines(report, function), out table, out tableMeta);
        }

        /// <summary>
        /// Columns from the first line that holds '|' separators (or matches the header pattern):
        /// each field between two separators is a column named after its header text.
        /// </summary>
        public static void ProcessWithAutomaticColumns(Report report, RFCFunction function, out DataTable table, out DataTable tableMeta)
        {
            var lines = ReadLines(report, function);
            int headerIndex = lines.FindIndex(l => string.IsNullOrEmpty(report.PatternToFindHeader) ? l.Contains('|') : Regex.IsMatch(l, report.PatternToFindHeader));
            var columns = new List<ReportColumn>();
            if (headerIndex >= 0)
            {
                var header = lines[headerIndex];
                int start = header.IndexOf('|');
                while (start >= 0)
                {
                    int end = header.IndexOf('|', start + 1);
                    if (end < 0) break;
                    var name = header.Substring(start + 1, end - start - 1).Trim();
                    columns.Add(new ReportColumn(columns.Count, string.IsNullOrEmpty(name) ? "Column" + columns.Count : name, start + 1, end - start - 1));
                    start = end;
                }
                lines = lines.Skip(headerIndex + 1).ToList();
            }
            else
            {
                columns.Add(new ReportColumn(0, "Line", 0, report.ReportWidth));
            }

            Build(columns, lines.Where(l => !Regex.IsMatch(l, @"^[\s\-|]*$")).ToList(), out table, out tableMeta);
        }

        /// <summary>Letters, digits and underscores only; other characters become '_'.</summary>
        public static string ConvertToValidName(string name)
        {
            var result = new StringBuilder();
            foreach (var c in (name ?? string.Empty).Trim())
            {
                result.Append(char.IsLetterOrDigit(c) ? c : '_');
            }
            return result.Length == 0 ? "_" : result.ToString();
        }

        private static List<string> ReadLines(Report report, RFCFunction function)
        {
            var output = GetFunctionTable(function, "LIST_OUTPUT");
            var lines = output.Rows.Select(r => Convert.ToString(r[0]) ?? string.Empty).ToList();
            lines = lines.Skip(report.SkipTopRows).Take(Math.Max(0, lines.Count - report.SkipTopRows - report.SkipBottomRows)).ToList();
            if (!string.IsNullOrEmpty(report.SkipRowsRegex))
            {
                lines = lines.Where(l => !Regex.IsMatch(l, report.SkipRowsRegex)).ToList();
            }

            if (report.ReportRowsPerDataRow > 1)
            {
                lines = lines.Select((l, i) => (l, i)).GroupBy(p => p.i / report.ReportRowsPerDataRow).Select(g => string.Concat(g.Select(p => p.l))).ToList();
            }
            return lines;
        }

        private static void Build(List<ReportColumn> columns, List<string> lines, out DataTable table, out DataTable tableMeta)
        {
            table = new DataTable("REPORT");
            tableMeta = new DataTable("REPORT_META");
            tableMeta.Columns.Add("Name", typeof(string));
            tableMeta.Columns.Add("Offset", typeof(int));
            tableMeta.Columns.Add("Length", typeof(int));
            foreach (var column in columns)
            {
                var name = column.Name;
                for (int n = 2; table.Columns.Contains(name); n++) name = column.Name + n;
                table.Columns.Add(name, typeof(string));
                tableMeta.Rows.Add(name, column.Offset, column.Length);
            }

            foreach (var line in lines)
            {
                var row = table.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    var c = columns[i];
                    row[i] = c.Offset >= line.Length ? string.Empty : line.Substring(c.Offset, Math.Min(c.Length, line.Length - c.Offset)).Trim();
                }
                table.Rows.Add(row);
            }
        }
    }
}
