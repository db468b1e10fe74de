/*
 * Button mock with enabled and executing flags, text and a background brush. The Executing
 * visibility member carries both ignore attributes and has no initializer. Text and Background, by
 * contrast, start as an empty string and a new brush.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class ButtonMock : FrameworkElementMock
    {
        [MockDisplay("Loc _General_IsEnabled")]
        public bool IsEnabled { get; set; }

        [MockMemberIgnore]
        [MockBlockMemberIgnore]
        public VisibilityMock Executing { get; set; }

        [MockDisplay("Loc ButtonMock_IsExecuting")]
        public bool IsExecuting { get; set; }

        [MockDisplay("Loc _General_Text_1")]
        public string Text { get; set; } = string.Empty;

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();
    }
}
