using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Text starts empty rather than null.
    /// </summary>
    class TextTickerMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the text that is displayed
        /// </summary>
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;


    }
}
