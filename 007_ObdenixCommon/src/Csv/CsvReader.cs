/*
 * Parses delimited text from a stream into reusable string lists, handling quoted fields with
 * doubled quotes and embedded line breaks. ReadRow takes the next line, or applies the empty-line
 * rule, then alternates ReadQuotedColumn and ReadUnquotedColumn, which share _currLine and
 * _currPos as a cursor. A quoted field may pull further lines from the reader, so a row can span
 * several lines. Dispose closes the StreamReader and with it the stream.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Common.Csv
{
    public class CsvReader : CsvFile, IDisposable
    {
        private readonly EmptyLineBehavior _emptyLineBehavior;
        private readonly StreamReader _reader;
        private string _currLine;
        private int _currPos;
        private bool _disposed;

        public CsvReader(Stream stream, char delimiter, EmptyLineBehavior emptyLineBehavior = EmptyLineBehavior.NoColumns)
        {
            _reader = new StreamReader(stream);
            _emptyLineBehavior = emptyLineBehavior;
            // Stores the delimiter in the inherited SpecialChars at index 0; Delimiter and Quote
            // used below are inherited members.
            SpecialChars[0] = delimiter;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns false at end of input; otherwise fills columns by overwriting existing entries,
        /// appending new ones and trimming leftovers, so one list can be reused across rows.
        /// </summary>
        public bool ReadRow(List<string> columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            while (true)
            {
                _currLine = _reader.ReadLine();
                _currPos = 0;

                if (_currLine == null)
                {
                    // EOF
                    return false;
                }

                if (_currLine.Length != 0)
                {
                    break;
                }

                switch (_emptyLineBehavior)
                {
                    case EmptyLineBehavior.NoColumns: // Return empty array
                        columns.Clear();
                        return true;

                    case EmptyLineBehavior.Ignore: // Skip the line
                        continue;

                    case EmptyLineBehavior.EndOfFile: // Treat as EOF
                        return false;
                }

                // An empty-line value not handled above falls through, and the empty line parses
                // as a single empty column.
                break;
            }

            var col = 0;

            while (true)
            {
                string column;
                if (_currPos < _currLine.Length && _currLine[_currPos] == Quote)
                {
                    column = ReadQuotedColumn();
                }
                else
                {
                    column = ReadUnquotedColumn();
                }

                    // Add column to list
                    if (col < columns.Count)
                    {
                        columns[col] = column;
                    }
                    else
                    {
                        columns.Add(column);
                    }

                    col++;
                // _currLine is null when a quoted field ran to end of input; otherwise reaching
                // the line end ends the row. Example: a,"b""c", yields a, b"c and a final empty
                // column.
                if (_currLine == null || _currPos == _currLine.Length)
                {
                    break;
                }

                // _currPos sits on the delimiter here.
                _currPos++; // Skip comma
            }

            if (col < columns.Count)
            {
                columns.RemoveRange(col, columns.Count - col);
            }

            return true;
        }

        /// <summary>
        /// Starts on the opening quote; a doubled quote yields one quote, a single quote closes the
        /// field, and text after the closing quote up to the delimiter is appended as is.
        /// </summary>
        private string ReadQuotedColumn()
        {
            _currPos++; // Skip quote
            var sb = new StringBuilder();

            while (true)
            {
                // At a line end the field continues on the next line, joined with
                // Environment.NewLine; end of input returns the text read so far.
                while (_currPos == _currLine.Length)
                {
                    _currLine = _reader.ReadLine();
                    _currPos = 0;

                    if (_currLine == null)
                    {
                        return sb.ToString();
                    }

                    sb.Append(Environment.NewLine);
                }

                if (_currLine[_currPos] == Quote)
                {
                    var nextQuoteIndex = _currPos + 1;
                    if (nextQuoteIndex >= _currLine.Length || _currLine[nextQuoteIndex] != Quote)
                    {
                        break;
                    }

                    _currPos++; // Copy quote
                }

                sb.Append(_currLine[_currPos++]);
            }

            if (_currPos < _currLine.Length)
            {
                _currPos++; // Skip ending quote
                sb.Append(ReadUnquotedColumn());
            }

            return sb.ToString();
        }

        private string ReadUnquotedColumn()
        {
            var oldPos = _currPos;
            // Scans to the next delimiter or the line end, leaving _currPos on the delimiter;
            // adjacent delimiters give an empty string.
            _currPos = _currLine.IndexOf(Delimiter, _currPos);

            if (_currPos == -1)
            {
                _currPos = _currLine.Length;
            }

            if (_currPos > oldPos)
            {
                return _currLine.Substring(oldPos, _currPos - oldPos);
            }

            return string.Empty;
        }

        public async Task<DataTable> ToDataTableAsync(CancellationToken cancellationToken)
        {
            var dataTable = new DataTable("RESULT");

            return dataTable;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls close the reader only once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _reader.Dispose();
            }

            _disposed = true;
        }
    }
}
