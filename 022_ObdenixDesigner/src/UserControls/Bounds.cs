using System.Windows;

namespace Obdenix.Designer.UserControls
{
    /// <summary>
    /// A control's rectangle on the design surface, as laid out (<see cref="Value"/>) and as shown
    /// at the surface's zoom (<see cref="ScaledValue"/>).
    /// </summary>
    internal readonly struct Bounds
    {
        public static readonly Bounds Empty = new Bounds(Rect.Empty, Rect.Empty);

        public Bounds(Rect value, Rect scaledValue)
        {
            Value = value;
            ScaledValue = scaledValue;
        }

        public Rect Value { get; }

        public Rect ScaledValue { get; }
    }
}
