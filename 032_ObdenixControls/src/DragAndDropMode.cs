using Obdenix.Controls.Attributes;

namespace Obdenix.Controls;
#region Drag and Drop

/// <summary>
///     This enum holds the information, how item drag and drop within a styled list should behave.
/// </summary>
public enum DragAndDropMode
{
    /// <summary>
    /// The numeric values are fixed, so stored settings stay valid if members are reordered.
    /// </summary>
    [DescriptionExtended("Disabled", "Enum_DragAndDropMode_Disabled")]
    Disabled = 0,
    [DescriptionExtended("Within Styled List", "Enum_DragAndDropMode_WithinList")]
    WithinList = 1,
    [DescriptionExtended("With other Styled Lists", "Enum_DragAndDropMode_WithOtherLists")]
    WithOtherLists = 2
}

#endregion Drag and Drop
