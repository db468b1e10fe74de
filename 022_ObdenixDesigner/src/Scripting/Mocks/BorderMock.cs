/*
 * Border element mock whose thickness starts as ThicknessMock(0) and whose border and background
 * brushes each start as a new SolidColorBrushMock, so none of them is null.
 */
using Obdenix.Designer.Core;
using System.Windows;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class BorderMock : FrameworkElementMock
    {
        public ThicknessMock BorderThickness { get; set; } = new ThicknessMock(0);

        [MockDisplay("Loc _General_BorderColor")]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }
}
