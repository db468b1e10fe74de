/*
 * Writes a property type definition as a two-element array: a numeric tag (1 string, 2 number, 3
 * boolean) followed by a type-specific body array. It also supplies a reader for each of the three
 * body arrays. Each writer emits a fixed-length array whose length the matching reader checks
 * before reading the fields in the same order, so the field order of a writer and its reader must
 * stay in step. Missing optional data is written as nil.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;

internal partial class CustomListPropertyTypeDefinitionFormatter<T> : FormatterBase<T> where T : CustomListPropertyTypeDefinition
{
    public override void Serialize(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options)
    {
        // A null definition is written as nil in place of the two-element array.
        if (value == null)
        {
            writer.WriteNil();
        }
        else
        {
            writer.WriteArrayHeader(2);

            // Matching on the runtime type lets one formatter instance, even one typed on the base
            // class, write any of the three subclasses. Any other subclass throws.
            switch (value)
            {
                case CustomListPropertyStringTypeDefinition stringTypeDefinition:

                    // The tag tells a reader which of the three body layouts follows.
                    writer.Write(1);
                    SerializeStringTypeDefinition(ref writer, stringTypeDefinition, options);

                    break;

                case CustomListPropertyNumberTypeDefinition numberTypeDefinition:

                    writer.Write(2);
                    SerializeNumberTypeDefinition(ref writer, numberTypeDefinition, options);

                    break;

                case CustomListPropertyBooleanTypeDefinition booleanTypeDefinition:

                    writer.Write(3);
                    SerializeBooleanTypeDefinition(ref writer, booleanTypeDefinition, options);

                    break;

                default:
                    throw new MessagePackSerializationException("Unsupported type: " + value.GetType().Name + ". Only String, Number and Boolean are supported.");
            }
        }
    }


    #region String
    private void SerializeStringTypeDefinition(ref MessagePackWriter writer, CustomListPropertyStringTypeDefinition value, MessagePackSerializerOptions options)
    {
        // The four fields are the type name, the masked flag, the multi-line flag, and then the
        // selectable values array or nil.
        writer.WriteArrayHeader(4);
        writer.Write(value.TypeName);
        writer.Write(value.Masked);
        writer.Write(value.MultiLine);

        // Null and empty arrays are both written as nil. The reader does not assign
        // SelectableValues on nil, so both read back as the property's initial value.
        if (value.SelectableValues == null || value.SelectableValues.Length == 0)
        {
            writer.WriteNil();
        }
        else
        {
            writer.WriteArrayHeader(value.SelectableValues.Length);

            foreach (var element in value.SelectableValues)
                writer.Write(element);
        }
    }

    public CustomListPropertyStringTypeDefinition DeserializeStringTypeDefinition(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        var count = reader.ReadArrayHeader();
        // Any length other than 4 is rejected before a field is read.
        if (count != 4)
            throw new MessagePackSerializationException($"Invalid array length: {count} for {nameof(CustomListPropertyStringTypeDefinition)}.");

        // Initializer assignments run in textual order, so the reads consume the fields in the
        // order the writer emitted them.
        var value = new CustomListPropertyStringTypeDefinition
        {
            TypeName = reader.ReadString(),
            Masked = reader.ReadBoolean(),
            MultiLine = reader.ReadBoolean(),
        };

        if (!reader.TryReadNil())
        {
            count = reader.ReadArrayHeader();

            value.SelectableValues = new string[count];
            for (var i = 0; i < count; i++)
                value.SelectableValues[i] = reader.ReadString();
        }

        return value;
    }
    #endregion


    #region Number
    private void SerializeNumberTypeDefinition(ref MessagePackWriter writer, CustomListPropertyNumberTypeDefinition value, MessagePackSerializerOptions options)
    {
        // The five fields are the type name, the integer flag, the minimum, the maximum and the
        // selectable values.
        writer.WriteArrayHeader(5);
        writer.Write(value.TypeName);
        writer.Write(value.Integer);

        // double.MinValue and double.MaxValue mark an open bound and are written as nil, and the
        // reader maps nil back to the same values. For example, only Maximum = 100 is written as
        // [name, integer, nil, 100, ...].
        if (value.Minimum == double.MinValue)
            writer.WriteNil();
        else
            writer.Write(value.Minimum);

        if (value.Maximum == double.MaxValue)
            writer.WriteNil();
        else
            writer.Write(value.Maximum);

        // Same nil rule as for string definitions: null or empty selectable values become nil.
        if (value.SelectableValues == null || value.SelectableValues.Length == 0)
        {
            writer.WriteNil();
        }
        else
        {
            writer.WriteArrayHeader(value.SelectableValues.Length);

            foreach (var element in value.SelectableValues)
                writer.Write(element);
        }
    }

    public CustomListPropertyNumberTypeDefinition DeserializeNumberTypeDefinition(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        var count = reader.ReadArrayHeader();
        if (count != 5)
            throw new MessagePackSerializationException($"Invalid array length: {count} for {nameof(CustomListPropertyNumberTypeDefinition)}.");

        // TryReadNil consumes the token only when it is nil, so a bound that was written is still
        // there for ReadDouble.
        var value = new CustomListPropertyNumberTypeDefinition
        {
            TypeName = reader.ReadString(),
            Integer = reader.ReadBoolean(),
            Minimum = reader.TryReadNil() ? double.MinValue : reader.ReadDouble(),
            Maximum = reader.TryReadNil() ? double.MaxValue : reader.ReadDouble(),
        };

        if (!reader.TryReadNil())
        {
            count = reader.ReadArrayHeader();

            // Selectable values are read as doubles whatever the integer flag says.
            value.SelectableValues = new double[count];
            for (var i = 0; i < count; i++)
                value.SelectableValues[i] = reader.ReadDouble();
        }

        return value;
    }
    #endregion


    #region Boolean
    private void SerializeBooleanTypeDefinition(ref MessagePackWriter writer, CustomListPropertyBooleanTypeDefinition value, MessagePackSerializerOptions options)
    {
        // A boolean definition carries only its type name.
        writer.WriteArrayHeader(1);
        writer.Write(value.TypeName);
    }

    public CustomListPropertyBooleanTypeDefinition DeserializeBooleanTypeDefinition(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        var count = reader.ReadArrayHeader();
        // Any length other than 1 is rejected.
        if (count != 1)
            throw new MessagePackSerializationException($"Invalid array length: {count} for {nameof(CustomListPropertyBooleanTypeDefinition)}.");

        return new()
        {
            TypeName = reader.ReadString(),
        };
    }
    #endregion
}
