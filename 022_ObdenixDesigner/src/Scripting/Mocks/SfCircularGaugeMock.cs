using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Adds the needle colour to the shared gauge members.
    /// </summary>
    class SfCircularGaugeMock : SfGaugeMock
    {
        /// <summary>
        /// /// Gets or sets the color of the gauge's needle/pointer
        /// </summary>
        [MockDisplay("Loc _General_NeedleColor")]
        public SolidColorBrushMock NeedleBrush { get; set; } = new SolidColorBrushMock();
    }
}
