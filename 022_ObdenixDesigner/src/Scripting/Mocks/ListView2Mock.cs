/*
 * Mock of a container list view whose size and position properties are redeclared here.
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    class ListView2Mock : ContainerControlMock
    {
        /// <summary>
        /// Width, Height, Left and Top hide the same-named inherited members, and they carry the
        /// ignore attributes.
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
