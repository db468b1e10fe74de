/*
 * Fluent factory for property type definitions. String, Number and Boolean each return a new
 * instance, and With sets its options and returns that same object.
 */
namespace Obdenix.ExtensionKit;

public static class TypeDefinition
{
    public static CustomListPropertyStringTypeDefinition String => new();

    public static CustomListPropertyNumberTypeDefinition Number => new();

    public static CustomListPropertyBooleanTypeDefinition Boolean => new();

    /// <summary>
    /// Every option is overwritten, so omitted arguments reset earlier settings: With(masked: true)
    /// after With(multiLine: true) leaves MultiLine false.
    /// </summary>
    public static CustomListPropertyStringTypeDefinition With(this CustomListPropertyStringTypeDefinition value,
        bool masked = false, bool multiLine = false, string[] selectableValues = null)
    {
        if (value != null)
        {
            value.Masked = masked;
            value.MultiLine = multiLine;
            value.SelectableValues = selectableValues;
        }

        return value;
    }

    /// <summary>
    /// Defaults match the constructor: no integer restriction and the full double range. A null
    /// definition is returned unchanged.
    /// </summary>
    public static CustomListPropertyNumberTypeDefinition With(this CustomListPropertyNumberTypeDefinition value,
        bool integer = false, double minimum = double.MinValue, double maximum = double.MaxValue,
        double[] selectableValues = null)
    {
        if (value != null)
        {
            value.Integer = integer;
            value.Minimum = minimum;
            value.Maximum = maximum;
            value.SelectableValues = selectableValues;
        }

        return value;
    }
}
