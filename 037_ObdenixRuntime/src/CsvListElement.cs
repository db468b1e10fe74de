using Obdenix.Common.Csv;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime;

/// <summary>
/// Element representing a CSV list from a given URI.
/// </summary>
public class CsvListElement : ResourceBasedReloadableListElement
{
    /// <summary>
    /// The column delimiter to use when reading the CSV.
    /// </summary>
    public char Delimiter { get; private set; }

    /// <summary>
    /// Gets a value indicating whether to treat the first line in CSV file as column definitions.
    /// </summary>
    public bool FirstRowContainsColumns { get; private set; }

    /// <summary>
    /// Gets a value indicating the number of rows to skip after the column definitions.
    /// </summary>
    public int RowSkipCount { get; private set; }

    protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
    {
        Stream? dataAsStream = null;

        try
        {
            dataAsStream = await DataResource.GetStreamDirectlyAsync().ConfigureAwait(false);

            if (dataAsStream is null)
            {
                Common.Logging.Log.Info("No data returned from URI (CSV).");

                return false;
            }

            // An empty reply from a URL is turned into a one-row CSV, so the list gets a
            // Response/Timestamp row instead of nothing; for example, the header plus
            // "OK,01.02.2024 13:05:00.123".
            if (dataAsStream.Length == 0 && DataResource is UrlResource)
            {
                dataAsStream.Dispose();

                var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                dataAsStream = new MemoryStream(Encoding.UTF8.GetBytes("Response,Timestamp\r\nOK," + now));
            }

            var newItems = new ObjectElementCollection();

            using (var reader = new CsvReader(dataAsStream, Delimiter, EmptyLineBehavior.Ignore))
            {
                var line = new List<string>();

                var titles = new List<string>();

                // Skipped rows come before the header row, not after it, despite the property
                // description; with RowSkipCount 2 and a header, the third row supplies the
                // titles.
                for (int i = 0; i < RowSkipCount; i++)
                {
                    reader.ReadRow(line);
                }

                // Titles are read only to consume the header row; columns are matched by position,
                // not by title.
                if (FirstRowContainsColumns && !reader.ReadRow(titles))
                {
                    Common.Logging.Log.Error("No rows to read.");
                }

                // Read all remaining rows into a row collection.
                int lineCount = 0;
                while (reader.ReadRow(line))
                {
                    // Zero or less means no limit. The counter is tested before it is incremented,
                    // so at most MaxItems rows are added; with MaxItems 3, the fourth row breaks
                    // out.
                    if (MaxItems > 0)
                    {
                        if (lineCount++ >= MaxItems)
                        {
                            break;
                        }
                    }

                    // Rows that come back with no fields are skipped; they still count toward
                    // MaxItems.
                    if (line.Count == 0)
                    {
                        continue;
                    }

                    // A row that fails to convert is logged and dropped, and the rest of the file
                    // is still read.
                    try
                    {
                        // Create a new element object.
                        var newObject = new ObjectElement();

                        foreach (var columnName in Columns.Select(c => c.ElementName))
                        {
                            // Find the column binding for the stored element.
                            ListElementColumn? column = Columns.FirstOrDefault(c => c.ElementName is not null && c.ElementName.Equals(columnName, StringComparison.Ordinal));

                            // Columns without a Name get no property. A column whose ElementName
                            // is null is also skipped, because the lookup above never matches
                            // null.
                            if (column is not null && !string.IsNullOrEmpty(column.Name))
                            {
                                // The column's position in Columns picks the CSV field, so Columns
                                // must follow the file's field order; the first occurrence wins
                                // for duplicate ElementNames.
                                var index = Columns.Select(c => c.ElementName).ToList().IndexOf(columnName);
                                if (index >= 0 && index < line.Count)
                                {
                                    string elementValue = line[index];

                                    // Create a new data element, representing the entity data.
                                    newObject.Add(column.CreateProperty(elementValue));
                                }
                                else
                                {
                                    // Rows shorter than the column list get empty values, so every
                                    // object has the same properties.
                                    newObject.Add(column.CreateProperty(string.Empty));
                                }
                            }
                        }

                        // Add the constructed element to the list.
                        newItems.Add(newObject);
                    }
                    catch (Exception e)
                    {
                        Common.Logging.Log.Error(e);
                    }
                }
            }

            // Finally, update the list of objects.
            Items = newItems;
        }
        finally
        {
            dataAsStream?.Dispose();
        }

        return true;
    }

    public static new CsvListElement? FromXml(XElement element)
    {
        return FromXml<CsvListElement>(new CsvListElement(), element, "CsvList");
    }

    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        // Read the Element specific Data
        foreach (var property in element.Elements())
        {
            if (property.Name.LocalName.Equals("Delimiter", StringComparison.Ordinal))
            {
                // Compared against the literal text "&#009", which a parsed XML value holds only
                // if it was escaped in the source; a real tab character falls through to the
                // branch below and gives the same result.
                if (property.Value == "&#009")
                {
                    Delimiter = '\t';
                }
                else
                {
                    // An empty Delimiter element falls back to a comma; only the first character
                    // of a longer value is used.
                    Delimiter = property.Value.Length > 0 ? property.Value[0] : ',';
                }
            }
            else if (property.Name.LocalName.Equals("FirstRowContainsColumns", StringComparison.Ordinal))
            {
                // An empty element means true; any other text that Convert.ToBoolean does not
                // accept throws FormatException.
                FirstRowContainsColumns = Convert.ToBoolean(string.IsNullOrWhiteSpace(property.Value) ? "True" : property.Value);
            }
            else if (property.Name.LocalName.Equals("RowSkipCount", StringComparison.Ordinal))
            {
                // Non-numeric text throws here and stops the load of the whole element.
                RowSkipCount = int.Parse(property.Value);
            }
        }
    }
}
