/*
 * Defines slider options for value placement, knob level, orientation and tick placement, each
 * member with a LocalizedDescription key. Each enum's zero member (None, Level1, Horizontal or
 * None) is its default value.
 */
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Here Left is 2 and Right is 3, unlike TextTickerInfoDirections where Left is 0, so numbers
    /// can't be carried across these enums.
    /// </summary>
    public enum SliderInfoValuePlacement
    {
        [LocalizedDescription("_General_None")]
        None = 0,
        [LocalizedDescription("_General_Top")]
        Top = 1,
        [LocalizedDescription("_General_Left")]
        Left = 2,
        [LocalizedDescription("_General_Right")]
        Right = 3,
        [LocalizedDescription("_General_Bottom")]
        Bottom = 4
    }

    /// <summary>
    /// Level1 is 0, so each level's value is one less than its number: Level4 is 3.
    /// </summary>
    public enum SliderInfoKnobLevels
    {
        #region Enum

        [LocalizedDescription("Enum_SliderInfoKnobLevels_Level1")]
        Level1 = 0,

        [LocalizedDescription("Enum_SliderInfoKnobLevels_Level2")]
        Level2 = 1,

        [LocalizedDescription("Enum_SliderInfoKnobLevels_Level3")]
        Level3 = 2,

        [LocalizedDescription("Enum_SliderInfoKnobLevels_Level4")]
        Level4 = 3

        #endregion
    }

    public enum SliderInfoOrientations
    {
        #region Enum

        [LocalizedDescription("_General_Horizontal")]
        Horizontal = 0,

        [LocalizedDescription("_General_Vertical")]
        Vertical = 1

        #endregion
    }

    /// <summary>
    /// Both is 3, the next value after the two single placements TopLeft 1 and BottomRight 2.
    /// </summary>
    public enum SliderInfoTickPlacement
    {
        #region Enum

        [LocalizedDescription("Enum_SliderInfoTickPlacement_None")]
        None = 0,

        [LocalizedDescription("Enum_SliderInfoTickPlacement_TopLeft")]
        TopLeft = 1,

        [LocalizedDescription("Enum_SliderInfoTickPlacement_BottomRight")]
        BottomRight = 2,

        [LocalizedDescription("Enum_SliderInfoTickPlacement_Both")]
        Both = 3

        #endregion
    }
}
