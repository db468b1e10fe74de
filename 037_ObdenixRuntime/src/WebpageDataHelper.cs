/*
 * Extracts tables from HTML strings with HtmlAgilityPack, in two independent ways that share no
 * state. GetDataTableFromHtmlString takes the nth table found by XPath, builds string columns from
 * its first row and widens them for colspan. GetTableFromHtmlString returns column names and rows
 * as lists, preferring thead and tbody children. It reads cell text through ValidateString, which
 * keeps only children whose own and ancestor inline styles are not display:none or
 * visibility:hidden. GetNumberOfTablesFromHtmlString counts tables in the same document order that
 * GetTableFromString indexes, so valid numbers run from 0 to count minus 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace Obdenix.Runtime
{
    public static class WebpageDataHelper
    {
        public static int GetNumberOfTablesFromHtmlString(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Descendants includes nested tables, so a table inside a table cell counts
            // separately.
            return CountItems(doc.DocumentNode.Descendants("table"), "table");
        }

        public static DataTable GetDataTableFromHtmlString(string html, int tableNumber, bool takeFirstAsHeader, int maxItems)
        {
            var doc = new HtmlDocument();
            var result = new DataTable();
            result.Columns.Clear();
            result.Rows.Clear();

            doc.LoadHtml(html);
            // "//table" matches every table in document order, nested ones included. SelectNodes
            // returns null rather than an empty collection when nothing matches, hence the null
            // test below.
            var tables = doc.DocumentNode.SelectNodes("//table");

            if (tables == null || tables.Count == 0)
            {
                throw new IndexOutOfRangeException("No tables found on current HTML page.");
            }

            // tableNumber is zero-based over the same document-order list.
            var table = tables[tableNumber];
            if (table == null)
            {
                throw new IndexOutOfRangeException("Table number not found in HTML");
            }

            // ".//tr" also collects rows inside thead, tbody, tfoot and any nested table.
            var rows = table.SelectNodes(".//tr");
            if (rows == null)
            {
                throw new IndexOutOfRangeException("No data rows found in current table.");
            }

            // Columns come only from the first row. The XPath union means td cells at any depth
            // plus th cells that are direct children of that row.
            foreach (var cell in rows[0].SelectNodes(".//td|th"))
            {
                // Without a header, names follow the current column count, e.g. three cells give
                // Column0, Column1, Column2.
                var columnName = takeFirstAsHeader ? NormalizeCellText(cell.InnerText) : $"Column{result.Columns.Count}";
                var baseColumnName = columnName;
                var suffix = 1;
                // Repeated header text gets a suffix: a second "Name" becomes "Name_1" and a third
                // becomes "Name_2", because the loop retries from suffix 1 upward.
                while (result.Columns.Contains(columnName))
                {
                    columnName = $"{baseColumnName}_{suffix}";
                    suffix++;
                }

                result.Columns.Add(new DataColumn(columnName, typeof(string)));
                // A colspan of n adds n minus 1 unnamed columns after the header. For example, "A"
                // with colspan 3 first in the row yields A, Column1 and Column2.
                var colSpanAttr = cell.Attributes["colspan"];
                if (colSpanAttr != null)
                {
                    var colSpan = int.Parse(colSpanAttr.Value);
                    for (var i = 0; i < colSpan - 1; i++)
                    {
                        result.Columns.Add(new DataColumn($"Column{result.Columns.Count}", typeof(string)));
                    }
                }
            }

            // A maxItems of zero or less, or larger than the row count, takes every row. The
            // header row is counted when takeFirstAsHeader is set, so maxItems 10 leaves at most 9
            // data rows.
            foreach (var row in rows.Take(maxItems > 0 && maxItems <= rows.Count ? maxItems : rows.Count))
            {
                var data = result.NewRow();
                // Only direct td or th children count here. A row without them adds nothing to the
                // result.
                var cells = row.SelectNodes("td|th");
                if (cells != null)
                {
                    // i is the target column index. Skipping by colspan keeps later cells aligned
                    // with the widened header, e.g. A with colspan 2 followed by B fills columns 0
                    // and 2.
                    var i = 0;
                    foreach (var cell in cells)
                    {
                        data[i] = NormalizeCellText(cell.InnerText);
                        var colSpanAttr = cell.Attributes["colspan"];
                        if (colSpanAttr != null)
                        {
                            i += int.Parse(colSpanAttr.Value) - 1;
                        }
                        i++;
                    }
                    // Any exception from Rows.Add drops that row silently and processing
                    // continues.
                    try
                    {
                        result.Rows.Add(data);
                    }
                    catch (Exception)
                    {
                        // Fehler bei Duplikaten in der Header Row oder ähnlichem.
                    }
                }
            }

            // The header row was loaded as ordinary data at index 0, so it is removed here to
            // leave only data rows.
            if (takeFirstAsHeader)
            {
                result.Rows.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Names come from thead when present, otherwise from the table itself, which
        /// GetColumnNames in turn narrows to tbody. Data comes from tbody or from the table's
        /// direct rows. The first data row is skipped as a header only when there is no thead,
        /// because with a thead the names are already taken from it.
        /// </summary>
        public static void GetTableFromHtmlString(string html, int tableNumber, bool takeFirstAsHeader, int maxItems, out List<string> columns, out List<List<string>> data)
        {
            var table = GetTableFromString(html, tableNumber);
            var tableHead = GetNodesFromTHead(table);
            var tableBody = GetNodesFromTBody(table);

            if (tableHead == null)
            {
                columns = GetColumnNames(table, takeFirstAsHeader);
            }
            else
            {
                columns = GetColumnNames(tableHead, takeFirstAsHeader);
            }

            if (tableBody == null)
            {
                data = GetTableData(table, takeFirstAsHeader && tableHead == null, maxItems);
            }
            else
            {
                data = GetTableData(tableBody, takeFirstAsHeader && tableHead == null, maxItems);
            }

            // With no data rows, columns stays as computed and data stays empty, so no padding or
            // extra names are applied.
            if (data.Count == 0)
            {
                return;
            }

            data = FillDataWithEmptyCells(data);

            // Falls wir irgendwie auf mehr Spalten stoßen als wir haben
            var columnNameCountUp = 0;
            // After padding, every row has the width of the widest one. Missing names are appended
            // from Column0 upward, e.g. 2 names and 4-cell rows add Column0 and Column1.
            while (data.First().Count > columns.Count)
            {
                columns.Add($"Column{columnNameCountUp}");
                columnNameCountUp++;
            }
        }

        private static List<List<string>> FillDataWithEmptyCells(List<List<string>> data)
        {
            // Rows are padded in place to the widest row, e.g. widths 3 and 5 give the shorter row
            // two empty strings.
            var biggestRow = data.OrderByDescending(l => l.Count).First().Count;
            foreach (var row in data.Where(l => l.Count < biggestRow).ToList())
            {
                while (row.Count < biggestRow)
                {
                    row.Add(string.Empty);
                }
            }

            return data;
        }

        private static List<List<string>> GetTableData(HtmlNode table, bool takeFirstAsHeader, int maxItems)
        {
            // Only direct tr children that hold at least one direct td qualify. Rows made only of
            // th cells are never treated as data.
            var tableRows = table.ChildNodes.Where(x => x.Name == "tr").Where(r => r.ChildNodes.Any(x => x.Name == "td"));
            var result = new List<List<string>>();
            var counter = 0;

            foreach (var node in tableRows)
            {
                // Skips the first qualifying row when it serves as the header. The skipped row
                // does not count toward maxItems.
                if (node.Equals(tableRows.First()) && takeFirstAsHeader)
                {
                    continue;
                }

                var elements = node.ChildNodes.Where(x => x.Name == "td");
                var list = new List<string>();

                var emptyRow = true;

                foreach (var element in elements)
                {
                    var content = ValidateString(element, false);
                    list.Add(content);
                    if (!string.IsNullOrEmpty(content))
                    {
                        emptyRow = false;
                    }
                }

                // Rows whose td cells all reduce to empty text are dropped.
                if (list.Count > 0 && !emptyRow)
                {
                    result.Add(list);
                }

                // The counter includes dropped empty rows, so maxItems limits how many rows are
                // examined rather than how many are returned.
                counter++;
                if (maxItems > 0 && counter >= maxItems)
                {
                    break;
                }
            }

            return result;
        }

        private static List<string> GetColumnNames(HtmlNode table, bool firstRowAsHeader)
        {
            var result = new List<string>();
            // Spaltennamen entweder von <thead> oder von der ersten Reihe:

            HtmlNode tableNode = null;
            // When given a thead node, it has no thead or tbody child of its own, so the node
            // itself is searched.
            if (GetNodesFromTHead(table) != null)
            {
                tableNode = GetNodesFromTHead(table);
            }
            else if (GetNodesFromTBody(table) != null)
            {
                tableNode = GetNodesFromTBody(table);
            }
            else
            {
                tableNode = table;
            }

            // Three strategies are tried in order: td texts of the first td row when
            // firstRowAsHeader is set, th texts of the row with most th cells, then generic
            // ColumnN names. If none applies, the method returns null.
            if (tableNode.ChildNodes.Any(r => r.Name == "tr"))
            {
                if (firstRowAsHeader == true)
                {
                    if (tableNode.ChildNodes.Any(r => r.Name == "tr" && r.ChildNodes.Any(x => x.Name == "td")))
                    {
                        foreach (var column in tableNode.ChildNodes.First(r => r.Name == "tr" && r.ChildNodes.Any(x => x.Name == "td")).ChildNodes.Where(r => r.Name == "td"))
                        {
                            // Empty or duplicate names go through CountColumnNameUp, so two blank
                            // cells become "_1" and "_2".
                            var nodeText = ValidateString(column, true);
                            if (!result.Contains(nodeText) && !string.IsNullOrEmpty(nodeText))
                            {
                                result.Add(nodeText);
                            }
                            else
                            {
                                nodeText = CountColumnNameUp(result, nodeText);
                                result.Add(nodeText);
                            }
                        }

                        return result;
                    }
                }

                if (tableNode.ChildNodes.Any(r => r.ChildNodes.Any(y => y.Name == "th")))
                {
                    // Irgendeinen der Rows nutzen die auch Überschriften haben und das maximale an range/image bestimmt.
                    foreach (var heading in tableNode.ChildNodes.Where(r => r.ChildNodes.Any(y => y.Name == "th")).OrderByDescending(row => row.ChildNodes.Where(y => y.Name == "th").Count()).First().ChildNodes.Where(r => r.Name == "th"))
                    {
                        var nodeText = ValidateString(heading, true);
                        if (!result.Contains(nodeText) && nodeText != string.Empty)
                        {
                            result.Add(nodeText);
                        }
                        else
                        {
                            nodeText = CountColumnNameUp(result, nodeText);
                            result.Add(nodeText);
                        }
                    }

                    return result;
                }

                if (tableNode.ChildNodes.Any(r => r.ChildNodes.Any(y => y.Name == "td")))
                {
                    // Hier gibt es weder eine Überschrift noch darf auf die Reihen mit Kopfzeile geachtet werden. Spaltenname wird anhand der Anzahl der Spalten vergeben.
                    // Welche Reihe? Nimm einfach die größte von allen, weil wir wahrscheinlich nicht wissen welche Überschriften und Spansizes vorkommen
                    var row = tableNode.ChildNodes.Where(row => row.ChildNodes.Any(y => y.Name == "td")).OrderByDescending(row => row.ChildNodes.Where(y => y.Name == "td").Count()).First();
                    var columnCounter = 0;
                    // One name is produced per td cell in the row with the most td cells.
                    var biggestRow = row.ChildNodes.Where(r => r.Name == "td");
                    foreach (var column in biggestRow)
                    {
                        result.Add($"Column{columnCounter}");
                        columnCounter++;
                    }

                    return result;
                }
            }

            return null;
        }

        private static string CountColumnNameUp(List<string> columns, string name)
        {
            var counter = 1;
            // Only suffixed names are checked for collisions. For example, with "Price" and
            // "Price_1" already present, "Price" becomes "Price_2".
            while (columns.Contains($"{name}_{counter}"))
            {
                counter++;
            }

            name = $"{name}_{counter}";

            return name;
        }

        private static HtmlNode GetNodesFromTHead(HtmlNode table)
        {
            if (table.ChildNodes.Any(r => r.Name == "thead"))
            {
                // Only a direct child counts. If there are several, the first is used.
                return table.ChildNodes.Where(r => r.Name == "thead").First();
            }
            else
            {
                return null;
            }
        }

        private static HtmlNode GetNodesFromTBody(HtmlNode table)
        {
            if (table.ChildNodes.Any(r => r.Name == "tbody"))
            {
                return table.ChildNodes.Where(r => r.Name == "tbody").First();
            }
            else
            {
                return null;
            }
        }

        private static HtmlNode GetTableFromString(string html, int tableNumber)
        {
            HtmlNode table = null;

            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var counter = 0;
            foreach (var item in doc.DocumentNode.Descendants("table"))
            {
                // Negative or too-large numbers never match, so table stays null and the exception
                // below is raised.
                if (counter == tableNumber)
                {
                    table = item;

                    break;
                }

                counter++;
            }

            if (table == null)
            {
                throw new IndexOutOfRangeException("Table number not found in HTML");
            }

            return table;
        }

        private static int CountItems(IEnumerable<HtmlNode> nodes, string name)
        {
            var itemCount = 0;
            foreach (var item in nodes)
            {
                // An empty or null name counts every node.
                if (string.IsNullOrEmpty(name) || name == item.Name)
                {
                    itemCount = itemCount + 1;
                }
            }

            return itemCount;
        }

        private static string ValidateString(HtmlNode node, bool isColumnName)
        {
            var result = string.Empty;
            foreach (var childNode in node.ChildNodes)
            {
                // Footnote sup elements and nested tables are excluded from the text. Visibility
                // is checked against the child and all its ancestors.
                if (IsNodeVisible(childNode) && childNode.Name != "sup" && childNode.Name != "table")
                {
                    result += childNode.InnerText;
                }
            }

            // Removes numeric character references such as &#160;. The non-greedy match stops at
            // the first semicolon.
            result = Regex.Replace(result, "&#.*?;", string.Empty); // Block HTML Text Formatation
            if (isColumnName)
            {
                // Dots and square brackets are removed from column names, e.g. "Price [EUR]."
                // becomes "Price EUR".
                result = result.Replace(".", string.Empty);
                result = result.Replace("[", string.Empty);
                result = result.Replace("]", string.Empty);
            }

            return NormalizeCellText(result);
        }

        private static string NormalizeCellText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Every run of whitespace, including tabs and newlines, becomes one space before
            // trimming, so "  a\n\t b " gives "a b".
            var normalizedWhitespace = Regex.Replace(text, "\\s+", " ");
            return normalizedWhitespace.Trim();
        }

        private static bool IsNodeVisible(HtmlNode node)
        {
            var styleAttribute = node.Attributes["style"];
            bool visible = false;
            if (styleAttribute == null || CheckStyleVisibility(styleAttribute.Value))
            {
                visible = true;
            }

            // Recurses up to the document root, whose ParentNode is null. The first hidden style
            // found on the way ends the walk with false.
            if (visible == true && node.ParentNode != null)
            {
                return IsNodeVisible(node.ParentNode);
            }

            return visible;
        }

        private static bool CheckStyleVisibility(string style)
        {
            if (string.IsNullOrWhiteSpace(style))
            {
                return true;
            }

            var styles = ParseHtmlStyleString(style);
            if (IsKeyInDictionary(styles, "display"))
            {
                var displayStyle = styles["display"];
                // Values were lowercased and stripped of spaces during parsing, so "Display: None"
                // also counts as hidden.
                if (displayStyle != null && displayStyle == "none")
                {
                    return false;
                }
            }

            if (IsKeyInDictionary(styles, "visibility"))
            {
                var visibilityStyle = styles["visibility"];
                if (visibilityStyle != null && visibilityStyle == "hidden")
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsKeyInDictionary(Dictionary<string, string> keys, string key)
        {
            // A linear scan with ordinal string equality, which gives the same answer as a key
            // lookup in this default-comparer dictionary.
            foreach (var keyInDictionary in keys.Keys)
            {
                if (keyInDictionary.Equals(key))
                {
                    return true;
                }
            }

            return false;
        }

        private static Dictionary<string, string> ParseHtmlStyleString(string style)
        {
            var result = new Dictionary<string, string>();
            // Styles sind in einem einzigen String aufgeführt. Um es auslesen zu können müssen wir Splitten.
            // Entferne Leerzeichen drum herum
            style = style.Replace(" ", string.Empty).ToLowerInvariant();

            foreach (var styleElements in style.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (styleElements.Contains(":"))
                {
                    var keyAndValue = styleElements.Split(':');
                    // Only the text between the first and second colon is kept as the value. A
                    // later duplicate key overwrites an earlier one.
                    result[keyAndValue[0]] = keyAndValue[1];
                }
            }

            return result;
        }
    }
}
