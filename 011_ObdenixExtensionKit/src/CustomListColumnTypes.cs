namespace Obdenix.ExtensionKit;

/// <summary>
/// The value type of a list column.
/// </summary>
public enum CustomListColumnTypes
{
    String,
    Number,
    Boolean
}
