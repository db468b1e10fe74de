/*
 * Options that scripts pass to notifier calls: colors, fade, move and close timings, easing and
 * text styling for a message panel.
 */
namespace Obdenix.Designer.Scripting.Mocks
{
    // No [MockBlock] attribute here - this is passed as method parameter and not to be used as property in another block.
    class NotifierOptionsMock
    {
        /// <summary>
        /// Each call returns a new default instance. Nothing here sets it apart from
        /// ForErrorMessages.
        /// </summary>
        public static NotifierOptionsMock ForMessages()
        {
            return new NotifierOptionsMock();
        }

        public static NotifierOptionsMock ForErrorMessages()
        {
            return new NotifierOptionsMock();
        }

        /// <summary>
        /// Both color properties start as fresh ColorMock objects. MoveEaseFunction and
        /// TextFontName start null, and the numeric durations start at zero.
        /// </summary>
        public ColorMock TextForeground { get; set; } = new ColorMock();

        public ColorMock PanelBackground { get; set; } = new ColorMock();

        public double FadeDurationInMilliseconds { get; set; }

        public double MoveDurationInMilliseconds { get; set; }

        public double CloseAfterMilliseconds { get; set; }

        public EaseFunctionMock MoveEaseFunction { get; set; }

        public string TextFontName { get; set; }

        public double TextFontSize { get; set; }

        public FontStyleMock TextFontStyle { get; set; }

        public FontWeightMock TextFontWeight { get; set; }

        public TextAlignmentMock TextAlignment { get; set; }
    }
}
