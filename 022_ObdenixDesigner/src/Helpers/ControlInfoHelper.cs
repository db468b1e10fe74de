/*
 * Mirrors padding when a label or icon moves to another side, swapping left and right or top and
 * bottom, and turns binding sources that carry component parameters into a short "{name#P}" form.
 */
using Obdenix.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obdenix.Designer.Helpers;

internal static class ControlInfoHelper
{
    /// <summary>
    /// Swaps left and right padding when the label is placed Left or Right, and leaves every other
    /// placement unchanged. For example, (4,0,10,0) with Left gives (10,0,4,0).
    /// </summary>
    public static ThicknessInfo FlipLabelPaddingOnLabelPositionChange(ThicknessInfo t, ControlLabelPlacement placement)
    {
        double nLeft = t.Left;
        double nTop = t.Top;
        double nRight = t.Right;
        double nBottom = t.Bottom;

        (nLeft, nTop, nRight, nBottom) = ControlInfoHelper.FlipHorizontalPadding(nLeft, nTop, nRight, nBottom,
            placement == ControlLabelPlacement.Left || placement == ControlLabelPlacement.Right);

        return new ThicknessInfo(nLeft, nTop, nRight, nBottom);
    }

    /// <summary>
    /// Left, Center and Right swap the horizontal sides, while Top and Bottom swap the vertical
    /// ones. A position matches only one of these sets, so at most one swap is applied.
    /// </summary>
    public static Thickness FlipIconPaddingOnIconPositionChange(Thickness t, ButtonInfoIconPositions position)
    {
        double nLeft = t.Left;
        double nTop = t.Top;
        double nRight = t.Right;
        double nBottom = t.Bottom;

        (nLeft, nTop, nRight, nBottom) = ControlInfoHelper.FlipHorizontalPadding(nLeft, nTop, nRight, nBottom,
            position == ButtonInfoIconPositions.Left || position == ButtonInfoIconPositions.Center || position == ButtonInfoIconPositions.Right);

        (nLeft, nTop, nRight, nBottom) = ControlInfoHelper.FlipVerticalPadding(nLeft, nTop, nRight, nBottom,
            position == ButtonInfoIconPositions.Top || position == ButtonInfoIconPositions.Bottom);

        return new Thickness(nLeft, nTop, nRight, nBottom);
    }

    private static (double nLeft, double nTop, double nRight, double nBottom) FlipHorizontalPadding(double left, double top, double right, double bottom, bool swap)
    {
        // Equal sides give the same result swapped or not, so they are returned as they are.
        if(!swap || left == right)
        {
            return (left, top, right, bottom);
        }

        return (right, top, left, bottom);
    }

    private static (double nLeft, double nTop, double nRight, double nBottom) FlipVerticalPadding(double left, double top, double right, double bottom, bool swap)
    {
        if(!swap || top == bottom)
        {
            return (left, top, right, bottom);
        }

        return (left, bottom, right, top);
    }

    /// <summary>
    /// Returns "{ElementName#P}" for a brace-wrapped source whose parsed Extra is a non-empty
    /// dictionary. For example, ElementName Name1 gives "{Name1#P}". Null, empty, unbraced or
    /// unparsable sources, and bindings without such extras, are returned unchanged.
    /// </summary>
    public static string GetBoundSourceName(string source)
    {
        // A binding can also have ComponentMetadataBindings that will be resolved to look like:
        // "{obj#Parameters#P(Value=String,IsInteger=false,DefaultValue=Hello World)}
        // Some controls use the name for property content, so we need to check and add the '#P' for the name of the binding in Obdenix desginer only, if the binding has component parameters.
        if(source.IsNotNullOrEmpty() && source.StartsWith("{") && source.EndsWith("}"))
        {
            var binding = DesignerBinding.Parse(source, false);
            if(binding != null)
            {
                if(binding.Extra is Dictionary<string, object> extraValuesDictionary && extraValuesDictionary.Count > 0)
                {
                    // The doubled braces in the interpolated string produce literal braces around
                    // the name.
                    return $"{{{binding.ElementName}#P}}";
                }
            }
        }

        return source;
    }
}
