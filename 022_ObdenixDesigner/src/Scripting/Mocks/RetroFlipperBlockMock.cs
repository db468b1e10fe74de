using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Length is the character count displayed, as the property summary states; Text starts empty.
    /// </summary>
    class RetroFlipperBlockMock : FrameworkElementMock
    {
        /// <summary>
        /// Number of characters that are displayed in the control.
        /// </summary>
        [MockDisplay("Loc _General_Length")]
        public int Length { get; set; }

        /// <summary>
        /// The text that shall be displayed inside the flipper.
        /// </summary>
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;
    }
}
