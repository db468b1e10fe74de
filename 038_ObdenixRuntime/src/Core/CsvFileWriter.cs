using System.IO;
using System.Text;

namespace Obdenix.Common.Csv
{
    /// <summary>
    /// Writes rows in the format <see cref="CsvReader"/> reads: values separated by the delimiter,
    /// and a value that holds the delimiter, a quote or a line break enclosed in quotes with its
    /// quotes doubled. Each row is flushed, and the stream stays open for the caller.
    /// </summary>
    public class CsvFileWriter : CsvFile, IDisposable
    {
        private readonly StreamWriter _writer;

        public CsvFileWriter(Stream stream, char delimiter = ',')
        {
            SpecialChars = new[] { delimiter, '"' };
            _writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true);
        }

        public void WriteRow(List<string> columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            for (var i = 0; i < columns.Count; i++)
            {
                if (i > 0)
                {
                    _writer.Write(Delimiter);
                }
                _writer.Write(Encode(columns[i]));
            }
            _writer.WriteLine();
            _writer.Flush();
        }

        private string Encode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.IndexOfAny(SpecialChars) < 0 && value.IndexOfAny(new[] { '\r', '\n' }) < 0)
            {
                return value;
            }

            return Quote + value.Replace(Quote.ToString(), new string(Quote, 2)) + Quote;
        }

        public void Dispose() => _writer.Dispose();
    }
}
