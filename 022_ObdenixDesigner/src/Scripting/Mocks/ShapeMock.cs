/*
 * Base mock for shapes that adds background and border colors and a border thickness.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class ShapeMock : FrameworkElementMock
    {
        /// <summary>
        /// Each shape gets its own brush. LineMock and PathMock hide these with ignored copies.
        /// </summary>
        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();

        [MockDisplay("Loc _General_BorderColor")]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();

        [MockDisplay("Loc _General_BorderSize")]
        public double StrokeThickness { get; set; }

    }
}
