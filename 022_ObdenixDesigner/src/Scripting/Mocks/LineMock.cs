using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Background and BorderBrush hide the ShapeMock members of the same name and are excluded from
    /// the lists, so Stroke appears as the line colour instead.
    /// </summary>
    class LineMock : ShapeMock
    {
        [MockMemberIgnore, MockBlockMemberIgnore]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();

        [MockMemberIgnore, MockBlockMemberIgnore]
        public SolidColorBrushMock BorderBrush { get; set; } = new SolidColorBrushMock();


        /// <summary>
        /// /// Gets or sets the color of the control's line
        /// </summary>
        [MockDisplay("Loc _General_LineColor")]
        public SolidColorBrushMock Stroke { get; set; } = new SolidColorBrushMock();


        /// <summary>
        /// Gets or sets the width of the control's line
        /// </summary>
        [MockDisplay("Loc _General_LineSize")]
        public double StrokeThickness { get; set; }

    }
}
