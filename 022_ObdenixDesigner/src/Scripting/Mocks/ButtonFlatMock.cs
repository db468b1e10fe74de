/*
 * Flat button mock with text and a background brush, initialized so a new instance has an empty
 * string and a fresh brush rather than nulls.
 */
using Obdenix.Designer.Core;
using System.Windows;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class ButtonFlatMock : FrameworkElementMock
    {
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }
}
