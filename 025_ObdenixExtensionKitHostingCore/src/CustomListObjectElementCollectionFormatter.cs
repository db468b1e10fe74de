/*
 * Writes a list of row dictionaries to MessagePack as one outer array and reads that shape back.
 * The first entry of the array is a header of type-prefixed column names, and each later entry is
 * one row's value array. Serialize takes the column types from the first row, falling back to
 * later rows when a first-row value is null, and widens every numeric value to double, so only
 * string, double, bool and nil reach the wire. Deserialize checks the header, then pairs each
 * row's values with the header by position and reads each value according to its column's prefix.
 * IsNumericType decides which CLR values count as numeric, both for the header and for row values.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Globalization;
using MessagePack;
using MessagePack.Formatters;

internal class CustomListObjectElementCollectionFormatter : FormatterBase<CustomListObjectElementCollection>
{
    public override void Serialize(ref MessagePackWriter writer, CustomListObjectElementCollection value, MessagePackSerializerOptions options)
    {
        // A null or empty collection is written as nil. Deserialize turns nil into a new empty
        // collection, so a null collection reads back as empty, not null.
        if (value == null || value.Count == 0)
        {
            writer.WriteNil();
        }
        else
        {
            // array:          [Columns, Row1, Row2, Row3, ...]

            // ----------------
            // Columns:        [ColumnCount, Column1, Column2, Column3, ...]
            //
            // ColumnCount:    INT
            //
            // Column1-Column3:STRING
            //
            // 1st Prefix column: S = String, D = Double, B = Bool
            //
            // Examples:        ["SText", "DNumber", "BActive"]

            // ----------------
            // Rows:           [ColumnCount, Value1, Value2, Value3, ...]
            //
            // ColumnCount:     INT
            //
            // Value1:          STRING  [SType]
            // Value2:          DOUBLE  [DType]
            // Value3:          BOOL    [BType]

            // array field
            writer.WriteArrayHeader(value.Count + 1);


            // --- columns

            // get all columns from first element
            var first = value[0];
            if (first.Keys.Count == 0)
            {
                writer.WriteNil();
            }
            else
            {
                // array field
                writer.WriteArrayHeader(first.Keys.Count);

                // Header entries follow the first row's enumeration order, and only that row
                // decides which columns exist. A key that appears only in later rows gets no
                // header entry.
                foreach (var column in first)
                {
                    // A null in the first row takes the type of the first value below it in that
                    // column; a column that is null in every row is declared as a string column.
                    var sample = column.Value ?? value.Select(e => e.TryGetValue(column.Key, out var v) ? v : null).FirstOrDefault(v => v != null) ?? string.Empty;
                    // A sample of any other type, such as a char or a DateTime, stops
                    // serialization with an exception.
                    switch (sample)
                    {
                        case string:
                            writer.Write("S" + column.Key);
                            break;
                        // Every integral, floating and decimal type gets the D prefix, because row
                        // values of all these types are written as double.
                        case var numeric when IsNumericType(numeric):
                            writer.Write("D" + column.Key);
                            break;
                        case bool:
                            writer.Write("B" + column.Key);
                            break;
                        default:
                            throw new MessagePackSerializationException("Unsupported type: " + sample.GetType().Name + ". Only String, Double and Boolean are supported.");
                    }
                }


                // --- rows

                foreach (var element in value)
                {
                    // array field
                    writer.WriteArrayHeader(element.Keys.Count);

                    // Values are written in the element's own enumeration order. The reader pairs
                    // the j-th value with the j-th header name, so each row's keys must enumerate
                    // in the same order as the first row's.
                    foreach (var kvp in element.Values)
                    {
                        // Each value is matched on its own runtime type, not on its column's
                        // prefix.
                        switch (kvp)
                        {
                            case string stringValue:
                                writer.Write(stringValue);
                                break;
                            case double doubleValue:
                                writer.Write(doubleValue);
                                break;
                            case bool boolValue:
                                writer.Write(boolValue);
                                break;
                            // Int32 is converted directly, and every other numeric type goes
                            // through the general ChangeType case below.
                            case int intValue:
                                writer.Write(Convert.ToDouble(intValue));
                                break;
                            case var numeric when IsNumericType(numeric):
                                // For example, a decimal 2.5m becomes the double 2.5 and a long 7
                                // becomes 7.0. The invariant culture keeps the conversion
                                // independent of the thread culture.
                                writer.Write((double)Convert.ChangeType(numeric, typeof(double), CultureInfo.InvariantCulture));
                                break;
                            // Nil reads back as null for every column type: ReadString yields
                            // null, and the D and B branches check TryReadNil first.
                            case null:
                                writer.WriteNil();
                                break;
                            default:
                                throw new MessagePackSerializationException("Unsupported type: " + kvp.GetType().Name + ". Only String, Double and Boolean are supported.");
                        }
                    }
                }
            }
        }
    }

    public override CustomListObjectElementCollection Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        if (reader.TryReadNil())
            return new();

        // DepthStep counts this nesting level against the options' maximum depth and throws when
        // it is exceeded. The finally block undoes it.
        options.Security.DepthStep(ref reader);

        try
        {
            var result = new CustomListObjectElementCollection();

            // The outer count includes the header, so a collection with three rows reports 4.
            var recordCount = reader.ReadArrayHeader();
            // A count of zero yields an empty result without reading any header.
            if (recordCount <= 0)
                return result;

            // read columns

            // a columns collection is an array of strings
            var columnCount = reader.ReadArrayHeader();
            var names = new string[columnCount];
            var types = new string[columnCount];

            // Each header entry is one prefix character followed by the column name; for example,
            // "BActive" yields type B and name Active.
            for (var i = 0; i < columnCount; i++)
            {
                var column = reader.ReadString();
                if (column == null)
                    throw new MessagePackSerializationException("Invalid column name. Expected a string, but got null.");

                // A bare prefix such as "S" is rejected, so every column name has at least one
                // character.
                if (column.Length < 2)
                    throw new MessagePackSerializationException("Invalid column name. Expected a string, but got empty.");

                var type = column[..1];
                switch (type)
                {
                    case "S":
                    case "D":
                    case "B":
                        break;
                    default:
                        throw new MessagePackSerializationException("Invalid column type. Expected 'S', 'D' or 'B', but got '" + type + "'.");
                }

                var name = column[1..];
                // The search covers the whole array, but unfilled slots are null and name is never
                // null, so only earlier columns can match.
                if (names.Contains(name))
                    throw new MessagePackSerializationException("Duplicate column name '" + name + "' found.");

                names[i] = name;
                types[i] = type;
            }

            // read records, starting with second entry in the array (first is columns array)
            for (var i = 1; i < recordCount; i++)
            {
                // records collection is an array of values arrays
                var valueCount = reader.ReadArrayHeader();
                // Each row must carry exactly one value per header column, and a shorter or longer
                // row aborts the whole read.
                if (valueCount != columnCount)
                    throw new MessagePackSerializationException($"Invalid number of values. Expected {columnCount}, but got {valueCount}.");

                var element = new CustomListObjectElement();
                for (var j = 0; j < valueCount; j++)
                {
                    var name = names[j];
                    var type = types[j];

                    // No default case is needed, because the header loop already rejected every
                    // prefix other than S, D and B.
                    switch (type)
                    {
                        case "S":
                            element.Add(name, reader.ReadString());

                            break;

                        case "D":
                            element.Add(name, reader.TryReadNil() ? null : reader.ReadDouble());

                            break;

                        case "B":
                            element.Add(name, reader.TryReadNil() ? null : reader.ReadBoolean());

                            break;
                    }
                }

                result.Add(element);
            }

            return result;
        }
        finally
        {
            // Runs on every exit path, including the early return and thrown exceptions, so the
            // depth count stays balanced.
            reader.Depth--;
        }
    }

    /// <summary>
    /// Decimal counts as numeric. Char, Boolean, String, DateTime, null and any non-convertible
    /// object all return false.
    /// </summary>
    private static bool IsNumericType(object value) =>
            Convert.GetTypeCode(value) switch
            {
                TypeCode.Byte => true,
                TypeCode.SByte => true,
                TypeCode.Int16 => true,
                TypeCode.Int32 => true,
                TypeCode.Int64 => true,
                TypeCode.UInt16 => true,
                TypeCode.UInt32 => true,
                TypeCode.UInt64 => true,
                TypeCode.Single => true,
                TypeCode.Double => true,
                TypeCode.Decimal => true,
                _ => false,
            };
}
