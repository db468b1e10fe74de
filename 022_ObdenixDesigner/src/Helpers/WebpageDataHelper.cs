using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using HtmlAgilityPack;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Reads HTML tables into column lists or DataTables; hidden cells are skipped and duplicate
    /// header names get a numeric suffix.
    /// </summary>
    static internal class WebpageDataHelper
    {
        public static int GetNumberOfTablesFromHtmlString(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var tables = doc.DocumentNode.Descendants("table");
            // Descendants already yields only table nodes, so the name filter in CountItems
            // matches every one; nested tables are counted too.
            return CountItems(tables, "table");
        }

        /// <summary>
        /// Process the raw string, extract the table and parse into c# data objects.
        /// </summary>
        public static DataTable GetDataTableFromHtmlString(string html, int tableNumber, bool takeFirstAsHeader, int maxItems)
        {
            var doc = new HtmlDocument();
            var result = new DataTable();
            result.Columns.Clear();
            result.Rows.Clear();
            
            doc.LoadHtml(html);
            
            var tables = doc.DocumentNode.SelectNodes("//table");
            if (tables == null || tables.Count == 0)
            {
                throw new IndexOutOfRangeException("No tables found on current HTML page.");
            }
            // An index past the end throws from the node collection itself, so the null check
            // below is reached only for a null entry.
            HtmlNode table = tables[tableNumber];
            if(table == null)
            {
                throw new IndexOutOfRangeException("Table number not found in HTML");
            }
            var rows = table.SelectNodes(".//tr");
            if(rows == null)
            {
                throw new IndexOutOfRangeException("No data rows found in current table.");
            }
            // Only the first row fixes the column count; a cell with colspan="3" adds its own
            // column plus two generated ones, so that row gives three columns.
            foreach (var cell in rows[0].SelectNodes(".//td|th"))
            {
                var columnName = takeFirstAsHeader ? NormalizeCellText(cell.InnerText) : $"Column{result.Columns.Count}";
                var baseColumnName = columnName;
                var suffix = 1;
                while (result.Columns.Contains(columnName))
                {
                    columnName = $"{baseColumnName}_{suffix}";
                    suffix++;
                }

                result.Columns.Add(new DataColumn(columnName, typeof(string)));
                var imageCell = cell.Attributes["colspan"];
                if (imageCell != null)
                {
                    // int.Parse throws on a non-numeric colspan value, and the exception
                    // propagates to the caller.
                    var colspanValue = int.Parse(imageCell.Value);
                    for (int i = 0; i < colspanValue-1; i++)
                    {
                        result.Columns.Add(new DataColumn($"Column{result.Columns.Count}", typeof(string)));
                    }
                }
            }

            //extract data
            foreach (var row in rows.Take(maxItems > 0 && maxItems <= rows.Count ? maxItems : rows.Count))
            {
                DataRow dataRow = result.NewRow();
                var dataCells = row.SelectNodes("td|th");
                if(dataCells != null)
                {
                    int cellNumber = 0;
                    foreach (var cell in dataCells)
                    {
                        dataRow[cellNumber] = NormalizeCellText(cell.InnerText);
                        var colspan = cell.Attributes["colspan"];
                        if (colspan != null)
                        {
                            var colspanValue = int.Parse(colspan.Value);
                            // The index is reset from the span alone, not added to the current
                            // position: a colspan of 2 moves the next cell to index 2 wherever
                            // this cell sat.
                            cellNumber = colspanValue - 1;
                        }
                        cellNumber = cellNumber + 1;
                    }
                    // A row that breaks a constraint is dropped silently rather than failing the
                    // whole table.
                    try
                    {
                        result.Rows.Add(dataRow);
                    }
                    catch (Exception) { }
                }
            }
            if (takeFirstAsHeader)
            {
                // The header row was also read as data above, so it is removed here; this throws
                // if no row was added.
                result.Rows.RemoveAt(0);
            }
            return result;
        }

        /// <summary>
        /// A thead supplies the column names and a tbody the data; without them the table node
        /// itself is read.
        /// </summary>
        public static void GetTableFromHtmlString(string html, int tableNumber, bool takeFirstAsHeader, int maxItems, out List<string> columns, out List<List<string>> data)
        {
            var table = GetTableFromString(html, tableNumber);
            var headerNodes = GetNodesFromTHead(table);
            var bodyNodes = GetNodesFromTBody(table);
            if (headerNodes == null)
            {
                columns = GetColumnNames(table, takeFirstAsHeader);
            }
            else
            {
                columns = GetColumnNames(headerNodes, takeFirstAsHeader);
            }
            if (bodyNodes == null)
            {
                data = GetTableData(table, takeFirstAsHeader && headerNodes == null, maxItems);
            }
            else
            {
                data = GetTableData(bodyNodes, takeFirstAsHeader && headerNodes == null, maxItems);
            }
            // With no data, columns stay as found and no padding or extra columns are added.
            if (data.Count == 0)
            {
                return;
            }
            data = FillDataWithEmptyCells(data);

            var addedColumns = 0;
            // After padding every row has the same width, so the first row's width is the table
            // width, and names are added until the column count matches it.
            while(data.First().Count > columns.Count)
            {
                columns.Add($"Column{addedColumns}");
                addedColumns++;
            }
        }

        /// <summary>
        /// Add empty cells to end of each row that doesnt have the same amount of cells as the row with most cells.
        /// </summary>
        private static List<List<string>> FillDataWithEmptyCells(List<List<string>> data)
        {
            // Must not be called with an empty list; First would throw.
            var biggestRow = data.OrderByDescending(l => l.Count).First().Count;
            var incompleteRows = data.Where(l => l.Count < biggestRow);
            foreach (var incompleteRow in incompleteRows)
            {
                while (incompleteRow.Count < biggestRow)
                {
                    incompleteRow.Add(string.Empty);
                }
            }
            return data;
        }

        private static List<List<string>> GetTableData(HtmlNode table, bool takeFirstAsHeader, int maxItems)
        {
            // Only direct tr children that hold at least one td; rows of only th cells are never
            // data.
            var rows = table.ChildNodes.Where(x => x.Name == "tr").Where(r => r.ChildNodes.Any(x => x.Name == "td"));
            var result = new List<List<string>>();
            int currentItemCount = 0;
            foreach (var row in rows)
            {
                if (row.Equals(rows.First()) && takeFirstAsHeader)
                {
                    continue;
                }
                var values = row.ChildNodes.Where(x => x.Name == "td");
                var rowData = new List<string>();
                // The flag is inverted: it becomes false once any cell has text, and only such
                // rows are kept.
                bool hasContent = true;
                foreach (var value in values)
                {
                    var textValue = ValidateString(value, false);
                    rowData.Add(textValue);
                    if (!string.IsNullOrEmpty(textValue))
                    {
                        hasContent = false;
                    }
                }
                if (rowData.Count > 0 && !hasContent)
                {
                    result.Add(rowData);
                }
                // Skipped empty rows and the skipped header row count toward maxItems too.
                currentItemCount++;
                if(maxItems > 0 && currentItemCount >= maxItems)
                {
                    break;
                }
            }
            return result;
        }

        private static List<string> GetColumnNames(HtmlNode table, bool firstRowAsHeader)
        {
            var result = new List<string>();
            HtmlNode tablePart;
            // The same order as the caller: thead first, then tbody, then the table itself.
            if (GetNodesFromTHead(table) != null)
            {
                tablePart = GetNodesFromTHead(table);
            }
            else if (GetNodesFromTBody(table) != null)
            {
                tablePart = GetNodesFromTBody(table);
            }
            else
            {
                tablePart = table;
            }
            if (tablePart.ChildNodes.Any(r => r.Name == "tr"))
            {
                if (firstRowAsHeader)
                {
                    if (tablePart.ChildNodes.Any(r => r.Name == "tr" && r.ChildNodes.Any(x => x.Name == "td")))
                    {
                        // The first tr holding td cells supplies the names; empty or repeated
                        // names get a suffix.
                        foreach (var node in tablePart.ChildNodes.Where(r => r.Name == "tr" && r.ChildNodes.Any(x => x.Name == "td"))
                                     .First()
                                     .ChildNodes.Where(r => r.Name == "td"))
                        {
                            var currentNodeValue = ValidateString(node, true);
                            var containsColumn = result.Contains(currentNodeValue);
                            if (!containsColumn && !string.IsNullOrEmpty(currentNodeValue))
                            {
                                result.Add(currentNodeValue);
                                continue;
                            }

                            currentNodeValue = CountColumnNameUp(result, currentNodeValue);
                            result.Add(currentNodeValue);
                        }
                        //Data table will throw an exception if table contains to columns named exactly the same
                        return result;
                    }
                }
                // Otherwise the row with the most th cells supplies the names.
                if (tablePart.ChildNodes.Any(r => r.ChildNodes.Any(y => y.Name == "th")))
                {
                    foreach (var column in tablePart.ChildNodes.Where(row => row.ChildNodes.Any(y => y.Name == "th"))
                                    .OrderByDescending(row => row.ChildNodes.Where(y => y.Name == "th").Count())
                                    .First()
                                    .ChildNodes.Where(r => r.Name == "th"))
                    {
                        var currentColumnName = ValidateString(column, true);
                        //if the name is not in the dictionary then just add it without any changes
                        if (!result.Contains(currentColumnName) && currentColumnName != string.Empty)
                        {
                            result.Add(currentColumnName);
                            continue;
                        }
                        //else check how many columns are with same name already and count them up. That should result as a new name
                        currentColumnName = CountColumnNameUp(result, currentColumnName);
                        result.Add(currentColumnName);
                    }
                    //Data table will throw an exception if table contains to columns named exactly the same
                    return result;
                }
                // With no headers the names are Column0, Column1 and so on, one per td in the
                // widest row.
                if (tablePart.ChildNodes.Any(r => r.ChildNodes.Any(y => y.Name == "td")))
                {
                    var widestRow = tablePart.ChildNodes.Where(row => row.ChildNodes.Any(y => y.Name == "td"))
                                     .OrderByDescending(row => row.ChildNodes.Where(y => y.Name == "td").Count())
                                     .First();
                    int columnIndex = 0;
                    foreach (var column in widestRow.ChildNodes.Where(r => r.Name == "td"))
                    {
                        result.Add($"Column{columnIndex}");
                        columnIndex++;
                    }
                    return result;
                }

            }
            // Null when the part has no tr children; the caller reads Count on it, so an empty
            // part ends in an exception there.
            return null;
        }

        /// <summary>
        /// The suffix starts at 1 and rises until unused: with "Name" and "Name_1" present, a
        /// second "Name" becomes "Name_2"; an empty name becomes "_1".
        /// </summary>
        private static string CountColumnNameUp(List<string> columns, string name)
        {
            //counts same column name up to get the new name -> real data starts with a number
            int i = 1;
            while (columns.Contains($"{name}_{i}"))
            {
                i++;
            }

            name = $"{name}_{i}";
            return name;
        }

        private static HtmlNode GetNodesFromTHead(HtmlNode table)
        {
            if (table.ChildNodes.Any(r => r.Name == "thead"))
            {
                return table.ChildNodes.Where(r => r.Name == "thead").First();
            }
            return null;
        }

        private static HtmlNode GetNodesFromTBody(HtmlNode table)
        {
            if (table.ChildNodes.Any(r => r.Name == "tbody"))
            {
                return table.ChildNodes.Where(r => r.Name == "tbody").First();
            }
            return null;
        }

        /// <summary>
        /// Gets the table by the table number from the HTML.
        /// </summary>
        /// <param name="html">HTML content.</param>
        /// <param name="tableNumber">The index of the table</param>
        /// <returns></returns>
        private static HtmlNode GetTableFromString(string html, int tableNumber)
        {
            HtmlNode result = null;
            
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            int countTable = 0;
            // Counts in document order including nested tables, the same order as the count from
            // GetNumberOfTablesFromHtmlString.
            foreach (var table in doc.DocumentNode.Descendants("table"))
            {
                if (countTable == tableNumber)
                {
                    result = table;
                    break;
                }
                countTable++;
            }
            if (result == null)
            {
                // Also thrown for a negative table number.
                throw new System.IndexOutOfRangeException("Table number not found in HTML");
            }
            return result;
        }

        public static DataTable GetDataTableFromRawData(List<string> columns, List<List<string>> rawdata)
        {
            var result = new DataTable();
            result.BeginInit();
            foreach (var c in columns)
            {
                result.Columns.Add(c);
            }
            result.EndInit();

            foreach (var row in rawdata)
            {
                var dataRow = result.NewRow();
                // A row longer than the column list throws when it is indexed past the last
                // column.
                for (int i = 0; i < row.Count; i++)
                {
                    dataRow[i] = row[i];
                }
                result.Rows.Add(dataRow);
            }

            return result;
        }

        private static int CountItems(IEnumerable<HtmlNode> nodes, string name)
        {
            int count = 0;
            foreach (var node in nodes)
            {
                if (string.IsNullOrEmpty(name) || name == node.Name)
                {
                    count++;
                }
            }
            return count;
        }

        private static string ValidateString(HtmlNode node, bool isColumnName)
        {
            // remove invisible nodes, superscripts and tables contained in tds
            var result = string.Empty;
            foreach (var child in node.ChildNodes)
            {
                // Only direct children are tested for sup and table; visibility is checked through
                // all ancestors.
                if (IsNodeVisible(child) && child.Name != "sup" && child.Name != "table") {
                    result += child.InnerText;
                }
            }
            // Removes numeric character references that remain in the inner text.
            result = Regex.Replace(result, "&#.*?;", string.Empty);
            if (isColumnName)
            {
                // Dots and brackets are dropped from column names, presumably because DataTable
                // column expressions treat them as special.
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

            // Collapses any run of whitespace, line breaks included, to one space.
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        private static bool IsNodeVisible(HtmlNode node)
        {
            var styleAttribute = node.Attributes["style"];
            bool stylingResult = false;

            if (styleAttribute == null || CheckStyleVisibility(styleAttribute.Value))
            {
                stylingResult = true;
            }
            // Walks up to the document root; one hidden ancestor hides the node.
            if (stylingResult == true && node.ParentNode != null)
            {
                return IsNodeVisible(node.ParentNode);
            }
            return stylingResult;
        }

        private static bool CheckStyleVisibility(string style)
        {
            if (string.IsNullOrWhiteSpace(style))
            {
                return true;
            }
            Dictionary<string, string> keyValuePairs = ParseHtmlStyleString(style);
            //check if element is visible
            if (IsKeyInDictionary(keyValuePairs, "display"))
            {
                var displayValue = keyValuePairs["display"];
                if (displayValue != null && displayValue == "none")
                {
                    return false;
                }                
            }
            if (IsKeyInDictionary(keyValuePairs, "visibility"))
            {
                var visibilityValue = keyValuePairs["visibility"];
                if (visibilityValue != null && visibilityValue == "hidden")
                {
                    return false;
                }

            }
            return true;
        }

        private static bool IsKeyInDictionary(Dictionary<string, string> keys, string key)
        {
            foreach(var k in keys.Keys)
            {
                if (k.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }

        private static Dictionary<string, string> ParseHtmlStyleString(string style)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Removing all spaces makes "display: none" match; the value comparison is then
            // case-insensitive as well.
            style = style.Replace(" ", string.Empty).ToLowerInvariant();

            string[] items = style.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in items)
            {
                if(item.Contains(":"))
                {
                    string[] keyValue = item.Split(':');
                    // Add throws on a property repeated in one style, and a value that holds a
                    // colon is cut at the second colon.
                    result.Add(keyValue[0], keyValue[1]);
                }
            }
            return result;
        }
    }
}
