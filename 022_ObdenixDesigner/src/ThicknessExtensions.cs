/*
 * Arithmetic on WPF Thickness values, plus conversion to the designer's ThicknessInfo model, which
 * copies the sides in left, top, right, bottom order.
 */
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="Thickness"/>.
/// </summary>
internal static class ThicknessExtensions
{
    /// <summary>
    /// Grows each side by the same amount; for example, (1,2,3,4) plus 2 gives (3,4,5,6). A
    /// negative value shrinks all sides.
    /// </summary>
    public static Thickness Add(this Thickness value, double uniformLength)
    {
        return new Thickness(value.Left + uniformLength, value.Top + uniformLength, value.Right + uniformLength, value.Bottom + uniformLength);
    }

    public static Thickness Add(this Thickness value, double left, double top, double right, double bottom)
    {
        return new Thickness(value.Left + left, value.Top + top, value.Right + right, value.Bottom + bottom);
    }

	public static ThicknessInfo ToThicknessInfo(this Thickness value)
	{
		return new ThicknessInfo(value.Left, value.Top, value.Right, value.Bottom);
	}
}
