/*
 * Flat toggle button mock with an IsChecked flag that starts false, plus text and a background
 * brush that start as an empty string and a new brush.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class ButtonFlatToggleMock : FrameworkElementMock
    {
        [MockDisplay("Loc _General_IsChecked")]
        public bool IsChecked { get; set; }

        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }

}
