using System;
using System.Linq;
using ERPConnect;
using Wellano.Extractors.Table;
using Wellano.Json;
using Wellano.Logging;
using Wellano.Ogc;
using Xunit;

namespace ERPConnect.Tests
{
    /// <summary>
    /// Saving and loading: extraction definitions as JSON, geometries as (extended) well-known binary and
    /// text, function metadata as XML, log entries as text lines.
    /// </summary>
    public class SerializerTests
    {
        [Fact]
        public void ExtractionDefinitionsSurviveJson()
        {
            var table = new Table("MARA") { Fields = new Wellano.Common.NamedList<TableField>() };
            table.Fields.Add(new TableField(table, "MATNR", "Material", AbapType.CharacterString, 18, 0, true, 18) { IsSelected = true });
            table.Fields.Add(new TableField(table, "BRGEW", "Gross weight", AbapType.PackedNumber, 13, 3, false, 17));
            var definition = new TableExtractionDefinition(table) { WhereClause = "MTART = 'FERT'", RowLimit = 500 };

            var json = JsonWriter.ToJson(definition);
            var loaded = JsonReader.FromJson<TableExtractionDefinition>(json);

            Assert.Equal("MTART = 'FERT'", loaded.WhereClause);
            Assert.Equal(500, loaded.RowLimit);
            var fields = loaded.GetSingleTable().Fields;
            Assert.Equal(new[] { "MATNR", "BRGEW" }, fields.Select(f => f.Name));
            Assert.Equal(AbapType.PackedNumber, fields[1].AbapType);
            Assert.Equal(3, fields[1].DecimalCount);
            Assert.True(fields[0].IsSelected);
            Assert.False(fields[1].IsSelected);
        }

        [Fact]
        public void ExtractionDefinitionKeepsOffsetAndOrderThroughJson()
        {
            var table = new Table("MARA") { Fields = new Wellano.Common.NamedList<TableField>() };
            var definition = new TableExtractionDefinition(table) { RowOffset = 100, OrderByClause = "MATNR" };

            var loaded = JsonReader.FromJson<TableExtractionDefinition>(JsonWriter.ToJson(definition));

            Assert.Equal(100, loaded.RowOffset);
            Assert.Equal("MATNR", loaded.OrderByClause);
        }

        [Fact]
        public void SelfJoinSurvivesJson()
        {
            var table = new Table("T001") { Fields = new Wellano.Common.NamedList<TableField>() };
            var field = new TableField(table, "BUKRS", "Company code", AbapType.CharacterString, 4, 0, true, 4) { IsSelected = true };
            table.Fields.Add(field);
            var definition = new TableExtractionDefinition(table);
            var join = new Join(definition, table, table, JoinOperator.Inner);
            join.FieldMappings.Add(new JoinFieldMapping(join, field, field));
            definition.Joins = new System.Collections.Generic.List<Join> { join };

            var loaded = JsonReader.FromJson<TableExtractionDefinition>(JsonWriter.ToJson(definition));

            var loadedJoin = Assert.Single(loaded.Joins);
            Assert.Same(loaded.Tables["T001"], loadedJoin.RightTable);
            Assert.Same(loaded.Tables["T001"].Fields["BUKRS"], Assert.Single(loadedJoin.FieldMappings).RightField);
        }

        [Fact]
        public void TableWithoutFieldsCanBeCopied()
        {
            var copy = (Table)new Table("MARA").ObjectCopyDeep();

            Assert.Equal("MARA", copy.Name);
            Assert.Null(copy.Fields);
        }

        [Fact]
        public void EmptyJsonArrayReadsAsEmptyList()
        {
            Assert.Empty(JsonReader.FromJsonArray<Table>("[]"));
        }

        [Fact]
        public void MalformedJsonIsRejected()
        {
            Assert.Throws<JsonException>(() => JsonReader.FromJson<TableExtractionDefinition>("{\"rowLimit\": tru}"));
        }

        /// <summary>A little-endian LINESTRING Z with SRID 4326 and two points.</summary>
        private static byte[] LineStringZ()
        {
            var bytes = new System.Collections.Generic.List<byte> { 1 };
            bytes.AddRange(BitConverter.GetBytes(0x20000000u + 1000u + 2u));
            bytes.AddRange(BitConverter.GetBytes(4326u));
            bytes.AddRange(BitConverter.GetBytes(2u));
            foreach (var d in new[] { 1.5, 2.0, 3.0, -4.0, 5.0, 6.25 })
            {
                bytes.AddRange(BitConverter.GetBytes(d));
            }

            return bytes.ToArray();
        }

        [Fact]
        public void GeometriesRoundTripThroughWellKnownBinary()
        {
            var ewkb = LineStringZ();

            var geometry = Geometry.FromBinary(ewkb);

            Assert.IsType<LineString<Xyz>>(geometry);
            Assert.Equal(Srid.Wgs84, geometry.Srid);
            Assert.Equal("LINESTRING (1.5 2 3, -4 5 6.25)", geometry.ToString());
            Assert.Equal(ewkb, geometry.ToBinary(WkbByteOrder.Ndr));

            var bigEndian = geometry.WithoutSrid().ToBinary(WkbByteOrder.Xdr);
            Assert.Equal(0, bigEndian[0]);
            Assert.Equal("LINESTRING (1.5 2 3, -4 5 6.25)", Geometry.FromBinary(bigEndian).ToString());
            Assert.Null(Geometry.FromBinary(bigEndian).Srid);
        }

        [Fact]
        public void PointsAndEmptyListsWriteWellKnownText()
        {
            var point = new byte[] { 1, 1, 0, 0, 0 }.Concat(BitConverter.GetBytes(7.0)).Concat(BitConverter.GetBytes(8.0)).ToArray();
            var empty = new byte[] { 1, 5, 0, 0, 0, 0, 0, 0, 0 };

            Assert.Equal("POINT (7 8)", Geometry.FromBinary(point).ToString());
            Assert.Equal("MULTILINESTRING EMPTY", Geometry.FromBinary(empty).ToString());
        }

        [Fact]
        public void CorruptWellKnownBinaryIsRejected()
        {
            var badOrder = LineStringZ();
            badOrder[0] = 2;
            var badCount = LineStringZ();
            badCount[9] = 0xFF;

            Assert.Throws<WkbByteOrderNotSupportedException>(() => Geometry.FromBinary(badOrder));
            Assert.Throws<IndexOutOfRangeException>(() => Geometry.FromBinary(badCount));
            Assert.Throws<NotSupportedException>(() => Geometry.FromBinary(new byte[] { 1, 7, 0, 0, 0, 0, 0, 0, 0 }));
        }

        [Fact]
        public void FunctionMetadataSurvivesXml()
        {
            var function = new RFCFunction("Z_TEST");
            function.Exports.Add("IV_NAME", RFCTYPE.CHAR, 10).ParamValue = "A/B <&>";
            function.Exports.Add("IV_AMOUNT", RFCTYPE.BCD, 7, 2).ParamValue = 12.34m;
            var table = function.Tables.Add("ET_ITEMS", new RFCTableColumnCollection { { "/BIC/ID", 4, 0, RFCTYPE.INT }, { "TEXT", 20, 0, RFCTYPE.CHAR } });
            var row = table.AddRow();
            row["/BIC/ID"] = 7;
            row["TEXT"] = "seven";

            var copy = new RFCFunction("OTHER");
            copy.LoadFromXMLString(function.SaveToXML());

            Assert.Equal("Z_TEST", copy.Name);
            Assert.Equal("A/B <&>", copy.Exports["IV_NAME"].ParamValue);
            Assert.Equal(12.34m, copy.Exports["IV_AMOUNT"].ParamValue);
            Assert.Equal(1, copy.Tables["ET_ITEMS"].RowCount);
            Assert.Equal(7, copy.Tables["ET_ITEMS"][0, "/BIC/ID"]);
            Assert.Equal("seven", copy.Tables["ET_ITEMS"][0, "TEXT"]);
        }

        [Fact]
        public void LogEntriesParseBackFromTheirText()
        {
            var startedAt = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var entry = LogEntry.New(startedAt, startedAt.AddSeconds(75.5), LogLevel.Warning, "Extractor", "Package 2: limit reached");

            var text = entry.ToString().ToCharArray();
            var parsed = LogEntry.Parse(new ArraySegment<char>(text), startedAt);

            Assert.Equal(LogLevel.Warning, parsed.Level);
            Assert.Equal(TimeSpan.FromSeconds(75.5), parsed.Elapsed);
            Assert.Equal("Extractor", parsed.Source);
            Assert.Equal("Package 2: limit reached", parsed.Message);
            Assert.Throws<ArgumentException>(() => LogEntry.Parse(new ArraySegment<char>("PT00H00M01.000S X src: m".ToCharArray()), startedAt));
        }
    }
}
