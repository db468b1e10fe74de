using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Text and Font start empty; both brushes start as their own new instances.
    /// </summary>
    class TextBlockMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the Text that is displayed
        /// </summary>
        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;


        /// <summary>Gets or sets the font that is to be used</summary>
        [MockDisplay("Loc _General_Font")]
        public string Font { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the control's background color
        /// </summary>		        
        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();

        /// <summary>
        /// /// Gets or sets the color of the control's text
        /// </summary>
        [MockDisplay("Loc _General_ForegroundColor")]
        public SolidColorBrushMock Foreground { get; set; } = new SolidColorBrushMock();
    }
}
