using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Text starts empty rather than null; IsEnabled defaults to false.
    /// </summary>
    class RadioButtonMock : FrameworkElementMock
    {        
        /// <summary>
        /// Gets or sets the text that is displayed next to the control
        /// </summary>
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the check box is checked
        /// </summary>
        [MockDisplay("Loc _General_IsChecked")]
        public bool IsChecked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the control is enabled
        /// </summary>
        [MockDisplay("Loc _General_IsEnabled")]
        public bool IsEnabled { get; set; }
    }
}
