/*
 * Maps a text alignment onto the horizontal layout alignment used to place an element.
 */
using System.Windows;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="TextAlignment"/>.
/// </summary>
internal static class TextAlignmentExtensions
{
    public static HorizontalAlignment ToHorizontalAlignment(this TextAlignment textAlignment)
    {
        switch (textAlignment)
        {
            case TextAlignment.Left:
                return HorizontalAlignment.Left;
            case TextAlignment.Center:
                return HorizontalAlignment.Center;
            case TextAlignment.Right:
                return HorizontalAlignment.Right;
            // Justify, and any value outside the three listed cases, falls to Stretch.
            default:
                return HorizontalAlignment.Stretch;
        }
    }
}
