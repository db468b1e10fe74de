/*
 * Time picker mock that holds its value as a string and has its own border and background brushes.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class TimePickerMock : FrameworkElementMock
    {
        /// <summary>
        /// Value starts null. Each picker gets its own fresh brush for the border and the
        /// background.
        /// </summary>
        [MockDisplay("Loc _General_Value")]
        public string Value { get; set; }

        [MockDisplay("Loc _General_BorderColor")]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }
}
