using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    /// <summary>
    /// ActiveIcon is hidden from both member and block lists, so scripts see only the inherited
    /// members.
    /// </summary>
    class IconViewMock : FrameworkElementMock
    {
        /// <summary>
        /// A reference to the currently displayed icon - see "Availables icons" for a list of supported icons
        /// </summary>
        [MockMemberIgnore, MockBlockMemberIgnore]
        public string ActiveIcon { get; set; }
    }

}
