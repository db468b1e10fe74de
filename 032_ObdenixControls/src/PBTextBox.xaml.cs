using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;
/// <summary>
///     Specifies the input type of a text box.
/// </summary>
public enum PBTextBoxInputType
{
    /// <summary>
    /// Values are implicit from 0, so reordering changes stored values.
    /// </summary>
    [DescriptionExtended(null, "Enum_PBTextBoxInputType_Text")]
    Text,
    [DescriptionExtended(null, "Enum_PBTextBoxInputType_Password")]
    Password,
    [DescriptionExtended(null, "Enum_PBTextBoxInputType_Numeric")]
    Numeric
}
