/*
 * Measures its child with zero space and reports zero desired size, so it takes no layout room.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    internal class NoSizeDecorator : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            this.Child.Measure(new Size(0, 0));

            return new Size(0, 0);
        }
    }
}
