/*
 * Mock of one tile, which adds a source row index and a background color.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class TileMock : FrameworkElementMock
    {
        /// <summary>
        /// SourceIndex is labelled as a row number in both the member and block displays.
        /// </summary>
        [MockDisplay("Loc _General_RowNumber")]
        [MockBlockDisplay("Loc _General_RowNumber")]
        public int SourceIndex { get; set; }

        [MockDisplay("Loc _General_BackgroundColor")]
        public SolidColorBrushMock Background { get; set; } = new SolidColorBrushMock();


        /// <summary>
        /// These four hide the FrameworkElementMock layout properties and replace their display
        /// attributes with the ignore attributes.
        /// </summary>
        [MockMemberIgnore, MockBlockMemberIgnore]
        public double Width { get; set; }

        [MockMemberIgnore, MockBlockMemberIgnore]
        public double Height { get; set; }

        [MockMemberIgnore, MockBlockMemberIgnore]
        public double Left { get; set; }

        [MockMemberIgnore, MockBlockMemberIgnore]
        public double Top { get; set; }
    }
}
