/*
 * Declares where an icon sits relative to its text. Explicit values 0 to 5 keep stored numbers
 * stable. Each member passes a null description and a resource key for its localized name.
 */
using System.Windows;

namespace Obdenix.Controls;

/// <summary>
/// Specifies the position of an icon relative to text.
/// </summary>
public enum IconPosition
{
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_TextLeft")]
    TextLeft = 0,
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_TextRight")]
    TextRight = 1,
    /// <summary>
    /// Left and Right reuse the same resource keys as the Left and Right members of
    /// ControlLabelPlacement.
    /// </summary>
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_Left")]
    Left = 2,
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_Top")]
    Top = 3,
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_Right")]
    Right = 4,
    [Obdenix.Controls.Attributes.DescriptionExtended(null, "_General_Bottom")]
    Bottom = 5
}
