using System.Collections.Generic;
using System.IO;
using System.Text;
using Obdenix.Common.Csv;
using Xunit;

namespace Common.Tests
{
    public class CsvReaderTests
    {
        private static List<string[]> ReadAll(string text, char delimiter, EmptyLineBehavior behavior)
        {
            var rows = new List<string[]>();
            using var reader = new CsvReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), delimiter, behavior);
            var columns = new List<string>();
            while (reader.ReadRow(columns))
            {
                rows.Add(columns.ToArray());
            }

            return rows;
        }

        [Fact]
        public void ReadsQuotedFieldsAcrossLinesWithDoubledQuotesAndTrailingDelimiter()
        {
            var rows = ReadAll("name;note\n\"a;b\";\"say \"\"hi\"\"\nnext\"\nx;\n", ';', EmptyLineBehavior.NoColumns);

            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "name", "note" }, rows[0]);
            Assert.Equal(new[] { "a;b", "say \"hi\"" + System.Environment.NewLine + "next" }, rows[1]);
            Assert.Equal(new[] { "x", "" }, rows[2]);
        }

        [Fact]
        public void EmptyLinesFollowTheChosenBehavior()
        {
            const string text = "a\n\nb\n";

            Assert.Equal(new[] { new[] { "a" }, new string[0], new[] { "b" } }, ReadAll(text, ',', EmptyLineBehavior.NoColumns));
            Assert.Equal(new[] { new[] { "a" }, new[] { "b" } }, ReadAll(text, ',', EmptyLineBehavior.Ignore));
            Assert.Equal(new[] { new[] { "a" } }, ReadAll(text, ',', EmptyLineBehavior.EndOfFile));
        }
    }
}
