/*
 * Lists two ticker directions, Left as 0 and Right as 1, each with a localization key.
 */
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    public enum TextTickerInfoDirections
    {
        [LocalizedDescription("_General_Left")]
        Left = 0,
        [LocalizedDescription("_General_Right")]
        Right = 1
    }
}
