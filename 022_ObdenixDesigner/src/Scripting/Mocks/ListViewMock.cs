using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// Orientation is excluded from the member list but not from the block list, since only
    /// MockMemberIgnore is applied.
    /// </summary>
    class ListViewMock : FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets a value indicating whether the ListView is orientated horizontal or vertical
        /// </summary>
        [MockMemberIgnore]
        public OrientationMock Orientation { get; set; }
        /// <summary>
        /// Gets or sets the Source of the ListView, can be a data hub table, variable (not allowed for the new version) or user table
        /// </summary>
        [MockDisplay("Loc _General_NeedleColor")]
        public string Source { get; set; }
    }
}
