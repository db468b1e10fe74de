using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Focus is offered as a snippet; IsValid affects the control's colour, not the text.
    /// </summary>
    class TextBoxMock : FrameworkElementMock
    {
        /// <summary>
        /// Sets the focus on the textbox
        /// </summary>
        [MockMethodSnippet("Loc TextBoxMock_Focus")]
        public void Focus()
        {
        }

        /// <summary>
        /// Gets or sets the Text that is entered in the textbox
        /// </summary>
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value of the control's color to indicate whether the last entered value was valid
        /// </summary>
        [MockDisplay("Loc TextBoxMock_IsValid", "Loc TextBoxMock_TextIsValid_")]
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets the background color for the text in the textbox
        /// </summary>
        [MockDisplay("Loc TextBoxMock_BackgroundInside", "Loc TextBoxMock_BackgroundOfTextbox_")]
        public SolidColorBrushMock InnerBackground { get; set; } = new SolidColorBrushMock();

    }
}
