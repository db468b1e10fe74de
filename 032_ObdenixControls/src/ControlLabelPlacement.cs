using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;

/// <summary>
/// Specifies the placement of a control's label within the layout.
/// </summary>
public enum ControlLabelPlacement
{
    /// <summary>
    /// Places the label on the left.
    /// </summary>
    [DescriptionExtended(null, "_General_Left")]
    Left,

    /// <summary>
    /// Places the label on the right.
    /// </summary>
    [DescriptionExtended(null, "_General_Right")]
    Right
}
